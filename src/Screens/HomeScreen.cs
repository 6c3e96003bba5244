/*
 * Home menu screen. The base gets five button labels and a background key, and the click cases 0
 * to 4 follow that label order (equipment, stored items, trap setup, settings, exit to title); ID
 * -1 is the back button to the city. The constructor lays out a title and a column of stat labels,
 * and Show refills them from the player data and the scenario each time the screen opens. Exiting
 * to the title takes three steps: the exit button disables input and opens message box 1000, its
 * Click handler chooses how the box hides, and the Closed handler re-enables input and, on Yes,
 * saves and moves to the save screen.
 */
using System;
using UnityEngine;
using OBTANEX.Data;
using DGUI=OBTANEX.DGUI;
using OBTANEX.Lib;
using OBTANEX.Explore;	//Map用
using DFont=OBTANEX.DFont;

namespace OBTANEX.Screens{
	/// <summary>
	/// ホーム画面
	/// </summary>
	public class HomeScreen : MenuScreenBase{
	    DGUI.TextObj        _PlayerName  ;
        DGUI.TextObj        _PlayerLvTxt  ;
        DGUI.TextObj        _PlayerHpTxt  ;
        DGUI.TextObj        _PlayerTpTxt  ;
        DGUI.TextObj        _GoldTxt  ;
        DGUI.TextObj        _ExpTxt  ;
        DGUI.TextObj        _SceLvTxt  ;
        DGUI.TextObj        _SceExpTxt  ;
        /// <summary>
        /// One message box shared by this screen. Its ID tells the handlers which question was
        /// asked, and only 1000 is used.
        /// </summary>
        DGUI.MessageBox     _MessageBox;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HomeScreen() : base(
            new string[]{
                MsgLib.get("menu/equip"),
                MsgLib.get("home/store_item"),
                MsgLib.get("home/trap_setup"),
                MsgLib.get("menu/conf"),
                MsgLib.get("home/exit_title"),
            },
			"menu_back"
		){
            _MessageBox = new DGUI.MessageBox(
                _ImageObjController
            );	
            // Click reacts to the button press and Closed to the box closing; UnRegisterScreen
            // removes both handlers.
            _MessageBox.Click += new DGUI.MessageBox.MouseEventHandler(_MessageBox_Click);
            _MessageBox.Closed += new DGUI.MessageBox.ClosedEventHandler(_MessageBox_Closed);

            //---------------------------------------------
            // 画像の登録
            //---------------------------------------------
            DFont.SpriteFont fnt = DataManager.GetFont(DFont.SpriteFont.Type.Multi_M);
            _ImageObjController.Add(new DGUI.TextObj(
                new Rect(445,60,100,fnt.LineHeight),
                MsgLib.get("city/home"),fnt,Color.yellow
            ));

            // Stat rows step down 52 pixels from y=237: Lv 237, HP 289, TP 341, and so on to
            // scenario exp at 549; i++ gives the order.
            int i = 0;
            int add = 52;
            _PlayerName = new DGUI.TextObj(
                new Rect(40,174,500,fnt.LineHeight),
                fnt,Color.white
            );
            _ImageObjController.Add( _PlayerName );

            _PlayerLvTxt = new DGUI.TextObj(
                new Rect(40,237 + ( add * i++ ),500,fnt.LineHeight),
                fnt,Color.white
            );
            _ImageObjController.Add( _PlayerLvTxt );
            
            _PlayerHpTxt = new DGUI.TextObj(
                new Rect(40,237 + ( add * i++ ),500,fnt.LineHeight),
                fnt,new Color(1.0f,0.4039216f,0.4039216f)
            );
            _ImageObjController.Add( _PlayerHpTxt );

            _PlayerTpTxt = new DGUI.TextObj(
                new Rect(40,237 + ( add * i++ ),500,fnt.LineHeight),
                fnt,new Color(0.4784314f,0.7372549f,1.0f)
            );
            _ImageObjController.Add( _PlayerTpTxt );

            _GoldTxt = new DGUI.TextObj(
                new Rect(40,237 + ( add * i++ ),500,fnt.LineHeight),
                fnt,Color.yellow
            );
            _ImageObjController.Add( _GoldTxt );

            _ExpTxt = new DGUI.TextObj(
                new Rect(40,237 + ( add * i++ ),500,fnt.LineHeight),
                fnt,Color.white
            );
            _ImageObjController.Add( _ExpTxt );

            _SceLvTxt = new DGUI.TextObj(
                new Rect(40,237 + ( add * i++ ),500,fnt.LineHeight),
                fnt,Color.white
            );
            _ImageObjController.Add( _SceLvTxt );

            _SceExpTxt = new DGUI.TextObj(
                new Rect(40,237 + ( add * i++ ),500,fnt.LineHeight),
                fnt,Color.white
            );
            _ImageObjController.Add( _SceExpTxt );
		}

