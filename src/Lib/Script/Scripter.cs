using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OBTANEX.DFont;
using OBTANEX.DGUI;

namespace OBTANEX.Lib.Script
{
	/// <summary>
	/// Runs the scenes of sys/script/main. The text is a list of blocks; each starts with a line
	/// "[name]" and holds one command a line, run in order:
	///   text KEY             shows MsgLib.get(KEY) below the lines already shown, fading in
	///   image PATH X Y W H   shows the texture at Resources PATH in base coordinates, fading in
	///   wait                 waits for a tap, then fades out everything shown
	///   goto TYPE            sets Goto (Dungeon, City, Title, NewGameAfter)
	///   end                  ends the block (so does the block's last line)
	/// Blank lines and lines starting with # are skipped. At the end Complete(name) is raised.
	/// </summary>
	public class Scripter
	{
		public enum GotoTypes { Dungeon, City, Title, NewGameAfter }
		public delegate void CompleteHandler(string label);
		public event CompleteHandler Complete;
		public GotoTypes Goto;

		private const float SHOW_TIME = 0.5f;
		private const float HIDE_TIME = 0.3f;
		// Where the first text line of a page stands, its width, and the gap below a line.
		private const float TEXT_X = 80;
		private const float TEXT_Y = 200;
		private const float TEXT_W = 800;
		private const float TEXT_GAP = 16;
		// Text slides up this far while it fades in.
		private const float TEXT_SLIDE = 20;

		private ImageObjController _Controller;
		private List<UIObj> _Objs;
		private Dictionary<string, List<string[]>> _Blocks;
		private List<IUpdateUI> _Shown;
		private InputController _Input;
		private bool _IsDown;
		private bool _IsTap;
		private float _TextY;
		// Raised by each Exec and by Dispose, so a run that is no longer current stops.
		private int _RunId;

		public Scripter(ImageObjController controller, List<UIObj> objs)
		{
			_Controller = controller;
			_Objs = objs;
			_Blocks = new Dictionary<string, List<string[]>>();
			_Shown = new List<IUpdateUI>();
			_Input = new InputController();
			_Input.MouseDown += _Input_MouseDown;
			_Input.MouseUp += _Input_MouseUp;
		}

		/// <summary>Reads every block of the script text; an unknown command throws here.</summary>
		public void Read(string scriptText)
		{
			List<string[]> block = null;
			string[] lines = scriptText.Replace("\r", string.Empty).Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i].Trim();
				if (line.Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					block = new List<string[]>();
					_Blocks[line.Substring(1, line.Length - 2)] = block;
					continue;
				}
				string[] cmd = line.Split(new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
				switch (cmd[0])
				{
					case "text":
					case "image":
					case "wait":
					case "goto":
					case "end":
						break;
					default:
						throw new System.Exception("script line " + (i + 1) + ": unknown command " + cmd[0]);
				}
				if (block == null)
				{
					throw new System.Exception("script line " + (i + 1) + ": command outside a block");
				}
				block.Add(cmd);
			}
		}

		public bool Check(string block)
		{
			return _Blocks.ContainsKey(block);
		}

		/// <summary>Starts the block; it runs on MainBehaviour's coroutines, one step a frame.</summary>
		public void Exec(string block)
		{
			if (!_Blocks.ContainsKey(block))
			{
				throw new System.Exception("script block " + block + " not found");
			}
			_RunId++;
			_Shown.Clear();
			_TextY = TEXT_Y;
			MainBehaviour.Singleton.StartCoroutine(_Run(block, _RunId));
		}

		private IEnumerator _Run(string block, int id)
		{
			List<string[]> cmds = _Blocks[block];
			for (int i = 0; i < cmds.Count; i++)
			{
				string[] cmd = cmds[i];
				if (cmd[0] == "end")
				{
					break;
				}
				switch (cmd[0])
				{
					case "text":
						_ShowText(MsgLib.get(cmd[1]));
						yield return new WaitForSeconds(SHOW_TIME);
						break;
					case "image":
						_ShowImage(cmd[1], new Rect(_Float(cmd[2]), _Float(cmd[3]), _Float(cmd[4]), _Float(cmd[5])));
						yield return new WaitForSeconds(SHOW_TIME);
						break;
					case "wait":
						_IsDown = false;
						_IsTap = false;
						while (!_IsTap)
						{
							yield return null;
							if (id != _RunId) yield break;
							_Input.Update();
						}
						// ScripterScreen removes each object once its hide has finished.
						for (int j = 0; j < _Shown.Count; j++)
						{
							_Shown[j].Hide(HIDE_TIME);
						}
						_Shown.Clear();
						_TextY = TEXT_Y;
						yield return new WaitForSeconds(HIDE_TIME);
						break;
					case "goto":
						Goto = (GotoTypes)System.Enum.Parse(typeof(GotoTypes), cmd[1]);
						break;
				}
				if (id != _RunId) yield break;
			}
			if (Complete != null) Complete(block);
		}

		private void _ShowText(string text)
		{
			SpriteFont font = Data.DataManager.GetFont(SpriteFont.Type.Multi_M);
			float h = font.GetRect(text, new Rect(0, 0, TEXT_W, DScreen.BASE_SCREEN_HEIGHT)).height;
			AnimTextObj obj = new AnimTextObj(new Rect(TEXT_X, _TextY, TEXT_W, h), text, font, Color.white,
				SHOW_TIME, new Vector2(TEXT_X, _TextY + TEXT_SLIDE), new Vector2(TEXT_X, _TextY), 0, 1);
			_TextY += h + TEXT_GAP;
			_Controller.Add(obj);
			_Objs.Add(obj);
			_Shown.Add(obj);
		}

		private void _ShowImage(string path, Rect rect)
		{
			AnimImageObj obj = new AnimImageObj(0, rect, Resources.Load(path) as Texture,
				SHOW_TIME, new Vector2(rect.x, rect.y), new Vector2(rect.x, rect.y), 0, 1);
			_Controller.Add(obj);
			_Objs.Add(obj);
			_Shown.Add(obj);
		}

		private static float _Float(string s)
		{
			return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
		}

		private void _Input_MouseDown()
		{
			_IsDown = true;
		}

		// A tap is a press and a release both made while waiting.
		private void _Input_MouseUp()
		{
			if (_IsDown) _IsTap = true;
		}

		public void Dispose()
		{
			_RunId++;
			_Input.Dispose();
			_Input = null;
			_Blocks.Clear();
			_Shown.Clear();
			_Controller = null;
			_Objs = null;
			Complete = null;
		}
	}
}
