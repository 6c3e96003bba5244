using System.Collections.Generic;
using System.IO;
using System.Linq;
using OBTANEX.Data;
using OBTANEX.DGUI;
using OBTANEX.Explore;
using OBTANEX.Lib;
using OBTANEX.Screens;
using Xunit;
using R = GameRunner;
using ST = OBTANEX.Screens.ScreenBase.ScreenType;

/// <summary>The city's jobs (home, storage, shop, equipment, trap loadout, tutorial), driven by taps.</summary>
public class CityJobsTests
{
	/// <summary>
	/// Read on each use, so it follows whichever PlayerData DataManager holds after a boot or a
	/// load.
	/// </summary>
	static PlayerData PD { get { return DataManager.PlayerData; } }

	static int Count(string id)
	{
		// Sums over every bag entry with that id, so an id held in several entries (an equipped
		// and a spare dagger) counts them all; an id that is absent gives 0.
		return PD.Items.Where(i => i.id == id).Sum(i => i.stackNum);
	}

	static int Stored(string id)
	{
		return PD.StoreItems.Where(i => i.id == id).Sum(i => i.stackNum);
	}

	static string Text(ScreenBase s, string field)
	{
		// Casts the named field's value to TextObj, so a field that holds anything else fails the
		// test with a cast error.
		return ((TextObj)R.Field(s, field)).Text;
	}

	/// <summary>New game, past the story script, into the city.</summary>
	static void ToCity()
	{
		R.BootToTitle();
		// Centre of the new-game button, which spans x 80 to 480 and y 395 to 475.
		R.Tap(80 + 200, 395 + 40);
		R.RunUntil(() => R.Shown<ScripterScreen>(), 30);
		// The wait lets the script's first text appear, as NewGameShowsTheCityStoryBeforeTheCity
		// checks; the tap at the screen centre then leads on to the city.
		R.Seconds(3);
		R.Tap(480, 320);
		R.RunUntil(() => R.Shown<CityScreen>(), 30);
		R.Seconds(2);
	}

	/// <summary>Taps the building until its facility opens (home is selected from the start).</summary>
	static void Enter<T>(ST type) where T : ScreenBase
	{
		// A first tap may only select the building (TapOnABuildingSelectsItAndASecondTapEntersIt).
		// Home is selected from the start, so one tap can open it, and the second tap is sent only
		// when the facility is not shown after two seconds.
		R.TapBuilding(type);
		R.Seconds(2);
		if (!R.Shown<T>()) R.TapBuilding(type);
		Wait<T>();
	}

	static void Wait<T>() where T : ScreenBase
	{
		// The extra second runs more frames after the screen is shown and before the caller's next
		// tap.
		R.RunUntil(() => R.Shown<T>(), 30);
		R.Seconds(1);
	}

	static void Button<TFrom, TTo>(int id) where TFrom : ScreenBase where TTo : ScreenBase
	{
		// In these tests id -1 is the screen's back button; HomeScreen's -1 leads to the city.
		R.TapButton<TFrom>(id);
		Wait<TTo>();
	}

	// The storage lists are internal classes: found by their screen type.
	static bool On(ST type)
	{
		var s = MainBehaviour.GetScreen(type);
		// Being listed is not enough: a screen that is closing is still in R.Screens with IsRemove
		// set, so both conditions are checked.
		return R.Screens.Contains(s) && !s.IsRemove;
	}

	static void Button(ST from, int id, ST to)
	{
		// Same as the generic Button, but for screens known only by their type; the wait uses On
		// instead of R.Shown.
		R.Tap(R.Button(MainBehaviour.GetScreen(from), id).Rect);
		R.RunUntil(() => On(to), 30);
		R.Seconds(1);
	}

	/// <summary>A row of a list screen (rows 83 apart from y 12).</summary>
	static void Row(int i)
	{
		// Taps at x 651, the row's horizontal centre, and y 12 + 83i + 35: row 0 at y 47, row 2 at
		// y 213.
		R.Tap(375 + 276, 12 + 83 * i + 35);
		R.Seconds(1);
	}

