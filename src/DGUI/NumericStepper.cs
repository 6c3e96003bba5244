// @summary 「消耗アイテムはいくつ使用しますか」などに表示する「唱える数数を決めるウィンドウ」を表示します
using UnityEngine;
using System.Collections.Generic;
using OBTANEX.DFont;
using OBTANEX.Data;

using OBTANEX.Lib;

namespace OBTANEX.DGUI
{
	/// <summary>
	/// 必要なデータコンポーネントなのかは微妙・・・
	/// </summary>
	public class NumericStepper
	{
		#region Const
		/// <summary>
		/// Raised when OK or cancel is clicked: OK passes true and the current value, cancel passes
		/// false and -1.
		/// </summary>
		public delegate void				ClosedEventHandler(bool is_ok, int value);
		
		#endregion

		#region Field
		/// <summary>
		/// The count text's y when it stands alone; when the rate line at y 330 is shown, it moves
		/// up to POSY_RATE. Both are base coordinates that _Refresh scales.
		/// </summary>
		const float 						POSY_DEFAULT	= 300;
		const float 						POSY_RATE		= 282;

		int									_Current;
		int									_Min;
		int									_Max;

		int 								_Step;
		
		TextObj								_DescTxt;
		TextObj								_RateTxt;
		
		/// <summary>
		/// Holds every object made by _AddImage, so _SetVisible can show or hide the whole window
		/// at once.
		/// </summary>
		List<UIObj>							_Images;

		ImageObjController					_ImgController;

		TextObj								_TitleTxt;

		float								_Rate;
		string 								_RateStr;
		#endregion

		#region Event
		public event ClosedEventHandler		Closed;

		#endregion

		#region Constructor
		public NumericStepper(ImageObjController img_controller)
		{
			// フォントの設定
			SpriteFont tMsgFont = DataManager.GetFont(SpriteFont.Type.Multi_M);

			_Images = new List<UIObj>();
			_ImgController = img_controller;

			// 説明文
			_TitleTxt = _AddImage( new TextObj(new Rect(150f, 205f, 700f, tMsgFont.LineHeight), tMsgFont, Color.white, false, (int)IMAGEOBJ_ID.WINDOWUI_FONT) ) as TextObj;

			//////////////////////////////


			// 背景
			ImageObj hImg			= _AddImage( new ImageObj(	0, new Rect(74f, 246f, 807f, 149f),
																DataManager.GetTexture("message_box_s"),
																null,
																3001 )) as ImageObj;
			hImg.IsMouseEnabled		= false;

			//////////////////////////////

			// 上下ボタン
			ImageObj		upImg1		= _AddImage( new ImageObj(	0,
																	new Rect(735f, 236f, 85f, 85f),
																	DataManager.GetTexture("numstep_up1_up"), DataManager.GetTexture("numstep_up1_down"),
																	4000 )) as ImageObj;
			// Button IDs drive _Bt_Click: 0 adds the step and 1 subtracts it, 2 and 3 add and
			// subtract 10, OK is -2 and cancel -1.
			upImg1.Click			+= _Bt_Click;
			
			ImageObj		downImg1	= _AddImage( new ImageObj(	1,
																	new Rect(735f, 322f, 85f, 85f),
																	DataManager.GetTexture("numstep_down1_up"), DataManager.GetTexture("numstep_down1_down"),
																	4000 )) as ImageObj;
			downImg1.Click			+= _Bt_Click;
			
			ImageObj		upImg2	= _AddImage( new ImageObj(	2,
																	new Rect(820f, 236f, 85f, 85f),
																	DataManager.GetTexture("numstep_up2_up"), DataManager.GetTexture("numstep_up2_down"),
																	4000 )) as ImageObj;
			upImg2.Click			+= _Bt_Click;
			
			ImageObj		downImg2	= _AddImage( new ImageObj(	3,
																	new Rect(820f, 322f, 85f, 85f),
																	DataManager.GetTexture("numstep_down2_up"), DataManager.GetTexture("numstep_down2_down"),
																	4000 )) as ImageObj;
			downImg2.Click			+= _Bt_Click;
			
			//////////////////////////////

			// デスクリプション
			_DescTxt		= _AddImage( new TextObj(	new Rect(400f, POSY_DEFAULT,
														150f, tMsgFont.LineHeight),
														tMsgFont, Color.white, false,
														(int)IMAGEOBJ_ID.WINDOWUI_FONT ) ) as TextObj;

			_RateTxt		= _AddImage( new TextObj(	new Rect(400f, 330f,
														150f, tMsgFont.LineHeight),
														tMsgFont, Color.white, false,
														(int)IMAGEOBJ_ID.WINDOWUI_FONT ) ) as TextObj;
			// Starts hidden; _Refresh shows it only when a rate is set.
			_RateTxt.IsVisible = false;
			//////////////////////////////
			// はいボタン

			// ボタン
			ImageObj		okImg	= _AddImage( new ImageObj(	-2,
																new Rect(213f, 424f, 252f, 90f),
																DataManager.GetTexture("s_bt_up"), DataManager.GetTexture("s_bt_down"),
																4000 )) as ImageObj;
			okImg.Click				+= _Bt_Click;

			////////

			okImg.Label		= _AddImage( new TextObj(	new Rect(300f, 450f, 80f, tMsgFont.LineHeight),
														MsgLib.get("select/ok"),
														tMsgFont, Color.white,
														(int)IMAGEOBJ_ID.WINDOWUI_BUTTON_FONT ) ) as TextObj;

			//////////////////////////////
			// いいえボタン

			ImageObj		cancelImg	= _AddImage( new ImageObj(	-1,
																new Rect(496f, 424f, 252f, 90f),
																DataManager.GetTexture("s_bt_up"), DataManager.GetTexture("s_bt_down"),
																4000 )) as ImageObj;
		
			cancelImg.Click				+= _Bt_Click;

			////////
			cancelImg.Label		= _AddImage( new TextObj(	new Rect(530f, 450f, 190f, tMsgFont.LineHeight),
															MsgLib.get("select/cansel"),
															tMsgFont, Color.white,
															(int)IMAGEOBJ_ID.WINDOWUI_BUTTON_FONT ) ) as TextObj;
			
			//////////////////////////////
			// 後ろ

			ImageObj back  = _AddImage( new ImageObj(	0,
															DScreen.BaseRect, DataManager.GetTexture("blank_black"),
															null,
															(int)IMAGEOBJ_ID.WINDOWUI_BACKMASK ) ) as ImageObj;
			// Half-transparent full-screen dimmer behind the window.
			back.Color.a		= 0.5f;
			back.IsMouseEnabled	= false;

			//////////////////////////////

			// 表示状況を更新
			_SetVisible(false);
		}
		#endregion

