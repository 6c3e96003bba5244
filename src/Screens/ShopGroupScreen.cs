/*
 * Builds the category menu of the buy shop: six buttons (materials, items, weapons, armour, arm
 * gear, amulets), each with an icon over it, plus the gold on hand and a Buy or Sell title.
 * ShopScreen sets Type before this screen is shown, and Show reads it to pick the title. A
 * category click writes Type, EquipType and IsMaterial into the shared ShopListScreen, shows that
 * screen and hides this one. ID -1, by click or hold, returns to ShopScreen.
 */
using UnityEngine;
using System;

using OBTANEX.Lib;
using OBTANEX.Explore;
using OBTANEX.Data;
using OBTANEX.DGUI;
using OBTANEX.DFont;

namespace OBTANEX.Screens {
		/// <summary>商品種類グループ（アイテム、武器、防具...）</summary>
	public class ShopGroupScreen : GUIScreen {
		#region メンバ変数

		/// <summary>ボタンのパディング</summary>
		private const int       BT_PADDING      = 85;
		/// <summary>店の種類</summary>
		public ShopScreen.Types Type;

		/// <summary>タイトルテキスト</summary>
		private TextObj         _TitleTxt;
		/// <summary>所持金のテキスト</summary>
		private TextObj         _GoldTxt;

		/// <summary>
		/// Maps a category button's index (its ImageObj ID) to an equip filter. Indices 0 and 1
		/// both map to none, and ShopListScreen tells them apart by IsMaterial. For example, button
		/// 4 maps to arm.
		/// </summary>
		private AG04Lib.Equip[] _Equips = new AG04Lib.Equip[] {
				AG04Lib.Equip.none,
				AG04Lib.Equip.none,
				AG04Lib.Equip.weapon,
				AG04Lib.Equip.body,
				AG04Lib.Equip.arm,
				AG04Lib.Equip.amulet };

		#endregion

		#region コンストラクタ

		/// <summary>コンストラクタ<para />
		/// 各UIを生成し、リストにポジションを渡す
		/// </summary>
		public ShopGroupScreen()
			: base( "list_back", true )
		{
					// フォント
			var spr_font_m  = DataManager.GetFont( SpriteFont.Type.Multi_M );
			// Multi_M sets the title, help and button labels, and the smaller Multi_S2 sets the
			// gold amount.
			var spr_font_s2 = DataManager.GetFont( SpriteFont.Type.Multi_S2 );
					// 店の種類テキスト
			_TitleTxt = _ImageObjController.Add( new TextObj( new Rect( 580, 50, 200, spr_font_m.LineHeight ),
					 spr_font_m, Color.yellow, false, 3000 ) ) as TextObj;
						// 説明
			_ImageObjController.Add( new TextObj( new Rect( 15, 200, 340, spr_font_m.LineHeight*2 ),
					MsgLib.get( "shop/help1" ), spr_font_m, Color.white, 3000 ) );
					// 所持金テキスト
			_GoldTxt = _ImageObjController.Add( new TextObj( new Rect( 50, 400, 270, spr_font_s2.LineHeight ),
					 spr_font_s2, Color.white ) ) as TextObj;
						// 所持金アイコン
			ImageObj gold_ico = new ImageObj( 0, new Rect( 20, 400, 25, 24 ),
					 DataManager.GetTexture( "ico_gold" ), null, 1000 );
			// The gold icon sits at x 20, just left of the gold text at x 50, on the same row at y
			// 400.
			_ImageObjController.Add( gold_ico );

					// 選択不可能アイコン
			ImageObj matter_ico = new ImageObj( 0, new Rect( 398, 130, 28, 28 ),
					DataManager.GetTexture( "ico_mat" ), null, 2000 );
			// Each category icon overlaps its button's row, which starts at y 107 + 85*i and is 70
			// high. For example, this one at y 130 lies inside button 0 (107 to 177), and the
			// amulet icon at 555 lies inside button 5 (532 to 602). Mouse input is turned off on
			// the icons so they take none themselves.
			matter_ico.IsMouseEnabled = false;
			_ImageObjController.Add( matter_ico );
			ImageObj item_ico = new ImageObj( 0, new Rect( 398, 215, 25, 24 ),
					DataManager.GetTexture( "ico_item" ), null, 2000 );
			item_ico.IsMouseEnabled = false;
			_ImageObjController.Add( item_ico );
			ImageObj weapon_ico = new ImageObj( 0, new Rect( 400, 300, 20, 28 ),
					DataManager.GetTexture( "ico_sword" ), null, 2000 );
			weapon_ico.IsMouseEnabled = false;
			_ImageObjController.Add( weapon_ico );
			ImageObj armor_ico = new ImageObj( 0, new Rect( 398, 385, 30, 29 ),
					DataManager.GetTexture( "ico_armor" ), null, 2000 );
			armor_ico.IsMouseEnabled = false;
			_ImageObjController.Add( armor_ico );
			ImageObj arm_ico = new ImageObj( 0, new Rect( 398, 473, 33, 30 ),
					DataManager.GetTexture( "ico_arm" ), null, 2000 );
			arm_ico.IsMouseEnabled = false;
			_ImageObjController.Add( arm_ico );
			ImageObj amulet_ico = new ImageObj( 0, new Rect( 398, 555, 30, 32 ),
					DataManager.GetTexture( "ico_amulet" ), null, 2000 );
			amulet_ico.IsMouseEnabled = false;
			_ImageObjController.Add( amulet_ico );

					// 商品種類ボタンリスト
			var labels = new string[] { MsgLib.get( "menu/material" ),
					MsgLib.get( "menu/item" ),
					MsgLib.get( "equip/sword" ),
					MsgLib.get( "equip/armor" ),
					MsgLib.get( "equip/arm" ),
					MsgLib.get( "equip/amulet" ) };
			// The loop index becomes the button ID, which later indexes _Equips, so the label
			// order must match the order of that array.
			for(int i = 0; i < labels.Length; i++) {
				var n_texture = DataManager.GetTexture( "list_bt_up" );
				var d_texture = DataManager.GetTexture( "list_bt_down" );
				// With BT_PADDING 85, button i sits at y 107 + 85*i. Its label sits 18 px lower at
				// 125 + 85*i and 50 px further right.
				var img_obj = new ImageObj( i, new Rect( 385, 107 + BT_PADDING*i, 553, 70 ), n_texture, d_texture, 1000 );
				// Every category button routes its click to the same handler, which branches on
				// sender.ID.
				img_obj.Click += ( sender ) => { _item_bt_Click( sender ); };
				_ImageObjController.Add( img_obj );
				img_obj.Label = new TextObj( new Rect( 435, 125 + BT_PADDING*i, 300, spr_font_m.LineHeight ),
						labels[i], spr_font_m, Color.white, 3000 );
				_ImageObjController.Add( img_obj.Label );
			}
		}

