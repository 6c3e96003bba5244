/*
 * Scrolling view of the game log. Each Show rebuilds the rows from GameScreen.LogList, with one
 * text object per entry sized to its wrapped height and 10 units between entries. Both a click and
 * a hold on the back button return to the game screen. A press records the pointer, Update shifts
 * the rows once the pointer has moved by more than MOUSE_MOVE_DIFF, and release stores the clamped
 * offset and redraws. Each text rect is kept in _DefaultRects at the same index as its object, so
 * scrolling can offset it.
 */
using UnityEngine;
using System.Collections.Generic;
using OBTANEX.DFont;
using OBTANEX.Data;
using OBTANEX.DGUI;
using OBTANEX.Lib;
using OBTANEX.Screens.GameScreenHelpers;

namespace OBTANEX.Screens
{
	public class LogTextScreen: GUIScreen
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
		
		public LogTextScreen()
			:base("list_back", true)
		{
			_UIObjs = new List<UIObj>();
			_DefaultRects = new List<Rect>();
			
			// The slider track takes no mouse input, so it never catches presses meant for the
			// screen.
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
			
			if(scroll_type == ScrollType.Left){
				_ScrollY = 0;
			}
			
			// The list is rebuilt on every show so that new log lines appear. The rows are plain
			// text with no click handlers.
			SetList(GameScreen.LogList, 0);
		}
		
		protected override void _item_bt_HoldDown (ImageObj sender)
		{
			int id = sender.ID;
			switch(id){
				case -1:
					//戻る
					MainBehaviour.AddScreen(ScreenType.GameScreen, ScrollType.None);
					Hide(ScrollType.Right);
					break;
			}
		}
		
		protected override void _item_bt_Click (ImageObj sender)
		{
			base._item_bt_Click(sender);
			int id = sender.ID;
			switch(id){
				case -1:
					//戻る
					MainBehaviour.AddScreen(ScreenType.GameScreen, ScrollType.None);
					Hide(ScrollType.Right);
					break;
			}
		}
		
		
		
		/// <summary>
		/// Old rows are removed and disposed before the new ones are built. Each entry is measured
		/// in a box 500 wide less the padding. For example, entries 40 and 80 high sit at y 10 and
		/// 60, so _ScrollHeight becomes 140.
		/// </summary>
		public void SetList(List<string> list, int padding_left = 0){
			for(int i=0;i<_UIObjs.Count; ++i){
				UIObj obj = _UIObjs[i];
				_ImageObjController.Remove(obj);
				obj.Dispose();
			}
			_UIObjs.Clear();
			_DefaultRects.Clear();
			
			// An empty log leaves no rows and hides the slider.
			if(list.Count == 0){
				_SliderImg.IsVisible = false;
				return;
			}
			
			SpriteFont sf = DataManager.GetFont(SpriteFont.Type.Multi_M);
			
            Rect rect = new Rect(0, 0, 500 - padding_left, DScreen.Rect.height);

            float recty = 10;
			for(int i=0; i<list.Count; ++i){
				string n = list[i];
				Rect r = sf.GetRect(n, rect);
                TextObj text = new TextObj(
                    new Rect(395 + padding_left, recty, rect.width, r.height), n, sf, Color.white, 2000);
                _UIObjs.Add(text);
				_ImageObjController.Add(text);
				
				_DefaultRects.Add(text.Rect);
				_ScrollHeight = text.Rect.yMax;
				
				recty += r.height + 10f;
			}
			
			// If the content is no taller than the slider travel, no scrolling is offered.
			// Otherwise the slider gets the visible share of the travel, and _ScrollHeight becomes
			// the largest upward offset.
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
				
				_ScrollHeight -= Screen.height-(10 * DScreen.ScreenScaleY);
				if(_ScrollY > 0)
					_ScrollY = 0;
				if(_ScrollY < -_ScrollHeight)
					_ScrollY = -_ScrollHeight;
				
				_ScrollUpdate(_ScrollY);
			}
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
				_ScrollY = (_MouseDownPos.y - Input.mousePosition.y) + _ScrollY;
				if(_ScrollY > 0)
					_ScrollY = 0;
				if(_ScrollY < -_ScrollHeight)
					_ScrollY = -_ScrollHeight;
				// The clamped offset is applied at once, so the rows rest exactly where it is
				// stored.
				_ScrollUpdate(_ScrollY);
			}
		}
		
		public override void Update ()
		{
			base.Update ();
			
			// A drag starts only after more than 10 units of vertical movement. MouseUpAll then
			// runs, so the drag is not taken as a button press.
			if(!_IsDragStart){
				float diff = _MouseDownPos.y-Input.mousePosition.y;
				if(diff>MOUSE_MOVE_DIFF || diff<-MOUSE_MOVE_DIFF){
					_IsDragStart = true;
					_ImageObjController.MouseUpAll();
				}
			}
			
			if(_UseScroll && _IsDrag && _IsDragStart){
				float sy = (_MouseDownPos.y - Input.mousePosition.y) + _ScrollY;
				_ScrollUpdate(sy);
			}
		}
		
		/// <summary>
		/// Clamps the offset and moves each text by it. The slider sits at y 10 at the top and at
		/// 10 plus the travel minus its own height at the bottom limit.
		/// </summary>
		private void _ScrollUpdate(float posY)
		{
			if(posY > 0)
				posY = 0;
			if(posY < -_ScrollHeight)
				posY = -_ScrollHeight;
			
			_SliderImg.y = -(-10+(posY/_ScrollHeight)*(_SliderHeight-_SliderImg.Rect.height));
			
			int cnt = 0;
			for(int i=0; i<_UIObjs.Count; ++i){
				UIObj uiObj = _UIObjs[i];
				uiObj.y = _DefaultRects[cnt++].y + posY;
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
		}
	}
}
