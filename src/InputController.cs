using UnityEngine;

namespace OBTANEX
{
	/// <summary>
	/// A screen's pointer: each Update reads the engine's input and raises MouseDown and MouseUp
	/// on the frame the button changes, and MouseHoldDown once when a press is held still for
	/// HOLD_TIME (a long press).
	/// </summary>
	public class InputController
	{
		public delegate void MouseEventHandler();

		// A press that moves this many GUI pixels becomes a drag.
		private const float DRAG_LENGTH = 10f;
		// Seconds a press must last to be a long press; a tap is shorter.
		private const float HOLD_TIME = 0.5f;

		public event MouseEventHandler MouseDown;
		public event MouseEventHandler MouseUp;
		public event MouseEventHandler MouseHoldDown;

		private Vector2 _DownPos;
		private bool _IsDrag;
		private float _HoldTimer;

		/// <summary>The pointer in GUI coordinates (from the top left).</summary>
		public Vector2 MousePos
		{
			get { return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y); }
		}

		public bool IsDrag { get { return _IsDrag; } }

		/// <summary>The floor cell under the pointer, or a null point when the pointer misses the floor.</summary>
		public DPoint Grid
		{
			get
			{
				Ray ray = DCamera.Main.ScreenPointToRay(Input.mousePosition);
				Vector3 o = ray.origin;
				Vector3 d = ray.direction;
				if (d.y >= 0) return DPoint.getNull();
				float t = -o.y / d.y;
				return DPoint.ToPoint(new Vector3(o.x + d.x * t, 0, o.z + d.z * t));
			}
		}

		/// <summary>The step (DPoint.Left, Right, Forward or Back) toward the cell under the pointer.</summary>
		public DPoint GetPlayerMoveDir(DPoint playerPos)
		{
			DPoint grid = Grid;
			if (grid.isNull()) return new DPoint(0, 0);
			int dx = grid.X - playerPos.X;
			int dy = grid.Y - playerPos.Y;
			if (dx == 0 && dy == 0) return new DPoint(0, 0);
			if (Mathf.Abs(dx) >= Mathf.Abs(dy)) return dx > 0 ? DPoint.Right : DPoint.Left;
			return dy > 0 ? DPoint.Forward : DPoint.Back;
		}

		public void Update()
		{
			if (Input.GetMouseButtonDown(0))
			{
				_DownPos = MousePos;
				_IsDrag = false;
				_HoldTimer = 0;
				if (MouseDown != null) MouseDown();
			}
			else if (Input.GetMouseButton(0))
			{
				Vector2 p = MousePos;
				if (Mathf.Abs(p.x - _DownPos.x) + Mathf.Abs(p.y - _DownPos.y) > DRAG_LENGTH) _IsDrag = true;
				float t = _HoldTimer;
				_HoldTimer += Time.deltaTime;
				if (!_IsDrag && t < HOLD_TIME && _HoldTimer >= HOLD_TIME && MouseHoldDown != null) MouseHoldDown();
			}
			else if (Input.GetMouseButtonUp(0))
			{
				if (MouseUp != null) MouseUp();
				_IsDrag = false;
			}
		}

		public void Reset()
		{
			_IsDrag = false;
		}

		public void Dispose()
		{
			MouseDown = null;
			MouseUp = null;
			MouseHoldDown = null;
		}
	}
}