        //-------------------------------------------
        //  MessageBoxを閉じたときに発動
        //-------------------------------------------
        void _MessageBox_Closed(DGUI.MessageBox.Buttons button){
            // Buttons come back on for any box that closes, whatever the answer, undoing the
            // disable done by the exit button.
            this._ButtonEnabled( true );
            switch( _MessageBox.ID ){
                //タイトルに戻るConfirm
                case 1000:
                    if( button == DGUI.MessageBox.Buttons.Yes ){
                        // Saves to slot 1 before leaving, then prepares the save screen: Init in
                        // save mode, SaveToScreen set to the title and SaveToUnregScreen set to
                        // the city. All of this happens before AddScreen, so the screen opens
                        // already configured.
                        DataManager.Save(
                    		DataManager.SaveSlot.Slot1,
							DataManager.GetSaveData(
							    null,
							    DataManager.PlayerData.Player.getSnapshotString( true, 0 )
							),
							1.0f
						);
                        
                        ((SaveScreen)(MainBehaviour.GetScreen( ScreenType.SaveScreen ))).Init(
							SaveScreen.Types.Save
						);
                        ((SaveScreen)(MainBehaviour.GetScreen( ScreenType.SaveScreen ))).SaveToScreen
                            = ScreenType.TitleScreen;
                        ((SaveScreen)(MainBehaviour.GetScreen( ScreenType.SaveScreen ))).SaveToUnregScreen
                            = ScreenType.CityScreen;
                        MainBehaviour.AddScreen(
                           ScreenType.SaveScreen, 
                           Screens.GUIScreen.ScrollType.None
                        );
                        Hide( Screens.GUIScreen.ScrollType.None );
                    }
                break;
            }
        }
        
        void _MessageBox_Click(DGUI.MessageBox.Buttons button){
            switch( _MessageBox.ID ){
                case 1000:
                    // Yes hides the box with a black fade and No with an alpha fade, passing 1 and
                    // -1 respectively as the second argument.
                    if( button == DGUI.MessageBox.Buttons.Yes ){
                        _MessageBox.Hide( DGUI.MessageBox.HideType.Black,1 );
                    }else{
                        _MessageBox.Hide( DGUI.MessageBox.HideType.Alpha,-1 );
                    }
                break;
            }
        }

		//=============================================================================
		// ボタンの有効判定
		//=============================================================================
		private void _ButtonEnabled( bool flag ){
			// Toggles mouse input on every menu button and the back button together, so none of
			// the screen's buttons can be clicked while the exit box is open.
			for(int i = 0;i < _MenuButtons.Count;i++){
                DGUI.ImageObj    img = _MenuButtons[ i ];
                                 img.IsMouseEnabled = flag;
            }
			_BackButton.IsMouseEnabled = flag;
		}
		
		public override void Show(Screens.GUIScreen.ScrollType scroll_type) {
		    base.Show(scroll_type);
		    
            Chr hero   = DataManager.PlayerData.Player;
            // Gold stays 0 when the player holds no gold item; otherwise it is the stack size.
            int gold = 0;
            if(DataManager.PlayerData.ContainsItem("gold")){
                Item item = DataManager.PlayerData.GetItem("gold");
                gold = item.stackNum;
            }
            
            _PlayerName.SetText( hero.getName() );
            // Each label is a localized caption, a carriage return and the value. HP shows current
            // over maximum, for example 35/50.
            _PlayerLvTxt.SetText( MsgLib.get("status/lv") + "\r" + hero.lv );
            _PlayerHpTxt.SetText( 
		        MsgLib.get("status/hp") +
		        "\r" +
		        hero.hp +
		        "/" +
		        hero.mhp
	        );
            // The TP label shows only DataManager.PlayerData.TrapGaugeMax, not a current value.
            _PlayerTpTxt.SetText( 
		        MsgLib.get("status/tp") +
		        "\r" +
		        DataManager.PlayerData.TrapGaugeMax
	        );
            _GoldTxt.SetText( MsgLib.get("menu/gold") + "\r" + gold );
            // The experience text comes from AG04Lib.getExpStr, using level and current exp.
            _ExpTxt.SetText( MsgLib.get("menu/exp") + "\r" + AG04Lib.getExpStr(hero.lv,hero.exp) );

            ScenarioController sce = DataManager.Scenario;
            _SceLvTxt.SetText(MsgLib.get("home/scelv") + "\r" + sce.Lv);
            // Scenario exp shows the current value over the amount from GetNextExp.
            _SceExpTxt.SetText(
                MsgLib.get("home/sceexp") + "\r" +
                sce.Exp + "/" + sce.GetNextExp()
            );
		}

