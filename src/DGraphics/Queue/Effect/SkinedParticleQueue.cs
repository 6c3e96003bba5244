/*
 * Emits particles from the target graphic's bones, one bone per call in turn, using
 * ParticleQueue's timing, visibility and removal. The start, goal and offset are zero because no
 * particle uses the line.
 */
using UnityEngine;
using System.Collections;

using OBTANEX.Explore;

namespace OBTANEX.DGraphics.Queue.Effect {
	public class SkinedParticleQueue : ParticleQueue {
		int _BoneIndex;

		public SkinedParticleQueue(DisplayObject dobj,
			                    EfxQueue efx_queue, float time,

			                    float delay,
			                    string texture,
			                    Vector3 size,
			                    Color color,
			                    ParticleParameter p_param,
			                    string shader,
			                    Vector2 rot_range,
			                    Vector2 rot_speed_range,
			                    float p_size,
								float energy)

			:base(dobj,Vector3.zero, Vector3.zero, efx_queue ,time,delay,texture,
			      size, color,
			      p_param, shader, rot_range, rot_speed_range, p_size, 
			      Vector3.zero, energy)
		{


		}

		protected override void _AddParticle() {
			// A destroyed target or one off screen gets no particle that frame, and the bone index
			// does not move.
			if (this.Target.graphic.IsDestroyed) return;
			if (!DCamera.IsScreen(this.Target.graphic.GameObject.transform.position)) return;
			// The index wraps after the last bone; with 3 bones, successive calls use bones 0, 1,
			// 2, 0.
			var bone = this.Target.graphic.Bones[this._BoneIndex++];

			if (this._BoneIndex > this.Target.graphic.Bones.Count-1) this._BoneIndex = 0;

			// This Emit call passes no rotation or spin, so the rotation ranges given to the base
			// are not used here.
			this._ParticleEmitter.Emit (bone.transform.position, 
			                     this._P_param.velocity + 
			                     new Vector3 (UnityEngine.Random.Range (-this._P_param.velocityRnd.x, this._P_param.velocityRnd.x), 
			                                  UnityEngine.Random.Range (-this._P_param.velocityRnd.y, this._P_param.velocityRnd.y), 
			                                  UnityEngine.Random.Range (-this._P_param.velocityRnd.z, this._P_param.velocityRnd.z)), 
			                     this._PSize, this._Energy + UnityEngine.Random.Range(0, this._EnergyRnd),
			                         Color.white
			                     );

		}


	}
}