	// NumericStepper: +1, OK.
	static void StepUp() { R.Tap(735 + 42, 236 + 42); R.Frames(2); }
	/// <summary>
	/// The stepper's OK button is centred at 339,469. The second that follows passes before the
	/// caller checks a result or answers a question.
	/// </summary>
	static void StepOK() { R.Tap(213 + 126, 424 + 45); R.Seconds(1); }

	static void Answer(System.Action tap)
	{
		// A second before the tap gives the message box raised by the previous tap frames to
		// appear; a second after lets the answer take effect before the next assert.
		R.Seconds(1);
		tap();
		R.Seconds(1);
	}

	static void ToHome()
	{
		ToCity();
		Enter<HomeScreen>(ST.HomeScreen);
	}

	static void ToShop()
	{
		ToCity();
		Enter<ShopScreen>(ST.ShopScreen);
	}

	static int IndexOf(ShopListScreen s, string id)
	{
		// Gives -1 when the item is not listed, which the tests use to check that something is
		// absent. Passed to Row, -1 would tap at y -36, above the list.
		return ((List<Item>)R.Field(s, "_ItemList")).FindIndex(i => i.id == id);
	}

	// ---------------------------------------------------------------- jobs

	[Fact]
	public void TapOnABuildingSelectsItAndASecondTapEntersIt()
	{
		ToCity();
		var city = R.Screen<CityScreen>();
		foreach (var type in new[] { ST.ShopScreen, ST.TutorialScreen, ST.RequestScreen, ST.HomeScreen })
		{
			R.TapBuilding(type);
			R.Seconds(2);
			// After the first tap, the city's current selection names that facility and its label
			// turns green, while the city stays shown and the facility is not open.
			var current = (ShopInfo)R.Field(city, "_CurrentShopInfo");
			Assert.Equal(type, current.Screen);
			Assert.Equal(UnityEngine.Color.green, current.LabelTxt.Color);
			Assert.True(R.Shown<CityScreen>() && !On(type));
			R.TapBuilding(type);
			R.RunUntil(() => On(type), 30);
			R.Seconds(1);
			Assert.False(R.Shown<CityScreen>());
			// Centre of the back button, which spans x 10 to 338 and y 9 to 131.
			R.Tap(10 + 164, 9 + 61);	// back
			R.RunUntil(() => R.Shown<CityScreen>(), 30);
			R.Seconds(2);
		}
	}

	[Fact]
	public void NewGameShowsTheCityStoryBeforeTheCity()
	{
		R.BootToTitle();
		R.Tap(80 + 200, 395 + 40);
		R.RunUntil(() => R.Shown<ScripterScreen>(), 30);
		Assert.Equal("enter_city", R.Screen<ScripterScreen>().StartBlockName);
		R.Seconds(3);
		var shown = ((List<UIObj>)R.Field(R.Screen<ScripterScreen>(), "_UIObjList")).OfType<TextObj>().Select(t => t.Text);
		Assert.Contains(MsgLib.get("script/city1"), shown);
		Assert.False(R.Shown<CityScreen>());
		R.Tap(480, 320);
		R.RunUntil(() => R.Shown<CityScreen>(), 30);
		Assert.Null(DataManager.Scenario.GetSelected());
		// Coming back from a facility does not run it again.
		R.Seconds(2);
		Enter<HomeScreen>(ST.HomeScreen);
		Button<HomeScreen, CityScreen>(-1);
		R.Seconds(2);
		Assert.False(R.Shown<ScripterScreen>());
	}

	[Fact]
	public void TutorialPagesGoNextAndPreviousAndBackToTheCity()
	{
		ToCity();
		Enter<TutorialScreen>(ST.TutorialScreen);
		var tut = R.Screen<TutorialScreen>();
		var prev = (ImageObj)R.Field(tut, "_PrevBt");
		// The previous button takes no taps on the first page; button 0 goes to the next page and
		// 1 goes back.
		Assert.False(prev.IsMouseEnabled);
		R.TapButton<TutorialScreen>(0);
		R.Seconds(2);
		Assert.Equal(1, R.Field(tut, "_PageIndex"));
		// The page text is one-based and two digits wide, so _PageIndex 1 shows "02".
		Assert.Equal("02", Text(tut, "_PageIndexTxt"));
		Assert.Equal(MsgLib.get("tut02"), ((List<TextObj>)R.Field(tut, "_DescTxtList"))[0].Text);
		Assert.True(prev.IsMouseEnabled);
		R.TapButton<TutorialScreen>(1);
		R.Seconds(2);
		Assert.Equal(0, R.Field(tut, "_PageIndex"));
		Assert.Equal("01", Text(tut, "_PageIndexTxt"));
		Button<TutorialScreen, CityScreen>(-1);
	}

