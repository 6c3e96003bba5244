/*
 * Emits particles from an ellipsoid emitter, either along a line from start to goal or around a
 * followed target. The constructor builds the emitter, animator and renderer on a new GameObject
 * with automatic emission off and the renderer disabled; _Start shows the renderer according to
 * visibility. While its time runs, Update calls _AddParticle for one particle per frame. _End
 * clears IsRemove, so Update marks removal only after the last particles can have expired.
 * SkinedParticleQueue overrides _AddParticle.
 */
using UnityEngine;
using System;
using System.Collections;


using OBTANEX.Explore;

namespace OBTANEX.DGraphics.Queue.Effect {
	public class ParticleQueue : EffectQueue {

		/// <summary>
		/// パーティクルのエミッター。
		/// </summary>
		protected ParticleEmitter _ParticleEmitter;

		/// <summary>
		/// 配置完了タイマー。
		/// </summary>
		private float _CompleteTimer;

		/// <summary>
		/// パーティクルのパラメータ。
		/// </summary>
		protected ParticleParameter _P_param;

		/// <summary>
		/// 配置サイズ。
		/// </summary>
		protected Vector3 _Size;

		/// <summary>
		/// 色。
		/// </summary>
		private Color _Color;

		/// <summary>
		/// 回転量の範囲。[x-y]
		/// </summary>
		private Vector2 _RotRange;

		/// <summary>
		/// 回転スピードの範囲。[x-y]
		/// </summary>
		private Vector2 _RotSpeedRange;

		/// <summary>
		/// パーティクルのサイズ。
		/// </summary>
		protected float _PSize;

		/// <summary>
		/// エフェクトの開始座標
		/// </summary>
		private Vector3 _StartPos;

		/// <summary>
		/// エフェクトの終了座標
		/// </summary>
		private Vector3 _GoalPos;

		/// <summary>
		/// エフェクトのエネルギー。
		/// </summary>
		protected float _Energy;

		/// <summary>
		/// エネルギーのランダム幅。
		/// </summary>
		protected float _EnergyRnd;

		/// <summary>
		/// パーティクルのレンダラー。
		/// </summary>
		private ParticleRenderer _ParticleRenderer;

		/// <summary>
		/// エフェクトのオフセット。
		/// </summary>
		private Vector3 _OffsetPos;

		public ParticleQueue(DisplayObject dobj,
			            Vector3 start_pos, Vector3 goal_pos, EfxQueue efx_queue ,float time,
			            float delay,
			            string texture,
			            Vector3 size,
			            Color color,
			            ParticleParameter p_param,
			            string shader,
			            Vector2 rot_range,
			            Vector2 rot_speed_range,
			            float p_size,
			            Vector3 offset,
						float energy)
			:base(dobj, efx_queue ,time){

			this._StartPos = start_pos;
			this._GoalPos = goal_pos;
			this._OffsetPos = offset;
			this._StartPos += this._OffsetPos;
			this._GoalPos += this._OffsetPos;

			this.IsWithDeleteDisplayObject = false;
			this.Delay = delay;
			this._Energy = energy;
			// Lifetime jitter is 0.05 for energies under 0.1 and 0.5 otherwise; for example,
			// energy 1.0 gives lifetimes from 1.0 to 1.5.
			this._EnergyRnd = _Energy < 0.1f ? 0.05f : 0.5f;

			// Emission ends when _Timer passes time plus delay; for example, time 2 and delay 0.5
			// give 2.5.
			this._CompleteTimer = this._TimeMax + this.Delay;

			this._P_param = p_param;
			this._Size = size;
			this._Color = color;
			this._RotRange = rot_range;
			this._RotSpeedRange = rot_speed_range;
			this._PSize = p_size;

			var obj = new GameObject("particle");
			// Without an EffectRoot the particle object stays at the scene root.
			if (DisplayObjectController.EffectRoot != null) {
				obj.transform.parent = DisplayObjectController.EffectRoot.transform;
			}

			// The ellipsoid emitter is added by its type name.
			this._ParticleEmitter = obj.AddComponent ("EllipsoidParticleEmitter") as ParticleEmitter;
			var anim = obj.AddComponent<ParticleAnimator>();
			
			this._ParticleRenderer = obj.AddComponent<ParticleRenderer>();
			
			// With automatic emission off, particles come only from the Emit calls in
			// _AddParticle.
			this._ParticleEmitter.emit = false;
			this._ParticleRenderer.materials = new Material[]{new Material(Shader.Find(shader))};
			this._ParticleRenderer.materials[0].mainTexture = (Resources.Load(texture)) as Texture;
			this._ParticleRenderer.materials[0].renderQueue = 10000;
			this._ParticleRenderer.materials[0].color = this._Color;
			this._ParticleRenderer.enabled = false;
			
			// The parameter object configures the animator; its velocity fields are read again on
			// every Emit.
			this._P_param.Set(anim);

			obj.transform.position = this._StartPos;

			// Scaling happens after the line ends were placed, so only the follow-mode offset and
			// the spawn box scale with the target; for example, an offset of (0,1,0) on a target
			// scaled 2 puts particles 2 units up.
			if (this.Target != null) {
				var scale = this.Target.graphic.GameObject.transform.localScale;
				this._Size = new Vector3(this._Size.x * scale.x, this._Size.y * scale.y, this._Size.z * scale.z);
				this._OffsetPos = new Vector3(this._OffsetPos.x * scale.x, this._OffsetPos.y * scale.y, this._OffsetPos.z * scale.z);
			}

		}

