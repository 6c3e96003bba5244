using System.Collections.Generic;
using System.IO;
using System.Linq;
using OBTANEX;
using OBTANEX.Data;
using OBTANEX.Explore;
using OBTANEX.Lib;
using OBTANEX.Screens;
using UnityEngine;
using Xunit;

/// <summary>The jobs of a request and its dungeon (jobs 21-40), driven by input.</summary>
public class DungeonJobsTests
{
	static GameScreen _Gs { get { return GameScreen.Singleton; } }
	static GameManager _Gm { get { return _Gs.GameManager; } }
	static DPoint[] _Steps = { DPoint.Left, DPoint.Right, DPoint.Forward, DPoint.Back };

	// ------------------------------------------------------------ navigation

	static void _ToRequestSelect()
	{
		GameRunner.NewGameToCity();
		// The settings are read at the first boot of the process only; a test before may have changed them.
		DataManager.Conf.GameSpeed = ConfData.Value.Normal;
		GameRunner.EnterFacility<RequestScreen>(ScreenBase.ScreenType.RequestScreen);
		GameRunner.TapButton<RequestScreen>(0);
		GameRunner.RunUntil(() => GameRunner.Shown<RequestSelectScreen>(), 30);
		GameRunner.Seconds(1);
	}

	/// <summary>Orders the request on the page and enters its first floor, up to the player's turn.</summary>
	static void _Order()
	{
		GameRunner.TapButton<RequestSelectScreen>(3);
		GameRunner.Seconds(1);
		GameRunner.TapYes();
		GameRunner.RunUntil(() => GameRunner.Shown<ScripterScreen>(), 30);
		GameRunner.Seconds(3);
		GameRunner.Tap(480, 320);
		GameRunner.RunUntil(() => GameRunner.Shown<GameScreen>(), 60);
		GameRunner.RunUntil(() => _Gs.MessageBox.IsShow, 30);
		GameRunner.Seconds(1);
		GameRunner.TapOK();
		_WaitTurn();
	}

	static void _EnterDungeon()
	{
		_ToRequestSelect();
		_Order();
	}

	static bool _IsTurn()
	{
		return GameRunner.Shown<GameScreen>() && (bool)GameRunner.Field(_Gs, "_IsX3DInited") && _Gs.GameManager != null && _Gm.isWaiting && _Gm.isAvailableInput && !_Gs.MessageBox.IsShow && !OBTANEX.DCamera.IsAnimation;
	}

	static void _WaitTurn()
	{
		GameRunner.RunUntil(_IsTurn, 30);
		GameRunner.Frames(2);
	}

	/// <summary>The screen's back button (other images may share its ID -1).</summary>
	static void _TapBack<T>() where T : ScreenBase
	{
		GameRunner.Tap(((OBTANEX.DGUI.ImageObj)GameRunner.Field(GameRunner.Screen<T>(), "_BackButton")).Rect);
	}

	/// <summary>The green cell nearest the player (the view from above shows little more than the next cells).</summary>
	static DPoint _NearGreen()
	{
		DPoint me = _Gm.dm.player.pos;
		return _GreenCells.Where(p => p != me).OrderBy(p => (p.X - me.X) * (p.X - me.X) + (p.Y - me.Y) * (p.Y - me.Y)).First();
	}

	static void _TapCell(DPoint p)
	{
		Vector2 s = OBTANEX.DCamera.GetScreenPoint(new Vector3(p.X, 0, p.Y));
		GameRunner.Tap(s.x, s.y);
	}

	/// <summary>Whether the player may walk onto the cell, and it is not the stairs (which ask a question).</summary>
	static bool _Walkable(DPoint p)
	{
		return _Gm.isMovable(p) && p != _Gm.dm.maze.StairPos;
	}

	/// <summary>A neighbouring cell the player may walk to.</summary>
	static DPoint _FreeStep()
	{
		DPoint from = _Gm.dm.player.pos;
		return _Steps.Select(d => from + d).First(_Walkable);
	}

	static List<Chr> _Enemies()
	{
		return _Gm.dm.chrs.Values.OfType<Chr>().Where(c => c != _Gm.dm.player).ToList();
	}

	/// <summary>A new enemy on the cell, made and shown the way the floor makes its enemies.</summary>
	static Chr _NewEnemy(DPoint at, string cid = "e01")
	{
		Chr enemy = _Gm.dm.createEnemy(cid, 0, 0);
		_Gm.dm.addDisplayObject(at, enemy, true);
		enemy.setCurrentValues();
		_Gs.GMCall.CreateDisplayObject(enemy);
		GameRunner.Frames(2);
		return enemy;
	}

	/// <summary>An item dropped on the cell the way a defeated enemy drops one.</summary>
	static Item _DropItem(DPoint at, string id)
	{
		Item item = AG04Lib.createItem(id, 1, 0, _Gm.dm.difficulty);
		_Gm.dm.addDisplayObject(at, item, true);
		_Gs.GMCall.CreateDisplayObject(item);
		GameRunner.Frames(2);
		return item;
	}

