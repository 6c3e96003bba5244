/*
 * Builds a scrollable list of every trap in DataManager.TrapDB.List, lets the player toggle which
 * ones to equip (at most seven), and writes the choice back to TrapDB.ActiveList. Show rebuilds
 * the rows from the current active list. Each row button carries its trap's index as its ID, so a
 * click maps straight to _EnabledList. MouseDown, Update and MouseUp move every row by offsetting
 * its stored default rectangle, while a slider thumb tracks the position. Leaving with unsaved
 * toggles asks for confirmation through a message box, and the apply button commits the selection
 * and returns home.
 */
using UnityEngine;
using System.Collections.Generic;
using OBTANEX;
using OBTANEX.DGraphics;
using OBTANEX.DGUI;
using OBTANEX.DFont;
using OBTANEX.Lib;
using OBTANEX.Explore;
using OBTANEX.Data;
using System;

namespace OBTANEX.Screens
{
	/// <summary>
	/// 罠一覧と設定クラス.
	/// </summary>
	public class TrapSetupScreen : GUIScreen
	{
		/// <summary>
		/// Unscaled top of the list area. Multiplied by DScreen.ScreenScaleY, it is both the
		/// resting scroll offset and the upper clamp.
		/// </summary>
		private const int SCROLL_TOP = 120;
		
		/// <summary>
		/// 装備できる罠の数.
		/// </summary>
		private const int HAVE_TRAP_NUM = 7;
		
		/// <summary>
		/// Set on mouse down only when scrolling is possible and cleared on mouse up. _IsDragStart
		/// becomes true once the pointer has moved more than 10 pixels vertically, and Update
		/// scrolls only while both are true.
		/// </summary>
		private bool _IsDrag;
		private bool _IsDragStart;
		
		/// <summary>
		/// ドラッグの基準点.
		/// </summary>
		private Vector3 _MouseDownPos;
		
		/// <summary>
		/// リスト化したUI.
		/// </summary>
		protected List<UIObj> _UIObjs;
		
		/// <summary>
		/// UIの初期座標.
		/// </summary>
		protected List<Rect> _DefaultRects;
		
		/// <summary>
		/// Committed offset added to each row's default y. It changes only on mouse up, so Update
		/// previews drag positions without storing them.
		/// </summary>
		private float _ScrollY;
		
		/// <summary>
		/// First holds the bottom (yMax) of the last row button. When scrolling is enabled, the
		/// scaled screen height minus 10 is subtracted, and the result is the largest upward
		/// offset, so -_ScrollHeight is the lower clamp.
		/// </summary>
		private float _ScrollHeight;
		
		private bool _UseScroll;
		
		private ImageObj _SliderImg;
		
		/// <summary>
		/// Track length in screen pixels: the screen height minus 20 and minus the scaled
		/// SCROLL_TOP.
		/// </summary>
		private float _SliderHeight;
		
		/// <summary>
		/// 現在何の罠が選択されているかどうか.
		/// </summary>
		private List<bool> _EnabledList;
		/// <summary>
		/// Header icons for the traps currently toggled on; _RefreshEnabledIcon rebuilds them from
		/// scratch.
		/// </summary>
		private List<ImageObj> _EnabledIcons;

		private MessageBox _MessageBox;
		
		/// <summary>
		/// 変更を加えたかどうか..
		/// </summary>
		private bool _IsEdit;

		/// <summary>
		/// Its ID of -2 selects the apply branch in _item_bt_Click.
		/// </summary>
		private ImageObj _ApplyBt;
						
