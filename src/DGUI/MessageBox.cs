/*
 * Builds a modal dialog from image and text objects that are all registered with an
 * ImageObjController: a message text, two buttons with labels, a window background, an optional
 * mask and a half-transparent full-screen dimmer. Show picks the buttons, aligns the message,
 * chooses the big or small background, then starts a coroutine on MainBehaviour.Singleton that
 * fades everything in and raises Showed. A button click plays a sound and either raises Click at
 * once or runs the hide coroutine. That coroutine fades out, hides every part, then raises Click
 * and Closed. _IsHiding, shared by the click handler and the hide coroutine, drops repeated clicks
 * until a hide finishes.
 */
using UnityEngine;

using OBTANEX.DFont;

using OBTANEX.Lib;
using OBTANEX.Data;

namespace OBTANEX.DGUI
{
	public class MessageBox
	{
		#region Const

		#endregion

		#region Enum

		/// <summary>
		/// Bit values are Left 8, Center 16, Right 32, Top 128, Middle 256, Bottom 512 and Large
		/// 1024, and a horizontal and a vertical bit combine with OR; Show tests only Middle,
		/// Bottom, Center and Right, so with any other bits the text stays at its rect's top-left.
		/// </summary>
		public enum TextAlign
		{
			Left	 = 0x01 << 3,
			Center	 = 0x01 << 4,
			Right	 = 0x01 << 5,
			Top		 = 0x01 << 7,
			Middle	 = 0x01 << 8,
			Bottom	 = 0x01 << 9,
			Large	 = 0x01 << 10,
			LEFT	 = Left,
			TOP		 = Top,
			VCenter	 = Middle,
			MiddleCenter = Middle | Center,
		}

		/// <summary>
		/// Alpha fades buttons and background to transparent; Black darkens them towards black
		/// while the dimmer rises towards full opacity.
		/// </summary>
		public enum HideType
		{
			Alpha,
			Black
		}

		/// <summary>
		/// メッセージボックスのボタン定数です
		/// </summary>
		[System.Flags]
		public enum Buttons
		{
			None = 0,
			/// <summary>
			/// Yesボタン
			/// </summary>
			Yes = 0x01 << 0,
			/// <summary>
			/// キャンセルボタン
			/// </summary>
			No	= 0x01 << 1,
			/// <summary>
			/// OKボタン
			/// </summary>
			OK	= 0x01 << 2,
			/// <summary>
			/// OKCancel and OkCancel hold the same value as YesNo, so Show displays them as a Yes
			/// and a No button.
			/// </summary>
			YesNo	= Yes | No,
			OKCancel	= YesNo,
			OkCancel	= YesNo,
		};
		#endregion

		#region Delegate
		/// <summary>
		/// ボタンがクリックされたときに発生するイベントのデリゲートです
		/// </summary>
		/// <param name="button">押されたのがYesなのかNoなのか</param>
		public delegate void						MouseEventHandler(Buttons button);
		/// <summary>
		/// ウィンドウが正常に閉じた時に発生するのイベントのデリゲートです
		/// ※これはYESやNOをクリックして正常に閉じた場合に発生するイベントです
		/// </summary>
		/// <param name="button">押されたボタン</param>
		public delegate void						ClosedEventHandler(Buttons button);
		/// <summary>
		/// 会話ウィンドウが出現した時に発生するイベントのデリゲートです
		/// </summary>
		public delegate void						ShowedEventHandler();
		
		#endregion
		
		#region Field

		// 各ボタン
		ImageObj									_YesBt;
		ImageObj									_NoBt;
		
		// 会話
		TextObj										_MessageText;
	
		// 背景		
		ImageObj									_BackImg1;
		ImageObj									_BackImg2;
		ImageObj									_BackImg3;

		/// <summary>
		/// 会話ウィンドウが見えているか否かを見ます
		/// </summary>
		public	bool								IsShow;
		public	int									ID;

		/// <summary>
		/// Set by the first accepted click and cleared only at the end of _Hide, so clicks in
		/// between are dropped.
		/// </summary>
		private bool								_IsHiding;
		SpriteFont									_MsgFont;

		/// <summary>
		/// Message area in base coordinates; Show scales it to the screen on every call.
		/// </summary>
		Rect										_MsgRect;

		/// <summary>
		/// Copied from Show's is_click_hide; decides whether a click hides the box before Click is
		/// raised.
		/// </summary>
		bool										_IsClickHide;