	/// <summary>Moves a unit and its model to a cell the way the turn engine moves one.</summary>
	static void _Move(DisplayObject d, DPoint to)
	{
		_Gm.dm.unitMap[d.pos.ToString()].Remove(d);
		_Gm.dm.addDisplayObject(to, d);
		EfxQueue q = new EfxQueue(EfxQueue.Types.MovePos);
		q.target = d;
		q.pos = to;
		q.direction = d.direction;
		q.key = OBTANEX.DGraphics.AnimationType.Walk_F;
		_Gs.GMCall.AddEfxQueue(q);
		GameRunner.Seconds(1);
	}

	/// <summary>Sends the enemies standing next to the cell far away (the stairs may be in a room full of them).</summary>
	static void _ClearAround(DPoint cell)
	{
		int w = _Gm.dm.maze.Width;
		foreach (Chr c in _Enemies().Where(c => _Steps.Any(d => cell + d == c.pos)))
		{
			DPoint far = Enumerable.Range(0, w * _Gm.dm.maze.Height).Select(i => new DPoint(i % w, i / w))
				.First(p => _Walkable(p) && System.Math.Abs(p.X - cell.X) + System.Math.Abs(p.Y - cell.Y) > 6);
			_Move(c, far);
		}
	}

	// ------------------------------------------------------------ jobs

	[Fact]
	public void Job21_BrowseRequests()
	{
		_ToRequestSelect();
		var rs = GameRunner.Screen<RequestSelectScreen>();
		Assert.Equal(0, rs.SelectedIndex);
		GameRunner.TapButton<RequestSelectScreen>(0);
		GameRunner.Seconds(2);
		Assert.Equal(1, rs.SelectedIndex);
		Assert.Equal(DataManager.Scenario.Get(1).getName(), ((OBTANEX.DGUI.TextObj)GameRunner.Field(rs, "_TitleTxt")).Text);
		GameRunner.TapButton<RequestSelectScreen>(0);
		GameRunner.Seconds(2);
		Assert.Equal(0, rs.SelectedIndex);
		GameRunner.TapButton<RequestSelectScreen>(1);
		GameRunner.Seconds(2);
		Assert.Equal(1, rs.SelectedIndex);
	}

	[Fact]
	public void Job22_AcceptRequestAndEnter()
	{
		_ToRequestSelect();
		string save = DataManager.GetSavePath(DataManager.SaveSlot.Slot1);
		Assert.False(File.Exists(save));
		_Order();
		Assert.Equal(DataManager.Scenario.Get(0).sceid, _Gm.dm.sce.sceid);
		Assert.Equal(1, _Gm.dm.fnum);
		Assert.NotNull(DataManager.PlayerData.BackUp_Player);
		Assert.True(File.Exists(save));
	}

	[Fact]
	public void Job24_AttackEnemy()
	{
		_EnterDungeon();
		DPoint cell = _FreeStep();
		Chr enemy = _NewEnemy(cell);
		int hp = enemy.hp;
		_TapCell(cell);
		_WaitTurn();
		Assert.True(enemy.hp < hp || !enemy.isAlive);
		Assert.NotEqual(cell, _Gm.dm.player.pos);
	}

	[Fact]
	public void Job23_MoveByTapAndByHolding()
	{
		_EnterDungeon();
		// A tap on the next cell takes one step.
		DPoint target = _FreeStep();
		_TapCell(target);
		_WaitTurn();
		Assert.Equal(target, _Gm.dm.player.pos);
		Assert.Equal(1, _Gm.dm.turn);
		// Holding on the next cell walks on, one step a turn, until released. A way with three
		// free cells ahead (the player is brought to one if there is none here); the enemies are
		// held so that none steps into it.
		foreach (Chr c in _Enemies()) c.addStatus("bind", 9);
		System.Func<DPoint, DPoint, bool> free = (p, d) => _Walkable(p + d) && _Walkable(p + d + d) && _Walkable(p + d + d + d);
		DPoint from = _Gm.dm.player.pos;
		if (!_Steps.Any(d => free(from, d)))
		{
			int w = _Gm.dm.maze.Width;
			from = Enumerable.Range(0, w * _Gm.dm.maze.Height).Select(i => new DPoint(i % w, i / w)).First(p => _Walkable(p) && _Steps.Any(d => free(p, d)));
			_Move(_Gm.dm.player, from);
		}
		DPoint step = _Steps.First(d => free(from, d));
		Vector2 s = OBTANEX.DCamera.GetScreenPoint(new Vector3(from.X + step.X, 0, from.Y + step.Y));
		Host.SetMouse(s.x, 640 - s.y, true);
		GameRunner.RunUntil(() => _Gm.dm.turn >= 3, 30);
		Host.SetMouse(s.x, 640 - s.y, false);
		_WaitTurn();
		GameRunner.Seconds(1);
		Assert.Equal(from + step + step, _Gm.dm.player.pos);
		Assert.Equal(3, _Gm.dm.turn);
	}