		/// <summary>
		/// Creates the fixed parts of the screen: legend icons and labels, the apply button, the
		/// slider track and thumb, the header strip and the message box. The list rows are created
		/// later by _SetList.
		/// </summary>
		public TrapSetupScreen () : base ("list_back", true)
		{
			_UIObjs = new List<UIObj> ();
			_DefaultRects = new List<Rect> ();
			
			SpriteFont font = DataManager.GetFont (SpriteFont.Type.Multi_M);
			
			//フォントの読み込みと共に左側のやつらを作成
			_ImageObjController.Add (new ImageObj (0, new Rect (20, 400, 22, 22), DataManager.GetTexture ("trap_wall_ico"), null));
			_ImageObjController.Add (new ImageObj (0, new Rect (20, 500, 22, 22), DataManager.GetTexture ("trap_self_ico"), null));
			string label_str1 = MsgLib.get ("trap/ic_wall");
			string label_str2 = MsgLib.get ("trap/ic_self");
			Rect str1_rect = font.GetRect (label_str1, DScreen.Rect);
			Rect str2_rect = font.GetRect (label_str2, DScreen.Rect);
			_ImageObjController.Add (new TextObj (new Rect (20, 430, str1_rect.width, font.LineHeight), label_str1, font, Color.white));
			_ImageObjController.Add (new TextObj (new Rect (20, 530, str2_rect.width, font.LineHeight), label_str2, font, Color.white));
			
			//装備ボタン
			_ApplyBt = _ImageObjController.Add (new ImageObj (-2, new Rect (10, 209, 328, 122), DataManager.GetTexture ("bt_up"), DataManager.GetTexture ("bt_down"))) as ImageObj;
			_ApplyBt.Click += _item_bt_Click;
			_ApplyBt.Label = _ImageObjController.Add (new TextObj (new Rect (40, 255, 100, font.LineHeight), MsgLib.get ("trap/equip"), font, Color.white)) as TextObj;
			
			//スライダーを作る
			ImageObj slider_back = new ImageObj (0, new Rect (922, 120, 46, 520), DataManager.GetTexture ("slider_back"), null, 500);
			slider_back.IsMouseEnabled = false;

			_ImageObjController.Add (slider_back);
			
			// The thumb starts 12 units high, and _SetList resizes it to the visible fraction of
			// the list.
			_SliderImg = new ImageObj (0, new Rect (939, 12, 12, 12), DataManager.GetTexture ("slider"), null, 600);
			_SliderImg.IsMouseEnabled = false;
			
			_ImageObjController.Add (_SliderImg);
			
			//先に計算しておくのだ
			_SliderHeight = Screen.height - (20.0f + SCROLL_TOP * DScreen.ScreenScaleY);
			
			// Header strip covering the 120 units above the list; _RefreshEnabledIcon places its
			// icons inside this band at y 31.
			_ImageObjController.Add (new ImageObj (-100, new Rect (360, 0, 602, 120), DataManager.GetTexture ("trap_list"), null, 2500));
			
			_EnabledList = new List<bool> ();
			_EnabledIcons = new List<ImageObj> ();
			
			_MessageBox = new MessageBox (_ImageObjController);
			_MessageBox.Click += _MessageBox_Click;
		}

		/// <summary>
		/// Lazily matches an opening {...} tag, the text after it and a closing {/...} tag, so
		/// replacing a match removes the whole tagged span, text included. For example,
		/// "a{c}red{/c}b" becomes "ab".
		/// </summary>
		private static System.Text.RegularExpressions.Regex _DelColorTagReg = new System.Text.RegularExpressions.Regex ("{.*?}.*?{/.*?}");

		/// <summary>
		/// Yes discards the toggles and returns home. No re-enables the buttons that were disabled
		/// when the box opened.
		/// </summary>
		void _MessageBox_Click (MessageBox.Buttons button)
		{
			if (button == MessageBox.Buttons.Yes) {
				//ホームに戻る
				MainBehaviour.AddScreen (ScreenType.HomeScreen, ScrollType.None);
				
				Hide (ScrollType.Right);
			} else {
				//Noの時

				_IsButtonClick = false;
				_SetMouseEnabled (true);
			}
		}
		
		/// <summary>
		/// 選択されている罠を装備.
		/// </summary>
		void _ApplySetTrap ()
		{
			// Rebuilds the active list from scratch. Index i of _EnabledList stands for
			// TrapDB.List[i], because _SetList filled both in the same order.
			DataManager.TrapDB.ActiveList.Clear ();
			
			for (int i = 0; i < _EnabledList.Count; i++) {
				bool do_equip = _EnabledList [i];
				Trap trap = DataManager.TrapDB.List [i];
				
				if (do_equip) {
					DataManager.TrapDB.ActiveList.Add (trap);
				}
			}
			
			// Traps are inserted in TrapDB.List order, and SortActiveList is then applied to the
			// result.
			DataManager.TrapDB.SortActiveList ();
		}

		/// <summary>
		/// 画面が見えるとき.
		/// </summary>
		public override void Show (ScrollType scroll_type)
		{
			//ボタンフラグ落とす
			base.Show (scroll_type);

			//編集状態はなし
			_IsEdit = false;
			
			// Choosing Yes in the confirmation hides the screen while its buttons are still
			// disabled, so they are re-enabled on every Show.
			_SetMouseEnabled (true);

			// The rows are rebuilt on every Show so that they reflect the current
			// TrapDB.ActiveList.
			_SetList ();
		}
		