		/// <summary>
		/// Holding the back button does the same as clicking it: the city screen opens and this one
		/// slides out to the right. Other IDs are ignored when held.
		/// </summary>
		protected override void _item_bt_HoldDown (DGUI.ImageObj sender){
            switch( sender.ID ){
				//戻るボタン
				case -1:
	                MainBehaviour.AddScreen(
	                   ScreenType.CityScreen, 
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
        	// Base handling runs first, then this screen's switch on the button ID.
        	base._item_bt_Click( sender );
            switch( sender.ID ){
				//戻るボタン
				case -1:
	                MainBehaviour.AddScreen(
	                   ScreenType.CityScreen, 
	                   Screens.GUIScreen.ScrollType.None
	                );
    	            Hide( Screens.GUIScreen.ScrollType.Right );
				break;
				
                //装備品を見る
                case 0:
                    ((EquipScreen)(MainBehaviour.GetScreen( ScreenType.EquipScreen ))).BackScreen
                        = ScreenType.HomeScreen;
                    MainBehaviour.AddScreen(
                       ScreenType.EquipScreen, 
                       Screens.GUIScreen.ScrollType.Left
                    );
                    Hide( Screens.GUIScreen.ScrollType.None );
                break;
                
                //所持品の管理
    			case 1:
                    MainBehaviour.AddScreen(
                       ScreenType.StoreScreen, 
                       Screens.GUIScreen.ScrollType.Left
                    );
    	            Hide( Screens.GUIScreen.ScrollType.None );
    			break;
                
                //罠の管理
                case 2:
                    MainBehaviour.AddScreen(
                       ScreenType.TrapSetupScreen, 
                       Screens.GUIScreen.ScrollType.Left
                    );
                    Hide( Screens.GUIScreen.ScrollType.None );
                break;
				
    			case 3:
    				((ConfScreen)(MainBehaviour.GetScreen( ScreenType.ConfScreen ))).BackScreen
    					= ScreenType.HomeScreen;
                    MainBehaviour.AddScreen(
                       ScreenType.ConfScreen, 
                       Screens.GUIScreen.ScrollType.Left
                    );
                    Hide( Screens.GUIScreen.ScrollType.None );
    			break;

                //終了ボタン
                case 4:
                    // The exit button doesn't change screens. It blocks the buttons and asks for
                    // confirmation in box 1000, and _MessageBox_Closed does the rest.
                    _IsButtonClick = false;
                    this._ButtonEnabled( false );
                    this._MessageBox.Show(
                        1000,
                        MsgLib.get("home/exit_title?"),
                        DGUI.MessageBox.Buttons.Yes | DGUI.MessageBox.Buttons.No,
                        DGUI.MessageBox.TextAlign.MiddleCenter, false
                    );    
                break;

            }
        }
        
		public override void UnRegisterScreen(){
		    base.UnRegisterScreen();
            _PlayerName  = null;
            _PlayerLvTxt  = null;
            _PlayerHpTxt  = null;
            _PlayerTpTxt  = null;
            _GoldTxt  = null;
            _ExpTxt  = null;
            _SceLvTxt  = null;
            _SceExpTxt  = null;
            // Handlers are removed before the box is disposed. New delegates for the same method
            // and target compare equal, so these detach the ones added in the constructor.
            this._MessageBox.Click -= new DGUI.MessageBox.MouseEventHandler(this._MessageBox_Click);
            this._MessageBox.Closed -= new DGUI.MessageBox.ClosedEventHandler(_MessageBox_Closed);
            _MessageBox.Dispose();
            _MessageBox = null;
		}
	}
}
