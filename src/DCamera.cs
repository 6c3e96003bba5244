using UnityEngine;

using OBTANEX.Explore;

namespace OBTANEX
{
	/// <summary>
	/// The camera rig: RootObject stands at the point looked at, turned by Rotation (x pitch, y yaw,
	/// in degrees), and Main stands Zoom units along the root's forward and looks back at it, so a
	/// negative pitch looks down. Anim moves the rig to a pose over some seconds; Update drives it
	/// every frame.
	/// </summary>
	public static class DCamera
	{
		// Pitch and zoom allowed in the dungeon (SetLimit).
		private const float PITCH_MIN = -89f;
		private const float PITCH_MAX = -20f;
		private const float ZOOM_MIN = 2f;
		private const float ZOOM_MAX = 10f;
		// The dungeon's status bar covers the bottom 100 of the 640 lines.
		private const float STATUS_BAR_RATE = 100f / DGUI.DScreen.BASE_SCREEN_HEIGHT;

		public static Camera Main;
		public static GameObject RootObject;
		public static DisplayObject Target;

		private static float _Pitch;
		private static float _Yaw;
		private static float _Zoom;
		private static bool _IsLimit;

		private static float _AnimTime;
		private static float _AnimTimer;
		private static Vector3 _AnimFrom;
		private static Vector3 _AnimTo;

		public static Rect RectFull { get { return new Rect(0, 0, 1, 1); } }
		public static Rect RectGame { get { return new Rect(0, STATUS_BAR_RATE, 1, 1 - STATUS_BAR_RATE); } }

		public static Vector3 Rotation { get { return new Vector3(_Pitch, _Yaw, 0); } }
		public static float Zoom { get { return _Zoom; } }
		public static bool IsAnimation { get { return _AnimTimer < _AnimTime; } }

		/// <summary>Makes the rig; once, at boot.</summary>
		public static void Init()
		{
			RootObject = new GameObject("camera_root");
			GameObject cam = new GameObject("main_camera");
			Main = cam.AddComponent<Camera>();
			cam.transform.parent = RootObject.transform;
			_Apply();
		}

		public static void Update()
		{
			if (RootObject == null) return;
			if (IsAnimation)
			{
				_AnimTimer += Time.deltaTime;
				Vector3 p = Vector3.Lerp(_AnimFrom, _AnimTo, _AnimTimer / _AnimTime);
				_Pitch = p.x;
				_Yaw = p.y;
				_Zoom = p.z;
			}
			_Apply();
		}

		public static void SetPos(float x, float y, float z)
		{
			SetPos(new Vector3(x, y, z));
		}

		public static void SetPos(Vector3 p)
		{
			RootObject.transform.position = p;
		}

		public static void MovePos(float dx, float dy, float dz)
		{
			RootObject.transform.position += new Vector3(dx, dy, dz);
		}

		public static void SetRot(float pitch, float yaw)
		{
			_Pitch = pitch;
			_Yaw = yaw;
			_Apply();
		}

		public static void MoveRot(float dPitch, float dYaw)
		{
			SetRot(_Pitch + dPitch, _Yaw + dYaw);
		}

		public static void SetZoom(float dist)
		{
			_Zoom = dist;
			_Apply();
		}

		public static void MoveZoom(float d)
		{
			SetZoom(_Zoom + d);
		}

		/// <summary>Keeps pitch and zoom within the dungeon's bounds while on.</summary>
		public static void SetLimit(bool on)
		{
			_IsLimit = on;
			_Apply();
		}

		/// <summary>Moves to the pose over time seconds.</summary>
		public static void Anim(float time, float pitch, float yaw, float zoom)
		{
			_AnimFrom = new Vector3(_Pitch, _Yaw, _Zoom);
			_AnimTo = new Vector3(pitch, yaw, zoom);
			_AnimTime = time;
			_AnimTimer = 0;
		}

		/// <summary>Whether the point is within the view.</summary>
		public static bool IsScreen(Vector3 world)
		{
			Vector3 v = Main.WorldToViewportPoint(world);
			return v.z > 0 && v.x >= 0 && v.x <= 1 && v.y >= 0 && v.y <= 1;
		}

		/// <summary>The point in GUI coordinates (from the top left).</summary>
		public static Vector2 GetScreenPoint(Vector3 world)
		{
			Vector3 v = Main.WorldToViewportPoint(world);
			Rect r = Main.rect;
			return new Vector2((r.x + v.x * r.width) * Screen.width, Screen.height - (r.y + v.y * r.height) * Screen.height);
		}

		private static void _Apply()
		{
			if (_IsLimit)
			{
				_Pitch = Mathf.Min(PITCH_MAX, Mathf.Max(PITCH_MIN, _Pitch));
				_Zoom = Mathf.Min(ZOOM_MAX, Mathf.Max(ZOOM_MIN, _Zoom));
			}
			RootObject.transform.rotation = Quaternion.AngleAxis(_Yaw, Vector3.up) * Quaternion.AngleAxis(_Pitch, Vector3.right);
			Main.transform.localPosition = new Vector3(0, 0, _Zoom);
			Main.transform.localRotation = Quaternion.AngleAxis(180, Vector3.up);
		}
	}
}