		/// <summary>
		/// 罠のリストを表示.
		/// </summary>
		private void _SetList ()
		{
			// margin_x is 0, so every column sits at its fixed x; span_y is the vertical pitch of
			// one row.
			int margin_x = 0;
			int span_y = 110;
			
			string bt_name = "list_bt_up3";
			string press_bt_name = "list_bt_down3";
		
			// Detaches the click handler from each old row object before removing it from the
			// controller and disposing it.
			foreach (UIObj ui_obj in _UIObjs) {
				if (ui_obj is ImageObj) {
					ImageObj image_obj = ui_obj as ImageObj;
					
					image_obj.Click -= _item_bt_Click;
				}
				
				_ImageObjController.Remove (ui_obj);
				
				ui_obj.Dispose ();
			}
			
			_UIObjs.Clear ();
			_DefaultRects.Clear ();
			
			//選択リストをクリア
			_EnabledList.Clear ();
			
			//フォント作成
			SpriteFont name_font = DataManager.GetFont (SpriteFont.Type.Multi_M);
			SpriteFont description_font = DataManager.GetFont (SpriteFont.Type.Multi_S2);
			SpriteFont material_font = DataManager.GetFont (SpriteFont.Type.Multi_S);
			
			Texture unpressed_bt_tex = DataManager.GetTexture (bt_name);
			Texture pressed_bt_tex = DataManager.GetTexture (press_bt_name);
			
			// Each trap gets one row of five to seven objects: name, description, grade text,
			// background button, icon, and optional self and wall icons. Every object added to
			// _UIObjs gets a _DefaultRects entry at the same index, and _ScrollUpdate relies on
			// that pairing.
			for (int i = 0; i < DataManager.TrapDB.List.Count; i++) {
				Trap trap = DataManager.TrapDB.List [i];
				
				//選択されているかどうか
				bool is_pressed = false;
				
				// Compares against ActiveList by reference to decide whether the row starts out
				// pressed.
				for (int j = 0; j < DataManager.TrapDB.ActiveList.Count; j++) {
					Trap active_trap = DataManager.TrapDB.ActiveList [j];
					
					if (active_trap == trap) {
						is_pressed = true;
						break;
					}
				}
				
				//アクティブかどうか
				_EnabledList.Add (is_pressed);

				int mapX = 460 + margin_x;
				// Row i is offset by span_y * i. For example, row 2 places its name at y 25 + 220
				// = 245 before scrolling.
				int mapY = 25 + span_y * i;
				//項目作成
				TextObj name_obj = _ImageObjController.Add (new TextObj (new Rect (mapX, mapY, 300 - margin_x, name_font.LineHeight), trap.getName(), name_font, Color.white)) as TextObj;
				_UIObjs.Add (name_obj);

				string s = trap.getDescription();
				// Line breaks and tagged spans are stripped from the description before it is
				// shown in the row.
				s = s.Replace ("\n", string.Empty);
				s = _DelColorTagReg.Replace (s, string.Empty);

				mapX = 460 + margin_x;
				mapY = 70 + span_y * i;
				TextObj description_obj = _ImageObjController.Add (new TextObj (new Rect (mapX, mapY, 480 - margin_x, description_font.LineHeight), s, description_font, Color.white)) as TextObj;
				_UIObjs.Add (description_obj);

				string grade = string.Empty;
				// Each material count becomes a two-character field: 0 prints "--", 1 to 9 get a
				// leading zero, and larger values print as they are. Fields are separated by four
				// spaces, so {0, 5, 12} gives "--    05    12".
				for (int m = 0; m < trap.material.Length; m++) {
					if (trap.material [m] == 0) {
						grade += "--";
					} else if (trap.material [m] < 10) {
						grade += "0";
						grade += trap.material [m];
					} else {
						grade += string.Empty;
						grade += trap.material [m];
					}

					if (m < trap.material.Length - 1) {
						grade += "    ";
					}
				}

				mapX = 776 + margin_x;
				mapY = 16 + span_y * i;
				TextObj grade_obj = _ImageObjController.Add (new TextObj (new Rect (mapX, mapY, 160, material_font.LineHeight), grade, material_font, Color.white)) as TextObj;
				_UIObjs.Add (grade_obj);

				//下地のボタン作成
				ImageObj bt_obj;

				// A pressed row swaps the two textures so that its resting image is the pressed
				// one; _item_bt_Click swaps them again on each toggle.
				if (is_pressed) {
					// ID i links this button to _EnabledList[i] and TrapDB.List[i].
					bt_obj = new ImageObj (i, new Rect (375, 12 + span_y * i, 559, 100), pressed_bt_tex, unpressed_bt_tex);
				} else {
					bt_obj = new ImageObj (i, new Rect (375, 12 + span_y * i, 559, 100), unpressed_bt_tex, pressed_bt_tex);
				}

				bt_obj.Click += _item_bt_Click;
				_UIObjs.Add (bt_obj);
				_ImageObjController.Add (bt_obj);

				//アイコン作成
				ImageObj icon = new ImageObj (i, new Rect (390, 22 + span_y * i, 64, 64), Resources.Load (trap.iconKey) as Texture, null, 1100);

				// Mouse input is turned off so the icon does not act as a button of its own.
				icon.IsMouseEnabled = false;

				_UIObjs.Add (icon);
				_ImageObjController.Add (icon);
				
				_DefaultRects.Add (name_obj.Rect);
				_DefaultRects.Add (description_obj.Rect);
				_DefaultRects.Add (grade_obj.Rect);
				_DefaultRects.Add (bt_obj.Rect);
				_DefaultRects.Add (icon.Rect);
				
				//ここでどっちに罠を置くか決める
				
				int setX = 900;
				
				// A trap whose target is both gets the self icon at x 900, and the wall icon then
				// moves 36 to the left to x 864. Without the self icon, the wall icon takes x 900.
				if (trap.target == AG04Lib.Target.both) {
					ImageObj self_icon = new ImageObj (i, new Rect (setX, 39 + span_y * i, 27, 27), DataManager.GetTexture ("trap_self_ico"), null, 1100);

					self_icon.IsMouseEnabled = false;

					_UIObjs.Add (self_icon);
					_ImageObjController.Add (self_icon);
					
					_DefaultRects.Add (self_icon.Rect);
					
					setX -= 36;
				}
				
				if (trap.put_wall) {
					ImageObj wall_icon = new ImageObj (i, new Rect (setX, 39 + span_y * i, 27, 27), DataManager.GetTexture ("trap_wall_ico"), null, 1100);

					wall_icon.IsMouseEnabled = false;

					_UIObjs.Add (wall_icon);
					_ImageObjController.Add (wall_icon);
					
					_DefaultRects.Add (wall_icon.Rect);
				}

				// Overwritten for every row, so after the loop it is the bottom of the last
				// button. With no traps, it keeps its previous value.
				_ScrollHeight = bt_obj.Rect.yMax;
			}
			
			//リストの幅が収まっている時はスクロールできないようにする
			if (_SliderHeight / _ScrollHeight >= 1.0f) {
				// The whole list fits within the track, so dragging is disabled, the thumb is
				// hidden, and _ScrollHeight stays at the list bottom.
				_UseScroll = false;
				_SliderImg.IsVisible = false;
			} else {
				_UseScroll = true;
				_SliderImg.IsVisible = true;
				// The thumb length is the visible fraction of the track: a track of 600 and a list
				// bottom of 1200 give a 300-unit thumb.
				_SliderImg.height = (_SliderHeight / _ScrollHeight) * _SliderHeight;

				// Turns _ScrollHeight into the maximum upward offset. For example, a list bottom
				// of 1200, screen height of 768 and scale of 1 give 1200 - 758 = 442.
				_ScrollHeight -= Screen.height - 10 * DScreen.ScreenScaleY;
			}
			
			// Each rebuild resets the list to its top position.
			_ScrollY = SCROLL_TOP * DScreen.ScreenScaleY;
			
			_ScrollUpdate (SCROLL_TOP * DScreen.ScreenScaleY);
			
			//有効な罠にアイコンをつける
			_RefreshEnabledIcon ();
		}

