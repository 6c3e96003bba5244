// Stands in for the engine's player: it creates the scene's object with MainBehaviour (engine
// scenes are not part of this project) and runs frames, taking commands on standard input:
//   tap X Y      press and release at GUI point X, Y (from the top left of the 960x640 screen)
//   press X Y    press and hold at X, Y        release    let go
//   key NAME     press a key (Escape, Space) for one frame
//   wait SECONDS run frames for that long     dump       the last frame's GUI draws and the screens shown
//   quit
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using UnityEngine;

static class Program
{
	static void Main()
	{
		Host.Reset();
		new GameObject("main").AddComponent<MainBehaviour>();
		Frames(1);
		string line;
		while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
		{
			string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (a.Length == 0) continue;
			switch (a[0])
			{
				case "tap":
					Press(a);
					Frames(1);
					Host.SetMouse(Input.mousePosition.x, Input.mousePosition.y, false);
					Frames(1);
					break;
				case "press":
					Press(a);
					Frames(1);
					break;
				case "release":
					Host.SetMouse(Input.mousePosition.x, Input.mousePosition.y, false);
					Frames(1);
					break;
				case "key":
					KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), a[1], true);
					Host.SetKey(key, true);
					Frames(1);
					Host.SetKey(key, false);
					break;
				case "wait":
					Frames((int)Math.Ceiling(float.Parse(a[1], CultureInfo.InvariantCulture) / Host.FrameTime));
					break;
				case "dump":
					foreach (GUI.DrawCall d in Host.Draws) Console.WriteLine(d);
					IList screens = typeof(MainBehaviour).GetField("_Screens", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) as IList;
					foreach (object s in screens) Console.WriteLine("screen " + s.GetType().Name);
					break;
				case "quit":
					return;
				default:
					Console.Error.WriteLine("unknown command: " + a[0]);
					break;
			}
		}
	}

	static void Press(string[] a)
	{
		float x = float.Parse(a[1], CultureInfo.InvariantCulture);
		float y = float.Parse(a[2], CultureInfo.InvariantCulture);
		Host.SetMouse(x, Screen.height - y, true);
	}

	static void Frames(int n)
	{
		for (int i = 0; i < n && !Host.QuitRequested; i++) Host.Frame();
	}
}
