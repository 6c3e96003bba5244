/*
 * xUnit tests drive the game through GameRunner and Host by feeding simulated mouse state and
 * advancing frames, then check which screens are shown, how the pointer maps to grid cells, how
 * message-box answers are handled and what sound volumes result. Each test first boots to the
 * title or starts a new game in the city, then enters a facility or dungeon before acting.
 */
using System.IO;
using OBTANEX;
using OBTANEX.Data;
using OBTANEX.Screens;
using UnityEngine;
using Xunit;

/// <summary>Input, camera projection, dialogs and sound volumes as the screens use them.</summary>
public class UiTests
{
	[Fact]
	public void AReleaseOnAButtonClicksItAndALongPressHoldsIt()
	{
		GameRunner.NewGameToCity();
		GameRunner.EnterFacility<HomeScreen>(ScreenBase.ScreenType.HomeScreen);

		Rect back = GameRunner.Button(GameRunner.Screen<HomeScreen>(), -1).Rect;
		// The rect's y is flipped against Screen.height for SetMouse, and the 10-pixel offset
		// keeps the pointer inside the button.
		Host.SetMouse(back.x + 10, UnityEngine.Screen.height - back.y - 10, true);
		GameRunner.Seconds(0.2f);
		// While the button is still held, the home screen must remain; only the later release
		// should leave it.
		Assert.True(GameRunner.Shown<HomeScreen>());
		GameRunner.Seconds(1);
		Host.SetMouse(back.x + 10, UnityEngine.Screen.height - back.y - 10, false);
		GameRunner.RunUntil(() => GameRunner.Shown<CityScreen>() && !GameRunner.Shown<HomeScreen>(), 10);
	}

	[Fact]
	public void TheCellShownAtAScreenPointIsTheCellUnderThePointer()
	{
		GameRunner.NewGameToCity();
		GameManager gm = GameRunner.EnterDungeon(0);
		DPoint at = gm.dm.player.pos;
		foreach (DPoint step in new[] { DPoint.Left, DPoint.Right, DPoint.Forward, DPoint.Back, new DPoint(2, 1) })
		{
			DPoint cell = at + step;
			Vector2 p = DCamera.GetScreenPoint(new Vector3(cell.X, 0, cell.Y));
			Host.SetMouse(p.x, UnityEngine.Screen.height - p.y, false);
			Assert.Equal(cell, new InputController().Grid);
			// For the offset (2,1) the expected move direction is Right rather than the offset
			// itself.
			Assert.Equal(step.X == 2 ? DPoint.Right : step, new InputController().GetPlayerMoveDir(at));
		}
	}

	[Fact]
	public void AMessageBoxAnswerReachesItsHandler()
	{
		GameRunner.NewGameToCity();
		GameRunner.EnterFacility<HomeScreen>(ScreenBase.ScreenType.HomeScreen);
		string save = DataManager.GetSavePath(DataManager.SaveSlot.Slot1);

		GameRunner.TapButton<HomeScreen>(4);
		GameRunner.Seconds(1);
		GameRunner.TapNo();
		GameRunner.Seconds(2);
		Assert.True(GameRunner.Shown<HomeScreen>());
		// Answering No must leave the slot 1 save file absent, so this assumes no save existed
		// beforehand.
		Assert.False(File.Exists(save));

		GameRunner.TapButton<HomeScreen>(4);
		GameRunner.Seconds(1);
		GameRunner.TapYes();
		GameRunner.RunUntil(() => File.Exists(save), 10);
	}

	[Fact]
	public void BGMAndEffectVolumesFollowTheSettings()
	{
		GameRunner.BootToTitle();
		Assert.True(SoundController.IsPlaying("bgm_title"));
		// The second AudioSource under the sound controller is the one checked as the BGM source.
		AudioSource bgm = MainBehaviour._SoundController.gameObject.GetComponentsInChildren<AudioSource>()[1];

		DataManager.Conf.BGMVolume = ConfData.Value.None;
		DataManager.Conf.EffVolume = ConfData.Value.Big;
		// Refresh reapplies the settings: BGM None must give volume 0 and effect Big must give 1.
		SoundController.Refresh();
		Assert.Equal(0f, bgm.volume);
		Assert.Equal(1f, SoundController.EffVolume.Value);

		DataManager.Conf.BGMVolume = ConfData.Value.Small;
		SoundController.Refresh();
		Assert.True(bgm.volume > 0 && bgm.volume < 1);
	}
}