	[Fact]
	public void HomeShowsTheCharacterStatus()
	{
		ToHome();
		var home = R.Screen<HomeScreen>();
		// Each status text is the label, "\r", then the value; a new game starts at Lv 1, HP
		// 30/30, TP 100 and 500 gold.
		Assert.Equal(MsgLib.get("status/lv") + "\r1", Text(home, "_PlayerLvTxt"));
		Assert.Equal(MsgLib.get("status/hp") + "\r30/30", Text(home, "_PlayerHpTxt"));
		Assert.Equal(MsgLib.get("status/tp") + "\r100", Text(home, "_PlayerTpTxt"));
		Assert.Equal(MsgLib.get("menu/gold") + "\r500", Text(home, "_GoldTxt"));
		Assert.Equal(MsgLib.get("home/scelv") + "\r1", Text(home, "_SceLvTxt"));
		Assert.Equal(MsgLib.get("home/sceexp") + "\r0/100", Text(home, "_SceExpTxt"));
		Assert.Equal(PD.Player.getName(), Text(home, "_PlayerName"));
	}

	[Fact]
	public void QuitToTitleSavesAndTheTitleOffersToContinue()
	{
		ToHome();
		// 500 gold less 123 leaves 377, which Continue has to load back from save1.dat.
		PD.AddGold(-123);
		R.TapButton<HomeScreen>(4);
		Answer(R.TapYes);
		R.RunUntil(() => R.Shown<ErrorScreen>(), 60);	// the licence check on the way back
		R.Seconds(1);
		R.PassLicence();
		R.RunUntil(() => R.Shown<TitleScreen>(), 30);
		R.Seconds(2);
		Assert.True(File.Exists(Path.Combine(R.SaveDir, "save1.dat")));
		Assert.DoesNotContain(R.Screens, s => s is CityScreen);
		Assert.DoesNotContain("Exception", R.Log.ToString());
		// Continue loads the gold spent before the quit.
		R.TapButton<TitleScreen>(1);
		R.RunUntil(() => R.Shown<ScripterScreen>(), 60);
		Assert.Equal(377, PD.GetGold());
	}

	[Fact]
	public void DepositPartOfAStackWithTheStepper()
	{
		ToHome();
		Button<HomeScreen, StoreScreen>(1);
		Button<StoreScreen, StoreItemScreen>(0);
		Button(ST.StoreItemScreen, 0, ST.StoreItemListScreen);	// items: p01 x3
		Row(0);
		// Row 0 opens the stepper on the 3 p01. One step up and OK deposit 2, so the stepper
		// starts at 1: 1 stays in the bag and 2 are stored.
		StepUp();
		StepOK();
		Assert.Equal(1, Count("p01"));
		Assert.Equal(2, Stored("p01"));
		// The last one goes at once, without the stepper.
		Row(0);
		Assert.Equal(0, Count("p01"));
		Assert.Equal(3, Stored("p01"));
		Assert.False(PD.ContainsItem("p01"));
		// A spare dagger goes; the one in hand is still found by its ID.
		PD.AddItem(AG04Lib.itemDB["w01"].clone(true));
		Button(ST.StoreItemListScreen, -1, ST.StoreItemScreen);
		Button(ST.StoreItemScreen, 1, ST.StoreItemListScreen);	// weapons: the spare w01
		Row(0);
		Assert.Equal(1, Stored("w01"));
		Assert.Same(PD.Items.Single(i => i.id == "w01"), PD.GetItem("w01"));
	}

	[Fact]
	public void WithdrawFromStorage()
	{
		ToHome();
		Button<HomeScreen, StoreScreen>(1);
		Button<StoreScreen, StoreItemScreen>(1);
		Button(ST.StoreItemScreen, 0, ST.StoreItemVaultScreen);	// items: p02 x1
		Row(0);
		Assert.Equal(1, Count("p02"));
		Assert.Equal(0, Stored("p02"));
		Assert.Same(PD.GetItem("p02"), PD.Items.Single(i => i.id == "p02"));
	}

