/*
 * Drives the whole game through GameRunner, the way a player would: it boots, taps the title's
 * buttons at fixed rectangles, waits for frames or seconds, and runs until a given screen is
 * shown. Every start uses the same save folder, so save1.dat and conf.xml written in one run are
 * read after NextStart. The helpers chain together: a title tap, then ToCity (PassScript and wait
 * for the city), then EnterBuilding, then ToFirstTurn and FloorTurn. SavedState flattens what a
 * save keeps into one string, which is compared before and after a reload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OBTANEX.Data;
using OBTANEX.DGUI;
using OBTANEX.Explore;
using OBTANEX.Lib;
using OBTANEX.Screens;
using UnityEngine;
using Xunit;

/// <summary>The title's jobs (new game, continue, language, full version, debug overlay, quit),
/// settings, the error screen and saving.</summary>
public class TitleJobsTests
{
	// Title buttons: new game sits at y 395 without a save and at 460 with one; continue at 330.
	static readonly Rect NewGameAlone = new Rect(80, 395, 427, 83);
	static readonly Rect NewGameWithSave = new Rect(80, 460, 427, 83);
	static readonly Rect Continue = new Rect(80, 330, 427, 83);
	/// <summary>
	/// This rectangle is also searched for in Host.Draws, so it must match the drawn button
	/// exactly.
	/// </summary>
	static readonly Rect FullVersion = new Rect(544, 395, 416, 77);
	static readonly Rect LangJa = new Rect(718, 562, 126, 78);

	/// <summary>
	/// Both files live in GameRunner.SaveDir, the folder NextStart boots with again.
	/// </summary>
	static string SavePath { get { return Path.Combine(GameRunner.SaveDir, "save1.dat"); } }
	static string ConfPath { get { return Path.Combine(GameRunner.SaveDir, "conf.xml"); } }

	/// <summary>A new start of the player with the same folder, stepped behind the licence check.</summary>
	static void NextStart()
	{
		// Reusing the same folder keeps the saved files; PassLicence then steps past the licence
		// check, and two seconds let the title come up.
		GameRunner.Boot(GameRunner.SaveDir);
		GameRunner.PassLicence();
		GameRunner.Seconds(2);
	}

	static void PassScript()
	{
		// Waits for a script screen, lets it run three seconds, then taps the centre of the
		// 960x640 view to get past its wait.
		GameRunner.RunUntil(() => GameRunner.Shown<ScripterScreen>(), 30);
		GameRunner.Seconds(3);
		GameRunner.Tap(480, 320);
	}

	/// <summary>From the title's tap on new game or continue to the city after the "enter_city" script.</summary>
	static void ToCity()
	{
		PassScript();
		// Seeing the city screen is not enough, because the script screen can still be on top;
		// both conditions are awaited.
		GameRunner.RunUntil(() => GameRunner.Shown<CityScreen>() && !GameRunner.Shown<ScripterScreen>(), 30);
		GameRunner.Seconds(2);
	}

	static void EnterBuilding<T>(ScreenBase.ScreenType type) where T : ScreenBase
	{
		GameRunner.TapBuilding(type);
		GameRunner.Seconds(2);
		// The first tap selects the building unless the hero already stands at it.
		if (!GameRunner.Shown<T>()) GameRunner.TapBuilding(type);
		// Waits for the building's screen after the first or second tap.
		GameRunner.RunUntil(() => GameRunner.Shown<T>(), 30);
		GameRunner.Seconds(1);
	}

	static GameManager ToFirstTurn()
	{
		// Takes a request: button 0 opens the list, button 3 is picked and confirmed with yes, and
		// after the script the first floor's turn is awaited.
		EnterBuilding<RequestScreen>(ScreenBase.ScreenType.RequestScreen);
		GameRunner.TapButton<RequestScreen>(0);
		GameRunner.RunUntil(() => GameRunner.Shown<RequestSelectScreen>(), 30);
		GameRunner.Seconds(1);
		GameRunner.TapButton<RequestSelectScreen>(3);
		GameRunner.Seconds(1);
		GameRunner.TapYes();
		PassScript();
		return FloorTurn(true);
	}

	static GameManager FloorTurn(bool startMessage)
	{
		// startMessage is true only for a freshly entered floor, where a message box must be
		// dismissed first.
		GameRunner.RunUntil(() => GameRunner.Shown<GameScreen>(), 60);
		GameScreen gs = GameRunner.Screen<GameScreen>();
		if (startMessage)
		{
			GameRunner.RunUntil(() => gs.MessageBox.IsShow, 30);
			GameRunner.Seconds(1);
			GameRunner.TapOK();
		}
		// The manager must exist, be waiting and accept input, so callers read a settled floor.
		GameRunner.RunUntil(() => gs.GameManager != null && gs.GameManager.isWaiting && gs.GameManager.isAvailableInput, 30);
		return gs.GameManager;
	}

	static void SaveNow()
	{
		// Writes slot 1 straight from the player's snapshot string, without the game's own save
		// button, then waits until SaveProgress reaches SaveProgressTotal because saving finishes
		// over later frames.
		DataManager.Save(DataManager.SaveSlot.Slot1, DataManager.GetSaveData(null, DataManager.PlayerData.Player.getSnapshotString(true, 0)), 0);
		GameRunner.RunUntil(() => DataManager.SaveProgress == DataManager.SaveProgressTotal, 10);
	}

	static List<string> Texts(ScreenBase screen)
	{
		// Reads the screen's private _ImageObjController and its _UIObjList by reflection, and
		// keeps only the strings of text objects.
		var objs = (System.Collections.IList)GameRunner.Field(GameRunner.Field(screen, "_ImageObjController"), "_UIObjList");
		return objs.OfType<TextObj>().Select(t => t.Text).ToList();
	}

	/// <summary>The texts of the message table in one language (column 1 Japanese, 2 English).</summary>
	static Dictionary<string, string> MsgTable(int column)
	{
		// Reads msg.txt beside the built DataManager assembly. Blank and # lines are skipped, the
		// key is in column 0, and a literal \n becomes a newline so the texts match what is drawn;
		// a duplicate key makes ToDictionary throw.
		string path = Path.Combine(Path.GetDirectoryName(typeof(DataManager).Assembly.Location), "Resources", "sys", "msg.txt");
		return File.ReadAllLines(path).Where(l => l.Length > 0 && !l.StartsWith("#")).Select(l => l.Split('\t'))
			.ToDictionary(f => f[0], f => f[column].Replace("\\n", "\n"));
	}

	/// <summary>What a save keeps: player, items, equipment, storage, traps and scenario progress.</summary>
	static string SavedState()
	{
		PlayerData pd = DataManager.PlayerData;
		// Equipment is written in full along with its worn flag, and other items by id and stack
		// count; sorting each list makes the order of the items irrelevant.
		Func<Item, string> item = i => i.type == Item.ItemType.equip ? "equip " + i.isEquiped + " " + i.getSnapshotString(false, 0) : i.id + " x" + i.stackNum;
		ScenarioController sc = DataManager.Scenario;
		return pd.Player.getSnapshotString(true, 0)
			+ "\nitems: " + string.Join(" | ", pd.Items.Select(item).OrderBy(s => s))
			+ "\nworn: " + string.Join(",", pd.Player.equip.Where(e => e.Value != null).Select(e => e.Key + "=" + e.Value.id).OrderBy(s => s))
			+ "\nstorage: " + string.Join(" | ", pd.StoreItems.Select(item).OrderBy(s => s))
			+ "\ntraps: " + string.Join(",", DataManager.TrapDB.ActiveList.Select(t => t.cid))
			+ "\nscenario: " + sc.Lv + " " + sc.Exp + " " + (sc.GetSelected() == null ? "-" : sc.GetSelected().sceid)
			+ " " + string.Join(",", Enumerable.Range(0, sc.Count).Select(i => sc.Get(i).sceid + "=" + sc.Get(i).is_complete));
	}

	// ---------------------------------------------------------------- jobs

	[Fact]
	public void NewGameOverASaveAsksThenStartsFresh()
	{
		// Gold is added before saving so the save differs from a fresh start; new game ends at 500
		// gold, not at the saved total that included the extra 1000.
		GameRunner.BootToTitle();
		DataManager.PlayerData.AddGold(1000);
		SaveNow();
		NextStart();
		GameRunner.Tap(NewGameWithSave);
		GameRunner.Seconds(1);
		var box = (MessageBox)GameRunner.Field(GameRunner.Screen<TitleScreen>(), "_MessageBox");
		// The title asks with message box 1000 before starting over, and yes must be tapped.
		Assert.True(box.IsShow && box.ID == 1000);
		GameRunner.TapYes();
		ToCity();
		Assert.Equal(500, DataManager.PlayerData.GetGold());
	}

	[Fact]
	public void ContinueResumesTheSavedFloor()
	{
		// Nothing is saved here, so continuing relies on what the game wrote itself while entering
		// the floor.
		GameRunner.BootToTitle();
		GameRunner.Tap(NewGameAlone);
		ToCity();
		GameManager gm = ToFirstTurn();
		OBTANEX.DPoint pos = new OBTANEX.DPoint(gm.dm.player.pos);
		string map = gm.dm.maze.ToHashString();
		NextStart();
		GameRunner.Tap(Continue);
		gm = FloorTurn(false);
		Assert.Equal(1, gm.dm.fnum);
		Assert.True(pos == gm.dm.player.pos, "player at " + gm.dm.player.pos + ", saved at " + pos);
		Assert.Equal(map, gm.dm.maze.ToHashString());
	}

	[Fact]
	public void QuitFromHomeSavesAndContinueReadsItBack()
	{
		GameRunner.BootToTitle();
		GameRunner.Tap(NewGameAlone);
		ToCity();
		DataManager.PlayerData.AddGold(77);
		string state = SavedState();
		EnterBuilding<HomeScreen>(ScreenBase.ScreenType.HomeScreen);
		// Home button 4 asks whether to quit; yes saves and then leads to the error screen, where
		// save1.dat must already exist.
		GameRunner.TapButton<HomeScreen>(4);
		GameRunner.Seconds(1);
		GameRunner.TapYes();
		GameRunner.RunUntil(() => GameRunner.Shown<ErrorScreen>(), 60);
		Assert.True(File.Exists(SavePath));
		GameRunner.Seconds(1);
		// Passing the licence again from there returns to the title without a reboot.
		GameRunner.PassLicence();
		GameRunner.Seconds(2);
		GameRunner.Tap(Continue);
		ToCity();
		// The 77 extra gold is part of the state taken before quitting, so the reload must bring
		// it back.
		Assert.Equal(state, SavedState());
	}

	[Fact]
	public void ChosenLanguageIsUsedLaterAndKept()
	{
		// The system language is English, so choosing Japanese on the title is a real change; the
		// old LANG is put back in finally.
		string lang = Environment.GetEnvironmentVariable("LANG");
		Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
		try
		{
			GameRunner.BootToTitle();
			GameRunner.Tap(LangJa);
			GameRunner.Tap(NewGameAlone);
			Dictionary<string, string> ja = MsgTable(1);
			// Waits for the city script's third line in Japanese, then checks that its first line
			// is drawn too; conf.xml stores the choice as the enum's integer.
			GameRunner.RunUntil(() => GameRunner.Shown<ScripterScreen>() && Texts(GameRunner.Screen<ScripterScreen>()).Contains(ja["script/city3"]), 30);
			Assert.Contains(ja["script/city1"], Texts(GameRunner.Screen<ScripterScreen>()));
			Assert.Contains("<Lang>" + (int)SystemLanguage.Japanese + "</Lang>", File.ReadAllText(ConfPath));
			ToCity();
			EnterBuilding<HomeScreen>(ScreenBase.ScreenType.HomeScreen);
			Assert.Contains(ja["home/exit_title"], Texts(GameRunner.Screen<HomeScreen>()));

			// After the restart the language comes from conf.xml, not from LANG.
			NextStart();
			Assert.Equal(SystemLanguage.Japanese, DataManager.Conf.Lang);
			Assert.Contains("select language - JA", Texts(GameRunner.Screen<TitleScreen>()));
		}
		finally
		{
			Environment.SetEnvironmentVariable("LANG", lang);
		}
	}

	[Fact]
	public void FullVersionButtonAsksTheStoreOnlyInTheDemo()
	{
		GameRunner.BootToTitle();
		// In the demo one tap adds exactly one store request, and it carries this app's bundle
		// identifier.
		int before = Platform.Store.Requests.Count;
		GameRunner.Tap(FullVersion);
		Assert.Equal(before + 1, Platform.Store.Requests.Count);
		Assert.Equal(CommonLib.GetBundleIdentifier(), Platform.Store.Requests.Last());

		// The paid flag is set before the restart, so the title comes up as the full version; the
		// button is then neither drawn nor answers taps, and the flag is cleared in finally.
		Platform.Store.SetPaidForTest(true);
		try
		{
			NextStart();
			GameRunner.Tap(FullVersion);
			Assert.Equal(before + 1, Platform.Store.Requests.Count);
			Assert.DoesNotContain(Host.Draws, d => d.Rect.Equals(FullVersion));
		}
		finally
		{
			Platform.Store.SetPaidForTest(false);
		}
	}

	[Fact]
	public void ElevenPressesAtTheTopLeftShowTheDebugOverlay()
	{
		// _IsActive is private and static, so it is reached by reflection for finally to clear.
		var active = typeof(OBTANEX.DDebug.DSystemInfo).GetField("_IsActive", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
		Rect bar = new Rect(15, 50, 190, 10);
		try
		{
			GameRunner.BootToTitle();
			// Ten presses at (50,50) draw no overlay bar; only the eleventh does.
			for (int i = 0; i < 10; i++) GameRunner.Tap(50, 50);
			Assert.DoesNotContain(Host.Draws, d => d.Rect.Equals(bar));
			GameRunner.Tap(50, 50);
			Assert.Contains(Host.Draws, d => d.Rect.Equals(bar));
		}
		finally
		{
			// The overlay lasts until the player is restarted; the next test is such a restart.
			active.SetValue(null, false);
		}
	}

	[Fact]
	public void EscapeOnTheTitleQuits()
	{
		GameRunner.BootToTitle();
		// The key is held for one frame, and the quit shows up as Host.QuitRequested.
		Host.SetKey(KeyCode.Escape, true);
		GameRunner.Frames(1);
		Host.SetKey(KeyCode.Escape, false);
		Assert.True(Host.QuitRequested);
	}

	[Fact]
	public void SettingsAreSavedAndReadAtTheNextStart()
	{
		GameRunner.BootToTitle();
		GameRunner.Tap(NewGameAlone);
		ToCity();
		EnterBuilding<HomeScreen>(ScreenBase.ScreenType.HomeScreen);
		// Home button 3 opens the settings screen.
		GameRunner.TapButton<HomeScreen>(3);
		GameRunner.RunUntil(() => GameRunner.Shown<ConfScreen>(), 30);
		GameRunner.Seconds(1);
		// Message slow, game fast, BGM small, effects big.
		foreach (int id in new[] { 0, 5, 7, 13 }) GameRunner.TapButton<ConfScreen>(id);
		// BGM small takes effect at once as a volume of 0.25, before leaving the screen.
		Assert.Equal(0.25f, SoundController.BGMVolume.Value);
		GameRunner.Tap(((ImageObj)GameRunner.Field(GameRunner.Screen<ConfScreen>(), "_BackButton")).Rect);
		GameRunner.RunUntil(() => GameRunner.Shown<HomeScreen>() && !GameRunner.Shown<ConfScreen>(), 30);
		// Leaving through the back button writes conf.xml, where fast game speed is stored as 4.
		Assert.Contains("<GameSpeed>4</GameSpeed>", File.ReadAllText(ConfPath));

		NextStart();
		ConfData conf = DataManager.Conf;
		Assert.Equal(new[] { ConfData.Value.Slow, ConfData.Value.Fast, ConfData.Value.Small, ConfData.Value.Big },
			new[] { conf.MessageSpeed, conf.GameSpeed, conf.BGMVolume, conf.EffVolume });
		// Slow message speed and fast game speed both come out as a factor of 2.0.
		Assert.Equal(2.0f, conf.MessageSpeedValue);
		Assert.Equal(2.0f, conf.GameSpeedValue);
		Assert.Equal(0.25f, SoundController.BGMVolume.Value);
		// After the restart small and big give volumes of 0.25 and 1.0.
		Assert.Equal(1.0f, SoundController.EffVolume.Value);
	}

	[Fact]
	public void ErrorReportIsSentThenTheLoadingScreenComes()
	{
		// The report goes to the stand-in receiver on this machine, at a free port.
		var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		port.Start();
		string url = "http://localhost:" + ((System.Net.IPEndPoint)port.LocalEndpoint).Port + "/";
		port.Stop();
		var received = new StringWriter();
		var receiver = ReportReceiver.Start(url, received);
		// CRASH_REPORT_URL points the report at the local receiver, and it is cleared in finally.
		Environment.SetEnvironmentVariable("CRASH_REPORT_URL", url + "crash_report");
		try
		{
			// The licence check has just shown the error screen, asking whether to send the report.
			GameRunner.Boot();
			var box = (MessageBox)GameRunner.Field(GameRunner.Screen<ErrorScreen>(), "_MessageBox");
			Assert.True(box.IsShow && box.ID == 1000);
			GameRunner.TapYes();
			// The post is real: frames run until it has been answered.
			var clock = System.Diagnostics.Stopwatch.StartNew();
			// The loop ends when box 2000 appears; after 30 real seconds it fails and prints the
			// log.
			while (!(box.IsShow && box.ID == 2000))
			{
				Assert.True(clock.Elapsed.TotalSeconds < 30, "no answer to the report\n" + GameRunner.Log);
				GameRunner.Frames(1);
			}
			Assert.Contains("Upload Sent", GameRunner.Log.ToString());
			string report = received.ToString();
			// The receiver's text must show the POST path, the error, the app version and the demo
			// flag.
			Assert.Contains("report POST /crash_report", report);
			Assert.Contains("error: LicenseError", report);
			Assert.Contains("app_version: " + CommonLib.GetBundleVersion(), report);
			Assert.Contains("is_demo: True", report);
			GameRunner.Seconds(1);
			GameRunner.TapOK();
			// After OK, the error screen gives way to the wait screen.
			GameRunner.RunUntil(() => GameRunner.Shown<WaitScreen>() && !GameRunner.Shown<ErrorScreen>(), 10);
		}
		finally
		{
			Environment.SetEnvironmentVariable("CRASH_REPORT_URL", null);
			receiver.Stop();
		}
	}

	// ---------------------------------------------------------------- rules

	[Fact]
	public void SaveTextReadBackGivesTheSameState()
	{
		GameRunner.BootToTitle();
		PlayerData pd = DataManager.PlayerData;
		// Sets one of each kind of saved state: stacked and single items, a worn piece of
		// equipment, stored items, exp and hp, an active trap, and the scenario's level, exp,
		// completion and selection.
		pd.AddGold(123);
		Item p03 = AG04Lib.itemDB["p03"].clone(true);
		p03.stackNum = 2;
		pd.AddItem(p03);
		pd.AddItem(AG04Lib.itemDB["w02"].clone(true));
		Item g01 = AG04Lib.itemDB["g01"].clone(true);
		pd.AddItem(g01);
		pd.Player.changeEquip(g01, g01.eq_type);
		Item p01 = AG04Lib.itemDB["p01"].clone(true);
		p01.stackNum = 4;
		pd.AddStoreItem(p01);
		pd.AddStoreItem(AG04Lib.itemDB["a01"].clone(true));
		pd.Player.exp = 17;
		pd.Player.hp = 12;
		DataManager.TrapDB.ActiveList.Add(AG04Lib.trapDB["t02"]);
		DataManager.Scenario.Lv = 2;
		DataManager.Scenario.Exp = 150;
		DataManager.Scenario.Get("s01").is_complete = true;
		DataManager.Scenario.SetSelected("s02");
		string state = SavedState();
		SaveNow();

		NextStart();
		// After the restart the state differs, so only Load can bring it back.
		Assert.NotEqual(state, SavedState());
		DataManager.Load(DataManager.SaveSlot.Slot1, 0);
		GameRunner.RunUntil(() => DataManager.SaveProgress == DataManager.SaveProgressTotal, 10);
		Assert.Equal(state, SavedState());
		// A save made at the title leaves no continue data for a dungeon floor.
		Assert.Null(DataManager.ExploreContinueData);
	}

	[Fact]
	public void MissingOrDamagedSaveGoesToTheErrorScreen()
	{
		GameRunner.BootToTitle();
		SaveNow();
		// Each harm is done after the restart, while the title still offers continue; the second
		// harm is a five-byte file.
		foreach (Action harm in new Action[] { () => File.Delete(SavePath), () => File.WriteAllBytes(SavePath, new byte[] { 1, 2, 3, 4, 5 }) })
		{
			// The first pass deletes the save, so it is written again before the second pass.
			if (!File.Exists(SavePath)) SaveNow();
			NextStart();
			harm();
			GameRunner.Tap(Continue);
			GameRunner.RunUntil(() => GameRunner.Shown<ErrorScreen>(), 30);
			// Neither damage may lead on to the city or a floor.
			Assert.False(GameRunner.Shown<CityScreen>() || GameRunner.Shown<GameScreen>());
		}
	}
}
