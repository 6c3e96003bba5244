/*
 * Shows a message and a progress bar while a save or load runs, then moves to the next screen once
 * the progress counter is full. Init picks Save or Load and sets the message. Show zeroes the
 * click-wait timers so OnGUI draws the bar at once. Update compares DataManager.SaveProgress with
 * SaveProgressTotal every frame. When they match, a save may first unregister SaveToUnregScreen
 * and then opens the screen named by SaveToScreen. A load opens LoadScreen with a city or game
 * loader, chosen by ExploreContinueData. Both paths then hide this screen.
 */
using OBTANEX.Data;
using OBTANEX.DGUI;
using OBTANEX.DFont;
using OBTANEX.Screens.LoadScreenHelpers;
using UnityEngine;

namespace OBTANEX.Screens
{
	/// <summary>
	/// セーブ、ロード画面
	/// </summary>
	public class SaveScreen : GUIScreen
	{
		//=========================================================================
		// 定数、列挙型
		//=========================================================================
		public enum Types
		{
			Save,
			Load
		}

		//=========================================================================
		// 変数
		//=========================================================================
		private Texture _ProgressImg1;
		private Texture _ProgressImg2;
		private TextObj _MsgText;
		private bool _IsComplete;
		private Types _Type;

		/// <summary>
		/// セーブ後に移動する画面
		/// </summary>
		public ScreenType SaveToScreen;
		/// <summary>
		/// Optional screen to unregister after a save finishes. Init resets it to null, so it must
		/// be set after Init is called.
		/// </summary>
		public ScreenType ? SaveToUnregScreen;

		//=========================================================================
		// 関数
		//=========================================================================
		public SaveScreen() : base("blank_black",false){
			_ProgressImg1 = DataManager.GetTexture("progress_bar1");
			_ProgressImg2 = DataManager.GetTexture("progress_bar2");
			SpriteFont font = DataManager.GetFont(SpriteFont.Type.Multi_S2);
			_MsgText = _ImageObjController.Add(new TextObj(new Rect(180,255,600,font.LineHeight*2),font,Color.white,false,2000)) as TextObj;
		}

		public override void Show(GUIScreen.ScrollType scroll_type)
		{
			base.Show(scroll_type);
			// With both timers at zero, the wait check in OnGUI passes at once, so the bar is
			// drawn from the first frame.
			_WaitTimer = 0;
			_WaitTimeMax = 0;
		}

		public void Init(Types type){
			_Type = type;
			if(_Type == Types.Load)
				_MsgText.SetText(Lib.MsgLib.get("save_data/load_info"));
			else
				_MsgText.SetText(Lib.MsgLib.get("save_data/save_info"));
			_IsComplete = false;
			SaveToUnregScreen = null;
		}

		public override void OnGUI(){
			base.OnGUI();
			if(_WaitTimer < _WaitTimeMax) return;
			float w = 512 * DScreen.ScreenScaleX;
			float h = 7 * DScreen.ScreenScaleY;
			Rect r = new Rect((Screen.width - w) / 2,Screen.height / 2,w,h);
			Rect r2 = r;
			// The filled width is the done fraction of the full width. For example, 3 of 12 steps
			// done on a 512-pixel bar gives 128 pixels.
			r2.width = r.width * (DataManager.SaveProgress / (float)DataManager.SaveProgressTotal);
			// Drawing order: the full bar at 20% opacity as the track, then the filled part at
			// full opacity, then the frame texture over the whole width.
			GUI.color = new Color(1,1,1,0.2f);
			GUI.DrawTexture(r,_ProgressImg2);
			GUI.color = Color.white;
			GUI.DrawTexture(r2,_ProgressImg2);
			GUI.DrawTexture(r,_ProgressImg1);
		}

		public override void Update()
		{
			base.Update();
			// Runs once per completed save or load: _IsComplete latches when SaveProgress reaches
			// SaveProgressTotal and is reset only by Init, so Init must be called before each Show.
			if(!_IsComplete && DataManager.SaveProgress == DataManager.SaveProgressTotal){
				_IsComplete = true;
				if(_Type == Types.Save){
					if(SaveToUnregScreen != null){
						MainBehaviour.UnRegisterScreen(SaveToUnregScreen.Value);
					}
					System.GC.Collect();
					System.GC.Collect();
					// TitleScreen goes through a freshly registered WaitScreen. CityScreen is
					// reloaded through LoadScreen with a city loader. GameScreen is re-added
					// directly. Any other value only logs an error, and the screen still hides.
					switch(SaveToScreen){
						case ScreenType.TitleScreen:
							MainBehaviour.RegisterScreen(ScreenType.WaitScreen);
							MainBehaviour.AddScreen(ScreenType.WaitScreen, GUIScreen.ScrollType.None);
							break;
						case ScreenType.CityScreen:
							MainBehaviour.AddScreen(ScreenType.LoadScreen, GUIScreen.ScrollType.None);
							((LoadScreen)MainBehaviour.GetScreen(ScreenType.LoadScreen)).SetLoaderInfo(
								new CityLoaderInfo());
							break;
						case ScreenType.GameScreen:
							MainBehaviour.AddScreen(ScreenType.GameScreen, GUIScreen.ScrollType.None);
							break;
						default:
							Debug.LogError("SaveScreen.SaveToScreen = ["+SaveToScreen+"]");
							break;
					}
					Hide(ScrollType.None);
				}else{
					if(DataManager.ExploreContinueData == null){
						MainBehaviour.AddScreen(ScreenType.LoadScreen, GUIScreen.ScrollType.None);
						((LoadScreen)MainBehaviour.GetScreen(ScreenType.LoadScreen)).SetLoaderInfo(
							new CityLoaderInfo());
					}else{
						MainBehaviour.AddScreen(ScreenType.LoadScreen, GUIScreen.ScrollType.None);
						((LoadScreen)MainBehaviour.GetScreen(ScreenType.LoadScreen)).SetLoaderInfo(
							new GameLoaderInfo());
					}
					Hide(ScrollType.None);
				}
			}
		}



		public override void UnRegisterScreen()
		{
			base.UnRegisterScreen();
			_ProgressImg1 = null;
			_ProgressImg2 = null;
			_MsgText = null;
		}
	}
}