		/// <summary>
		/// True only for a one-line message with no buttons; it selects the short background.
		/// </summary>
		public bool									IsSmall;

		Texture										_BackTexBig;
		Texture										_BackTexSmall;

		Rect										_BackRectBig;
		Rect										_BackRectSmall;

		#endregion

		#region Event

		/// <summary>
		/// ボタンがクリックされたときに発生します
		/// </summary>	
		public event MouseEventHandler				Click;

		/// <summary>
		/// ウィンドウが正常に閉じた時に発生します
		/// ※これはYESやNOをクリックして正常に閉じた場合に発生するイベントです
		/// </summary>
		public event ClosedEventHandler				Closed;

		/// <summary>
		/// 会話ウィンドウが出現した時に発生します
		/// </summary>
		public event ShowedEventHandler				Showed;

		#endregion
		
		#region Constructor
		// コンストラクタ
		public MessageBox(ImageObjController img_controller, Rect? mask_rect = null)
		{
			// フォントの設定
			_MsgFont = DataManager.GetFont(SpriteFont.Type.Multi_M);

			// フォントの作成
			TextObj tYes = new TextObj(
						new Rect(240f, 490f, 200f, _MsgFont.LineHeight),
						_MsgFont,
						Color.white, false, (int)IMAGEOBJ_ID.WINDOWUI_FONT );
			// The Yes label is created with no text; Show sets it to the OK or Yes string each
			// time.
			tYes.IsVisible = false;

			Texture tYesTex = DataManager.GetTexture("s_bt_up");

			// The first argument becomes the button ID, which _Bt_Click casts straight to Buttons;
			// Show overwrites it with OK or Yes.
			_YesBt	= new ImageObj(	(int)Buttons.Yes,
									new Rect(200f, 460f, 252f, 90f),
									tYesTex,
									DataManager.GetTexture("s_bt_down"),
									(int)IMAGEOBJ_ID.WINDOWUI_BUTTON );
			_YesBt.IsVisible = false;
			_YesBt.Click		+= _Bt_Click;
			_YesBt.Label		= tYes;
			img_controller.Add(_YesBt);

			img_controller.Add(tYes);

			// フォントの作成
			TextObj tNo = new TextObj(new Rect(540f, 490f, 200f, _MsgFont.LineHeight), MsgLib.get("select/cansel"), _MsgFont, Color.white, (int)IMAGEOBJ_ID.WINDOWUI_FONT);
			tNo.IsVisible = false;

			Texture tNoTex		= DataManager.GetTexture("s_bt_up");


			// The ID is Buttons.No, so the No button always reports No.
			_NoBt	= new ImageObj(	(int)Buttons.No,
									new Rect(520f, 460f, 252f, 90f),
									tNoTex,
									DataManager.GetTexture("s_bt_down"),
									(int)IMAGEOBJ_ID.WINDOWUI_BUTTON );
			_NoBt.IsVisible = false;
			_NoBt.Click			+= _Bt_Click;
			_NoBt.Label			= tNo;
			img_controller.Add(_NoBt);

			img_controller.Add(tNo);
			
			_MsgRect = new Rect(145f, 90f, 660f, 350f);

			_MessageText = new TextObj(_MsgRect,
										_MsgFont,
										Color.white, false, (int)IMAGEOBJ_ID.WINDOWUI_FONT);
			_MessageText.IsVisible = false;
			img_controller.Add(_MessageText);
						
			_BackTexBig		= DataManager.GetTexture("message_box");
			_BackTexSmall	= DataManager.GetTexture("message_box_s");

			_BackRectBig	= new Rect(76f, 36f, 807f, 567f);
			_BackRectSmall	= new Rect(76f, 36f, 807f, 149f);

			// 背景
			_BackImg1	= new ImageObj(	0, _BackRectBig,
										_BackTexBig,
										null,
										(int)IMAGEOBJ_ID.WINDOWUI );

			_BackImg1.IsMouseEnabled	= false;
			_BackImg1.IsVisible			= false;
			
			img_controller.Add(_BackImg1);

			// The mask _BackImg2 exists only when a mask rect is given, which is why later code
			// checks it for null.
			if(mask_rect != null)
			{
				// マスク
				_BackImg2	= new ImageObj(0, DScreen.BaseRect, DataManager.GetTexture("blank_black"), null, (int)IMAGEOBJ_ID.WINDOWUI_MASK );
				_BackImg2.SetRect(mask_rect.Value);
				_BackImg2.IsMouseEnabled	= false;
				_BackImg2.IsVisible			= false;
				img_controller.Add(_BackImg2);
			}
			
			// 後ろのマスク
			_BackImg3	= new ImageObj(	0, DScreen.BaseRect,
										DataManager.GetTexture("blank_black"),
										null,
										(int)IMAGEOBJ_ID.WINDOWUI_BACKMASK );

			// Show overwrites this alpha, starting the dimmer at 0 and letting _Show fade it up to
			// 0.5.
			_BackImg3.Color.a			= 0.5f;
			_BackImg3.IsMouseEnabled	= false;
			_BackImg3.IsVisible			= false;
			
			img_controller.Add(_BackImg3);
		}

