/*
 * Gives exploration code one call per action on the game screen. Most methods pack their arguments
 * into a GMCallQueue of the matching type and pass it to GMCallQueueHelper.Add, which forwards it
 * to GameScreen.QueueProc. AddItem and UsedItem instead change DataManager.PlayerData directly,
 * and AddItem may also queue two effects through AddEfxQueue. IsPickUp is a one-shot flag set from
 * outside and cleared by the first important item that AddItem receives. Dispose drops the helper,
 * so no other method may be called after it.
 */
using System;
using System.Collections.Generic;
using OBTANEX.Explore;
using OBTANEX.Data;
using OBTANEX.DFont;
using OBTANEX.DGraphics;
using DGUI=OBTANEX.DGUI;
using UnityEngine;
using OBTANEX.Lib;
using OBTANEX.DSound;

namespace OBTANEX.Screens.GameScreenHelpers{
	/// <summary>
	/// 探索側からメインクラスにアクセスするためのヘルパークラス
	/// </summary>
	public class GMCallHelper{
		#region リスト操作に関係するメソッド群
		private GMCallQueueHelper _GMCallQueueHelper;
		/// <summary>
		/// Last input state sent; it starts false and filters out repeated ChangeAvailableInput
		/// calls.
		/// </summary>
		private bool _AvailableInput;
		public bool IsPickUp;

		//----------------------------------------------------------
		// コンストラクタ
		//----------------------------------------------------------
		public GMCallHelper(GMCallQueueHelper gMCallQueueHelper){
			_GMCallQueueHelper = gMCallQueueHelper;
		}

		//=============================================================================
		// 初期化処理の最後に行う処理
		//=============================================================================
		public void InitComplete(){
			// Carries only its type; no payload fields are set.
			_GMCallQueueHelper.Add( new GMCallQueue( 
				GMCallQueue.Types.InitComplete 
			) );
		}
		
		//=============================================================================
		// 引数の情報に基づいて、表示オブジェクトを生成
		//=============================================================================
        /// <summary>
        /// 引数の情報に基づいて、表示オブジェクトを生成
        /// </summary>
        public void CreateDisplayObject( DisplayObject dobj ) {
            GMCallQueue queue = new GMCallQueue( GMCallQueue.Types.CreateDisplayObject );
            queue.DisplayObject = dobj;
            _GMCallQueueHelper.Add( queue );
		}
		
		//=============================================================================
		// 引数のエフェクト情報に基づいて、エフェクトキューを挿入
		//=============================================================================
        public void AddEfxQueue(EfxQueue efx_queue) {
            GMCallQueue queue = new GMCallQueue(GMCallQueue.Types.AddEfxQueue);
            queue.EfxQueue = efx_queue;
            _GMCallQueueHelper.Add(queue);
        }

		//=============================================================================
		// 引数の情報に基づいて、表示オブジェクトを削除
		//=============================================================================
		public void RemoveDisplayObject( DisplayObject dobj ){
			GMCallQueue	queue			= new GMCallQueue( GMCallQueue.Types.RemoveDisplayObject );	
                        queue.DisplayObject	= dobj;
                        
			_GMCallQueueHelper.Add(queue);
		}

		//=============================================================================
		// 戦闘ログを追加
		//=============================================================================
		public void DispMsg( string msg ){
			GMCallQueue	queue				= new GMCallQueue(GMCallQueue.Types.DispMsg);
						queue.String		= msg;
						
			_GMCallQueueHelper.Add(queue);
        }

		//=============================================================================
		// 引数の情報に基づいて、表示オブジェクトの状況を変更
		//=============================================================================
		public void ChangeStatus( DisplayObject dobj ){
			GMCallQueue	queue			= new GMCallQueue( GMCallQueue.Types.ChangeStatus );	
                        queue.DisplayObject	= dobj;
                        
			_GMCallQueueHelper.Add(queue);
		}

		//=============================================================================
        // アイテムを追加
        //=============================================================================
        public void AddItem( Item item ) {
            // The item is stored before the pickup check, so it is added whether or not any effect
            // follows.
            DataManager.PlayerData.AddItem(item);
            //---------------------------------------------
            // 重要アイテムを拾った場合の処理
            //---------------------------------------------
            if(IsPickUp && item.important) {
                //拾った瞬間
                IsPickUp = false;

            	SoundController.EffPlay( "sys_notify", 0f,0f );
                // First a floating text naming the item appears over the player in a gold-yellow
                // tint, then the important_get effect plays at the player's position. Both go
                // through AddEfxQueue, so they reach the screen in this order.
                EfxQueue queue      = new EfxQueue( EfxQueue.Types.Text );
                         queue.text = MsgLib.get( "it_pick",null, item.getPlainName() );
                         queue.target = DataManager.PlayerData.Player;
                         queue.color  = new Color(1.0f,0.85f,0.0f);
                AddEfxQueue(queue);

            	queue = new EfxQueue( EfxQueue.Types.Effect );
            	queue.key = "important_get";
            	queue.target = DataManager.PlayerData.Player;
            	queue.pos    = DataManager.PlayerData.Player.pos;
            	AddEfxQueue(queue);
            }
        }