	[Fact]
	public void Job25_PickUpOrWait()
	{
		_EnterDungeon();
		int held = DataManager.PlayerData.GetItem("p01").stackNum;
		Item item = _DropItem(_Gm.dm.player.pos, "p01");
		int turn = _Gm.dm.turn;
		GameRunner.TapButton<GameScreen>(2);
		_WaitTurn();
		Assert.Equal(held + item.stackNum, DataManager.PlayerData.GetItem(item.id).stackNum);
		Assert.Null(_Gm.dm.getItemList(_Gm.dm.player));
		Assert.Equal(turn + 1, _Gm.dm.turn);
		// Nothing underfoot: the turn passes where the player stands.
		DPoint pos = _Gm.dm.player.pos;
		GameRunner.TapButton<GameScreen>(2);
		_WaitTurn();
		Assert.Equal(turn + 2, _Gm.dm.turn);
		Assert.Equal(pos, _Gm.dm.player.pos);
	}

	[Fact]
	public void Job26_TurnAndZoomWithTheStick()
	{
		_EnterDungeon();
		float yaw = OBTANEX.DCamera.Rotation.y, zoom = OBTANEX.DCamera.Zoom;
		// The stick's centre is at 871,91: drag it right (turns), then up (zooms in).
		Host.SetMouse(871, 640 - 91, true);
		GameRunner.Frames(2);
		Host.SetMouse(921, 640 - 91, true);
		GameRunner.Seconds(0.5f);
		Assert.True(OBTANEX.DCamera.Rotation.y < yaw - 10);
		Host.SetMouse(871, 640 - 41, true);
		GameRunner.Seconds(0.3f);
		Host.SetMouse(871, 640 - 41, false);
		GameRunner.Frames(2);
		Assert.True(OBTANEX.DCamera.Zoom < zoom - 1);
		Assert.Equal(0, _Gm.dm.turn);
		// The view is kept when the screen comes back from the menu.
		float keptYaw = OBTANEX.DCamera.Rotation.y;
		GameRunner.TapButton<GameScreen>(0);
		GameRunner.RunUntil(() => GameRunner.Shown<MenuScreen>() && !GameRunner.Shown<GameScreen>(), 10);
		GameRunner.Seconds(1);
		_TapBack<MenuScreen>();
		_WaitTurn();
		Assert.Equal(keptYaw, OBTANEX.DCamera.Rotation.y, 1);
	}

	[Fact]
	public void Job27_GoDownTheStairs()
	{
		_EnterDungeon();
		_GoDown();
	}

	[Fact]
	public void TheEnemiesOfTheNextFloorKeepTheirResistances()
	{
		_EnterSecondRequest();
		// The target scene has played on this floor (it would hold the walk to the stairs).
		_Gm.dm.IsTargetFound = true;
		_GoDown();
		Assert.Equal(100, _Enemies().First(c => c.cid == "e03").resist["poison"]);
	}

	/// <summary>Walks onto the stairs and answers yes, up to the next floor's first turn.</summary>
	static void _GoDown()
	{
		DPoint stair = _Gm.dm.maze.StairPos;
		_ClearAround(stair);
		DPoint near = _Steps.Select(d => stair + d).First(p => p == _Gm.dm.player.pos || _Walkable(p));
		if (near != _Gm.dm.player.pos) _Move(_Gm.dm.player, near);
		string save = DataManager.GetSavePath(DataManager.SaveSlot.Slot1);
		File.Delete(save);
		_TapCell(stair);
		GameRunner.RunUntil(() => _Gs.MessageBox.IsShow && _Gs.MessageBox.ID == 1000, 30);
		GameRunner.Seconds(1);
		GameRunner.TapYes();
		GameRunner.RunUntil(() => GameRunner.Shown<GameScreen>() && _Gm.dm.fnum == 2, 60);
		_WaitTurn();
		Assert.Equal(2, _Gm.dm.fnum);
		Assert.True(File.Exists(save));
	}

	[Fact]
	public void Job28_AnswerTheLevelUpDialog()
	{
		_EnterDungeon();
		Chr player = _Gm.dm.player;
		player.exp = AG04Lib.getNextExp(player.lv) - 1;
		DPoint cell = _FreeStep();
		Chr enemy = _NewEnemy(cell);
		enemy.hp = 1;
		_TapCell(cell);
		GameRunner.RunUntil(() => _Gs.MessageBox.IsShow, 30);
		Assert.Equal(2, player.lv);
		Assert.Contains(player.lv.ToString(), _Text(_Gs.MessageBox, "_MessageText"));
		// The turn waits for the answer.
		GameRunner.Seconds(2);
		Assert.True(_Gs.MessageBox.IsShow);
		Assert.Equal(0, _Gm.dm.turn);
		Assert.False(_Gm.isAvailableInput);
		GameRunner.TapOK();
		_WaitTurn();
		Assert.Equal(1, _Gm.dm.turn);
		GameRunner.Seconds(1);
		Assert.True(((OBTANEX.DGUI.ImageObj)GameRunner.Field(_Gs, "_StayBt")).IsMouseEnabled);
	}

