/*
 * Animates one grid step of a display object, alongside a small struct that holds a precomputed
 * shake keyframe table. MoveQueue interpolates position from the start point to GoalPos by its
 * progress value, turns from RotStart to RotEnd over a fixed time, and bobs the model for the
 * "blow" animation keys. Queues added with the same animation key chain behind the running one and
 * stretch its bob timer, while a different key makes the running queue take over the new one at
 * once. When a step ends it reports the goal cell to GameScreen if moving, snaps the transform,
 * and then either copies the next queue into itself or finishes by restoring an animation. A
 * static Count rises with each construction and falls as steps end or are replaced, never going
 * below zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using OBTANEX.Explore;
using OBTANEX.Lib;
using OBTANEX.Screens;

namespace OBTANEX.DGraphics.Queue
{
    /// <summary>
    /// Holds per-frame position and rotation keyframes. POS and ROT both have 36 entries, and
    /// TotalFrame is taken from POS. Because this is a struct with array fields, copies share the
    /// same arrays.
    /// </summary>
    internal struct IconEffectAnim
    {
        public Vector2[] POS;
        public float[] ROT;
        public float PivotX;
        public float PivotY;
        public float Frame;
        public int TotalFrame;

        /// <summary>
        /// Built once when the type initializes, so POS carries the screen scale in effect at that
        /// moment.
        /// </summary>
        public static IconEffectAnim SHAKE = _Shake();

        private static IconEffectAnim _Shake()
        {
            IconEffectAnim a = new IconEffectAnim();
            a.PivotX = 0.5f;
            a.PivotY = 1f;
            a.Frame = 0.01f;
            a.POS = new Vector2[]
                {
                    new Vector2(0f, -6.6f),
                    new Vector2(0f, -13.3f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -19.9f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -19.9f),
                    new Vector2(0f, -19.9f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -20f),
                    new Vector2(0f, -18.9f),
                    new Vector2(0f, -15.5f),
                    new Vector2(0f, -10f),
                };

            a.ROT = new float[]
                {	
                    0f,
                    0f,
                    0f,
                    -30f,
                    19.5f,
                    -15f,
                    -4.5f,
                    5.8f,
                    1.3f,
                    -3f,
                    -7.5f,
                    -4.5f,
                    -1.5f,
                    1.5f,
                    4.5f,
                    3.5f,
                    2.6f,
                    1.8f,
                    0.8f,
                    0f,
                    0f,
                    0f,
                    0f,
                    0f,
                    0f,
                    0f,
                    0f,
                    0f,
                    0f,
                    0f,
                    0f,
                    0f,
                    0f,
                    0f,
                    0f,
                    0f,
                };

            a.TotalFrame = a.POS.Length;

            // The x offsets are all 0, so only y really changes: -20 becomes -40 at a vertical
            // screen scale of 2.
            for (int i = 0; i < a.TotalFrame; i++)
            {
                a.POS[i].x *= OBTANEX.DGUI.DScreen.ScreenScaleX;
                a.POS[i].y *= OBTANEX.DGUI.DScreen.ScreenScaleY;
            }

            return a;
        }
    }

    /// <summary>
    /// 移動を表現する描画キュー
    /// </summary>
    public class MoveQueue : DisplayQueue
    {
        private const float MOVE_TIME = 0.5f;//１マス移動にかかる時間
		/// <summary>
		/// Turning always takes 0.35 seconds, whatever the step's time factor.
		/// </summary>
		private const float ROT_TIME = 0.35f;      

        public Vector3 GoalPos;
        private Vector3 _StartPos;
        public AG04Lib.Dir DirType;
        
        private static int _Count;
        public int ChildCount;
        public string AnimKey;
        private float _BlowHeight_Up;
        private float _BlowHeight_Down;
        private float _BlowTimer;
        private float _BlowTimeMax;
        public bool IsMove;
        private bool _IsEndMoveProc;
        private float _RotTimer;
        public Quaternion RotStart;
        public Quaternion RotEnd;

        /// <summary>
        ///  コンストラクタ
        ///  １マス移動する
        /// </summary>
        /// <param name="target">対象のディスプレイオブジェクト</param>
        /// <param name="pos">移動目標位置</param>
        /// <param name="dir">最終的な向き</param>
        /// <param name="time_factor">移動にかかる時間の倍率</param>
        public MoveQueue(DisplayObject target, Vector3 pos, AG04Lib.Dir dir, float time_factor, string anim_id, bool is_move) : base(target)
        {
            GoalPos = pos;
            DirType = dir;

            float angle = AG04Lib.Dir2Deg(dir);

            // RotStart comes from the graphic's stored yaw, which is then overwritten with the new
            // angle. A MoveQueue built next therefore starts turning from this one's final
            // direction.
            RotStart = Quaternion.AngleAxis(Target.graphic.RotationY, new Vector3(0,1,0));
            RotEnd = Quaternion.AngleAxis(angle, new Vector3(0, 1, 0));
            Target.graphic.RotationY = angle;

            // Step duration: time_factor 2 gives 0.5 * 2 = 1 second.
            _TimeMax = MOVE_TIME * time_factor;
            AnimKey = anim_id;
            IsMove = is_move;

            // Only blow1 and blow2 set a bob. Any other key leaves both heights at 0, so Update's
            // vertical offset stays 0.
            switch(AnimKey)
            {
                case "blow1":
                    _BlowHeight_Down = 0.0f;
                    _BlowHeight_Up = 1.5f;
                    break;

                case "blow2":
                    _BlowHeight_Down = 0.3f;
                    _BlowHeight_Up = 0.4f;
                    break;
            }

            // Starts as one step's duration and grows in AddQueue as same-key steps are chained.
            _BlowTimeMax = _TimeMax;

            Count++;
        }

        public static int Count
        {
            get
            {
                return _Count;
            }
            // Clamps at zero, so extra decrements never make Count negative.
            set
            {
                _Count = value;

                if (_Count < 0)
                {
                    _Count = 0;
                }
            }
        }

        /// <summary>
        ///  描画処理の開始
        /// </summary>
        protected override void _Start()
        {
            // Once the whole chain has finished, a restart does nothing.
            if (_IsEndMoveProc)
            {
                return;
            }

            if (AnimKey != null && Target.graphic.Model.animation != null)
            {
                Target.graphic.Model.animation.CrossFade(AnimKey, 0.1f);
            }

            // The start point keeps only x and z. With y at 0, the lerp in Update runs y from 0 up
            // to GoalPos.y.
            _StartPos = new Vector3(Target.graphic.GameObject.transform.position.x, 0, Target.graphic.GameObject.transform.position.z);
        }

        /// <summary>
        /// 連続して追加されたキューが同じアニメーションか
        /// </summary>
        /// <param name="queue">代入する描画キュー</param>
        public override void AddQueue(DisplayQueue queue)
        {
            // queue must be a MoveQueue, because the as cast gives null otherwise and the next
            // line dereferences it.
            MoveQueue mq = queue as MoveQueue;

            if (mq.AnimKey != AnimKey)
            {
                // A new key removes this chain's share of Count, meaning itself plus ChildCount
                // chained steps; with 2 children it drops by 3. The queue then switches straight
                // to the new one.
                Count -= ChildCount + 1;
                _NextQueue = mq;
                AnimKey = mq.AnimKey;
                _SetNextQueue();
            }
            else
            {
                base.AddQueue(mq);
                // With the same key, the bob span grows by the added step, so two 0.5-second steps
                // share one 1-second bob cycle.
                _BlowTimeMax += queue.TimeMax;
                ChildCount++;
            }
        }

        protected override void _SetNextQueue()
        {
            // Copies the next queue's state into this instance, so the running object carries on
            // as the next step. _BlowTimer is not reset, which keeps the bob continuous across
            // chained steps.
            MoveQueue mq = _NextQueue as MoveQueue;
            Target = mq.Target;
            GoalPos = mq.GoalPos;
            // The copied _StartPos is replaced when _Start runs again (base._SetNextQueue clears
            // _IsStart).
            _StartPos = mq._StartPos;
            RotStart = mq.RotStart;
            RotEnd = mq.RotEnd;
            DirType = mq.DirType;
            IsMove = mq.IsMove;

            // Each step turns from the start again over ROT_TIME.
            _RotTimer = 0;
            ChildCount--;
            base._SetNextQueue();


            // A step whose target is off screen ends at once. Since _End calls _SetNextQueue
            // again, several off-screen steps can be passed through one after another.
            if (!DCamera.IsScreen(Target.graphic.GameObject.transform.position))
            {
                _End();
            }
        }

        /// <summary>
        /// 描画キューが終了した際に呼ばれる
        /// </summary>
        protected override void _End()
        {
            // _IsEndMoveProc is set only when the chain has no next queue. After that, _End,
            // _Start and Update all return early.
            if (_IsEndMoveProc)
            {
                return;
            }

            if (IsMove)
            {
                // The goal cell is reported before base._End runs and before the transform is
                // snapped.
                GameScreen.Singleton.MoveQueueEnd(Target, DPoint.ToPoint(GoalPos));
            }

            base._End();

            if (IsMove)
            {
                // With a model root the full GoalPos is used. Otherwise the current y is added on
                // top of GoalPos.
                if (Target.graphic.HasModelRoot)
                {
                    Target.graphic.GameObject.transform.position = GoalPos;
                }
                else
                {
                    Target.graphic.GameObject.transform.position = GoalPos + new Vector3(0, Target.graphic.GameObject.transform.position.y, 0);
                }
            }

            Target.graphic.GameObject.transform.rotation = RotEnd;

            if (_NextQueue != null)
            {
                // Resets the model's local offset when a moving step hands over to a non-moving
                // one, because that step's Update no longer sets the bob.
                if (IsMove && !((MoveQueue)_NextQueue).IsMove)
                {
                    _EndModelTransform();
                }

                _SetNextQueue();
            }
            else
            {
                _IsEndMoveProc = true;

                if(IsMove)
                {
                    _EndModelTransform();
                }

                if (AnimKey != null)
                {
                    switch(AnimKey)
                    {
                        // On screen, blow1 queues a stand_up animation at the goal cell, with
                        // GoalPos x and z truncated to ints. Off screen it crossfades straight to
                        // the default animation.
                        case "blow1":
                            if (DCamera.IsScreen(Target.graphic.GameObject.transform.position))
                            {
                                EfxQueue queue = new EfxQueue(EfxQueue.Types.SetAnimation);
                                queue.target = Target;
                                queue.key = "stand_up";
                                queue.pos.X = (int)GoalPos.x;
                                queue.pos.Y = (int)GoalPos.z;
                                queue.direction = DirType;

                                GameScreen.Singleton.GMCall.AddEfxQueue(queue);
                            }
                            else if (Target.graphic.Model.animation!=null)
                            {
                                Target.graphic.Model.animation.CrossFade(Target.graphic.DefaultAnimation.Key, Target.graphic.DefaultAnimation.Fade);
                            }
                            break;

                        default:
                            // Other keys return to the default animation only if the move
                            // animation is still playing.
                            if (Target.graphic.Model.animation != null && Target.graphic.Model.animation.IsPlaying(AnimKey))
                            {
                                Target.graphic.Model.animation.CrossFade(Target.graphic.DefaultAnimation.Key, Target.graphic.DefaultAnimation.Fade);
                            }
                            break;
                    }


                }
            }

            // Runs on every step end, including ends reached through the chain.
            Count--;
        }

        private void _EndModelTransform()
        {
            // Removes the bob. With a model root the model returns to local zero; otherwise its
            // local x and z are set to the goal and y to 0.
            if (Target.graphic.HasModelRoot)
            {
                Target.graphic.Model.transform.localPosition = Vector3.zero;
            }
            else
            {
                Target.graphic.Model.transform.localPosition = new Vector3(GoalPos.x, 0, GoalPos.z);
            }
        }

        /// <summary>
        /// フレームごとの更新処理
        /// </summary>
        public override void Update()
        {
            base.Update();

            if (_IsEndMoveProc)
            {
                return;
            }

            if (IsRemove)
            {
                return;
            }

            if (!_IsStart)
            {
                return;
            }
            
            // _Value is the base class's progress. The lerp sets the whole position each frame, so
            // nothing builds up across frames.
            if (IsMove)
            {
				Target.graphic.GameObject.transform.position = Vector3.Lerp(_StartPos, GoalPos, _Value);
    
            }

			_RotTimer += Time.deltaTime;
			// rot_t reaches 1 after 0.35 seconds, so 0.175 seconds in, the turn is halfway done.
			float rot_t = _RotTimer / ROT_TIME;

			if (rot_t > 1)
			{
				rot_t = 1;
			}

			Target.graphic.GameObject.transform.rotation = Quaternion.Lerp(RotStart, RotEnd, rot_t);

            if (IsMove)
            {
                _BlowTimer += Time.deltaTime;
                float blow_t = _BlowTimer / _BlowTimeMax;

                if (blow_t > 1)
                {
                    blow_t = 1;
                }

                // blow rises from 0 to 1 and back as (1 - cos 2πt) / 2: t of 0 gives 0, 0.5 gives
                // 1, and 1 gives 0. Height is _BlowHeight_Down + blow * _BlowHeight_Up, which
                // peaks at 1.5 for blow1 and ranges from 0.3 to 0.7 for blow2.
                float blow = 1 - (1 + Mathf.Cos(blow_t * Mathf.PI * 2)) / 2;

                if (Target.graphic.HasModelRoot)
                {
                    Target.graphic.Model.transform.localPosition = new Vector3(0, _BlowHeight_Down + blow * _BlowHeight_Up, 0);
                }
                else
                {
                    // Without a model root, the offset is added to the GameObject itself, on top
                    // of the position the lerp set earlier this frame.
                    Target.graphic.GameObject.transform.localPosition += new Vector3(0, _BlowHeight_Down + blow * _BlowHeight_Up, 0);
                }
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            AnimKey = null;
        }
    }
}
