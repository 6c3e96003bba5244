/*
 * Base for scrolling list screens. SetList turns a list of strings into rows: each row is a text
 * label over a clickable background whose ID is the row index, and subclasses can add more objects
 * per row through _AddList. Rows are stacked 83 units apart, and their starting rects are kept in
 * _DefaultRects in the same order as _UIObjs, text first and then background. A press records the
 * pointer, Update starts a drag once the pointer moves vertically by more than MOUSE_MOVE_DIFF and
 * shifts every row by that offset, and release folds the offset into _ScrollY, clamped between 0
 * and -_ScrollHeight. A slider on the right shows the position.
 */
using UnityEngine;
using System.Collections.Generic;
using OBTANEX.DFont;
using OBTANEX.Data;
using OBTANEX.DGUI;
using OBTANEX.Lib;

namespace OBTANEX.Screens
{
	public class ListScreenBase: GUIScreen
	{
		/** 使用フォント */
		public const SpriteFont.Type LIST_FONT = SpriteFont.Type.Multi_M;
		/** リストの文字幅 */
		public const int LIST_LABEL_WIDTH = 200;
		/** マウスの動作差分 */
		public const int MOUSE_MOVE_DIFF = 10;
		
		/** スクロールドラッグ中か？ */
		private bool _IsDrag;
		/** スクロールOKか */
		private bool _IsDragStart;
		/** マウスの押した時の座標 */
		private Vector3 _MouseDownPos;
		/** 登録されているUIリスト */
		protected List<UIObj> _UIObjs;
		/** リストのデフォルト座標 */
		protected List<Rect> _DefaultRects;
		
		/** スクロールエリアのスクロール量 */
		private float _ScrollY;
		/** スクロールエリアの高さ */
		private float _ScrollHeight;
		
		/** 使用できるか？ */
		private bool _UseScroll;
		/** スライダー */
		private ImageObj _SliderImg;
		/** スライダー高さ */
		private float _SliderHeight;
		
		/** Message */
		private TextObj _Message;
		
		public ListScreenBase()
			:base("list_back", true)
		{
			_UIObjs = new List<UIObj>();
			_DefaultRects = new List<Rect>();
			
			SpriteFont font = DataManager.GetFont(SpriteFont.Type.Multi_M);
			// The message holds the empty-list notice and is two lines tall.
			_Message = new TextObj(new Rect(520,100,300,font.LineHeight*2), font, Color.yellow, false, 2000);
			_ImageObjController.Add(_Message);
			
			// The slider track runs along the right edge. It takes no mouse input, so it never
			// catches row clicks.
			ImageObj obj = new ImageObj(0, new Rect(922,0, 46, DScreen.BASE_SCREEN_HEIGHT), DataManager.GetTexture("slider_back"), null, 500);
			obj.IsMouseEnabled = false;
			_ImageObjController.Add(obj);
			
			_SliderImg = new ImageObj(0, new Rect(939, 12, 12, 12), DataManager.GetTexture("slider"), null, 600);
			_SliderImg.IsMouseEnabled = false;
			_ImageObjController.Add(_SliderImg);
			
			// Slider travel in screen pixels: the full screen height minus 20 scaled units.
			_SliderHeight = Screen.height-(20*DScreen.ScreenScaleY);
		}
		
		public override void Show (ScrollType scroll_type)
		{
			base.Show(scroll_type);
			
			_IsDrag = false;
			_IsDragStart = false;
			
			// Only entry with a Left scroll resets the list to the top. Any other entry keeps the
			// previous offset.
			if(scroll_type == ScrollType.Left){
				_ScrollY = 0;
			}
		}
		