	/// <summary>
	/// The second request, whose target (a skeleton) is fixed on each floor; up to the player's turn.
	/// (The first has no such target, so no scene can come between a test's steps.)
	/// </summary>
	static void _EnterSecondRequest()
	{
		_ToRequestSelect();
		GameRunner.TapButton<RequestSelectScreen>(0);
		GameRunner.Seconds(2);
		_Order();
	}

	/// <summary>Runs the target-found scene to its end: no input meanwhile, nothing sent to the screen is lost.</summary>
	static void _WatchTargetScene()
	{
		GameRunner.RunUntil(() => _Gm.dm.IsTargetFound, 30);
		Assert.False(((OBTANEX.DGUI.ImageObj)GameRunner.Field(_Gs, "_StayBt")).IsMouseEnabled);
		bool input = false;
		GameRunner.RunUntil(() => { input |= _Gm.isWaiting && _Gm.isAvailableInput; return _Gs.MessageBox.IsShow; }, 30);
		Assert.False(input);
		_WaitTurn();
		Assert.Equal("bgm_boss", GameRunner.Field(_Gs, "_CurrentBGM_Key"));
		// The screen drops what it is sent while the scene plays: the turn engine must wait instead.
		Assert.DoesNotContain("queue stoping error", GameRunner.Log.ToString());
	}

	[Fact]
	public void Job29_TargetFound()
	{
		_EnterSecondRequest();
		// The scene plays once a floor (it may have played on arrival): here the target comes in
		// sight as the player's round starts, and a rat next to the player attacks in that round.
		_Gm.dm.IsTargetFound = false;
		// (In the player's room: outside a room an enemy is slow to notice the player.)
		DPoint me = _Gm.dm.player.pos;
		Chr rat = _NewEnemy(_Steps.Select(d => me + d).First(p => _Walkable(p) && _Gm.dm.maze.GetRoomID(p.X, p.Y) == _Gm.dm.maze.GetRoomID(me.X, me.Y)));
		GameRunner.TapButton<GameScreen>(2);
		_Gs.TargetFound(_Enemies().First(c => c.isSceTarget_main), false);
		_WatchTargetScene();
		// The rat's hit reached the log and the status bar.
		Assert.Contains(GameScreen.LogList, l => l.StartsWith(rat.getName()));
		Assert.Equal(_Gm.dm.player.hp + "/" + _Gm.dm.player.mhp, ((OBTANEX.DGUI.TextObj)GameRunner.Field(_Gs, "_StatusTxt")).Text);
		// Input comes back after the scene.
		int turn = _Gm.dm.turn;
		GameRunner.TapButton<GameScreen>(2);
		_WaitTurn();
		Assert.Equal(turn + 1, _Gm.dm.turn);
	}

	[Fact]
	public void Job30_ReadTheLog()
	{
		_EnterDungeon();
		DPoint cell = _FreeStep();
		_NewEnemy(cell);
		_TapCell(cell);
		_WaitTurn();
		Assert.NotEmpty(GameScreen.LogList);
		GameRunner.Tap(480, 30);
		GameRunner.RunUntil(() => GameRunner.Shown<LogTextScreen>(), 10);
		GameRunner.Seconds(1);
		var rows = ((List<OBTANEX.DGUI.UIObj>)GameRunner.Field(GameRunner.Screen<LogTextScreen>(), "_UIObjs")).Cast<OBTANEX.DGUI.TextObj>().Select(t => t.Text).ToList();
		Assert.Equal(GameScreen.LogList, rows);
		_TapBack<LogTextScreen>();
		_WaitTurn();
		Assert.False(GameRunner.Shown<LogTextScreen>());
	}

	static void _OpenMenu()
	{
		GameRunner.TapButton<GameScreen>(0);
		GameRunner.RunUntil(() => GameRunner.Shown<MenuScreen>() && !GameRunner.Shown<GameScreen>(), 10);
		GameRunner.Seconds(1);
	}

	static string _Text(object screen, string field)
	{
		return ((OBTANEX.DGUI.TextObj)GameRunner.Field(screen, field)).Text;
	}

	[Fact]
	public void Job31_StatusInTheMenu()
	{
		_EnterDungeon();
		Chr player = _Gm.dm.player;
		_OpenMenu();
		var menu = GameRunner.Screen<MenuScreen>();
		Assert.StartsWith("1", _Text(menu, "_FloorTxt"));
		Assert.Equal(_Gm.dm.sce.getName(), _Text(menu, "_SceTitleTxt"));
		Assert.EndsWith(player.hp + "/" + player.mhp, _Text(menu, "_PlayerHpTxt"));
		Assert.EndsWith("\r" + DataManager.PlayerData.TrapGauge, _Text(menu, "_PlayerTpTxt"));
		Assert.EndsWith("\r" + player.getAtk(), _Text(menu, "_PlayerAtkTxt"));
		Assert.EndsWith("\r" + DataManager.PlayerData.GetItem("gold").stackNum, _Text(menu, "_GoldTxt"));
	}

