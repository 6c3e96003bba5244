// Stands in for the engine: the immediate-mode GUI records each frame's draws (texture name, rect,
// colour, label text) for the host to print; nothing is rasterised.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUI
	{
		public class DrawCall
		{
			public string Texture;
			public string Text;
			public Rect Rect;
			public Color Color;
			public override string ToString()
			{
				return (Text != null ? "label \"" + Text + "\"" : "texture " + Texture) + " " + Rect + " " + Color;
			}
		}

		internal static List<DrawCall> _Frame = new List<DrawCall>();

		public static Color color = Color.white;

		public static void DrawTexture(Rect position, Texture image)
		{
			_Frame.Add(new DrawCall { Texture = image == null ? null : image.name, Rect = position, Color = color });
		}

		public static void Label(Rect position, string text)
		{
			_Frame.Add(new DrawCall { Text = text, Rect = position, Color = color });
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			_Frame.Add(new DrawCall { Text = text, Rect = position, Color = style.normal.textColor });
		}
	}

	public static class GUILayout
	{
		public static void Label(string text)
		{
			GUI.Label(new Rect(0f, 0f, Screen.width, Screen.height), text);
		}
	}

	public static class GUIUtility
	{
		/// <summary>
		/// This does nothing in the stub, so later draws are recorded unrotated; the engine instead
		/// rotates GUI.matrix about the pivot.
		/// </summary>
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
	}

	public class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
	}
}
