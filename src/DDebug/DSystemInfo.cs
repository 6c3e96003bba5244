/*
 * Draws a debug memory overlay with IMGUI. Init cuts the digits 0 to 9 out of the small sprite
 * font into separate textures and loads a bar texture. Each OnGUI call then draws a black bar, a
 * white fill for the managed heap's share of system memory, and the used, total and percent values
 * as digit images. OnGUI does nothing until Init has run, and GameTime reports the time since the
 * class was first touched.
 */
using UnityEngine;
using System;
using OBTANEX.Data;
using OBTANEX.DFont;

namespace OBTANEX.DDebug
{
    public class DSystemInfo
    {
		static bool _IsActive;
		
		static Color _Color = new Color(1, 1, 1, 0.5f);
		static Rect _BackRect = new Rect(15, 50, 190, 10);
		
		static Rect _NumRect_UseMemory 	= new Rect(15,   5, 20, 20);
		static Rect _NumRect_TotalMemory = new Rect(15,  25, 20, 20);
		static Rect _NumRect_Percent 	 = new Rect(15,  75, 20, 20);
		
		static Texture2D[] _NumImgs;
		static Texture _Blank;
		
		static DTimer _DTimer = new DTimer();
		
        public DSystemInfo() { }
		
		public static void Init()
		{
			_NumImgs = new Texture2D[10];
			SpriteFont font = DataManager.GetFont (SpriteFont.Type.Multi_S);
			
			for(int i=0; i<10; i++)
			{
				FontRect rect = font.Data.Rects[i.ToString()];
				
				Texture2D img = new Texture2D(rect.Width, rect.Height);
				img.SetPixels(font.Data.Texture.GetPixels(rect.X, rect.Y, rect.Width, rect.Height));
				img.Apply();
				img.filterMode = FilterMode.Point;
				_NumImgs[i] = img;
			}
			
			_Blank = Resources.Load("res/ui/blank_orange") as Texture;
			
			_IsActive = true;
		}
		
		public static string GameTime
		{
			get { return _DTimer.Stopwatch.Elapsed.ToString(); }	
		}
		
		public static void OnGUI()
		{
			if(!_IsActive) return;
			
			GUI.color = _Color;
			// Both values are in kilobytes: the heap size comes in bytes and systemMemorySize in
			// megabytes, so their ratio is the used fraction.
			long useMemory = GC.GetTotalMemory(false) / 1024;
			long totalMemory = SystemInfo.systemMemorySize * 1024;
			
			Rect BackRect = _BackRect;
			GUI.color = Color.black;
			GUI.DrawTexture(BackRect, _Blank);
			
			float percent = (float)useMemory / totalMemory;
			BackRect.width = percent * _BackRect.width;
			GUI.color = Color.white;
			GUI.DrawTexture(BackRect, _Blank);
			
			// 사용중인 메모리
			_DrawNumber(useMemory, _NumRect_UseMemory);
			
			// 총 메모리
			_DrawNumber(totalMemory, _NumRect_TotalMemory);
			
			// 퍼센트
			_DrawNumber(Math.Round(percent * 100), _NumRect_Percent);
			
			GUI.color = Color.white;
		}
		
		private static void _DrawNumber(double value, Rect rect) {
			if(value == 0)
			{
				GUI.DrawTexture(rect, _NumImgs[0]);
				return;
			}
			
			// The digit count comes from the base-10 log: 345 gives 2.53, truncated to 2, plus 1
			// makes 3. Zero is handled above because it has no log.
			int count = (int)Math.Log10(value) + 1;
			
			float x = rect.x;
			
			for(int i=0; i<count; i++) {
				
				int number = (int)_NumberAt(value, i);
				
				// Digits are read from the ones place upward and placed right to left. For 345
				// with width 20 and x 15, the 5 lands at 75, the 4 at 55 and the 3 at 35, and the
				// slot at x itself stays empty.
				rect.x = (count - i) * rect.width + x;
				
				GUI.DrawTexture(rect, _NumImgs[number]);
			}
			
		}

		static double _NumberAt(double n, double digit)
		{
		   while (digit-- > 0)
		      n = Math.Floor(n / 10);
		   return n % 10;
		}
    }

    class DTimer
    {
       public System.Diagnostics.Stopwatch Stopwatch;
       public DTimer()
       {
          Stopwatch  = new System.Diagnostics.Stopwatch();
          Stopwatch.Start();
       }
    }
}