	/// <summary>Menu, item list, then the row of the salve.</summary>
	static Item _SelectSalve()
	{
		_OpenMenu();
		GameRunner.TapButton<MenuScreen>(0);
		GameRunner.RunUntil(() => GameRunner.Shown<ItemScreen>(), 10);
		GameRunner.Seconds(1);
		Item salve = DataManager.PlayerData.GetItem("p01");
		GameRunner.TapButton<ItemScreen>(0);
		GameRunner.RunUntil(() => GameRunner.Shown<ItemSelectScreen>(), 10);
		GameRunner.Seconds(1);
		Assert.Same(salve, GameRunner.Screen<ItemSelectScreen>().SelectItem);
		return salve;
	}

	[Fact]
	public void Job32_UseAnItem()
	{
		_EnterDungeon();
		Chr player = _Gm.dm.player;
		player.hp = 1;
		Item salve = _SelectSalve();
		int n = salve.stackNum;
		GameRunner.TapButton<ItemSelectScreen>(0);
		_WaitTurn();
		Assert.Equal(n - 1, salve.stackNum);
		Assert.True(player.hp > 1);
		Assert.Equal(1, _Gm.dm.turn);
	}

	[Fact]
	public void Job33_ThrowAnItem()
	{
		_EnterDungeon();
		DPoint cell = _FreeStep();
		Chr enemy = _NewEnemy(cell);
		enemy.hp = 1;
		Item salve = _SelectSalve();
		int n = salve.stackNum;
		GameRunner.TapButton<ItemSelectScreen>(1);
		GameRunner.RunUntil(() => GameRunner.Shown<GameScreen>() && !GameRunner.Shown<ItemSelectScreen>(), 10);
		GameRunner.Seconds(1);
		_TapCell(cell);
		_WaitTurn();
		Assert.Equal(n - 1, salve.stackNum);
		Assert.True(enemy.hp > 1);
		Assert.Equal(1, _Gm.dm.turn);
	}

	[Fact]
	public void Job34_DiscardAnItem()
	{
		_EnterDungeon();
		Item salve = _SelectSalve();
		int n = salve.stackNum;
		GameRunner.TapButton<ItemSelectScreen>(2);
		GameRunner.Seconds(1);
		// The stepper opens at 1; its OK button.
		GameRunner.Tap(213 + 126, 424 + 45);
		GameRunner.Seconds(1);
		Assert.Equal(n - 1, salve.stackNum);
		Assert.Null(_Gm.dm.getItemList(_Gm.dm.player));
		Assert.Equal(0, _Gm.dm.turn);
	}

	[Fact]
	public void Job35_SettingsFromTheMenu()
	{
		_EnterDungeon();
		_OpenMenu();
		GameRunner.TapButton<MenuScreen>(2);
		GameRunner.RunUntil(() => GameRunner.Shown<ConfScreen>(), 10);
		GameRunner.Seconds(1);
		GameRunner.TapButton<ConfScreen>(5);
		GameRunner.Frames(2);
		_TapBack<ConfScreen>();
		GameRunner.RunUntil(() => GameRunner.Shown<MenuScreen>() && !GameRunner.Shown<ConfScreen>(), 10);
		GameRunner.Seconds(1);
		Assert.Equal(ConfData.Value.Fast, DataManager.Conf.GameSpeed);
		_TapBack<MenuScreen>();
		_WaitTurn();
		Assert.Equal(DataManager.Conf.GameSpeedValue, Time.timeScale);
	}

	static void _MenuConfirm(int id)
	{
		_OpenMenu();
		GameRunner.TapButton<MenuScreen>(id);
		GameRunner.Seconds(1);
		GameRunner.TapYes();
	}

	[Fact]
	public void Job36_Retire()
	{
		_EnterDungeon();
		int exp = _Gm.dm.player.exp;
		// Something picked up and a fight won in the dungeon.
		_DropItem(_Gm.dm.player.pos, "p02");
		GameRunner.TapButton<GameScreen>(2);
		_WaitTurn();
		Assert.True(DataManager.PlayerData.ContainsItem("p02"));
		DPoint cell = _FreeStep();
		_NewEnemy(cell).hp = 1;
		_TapCell(cell);
		_WaitTurn();
		Assert.True(_Gm.dm.player.exp > exp);
		_MenuConfirm(3);
		// The new city runs its "enter_city" script first.
		GameRunner.RunUntil(() => GameRunner.Shown<ScripterScreen>(), 60);
		GameRunner.Seconds(3);
		GameRunner.Tap(480, 320);
		GameRunner.RunUntil(() => GameRunner.Shown<CityScreen>(), 30);
		Assert.False(DataManager.PlayerData.ContainsItem("p02"));
		Assert.Equal(exp, DataManager.PlayerData.Player.exp);
		Assert.Null(GameScreen.Singleton);
	}

	[Fact]
	public void Job37_SaveQuitAndContinue()
	{
		_EnterDungeon();
		DPoint target = _FreeStep();
		_TapCell(target);
		_WaitTurn();
		int turn = _Gm.dm.turn;
		_MenuConfirm(4);
		GameRunner.RunUntil(() => GameRunner.Shown<ErrorScreen>(), 60);
		GameRunner.Seconds(1);
		GameRunner.PassLicence();
		GameRunner.Seconds(2);
		GameRunner.TapButton<TitleScreen>(1);
		GameRunner.RunUntil(() => GameRunner.Shown<GameScreen>(), 60);
		_WaitTurn();
		Assert.Equal(1, _Gm.dm.fnum);
		Assert.Equal(target, _Gm.dm.player.pos);
		Assert.Equal(turn, _Gm.dm.turn);
	}

