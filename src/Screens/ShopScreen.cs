/*
 * Top shop menu with four slots: buy, sell, an empty slot, and equip. Buy sets Type Buy on
 * ShopGroupScreen and moves to it. Sell skips the category menu: it sets ShopListScreen to Type
 * Sell with EquipType none and moves straight there. Slot 2 does nothing. Equip opens EquipScreen
 * with its back target set to this screen. Back, by click or hold, goes to CityScreen.
 */
using UnityEngine;

using OBTANEX.Lib;
using OBTANEX.Data;
using OBTANEX.DGUI;


namespace OBTANEX.Screens {
	/// <summary>店選択</summary>
	public class ShopScreen : MenuScreenBase {
		/// <summary>店の種類</summary>
		public enum Types { 
						/// <summary>購入</summary>
						Buy,
						/// <summary>売却</summary>
						Sell
		};

		/// <summary>コンストラクタ<para />
		/// 各UIを生成し、リストにポジションを渡す
		/// </summary>
		public ShopScreen()
			: base( new string[] { MsgLib.get( "menu/buy" ),
					MsgLib.get( "menu/sell" ),
					null,
					MsgLib.get( "menu/equip" ) }, "shop_back" )
		{
					// 店タイトル
			var     font = DataManager.GetFont( DFont.SpriteFont.Type.Multi_M );
			// The shop title is the only element this screen adds to what the base menu builds.
			TextObj title = new TextObj( new Rect( 390, 50, 150, font.LineHeight ),
					 MsgLib.get( "menu/shop" ), font, Color.white );
			_ImageObjController.Add( title );
		}
		

		#region マウスイベント

		/// <summary>アイテムボタンの長押し確認</summary>
		/// <param name="sender">ボタンのイメージオブジェクト</param>
		protected override void _item_bt_HoldDown( ImageObj sender ) {
			// Holding back behaves like clicking it and returns to CityScreen.
			switch(sender.ID) {
			case -1:
					// "戻る"選択
				MainBehaviour.AddScreen( ScreenBase.ScreenType.CityScreen );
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
								// 町一覧画面を表示
				MainBehaviour.AddScreen( ScreenBase.ScreenType.CityScreen );
								// 非表示にする
				Hide( ScrollType.Right );
				break;
			// 購入・売却
			case 0:
			case 1:
				// type holds which screen to add. The matching screen's fields are set first, so
				// its Show sees the right mode.
				ScreenBase.ScreenType type;
				if(sender.ID == 0) {
					type = ScreenBase.ScreenType.ShopGroupScreen;
					( MainBehaviour.GetScreen( ScreenBase.ScreenType.ShopGroupScreen ) as ShopGroupScreen ).Type = Types.Buy;
				} else {
					// Sell also resets EquipType to none, which makes ShopListScreen list every
					// sellable item rather than one equipment kind.
					type = ScreenBase.ScreenType.ShopListScreen;
					( MainBehaviour.GetScreen( ScreenBase.ScreenType.ShopListScreen ) as ShopListScreen ).Type = Types.Sell;
					( MainBehaviour.GetScreen( ScreenBase.ScreenType.ShopListScreen ) as ShopListScreen ).EquipType = AG04Lib.Equip.none;
				}
						// リスト画面を表示
				MainBehaviour.AddScreen( type, GUIScreen.ScrollType.Left );
								// 非表示にする
				Hide( ScrollType.None );
				break;
					// 倉庫と入れ替え
			case 2:
				// Slot 2 has no label (null) and no action.
				break;
					// 装備
			case 3:
						// 装備画面
				var scr = MainBehaviour.GetScreen( ScreenBase.ScreenType.EquipScreen ) as EquipScreen;
				// EquipScreen is told to return here before it is added.
				scr.BackScreen = ScreenBase.ScreenType.ShopScreen;
				MainBehaviour.AddScreen( ScreenBase.ScreenType.EquipScreen, GUIScreen.ScrollType.Left );
						// 自分を非表示にする
				Hide( ScrollType.None );
				break;
			}
		}
		#endregion
	}
}
