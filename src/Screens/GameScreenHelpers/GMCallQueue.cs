/*
 * GMCallQueue is one command for the game screen. Type says what to do, and the other public
 * fields are a shared payload whose meaning depends on that type, as GMCallHelper fills it.
 * NextQueue links commands into a singly linked chain, which GMCallQueueList uses as a first-in
 * first-out queue with a head, a tail and a count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using OBTANEX.Explore;

namespace OBTANEX.Screens.GameScreenHelpers{
	/// <summary>
	/// GameScreenを操作するキュークラス
	/// </summary>
	public class GMCallQueue{
        /// <summary>
        /// GameScreenを操作するキューのタイプ
        /// </summary>
		public enum Types{
            /// <summary>
            /// 初期化完了
            /// </summary>
			InitComplete		,

            /// <summary>
            /// 表示オブジェクトの生成
            /// </summary>
            CreateDisplayObject	,
            
            /// <summary>
            /// 追加エフェクトキュー
            /// </summary>
            AddEfxQueue,

            /// <summary>
            /// 表示オブジェクトを削除
            /// </summary>
            RemoveDisplayObject ,

            /// <summary>
            /// メッセージを表示
            /// </summary>
            DispMsg,

            /// <summary>
            /// 表示オブジェクトのステータス状況を変更
            /// </summary>
            ChangeStatus,

            /// <summary>
            /// MessageBoxを表示
            /// </summary>
            MessageBox,

            /// <summary>
            /// MessageBoxを非表示
            /// </summary>
            MessageBoxHide,
            
            /// <summary>
            /// グリッドを表示
            /// </summary>
            ShowGrid,
            
            HideGrid,
            
            /// <summary>
            /// 付属オブジェクトの再設定
            /// </summary>
            RefreshAppend,
            
            /// <summary>
            /// シナリオ終了
            /// </summary>
            ScenarioComplete,
            
            /// <summary>
            /// 入力操作を変更
            /// </summary>
            ChangeAvailableInput,

            /// <summary>
            /// SE再生
            /// </summary>
            SoundPlay,

            UseItem,
            SetTrap,
            GameManagerNotify,
            StartFloorMsg,
            FloorMsg,
            ScenarioComplete2,
            
            EquipChanged,
		}

        /// <summary>
        /// Link that GMCallQueueList follows and sets; Dispose clears it.
        /// </summary>
        public GMCallQueue NextQueue;		//次のQueue
		public Types 		Type			;		//処理の種類
		public DisplayObject DisplayObject	;	//対象となるオブジェクト
		public EfxQueue		 EfxQueue		;	//エフェクト情報
		public string 		String			;		//情報１
		public int			Index			;			//情報２(汎用)
		public int			Bit			;			//情報３(汎用)
		public List<DPoint>     Points          ;
		public Color		Color			;		//色
		public bool			Flag;
		public float		Value1;
		public float        Value2;
        public Item Item;
        
		public GMCallQueue(Types type){
			Type			= type;
		}
		
		/// <summary>
		/// 解放
		/// </summary>
		public void Dispose(){
            NextQueue        = null;
            DisplayObject    = null;
            EfxQueue         = null;
            this.String       = null;
            // The list is cleared, not just released, so anything else holding the same list, such
            // as the caller of GMCallHelper.ShowGrid, sees it empty.
            if(Points != null){
                this.Points.Clear();
            }
            this.Points       = null;
            Item             = null;
		}
	}

	/// <summary>
	/// キューの管理クラス
	/// </summary>
	public class GMCallQueueList{
		GMCallQueue _Current;
		GMCallQueue _Last;
		public int Count{get;private set;}
		
		public GMCallQueueList( ){
		}
		
		/// <summary>
		/// キューデータを取得
		/// </summary>
		public GMCallQueue Get( ){
			// Taking from an empty list throws rather than returning null.
			if( Count <= 0 ){
				throw new Exception("GMCallQueueList.Count [0].");
			}
			
			Count--;
            GMCallQueue queue = _Current;
            // Advance the head; when it runs off the end, the tail is cleared too, so the next Add
            // starts a fresh chain. Example: after Add A and Add B, Get returns A and leaves B as
            // both head and tail; a second Get returns B and leaves both null.
            _Current	= _Current.NextQueue;

			if( _Current == null ){
				_Last	= null;
			}
			return queue;
		}

		/// <summary>
		/// 追加
		/// </summary>
		public void Add(GMCallQueue queue){
			// On an empty list the new entry becomes both head and tail; otherwise it is linked
			// after the current tail.
			if( Count == 0 ){
				_Current	= queue;
				_Last		= queue;
			}else{
				_Last.NextQueue	= queue;
				_Last			= queue;
			}
			Count++;
		}
	}
}