	// ------------------------------------------------------------ traps

	static TrapScreen _Ts { get { return GameRunner.Screen<TrapScreen>(); } }

	static void _OpenTraps()
	{
		GameRunner.TapButton<GameScreen>(1);
		GameRunner.RunUntil(() => GameRunner.Shown<TrapScreen>() && !GameRunner.Shown<GameScreen>(), 10);
		// The ring opens and the camera turns to look straight down.
		GameRunner.Seconds(1.5f);
	}

	static object _Ring { get { return GameRunner.Field(_Ts, "_TrapCircleList"); } }

	/// <summary>Turns the ring until the icon for the trap (or the delete entry) is at the front, then taps it.</summary>
	static void _PickTrap(string id)
	{
		var infos = (System.Collections.IList)GameRunner.Field(_Ring, "_TrapInfoList");
		for (int i = 0; i < infos.Count; i++)
		{
			int front = (int)GameRunner.Field(_Ring, "_SelectedIndex");
			if ((string)GameRunner.Field(infos[front], "ID") == id) break;
			// Dragging the ring left by 100 pixels turns it by a radian.
			float step = 628f / infos.Count;
			Host.SetMouse(200, 640 - 300, true);
			GameRunner.Frames(2);
			Host.SetMouse(200 - step, 640 - 300, true);
			GameRunner.Frames(3);
			Host.SetMouse(200 - step, 640 - 300, false);
			GameRunner.Seconds(1);
		}
		GameRunner.Tap(((OBTANEX.DGUI.ImageObj)GameRunner.Field(_Ring, "_Frame")).Rect);
		GameRunner.Frames(2);
		Assert.False((bool)GameRunner.Field(_Ring, "IsShow"));
	}

	/// <summary>Presses at a point, drags to another and holds there for some seconds.</summary>
	static void _Drag(float x0, float y0, float x1, float y1, float seconds)
	{
		Host.SetMouse(x0, 640 - y0, true);
		GameRunner.Frames(2);
		Host.SetMouse(x1, 640 - y1, true);
		GameRunner.Seconds(seconds);
		Host.SetMouse(x1, 640 - y1, false);
		GameRunner.Frames(2);
	}

	static List<DPoint> _GreenCells { get { return (List<DPoint>)GameRunner.Field(_Ts, "_ActiveTrapGrid"); } }

	static int _Mat(string id)
	{
		return DataManager.PlayerData.ContainsItem(id) ? DataManager.PlayerData.GetItem(id).stackNum : 0;
	}

	/// <summary>The trap on the cell, or null.</summary>
	static Trap _TrapAt(DPoint p)
	{
		return _Gm.dm.chrs.Values.OfType<Trap>().FirstOrDefault(t => t.pos == p);
	}

	static void _SetTraps()
	{
		GameRunner.TapButton<TrapScreen>(1);
		GameRunner.RunUntil(() => GameRunner.Shown<GameScreen>() && !GameRunner.Shown<TrapScreen>(), 10);
		GameRunner.RunUntil(() => _Gm.dm.turn > 0, 10);
		_WaitTurn();
	}

	[Fact]
	public void Job38_PlaceATrap()
	{
		_EnterDungeon();
		int tp = DataManager.PlayerData.TrapGauge, wood = _Mat("mat1"), iron = _Mat("mat2");
		_OpenTraps();
		Assert.True((bool)GameRunner.Field(_Ring, "IsShow"));
		_PickTrap("t01");
		Trap t01 = AG04Lib.trapDB["t01"];
		Assert.NotEmpty(_GreenCells);
		DPoint cell = _NearGreen();
		_TapCell(cell);
		Assert.Equal(tp - t01.act, DataManager.PlayerData.TrapGauge);
		Assert.Equal(iron - t01.material[1], _Mat("mat2"));
		Assert.Equal(wood, _Mat("mat1"));
		// A second tap turns it.
		_TapCell(cell);
		_SetTraps();
		Trap placed = _TrapAt(cell);
		Assert.NotNull(placed);
		Assert.Equal("t01", placed.cid);
		Assert.Equal(AG04Lib.Dir.Right, placed.direction);
		Assert.Equal(iron - t01.material[1], _Mat("mat2"));
		Assert.Equal(1, _Gm.dm.turn);
		// The gauge is full again at the next turn.
		Assert.Equal(DataManager.PlayerData.TrapGaugeMax, DataManager.PlayerData.TrapGauge);
	}

	/// <summary>Places a bear trap through the trap screen on a cell next to the player.</summary>
	static DPoint _PlaceTrap()
	{
		_OpenTraps();
		_PickTrap("t01");
		DPoint cell = _NearGreen();
		_TapCell(cell);
		_SetTraps();
		Assert.NotNull(_TrapAt(cell));
		return cell;
	}

