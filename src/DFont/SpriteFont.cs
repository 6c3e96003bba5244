/*
 * Measures and trims text drawn with a bitmap font, whose FontData maps each single-character
 * string to its glyph rectangle in a texture atlas. SpriteFont works in unscaled glyph pixels and
 * applies Scale only at the edges. Every character measured must have an entry in Rects, or the
 * dictionary lookup throws.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using OBTANEX.DGUI;

namespace OBTANEX.DFont
{
	public class FontData
	{
        public string Name;
		public Dictionary<string, FontRect> Rects;
		public FontRect FontSize;
		public Texture2D Texture;
		public FontData() {
			Rects = new Dictionary<string, FontRect>();
		}
	}

	public struct FontRect
	{
	    public int X;
	    public int Y;
	    public int Width;
	    public int Height;
	    public FontRect(int x, int y, int width, int height)
	    {
	        X = x;
	        Y = y;
	        Width = width;
	        Height = height;
	    }
	};
	
	public class SpriteFont
	{
        public const int KERNING = 0;
		public float Scale;
		public FontData Data;
		public int LineHeight;
		
		public SpriteFont(FontData data, float scale)
		{
			this.Data = data;
			Scale = scale;
			// This is the scaled glyph height plus one pixel: height 16 at scale 1.5 gives 24 + 1
			// = 25.
			LineHeight = (int)(this.Data.FontSize.Height * Scale) + 1;
		}
		
		public Rect GetRect(string str, Rect rect) {
			
			// Color tags are removed first so they take no room in the measurement.
			str = TextColorController.TagDelReg.Replace(str, string.Empty);
			
			// The bounds are turned into font pixels, so width 200 at scale 2 allows 100 glyph
			// pixels, and the result is scaled back at the end.
			rect.width /= Scale;
			rect.height /= Scale;
			
			int width = 0;
			int height = 0;
			Rect resultRect = new Rect();
			resultRect.height = Data.FontSize.Height;
			for(int i=0; i<str.Length; i++)
			{
				string key = str.Substring(i, 1);
				
				if(key == "\n")
				{
					width = 0;
					height += Data.FontSize.Height;
					resultRect.height = height + Data.FontSize.Height;
					continue;
				}
				
				FontRect fontRect = Data.Rects[key];
				
				if(fontRect.Width > rect.width || fontRect.Height > rect.height)
				{
					break;
				}
				
				if(rect.width < width + fontRect.Width)
				{
					height += Data.FontSize.Height;
					width = 0;
					// A glyph that would overflow the line starts a new line, and i-- makes the
					// loop measure the same glyph again there.
					i--;
					resultRect.height = height + Data.FontSize.Height;
					if(resultRect.width < width)
					{
						resultRect.width = fontRect.Width;
					}
					continue;
				}
				
				if(rect.height < height + fontRect.Height)
				{
					break;
				}
				
				width += fontRect.Width;
				
				if(resultRect.width < width)
				{
					resultRect.width = width;
				}
			}
			
			resultRect.width *= Scale;
			resultRect.height *= Scale;
			return resultRect;
		}
		
		/// <summary>
		/// Returns the longest prefix of the first line that fits in width unscaled glyph pixels.
		/// Text inside braces is copied but not measured, and each '{' flips whether a color tag is
		/// open.
		/// </summary>
		public string TrimString(string str, int width)
		{
			int resultWidth = 0;
			int resultCount = 0;
			
			bool isColorText = false;
			string colorText = string.Empty;
			bool isControlColor = false;
			
			for(int i=0; i<str.Length; i++)
			{
				string key = str.Substring(i, 1);
				
				if(key == "\n")
				{
					break;
				}
				
				if(key == "{")
				{
					colorText = string.Empty;
					isColorText = true;
					isControlColor = !isControlColor;
				}
				
				if(!isColorText)
				{
					FontRect fontRect = Data.Rects[key];
					resultWidth += fontRect.Width;
					
					if(width < resultWidth)
					{
						break;
					}
				}
				else
				{
					colorText += key;
				}
				
				if(key == "}")
				{
					isColorText = false;
				}
				
				resultCount++;
			}
			
			string result = str.Substring(0, resultCount);
			
			// If a tag is left open, a closing tag is built from the last tag's name: "{red}abcd"
			// cut after "ab" becomes "{red}ab{/red}".
			if(isControlColor)
			{
				result = result + "{/" + colorText.Substring(1, colorText.Length-2) + "}";
			}
			
			return result;
		}
		
		public enum Type
		{
			Multi_S = 0,
	        Multi_S2,
	        Multi_M,
	        Multi_L,
	        Multi_L2
		}
		
	}
}
