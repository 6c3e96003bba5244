using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;

namespace OBTANEX.DGUI
{
	/// <summary>
	/// {orange}...{/orange} のようなタグを使われると色替えにされます
	/// </summary>
	public class TextColorController
	{
		List<Color> _Colors;
		byte[] _TagFlagList;

		int _Index;
		bool _IsTag;
		int _ColorIndex;
		
		public TextColorController()
		{
			_Colors = new List<Color>();
		}
		
		/// <summary>
		/// Non-greedy groups: one match per tag pair. Nested tags are not handled.
		/// </summary>
		static Regex _TagReg = new Regex("\\{(.*?)\\}(.*?)\\{/(.*?)\\}");
		public static Regex TagDelReg = new Regex("\\{.*?\\}|\\{/.*?\\}");

		public void Reset()
		{
			_Index = 0;
			_ColorIndex = 0;
			_IsTag = false;
		}

		/// <summary>
		/// 戻り値：色を含まないテキスト
		/// </summary>
		public string Parse(string text)
		{
			_Colors.Clear();

			int shift = 0;

			// Flags are indexed by glyph: the position in the tag-free text that is returned, line
			// breaks not counted, since TextObj asks NextColor only for the glyphs it draws.
			string t1 = TagDelReg.Replace(text, string.Empty);

			_TagFlagList = new byte[t1.Length];

			string t2 = text.Replace("\n", string.Empty);
			var c = _TagReg.Matches(t2.Replace("\r",string.Empty));

			for( int i=0; i<c.Count; ++i )
			{
				var mc = c[i];

				string tagName = mc.Groups[1].Value;
				string body = mc.Groups[2].Value;

				// Flags the first and the one-past-last character of the coloured span; a value of
				// 2 means one span ends exactly where the next begins.
				_TagFlagList[ mc.Index+shift ]++;
				int endIndex = mc.Index + body.Length + shift;

				if( _TagFlagList.Length > endIndex )
				{
					_TagFlagList[endIndex]++;
				}

				// Each tag pair removes {name} plus {/name}, i.e. 2 × name length + 5 characters;
				// for red that is 11, so later match indexes move back by this amount.
				shift -= ( (tagName.Length*2) + 5 );
				
				Color col;

				switch(tagName)
				{
					case "red": col = Color.red;
					break;
					case "blue": col = Color.blue;
					break;
					case "yellow": col = Color.yellow;
					break;
					case "green": col = Color.green;
					break;
					case "orange": col = new Color(1f,0.49f,0f);
					break;
					case "white": col = Color.white;
					break;
					case "cyan": col = Color.cyan;
					break;
					case "gray": col = Color.gray;
					break;
					default: col = Color.black;
					break;
				}
				
				_Colors.Add(col);
			}

			int rnIndex = t1.IndexOf("\r");
			if( rnIndex >= 0 )
			{
				byte[] tail = new byte[_TagFlagList.Length-rnIndex];

				int j = 0;
				for( int i=rnIndex; i<_TagFlagList.Length; ++i )
				{
					tail[j++] = _TagFlagList[i];
				}

				Array.Reverse( tail );

				j = 0;
				for( int i=rnIndex; i<_TagFlagList.Length; ++i )
				{
					_TagFlagList[i] = tail[j++];
				}
			}
			
			return t1;
		}

		/// <summary>
		/// Call once per glyph of the text Parse returned (line breaks excluded), in order, after
		/// Reset; each flag toggles in or out of a colour span.
		/// </summary>
		public Color NextColor()
		{
			int ci = _Index++;
			int i = _ColorIndex;

			byte flag = _TagFlagList[ci];

			if(flag != 0)
			{
				_IsTag = !_IsTag;

				if(flag == 2)
				{
					//素で2のものは連続が消えてしまうので二連続分増やす
					_IsTag = !_IsTag;
					_ColorIndex++;
					i++;
				}

				if(!_IsTag) _ColorIndex ++;
			}

			// Text outside tags is white.
			if( _IsTag ) return _Colors[i];
			
			return Color.white;
		}

		public void Dispose()
		{
			_Colors.Clear();
			_Colors = null;
			_TagFlagList = null;
		}
	}
}