	[Fact]
	public void Job39_RemoveATrap()
	{
		_EnterDungeon();
		DPoint cell = _PlaceTrap();
		int iron = _Mat("mat2");
		_OpenTraps();
		// The ring made anew keeps its delete entry alive.
		Assert.False((bool)GameRunner.Field(GameRunner.Field(_Ring, "_DeleteIcoImg"), "_IsDisposed"));
		_PickTrap("DELETE_TRAP");
		var grid = (OBTANEX.DGraphics.GridController)GameRunner.Field(_Ts, "_GridController");
		Assert.True(grid.IsGrid("trap1", cell));
		int tp = DataManager.PlayerData.TrapGauge;
		_TapCell(cell);
		Assert.Equal(tp - 10, DataManager.PlayerData.TrapGauge);
		_SetTraps();
		Assert.Null(_TrapAt(cell));
		Assert.Equal(2, _Gm.dm.turn);
		Trap t01 = AG04Lib.trapDB["t01"];
		Assert.Equal(iron + t01.material[1] * t01.rec_rate[1] / 100, _Mat("mat2"));
	}

	[Fact]
	public void Job40_CancelPlacingAndPan()
	{
		_EnterDungeon();
		int tp = DataManager.PlayerData.TrapGauge, iron = _Mat("mat2");
		_OpenTraps();
		// The stick (centre 866,96) pans the view at most 4 cells from where it was, then back. It
		// pans toward the far side of the map (dragging right looks toward smaller x).
		Vector3 start = OBTANEX.DCamera.RootObject.transform.position;
		float dx = _Gm.dm.player.pos.X * 2 > _Gm.dm.maze.Width ? 50 : -50;
		_Drag(866, 96, 866 + dx, 96, 3);
		Assert.Equal(4f, Vector3.Distance(start, OBTANEX.DCamera.RootObject.transform.position), 2);
		_Drag(866, 96, 866 - dx, 96, 1);
		Assert.True(Vector3.Distance(start, OBTANEX.DCamera.RootObject.transform.position) < 0.5f);
		_PickTrap("t01");
		DPoint cell = _NearGreen();
		_TapCell(cell);
		Assert.True(DataManager.PlayerData.TrapGauge < tp);
		Assert.True(_Mat("mat2") < iron);
		GameRunner.TapButton<TrapScreen>(0);
		GameRunner.Seconds(1);
		GameRunner.TapYes();
		GameRunner.RunUntil(() => GameRunner.Shown<GameScreen>() && !GameRunner.Shown<TrapScreen>(), 10);
		_WaitTurn();
		Assert.Equal(tp, DataManager.PlayerData.TrapGauge);
		Assert.Equal(iron, _Mat("mat2"));
		Assert.Null(_TrapAt(cell));
		Assert.Equal(0, _Gm.dm.turn);
	}

	// ------------------------------------------------------------ rules

	[Fact]
	public void TrapsGoOnlyOnFreeFloorWithinReach()
	{
		_EnterDungeon();
		DPoint me = _Gm.dm.player.pos;
		var free = _Steps.Select(d => me + d).Where(_Walkable).ToList();
		DPoint enemyCell = free[0];
		_NewEnemy(enemyCell).addStatus("bind", 9);
		DPoint itemCell = free.Count > 1 ? free[1] : null;
		if (itemCell != null) _DropItem(itemCell, "p01");
		_OpenTraps();
		_PickTrap("t01");
		int range = AG04Lib.trapDB["t01"].put_range;
		int[,] map = ExploreDataManager.mapdata;
		var expected = new List<DPoint>();
		for (int y = me.Y - range; y <= me.Y + range; y++)
			for (int x = me.X - range; x <= me.X + range; x++)
			{
				DPoint p = new DPoint(x, y);
				bool inReach = (x - me.X) * (x - me.X) + (y - me.Y) * (y - me.Y) <= range * range;
				// A floor cell (not the stairs) with no unit on it, not even the player; a bear trap
				// stacks, so an item may lie there.
				if (inReach && ExploreDataManager.contains(p) && (map[y, x] & 0x01) != 0 && (map[y, x] & 0x80) == 0
					&& (!_Gm.dm.unitMap.ContainsKey(p.ToString()) || _Gm.dm.unitMap[p.ToString()].All(u => u is Item)))
					expected.Add(p);
			}
		Assert.Equal(expected.Select(p => p.ToString()).OrderBy(k => k), _GreenCells.Select(p => p.ToString()).OrderBy(k => k));
		Assert.DoesNotContain(enemyCell, _GreenCells);
		// A tap on a cell that is not green places nothing and costs nothing.
		int tp = DataManager.PlayerData.TrapGauge;
		_TapCell(enemyCell);
		Assert.Equal(tp, DataManager.PlayerData.TrapGauge);
	}

