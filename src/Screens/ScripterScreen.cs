/*
 * Runs a block of the script loaded from sys/script/main over a black background, then fades out
 * and moves to the screen the script chose. The constructor loads and parses the script once. Show
 * executes the block named by StartBlockName, which must be set beforehand. When the script raises
 * Complete, Update fades the controller alpha over MASK_TIME. _HideAfter then removes every object
 * the script created, hides the screen and branches on Script.Goto.
 */
using System.Collections.Generic;
using OBTANEX.DGUI;
using OBTANEX.Lib.Script;
using UnityEngine;

namespace OBTANEX.Screens
{
	public class ScripterScreen : ScreenBase
	{
		//=========================================================================
		// 変数
		//=========================================================================
		public Scripter Script;
		private ImageObjController _ImageObjController;
		private List<UIObj> _UIObjList;
		private Texture _BackTexture;
		public string StartBlockName;
		//=========================================================================
		// 関数
		//=========================================================================
		public ScripterScreen(){
			_UIObjList = new List<UIObj>();
			_ImageObjController = new ImageObjController();
			// The Scripter gets the controller and the list, so the objects it creates are drawn
			// here and tracked for per-frame updates and cleanup.
			Script = new Scripter(_ImageObjController,_UIObjList);
			Script.Complete += _Script_Complete;
			TextAsset text = Resources.Load("sys/script/main") as TextAsset;
			Script.Read(text.text);
			_BackTexture = Resources.Load("res/ui/blank_black") as Texture;
		}

		void _Script_Complete (string label)
		{
			// Restarting the timer and setting _IsHide hands the fade to Update; the label
			// argument is not read.
			_MaskTimer = 0;
			_IsHide = true;
		}

		public override void Hide(GUIScreen.ScrollType scrollType)
		{
			base.Hide(scrollType);
			_ImageObjController.Hide();
		}

		private void _HideAfter(){
			_IsHide = false;
			for(int i=0;i<_UIObjList.Count;i++){
				UIObj obj = _UIObjList[i];
				if(obj is ImageObj){
					_ImageObjController.Remove(obj as ImageObj);
				}else{
					_ImageObjController.Remove(obj as TextObj);
				}
			}
			_UIObjList.Clear();
			Hide(GUIScreen.ScrollType.None);
			// Dungeon flushes the backup data, unregisters CityScreen and loads the game. City
			// returns to GameScreen and reports the opening scenario as done. Title has GameScreen
			// finish to TitleScreen. NewGameAfter opens CityScreen. Any other value throws.
			switch(Script.Goto){
				case Scripter.GotoTypes.Dungeon:
					Data.DataManager.PlayerData.FlushBackUpData();
					MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.CityScreen);
					MainBehaviour.AddScreen(ScreenBase.ScreenType.LoadScreen, GUIScreen.ScrollType.None);
					((LoadScreen)MainBehaviour.GetScreen(ScreenBase.ScreenType.LoadScreen)).SetLoaderInfo(
						new LoadScreenHelpers.GameLoaderInfo());
					break;
				case Scripter.GotoTypes.City:
					MainBehaviour.AddScreen(ScreenType.GameScreen, GUIScreen.ScrollType.Fast);
					GameScreen.Singleton.StartScenarioComplete();
					break;
				case Scripter.GotoTypes.Title:
					GameScreen.Singleton.Finish(ScreenType.TitleScreen);
					break;
				case Scripter.GotoTypes.NewGameAfter:
					MainBehaviour.AddScreen(ScreenType.CityScreen, GUIScreen.ScrollType.NoWait);
					break;
				default:
					throw new System.Exception("scripter end("+Script.Goto+") が不正です");
			}
		}

		/// <summary>
		/// スクリプトが存在するか判定する
		/// </summary>
		/// <returns>存在する場合true</returns>
		public bool Check(string start_block_name){
			return Script.Check(start_block_name);
		}

		public override void Show(GUIScreen.ScrollType scroll_type)
		{
			base.Show(scroll_type);
			// The alpha is reset to 1 because a previous fade left it at 0.
			_ImageObjController.Color.a = 1;
			_ImageObjController.Show();
			Script.Exec(StartBlockName);
		}

		public override void Update()
		{
			// ImageObjController 内でUpdateを呼び出すとList内でRemoveが起こったとき
			// foreach で例外が発生するので呼び出し方法を変える
			for(int i=0;i<_UIObjList.Count;i++){
				UIObj obj = _UIObjList[i];
				if(obj is IUpdateUI){
					IUpdateUI ref_obj = obj as IUpdateUI;
					if(ref_obj.Update()){
						_UIObjList.Remove(obj);
						if(obj is ImageObj){
							_ImageObjController.Remove(obj as ImageObj);
						}else{
							_ImageObjController.Remove(obj as TextObj);
						}
						// Stepping back one keeps the next element from being skipped after the
						// removal shifts the list.
						i--;
					}
				}
			}
			if(_IsHide){
				_MaskTimer += Time.deltaTime;
				// The ratio is clamped at 1. For example, 0.1 s into a 0.15 s fade gives about
				// 0.67, so the alpha is about 0.33.
				float value = _MaskTimer / MASK_TIME;
				if(value > 1){
					value = 1;
				}
				_ImageObjController.Color.a = 1-value;
				if(value >= 1){
					_HideAfter();
				}
			}
		}

		public override void OnGUI()
		{
			GUI.DrawTexture(DScreen.Rect,_BackTexture);
			_ImageObjController.OnGUI();
		}

		public override void UnRegisterScreen()
		{
			base.UnRegisterScreen();
			Script.Complete -= _Script_Complete;
			Script.Dispose();
			Script = null;
			_ImageObjController.Dispose();
			_ImageObjController = null;
			_UIObjList.Clear();
			_UIObjList = null;
			_BackTexture = null;
			StartBlockName = null;
		}
	}
}