		#region Public Function
		void _SetVisible(bool flag)
		{
			for(int i=0;i<_Images.Count;i++)
			{
				UIObj img		= _Images[i];
				img.IsVisible	= flag;
			}
		}

		/// <summary>
		/// The ImageObj cast picks the controller's ImageObj overload at compile time, and any
		/// other UI object goes to the general one. The object is returned so callers can cast and
		/// keep it.
		/// </summary>
		UIObj _AddImage(UIObj obj)
		{
			_Images.Add(obj);
			if(obj is ImageObj)
			{
				_ImgController.Add(obj as ImageObj);
			}
			else
			{
				_ImgController.Add(obj);
			}
			return obj;
		}

		void _Bt_Click(ImageObj sender)
		{
			switch(sender.ID)
			{
				// OKボタン
				case -2:
					SoundController.EffPlay("sys_ok");
					// Hiding comes before Closed, so a handler that calls Show again leaves the
					// window visible.
					_Hide();
					if(Closed != null) Closed(true, _Current);
					return;
				case -1:
					SoundController.EffPlay("sys_cancel");
					_Hide();
					if(Closed != null) Closed(false, -1);
					return;
				case 0:
					SoundController.EffPlay("sys_select1");
					_Current		= _Current + _Step;
					break;
				case 1:
					SoundController.EffPlay("sys_select1");
					_Current		= _Current - _Step;
					break;
				case 2:
					SoundController.EffPlay("sys_select2");
					_Current		= _Current + 10;
					break;
				case 3:
					SoundController.EffPlay("sys_select2");
					_Current		= _Current - 10;
					break;
			}

			// Only the step buttons reach here: the value is clamped to [min, max] and redrawn.
			// Example: min 1, max 5, current 3, pressing +10 gives 13, clamped to 5.
			if(sender.ID >= 0)
			{
				if(_Current < _Min) _Current = _Min;
				else if(_Current > _Max) _Current = _Max;
			
				_Refresh();
			}
		}

		private void _Hide()
		{
			_SetVisible(false);
		}
		#endregion

		#region Private Function
		private void _Refresh()
		{
			// Shown as current over max, e.g. "3/5".
			_DescTxt.SetText(_Current + "/" + _Max);

			if( _Rate > 0 )
			{
				// floor(current × rate) is passed as the fourth argument for the message key in
				// _RateStr; rate 0.5 and current 3 give "1".
				_RateTxt.SetText( MsgLib.get(_RateStr, null, null, System.Math.Floor( _Current*_Rate ).ToString()) );
				_RateTxt.IsVisible = true;
				_DescTxt.y = POSY_RATE * DScreen.ScreenScaleY;
			}else{
				_RateTxt.IsVisible = false;
				_DescTxt.y = POSY_DEFAULT * DScreen.ScreenScaleY;
			}

		}

		/// <summary>
		/// current is stored as given and is clamped only once a step button is pressed. step
		/// defaults to 1, and a rate of 0 means no rate line.
		/// </summary>
		public void Show(string title, int current, int min, int max, int step = 1, float rate = 0, string rate_str=null)
		{
			_TitleTxt.SetText(title);
			
			_Current = current;
			_Min = min;
			_Max = max;

			_Step = step;

			_Rate		= rate;
			_RateStr	= rate_str;

			// Showing everything also turns _RateTxt on; _Refresh, called next, hides it again
			// when the rate is 0 or less, so this order matters.
			_SetVisible(true);
			
			_Refresh();
		}
		#endregion

		#region Dispose funcition
		public void Dispose()
		{
			// Detaches _Bt_Click from each entry in the controller's Images.
			foreach(ImageObj hImg in _ImgController.Images)
			{
				hImg.Click -= _Bt_Click;
			}

			_DescTxt				= null;
			_RateTxt				= null;
			
			_Images.Clear();
			_Images					= null;

			_TitleTxt				= null;
			_RateStr				= null;
		}
		#endregion
	}
}