		/// <summary>
		/// Rebuilds the rows from scratch. Old rows are unsubscribed, removed and disposed first,
		/// so repeated calls never stack handlers. For example, three entries give backgrounds at y
		/// 12, 95 and 178, each 70 high, so _ScrollHeight ends at 248.
		/// </summary>
		public void SetList(List<string> list, string bt_up = "list_bt_up", string bt_down = "list_bt_down", int padding_left = 0){
			for(int i=0;i<_UIObjs.Count; ++i){
				UIObj obj = _UIObjs[i];
				if(obj is ImageObj){
					ImageObj image_obj = obj as ImageObj;
					image_obj.Click -= _item_bt_Click;
				}
				_ImageObjController.Remove(obj);
				obj.Dispose();
			}
			_UIObjs.Clear();
			_DefaultRects.Clear();
			
			// For an empty list the none message is shown and the slider hidden.
			if(list.Count == 0){
				_Message.SetText(MsgLib.get("info/list_none"));
				_SliderImg.IsVisible = false;
				return;
			}
			_Message.SetText(string.Empty);
			
			SpriteFont sf = DataManager.GetFont(SpriteFont.Type.Multi_M);
			Texture itemBack = DataManager.GetTexture(bt_up);
			Texture itemBackOver = DataManager.GetTexture(bt_down);
			
			for(int i=0; i<list.Count; ++i){
				string n = list[i];
				TextObj text = new TextObj(
					new Rect(395+padding_left, 30+83*i, 
							500-padding_left, sf.LineHeight), n, sf, Color.white, 2000);
				_UIObjs.Add(text);
				_ImageObjController.Add(text);

				ImageObj back = new ImageObj(i,
					new Rect(375, 12+83*i,
						553, 70),
					itemBack, itemBackOver, 1000);

				back.Click += _item_bt_Click;

				_UIObjs.Add(back);
				_ImageObjController.Add(back);

				_DefaultRects.Add(text.Rect);
				_DefaultRects.Add(back.Rect);

				// This value is overwritten on each pass, so after the loop it holds the bottom
				// edge of the last background.
				_ScrollHeight = back.Rect.yMax;
				
				// This is the per-row hook for subclasses. Anything it adds to _UIObjs needs a
				// matching entry in _DefaultRects, because _ScrollUpdate indexes both lists
				// together.
				_AddList(i);
			}
			
			// Scrolling is offered only when the content is taller than the slider travel.
			// Otherwise the slider is sized by the visible share; for example, a travel of 600
			// over content of 1200 gives a slider 300 high.
			if(_SliderHeight/_ScrollHeight >= 1)
			{
				_UseScroll = false;
				_SliderImg.IsVisible = false;
			}
			else
			{
				_UseScroll = true;
				_SliderImg.IsVisible = true;
				_SliderImg.height = (_SliderHeight/_ScrollHeight)*_SliderHeight;
				
				// From here on _ScrollHeight is the largest upward offset: the content height
				// minus the screen height less 10 scaled units. The saved _ScrollY is clamped into
				// that range.
				_ScrollHeight -= Screen.height-(10 * DScreen.ScreenScaleY);
				if(_ScrollY > 0)
					_ScrollY = 0;
				if(_ScrollY < -_ScrollHeight)
					_ScrollY = -_ScrollHeight;
				
				_ScrollUpdate(_ScrollY);
			}
		}
		
		protected virtual void _AddList(int index)
		{
		}
		
		protected override void _InputController_MouseDown ()
		{
			base._InputController_MouseDown ();
			if(_UseScroll){
				_IsDrag = true;
				_IsDragStart = false;
				_MouseDownPos = Input.mousePosition;
			}
		}
		
		protected override void _InputController_MouseUp ()
		{
			base._InputController_MouseUp ();
			if(_UseScroll){
				_IsDrag = false;
				_IsDragStart = false;
				// Mouse y grows upward, so dragging up by 50 adds -50 to the stored offset, which
				// moves the rows up by 50.
				_ScrollY = (_MouseDownPos.y - Input.mousePosition.y) + _ScrollY;
				if(_ScrollY > 0)
					_ScrollY = 0;
				if(_ScrollY < -_ScrollHeight)
					_ScrollY = -_ScrollHeight;
			}
		}
		
		public override void Update ()
		{
			base.Update ();
			
			// A drag counts as started only after more than 10 units of vertical movement. At that
			// point MouseUpAll is called on the controller, so the drag is not also taken as a row
			// press.
			if(!_IsDragStart){
				float diff = _MouseDownPos.y-Input.mousePosition.y;
				if(diff>MOUSE_MOVE_DIFF || diff<-MOUSE_MOVE_DIFF){
					_IsDragStart = true;
					_ImageObjController.MouseUpAll();
				}
			}
			
			if(_UseScroll && _IsDrag && _IsDragStart){
				// This live offset is only drawn. It is stored in _ScrollY on mouse up.
				float sy = (_MouseDownPos.y - Input.mousePosition.y) + _ScrollY;
				_ScrollUpdate(sy);
			}
		}
		
		/// <summary>
		/// Clamps the offset, places the slider and moves each object to its default y plus the
		/// offset. At offset 0 the slider sits at y 10; at the bottom limit it sits at 10 plus the
		/// travel minus the slider's own height.
		/// </summary>
		private void _ScrollUpdate(float posY)
		{
			if(posY > 0)
				posY = 0;
			if(posY < -_ScrollHeight)
				posY = -_ScrollHeight;
			
			_SliderImg.y = -(-10+(posY/_ScrollHeight)*(_SliderHeight-_SliderImg.Rect.height));
			
			for(int i=0; i<_UIObjs.Count; ++i){
				UIObj uiObj = _UIObjs[i];
				uiObj.y = _DefaultRects[i].y + posY;
			}
		}
		
		public override void UnRegisterScreen ()
		{
			base.UnRegisterScreen ();
			
			_UIObjs.Clear();
			_UIObjs = null;
			
			_DefaultRects.Clear();
			_DefaultRects = null;
			
			_SliderImg = null;
			
			_Message = null;
		}
	}
}
