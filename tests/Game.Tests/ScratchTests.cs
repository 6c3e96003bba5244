using OBTANEX.Screens;
using Xunit;

public class ScratchTests
{
	[Fact]
	public void NewGameReachesCity()
	{
		GameRunner.BootToTitle();
		Assert.True(GameRunner.Shown<TitleScreen>());
		GameRunner.Tap(80 + 200, 395 + 40);
		GameRunner.RunUntil(() => GameRunner.Shown<ScripterScreen>(), 30);
		GameRunner.Seconds(3);
		GameRunner.Tap(480, 320);
		GameRunner.RunUntil(() => GameRunner.Shown<CityScreen>(), 30);
		GameRunner.Seconds(2);
		GameRunner.TapBuilding(ScreenBase.ScreenType.RequestScreen);
		GameRunner.Seconds(2);
		GameRunner.TapBuilding(ScreenBase.ScreenType.RequestScreen);
		GameRunner.RunUntil(() => GameRunner.Shown<RequestScreen>(), 30);
		GameRunner.Seconds(1);
		GameRunner.TapButton<RequestScreen>(0);
		GameRunner.RunUntil(() => GameRunner.Shown<RequestSelectScreen>(), 30);
		GameRunner.Seconds(1);
		GameRunner.TapButton<RequestSelectScreen>(3);
		GameRunner.Seconds(1);
		GameRunner.Tap(200 + 126, 460 + 45);
		GameRunner.RunUntil(() => GameRunner.Shown<ScripterScreen>(), 30);
		GameRunner.Seconds(3);
		GameRunner.Tap(480, 320);
		GameRunner.RunUntil(() => GameRunner.Shown<GameScreen>(), 60);
		var gs = GameRunner.Screen<GameScreen>();
		GameRunner.RunUntil(() => gs.MessageBox.IsShow, 30);
		GameRunner.Seconds(1);
		GameRunner.TapOK();
		try { GameRunner.RunUntil(() => gs.GameManager != null && gs.GameManager.isWaiting && gs.GameManager.isAvailableInput, 30); }
		catch (System.Exception e) { var g = gs.GameManager; throw new System.Exception("state " + GameRunner.Field(g, "_State") + " phase " + GameRunner.Field(g, "_Phase") + " pend " + ((System.Collections.IList)GameRunner.Field(g, "_Pending")).Count + " mb " + gs.MessageBox.IsShow + " id " + gs.MessageBox.ID + " waiting " + g.isWaiting + " avail " + g.isAvailableInput + "\n" + e.Message); }
		var gm = gs.GameManager;
		var before = new OBTANEX.DPoint(gm.dm.player.pos);
		int turn = gm.dm.turn;
		// tap a free neighbouring cell
		OBTANEX.DPoint target = null;
		foreach (var d in new[] { OBTANEX.DPoint.Left, OBTANEX.DPoint.Right, OBTANEX.DPoint.Forward, OBTANEX.DPoint.Back })
			if (gm.isMovable(before + d)) { target = before + d; break; }
		var p = OBTANEX.DCamera.GetScreenPoint(new UnityEngine.Vector3(target.X, 0, target.Y));
		GameRunner.Tap(p.x, p.y);
		GameRunner.RunUntil(() => gm.isWaiting, 30);
		Assert.True(target == gm.dm.player.pos, "moved to " + gm.dm.player.pos + " expected " + target + " from " + before + "\n" + GameRunner.Log);
		Assert.Equal(turn + 1, gm.dm.turn);
	}
}