	[Fact]
	public void TrapCostsAreCheckedSpentAndRefunded()
	{
		_EnterDungeon();
		Trap t01 = AG04Lib.trapDB["t01"];
		// Enough iron for a single bear trap.
		DataManager.PlayerData.GetItem("mat2").stackNum = t01.material[1];
		_OpenTraps();
		_PickTrap("t01");
		DPoint me = _Gm.dm.player.pos;
		var cells = _GreenCells.Where(p => p != me).OrderBy(p => (p.X - me.X) * (p.X - me.X) + (p.Y - me.Y) * (p.Y - me.Y)).Take(2).ToList();
		_TapCell(cells[0]);
		Assert.Equal(DataManager.PlayerData.TrapGaugeMax - t01.act, DataManager.PlayerData.TrapGauge);
		Assert.Equal(0, _Mat("mat2"));
		// No iron left: the second is refused.
		_TapCell(cells[1]);
		Assert.Equal(DataManager.PlayerData.TrapGaugeMax - t01.act, DataManager.PlayerData.TrapGauge);
		GameRunner.Seconds(1);
		Assert.Contains(MsgLib.get("trap/mat_miss"), _Text(_Ts, "_LogText"));
		// Turned through its four ways and once more, the first is taken back and paid back.
		for (int i = 0; i < 4; i++) _TapCell(cells[0]);
		Assert.Equal(DataManager.PlayerData.TrapGaugeMax, DataManager.PlayerData.TrapGauge);
		Assert.Equal(t01.material[1], _Mat("mat2"));
		// Too few points: refused as well.
		DataManager.PlayerData.TrapGauge = t01.act - 1;
		_TapCell(cells[1]);
		Assert.Equal(t01.act - 1, DataManager.PlayerData.TrapGauge);
		GameRunner.Seconds(1);
		Assert.Contains(MsgLib.get("trap/tp_miss"), _Text(_Ts, "_LogText"));
	}

	[Fact]
	public void EnemiesActAfterEachPlayerActionOnly()
	{
		_EnterDungeon();
		Chr player = _Gm.dm.player;
		_NewEnemy(_FreeStep()).addStatus("bind", 99);
		int hp = player.hp;
		// While the player thinks, nothing happens.
		GameRunner.Seconds(3);
		Assert.Equal(hp, player.hp);
		Assert.Equal(0, _Gm.dm.turn);
		// Each wait is a round, answered by the rat held next to the player (which bites sooner or later).
		for (int i = 1; i <= 5 && player.hp == hp; i++)
		{
			GameRunner.TapButton<GameScreen>(2);
			_WaitTurn();
			Assert.Equal(i, _Gm.dm.turn);
		}
		Assert.True(player.hp < hp);
	}

	[Fact]
	public void TheTargetSceneAlsoHoldsInputWhenSeenDuringInput()
	{
		_EnterSecondRequest();
		if (_Gm.dm.IsTargetFound) return;
		// The target's model walks in while the player is choosing.
		Chr boss = _Enemies().First(c => c.isSceTarget_main);
		boss.addStatus("bind", 9);
		_Move(boss, _FreeStep());
		_WatchTargetScene();
		Assert.Equal(0, _Gm.dm.turn);
	}

	[Fact]
	public void TheStairsAskOnlyOnTheStairsCell()
	{
		_EnterDungeon();
		DPoint stair = _Gm.dm.maze.StairPos;
		_ClearAround(stair);
		// A cell next to the stairs, and one next to that.
		DPoint me = _Gm.dm.player.pos;
		System.Func<DPoint, bool> free = p => p == me || _Walkable(p);
		DPoint near = _Steps.Select(d => stair + d).First(p => free(p) && _Steps.Any(d => p + d != stair && free(p + d)));
		DPoint before = _Steps.Select(d => near + d).First(p => p != stair && free(p));
		if (before != me) _Move(_Gm.dm.player, before);
		// A step onto a cell next to the stairs asks nothing.
		_TapCell(near);
		_WaitTurn();
		GameRunner.Seconds(1);
		Assert.Equal(near, _Gm.dm.player.pos);
		Assert.False(_Gs.MessageBox.IsShow);
		// On the stairs it asks; No stays on the floor.
		_TapCell(stair);
		GameRunner.RunUntil(() => _Gs.MessageBox.IsShow && _Gs.MessageBox.ID == 1000, 30);
		GameRunner.Seconds(1);
		GameRunner.TapNo();
		_WaitTurn();
		Assert.Equal(1, _Gm.dm.fnum);
		Assert.Equal(stair, _Gm.dm.player.pos);
	}

	[Fact]
	public void RequestsAreListedOnlyWhenLevelAndPrerequisitesAreMet()
	{
		GameRunner.BootToTitle();
		ScenarioController sc = DataManager.Scenario;
		Scenario second = sc.Get(1);
		// Above the player's request level: not listed.
		second.lv = sc.Lv + 1;
		sc.Refresh();
		Assert.Equal(1, sc.Count);
		sc.Lv = second.lv;
		sc.Refresh();
		Assert.Equal(2, sc.Count);
		// After another request that is not cleared yet: not listed until it is.
		second.clear_sce = new[] { sc.Get(0).sceid };
		sc.Refresh();
		Assert.Equal(1, sc.Count);
		sc.Get(0).is_complete = true;
		sc.Refresh();
		Assert.Equal(2, sc.Count);
		Assert.Same(second, sc.Get(1));
	}
}
