using UnityEngine;

using OBTANEX.Data;
using OBTANEX.Explore;

namespace OBTANEX.DGraphics.Queue {
	/// <summary>
	/// An icon (a registered texture) shown over a unit and moved by one of the icon animations.
	/// </summary>
	public class IconEffect : DisplayQueue {

		public enum AnimType {
			Shake,
		}

		// Size of the icon on the base 960x640 screen.
		private const float SIZE = 64f;

		private Texture _Texture;
		private IconEffectAnim _Anim;

		public IconEffect(DisplayObject target, string iconKey, AnimType anim)
			: base(target) {
			this._Texture = DataManager.GetTexture(iconKey);
			this._Anim = IconEffectAnim.SHAKE;
			this._TimeMax = this._Anim.TotalFrame * this._Anim.Frame;
		}

		public override void OnGUI() {
			// Nothing is drawn before the effect starts or once the unit's graphic is destroyed.
			if (!this._IsStart || this.Target == null || this.Target.graphic.IsDestroyed) return;
			// With 8 frames, a _Value of 1 gives 8, one past the last frame; the Min keeps it at
			// 7.
			int frame = System.Math.Min(this._Anim.TotalFrame - 1, (int)(this._Value * this._Anim.TotalFrame));
			Vector2 p = DCamera.GetScreenPoint(this.Target.graphic.GameObject.transform.position);
			float w = SIZE * DGUI.DScreen.ScreenScaleX;
			float h = SIZE * DGUI.DScreen.ScreenScaleY;
			Rect r = new Rect(p.x - w * this._Anim.PivotX + this._Anim.POS[frame].x, p.y - h * this._Anim.PivotY + this._Anim.POS[frame].y, w, h);
			Vector2 pivot = new Vector2(r.x + w * this._Anim.PivotX, r.y + h * this._Anim.PivotY);
			GUIUtility.RotateAroundPivot(this._Anim.ROT[frame], pivot);
			GUI.DrawTexture(r, this._Texture);
			// Turning back by the same angle leaves later GUI draws unrotated.
			GUIUtility.RotateAroundPivot(-this._Anim.ROT[frame], pivot);
		}

		public override void Dispose() {
			base.Dispose();
			this._Texture = null;
		}
	}
}
