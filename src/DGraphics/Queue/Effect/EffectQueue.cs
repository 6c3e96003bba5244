/*
 * Base for effect queues. It stores the EfxQueue, uses the given time as the queue's maximum time,
 * and keeps a visibility flag, starting true, that subclasses read in _Start and Update.
 */
using UnityEngine;
using System.Diagnostics;
using System.Collections;

using OBTANEX.Explore;

namespace OBTANEX.DGraphics.Queue.Effect {
	public class EffectQueue : DisplayQueue {

		/**
		 * <summary>
		 * 表示フラグです。
		 * Game.Showなどで違う部分を表示している時は非表示フラグが立ちっぱなしなので、
		 * SetVisibleによって表示状態を変化させた時にのみ、エフェクトを描画するように変更
		 * </summary>
		 */
		protected bool _IsVisible;

		public EffectQueue(DisplayObject dobj, EfxQueue efx_queue ,float time) 
			:base(dobj){

			this.EfxQueue = efx_queue;

			this._TimeMax = time;

			this._IsVisible = true;
		}

		/// <summary>
		/// Only records the flag; subclasses override this to also toggle their renderers.
		/// </summary>
		public virtual void SetVisible(bool flag){
			this._IsVisible = flag;
		}

		/// <summary>
		/// Animationをさせるときに、DisplayObjectControllerのチェックを回避するためにコンビニネタ。
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		public void ThisLoopEffect(){
			//pass
		}

		/// <summary>
		/// もしこれが出ていたら、DisplayObjectControllerのチェックを回避しているので警告。
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		public void IsLoopEffect(){
			//pass
		}

	}
}