	[Fact]
	public void SwitchBetweenTheDepositAndWithdrawLists()
	{
		ToHome();
		Button<HomeScreen, StoreScreen>(1);
		Button<StoreScreen, StoreItemScreen>(0);
		Button(ST.StoreItemScreen, 0, ST.StoreItemListScreen);
		// Button -2 on a storage list swaps to the other list, and the list left behind is
		// removed.
		Button(ST.StoreItemListScreen, -2, ST.StoreItemVaultScreen);
		Assert.False(On(ST.StoreItemListScreen));
		Assert.Equal(AG04Lib.Equip.none, R.Field(MainBehaviour.GetScreen(ST.StoreItemVaultScreen), "EquipType"));
		Button(ST.StoreItemVaultScreen, -2, ST.StoreItemListScreen);
		Assert.False(On(ST.StoreItemVaultScreen));
		// Back from the list goes to the category picker, now in deposit mode.
		Button(ST.StoreItemListScreen, -1, ST.StoreItemScreen);
		Assert.Equal(StoreItemScreen.Types.Deposit, R.Screen<StoreItemScreen>().Type);
	}

	[Fact]
	public void ALongPressOnTheStorageMenusBackGoesHome()
	{
		ToHome();
		Button<HomeScreen, StoreScreen>(1);
		// Held on back (10,9 328x122) for a second.
		UnityEngine.Host.SetMouse(174, 640 - 70, true);
		// One second of frames with the button held. The press at 640 - 70 is GUI y 70 turned to
		// the engine's y from the bottom.
		R.Seconds(1);
		UnityEngine.Host.SetMouse(174, 640 - 70, false);
		Wait<HomeScreen>();
		Assert.False(R.Shown<StoreScreen>());
		// The storage menu answers again.
		Button<HomeScreen, StoreScreen>(1);
		Button<StoreScreen, StoreItemScreen>(0);
	}

	[Fact]
	public void ViewBagDoesNothingWhileTheWithdrawStepperIsOpen()
	{
		ToHome();
		Item p01 = AG04Lib.itemDB["p01"].clone(true);
		p01.stackNum = 3;
		PD.AddStoreItem(p01);
		Button<HomeScreen, StoreScreen>(1);
		Button<StoreScreen, StoreItemScreen>(1);
		Button(ST.StoreItemScreen, 0, ST.StoreItemVaultScreen);
		// Storage already holds a p02, so the p01 row is looked up by its index in the withdraw
		// list instead of being taken as row 0.
		Row(((List<Item>)R.Field(MainBehaviour.GetScreen(ST.StoreItemVaultScreen), "_ItemList")).FindIndex(i => i.id == "p01"));
		// The stepper is open; "View bag" (10,184 328x122) stays on the withdraw list.
		R.Tap(10 + 164, 184 + 61);
		R.Seconds(1);
		Assert.True(On(ST.StoreItemVaultScreen));
		Assert.False(On(ST.StoreItemListScreen));
	}

	[Fact]
	public void BuyItemsWithTheStepper()
	{
		ToShop();
		Button<ShopScreen, ShopGroupScreen>(0);
		Button<ShopGroupScreen, ShopListScreen>(1);	// items
		Row(IndexOf(R.Screen<ShopListScreen>(), "p01"));
		Wait<ShopDescScreen>();
		R.Tap(10 + 164, 184 + 61);
		R.Seconds(1);
		StepUp();
		StepOK();
		Answer(R.TapYes);
		// p01 costs 30: one step up gives 2, so gold drops by 60 and the bag's 3 p01 become 5.
		Assert.Equal(500 - 2 * 30, PD.GetGold());
		Assert.Equal(5, Count("p01"));
		Answer(R.TapOK);
		Wait<ShopListScreen>();
	}

