using System.Collections.Generic;
using UnityEngine;

namespace OBTANEX.Lib
{
	/// <summary>
	/// The message table sys/msg: lines "key TAB Japanese TAB English", loaded on the first get.
	/// In a text, %1 %2 %3 stand for a1 a2 a3 and a literal \n for a line break.
	/// </summary>
	public static class MsgLib
	{
		private static Dictionary<string, string[]> _Table;

		/// <summary>The text of the key in the language of AG04Lib.langJP; the key itself when unknown.</summary>
		public static string get(string key, string a1 = null, string a2 = null, string a3 = null)
		{
			if (_Table == null)
			{
				_Load();
			}
			string[] texts;
			if (!_Table.TryGetValue(key, out texts))
			{
				return key;
			}
			string s = AG04Lib.langJP ? texts[0] : texts[1];
			return s.Replace("%1", a1 ?? string.Empty).Replace("%2", a2 ?? string.Empty).Replace("%3", a3 ?? string.Empty);
		}

		private static void _Load()
		{
			_Table = new Dictionary<string, string[]>();
			TextAsset text = Resources.Load("sys/msg") as TextAsset;
			foreach (string line in text.text.Replace("\r", string.Empty).Split('\n'))
			{
				if (line.Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				string[] f = line.Split('\t');
				_Table[f[0]] = new string[] { f[1].Replace("\\n", "\n"), f[2].Replace("\\n", "\n") };
			}
		}
	}
}
