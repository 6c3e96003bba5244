/*
 * Plays one model animation clip as a display queue step, chosen by the EfxQueue key. The
 * constructor finds the clip and its completion time, and _Start plays or restarts it. Update
 * marks the step complete once the base timer passes that time, and _End cross-fades back to the
 * target's default animation.
 */
using System.Collections.Generic;
using OBTANEX.Explore;
using OBTANEX.Data;

namespace OBTANEX.DGraphics.Queue
{
	public class AnimationQueue : DisplayQueue
	{
		public AnimationQueue(EfxQueue queue, bool is_after_delete) : base(queue.target)
		{
			this.EfxQueue = queue;
			_Animation = AnimationParameter.DB[EfxQueue.key];
			if(EfxQueue.key == "ded")
			{
				//死亡アニメの場合は、待機アニメを就労させないようにする
				Target.graphic.DefaultAnimation = AnimationParameter.EmptyAnimation;
				//このアニメーションが終了したら死亡
				this.IsCompleteAfterDeleteDisplayObject = is_after_delete;
			}

			// Without an Animation component nothing is played, and with _CompleteTime left at 0
			// the step completes on the first Update whose timer exceeds 0.
			_HasAnimation = (Target.graphic.Model.animation != null);
			if (_HasAnimation)
			{
				if(Target.graphic.Model.animation[_Animation.Key] != null)
				{
					_TimeMax = Target.graphic.Model.animation[_Animation.Key].length;
					_CompleteTime = DataManager.GetAnimCompleteTime( EfxQueue.target.graphic.motionKey, EfxQueue.key);
					if( _CompleteTime <= 0)
					{
						// 明示的な終了なし
						_CompleteTime = _TimeMax;
					}
				}
				else
				{
					//ない場合は飛ばす
					this._IsComplete = true;
					this.IsRemove = true;
					this._HasAnimation = false;
				}
			}

		}
		
		private AnimationParameter _Animation;
		private float _CompleteTime;
		private bool _HasAnimation;

		protected override void _Start()
		{
			if (_HasAnimation)
			{
				// Cross-fading to a clip that is already playing would not rewind it, so a playing
				// clip is stopped and started again from the beginning.
				if (Target.graphic.Model.animation.IsPlaying(this._Animation.Key))
				{
					Target.graphic.Model.animation.Stop();
					Target.graphic.Model.animation.Play(this._Animation.Key);
				}
				else
				{
					Target.graphic.Model.animation.CrossFade(this._Animation.Key, this._Animation.Fade);
				}
			}
		}

		protected override void _End()
		{
			base._End();
			if (_HasAnimation)
			{
				if (Target.graphic.DefaultAnimation.Key != null)
				{
					Target.graphic.Model.animation.CrossFade(Target.graphic.DefaultAnimation.Key, Target.graphic.DefaultAnimation.Fade);
				}
			}
		}

		public override void Update()
		{
			base.Update();

			// 指定秒数で終了
			if(_CompleteTime < _Timer)
			{
				_IsComplete = true;
			}
		}

	}
}
