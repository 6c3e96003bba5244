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
		GameRunner.Seconds(5);
		System.Console.Out.WriteLine(GameRunner.Log);
	}
}
