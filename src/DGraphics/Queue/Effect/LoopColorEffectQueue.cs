/*
 * Swings _ColorEff on every renderer under the target back and forth between default_color and
 * color. Each leg lasts _TimeMax seconds and is timed by the queue's own _ColorTimer rather than
 * the base progress. Dispose writes the graphic's Color back to _ColorEff unless the graphic is
 * destroyed.
 */
using UnityEngine;

using OBTANEX.Explore;

namespace OBTANEX.DGraphics.Queue.Effect {
	/**
	 * <summary>
	 * ループする色エフェクト。ずっと再生中。
	 * </summary>
	 */
	public class LoopColorEffectQueue : EffectQueue {

		Renderer[] _Renderer;
		Color _ColorStart;
		Color _ColorEnd;

		private float _ColorTimer;

		public LoopColorEffectQueue(
			DisplayObject dobj,
			EfxQueue efx_queue, float time,
			float delay,
			Color color, Color default_color)
			:base(dobj, efx_queue, time)
		{
			this.Delay = delay;

			this._ColorStart = default_color;
			this._ColorEnd = color;
			this._Renderer = this.Target.graphic.GameObject.GetComponentsInChildren<Renderer>();

			this._IsComplete = true;

		}
		
		public override void Dispose () {
			if (!this.Target.graphic.IsDestroyed) {
				for (int i = 0; i < this._Renderer.Length; i++) {
					var renderer = this._Renderer [i];					
					renderer.material.SetColor ("_ColorEff", this.Target.graphic.Color);
				}
			}

			base.Dispose ();

			for (int i = 0; i < this._Renderer.Length; i++) {
				this._Renderer[i] = null;
			}

			this._Renderer = null;
		}

		public override void Update(){
			base.Update ();

			if (!this._IsStart)
				return;

			// While hidden the timer does not advance, so the swing pauses where it was.
			if (!this._IsVisible)
				return;
			this._ColorTimer += Time.deltaTime;

			var rate = this._ColorTimer / this._TimeMax;

			// Once a leg is finished, the timer restarts and the two colours swap so the next leg
			// runs the other way; for example, with _TimeMax 0.5, a timer of 0.52 gives rate 1.04,
			// which resets rate to 0 and reverses the blend.
			if (rate > 1.0f) {
				rate = 0;
				this._ColorTimer = 0;

				var tmp = this._ColorStart;
				this._ColorStart = this._ColorEnd;
				this._ColorEnd = tmp;
			}


			for (int i = 0; i < this._Renderer.Length; i++) {
				var renderer = this._Renderer[i];
				if (!renderer.gameObject) continue;
			
				renderer.material.SetColor("_ColorEff", Color.Lerp(this._ColorStart,this._ColorEnd,rate));
			}
		}
	}
}