		/// <summary>
		/// Rebuilds the header icons, one per enabled trap, packed left to right in list order at
		/// 80-unit steps from x 388. The third enabled trap therefore lands at x 548.
		/// </summary>
		private void _RefreshEnabledIcon ()
		{
			for (int i = 0; i < _EnabledIcons.Count; i++) {
				ImageObj obj = _EnabledIcons [i];
				_ImageObjController.Remove (obj);
				obj.Dispose ();
			}
			_EnabledIcons.Clear ();

			int count = 0;
			for (int i = 0; i < _EnabledList.Count; i++) {
				bool enabled = _EnabledList [i];
				Trap trap = DataManager.TrapDB.List [i];

				if (enabled) {
					ImageObj obj = _ImageObjController.Add (new ImageObj (0, new Rect (388 + 80 * count, 31, 64, 64), Resources.Load (trap.iconKey) as Texture, null, 2501)) as ImageObj;
					_EnabledIcons.Add (obj);
					count++;
				}
			}
		}

		/// <summary>
		/// Records the drag anchor. Update treats the gesture as a scroll only after it sees more
		/// than 10 pixels of movement.
		/// </summary>
		protected override void _InputController_MouseDown ()
		{
			base._InputController_MouseDown ();
			
			if (_UseScroll) {
				_IsDrag = true;
				_IsDragStart = false;
					
				_MouseDownPos = Input.mousePosition;
			}
		}

