// Stands in for the engine: assets found under the Resources folder beside the game's assembly, by path
// without extension. .xml/.txt give a TextAsset, .png a blank Texture2D of the size in its header,
// .prefab a GameObject built from this stand-in's own XML, .wav an AudioClip. A missing asset is null.
//
// A prefab is <object name="N"> holding any of <renderer type="Renderer|SkinnedMeshRenderer|..."/>,
// <light/>, <animation><clip name="K" length="SECONDS"/></animation> and child <object> elements.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace UnityEngine
{
	public static class Resources
	{
		internal static Dictionary<string, Object> _Cache = new Dictionary<string, Object>();
		static readonly string[] _Extensions = { ".xml", ".txt", ".png", ".prefab", ".wav" };

		internal static string _Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		/// <summary>The same asset object for the same path, as in the engine.</summary>
		public static Object Load(string path)
		{
			Object o;
			if (_Cache.TryGetValue(path, out o)) return o;
			foreach (string ext in _Extensions)
			{
				string file = Path.Combine(_Root, path + ext);
				if (File.Exists(file))
				{
					o = _LoadFile(file);
					_Cache[path] = o;
					return o;
				}
			}
			return null;
		}

		/// <summary>Every asset in the folder at path (or the file at path), with a prefab's animation clips.</summary>
		public static Object[] LoadAll(string path)
		{
			List<Object> list = new List<Object>();
			string dir = Path.Combine(_Root, path);
			List<string> keys = new List<string>();
			if (Directory.Exists(dir))
			{
				foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
				{
					if (!_Extensions.Contains(Path.GetExtension(f))) continue;
					string rel = Path.GetRelativePath(_Root, f).Replace('\\', '/');
					keys.Add(rel.Substring(0, rel.Length - Path.GetExtension(f).Length));
				}
			}
			else
			{
				keys.Add(path);
			}
			foreach (string key in keys)
			{
				Object o = Load(key);
				if (o == null) continue;
				list.Add(o);
				GameObject go = o as GameObject;
				Animation anim = go == null ? null : go.animation;
				if (anim != null) list.AddRange(anim._States.Select(s => (Object)s._Clip));
			}
			return list.ToArray();
		}

		/// <summary>
		/// Frees nothing in this stub and gives an operation that is already done, unlike Unity,
		/// which unloads unreferenced assets over the following frames.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}

		/// <summary>The live objects of that type, for the leak overlay.</summary>
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> list = new List<Object>();
			foreach (GameObject go in Host._Objects)
			{
				if (type.IsInstanceOfType(go)) list.Add(go);
				list.AddRange(go._Components.Where(c => type.IsInstanceOfType(c)));
			}
			list.AddRange(_Cache.Values.Where(o => o != null && type.IsInstanceOfType(o)));
			return list.ToArray();
		}

		static Object _LoadFile(string file)
		{
			string name = Path.GetFileNameWithoutExtension(file);
			switch (Path.GetExtension(file))
			{
				case ".png":
					byte[] head = new byte[24];
					using (FileStream fs = File.OpenRead(file)) fs.ReadExactly(head, 0, 24);
					int w = (head[16] << 24) | (head[17] << 16) | (head[18] << 8) | head[19];
					int h = (head[20] << 24) | (head[21] << 16) | (head[22] << 8) | head[23];
					// The texture keeps only the size from the header and has no pixels, unlike
					// Unity, which decodes the image.
					Texture2D tex = new Texture2D(w, h);
					tex.name = name;
					return tex;
				case ".prefab":
					XmlDocument doc = new XmlDocument();
					doc.Load(file);
					return _Build(doc.DocumentElement);
				case ".wav":
					return new AudioClip { name = name };
				default:
					return new TextAsset { name = name, text = File.ReadAllText(file) };
			}
		}

		static GameObject _Build(XmlElement e)
		{
			GameObject go = new GameObject(e.GetAttribute("name"), false);
			foreach (XmlElement c in e.ChildNodes.OfType<XmlElement>())
			{
				switch (c.Name)
				{
					case "object":
						GameObject child = _Build(c);
						child.transform._Parent = go.transform;
						go.transform._Children.Add(child.transform);
						break;
					case "renderer":
						string type = c.GetAttribute("type");
						go._Attach(type == "SkinnedMeshRenderer" ? new SkinnedMeshRenderer() : new Renderer());
						break;
					case "light":
						go._Attach(new Light());
						break;
					case "animation":
						Animation anim = go._Attach(new Animation());
						foreach (XmlElement clip in c.ChildNodes.OfType<XmlElement>())
						{
							AnimationClip ac = new AnimationClip { name = clip.GetAttribute("name") };
							ac._Length = float.Parse(clip.GetAttribute("length"), System.Globalization.CultureInfo.InvariantCulture);
							anim.AddClip(ac, ac.name);
						}
						break;
				}
			}
			return go;
		}
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get { return true; } }
	}

	public class AudioClip : Object { }

	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		internal int _Width, _Height;
		public int height { get { return _Height; } }
		public FilterMode filterMode;
	}

	/// <summary>Real pixels, rows from the bottom as in the engine; a new texture is transparent.</summary>
	public class Texture2D : Texture
	{
		Color[] _Pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		/// <summary>
		/// The format and mipmap arguments are ignored here; in Unity they set the texture's
		/// storage format and whether it has mip levels.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			_Width = width;
			_Height = height;
		}

		Color[] _Data { get { return _Pixels ?? (_Pixels = new Color[_Width * _Height]); } }

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) { return GetPixels(x, y, blockWidth, blockHeight, 0); }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel)
		{
			Color[] c = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
			{
				Array.Copy(_Data, (y + j) * _Width + x, c, j * blockWidth, blockWidth);
			}
			return c;
		}

		public void SetPixels(Color[] colors)
		{
			SetPixels(0, 0, _Width, _Height, colors);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
			{
				Array.Copy(colors, j * blockWidth, _Data, (y + j) * _Width + x, blockWidth);
			}
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= _Width || y >= _Height) return;
			_Data[y * _Width + x] = color;
		}

		/// <summary>
		/// Does nothing in this stub; in Unity, Apply uploads the changed pixels to the graphics
		/// card.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
	}
}
