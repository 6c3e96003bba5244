/*
 * Tints every renderer under the target's graphic through the shader colour _ColorEff, blending
 * from a start colour to an end colour over the queue's progress. Dispose writes the graphic's own
 * Color back to _ColorEff unless the graphic is destroyed.
 */
using UnityEngine;
using System;

using OBTANEX.Explore;

namespace OBTANEX.DGraphics.Queue.Effect {
	public class ColorEffectQueue : EffectQueue {

		Renderer[] _Renderer;
		Color _ColorStart;
		Color _ColorEnd;

		public ColorEffectQueue(
			DisplayObject dobj,
			EfxQueue efx_queue, float time,
			float delay,
			Color color, Nullable<Color> default_color = null)
			:base(dobj, efx_queue, time)
		{
			this.Delay = delay;

			// With default_color, start and end are both the current graphic colour, so the tint
			// stays constant; the graphic's Color becomes default_color, which Dispose then
			// writes. Without it, the tint fades from color to the graphic's current colour.
			if (default_color.HasValue) {
				this._ColorStart = this.Target.graphic.Color;
				this._ColorEnd = this._ColorStart;
				this.Target.graphic.Color = default_color.Value;
			} else {
				this._ColorStart = color;
				this._ColorEnd = this.Target.graphic.Color;
			}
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
				this._Renderer [i] = null;
			}
			this._Renderer = null;
		}

		public override void Update(){
			base.Update ();

			if (!this._IsStart) return;

			for (int i = 0; i < this._Renderer.Length; i++) {
				var renderer = this._Renderer[i];
				// Unity's bool check on a destroyed GameObject is false, so renderers of destroyed
				// children are skipped.
				if (!renderer.gameObject) continue;
			
				renderer.material.SetColor("_ColorEff", Color.Lerp(this._ColorStart,this._ColorEnd,this._Value));
			}
		}
	}
}
