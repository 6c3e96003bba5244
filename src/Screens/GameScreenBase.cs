/*
 * Base for exploration screens. The constructor lays out a fixed frame of images and text in one
 * ImageObjController, and the middle band left between the top strip and the bottom panel is kept
 * in _3DRect. Show and Hide call the base screen first and then the controller, so every frame
 * object moves with the screen. The top image and both bottom buttons share one virtual click
 * handler, which subclasses override and tell apart by ID (4, 0 and 1). UnRegisterScreen undoes
 * the wiring and drops the references, so the object cannot be used after it.
 */
using OBTANEX.Data;
using OBTANEX.DFont;
using OBTANEX.Explore;
using OBTANEX.DGraphics;
using OBTANEX.DGUI;
using OBTANEX.Lib;
using UnityEngine;

namespace OBTANEX.Screens{
    /// <summary>
    /// 探索系Screenの基底クラス
    /// </summary>
	public class GameScreenBase : X3DScreenBase {
		protected ImageObjController _ImageObjController;
		protected ImageObj _Button_Right;
		protected ImageObj _Button_Left;
        protected GameManager _GameManager;
        /// <summary>
        /// Area left for the 3D view; it is set once in the constructor from the top and bottom
        /// images.
        /// </summary>
        protected Rect _3DRect;
        protected TextObj _LogText;
        /// <summary>
        /// Four material count labels, filled by _RefreshMaterialLabel in the same order as
        /// AG04Lib.ItemMaterialKeyList.
        /// </summary>
        private TextObj[] _MatTxtList;
        protected ImageObj _TopImage;
        
        /////////////////////////////////////////////////
        //
        /////////////////////////////////////////////////
        public GameScreenBase(string bottom_img_key) {
            _ImageObjController = new ImageObjController();
            SpriteFont fnt      = DataManager.GetFont(SpriteFont.Type.Multi_M);
            SpriteFont fnt2     = DataManager.GetFont(SpriteFont.Type.Multi_S2);
            _LogText = new TextObj(
                new Rect(60,15,700,fnt.LineHeight),
                fnt, Color.white, true, 2000
            );
            _ImageObjController.Add(_LogText);
            
			//---------------------------------------------
			// 一番上に常駐の画像
			//---------------------------------------------
            _TopImage = new ImageObj(
                4,
                new Rect(0,0,DScreen.BASE_SCREEN_WIDTH,60),
                DataManager.GetTexture("game_status_up"),
				null, 0
            );
            this._TopImage.Click += new ImageObj.MouseEventHandler(_item_bt_Click);
			_ImageObjController.Add(_TopImage);

			//---------------------------------------------
			// 一番下に常駐の画像
			//---------------------------------------------
			ImageObj image_bottom = new ImageObj (
				0,
				new Rect(0,540,DScreen.BASE_SCREEN_WIDTH,100),
                DataManager.GetTexture(bottom_img_key),
				null,
				3
			);
			// The bottom panel has ID 0 like the left button, but it takes no mouse input and gets
			// no click handler, so among the handlers wired here ID 0 means the left button.
			image_bottom.IsMouseEnabled = false;
			_ImageObjController.Add (image_bottom);

            // Spans the full width between the strips. With the rects built above (top height 60,
            // bottom panel at y 540) this gives y 60 and height 480, provided the images report
            // the rects they were given.
            _3DRect = new Rect(
                0,_TopImage.Rect.height,
                _TopImage.Rect.width,image_bottom.Rect.y - _TopImage.Rect.height
            );
            
			_MatTxtList = new TextObj[]{
                new TextObj(new Rect(588,561,33,fnt2.LineHeight),fnt2, Color.white,false, 2000),
                new TextObj(new Rect(656,561,33,fnt2.LineHeight),fnt2, Color.white,false,2000),
                new TextObj(new Rect(588,597,33,fnt2.LineHeight),fnt2, Color.white,false,2000),
                new TextObj(new Rect(656,597,33,fnt2.LineHeight),fnt2, Color.white,false,2000),
            };
            
			_ImageObjController.Add(_MatTxtList[ 0 ]);
			_ImageObjController.Add(_MatTxtList[ 1 ]);
			_ImageObjController.Add(_MatTxtList[ 2 ]);
			_ImageObjController.Add(_MatTxtList[ 3 ]);
            
			//---------------------------------------------
			// 移動ボタンLeft
			//---------------------------------------------
            _Button_Left = new ImageObj(
				0,
				new Rect(10,547,252,90),
                DataManager.GetTexture("s_bt_up"),
                DataManager.GetTexture("s_bt_down"), 1000
			);
            this._Button_Left.Click += new ImageObj.MouseEventHandler(_item_bt_Click);
			_ImageObjController.Add( _Button_Left );

			//---------------------------------------------
			// 攻撃ボタンRight
			//---------------------------------------------
            _Button_Right = new ImageObj(
				1,
				new Rect(705,547,252,90),
                DataManager.GetTexture("s_bt_up"),
                DataManager.GetTexture("s_bt_down"), 1000
			);
            this._Button_Right.Click += new ImageObj.MouseEventHandler(_item_bt_Click);
			_ImageObjController.Add( _Button_Right );
		}
        
        public GameManager GameManager{
            get{
                return _GameManager;
            }
            set{
                _GameManager = value;
            }
        }

        /// <summary>
        /// 素材のラベル情報だけ再取得する
        /// </summary>
        protected void _RefreshMaterialLabel(){
            // Runs over all four labels, so ItemMaterialKeyList needs at least four entries. A
            // material the player doesn't hold shows 0 rather than keeping the old text.
            for(int i = 0;i < _MatTxtList.Length;i++){
                TextObj txt = _MatTxtList[ i ];
                string mat_id = AG04Lib.ItemMaterialKeyList[ i ];
                if( DataManager.PlayerData.ContainsItem( mat_id ) ){
                    Item mat = DataManager.PlayerData.GetItem(mat_id);
                    txt.SetText( mat.stackNum.ToString() );
                }else{
                    txt.SetText( "0" );
                }
            }
        }

        //---------------------------------------------
        // アイテム画像上でのマウスイベント
        //---------------------------------------------
        /// <summary>
        /// Shared click handler; the top image and both action buttons all route here, told apart
        /// by their ImageObj ID.
        /// </summary>
        protected virtual void _item_bt_Click(ImageObj sender) {}
        
        public override void Show(GUIScreen.ScrollType dir) {
            base.Show(dir);
            // The base screen goes first, then the frame objects; Hide keeps the same order.
            this._ImageObjController.Show();
        }
        
        public override void Hide(GUIScreen.ScrollType dir = GUIScreen.ScrollType.None) {
            base.Hide(dir);
            this._ImageObjController.Hide();
        }
        
        public override void UnRegisterScreen() {
            base.UnRegisterScreen();
            // Removes the handler from every image, including ones that never had it. In C#
            // removing a delegate that isn't attached does nothing, and a new delegate for the
            // same method and target compares equal, so this detaches the ones added in the
            // constructor.
            foreach(ImageObj img in _ImageObjController.Images) {
            	img.Click -= new ImageObj.MouseEventHandler(_item_bt_Click);
            }
            
            // The controller is disposed and nulled, so Show, Hide, _RefreshMaterialLabel or a
            // second UnRegisterScreen after this would hit null references.
            _ImageObjController.Dispose();
            _ImageObjController = null;
			_Button_Right = null;
			_Button_Left = null;
            _LogText = null;
            _MatTxtList = null;
            _TopImage = null;
        }
	}
}