		#endregion

		#region Public Function
		public void RefreshBtLabel()
		{
			// Re-reads the cancel text from MsgLib; the Yes label needs no refresh because Show
			// sets it on every call.
			_NoBt.Label.SetText(MsgLib.get("select/cansel"));
		}


		private void _Bt_Click(ImageObj sender)
		{
			if(_IsHiding) return;
		
			_IsHiding = true;
			
			// The button ID is cast straight to Buttons: _YesBt carries OK or Yes as set by Show,
			// _NoBt always No.
			Buttons btn	= (Buttons)sender.ID;

			string se = null;
			switch(btn)
			{
			case Buttons.OK:	se = "sys_select1"; break;
			case Buttons.Yes:	se = "sys_ok"; break;
			case Buttons.No:	se = "sys_cancel"; break;
			}

			// Any other ID, such as None, plays no sound.
			if(se != null)	SoundController.EffPlay(se);

			// In hide-on-click mode Click is raised by _Hide after the fade, and this return skips
			// the immediate Click below.
			if(_IsClickHide)
			{
				MainBehaviour.Singleton.StartCoroutine( _Hide(sender.ID, HideType.Alpha) );

				return;
			}
			
			// Here Click fires at once and _IsHiding stays true, so the box ignores further clicks
			// until Hide is called and its coroutine completes.
			if(btn != Buttons.None)
			{
				if(Click != null) Click(btn);
			}
		}

		/// <summary>
		/// The default button -1 is passed through: _Hide then raises no Click, but Closed still
		/// receives (Buttons)(-1).
		/// </summary>
		public void Hide(HideType hide_type = HideType.Alpha, int button=-1)
		{
			MainBehaviour.Singleton.StartCoroutine( _Hide(button, hide_type) );
		}

		System.Collections.IEnumerator _Hide(int button, HideType hide_type)
		{
			// Message text and labels vanish first, before any fading starts.
			yield return new WaitForSeconds(0.1f);

			_MessageText.IsVisible		= false;

			_YesBt.Label.IsVisible		= false;
			_NoBt.Label.IsVisible		= false;

			if(hide_type == HideType.Alpha )
			{

				// Five steps of 0.2 take button alpha from 1 to about 0; the dimmer drops by 0.1
				// per step, from Show's 0.5 to about 0.
				for(int i=0;i<5;i++)
				{
					_YesBt.Color.a		-= 0.2f;
					_NoBt.Color.a		-= 0.2f;

					yield return new WaitForSeconds(0.01f);
				}

				for(int i=0;i<5;i++)
				{
					_BackImg1.Color.a	-= 0.2f;
					_BackImg3.Color.a	-= 0.1f;
					
					yield return new WaitForSeconds(0.01f);
				}
				
			}else if(hide_type == HideType.Black )
			{
				// Green and blue are set equal to red, so each part goes grey towards black (1.0,
				// 0.8 and so on down to about 0), while the dimmer's alpha rises from 0.5 to about
				// 1.
				for(int i=0;i<5;i++)
				{
					_YesBt.Color.r		-= 0.2f;
					_YesBt.Color.g		= _YesBt.Color.r;
					_YesBt.Color.b		= _YesBt.Color.r;
					
					_NoBt.Color.r		-= 0.2f;
					_NoBt.Color.g		= _NoBt.Color.r;
					_NoBt.Color.b		= _NoBt.Color.r;
					
					yield return new WaitForSeconds(0.01f);
				}
				
				for(int i=0;i<5;i++)
				{
					_BackImg1.Color.r	-= 0.2f;
					_BackImg1.Color.g	= _BackImg1.Color.r;
					_BackImg1.Color.b	= _BackImg1.Color.r;
					
					_BackImg3.Color.a	+= 0.1f;
					
					yield return new WaitForSeconds(0.01f);
				}
			}

			// After the fade every part is hidden outright; colours stay as the fade left them,
			// and Show resets them on the next call.
			_BackImg1.IsVisible			= false;
			if(_BackImg2 != null) _BackImg2.IsVisible = false;

			_BackImg3.IsVisible			= false;
			
			_YesBt.IsVisible			= false;
			_NoBt.IsVisible				= false;
			
			_MessageText.IsVisible		= false;
			
			_YesBt.Label.IsVisible		= false;
			_NoBt.Label.IsVisible		= false;

			IsShow						= false;
			
			// Click is raised here only in hide-on-click mode and for a non-negative button, that
			// is after a real button click rather than a plain Hide() call.
			if(_IsClickHide && Click != null)
			{
				if(0 <= button)
				{
					Click( (Buttons)button );
				}
			}
			
			if(Closed != null ) Closed((Buttons)button);
			
			// Cleared only after the Click and Closed handlers have run.
			_IsHiding					= false;
		}