		#endregion

		#region 表示メソッド

		/// <summary>表示</summary>
		/// <param name="scroll_type">スクロールタイプ</param>
		public override void Show( GUIScreen.ScrollType scroll_type ) {
			base.Show( scroll_type );
			// The gold amount is read again on every Show, so it reflects purchases or sales made
			// on the list screens.
			_GoldTxt.SetText( "\r" + DataManager.PlayerData.GetGold() + "G" );
					// 店の種類タイトルを表示
			if(Type == ShopScreen.Types.Buy) { _TitleTxt.SetText( MsgLib.get( "menu/buy" ) ); }
			else                             { _TitleTxt.SetText( MsgLib.get( "menu/sell" ) ); }
		}

		#endregion

		#region マウスイベント

		/// <summary>アイテムボタンの長押し確認</summary>
		/// <param name="sender">ボタンのイメージオブジェクト</param>
		protected override void _item_bt_HoldDown( ImageObj sender ) {
			// Holding the back button (ID -1) does the same as clicking it: ShopScreen is queued
			// and this screen scrolls out to the right.
			switch(sender.ID) {
			case -1:
					// "戻る"選択
				MainBehaviour.AddScreen( ScreenBase.ScreenType.ShopScreen );
				Hide( ScrollType.Right );
				break;
			}
		}
		/// <summary>アイテムボタン選択イベントハンドラ</summary>
		/// <param name="sender">ボタンのイメージオブジェクト</param>
		protected override void _item_bt_Click( ImageObj sender ) {
			// Base handling runs before the branch on ID.
			base._item_bt_Click( sender );
			switch(sender.ID) {
			case -1:
					// "戻る"選択
								// 店画面を表示
				MainBehaviour.AddScreen( ScreenBase.ScreenType.ShopScreen );
								// 非表示にする
				Hide( ScrollType.Right );
				break;
			default:
									// リスト画面を表示
				var lst_scr = MainBehaviour.GetScreen( ScreenBase.ScreenType.ShopListScreen ) as ShopListScreen;
				// Only button 0 is the material tab; button 1 shares EquipType none but lists the
				// remaining non-equipment items.
				lst_scr.IsMaterial = (sender.ID == 0);
				// sender.ID indexes _Equips directly, so it is assumed to be 0 to 5 here. For
				// example, ID 3 gives body.
				lst_scr.EquipType  = _Equips[sender.ID];
									// 店の種類を反映
				lst_scr.Type = Type;
				// The list screen's fields are filled before it is added, because its Show builds
				// the list from Type, EquipType and IsMaterial.
				MainBehaviour.AddScreen( ScreenBase.ScreenType.ShopListScreen, GUIScreen.ScrollType.Left );
								// 非表示にする
				// The next screen scrolls in from the left, so this one hides without its own
				// scroll.
				Hide( ScrollType.None );
				break;
			}
		}
		#endregion

		#region 解除メソッド

		/// <summary>破棄</summary>
		public override void UnRegisterScreen() {
			// The base class is unregistered first, then the references this screen holds are
			// dropped.
			base.UnRegisterScreen();
			_Equips = null;
			_TitleTxt = null;
			_GoldTxt = null;
		}
		#endregion
	}
}