	[Fact]
	public void BuyingMoreThanTheGoldAllowsIsRefused()
	{
		ToShop();
		Button<ShopScreen, ShopGroupScreen>(0);
		Button<ShopGroupScreen, ShopListScreen>(1);
		Row(IndexOf(R.Screen<ShopListScreen>(), "p02"));
		Wait<ShopDescScreen>();
		R.Tap(10 + 164, 184 + 61);
		R.Seconds(1);
		for (int i = 0; i < 6; i++) StepUp();	// 7 x 80G
		StepOK();
		var box = (MessageBox)R.Field(R.Screen<ShopDescScreen>(), "_MessageBox");
		Assert.True(box.IsShow);
		// Box id 0 is the refusal for too little gold: 7 x 80 = 560 is more than 500. It appears
		// at OK, before any Yes.
		Assert.Equal(0, box.ID);
		Answer(R.TapOK);
		Assert.Equal(500, PD.GetGold());
		Assert.False(PD.ContainsItem("p02"));
		Assert.True(R.Shown<ShopDescScreen>());
	}

	[Fact]
	public void BuyingIntoAFullBagIsRefused()
	{
		ToShop();
		// Fill the bag up to its number of kinds with daggers (equipment does not stack).
		while (PD.Items.Count < CounterStop.item_type) PD.AddItem(AG04Lib.itemDB["w01"].clone(true));
		Button<ShopScreen, ShopGroupScreen>(0);
		Button<ShopGroupScreen, ShopListScreen>(1);
		Row(IndexOf(R.Screen<ShopListScreen>(), "p03"));
		Wait<ShopDescScreen>();
		R.Tap(10 + 164, 184 + 61);
		R.Seconds(1);
		StepOK();
		Answer(R.TapYes);
		var box = (MessageBox)R.Field(R.Screen<ShopDescScreen>(), "_MessageBox");
		// The full-bag refusal, id 3000, appears only after Yes, unlike the gold check, which
		// comes at OK.
		Assert.Equal(3000, box.ID);
		Assert.Equal(500, PD.GetGold());
		Assert.False(PD.ContainsItem("p03"));
	}

	[Fact]
	public void SellPartOfAStack()
	{
		ToShop();
		Item spare = AG04Lib.itemDB["w01"].clone(true);
		PD.AddItem(spare);
		Button<ShopScreen, ShopListScreen>(1);
		var list = R.Screen<ShopListScreen>();
		Assert.Same(spare, ((List<Item>)R.Field(list, "_ItemList")).Single(i => i.id == "w01"));	// not the equipped one
		Assert.Equal(-1, IndexOf(list, "gold"));
		Row(IndexOf(list, "p01"));
		Wait<ShopDescScreen>();
		R.Tap(10 + 164, 184 + 61);
		R.Seconds(1);
		StepUp();
		StepOK();
		Answer(R.TapYes);
		Wait<ShopListScreen>();
		// p01 sells for 7: two of the three sold add 14 gold and leave 1.
		Assert.Equal(500 + 2 * 7, PD.GetGold());
		Assert.Equal(1, Count("p01"));
		// Equipment goes one at a time; the dagger in hand is still found by its ID.
		Row(IndexOf(R.Screen<ShopListScreen>(), "w01"));
		Wait<ShopDescScreen>();
		// No stepper for equipment: the sell tap goes straight to the question.
		R.Tap(10 + 164, 184 + 61);
		Answer(R.TapYes);
		Wait<ShopListScreen>();
		Assert.DoesNotContain(spare, PD.Items);
		Assert.Same(PD.Items.Single(i => i.id == "w01"), PD.GetItem("w01"));
	}

	[Fact]
	public void ATapOnBackStepsBackAndALongPressJumpsToTheShopMenu()
	{
		ToShop();
		Button<ShopScreen, ShopListScreen>(1);
		Row(0);
		Wait<ShopDescScreen>();
		// One tap on back returns only to the list, not to the shop menu.
		Button<ShopDescScreen, ShopListScreen>(-1);
		Assert.False(R.Shown<ShopScreen>());
		Row(0);
		Wait<ShopDescScreen>();
		// Held on back (10,9 328x122) for a second.
		UnityEngine.Host.SetMouse(174, 640 - 70, true);
		R.Seconds(1);
		UnityEngine.Host.SetMouse(174, 640 - 70, false);
		Wait<ShopScreen>();
		Assert.False(R.Shown<ShopListScreen>());
	}