		// 会話を出現させます
		public void Show(int id, string msg, Buttons button, TextAlign txt_align = TextAlign.Center | TextAlign.Middle, bool is_click_hide=true, bool is_mask=true)
		{
			ID				= id;
			IsShow			= true;

			_IsClickHide	= is_click_hide;

			_BackImg1.IsVisible	= true;

			if(_BackImg2 != null)
			{
				_BackImg2.IsVisible	= true;
			}

			_BackImg3.IsVisible	= is_mask;
			
			// Background and dimmer start transparent; _Show raises them to alpha 1 and 0.5.
			_BackImg1.Color					= new Color(1f, 1f, 1f, 0f);
			_BackImg3.Color					= new Color(1f, 1f, 1f, 0f);

			_YesBt.IsVisible				= false;
			_NoBt.IsVisible					= false;

			_YesBt.Label.IsVisible			= false;
			_NoBt.Label.IsVisible			= false;

			// OK takes precedence: with the OK bit set, the Yes button is reused as an OK button
			// at x 350 and the No button is not shown, even if its bit is set.
			if( (button & Buttons.OK) == Buttons.OK )
			{
				_YesBt.ID					= (int)Buttons.OK;
				_YesBt.IsVisible			= true;
				_YesBt.Color				= new Color(1f, 1f, 1f, 0f);
				_YesBt.Label.SetText(MsgLib.get("select/ok"));

				_YesBt.x = 350f * DScreen.ScreenScaleX;
				_YesBt.Label.x = 390f * DScreen.ScreenScaleX;
			}
			else
			{
				// Yes and No can appear together; Yes returns to its left position at x 200, while
				// No keeps its constructor position and its fixed No ID.
				if( (button & Buttons.Yes) == Buttons.Yes )
				{
					_YesBt.ID				= (int)Buttons.Yes;
					_YesBt.IsVisible		= true;
					_YesBt.Color			= new Color(1f, 1f, 1f, 0f);
					_YesBt.Label.SetText(MsgLib.get("select/yes"));

					_YesBt.x = 200f * DScreen.ScreenScaleX;
					_YesBt.Label.x = 240f * DScreen.ScreenScaleX;
				}
				
				if( (button & Buttons.No) == Buttons.No )
				{
					_NoBt.IsVisible			= true;
					_NoBt.Color				= new Color(1f, 1f, 1f, 0f);
				}
			}

			// The text rect is reset to the scaled base area before aligning, so the alignment
			// from an earlier Show does not carry over.
			_MessageText.SetRect(
				new	Rect(	_MsgRect.x * DScreen.ScreenScaleX,
							_MsgRect.y * DScreen.ScreenScaleY,
							_MsgRect.width * DScreen.ScreenScaleX,
							_MsgRect.height * DScreen.ScreenScaleY)
				);

			// The message is measured inside the unscaled base rect, then scaled so it can be
			// compared with the scaled text rect.
			Rect txtRect = _MsgFont.GetRect(msg, _MsgRect);
			txtRect.width *= DScreen.ScreenScaleX;
			txtRect.height *= DScreen.ScreenScaleY;

			// Example at scale 1: rect y 90, height 350 and text height 50 give y = 90 + (350 −
			// 50) / 2 = 240, and Bottom would give 390; Middle wins when both bits are set.
			if( (txt_align & TextAlign.Middle) == TextAlign.Middle )
			{
				_MessageText.y = _MessageText.Rect.y + ( _MessageText.Rect.height - txtRect.height ) / 2f;
			}
			else if( (txt_align & TextAlign.Bottom) == TextAlign.Bottom )
			{
				_MessageText.y = _MessageText.Rect.y + ( _MessageText.Rect.height - txtRect.height );
			}
			
			// Same for x: rect x 145, width 660 and text width 200 give 145 + 230 = 375 for
			// Center, or 605 for Right.
			if( (txt_align & TextAlign.Center) == TextAlign.Center )
			{
				_MessageText.x = _MessageText.Rect.x + ( _MessageText.Rect.width - txtRect.width ) / 2f;
			}
			else if( (txt_align & TextAlign.Right) == TextAlign.Right )
			{
				_MessageText.x = _MessageText.Rect.x + ( _MessageText.Rect.width - txtRect.width );
			}

			// Small means the message fits within one line height and no button bit is set.
			IsSmall = (txtRect.height <= _MsgFont.LineHeight * DScreen.ScreenScaleY && 
					( button & Buttons.OK ) != Buttons.OK && 
					( button & Buttons.Yes ) != Buttons.Yes && 
					( button & Buttons.No ) != Buttons.No );

			// The mask shows only behind the big background.
			if(_BackImg2 != null)		_BackImg2.IsVisible = !IsSmall;
			
			if(IsSmall)
			{
				_BackImg1.SetTexture(_BackTexSmall);
				// The small background is placed 50 scaled units above the message text's rect
				// top, with its own fixed x, width and height.
				_BackImg1.SetRect(new Rect(	_BackRectSmall.x * DScreen.ScreenScaleX,
											_MessageText.Rect.y - 50f * DScreen.ScreenScaleY,
											_BackRectSmall.width * DScreen.ScreenScaleX,
											_BackRectSmall.height * DScreen.ScreenScaleY	));
			}
			else
			{
				_BackImg1.SetTexture(_BackTexBig);
				_BackImg1.SetRect(new Rect(	_BackRectBig.x * DScreen.ScreenScaleX,
											_BackRectBig.y * DScreen.ScreenScaleY,
											_BackRectBig.width * DScreen.ScreenScaleX,
											_BackRectBig.height * DScreen.ScreenScaleY	));
			}

			_MessageText.SetText(msg);

			MainBehaviour.Singleton.StartCoroutine( _Show(button) );

		}
		
