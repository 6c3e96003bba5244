/*
 * Runs every screen from one Unity component. Start shows the wait screen, and WaitScreenComplete
 * then brings in the start screen. Screens are created once into a static registry keyed by type,
 * and a separate active list holds the screens that Update and OnGUI walk, in list order, each
 * frame. A type must be registered before AddScreen or GetScreen can find it. Exceptions in Update
 * or OnGUI go to Error, which empties the active list and shows an error screen only once until
 * Error(null) clears the flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using OBTANEX;
using OBTANEX.Lib;
using OBTANEX.Data;
using OBTANEX.DGraphics;
using OBTANEX.DGUI;
using OBTANEX.DDebug;
using OBTANEX.Explore;
using OBTANEX.Screens;


/// <summary>
/// System Class
/// </summary>
public class MainBehaviour : MonoBehaviour
{
	/// <summary>
	/// Dictionary.Add in RegisterScreen throws on a type already present, which is why
	/// WaitScreenComplete checks ContainsKey before registering.
	/// </summary>
	private static Dictionary<ScreenBase.ScreenType, ScreenBase> _ScreenDB;
	private static List<ScreenBase> _Screens; // 描画対象画面リスト
	private static List<string> _SystemMsgList; // システムメッセージ表示用リスト
	private static string _SystemMsg; // システムメッセージ表示用テキスト
	
	public static SoundController _SoundController;//サウンド用オブジェクト
	public static MainBehaviour Singleton; // シングルトン参照用
	
	#region システム系メソッド

	public void Start()
	{
		Screen.orientation = ScreenOrientation.Landscape;
		iPhoneSettings.screenCanDarken = false;
		// With useGUILayout off, Unity skips the layout pass for this component's OnGUI, so only
		// plain GUI calls can be used there.
		base.useGUILayout = false;
		MainBehaviour.Singleton = this;

		//初期化
		MainBehaviour._SystemMsgList = new List<string>();
		MainBehaviour._Screens = new List<ScreenBase>();
		MainBehaviour._ScreenDB = new Dictionary<ScreenBase.ScreenType, ScreenBase>();

		//ローディング画面
		RegisterScreen(ScreenBase.ScreenType.WaitScreen);
		AddScreen(ScreenBase.ScreenType.WaitScreen, GUIScreen.ScrollType.None);

		//SoundController初期化
		GameObject go = new GameObject("SoundController");
		_SoundController = go.AddComponent("SoundController") as SoundController;//SoundController はMainからのみpublicメソッドを呼び出し
		// Created disabled, so its own Unity Update does not run until something enables it.
		_SoundController.enabled= false;
		
		this.enabled = true;
	}
	
	public static void WaitScreenComplete(WaitScreen sender)
	{
		// The wait screen leaves the registry here but stays in the active list, and sender.Hide
		// is still called on it below.
		MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.WaitScreen);
		//起動テクスチャ表示のために、黒塗り
		GUI.DrawTexture(new Rect(0, 0, 1, 1), DataManager.GetTexture("blank_black"));
		// セーブ、 ロードは必ず表示
		if (!MainBehaviour._ScreenDB.ContainsKey(ScreenBase.ScreenType.LoadScreen))
		{
			MainBehaviour.RegisterScreen(ScreenBase.ScreenType.LoadScreen);
		}
		if (!MainBehaviour._ScreenDB.ContainsKey(ScreenBase.ScreenType.SaveScreen))
		{
			MainBehaviour.RegisterScreen(ScreenBase.ScreenType.SaveScreen);
		}
		// The license check is skipped in debug builds; on failure Error replaces all active
		// screens and the start screen is never added.
		if(!Debug.isDebugBuild && !CommonLib.AppLicenseCheck())
		{
			Error("LicenseError");
		}
		else
		{
		
	        // The start screen is added before the wait screen is hidden, so both are active
	        // during the switch.
	        MainBehaviour.AddScreen(DataManager.StartScreen, GUIScreen.ScrollType.Fast);

			sender.Hide(GUIScreen.ScrollType.None);
		}
	}

	public static ScreenBase RegisterScreen(ScreenBase.ScreenType screenType)
	{
		MainBehaviour._ScreenDB.Add(screenType, ScreenBase.GetInstance(screenType));
		return MainBehaviour._ScreenDB[screenType];
	}
	public static void UnRegisterScreen(ScreenBase.ScreenType screenType)
	{
		// Throws KeyNotFoundException for a type that was never registered; the screen's own
		// cleanup runs before its entry is removed.
		MainBehaviour._ScreenDB[screenType].UnRegisterScreen();
		MainBehaviour._ScreenDB.Remove(screenType);
	}

	/// <summary>
	/// 画面を追加する
	/// </summary>
	/// <param name="screenType">追加する画面のタイプ</param>
	/// <param name="scroll_type">画面切り替え時の演出タイプ</param>
	public static void AddScreen(ScreenBase.ScreenType screenType, GUIScreen.ScrollType scroll_type = GUIScreen.ScrollType.None)
	{
		ScreenBase screen = MainBehaviour._ScreenDB[screenType];
		// Show runs even when the screen is already active, so a second AddScreen replays its show
		// effect without adding a duplicate entry.
		screen.Show(scroll_type);

		if (MainBehaviour._Screens.Contains(screen))
		{
			return;
		}
		MainBehaviour._Screens.Add(screen);
	}

	/// <summary>
	/// 登録された画面をすべてを消す
	/// </summary>
	public static void RemoveScreenAll(GUIScreen.ScrollType scroll_type)
	{
		//表示されている画面をすべて終了
		foreach (ScreenBase screen in MainBehaviour._Screens)
		{
			screen.Hide(scroll_type);
		}
		// The list is cleared right after the Hide calls, so hidden screens get no further Update
		// or OnGUI calls from this class.
		MainBehaviour._Screens.Clear();
	}

	public static ScreenBase GetScreen(ScreenBase.ScreenType screenType)
	{
		return MainBehaviour._ScreenDB[screenType];
	}

	#endregion

	#region  MonoBehaviourオーバーライド

	/// <summary>
	/// Update is called once per frame
	/// </summary>
	private void Update()
	{
		// Holding Space blanks the message overlay; the next Trace rebuilds it from the stored
		// list.
		if(Input.GetKey(KeyCode.Space)) MainBehaviour._SystemMsg = string.Empty;
		
		try
		{
			OBTANEX.DCamera.Update();
			for (int i = 0; i < MainBehaviour._Screens.Count; i++)
			{
				ScreenBase screen = MainBehaviour._Screens[i];
				screen.Update();

				if (screen.IsRemove)
				{
					// Stepping i back keeps the loop on the element that moves into this slot once
					// the screen is removed.
					i--;
					MainBehaviour._Screens.Remove(screen);
				}
			}
		}
		catch (Exception exc)
		{
			Error(exc.Message + "\n" + exc.StackTrace);
		}
	}

	private void OnGUI()
	{
		try
		{
			for (int i = 0; i < MainBehaviour._Screens.Count; i++)
			{
				ScreenBase screen = MainBehaviour._Screens[i];
				screen.OnGUI();
			}
			// _SystemMsg stays null until the first Trace, so nothing is drawn before then.
			if (MainBehaviour._SystemMsg != null)
			{
				GUIStyle style = new GUIStyle();
				style.fontSize = 14;
				style.normal.textColor = Color.white;
				GUI.Label(new Rect(10, 10, Screen.width - 100, Screen.height - 100), MainBehaviour._SystemMsg, style);
			}
			DSystemInfo.OnGUI();
		}
		catch (Exception exc)
		{
			Error(exc.Message + "\n" + exc.StackTrace);
		}
	}

	private static string _TraceString;
	private static bool _IsError;
	/// <summary>
	/// A null msg only clears the error flag. Otherwise the message is always logged, but only the
	/// first call since the flag was cleared swaps in the error screen.
	/// </summary>
	public static void Error(string msg)
	{
		if (msg == null)
		{
			MainBehaviour._IsError = false;
			return;
		}
		Debug.LogError(msg);
		if (MainBehaviour._IsError)
		{
			return;
		}
		MainBehaviour._IsError = true;

		MainBehaviour.RemoveScreenAll(GUIScreen.ScrollType.None);

		// エラー画面表示
		MainBehaviour.RegisterScreen(ScreenBase.ScreenType.ErrorScreen);
		// Expects ErrorScreen not to be in the registry yet, as RegisterScreen adds it without
		// checking.
		MainBehaviour.AddScreen(ScreenBase.ScreenType.ErrorScreen, GUIScreen.ScrollType.None);
		ErrorScreen errorScreen = MainBehaviour.GetScreen(ScreenBase.ScreenType.ErrorScreen) as ErrorScreen;
		
		ScreenBase.ScreenType? retryScreen;
		// The retry target is the first registered of game, city and title screens, in that order,
		// or null when none is.
		if(MainBehaviour._ScreenDB.ContainsKey(ScreenBase.ScreenType.GameScreen)) retryScreen= ScreenBase.ScreenType.GameScreen;
		else if(MainBehaviour._ScreenDB.ContainsKey(ScreenBase.ScreenType.CityScreen)) retryScreen= ScreenBase.ScreenType.CityScreen;
		else if(MainBehaviour._ScreenDB.ContainsKey(ScreenBase.ScreenType.TitleScreen)) retryScreen= ScreenBase.ScreenType.TitleScreen;
		else
		{
			Debug.LogError("reg screen not found!");
			retryScreen = null;
		}
		errorScreen.Init(msg, retryScreen);
	}

	public static void Trace(string msg)
	{
		Debug.LogWarning(msg); // デバッグ出力用
		MainBehaviour._SystemMsgList.Add(msg);
		// Keeps only the newest ten messages; the eleventh Trace drops the oldest.
		if (MainBehaviour._SystemMsgList.Count > 10)
		{
			MainBehaviour._SystemMsgList.RemoveAt(0);
		}
		
		// The overlay text is rebuilt from the whole list on each call, one message per line.
		MainBehaviour._SystemMsg= String.Empty;
		foreach (string tmsg in MainBehaviour._SystemMsgList)
		{
			MainBehaviour._SystemMsg += tmsg + "\n";
		}
	}
	#endregion
}
