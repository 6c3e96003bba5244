/*
 * Shows an instantiated mesh model under a parent object, placed either at the effect's map
 * position or on the target and scaled with it. Renderers stay hidden until _Start, then tint from
 * the start colour to the end colour over the queue's progress. While IsEndProc is false, the
 * parent follows the target and can copy a rotation. Dispose destroys the parent, and Unity
 * destroys the child mesh with it.
 */
using UnityEngine;

using OBTANEX.Explore;

namespace OBTANEX.DGraphics.Queue.Effect {
	public class PolygonMeshQueue : EffectQueue {

		/// <summary>
		/// Only used while following a target: None leaves the parent's rotation alone, Target
		/// copies the target's rotation and Camera copies the camera root's.
		/// </summary>
		public enum RotType{
			None,
			Target,
			Camera,
		}

		string _ShaderKey;
		string _ModelKey;
		string _TextureKey;
		float _Scale;
		string _MotionKey;

		Color _StartColor;
		Color _EndColor;

		GameObject _Parent;
		Renderer[] _Renderers;
		
		GameObject _MeshModel;

		RotType _RotType;

		public PolygonMeshQueue(
			DisplayObject dobj,
			EfxQueue efx_queue, float time,
			float delay,
			string model, string texture, string shader,
			string motion, float scale,
			Color start_color, Color end_color,
			bool is_anim_complete, RotType rot_type)
			:base(dobj, efx_queue, time)
		{
			this.Delay = delay;

			this._ModelKey = model;
			this._TextureKey = texture;
			this._ShaderKey = shader;
			this._MotionKey = motion;
			this._Scale = scale;
			this._StartColor = start_color;
			this._EndColor = end_color;
			this._RotType = rot_type;

			this._Parent = new GameObject ("polygon_mesh_queue");
			this._Parent.transform.parent = DisplayObjectController.EffectRoot.transform;


			// With no target, X and Y of the effect position map to world x and z. Otherwise the
			// scale multiplies the target's scale per axis; for example, scale 2 on a target
			// scaled (1, 1.5, 1) gives (2, 3, 2).
			if (efx_queue.target == null) {
				this._Parent.transform.position = new Vector3 (efx_queue.pos.X, 0, efx_queue.pos.Y);
				this._Parent.transform.localScale = new Vector3 (this._Scale, this._Scale, this._Scale);
			} else {
				this._Parent.transform.position = dobj.graphic.GameObject.transform.position;

				this._Parent.transform.localScale = new Vector3 (
					this._Scale * dobj.graphic.GameObject.transform.localScale.x,
					this._Scale * dobj.graphic.GameObject.transform.localScale.y,
					this._Scale * dobj.graphic.GameObject.transform.localScale.z);
			}

			this._MeshModel = GameObject.Instantiate (Resources.Load (this._ModelKey)) as GameObject;
			this._MeshModel.transform.parent = this._Parent.transform;

			// Resetting the local transform makes the mesh sit exactly on the parent's position,
			// rotation and scale.
			this._MeshModel.transform.localPosition = Vector3.zero;
			this._MeshModel.transform.localRotation = Quaternion.identity;
			this._MeshModel.transform.localScale = new Vector3 (1, 1, 1);

			this._MeshModel.name = "plygon_mesh";

			this._Renderers = this._MeshModel.GetComponentsInChildren<Renderer> ();

			for (int i = 0; i < this._Renderers.Length; i++) {
				var renderer = this._Renderers[i];

				renderer.material.shader = Shader.Find(this._ShaderKey);
				renderer.material.mainTexture = Resources.Load(this._TextureKey) as Texture;
				// A render queue of 10000 draws the mesh after lower-queue geometry; renderers
				// stay off until _Start.
				renderer.material.renderQueue = 10000;

				renderer.enabled = false;
			}
			
			// With is_anim_complete, the clip's length replaces the given time, and the clip is
			// stopped so it starts only in _Start. This happens only if the animation and the clip
			// exist.
			if (is_anim_complete && this._MeshModel.animation != null && this._MeshModel.animation [this._MotionKey] != null) {
				this._TimeMax = this._MeshModel.animation [this._MotionKey].length;
				this._MeshModel.animation.Stop ();
			}


			
		}
	
		protected override void _Start() {
			base._Start ();
			for (int i = 0; i < this._Renderers.Length; i++) {
				var renderer = this._Renderers[i];

				// If the effect was hidden before it started, the renderers stay off until
				// SetVisible(true).
				renderer.enabled = this._IsVisible;
			}
			
			if (this._MeshModel.animation != null && this._MeshModel.animation [this._MotionKey] != null) {
				this._MeshModel.animation.Play (this._MotionKey);
			}
		}
		
		public override void Dispose () {
			base.Dispose ();

			GameObject.Destroy (this._Parent);

			this._ShaderKey= null;
			this._ModelKey = null;
			this._TextureKey = null;
			this._MotionKey = null;

			this._Parent = null;

			for (int i = 0; i < this._Renderers.Length; i++) {
				this._Renderers[i] = null;
			}
			this._Renderers = null;


			this._MeshModel = null;
		}
		
		public override void SetVisible(bool flag){
			base.SetVisible (flag);

			for (int i = 0; i < this._Renderers.Length; i++) {
				var renderer = this._Renderers[i];
				
				renderer.enabled = flag;
			}
		}
		
		public override void Update() {
			base.Update ();
			
			if (!this._IsStart) return ;
			
			// While hidden, neither the colour nor the follow position is updated.
			if (!this._IsVisible)
				return;
			
			var color = Color.Lerp (this._StartColor, this._EndColor, this._Value);
			
			for (int i = 0; i < this._Renderers.Length; i++) {
				var renderer = this._Renderers[i];

				// Reading renderer.material gives each renderer its own material instance, and
				// each one gets the same colour.
				renderer.material.color = color;
			}
			
			// In follow mode the parent moves with the target every frame, and RotType.None keeps
			// its rotation unchanged.
			if (!this.IsEndProc) {
				this._Parent.transform.position = this.Target.graphic.GameObject.transform.position;

				switch (this._RotType) {
				case RotType.Target:
					this._Parent.transform.rotation = this.Target.graphic.GameObject.transform.rotation;
					break;
				case RotType.Camera:
					this._Parent.transform.rotation = DCamera.RootObject.transform.rotation;
					break;
				}

			}
		}
	}
}
