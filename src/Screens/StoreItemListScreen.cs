/*
 * Lists the player's carried items of one category so they can be moved into storage. Materials,
 * gold and equipped items are left out. Choosing a single item moves it at once if
 * CheckMoveStoreItem allows. A larger stack opens a NumericStepper, and _NumStep_Closed moves the
 * chosen count. A refused move plays a cancel sound and opens a MessageBox. Screen buttons stay
 * disabled while the stepper or message box is open, and the box's click handler enables them
 * again. Button -2 switches to StoreItemVaultScreen with StoreItemScreen set to Eject.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using OBTANEX.Lib;
using OBTANEX.Explore;
using OBTANEX.Data;
using OBTANEX.DGUI;
using OBTANEX.DFont;

namespace OBTANEX.Screens {

		/// <summary>倉庫リスト</summary>
	class StoreItemListScreen : ListScreenBase {
		#region メンバ変数
		/// <summary>装備の種類</summary>
		public AG04Lib.Equip      EquipType;

		/// <summary>倉庫内アイテムリスト</summary>
		private List<Item>        _ItemList;

		/// <summary>左半分のテキスト（説明）</summary>
		private TextObj           _LeftLabel;

		/// <summary>個数変更ステッパー</summary>
		private NumericStepper    _NumStep;
		/// <summary>選択されたアイテム</summary>
		private Item              _SelectItem;
		/// <summary>倉庫から出すボタン</summary>
		private ImageObj          _GoStoreBt;

		/// <summary>メッセージボックス</summary>
		private MessageBox        _MessageBox;
		#endregion

		#region コンストラクタ
		/// <summary>コンストラクタ<para />
		/// 各UIを生成し、リストにポジションを渡す
		/// </summary>
		public StoreItemListScreen() {
					// フォント
			var spr_font_m = DataManager.GetFont( SpriteFont.Type.Multi_M );
					// 説明
			_LeftLabel = _ImageObjController.Add( new TextObj( new Rect( 20, 360, 300, spr_font_m.LineHeight*3 ),
					 spr_font_m, Color.white ) ) as TextObj;
					// 倉庫へ移動ボタン
			_GoStoreBt = new ImageObj( -2, new Rect( 10, 184, 328, 122 ), 
					DataManager.GetTexture( "bt_up" ), DataManager.GetTexture( "bt_down" ) );
			// This button uses ID -2, so its click reaches the case -2 branch of the shared
			// handler.
			_GoStoreBt.Click += ( sender ) => { _item_bt_Click( sender ); };
			_ImageObjController.Add( _GoStoreBt );
					// ラベル
			_GoStoreBt.Label = _ImageObjController.Add( new TextObj( new Rect( 40, 230, 300, spr_font_m.LineHeight ),
					 MsgLib.get( "store_item/go_store_item" ), spr_font_m, Color.white ) ) as TextObj;
					// 個数変更ステッパー
			_NumStep = new NumericStepper( _ImageObjController );
			// The stepper and message box events are subscribed here and removed again in
			// UnRegisterScreen.
			_NumStep.Closed += _NumStep_Closed;
					// メッセージボックス
			_MessageBox = new MessageBox( _ImageObjController );
			_MessageBox.Click += _MessageBox_Click;
		}

		/// <summary>メッセージボックスクリックイベントハンドラ</summary>
		/// <param name="button">ボタン</param>
		private void _MessageBox_Click( MessageBox.Buttons button ) {
					// 各ボタンを操作可能に
			_SetMouseEnabled( true );
			// Dismissing the message box is what enables the buttons again after a refused move.
			_IsButtonClick = false;
		}

		/// <summary>アイテム個数変更</summary>
		/// <param name="is_ok">"OK"選択か</param>
		/// <param name="value">変更した値</param>
		private void _NumStep_Closed( bool is_ok, int value ) {
					// 値の更新
			if(is_ok) {
									// 変更する個数のアイテム作成
				Item item       = _SelectItem.clone( true, false );
				// The capacity check uses a clone holding only the chosen count, not the whole
				// stack. For example, choosing 2 from a stack of 5 checks an item with stackNum 2.
				item.stackNum   = value;
									// 倉庫へ移動
									// 入れられる場合
				if(DataManager.PlayerData.CheckMoveStoreItem( item )) {
					SoundController.EffPlay( "sys_select4" );
					// The move uses the original _SelectItem together with the chosen count.
					DataManager.PlayerData.MoveStoreItem( _SelectItem, false, value );
					_RefreshList();
				}
								// 入れられない場合
				else {
					SoundController.EffPlay( "sys_cancel" );
					// This returns early without enabling the buttons again; they stay disabled
					// until the message box is clicked.
					_MessageBox.Show( 1000, MsgLib.get( "store_item/!move1" ), MessageBox.Buttons.OK,
							MessageBox.TextAlign.Center, true, true );
					_IsButtonClick = false;
					return;
				}
			}
						// 各ボタンを操作可能に
			_SetMouseEnabled( true );
			_IsButtonClick = false;
		}
		#endregion

		#region 表示メソッド

		/// <summary>表示</summary>
		/// <param name="scroll_type">スクロールタイプ</param>
		public override void Show( GUIScreen.ScrollType scroll_type ) {
			// The left text is the category name followed by the help line.
			base.Show( scroll_type );
			string type = null;
					// 装備の種類
			switch(EquipType) {
			case AG04Lib.Equip.none:	type = MsgLib.get( "menu/item" );	break;
			case AG04Lib.Equip.weapon:	type = MsgLib.get( "equip/sword" );	break;
			case AG04Lib.Equip.body:	type = MsgLib.get( "equip/armor" );	break;
			case AG04Lib.Equip.arm:		type = MsgLib.get( "equip/arm" );		break;
			case AG04Lib.Equip.amulet:	type = MsgLib.get( "equip/amulet" );	break;
			}
					// 説明テキスト
			_LeftLabel.SetText( type + "\n" + MsgLib.get( "store_item/help2" ) );
					// リスト反映
			_RefreshList();
		}

		#endregion

		#region リスト更新メソッド

		/// <summary>リスト更新</summary>
		private void _RefreshList() {
					// フォント
			var spr_font_m = DataManager.GetFont( SpriteFont.Type.Multi_M );

					// リスト生成
			_ItemList = new List<Item>();	// 各UIの商品リスト
			// labels and _ItemList are filled in step, because the default click branch indexes
			// _ItemList by sender.ID.
			List<string> labels = new List<string>();	// 表示ラベルリスト
					// アイテムリストをソートしておく
			DataManager.PlayerData.SortItemList( DataManager.PlayerData.Items );
					// 所持アイテム取得
			foreach(var itm in DataManager.PlayerData.Items) {
				// mat1 to mat4 and gold are left out, then equipped items.
				if(itm.id == "mat1" || 
						itm.id == "mat2" || 
						itm.id == "mat3" || 
						itm.id == "mat4" || 
						itm.id == "gold" ) { continue; }	// 素材、金は除外
						// 装備中は表示しない
				if(itm.isEquiped) { continue; }
					// 共通アイテムの場合
				if(EquipType == AG04Lib.Equip.none) {
									// 装備品ではない場合
					if(itm.eq_type == AG04Lib.Equip.none) {
						// On the item tab, the label is the trimmed name plus " x " and the count.
						// For example, a stack of 4 ends in " x 4".
						labels.Add( spr_font_m.TrimString( itm.getName(), LIST_LABEL_WIDTH ) + " x " + itm.stackNum );	// 表示ラベルを作る
						_ItemList.Add( itm );	// 表示アイテム追加
					}
				}
						// 装備の種類によって判定
				else {
					if(itm.eq_type == EquipType) {
						// On an equipment tab, the label is only the untrimmed name, with no
						// count.
						labels.Add( itm.getName() );	// 表示ラベルを作る
						_ItemList.Add( itm );	// 表示アイテム追加
					}
				}
			}
					// リスト反映
			SetList( labels );
		}
		#endregion

		#region マウスイベント

		/// <summary>各ボタンを操作可能に切り替え</summary>
		/// <param name="flag">操作可能にするならtrue</param>
		private void _SetMouseEnabled( bool flag ) {
			// Sets every ImageObj in _UIObjs, then _GoStoreBt and _BackButton by name.
			for(int i = 0; i < _UIObjs.Count; i++) {
				var obj = _UIObjs[i];
				if(obj is ImageObj) {
					var img_obj = (ImageObj)obj;
					img_obj.IsMouseEnabled = flag;
				}
			}
			_GoStoreBt.IsMouseEnabled = flag;
			_BackButton.IsMouseEnabled = flag;
		}

		/// <summary>アイテムボタンの長押し確認</summary>
		/// <param name="sender">ボタンのイメージオブジェクト</param>
		protected override void _item_bt_HoldDown( ImageObj sender ) {
			// Holding back goes to StoreScreen, while clicking back goes to StoreItemScreen.
			switch(sender.ID) {
			case -1:
						// 倉庫画面
				MainBehaviour.AddScreen( ScreenBase.ScreenType.StoreScreen );
				Hide( ScrollType.Right );
				break;
			}
		}
		/// <summary>アイテムボタン選択イベントハンドラ</summary>
		/// <param name="sender">ボタンのイメージオブジェクト</param>
		protected override void _item_bt_Click( ImageObj sender ) {
			base._item_bt_Click( sender );
			switch(sender.ID) {
			case -1:
					// "戻る"選択
								// 倉庫アイテム画面
				MainBehaviour.AddScreen( ScreenBase.ScreenType.StoreItemScreen );
								// 非表示にする
				Hide( ScrollType.Right );
				break;
			// StoreItemScreen's Type is set to Eject before the vault screen opens, and the vault
			// screen is given the same equipment filter.
			case -2:
					// 倉庫から出すボタン選択
						// 倉庫選択で移動後の場所を出すに設定
				( MainBehaviour.GetScreen( ScreenBase.ScreenType.StoreItemScreen ) as StoreItemScreen ).Type 
						= StoreItemScreen.Types.Eject;
						// 倉庫アイテム画面
				var scr = MainBehaviour.GetScreen( ScreenBase.ScreenType.StoreItemVaultScreen ) as StoreItemVaultScreen;
						// 装備の種類
				scr.EquipType = EquipType;
						// 画面を入れ替え
				MainBehaviour.AddScreen( ScreenBase.ScreenType.StoreItemVaultScreen, GUIScreen.ScrollType.Left );
						// 非表示にする
				Hide( ScrollType.None );
				break;
			default:
						// 所持アイテム選択
							// アイテム保存
				_SelectItem = _ItemList[sender.ID];
							// 個数変更ステッパー表示
				if(_SelectItem.stackNum != 1) {
					// The stepper is shown with the help text, the values 1 and 1, and the stack
					// size as its last argument. Input stays disabled until _NumStep_Closed runs.
					_NumStep.Show( MsgLib.get( "store_item/help4" ), 1, 1, _SelectItem.stackNum );
								// 各ボタンを操作不可能に
					_SetMouseEnabled( false );
				}
							// 1個の場合は確認なしで入れ替え
				else {
									// 倉庫内に入れられる場合
					if(DataManager.PlayerData.CheckMoveStoreItem( _SelectItem )) {
						// A single item moves whole without the stepper, and the list is rebuilt
						// to drop or update it.
						SoundController.EffPlay( "sys_select4" );
						DataManager.PlayerData.MoveStoreItem( _SelectItem, false, 
								_SelectItem.stackNum );
						_RefreshList();
					}
									// 倉庫内に入れられない場合
					else {
						SoundController.EffPlay( "sys_cancel" );
						// Buttons are disabled while the message box is open; _MessageBox_Click
						// enables them again.
						_MessageBox.Show( 1000, MsgLib.get( "store_item/!move1" ), MessageBox.Buttons.OK,
								MessageBox.TextAlign.Center, true, true );
								// 各ボタンを操作不可能に
						_SetMouseEnabled( false );
					}
				}
				// _IsButtonClick is cleared after every item click, whether the move ran, failed,
				// or was deferred to the stepper.
				_IsButtonClick = false;
				break;
			}
		}
		#endregion

		#region 解除メソッド
		/// <summary>破棄</summary>
		public override void UnRegisterScreen() {
			// The stepper is unsubscribed and disposed before base unregistration.
			_NumStep.Closed -= _NumStep_Closed;
			_NumStep.Dispose();
			_NumStep = null;
			base.UnRegisterScreen();
			if(_ItemList != null) { _ItemList.Clear(); }
			_ItemList = null;
			_LeftLabel = null;
			_SelectItem = null;
			_GoStoreBt = null;
			// The message box is unsubscribed before it is disposed.
			_MessageBox.Click -= _MessageBox_Click;
			_MessageBox.Dispose();
			_MessageBox = null;
		}
		#endregion
	}
}
