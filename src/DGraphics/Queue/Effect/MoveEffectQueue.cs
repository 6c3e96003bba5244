/*
 * Spawns a model that plays a motion while sliding from start to goal, both shifted by offset, and
 * faces the given direction. Its renderers stay hidden until _Start. The first _End does not
 * remove the queue: it switches to the "ded" clip, restarts the timer with the clip's length and
 * freezes the position. The second _End marks it for removal, and Dispose destroys the model.
 */
using UnityEngine;

using OBTANEX.Explore;

namespace OBTANEX.DGraphics.Queue.Effect {
	public class MoveEffectQueue : EffectQueue {

		GameObject _Model;

		Vector3 _GoalPos;
		Vector3 _StartPos;

		bool _IsDeding;
		
		string _MotionKey;

		public MoveEffectQueue(DisplayObject dobj,
			Vector3 start_pos,
			EfxQueue efx_queue,Vector3 goal_pos,
			OBTANEX.Lib.AG04Lib.Dir dir,
			float time,

			float delay,
			string model,
			string texture,
			float scale,
			bool is_shadow,
			string shader,
			Vector3 offset,
			string motion)
			:base(dobj, efx_queue ,time)
		{
			this.Delay = delay;
			
			this._Model= GameObject.Instantiate (Resources.Load (model)) as GameObject;
			this._Model.transform.parent = DisplayObjectController.EffectRoot.transform;
			this._Model.name = "move_eff";
			
			this._Model.transform.localScale=new Vector3(scale,scale,scale);
			// The direction becomes a yaw in degrees about world up.
			var deg = OBTANEX.Lib.AG04Lib.Dir2Deg(dir);
			this._Model.transform.rotation = Quaternion.AngleAxis(deg, Vector3.up);


			this._MotionKey = motion;
			this._StartPos = start_pos + offset;
			this._GoalPos = goal_pos + offset;
			

			var renderers = this._Model.GetComponentsInChildren<Renderer>();
			foreach (var render in renderers) {
				render.material.mainTexture = Resources.Load (texture) as Texture;
				render.material.shader = Shader.Find (shader);
				
				// Hidden so the model is not seen during the delay before _Start.
				render.enabled = false;
			}
			
			if(is_shadow){
				DisplayObjectController.CreateShadow(this._Model, new Vector2(scale,scale), Vector2.zero);
			}
			
		}

		protected override void _Start() {
			var renderers = this._Model.GetComponentsInChildren<Renderer>();
			foreach (var render in renderers) {
				render.enabled = true;
			}
			this._Model.animation.Play (this._MotionKey);
		}
		
		public override void Update(){
			base.Update ();
			
			if (!this._IsStart)
				return;

			// During the "ded" phase the model stays where the slide left it.
			if (!this._IsDeding) {
				this._Model.transform.position = Vector3.Lerp (this._StartPos, this._GoalPos, this._Value);
			}
		}


		protected override void _End() {
			if (this._IsDeding) {
				this.IsRemove = true;
			} else {
				this._IsDeding = true;
				this._IsComplete = true;
				this.IsRemove = false;
				// Restarting the timer with the clip's length gives the death clip its own timed
				// phase, and clearing IsRemove keeps the queue alive until the next _End. The
				// model needs a "ded" clip.
				this._Timer = 0;
				this._TimeMax = this._Model.animation ["ded"].length;
				this._Model.animation.Play ("ded");
			}
		}

		
		public override void Dispose () {
			base.Dispose ();
			
			GameObject.Destroy (this._Model);
			this._Model = null;
			this._MotionKey = null;
		}
	}
}