	[Fact]
	public void EquipFromTheShopReturnsToTheShop()
	{
		ToShop();
		PD.AddItem(AG04Lib.itemDB["w02"].clone(true));
		Button<ShopScreen, EquipScreen>(3);
		Button<EquipScreen, EquipListScreen>(0);	// weapon: [E]w01, w02
		Row(1);
		Wait<EquipDescScreen>();
		// Button 0 of the description equips the item; opened from the shop, it then returns to
		// ShopScreen.
		Button<EquipDescScreen, ShopScreen>(0);
		Assert.Equal("w02", PD.Player.equip[AG04Lib.Equip.weapon].id);
	}

	[Fact]
	public void EquipAndRemoveInEverySlotWithThePreview()
	{
		ToHome();
		PD.AddItem(AG04Lib.itemDB["g01"].clone(true));
		PD.AddItem(AG04Lib.itemDB["a01"].clone(true));
		// From the starting 7 attack and 3 defence, the table leaves 4 and 4: 7 - 3 for attack, 3
		// - 2 + 1 + 2 for defence.
		int atk = PD.Player.getAtk(), def = PD.Player.getDef();
		// slot (its first row is tapped), preview of atk and def (null = hidden), change made
		var steps = new (int slot, string atkPreview, string defPreview, int atk, int def)[] {
			(0, "-3", null, -3, 0),	// remove the dagger
			(1, null, "-2", 0, -2),	// remove the leather coat
			(2, null, "+1", 0, 1),	// put on the gloves
			(3, null, "+2", 0, 2),	// put on the guard amulet
		};
		foreach (var s in steps)
		{
			Button<HomeScreen, EquipScreen>(0);
			Button<EquipScreen, EquipListScreen>(s.slot);
			// Button 0 of the list is its first row, the one the step's slot describes.
			R.TapButton<EquipListScreen>(0);
			Wait<EquipDescScreen>();
			var desc = R.Screen<EquipDescScreen>();
			var atkTxt = (TextObj)R.Field(desc, "_AtkTxt2");
			var defTxt = (TextObj)R.Field(desc, "_DefTxt2");
			// A hidden preview text counts as null, which matches the table's entries.
			Assert.Equal(s.atkPreview, atkTxt.IsVisible ? atkTxt.Text : null);
			Assert.Equal(s.defPreview, defTxt.IsVisible ? defTxt.Text : null);
			Button<EquipDescScreen, HomeScreen>(0);
			atk += s.atk;
			def += s.def;
			Assert.Equal(atk, PD.Player.getAtk());
			Assert.Equal(def, PD.Player.getDef());
		}
		Assert.False(PD.Player.equip.ContainsKey(AG04Lib.Equip.weapon));
		Assert.Equal("a01", PD.Player.equip[AG04Lib.Equip.amulet].id);
		// The Power Amulet's attack-up enchant holds no attribute: both screens show it worn.
		PD.AddItem(AG04Lib.itemDB["a02"].clone(true));
		Button<HomeScreen, EquipScreen>(0);
		Button<EquipScreen, EquipListScreen>(3);
		R.TapButton<EquipListScreen>(1);
		Wait<EquipDescScreen>();
		Button<EquipDescScreen, HomeScreen>(0);
		Button<HomeScreen, EquipScreen>(0);
		Assert.Equal("a02", PD.Player.equip[AG04Lib.Equip.amulet].id);
		// a02's enchant adds 2 to the 4 left after the dagger came off.
		Assert.Equal(atk + 2, PD.Player.getAtk());
	}

	/// <summary>Taps the row of trap i of the loadout screen, which must be in view.</summary>
	static void TrapRow(int i)
	{
		var ui = (List<UIObj>)R.Field(R.Screen<TrapSetupScreen>(), "_UIObjs");
		var r = ui.OfType<ImageObj>().Single(o => o.ID == i && o.IsMouseEnabled).Rect;	// the icons take no taps
		// Requires the row's centre to lie between y 120 and 640, so a row scrolled out of view
		// fails the test instead of being tapped.
		Assert.InRange(r.y + r.height / 2, 120, UnityEngine.Screen.height);
		R.Tap(r);
		R.Seconds(1);
	}

