/*
 * Shows the goods for one shop mode: every shop item the player can buy, or the player's own items
 * to sell. The caller sets Type, EquipType and IsMaterial before adding the screen. Show then sets
 * the left help text, rebuilds _ItemList with its parallel label list in _RefreshList, and updates
 * the four material counts. A click on an entry looks up _ItemList by the button ID and hands the
 * item and the same filters to ShopDescScreen. Back returns to ShopGroupScreen when buying and to
 * ShopScreen when selling.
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

		/// <summary>商品リスト</summary>
	public class ShopListScreen : ListScreenBase {
		#region メンバ変数

		/// <summary>店の種類</summary>
		public ShopScreen.Types     Type;
		/// <summary>装備の種類</summary>
		public AG04Lib.Equip        EquipType;
		/// <summary>素材かどうか</summary>
		public bool                 IsMaterial;

		/// <summary>商品リスト</summary>
		private List<Item>          _ItemList;

		/// <summary>左半分のテキスト（説明）</summary>
		private TextObj             _LeftLabel;
		/// <summary>所持金テキスト</summary>
		private TextObj             _GoldTxt;
		/// <summary>素材の所持数リスト</summary>
		private TextObj[]           _MatTxtList;
		#endregion

		#region コンストラクタ

		/// <summary>コンストラクタ<para />
		/// 各UIを生成し、リストにポジションを渡す
		/// </summary>
		public ShopListScreen() {
					// フォント
			var spr_font_m  = DataManager.GetFont( SpriteFont.Type.Multi_M );
			// Multi_M is used for the help text and material counts, Multi_S2 for the gold amount.
			var spr_font_s2 = DataManager.GetFont( SpriteFont.Type.Multi_S2 );
					// 説明
			_LeftLabel = _ImageObjController.Add( new TextObj( new Rect( 20, 200, 300, spr_font_m.LineHeight*4 ),
					 spr_font_m, Color.white ) ) as TextObj;
					// 所持金テキスト
			_GoldTxt = _ImageObjController.Add( new TextObj( new Rect( 50, 400, 270, spr_font_s2.LineHeight ),
					 spr_font_s2, Color.white ) ) as TextObj;
						// 所持金アイコン
			ImageObj gold_ico = new ImageObj( 0, new Rect( 20, 400, 25, 24 ),
					 DataManager.GetTexture( "ico_gold" ), null, 1000 );
			// The gold icon is at x 20 and the gold text at x 50, sharing row y 400.
			_ImageObjController.Add( gold_ico );

					// 素材ビューア画像
			int mat_y = 140;
			// mat_y shifts the whole material block down by 140, so the viewer image starts at y
			// 514 and its header at 465.
			var ctrl_img_obj = new ImageObj( 0, new Rect( 37, 374+mat_y, 288, 105 ),
					DataManager.GetTexture( "mat_group" ), null, 1000 );
			ctrl_img_obj.IsMouseEnabled = false;
			_ImageObjController.Add( ctrl_img_obj );
					// 素材のヘッダ
			_ImageObjController.Add( new TextObj( new Rect( 50, 325+mat_y, 200, spr_font_m.LineHeight ),
					MsgLib.get( "menu/material" ), spr_font_m, Color.white, 2000 ) );
					// 素材の所持数
			_MatTxtList = new TextObj[4];
			// Lays the four count labels out in a 2x2 grid, using i % 2 for the column and i / 2
			// for the row. For example, i = 3 gives x 126 + 128 = 254 and y 382 + 140 + 54 = 576.
			for(int i = 0; i <_MatTxtList.Length; i++) {
				var mat_lbl = new TextObj( new Rect( 126 + 128*(i % 2), 382 + mat_y + 54*(i / 2), 45, spr_font_m.LineHeight ),
						 spr_font_m, Color.white );
				_MatTxtList[i] = mat_lbl;
				_ImageObjController.Add( mat_lbl );
			}
		}
		#endregion

		#region リスト更新メソッド

		/// <summary>リスト更新<para />
		/// 現在のアイテムリストを取得し、リストにポジションを渡す
		/// </summary>
		private void _RefreshList() {
					// フォント
			var spr_font_m  = DataManager.GetFont( SpriteFont.Type.Multi_M );
					// リスト生成
			_ItemList = new List<Item>();	// 各UIの商品リスト
			// labels and _ItemList are appended together in the same order, because the click
			// handler takes _ItemList[sender.ID] as the item behind a list entry.
			List<string> labels = new List<string>();	// 表示ラベルリスト
					// 一時リスト
			List<Item> lst = null;
					// 購入の場合は全アイテム
			if(Type == ShopScreen.Types.Buy)  { lst = DataManager.Items; }
					// 売る場合はプレイヤー所持アイテム
			else                              { lst = DataManager.PlayerData.Items; }
					// アイテムリストをソートしておく
			DataManager.PlayerData.SortItemList( lst );
					// 全アイテム取得
			foreach(var src_itm in lst) {
				// The source list is passed to SortItemList before the loop, and the loop then
				// filters it. Gold and equipped items are always skipped. Buying also skips items
				// not marked for the shop and items whose required scenario is not cleared.
				// Selling skips stacks of zero or fewer.
				if(src_itm.id == "gold") { continue; }	// 金は表示しない
					// 装備中は表示しない
				if(src_itm.isEquiped) { continue; }
					// 店に並ばないアイテムは表示しない
				if(Type == ShopScreen.Types.Buy && !src_itm.is_show_shop) { continue; }
					// 必要なシナリオが未クリアの場合は表示しない
				if(Type == ShopScreen.Types.Buy && src_itm.clear_sce != null &&
						!DataManager.Scenario.IsClear( src_itm.clear_sce )) { continue; }
					// 売る場合
				if(Type == ShopScreen.Types.Sell) {
									// 売る物がない場合
					if(src_itm.stackNum <= 0) { continue; }
				}

						// 表示対象アイテム
				var itm = src_itm;
						// コピー
				if(Type == ShopScreen.Types.Buy) { itm = src_itm.clone( true, false ); }
				// When buying, the entry is the result of clone(true, false) rather than the
				// DataManager.Items entry. When selling, it is the player's own item object.
				if(EquipType == AG04Lib.Equip.none) {
							// 以下2つ、どちらかがtrueの場合は表示対象アイテムに追加
					bool isAdd = false;
					// On the buy side, mat1 to mat4 appear only on the material tab, and any other
					// non-equipment item only on the item tab. For example, mat2 with IsMaterial
					// false is dropped, and an item whose eq_type is weapon is dropped from both
					// tabs.
					if(Type == ShopScreen.Types.Buy) {
									// 素材タブで素材の場合
						if(itm.id == "mat1" ||
								itm.id == "mat2" ||
								itm.id == "mat3" ||
								itm.id == "mat4") {
							isAdd = IsMaterial;
						}
									// 素材タブ外、素材ではない場合、装備品ではない場合
								else {
							isAdd = ( !IsMaterial && itm.eq_type == AG04Lib.Equip.none );
						}
					}
							// 売る
					else {
						// With EquipType none, selling admits every item that passed the earlier
						// filters, equipment included; ShopScreen sets EquipType to none for
						// selling.
						isAdd = true;
					}
					if(isAdd) {
						labels.Add( _GetLabel( itm, spr_font_m ) );	// 表示ラベルを作る
						_ItemList.Add( itm );	// 表示アイテム追加
					}
				}
						// 装備の種類によって判定
				else {
					// For an equipment tab, only items whose eq_type equals the chosen EquipType
					// are listed, in both buy and sell modes.
					if(itm.eq_type == EquipType) {
						labels.Add( _GetLabel( itm, spr_font_m ) );	// 表示ラベルを作る
						_ItemList.Add( itm );	// 表示アイテム追加
					}
				}
			}
					// リスト反映
			SetList( labels );
		}

		/// <summary>表示ラベル<para />
		/// 購入金額付きの表示テキスト取得
		/// </summary>
		/// <param name="item">リストのアイテム</param>
		/// <param name="font">リスト上に表示するフォント</param>
		/// <returns>リスト表示テキスト</returns>
		private string _GetLabel( Item item, SpriteFont font ) {
			// Buying shows getPrice and selling shows getSellPrice.
			int price;
			if(Type == ShopScreen.Types.Buy) { price = item.getPrice(); }
			else                             { price = item.getSellPrice(); }

			// The count is left out when buying, and when selling a single item; the name is then
			// trimmed to LIST_LABEL_WIDTH.
			if(Type == ShopScreen.Types.Buy ||
				(Type == ShopScreen.Types.Sell && item.stackNum == 1) ) {
						// 個数かかれなくする
				return font.TrimString( item.getName(), LIST_LABEL_WIDTH ) + "\r" + price + "G";
			}
			// A sold stack of more than one trims the name to 150 to make room for the count. For
			// example, a stack of 3 selling at 20 gives the trimmed name + "x3" + "\r20G".
			return font.TrimString( item.getName(), 150 ) + "x" + item.stackNum + "\r" + price + "G";
		}

		/// <summary>素材ラベル更新<para />
		/// 素材の所持数をラベルで反映
		/// </summary>
		private void _RefreshMatLabel() {
			// Label i shows the count of AG04Lib.ItemMaterialKeyList[i], so the first four keys of
			// that list fill the four grid cells. An item the player does not hold shows "0".
			for(int i = 0; i < _MatTxtList.Length; i++) {
				var txt_obj = _MatTxtList[i];
				var mat_id  = AG04Lib.ItemMaterialKeyList[i];
					// 素材所持していたら
				if(DataManager.PlayerData.ContainsItem( mat_id )) {
					var itm = DataManager.PlayerData.GetItem( mat_id );
					txt_obj.SetText( itm.stackNum.ToString() );
				}
					// 素材を所持してない場合
				else {
					txt_obj.SetText( "0" );
				}
			}
		}
		#endregion

		#region 表示メソッド
		/// <summary>表示</summary>
		/// <param name="scroll_type">スクロールタイプ</param>
		public override void Show( GUIScreen.ScrollType scroll_type ) {
			base.Show( scroll_type );
			_GoldTxt.SetText( "\r" + DataManager.PlayerData.GetGold() + "G" );
			// type is filled only when buying; the sell branch below does not use it.
			string type = null;
					// タイトルを装備の種類に応じて変更
			if(Type == ShopScreen.Types.Buy) {
				// The title follows the same tab choice as ShopGroupScreen: EquipType none with
				// IsMaterial gives materials, and none without it gives items.
				switch(EquipType) {
				case AG04Lib.Equip.none:	if(IsMaterial) { 
													type = MsgLib.get( "menu/material" ); 
												} else {
													type = MsgLib.get( "menu/item" );
												}		break;
				case AG04Lib.Equip.weapon:	type = MsgLib.get( "equip/sword" );	break;
				case AG04Lib.Equip.body:	type = MsgLib.get( "equip/armor" );	break;
				case AG04Lib.Equip.arm:		type = MsgLib.get( "equip/arm" );		break;
				case AG04Lib.Equip.amulet:	type = MsgLib.get( "equip/amulet" );break;
				}
			}

					// 購入から表示
			if(Type == ShopScreen.Types.Buy) {
				// The help text takes two lines: the tab name, then the buy help.
				_LeftLabel.SetText( type + "\n" +
						MsgLib.get( "shop/buy/help1" ) );
			}
					// 売却
			else {
				// Selling has no category title, so the sell heading takes the first line.
				_LeftLabel.SetText( MsgLib.get( "shop/sell" ) + "\n" +
						MsgLib.get( "shop/sell/help1" ) );
			}
					// リスト更新
			_RefreshList();
					// 素材の所持数ラベルを更新
			_RefreshMatLabel();
		}
		#endregion

		#region マウスイベント

		/// <summary>アイテムボタンの長押し確認</summary>
		/// <param name="sender">ボタンのイメージオブジェクト</param>
		protected override void _item_bt_HoldDown( ImageObj sender ) {
			// Holding back always returns to ShopScreen, whether buying or selling.
			switch(sender.ID) {
			case -1:
						// 店画面
				MainBehaviour.AddScreen( ScreenBase.ScreenType.ShopScreen );
				Hide( ScrollType.Right );
				break;
			}
		}
		/// <summary>商品ボタンの選択イベントハンドラ</summary>
		/// <param name="sender">ボタンのイメージオブジェクト</param>
		protected override void _item_bt_Click( ImageObj sender ) {
			// Base handling runs before the branch on ID.
			base._item_bt_Click( sender );
			switch(sender.ID) {
			case -1:
					// "戻る"選択
								// 商品種類選択画面
				if(Type == ShopScreen.Types.Buy) {
					// Buying came through ShopGroupScreen, so back returns there. Selling was
					// opened directly from ShopScreen, so back goes to ShopScreen.
					MainBehaviour.AddScreen( ScreenBase.ScreenType.ShopGroupScreen );
								// 店画面
				} else {
					MainBehaviour.AddScreen( ScreenBase.ScreenType.ShopScreen );
				}
								// 非表示にする
				Hide( ScrollType.Right );
				break;
			default:
						// 表示対象のアイテム保存
				var itm = _ItemList[sender.ID];
				// The item and all three filters are copied onto the shared ShopDescScreen before
				// it is added, so that screen has them when it is shown.
				var scrn = MainBehaviour.GetScreen( ScreenBase.ScreenType.ShopDescScreen ) as ShopDescScreen;
						// 説明画面に対象のアイテムを追加
				scrn.SelectItem = itm;
				scrn.Type       = this.Type;
				scrn.EquipType  = this.EquipType;
				scrn.IsMaterial = this.IsMaterial;
						// 説明画面を表示
				MainBehaviour.AddScreen( ScreenBase.ScreenType.ShopDescScreen, GUIScreen.ScrollType.Left );
								// 非表示にする
				Hide( ScrollType.None );
				break;
			}
		}
		#endregion

		#region 解除メソッド
		/// <summary>破棄</summary>
		public override void UnRegisterScreen() {
			// Clears and drops the item list, the label references and the material count labels
			// after base unregistration.
			base.UnRegisterScreen();
			if(_ItemList != null) { _ItemList.Clear(); }
			_ItemList = null;
			_LeftLabel = null;
			_GoldTxt = null;
					// 素材の所持数ラベルを消す
			for(int i = 0; i < _MatTxtList.Length; i++) {
				// Each count label reference is cleared before the array itself is dropped.
				_MatTxtList[i] = null;
			}
			_MatTxtList = null;
		}
		#endregion
	}
}
