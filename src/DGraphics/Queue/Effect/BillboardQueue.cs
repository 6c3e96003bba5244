/*
 * Draws a textured plane that travels from a start point to the effect's map position while facing
 * the camera, spinning, and blending scale and colour from start to end values over the queue's
 * progress. The constructor only records parameters and picks the random spin; the plane is
 * created in _Start, moved each frame in Update, and destroyed in _End or Dispose. Update does
 * nothing before start or once the board is gone.
 */
using UnityEngine;
using System;

using OBTANEX.Explore;

namespace OBTANEX.DGraphics.Queue.Effect {
	public class BillboardQueue : EffectQueue {
		/// <summary>
		/// Lift added to both ends of the path, together with offset_y, so the plane floats above
		/// the ground.
		/// </summary>
		static readonly Vector3 POS_OFFSET = new Vector3 (0, 0.4f, 0);

		GameObject _Board;

		string _TextureKey;

		Color _StartColor;
		Color _EndColor;

		Vector3 _StartPos;
		Vector3 _GoalPos;
		Vector3 _OffsetPos;

		Vector2 _RotRange;
		Vector3 _StartScale;
		Vector3 _EndScale;

		float _Rot;
		float _RotSpeed;

		int _AnimTile;
		bool _IsAnimTile;

		string _ShaderKey;

		public BillboardQueue(
			DisplayObject dobj,
			Vector3 start_pos, EfxQueue efx_queue, float time,
			float delay,
			string texture, 
			float start_scale, float end_scale,
			Color start_color, Color end_color,
			Vector3 offset_pos,
			Vector2 rot_range,
			Vector2 rot_speed_range,
			string shader_key,
			float offset_y,
			int anim_tile)
			:base(dobj, efx_queue ,time)
		{

			this._StartPos = start_pos;
			// The 2D effect position maps X to world x and Y to world z at height 0; for example,
			// pos (3,5) with offset_y 0 gives a goal of (3, 0.4, 5).
			this._GoalPos = new Vector3 (efx_queue.pos.X, 0, efx_queue.pos.Y);
			this._StartPos += POS_OFFSET + new Vector3 (0, offset_y, 0);
			this._GoalPos += POS_OFFSET + new Vector3 (0, offset_y, 0);

			this.Delay = delay;
			this._TextureKey = texture;

			this._StartColor = start_color;
			this._EndColor = end_color;

			this._OffsetPos = offset_pos;

			this._StartScale = new Vector3 (start_scale, start_scale, start_scale);
			this._EndScale = new Vector3 (end_scale, end_scale, end_scale);

			// The starting angle and the spin speed are each drawn once per billboard from their
			// ranges.
			this._Rot = UnityEngine.Random.Range (rot_range.x, rot_range.y);
			this._RotSpeed = UnityEngine.Random.Range (rot_speed_range.x, rot_speed_range.y);

			this._ShaderKey = shader_key;

			this._AnimTile = anim_tile;
			// A tile count of 0 or 1 shows the whole texture without stepping through tiles.
			this._IsAnimTile = (this._AnimTile>1);
		}
		
		protected override void _Start() {
			base._Start ();
			this._Board = GameObject.Instantiate (Resources.Load ("res/model/plane")) as GameObject;
			this._Board.transform.parent = DisplayObjectController.EffectRoot.transform;
			this._Board.name = "billboard";

			this._Board.renderer.material.shader = Shader.Find(this._ShaderKey);
			this._Board.renderer.material.mainTexture = Resources.Load(this._TextureKey) as Texture;

			// A render queue of 10000 draws the plane after lower-queue geometry.
			this._Board.renderer.material.renderQueue = 10000;

			this._Board.transform.position = this._StartPos;

			this._Board.transform.localScale = this._StartScale;
		}

		protected override void _End() {
			base._End ();
			GameObject.Destroy (this._Board);
			this._Board = null;
		}

		public override void Update () {
			base.Update ();

			if (!this._IsStart)
				return;

			if (this._Board == null)
				return;

			this._Board.transform.position = Vector3.Lerp (this._StartPos, this._GoalPos, this._Value);

			// LookAt replaces the whole rotation every frame, so the 90 degree tilt, the spin and
			// the local Translate must be reapplied in this order after it. Translate then moves
			// in the rotated local space, so the offset turns with the spin.
			this._Board.transform.LookAt (DCamera.Main.transform, Vector3.up);
			this._Board.transform.Rotate (new Vector3 (90, 0, 0));

			this._Board.transform.Rotate (new Vector3 (0, this._Rot, 0));
			this._Board.transform.Translate (this._OffsetPos);

			// Scaled by deltaTime, so _RotSpeed is in degrees per second.
			this._Rot += this._RotSpeed * Time.deltaTime;

			this._Board.transform.localScale = Vector3.Lerp (this._StartScale, this._EndScale, this._Value);
			// The colour eases in with 1 - cos(v * pi/2): at v 0.5 the factor is about 0.29, and
			// at 1 it is 1.
			this._Board.renderer.material.color = Color.Lerp (this._StartColor, this._EndColor, 1.0f - Mathf.Cos(this._Value * (Mathf.PI * 0.5f)));

			if (this._IsAnimTile) {
				// The tile follows the clock at 20 tiles per second, not the queue's progress; for
				// example, with 4 tiles and Time.time 1.3, idx is 26 % 4 = 2, so the offset is 0.5
				// and the scale is 0.25.
				var idx = (int)(Time.time*20);
				idx %= this._AnimTile;

				var tile_size = new Vector2(1.0f/this._AnimTile, 1.0f);
				var tex_idx = idx % this._AnimTile;
				var pos = new Vector2(tex_idx * tile_size.x, 0);

				this._Board.renderer.material.SetTextureOffset("_MainTex",pos);
				this._Board.renderer.material.SetTextureScale("_MainTex",tile_size);
			}

		}

		public override void Dispose() {
			base.Dispose ();

			// _End may already have destroyed and cleared the board.
			if (this._Board != null) {
				GameObject.Destroy (this._Board);
			}

			this._Board = null;
			this._TextureKey = null;
			this._ShaderKey = null;
		}

	}
}
