/*
 * Consumable list screen. Each Show rebuilds the list of held items, leaving out the four
 * materials, gold and equipped items, and fills four material count labels. The item list and the
 * label list are built side by side in the same order, and a click on a list entry uses its ID as
 * an index into _ItemList to pick the item handed to the item select screen. The back button, by
 * click or hold, returns to the menu screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using OBTANEX.Data;
using DGUI=OBTANEX.DGUI;
using OBTANEX.Lib;
using OBTANEX.Explore;	//Map用
using OBTANEX.DGraphics;
using DFont=OBTANEX.DFont;

namespace OBTANEX.Screens{
	/// <summary>
	/// 消耗品選択画面
	/// </summary>
	public class ItemScreen : ListScreenBase{
        DGUI.TextObj[]      _MatTxtList;
        /// <summary>
        /// Items behind the shown list entries, in the same order as the labels passed to SetList;
        /// rebuilt on every Show.
        /// </summary>
        List<Item>          _ItemList;        

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ItemScreen(){
            //---------------------------------------------
            // 画像の登録		
            //---------------------------------------------
            DFont.SpriteFont fnt = DataManager.GetFont(DFont.SpriteFont.Type.Multi_M);
            _ImageObjController.Add(new DGUI.TextObj(
                new Rect(50,230,200,fnt.LineHeight),
                MsgLib.get("menu/item"),fnt,Color.white
            ));

            _ImageObjController.Add(new DGUI.TextObj(
                new Rect(50,325,200,fnt.LineHeight),
                MsgLib.get("menu/material"),fnt,Color.white
            ));

			DGUI.ImageObj       image_mat = new DGUI.ImageObj (
				0,
				new Rect(37,374,288,105),
                DataManager.GetTexture("mat_group"),
				null,
				1000
			);
			// Background for the material counts; it takes no mouse input.
			image_mat.IsMouseEnabled = false;
			_ImageObjController.Add( image_mat );

            
			_MatTxtList = new DGUI.TextObj[]{
                new DGUI.TextObj(new Rect(126,382,45,fnt.LineHeight),fnt, Color.white,false,2000),
                new DGUI.TextObj(new Rect(254,382,45,fnt.LineHeight),fnt, Color.white,false,2000),
                new DGUI.TextObj(new Rect(126,436,45,fnt.LineHeight),fnt, Color.white,false,2000),
                new DGUI.TextObj(new Rect(254,436,45,fnt.LineHeight),fnt, Color.white,false,2000),
            };
            
			_ImageObjController.Add(_MatTxtList[ 0 ]);
			_ImageObjController.Add(_MatTxtList[ 1 ]);
			_ImageObjController.Add(_MatTxtList[ 2 ]);
			_ImageObjController.Add(_MatTxtList[ 3 ]);
		}
		
		public override void Show(Screens.GUIScreen.ScrollType scroll_type) {
		    base.Show(scroll_type);

            DFont.SpriteFont fnt = DataManager.GetFont(DFont.SpriteFont.Type.Multi_M);

            //所持品リストを作成
            if(_ItemList != null){
                this._ItemList.Clear();
                this._ItemList = null;
            }
            this._ItemList = new List<Item>();
            
            DataManager.PlayerData.SortItemList( DataManager.PlayerData.Items );
            List<string> string_list = new List<string>();
            foreach(Item item in DataManager.PlayerData.Items){
                //素材アイテム
                if(
                    item.id == "mat1" ||
                    item.id == "mat2" ||
                    item.id == "mat3" ||
                    item.id == "mat4" ||
                    item.id == "gold"
                ) continue;
                
                //装備品
                if(item.isEquiped) continue;
                
                // The name is trimmed to LIST_LABEL_WIDTH before the count is appended, so the
                // count is never cut off. A consumable with a stack of 3 reads as its name
                // followed by " x 3".
                string name = fnt.TrimString( item.getName() , LIST_LABEL_WIDTH );
                if(item.eq_type == AG04Lib.Equip.none){
                    //消耗品の場合
                    name += " x " + item.stackNum;
                }
                
                string_list.Add(name);
                this._ItemList.Add(item);
            }
            
            // Each kept item adds one label, so string_list and _ItemList stay the same length and
            // each index refers to the same item in both.
            SetList(
                string_list, 
                "list_bt_up","list_bt_down",0
            );
            
            // Same material lookup as GameScreenBase._RefreshMaterialLabel: four labels, and a
            // missing material shows 0.
            for(int i = 0;i < _MatTxtList.Length;i++){
                DGUI.TextObj txt = _MatTxtList[ i ];
                string mat_id = AG04Lib.ItemMaterialKeyList[ i ];
                if( DataManager.PlayerData.ContainsItem( mat_id ) ){
                    Item mat = DataManager.PlayerData.GetItem(mat_id);
                    txt.SetText( mat.stackNum.ToString() );
                }else{
                    txt.SetText( "0" );
                }
            }
		}

		protected override void _item_bt_HoldDown (DGUI.ImageObj sender){
            switch( sender.ID ){
				//戻るボタン
				case -1:
	                MainBehaviour.AddScreen(
	                   ScreenType.MenuScreen, 
	                   Screens.GUIScreen.ScrollType.None
	                );
    	            Hide( Screens.GUIScreen.ScrollType.Right );
				break;
			}
		}

        /// <summary>
        /// ボタンクリック時の処理
        /// </summary>
        protected override void _item_bt_Click(DGUI.ImageObj sender) {
        	base._item_bt_Click( sender );
            switch( sender.ID ){
				//戻るボタン
				case -1:
	                MainBehaviour.AddScreen(
	                   ScreenType.MenuScreen, 
	                   Screens.GUIScreen.ScrollType.None
	                );
    	            Hide( Screens.GUIScreen.ScrollType.Right );
				break;

                //アイテム選択
                default:
                    // Any ID other than -1 is taken as an index into _ItemList, so it must fall
                    // within the list built by the last Show.
                    Item it = _ItemList[ sender.ID ];
                    ((ItemSelectScreen)(MainBehaviour.GetScreen( ScreenType.ItemSelectScreen ))).SelectItem
                        = it;
                    MainBehaviour.AddScreen(
                       ScreenType.ItemSelectScreen, 
                       Screens.GUIScreen.ScrollType.Left
                    );
                    Hide( Screens.GUIScreen.ScrollType.None );
                break;
            }
        }

		public override void UnRegisterScreen(){
		    base.UnRegisterScreen();
            _MatTxtList=null;
            
            // Clears the list before dropping it; the items themselves are left alone.
            if(_ItemList != null){
                _ItemList.Clear();
            }
            _ItemList=null;
		}
	}
}