		/// <summary>
		/// After 0.1 s the background fades to alpha 1 and the dimmer to 0.5 in five steps, then
		/// the buttons to 1; labels and message appear only after that, and Showed fires last.
		/// </summary>
		System.Collections.IEnumerator _Show(Buttons button)
		{
			yield return new WaitForSeconds(0.1f);
			
			for(int i=0;i<5;i++)
			{
				_BackImg1.Color.a	+= 0.2f;
				_BackImg3.Color.a	+= 0.1f;
				
				yield return new WaitForSeconds(0.01f);
			}
		
			for(int i=0;i<5;i++)
			{
				_YesBt.Color.a += 0.2f;
				_NoBt.Color.a += 0.2f;
				
				yield return new WaitForSeconds(0.01f);
			}
			
			// Labels appear only for the buttons that Show made visible.
			if(_YesBt.IsVisible) _YesBt.Label.IsVisible = true;
			if(_NoBt.IsVisible) _NoBt.Label.IsVisible = true;
			_MessageText.IsVisible = true;

			if(Showed != null)
			{
				Showed();
			}
		}


		/// <summary>
		/// Unsubscribes the click handler and drops references; the objects stay registered with
		/// the controller.
		/// </summary>
		public void Dispose()
		{
			_YesBt.Click			-= _Bt_Click;
			_NoBt.Click				-= _Bt_Click;

			_YesBt					= null;
			_NoBt					= null;

			_MessageText			= null;

			_BackImg1				= null;
			_BackImg2				= null;
			_BackImg3				= null;

			_MsgFont				= null;

			_BackTexBig				= null;
			_BackTexSmall			= null;
		}
		#endregion

		#region Private Function		
		#endregion
	}
}
