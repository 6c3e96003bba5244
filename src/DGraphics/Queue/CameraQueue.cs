using UnityEngine;

namespace OBTANEX.DGraphics.Queue {
	/// <summary>
	/// カメラを動かすQueue.
	/// </summary>
	public class CameraQueue : DisplayQueue {

		Vector3 _StartPos;
		Vector3 _EndPos;

		/// <summary>
		/// カメラの制御順序をカメラQueueが終了するまで、常に一番先頭にしておく
		/// </summary>
		public static bool IsAnimation = false;

		float _ZoomStart;
		float _ZoomDelta;

		public CameraQueue(OBTANEX.Explore.EfxQueue queue)
			: base(queue.target) {
			this.EfxQueue = queue;
			this._TimeMax = this.EfxQueue.scale;

			this._StartPos = DCamera.RootObject.transform.position;
			this._EndPos = this.Target.graphic.GameObject.transform.position;

			this._ZoomStart = DCamera.Zoom;
			if (this.EfxQueue.value >= 0) {
				// The zoom change is stored as a delta from the current zoom, so the zoom at rate r
				// is start + delta*r; a negative value leaves the zoom unchanged.
				this._ZoomDelta = this.EfxQueue.value - this._ZoomStart;
			} else {
				this._ZoomDelta = 0;
			}
		}

		protected override void _Start() {
			DCamera.Target = this.Target;
			// Held true from start to end so this queue keeps camera control first.
			IsAnimation = true;
		}

		protected override void _End() {
			base._End();
			IsAnimation = false;
			
			// Snap to the exact target so the pan ends there even if the last frame's rate stopped
			// short of 1.
			DCamera.RootObject.transform.position = this._EndPos;
		}

		public override void Update() {
			base.Update();

			if (!this._IsStart) return;

			// Cosine ease-in-out that maps 0..1 onto 0..1: a value of 0.5 gives 0.5, and 0.25
			// gives about 0.146.
			var rate = -0.5f * (Mathf.Cos(Mathf.PI * this._Value) - 1.0f);
			
			DCamera.RootObject.transform.position = Vector3.Lerp(this._StartPos, this._EndPos, rate);

			DCamera.SetZoom(this._ZoomStart + this._ZoomDelta * rate);

		}


	}
}
