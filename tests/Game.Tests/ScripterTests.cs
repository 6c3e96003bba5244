using System.Collections.Generic;
using OBTANEX.DGUI;
using OBTANEX.Lib.Script;
using OBTANEX.Screens;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ScripterTests
	{
		// What ScripterScreen.Update does with the script's objects each frame.
		static void _Frame(ImageObjController controller, List<UIObj> objs)
		{
			Host.Frame();
			for (int i = 0; i < objs.Count; i++)
			{
				if (((IUpdateUI)objs[i]).Update())
				{
					controller.Remove((ImageObj)objs[i]);
					objs.RemoveAt(i);
					i--;
				}
			}
		}

		// The program's boot object; its wait screen starts loading the data after a second, so a
		// test stays well within that.
		static void _Boot()
		{
			Host.Reset();
			GameObject main = new GameObject("main");
			main.AddComponent<MainBehaviour>();
			Host.Frame();
			DScreen.Init();
		}

		[Fact]
		public void BlockRunsToCompleteAfterATapAndSetsGoto()
		{
			_Boot();
			ImageObjController controller = new ImageObjController();
			List<UIObj> objs = new List<UIObj>();
			Scripter script = new Scripter(controller, objs);
			script.Read("# test\n[scene]\nimage res/texture/none 0 0 960 640\nwait\ngoto Title\nend\ngoto City\n");
			string completed = null;
			script.Complete += label => completed = label;
			script.Goto = Scripter.GotoTypes.Dungeon;
			controller.Show();
			script.Exec("scene");

			Assert.Single(objs);
			for (int i = 0; i < 20; i++)
			{
				_Frame(controller, objs);
			}
			// Still waiting for the tap, with the picture up.
			Assert.Null(completed);
			Assert.Single(objs);

			Host.SetMouse(480, 320, true);
			_Frame(controller, objs);
			Host.SetMouse(480, 320, false);
			_Frame(controller, objs);
			for (int i = 0; i < 15; i++)
			{
				_Frame(controller, objs);
			}

			Assert.Equal("scene", completed);
			Assert.Equal(Scripter.GotoTypes.Title, script.Goto);
			Assert.Empty(objs);
			script.Dispose();
		}

		[Fact]
		public void ShippedScriptHasTheBlocksTheScreensRun()
		{
			_Boot();
			ScripterScreen screen = new ScripterScreen();
			Assert.True(screen.Check("enter_dungeon"));
			Assert.True(screen.Check("enter_city"));
			Assert.True(screen.Check("sce_complete"));
		}
	}
}