		protected override void _InputController_MouseUp ()
		{
			base._InputController_MouseUp ();
			
			if (_UseScroll) {
				_IsDrag = false;
				_IsDragStart = false;
			
				// Commits the drag. Input.mousePosition y grows upward while GUI y grows downward,
				// so dragging down gives a positive delta that moves the rows down. A press
				// without movement adds 0.
				_ScrollY = _MouseDownPos.y - Input.mousePosition.y + _ScrollY;
				
				//端を超えてたら戻す
				if (_ScrollY > SCROLL_TOP * DScreen.ScreenScaleY) {
					// Clamped to the same range that _ScrollUpdate applies.
					_ScrollY = SCROLL_TOP * DScreen.ScreenScaleY;
				}
				
				if (_ScrollY < -_ScrollHeight) {
					//リストの領域を超えない程度に超えるように調整
					
					_ScrollY = -_ScrollHeight;
				}
			}
		}

		public override void Update ()
		{
			base.Update ();
			
			// Drag handling is suspended while the confirmation box is showing.
			if (_MessageBox.IsShow) {
				return;
			}
			
			//スライダー位置の更新とコンポーネントの移動
			
			if (!_IsDragStart) {
				// Measured from the latest mouse-down point. Once the movement exceeds 10 pixels,
				// the gesture counts as a drag and MouseUpAll releases every pressed button.
				float drag = _MouseDownPos.y - Input.mousePosition.y;
				
				//ある程度ドラッグしてたら判定する
				if (drag > 10.0f || drag < -10.0f) {
					_IsDragStart = true;
					
					//ここですべてのボタンを未クリックに戻す
					_ImageObjController.MouseUpAll ();
				}
			}
			
			if (_UseScroll && _IsDrag && _IsDragStart) {
				// Shows the live position without changing _ScrollY; MouseUp commits the value.
				_ScrollUpdate (_MouseDownPos.y - Input.mousePosition.y + _ScrollY);
			}
		}
		
		/// <summary>
		/// スクロールバーを更新.
		/// </summary>
		/// <param name='posY'>
		/// 座標のみで操作する場合.
		/// </param>
		private void _ScrollUpdate (float posY)
		{
			// Clamps posY between -_ScrollHeight and the scaled SCROLL_TOP, then places the thumb.
			// At the top position the thumb sits at scaled top + 10. At -_ScrollHeight the
			// fraction reaches -1, which adds the track length minus the thumb height. Every row
			// object then moves to its default y plus posY.
			if (posY > SCROLL_TOP * DScreen.ScreenScaleY) {
				posY = SCROLL_TOP * DScreen.ScreenScaleY;
			}
			
			if (posY < -_ScrollHeight) {
				posY = -_ScrollHeight;
			}
			
			//スライダー
			_SliderImg.y = -(-10f + ((posY - SCROLL_TOP * DScreen.ScreenScaleY) / (_ScrollHeight + SCROLL_TOP * DScreen.ScreenScaleY)) * (_SliderHeight - _SliderImg.Rect.height)) + SCROLL_TOP * DScreen.ScreenScaleY;
			
			//配置を変更
			for (int i = 0; i < _UIObjs.Count; i++) {
				// Depends on _UIObjs and _DefaultRects having matching indices.
				UIObj ui_obj = _UIObjs [i];
				
				ui_obj.y = _DefaultRects [i].y + posY;
			}
		}