		//=============================================================================
        // 使用したアイテムを削除
        //=============================================================================
        public void UsedItem( Item item ) {
            // Removes exactly one from the item's stack, with no queue entry.
            DataManager.PlayerData.SubItem(item, 1);
        }

		//=============================================================================
		// MessageBoxを表示
		// id:識別id
		//=============================================================================
        public void MessageBox( 
            int id, string msg, 
            DGUI.MessageBox.Buttons button,
            DGUI.MessageBox.TextAlign txt_align = 
                DGUI.MessageBox.TextAlign.Left | 
                DGUI.MessageBox.TextAlign.Top
        ){
			// Index carries the caller's id so the receiver can tell boxes apart. The button set
			// and text alignment flags share Bit by bitwise OR, so with the default the alignment
			// part is Left|Top.
			GMCallQueue	queue			= new GMCallQueue(
                GMCallQueue.Types.MessageBox
            );
						queue.Index     = id;
						queue.String	= msg;
						queue.Bit		= (int)button | (int)txt_align;
			_GMCallQueueHelper.Add(queue);
		}

		//=============================================================================
		// MessageBoxを閉じる
		//=============================================================================
        public void MessageBoxHide() {
			GMCallQueue	queue			= new GMCallQueue(
                GMCallQueue.Types.MessageBoxHide
            );
			_GMCallQueueHelper.Add(queue);
		}
        
        public void ShowGrid(string group, List<DPoint> points, Color color, int renderQueue=3000) {
            GMCallQueue queue = new GMCallQueue(GMCallQueue.Types.ShowGrid);
            queue.String = group;
            queue.Color  = color;
            // The list itself is stored, not copied, and GMCallQueue.Dispose clears it, so a
            // caller that keeps this list sees it emptied once the queue is disposed.
            queue.Points = points;
            // The render queue travels in Index and is 3000 unless given.
            queue.Index  = renderQueue;
            _GMCallQueueHelper.Add(queue);
        }
        
        public void HideGrid(string group) {
            GMCallQueue queue = new GMCallQueue(GMCallQueue.Types.HideGrid);
            queue.String = group;
            _GMCallQueueHelper.Add(queue);
        }
        
        public void RefreshAppend(
            DisplayObject target,
            DisplayObjectController.AppendRefreshType refresh_type
        ) {
            GMCallQueue queue = new GMCallQueue(GMCallQueue.Types.RefreshAppend);
            queue.DisplayObject  = target;
            queue.Bit            = (int)refresh_type;
            _GMCallQueueHelper.Add(queue);
        }
        
        public void ScenarioComplete(){
			GMCallQueue	queue			= new GMCallQueue(
                GMCallQueue.Types.ScenarioComplete
            );
			_GMCallQueueHelper.Add(queue);
        }
        
        public void ChangeAvailableInput(bool flag){
            // Only a change is queued. Since the starting value is false, a first call with false
            // sends nothing, and the entry carries only its type, not the flag.
            if(flag == _AvailableInput) return;
            _AvailableInput = flag;

			GMCallQueue	queue			= new GMCallQueue(
                GMCallQueue.Types.ChangeAvailableInput
            );
			_GMCallQueueHelper.Add(queue);
        }
        
        public void SoundPlay(
            SoundItem.Types type,
            string id,
            bool is_play,
            float delay,
            float fade_time
        ){
            // Field mapping: Bit holds the sound type, String the id, Flag whether to play, Value1
            // the delay and Value2 the fade time.
            GMCallQueue queue = new GMCallQueue(GMCallQueue.Types.SoundPlay);
            queue.Bit    = (int)type;
            queue.String = id;
            queue.Flag   = is_play;
            queue.Value1 = delay;
            queue.Value2 = fade_time;
			_GMCallQueueHelper.Add(queue);
        }
		#endregion
		
		public void Dispose(){
			_GMCallQueueHelper = null;
		}
	}
}
