/*
 * Records the screen's size and its scale against a 960 by 640 base layout, once, on the first
 * Init call; until then the scale fields are 0. A 1920 by 1080 screen gives ScreenScaleX 2,
 * ScreenScaleY 1.6875 and an aspect of about 1.78.
 */
using UnityEngine;

namespace OBTANEX.DGUI
{
    public class DScreen
    {
        public const int BASE_SCREEN_WIDTH = 960;
        public const int BASE_SCREEN_HEIGHT = 640;
        public const float BASE_SCREEN_ASPECT = 1.5f;
		
		public static float ScreenScaleX;
		public static float ScreenScaleY;
		
		public static float ScreenAspect;
		
		public static Rect BaseRect = new Rect(0, 0, BASE_SCREEN_WIDTH, BASE_SCREEN_HEIGHT);
		
		public static Rect Rect;
		
        public DScreen() { }
		
		static bool _IsInited = false;
		public static void Init()
		{
			if(_IsInited) return;
			
			_IsInited = true;
			
			ScreenAspect = (float)UnityEngine.Screen.width / (float)UnityEngine.Screen.height;
			
			ScreenScaleX = UnityEngine.Screen.width / (float)BASE_SCREEN_WIDTH;
			ScreenScaleY = UnityEngine.Screen.height / (float)BASE_SCREEN_HEIGHT;
			
			Rect = new Rect(0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height);
		}
    }
}