		/// <summary>
		/// Applies the flag to the back and apply buttons and to every ImageObj in the rows, icons
		/// included. Text objects are skipped.
		/// </summary>
		private void _SetMouseEnabled (bool flag)
		{
			_BackButton.IsMouseEnabled = flag;
			_ApplyBt.IsMouseEnabled = flag;
			
			for (int i = 0; i < _UIObjs.Count; i++) {
				UIObj ui_obj = _UIObjs [i];
				
				if (ui_obj is ImageObj) {
					ImageObj image_obj = ui_obj as ImageObj;
					image_obj.IsMouseEnabled = flag;
				}
			}
		}

		/// <summary>
		/// Holding a row down toggles it in the same way as a click.
		/// </summary>
		protected override void _item_bt_HoldDown (ImageObj sender)
		{
			_item_bt_Click (sender);
		}

		/// <summary>
		/// Dispatches on sender.ID: -1 is the back button, -2 is the apply button, and any other
		/// value is a row index.
		/// </summary>
		protected override void _item_bt_Click (ImageObj sender)
		{
			base._item_bt_Click (sender);
			
			switch (sender.ID) {
			//戻る
			case -1:
				// When there are unsaved toggles, asks for confirmation and disables input until
				// the box is answered.
				if (_IsEdit) {
					//本当にやめるか
					_IsButtonClick = false;
					_SetMouseEnabled (false);
					_MessageBox.Show (1000, MsgLib.get ("trap_setup/confirm?"), MessageBox.Buttons.YesNo, MessageBox.TextAlign.Center, true, true);
				} else {
					//ホームに戻る
					MainBehaviour.AddScreen (ScreenType.HomeScreen, ScrollType.None);
					
					Hide (ScrollType.Right);
				}
				break;
			case -2:
				//選択されている罠を保存
				_ApplySetTrap ();
					
				//ホームに戻る
				MainBehaviour.AddScreen (ScreenType.HomeScreen, ScrollType.None);
					
				Hide (ScrollType.Right);
				break;
			default:
				// Any toggle marks the screen as edited, even if a later toggle restores the
				// original state.
				_IsEdit = true;
				_IsButtonClick = false;
				
				//選択状態を反転
				_EnabledList [sender.ID] = !_EnabledList [sender.ID];
				
				// Counts after flipping. With seven traps already on, an eighth toggle counts 8,
				// which exceeds HAVE_TRAP_NUM, so it is reverted to false and plays the alarm,
				// leaving the textures and icons unchanged.
				int pressedNum = 0;
				
				for (int i = 0; i < _EnabledList.Count; i++) {
					bool is_pressed = _EnabledList [i];
					
					if (is_pressed) {
						pressedNum++;
					}
				}
				
				//装備数が一定の数を超えていたら選択してもはずす
				if (pressedNum > HAVE_TRAP_NUM) {
					_EnabledList [sender.ID] = false;
					
					SoundController.EffPlay ("sys_alarm");
				} else {
					if (_EnabledList [sender.ID]) {
						SoundController.EffPlay ("sys_select5");
						
						// Swaps the textures so the resting image matches the new state.
						sender.SetTexture (DataManager.GetTexture ("list_bt_down3"), DataManager.GetTexture ("list_bt_up3"));
					} else {
						SoundController.EffPlay ("sys_select4");
						
						sender.SetTexture (DataManager.GetTexture ("list_bt_up3"), DataManager.GetTexture ("list_bt_down3"));
					}
						
					//有効な罠のアイコン更新
					_RefreshEnabledIcon ();
				}
				break;
			}
		}

		/// <summary>
		/// Detaches the message box handler before disposing the box, then drops the lists and
		/// references, which leaves them null.
		/// </summary>
		public override void UnRegisterScreen ()
		{
			base.UnRegisterScreen ();
			
			_UIObjs.Clear ();
			_UIObjs = null;
			
			_DefaultRects.Clear ();
			_DefaultRects = null;
			
			_SliderImg = null;
			
			_EnabledList.Clear ();
			_EnabledList = null;
			
			_EnabledIcons.Clear ();
			_EnabledIcons = null;

			_MessageBox.Click -= _MessageBox_Click;
			_MessageBox.Dispose ();
			_MessageBox = null;

			_ApplyBt = null;
		}
	}
}