	/// <summary>Drags the pointer up the screen from y0 to y1 (GUI coordinates).</summary>
	static void DragUp(float x, float y0, float y1)
	{
		// Moves 20 pixels a frame with the button held: 600 to 200 passes 21 points (600, 580,
		// ..., 200), then releases at y1. Each y is turned to the engine's y from the bottom.
		for (float y = y0; y >= y1; y -= 20)
		{
			UnityEngine.Host.SetMouse(x, UnityEngine.Screen.height - y, true);
			R.Frames(1);
		}
		UnityEngine.Host.SetMouse(x, UnityEngine.Screen.height - y1, false);
		R.Seconds(1);
	}

	[Fact]
	public void ChooseTrapsAndConfirmLeavingWithChanges()
	{
		ToHome();
		Button<HomeScreen, TrapSetupScreen>(2);
		Assert.Equal(new[] { "t01", "t02" }, DataManager.TrapDB.List.Select(t => t.cid));
		TrapRow(1);
		// Back with a change asks; No stays, Yes leaves without applying.
		R.TapButton<TrapSetupScreen>(-1);
		Answer(R.TapNo);
		Assert.True(R.Shown<TrapSetupScreen>());
		R.TapButton<TrapSetupScreen>(-1);
		Answer(R.TapYes);
		Wait<HomeScreen>();
		// Leaving with Yes keeps the old loadout, so only t01 is active.
		Assert.Equal(new[] { "t01" }, DataManager.TrapDB.ActiveList.Select(t => t.cid));
		// Equip applies the toggles.
		Button<HomeScreen, TrapSetupScreen>(2);
		// Turns t02 on and t01 off; Equip (-2) then applies both changes.
		TrapRow(1);
		TrapRow(0);
		Button<TrapSetupScreen, HomeScreen>(-2);
		Assert.Equal(new[] { "t02" }, DataManager.TrapDB.ActiveList.Select(t => t.cid));
	}

	[Fact]
	public void NoMoreThanSevenTrapsCanBeChosen()
	{
		ToHome();
		// Six more traps at Lv 1, so eight are offered.
		for (int i = 0; i < 6; i++)
		{
			var t = AG04Lib.trapDB["t01"].clone();
			t.cid = "x" + i;
			// The new ids and sort indexes 10 to 15 put the clones after t01 and t02; Refresh adds
			// them to the list.
			t.sortIndex = 10 + i;
			AG04Lib.trapDB.Add(t.cid, t);
		}
		DataManager.TrapDB.Refresh();
		Button<HomeScreen, TrapSetupScreen>(2);
		for (int i = 1; i < 5; i++) TrapRow(i);	// t01 is on already
		DragUp(655, 600, 200);	// scroll to the last rows
		for (int i = 5; i < 8; i++) TrapRow(i);
		var on = (List<bool>)R.Field(R.Screen<TrapSetupScreen>(), "_EnabledList");
		Assert.Equal(7, on.Count(b => b));
		// The eighth row stays off because seven are already chosen.
		Assert.False(on[7]);
		Button<TrapSetupScreen, HomeScreen>(-2);
		Assert.Equal(7, DataManager.TrapDB.ActiveList.Count);
	}

	// ---------------------------------------------------------------- rules

	[Fact]
	public void BagAndStorageLimits()
	{
		R.Boot();
		// Gold, materials and other stacks stop at their own caps.
		PD.AddGold(CounterStop.gold);
		Assert.Equal(CounterStop.gold, PD.GetGold());
		var mat = AG04Lib.itemDB["mat1"].clone(true);
		mat.stackNum = CounterStop.mat;
		Assert.True(PD.CheckAddItem(mat));
		PD.AddItem(mat);
		Assert.Equal(CounterStop.mat, PD.GetItem("mat1").stackNum);
		var p01 = AG04Lib.itemDB["p01"].clone(true);
		// The bag already holds 3 p01, so item_num - 3 fills the stack to its cap and one more
		// goes over.
		p01.stackNum = CounterStop.item_num - 3;
		Assert.True(PD.CheckAddItem(p01));
		p01.stackNum++;
		Assert.False(PD.CheckAddItem(p01));
		// A new kind needs a free place; a stack of a held kind does not.
		while (PD.Items.Count < CounterStop.item_type) PD.AddItem(AG04Lib.itemDB["w01"].clone(true));
		Assert.False(PD.CheckAddItem(AG04Lib.itemDB["p03"].clone(true)));
		Assert.True(PD.CheckAddItem(AG04Lib.itemDB["p01"].clone(true)));
		Assert.False(PD.CheckAddItem(AG04Lib.itemDB["w02"].clone(true)));
		// Storage counts its own kinds.
		while (PD.StoreItems.Count < CounterStop.item_store) PD.AddStoreItem(AG04Lib.itemDB["w01"].clone(true));
		Assert.False(PD.CheckMoveStoreItem(AG04Lib.itemDB["p01"].clone(true)));
		Assert.True(PD.CheckMoveStoreItem(AG04Lib.itemDB["p02"].clone(true)));	// p02 is stored already
	}