		protected override void _Start() {
			this._ParticleRenderer.enabled = this._IsVisible;

		}

		public ParticleRenderer GetRender(){
			return this._ParticleRenderer;
		}

		public override void Dispose () {
			base.Dispose ();
			
			if (this._ParticleEmitter != null) {
				// The material made with new Material in the constructor is destroyed on its own,
				// apart from the GameObject.
				GameObject.Destroy (this._ParticleRenderer.materials [0]);
				GameObject.Destroy (this._ParticleEmitter.gameObject);
				this._ParticleEmitter = null;
			}
			this._ParticleRenderer = null;
		}

		public override void SetVisible(bool flag){
			base.SetVisible (flag);
			this._ParticleRenderer.enabled = flag;
		}

		public override void Update(){
			base.Update ();
			
			if (!this._IsStart)
				return;

			// A hidden effect emits nothing, but is still removed once its time is over.
			if (!this._IsVisible && (this._Timer < this._CompleteTimer || !this.IsEndProc))
				return;

			// The effect keeps emitting while its time is running or while it follows a target.
			// Once time is over, removal waits for the base lifetime (_Energy) plus 0.5 s, so live
			// particles can fade out.
			if (this._Timer < this._CompleteTimer || !this.IsEndProc) {
				if (this._ParticleEmitter != null) {
					this._AddParticle ();
				}
			} else if (this._Timer > this._CompleteTimer + this._Energy + 0.5f) {

				this.IsRemove = true;
			}
				
		}

		protected override void _End() {
			base._End ();

			// Keeping IsRemove false lets Update decide removal after the particle lifetime has
			// passed.
			this.IsRemove = false;
		}

		protected virtual void _AddParticle() {

			Vector3 pos;
			Vector3 offset_pos = new Vector3 (UnityEngine.Random.Range (-this._Size.x, this._Size.x), 
			                             UnityEngine.Random.Range (-this._Size.y, this._Size.y), 
			                             UnityEngine.Random.Range (-this._Size.z, this._Size.z));

			if (this.IsEndProc) {
				// When IsEndProc is true, particles spawn on the start-goal line inside a random
				// box of ±_Size on each axis.
				pos = Vector3.Lerp (this._StartPos, this._GoalPos, this._Value) + offset_pos;
			} else {
				// A target off screen gets no particles that frame.
				if (!DCamera.IsScreen(this.Target.graphic.GameObject.transform.position)) return;

				offset_pos += this._OffsetPos;
				pos = this.Target.graphic.GameObject.transform.position;
				// The matrix has zero translation and unit scale, so it only rotates the offset by
				// the target's rotation; an offset of (0,0,1) becomes one unit along the target's
				// forward axis.
				Matrix4x4 matrix = new Matrix4x4();
				matrix.SetTRS(Vector3.zero, this.Target.graphic.GameObject.transform.rotation, Vector3.one);
				pos += matrix.MultiplyPoint3x4(offset_pos);
			}

			// Velocity is the base velocity plus a random per-axis jitter within ±velocityRnd.
			// Lifetime is energy plus the jitter, and colour is white, so the material colour sets
			// the tint.
			this._ParticleEmitter.Emit (pos, 
			                        this._P_param.velocity + 
			                       new Vector3 (UnityEngine.Random.Range (-this._P_param.velocityRnd.x, this._P_param.velocityRnd.x), 
			                                    UnityEngine.Random.Range (-this._P_param.velocityRnd.y, this._P_param.velocityRnd.y), 
			                                    UnityEngine.Random.Range (-this._P_param.velocityRnd.z, this._P_param.velocityRnd.z)), 
			                         this._PSize, this._Energy + UnityEngine.Random.Range(0, this._EnergyRnd),
			                         Color.white,
			                         UnityEngine.Random.Range (this._RotRange.x, this._RotRange.y),
			                         UnityEngine.Random.Range (this._RotSpeedRange.x, this._RotSpeedRange.y));
		}

	}
}
