/*
 * Keeps the latest five log messages, newest first, and returns them as one newline-joined string
 * for display.
 */
using System.Collections.Generic;
using UnityEngine;
using OBTANEX.DFont;
using OBTANEX.Data;
using OBTANEX.DGUI;
using OBTANEX.Explore;
using OBTANEX.Lib;

namespace OBTANEX.Screens.GameScreenHelpers{
	/// <summary>
	/// ログ文字の操作をサポート
	/// </summary>
	public class LogTextHelper{
	    
		const int LOG_COUNT_MAX = 5;

        //メッセージ文
        List<string> _Logs; 
        
		//----------------------------------------------------------
		// コンストラクタ
		//----------------------------------------------------------
        public LogTextHelper(){
            _Logs = new List<string>();
        }
        
		//=============================================================================
        // 新規ログ情報を追加した際の表示を行う
		//=============================================================================
        public string Add(string msg){
            // The newest message goes in front and the oldest are dropped from the end. On the
            // sixth message the first one is removed, and the returned text starts with the sixth.
            _Logs.Insert(0,msg);
            while(_Logs.Count > LOG_COUNT_MAX){
                _Logs.RemoveAt(_Logs.Count - 1);
            }

            return string.Join("\n",_Logs.ToArray());
        }
	}
}