	[Fact]
	public void TheShopListsItemsOfClearedRequestsOnly()
	{
		ToShop();
		// Ties w02 to request s01; the weapons list leaves it out until s01 is complete and
		// Scenario has been refreshed.
		AG04Lib.itemDB["w02"].clear_sce = new[] { "s01" };
		Button<ShopScreen, ShopGroupScreen>(0);
		Button<ShopGroupScreen, ShopListScreen>(2);	// weapons
		Assert.Equal(-1, IndexOf(R.Screen<ShopListScreen>(), "w02"));
		Assert.NotEqual(-1, IndexOf(R.Screen<ShopListScreen>(), "w01"));
		DataManager.Scenario.Get("s01").is_complete = true;
		DataManager.Scenario.Refresh();
		// Leaving the list and opening it again rebuilds it with w02.
		Button<ShopListScreen, ShopGroupScreen>(-1);
		Button<ShopGroupScreen, ShopListScreen>(2);
		Assert.NotEqual(-1, IndexOf(R.Screen<ShopListScreen>(), "w02"));
	}

	[Fact]
	public void EquipmentChangesAttackAndDefence()
	{
		R.Boot();
		Chr p = PD.Player;
		// Start: base atk 4 + dagger 3, def 1 + coat 2.
		Assert.Equal(7, p.getAtk());
		Assert.Equal(3, p.getDef());
		var w01 = p.equip[AG04Lib.Equip.weapon];
		var w02 = AG04Lib.itemDB["w02"].clone(true);
		// changeEquip gives back the item taken off and updates isEquiped on both items.
		Assert.Same(w01, p.changeEquip(w02, AG04Lib.Equip.weapon));
		Assert.False(w01.isEquiped);
		Assert.True(w02.isEquiped);
		var a02 = AG04Lib.itemDB["a02"].clone(true);	// enchant atkup 2
		p.changeEquip(a02, AG04Lib.Equip.amulet);
		p.setCurrentValues();
		// Base 4 + 6 for w02 + 2 from a02's enchant; setCurrentValues comes before the read.
		Assert.Equal(4 + 6 + 2, p.getAtk());
		Assert.Equal(AG04Lib.Attr.slash, p.atk_attr_current);
		p.changeEquip(null, AG04Lib.Equip.body);
		p.setCurrentValues();
		// Emptying the body slot with null leaves the base defence of 1.
		Assert.Equal(1, p.getDef());
		// Something that is not equipment is turned away.
		var p01 = AG04Lib.itemDB["p01"].clone(true);
		// An item that is not equipment comes back as it was, and the slot keeps w02.
		Assert.Same(p01, p.changeEquip(p01, AG04Lib.Equip.weapon));
		Assert.Same(w02, p.equip[AG04Lib.Equip.weapon]);
	}

	[Fact]
	public void TheTrapListFollowsTheScenarioLevel()
	{
		R.Boot();
		Assert.Equal(new[] { "t01", "t02" }, DataManager.TrapDB.List.Select(t => t.cid));
		DataManager.Scenario.Lv = 2;
		// Refresh returns only the traps it newly adds; a second call with no level change returns
		// none.
		var added = DataManager.TrapDB.Refresh();
		Assert.Equal(new[] { "t03" }, added.Select(t => t.cid));
		Assert.Equal(new[] { "t01", "t02", "t03" }, DataManager.TrapDB.List.Select(t => t.cid));
		Assert.Empty(DataManager.TrapDB.Refresh());
	}
}
