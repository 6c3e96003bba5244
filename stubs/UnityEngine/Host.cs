// Stands in for the engine: the frame loop that a host (the Player, or a test) drives, with MonoBehaviour
// messages, coroutines in scaled simulated time, Time, host-set Input and a fixed 960x640 Screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>The host's side of the engine: runs frames and sets the input.</summary>
	public static class Host
	{
		public const float FrameTime = 1f / 30f;

		internal static List<GameObject> _Objects = new List<GameObject>();
		internal static List<MonoBehaviour> _Behaviours = new List<MonoBehaviour>();
		internal static List<Object> _Destroyed = new List<Object>();
		internal static List<MonoBehaviour._Routine> _Routines = new List<MonoBehaviour._Routine>();

		/// <summary>The GUI draws of the last frame.</summary>
		public static List<GUI.DrawCall> Draws = new List<GUI.DrawCall>();

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested;

		/// <summary>Runs one frame: Start, Update, coroutines, OnGUI, then deferred Destroy.</summary>
		public static void Frame()
		{
			Input._BeginFrame();
			Time.deltaTime = FrameTime * Time.timeScale;
			Time.time += Time.deltaTime;

			foreach (MonoBehaviour b in _Behaviours.ToArray())
			{
				if (!b._Started && _Live(b))
				{
					b._Started = true;
					b._Send("Start");
				}
			}
			foreach (MonoBehaviour b in _Behaviours.ToArray())
			{
				if (b._Started && _Live(b)) b._Send("Update");
			}
			foreach (MonoBehaviour._Routine r in _Routines.ToArray())
			{
				if (r.ResumeAt <= Time.time) r.Step();
			}
			GUI._Frame.Clear();
			foreach (MonoBehaviour b in _Behaviours.ToArray())
			{
				if (b._Started && _Live(b)) b._Send("OnGUI");
			}
			Draws = new List<GUI.DrawCall>(GUI._Frame);
			foreach (Object o in _Destroyed.ToArray()) o._DestroyNow();
			_Destroyed.Clear();
			_Behaviours.RemoveAll(b => b._Destroyed);
		}

		static bool _Live(MonoBehaviour b)
		{
			return b.enabled && !b._Destroyed;
		}

		/// <summary>Clears the scene, the clock and the input, as a new start of the player.</summary>
		public static void Reset()
		{
			_Objects.Clear();
			_Behaviours.Clear();
			_Destroyed.Clear();
			_Routines.Clear();
			Draws.Clear();
			GUI._Frame.Clear();
			QuitRequested = false;
			Time.time = 0f;
			Time.deltaTime = 0f;
			Time.timeScale = 1f;
			Input._Reset();
			Resources._Cache.Clear();
		}

		/// <summary>Sets the pointer, in screen pixels from the bottom left as the engine has it.</summary>
		public static void SetMouse(float x, float y, bool held)
		{
			Input._MousePosition = new Vector3(x, y, 0f);
			Input._Held = held;
		}

		public static void SetKey(KeyCode key, bool down)
		{
			if (down) Input._Keys.Add(key); else Input._Keys.Remove(key);
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool _Started;
		public bool useGUILayout = true;

		internal void _Send(string message)
		{
			MethodInfo m = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (m == null) return;
			try
			{
				m.Invoke(this, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException.ToString());
			}
		}

		/// <summary>Runs the body up to its first yield now, then once a frame after each wait is over.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			_Routine r = new _Routine { Body = routine, Owner = this };
			Host._Routines.Add(r);
			r.Step();
			return new Coroutine();
		}

		internal class _Routine
		{
			public IEnumerator Body;
			public MonoBehaviour Owner;
			public float ResumeAt;

			public void Step()
			{
				bool more;
				try
				{
					more = Body.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogError(e.ToString());
					more = false;
				}
				WaitForSeconds w = more ? Body.Current as WaitForSeconds : null;
				if (!more)
				{
					Host._Routines.Remove(this);
					return;
				}
				ResumeAt = w == null ? Time.time : Time.time + w._Seconds;
			}
		}
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float _Seconds;
		public WaitForSeconds(float seconds) { _Seconds = seconds; }
	}

	/// <summary>A simulated clock: a fixed step per frame, scaled by timeScale.</summary>
	public static class Time
	{
		public static float deltaTime;
		public static float time;
		public static float timeScale = 1f;
	}

	public enum KeyCode { None = 0, Space = 32, Escape = 27 }

	/// <summary>Input as the host sets it: one pointer (button 0) and keys.</summary>
	public static class Input
	{
		internal static Vector3 _MousePosition;
		internal static bool _Held, _WasHeld, _Down, _Up;
		internal static HashSet<KeyCode> _Keys = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get { return _MousePosition; } }
		public static bool GetKey(KeyCode key) { return _Keys.Contains(key); }
		public static bool GetMouseButton(int button) { return button == 0 && _Held; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && _Down; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && _Up; }

		/// <summary>Down and up hold for the one frame in which the button changed.</summary>
		internal static void _BeginFrame()
		{
			_Down = _Held && !_WasHeld;
			_Up = !_Held && _WasHeld;
			_WasHeld = _Held;
		}
		internal static void _Reset()
		{
			_MousePosition = Vector3.zero;
			_Held = _WasHeld = _Down = _Up = false;
			_Keys.Clear();
		}
	}

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

	public static class Screen
	{
		public static int width { get { return 960; } }
		public static int height { get { return 640; } }
		public static ScreenOrientation orientation;
	}

	public static class iPhoneSettings
	{
		public static bool screenCanDarken = true;
	}
}
