/*
 * Shows a black loading screen with a centred logo, a progress bar and a "loading... i / max"
 * label. Update waits MASK_TIME and then calls DataManager.Init once. OnGUI waits for landscape
 * orientation and a finished data init, then initialises DScreen and DCamera and starts the start
 * screen. When progress reaches its maximum, OnGUI darkens everything over MASK_TIME and calls
 * MainBehaviour.WaitScreenComplete once, after which it draws nothing.
 */
using UnityEngine;

using OBTANEX;
using OBTANEX.Data;
using OBTANEX.Screens.LoadScreenHelpers;
using OBTANEX.Lib;


namespace OBTANEX.Screens
	 {
	/// <summary>
	/// Wait screen.
	/// </summary>
	public class WaitScreen : ScreenBase
	{
		/// <summary>
		/// マスク時間
		/// </summary>
		const float MASK_TIME=1.0f;

		/// <summary>
		/// マスク時間
		/// </summary>
		float _TimeMax=MASK_TIME;


		/// <summary>
		/// The _ texture.
		/// </summary>
		Texture _Texture;
		

		/// <summary>
		/// The _ progress img1.
		/// </summary>
		Texture _ProgressImg1;


		/// <summary>
		/// The _ progress img2.
		/// </summary>
		Texture _ProgressImg2;
		
		/// <summary>
		/// The _ logo image.
		/// </summary>
		Texture _LogoImg;

		/// <summary>
		/// 表示タイマー
		/// </summary>
		float _Timer;

		/// <summary>
		/// 初期化完了しているか
		/// </summary>
		bool _InitComplete;

		/// <summary>
		/// 完了コールを1回呼び出すか
		/// </summary>
		bool _IsCompleteCall;

		/// <summary>
		/// 初期化コールを1回呼び出すか
		/// </summary>
		bool _IsInitCall;

		/// <summary>
		/// スタートスクリーンの初期化が完了しているか
		/// </summary>
		bool _IsInitStartScreen;


		/// <summary>
		/// The m_ loader info.
		/// </summary>
		LoaderInfo _LoaderInfo;
		
		/// <summary>
		/// 作成する
		/// </summary>
		public WaitScreen()
		{
			_Texture=Resources.Load("res/ui/blank_black") as Texture;

			_ProgressImg1=Resources.Load("res/ui/progress_bar1") as Texture;

			_ProgressImg2=Resources.Load("res/ui/progress_bar2") as Texture;


			_LogoImg=Resources.Load("res/ui/logo") as Texture;

			_LoaderInfo=new LoaderInfo();
		}
		


		/// <summary>
		/// 表示する
		/// </summary>
		/// <param name="scroll_typ">Scroll_typ.</param>
		public override void Show(GUIScreen.ScrollType scroll_typ)
		{
			base.Show (scroll_typ);

			DataManager.CurrentLoadProgressTotal=1;
			DataManager.LoadProgress=0;

			_LoaderInfo.SessionIndex=0;
			// The 14 sessions are added to the maximum in OnGUI, so right after Show the label
			// reads "loading... 0 / 15".
			_LoaderInfo.SessionCount=14;
			
			// The mask colour multiplies every draw, so white means no darkening.
			_MaskColor=Color.white;
		}



		/// <summary>
		/// 画像表示
		/// </summary>
		public override void OnGUI()
		{


			if(_IsCompleteCall){
				return ;
			}

			// 色指定
			GUI.color=_MaskColor;
			
			// Scale factors against the base resolution; for example, a screen twice the base
			// width gives a 1024 px wide bar.
			float r_w=Screen.width / (float)OBTANEX.DGUI.DScreen.BASE_SCREEN_WIDTH;
			float r_h=Screen.height / (float)OBTANEX.DGUI.DScreen.BASE_SCREEN_HEIGHT;


			
			float img_w=572f*r_w;
			float img_h=185f*r_h;
			float p_w=512f*r_w;
			float p_h=7f*r_w;
			
			Rect rect=new Rect(
				(Screen.width - img_w) / 2,
				(Screen.height - img_h) / 2 - 50,
				img_w,
				img_h
			);
			
			
			GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height), _Texture);

			GUI.DrawTexture(rect, _LogoImg);


			int i,max;
			i=0;
			max=1;
			if(_LoaderInfo!=null)
			{
				// Progress combines data loading with the loader sessions that _InitStartScreen
				// feeds to the title screen.
				i=DataManager.LoadProgress + _LoaderInfo.SessionIndex;
				max=DataManager.CurrentLoadProgressTotal + _LoaderInfo.SessionCount;
			}
			
			Rect bar_rect=new Rect(
				(Screen.width - p_w) / 2,
				rect.y + rect.height,
				p_w,
				p_h
				);
			
			Rect bar_rect2=bar_rect;
			// The filled part is the bar width times i/max; for example, 5/15 fills one third.
			bar_rect2.width=bar_rect.width *( (float)i /(float)max);
			
			
			
			
			GUI.color=new Color(1,1,1,0.2f) * _MaskColor;

			
			GUI.DrawTexture(bar_rect, _ProgressImg2);
			GUI.color=Color.white * _MaskColor;

			
			GUI.DrawTexture(bar_rect2, _ProgressImg2);	
			GUI.DrawTexture(bar_rect, _ProgressImg1);	
			GUI.Label(new Rect(
			              (Screen.width - 200)/2,
			          		bar_rect.y+bar_rect.height + 5,
			          		200,
			          		50),
			          "loading... " + i +" / "+max);


			// Start-screen setup needs a landscape screen, finished data init and Update's Init
			// call; until then the bar keeps drawing.
			if (Screen.width > Screen.height && DataManager.IsInitComplete && _IsInitCall)
			{

					if (!_IsInitStartScreen)
					{
						OBTANEX.DGUI.DScreen.Init();
						DCamera.Init();
						_IsInitStartScreen = true;
						_InitStartScreen();
					}
				else
				{
					// The fade starts only when progress exactly equals the maximum.
					if (i == max && !_IsMask)
					{
						_IsMask = true;
					}
				}
				
			}



			// マスク処理
			if (_IsMask)
			{
				_MaskTimer+=Time.deltaTime;


				// For example, after 0.5 s the mask colour is mid-grey, which halves the
				// brightness of everything drawn.
				float value=_MaskTimer/MASK_TIME;

				if (_MaskTimer > MASK_TIME)
				{
					// The flag makes WaitScreenComplete run only once, and it also stops all later
					// OnGUI drawing.
					if (!_IsCompleteCall)
					{
						_IsCompleteCall = true;

						MainBehaviour.WaitScreenComplete(this);

					}


					value = 1;
				}

				float color_value=1-value;
				
				_MaskColor.r=color_value;
				_MaskColor.g=color_value;
				_MaskColor.b=color_value;

			}
		}
		

		
		void _InitStartScreen()
		{
			if(DataManager.StartScreen == ScreenType.TitleScreen)
			{
				// The title screen's Init coroutine receives the shared LoaderInfo, so its
				// sessions advance this screen's bar.
				MainBehaviour.RegisterScreen(ScreenType.TitleScreen);
				MainBehaviour.Singleton.StartCoroutine(
					((TitleScreen)MainBehaviour.GetScreen(ScreenType.TitleScreen)).Init(_LoaderInfo));
				
				OBTANEX.Data.DataManager.LoadingInfo="init title";
			}else{
				// Any other start screen skips the title setup and starts the fade at once.
				_IsMask=true;
			}

		}

		

		
		/// <summary>
		/// Raises the update event.
		/// </summary>
		public override void Update()
		{
			// Runs only until Init has been called once.
			if(_IsInitCall)
			{
				return ;
			}
			
			_Timer+=Time.deltaTime;
			
			if(_Timer>_TimeMax){
				
				_IsInitCall=true;
				
				// データを初期化する
				DataManager.Init();
			}
		}
		
		/// <summary>
		/// アンロードする
		/// </summary>
		public override void UnRegisterScreen ()
		{
			base.UnRegisterScreen ();
			
			_Texture=null;
			
			_ProgressImg1=null;
			
			_ProgressImg2=null;
			
			_LogoImg=null;

			_LoaderInfo.Dispose();
			_LoaderInfo=null;
		}
	}
}
