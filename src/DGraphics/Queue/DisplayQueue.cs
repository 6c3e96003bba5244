using UnityEngine;

using OBTANEX.Explore;

namespace OBTANEX.DGraphics.Queue {
	/// <summary>
	/// A timed step of the display: it starts once Delay is over, runs _TimeMax seconds (_Value
	/// goes from 0 to 1), then ends; queues joined with AddQueue run after it, one by one.
	/// </summary>
	public class DisplayQueue {

		public DisplayObject Target;
		/// <summary>The game's request this queue shows; its completion is reported to the game.</summary>
		public EfxQueue EfxQueue;
		public float Delay;
		public bool IsRemove;
		public bool IsEndProc = true;
		public bool IsCompleteAfterDeleteDisplayObject;
		public bool IsWithDeleteDisplayObject = true;

		protected float _TimeMax;
		protected float _Timer;
		protected float _Value;
		protected bool _IsStart;
		protected bool _IsComplete;
		protected DisplayQueue _NextQueue;

		bool _IsCompleteReported;
		bool _IsDisposed;

		public DisplayQueue(DisplayObject target) {
			this.Target = target;
		}

		public float TimeMax {
			get { return this._TimeMax; }
		}

		public bool IsDisposed {
			get { return this._IsDisposed; }
		}

		/// <summary>True once for each completion.</summary>
		public bool IsComplete() {
			if (!this._IsComplete || this._IsCompleteReported) return false;
			this._IsCompleteReported = true;
			return true;
		}

		/// <summary>Joins a queue to the end of the chain.</summary>
		public virtual void AddQueue(DisplayQueue queue) {
			if (this._NextQueue == null) {
				this._NextQueue = queue;
			} else {
				this._NextQueue.AddQueue(queue);
			}
		}

		/// <summary>Takes over the next queue of the chain and runs again from its start.</summary>
		protected virtual void _SetNextQueue() {
			DisplayQueue next = this._NextQueue;
			this._NextQueue = next._NextQueue;
			this._TimeMax = next._TimeMax;
			this._Timer = 0;
			this._Value = 0;
			this._IsStart = false;
			this._IsComplete = false;
			this._IsCompleteReported = false;
			this.IsRemove = false;
		}

		protected virtual void _Start() {
		}

		protected virtual void _End() {
			this._IsComplete = true;
			this.IsRemove = true;
		}

		/// <summary>
		/// Advances the clock; _End is called each frame once the time is over (a subclass may
		/// restart the clock in it), except for a persistent queue (IsEndProc false).
		/// </summary>
		public virtual void Update() {
			this._Timer += Time.deltaTime;
			if (this._Timer < this.Delay) return;
			if (!this._IsStart) {
				this._IsStart = true;
				this._Start();
			}
			float elapsed = this._Timer - this.Delay;
			this._Value = this._TimeMax > 0 ? System.Math.Min(1f, elapsed / this._TimeMax) : 1f;
			if (elapsed >= this._TimeMax && this.IsEndProc) {
				this._End();
			}
		}

		public virtual void OnGUI() {
		}

		public virtual void Dispose() {
			this._IsDisposed = true;
			this.Target = null;
			this.EfxQueue = null;
			this._NextQueue = null;
		}
	}
}
