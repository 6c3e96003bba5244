/*
 * Draws a tapering trail behind a moving mesh. The constructor only stores settings. _Start builds
 * a parent object under the effect root, with a child placed _Offset along the parent's local x
 * that carries a TrailRenderer. Each Update copies the mesh's position and rotation onto the
 * parent, so the child traces that offset point while the trail's length shrinks as progress
 * rises. Dispose destroys the trail material and the parent object.
 */
using UnityEngine;
using System.Collections;
using OBTANEX.Explore;
using OBTANEX.Lib;
using System;

namespace OBTANEX.DGraphics.Queue.Effect
{

    /// <summary>
    /// 残像エフェクトキュー
    /// </summary>
    public class TrailEffectQueue : EffectQueue
    {
        private const float TRAIL_TIME = 0.5f;//エフェクト表示時間の時間スケーリング値

        private GameObject _Particle;
        private TrailRenderer _Trail;
        private float _Width;
        private GameObject _Mesh;
        private float _Offset;
		private GameObject _Parent;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="efx_queue">追加されるエフェクトキュー</param>
        /// <param name="time">使用時間</param>
        /// <param name="delay">エフェクトを遅延開始させるための遅延時間</param>
        /// <param name="width">エフェクトの大きさ</param>
        /// <param name="mesh">エフェクトを追従させる対象メッシュ</param>
        public TrailEffectQueue(DisplayObject dobj, EfxQueue efx_queue, float time, float delay, float width, float offset, GameObject mesh) : base(dobj, efx_queue, time)
        {
            Delay = delay;
            _Width = width;
            _Offset = offset;

            // _Mesh must stay non-null while the trail exists, because Update reads its transform
            // every frame.
            _Mesh = mesh;
            _IsComplete = true;
        }

        protected override void _Start()
        {
			_Parent = new GameObject("particle_p");
        	_Parent.transform.parent = DisplayObjectController.EffectRoot.transform;
			
        	_Particle = new GameObject("particle");
            _Particle.transform.parent = _Parent.transform;
            _Particle.transform.localPosition = new Vector3(_Offset, 0, 0);
            _Particle.transform.localRotation = Quaternion.identity;
            _Particle.transform.localScale = new Vector3(1, 1, 1);

            _Trail = _Particle.AddComponent<TrailRenderer>();
            _Trail.castShadows = false;
            _Trail.receiveShadows = false;
            _Trail.materials = new Material[] { new Material(Shader.Find("Transparent/Constant")) };
            _Trail.materials[0].mainTexture = Resources.Load("res/texture/weapon_trail") as Texture;
            _Trail.materials[0].color = new Color(1, 1, 1, 1);
            _Trail.materials[0].renderQueue = 10000;

            // The trail tapers from _Width down to 0.01. This time of 0.2 lasts only until the
            // first started Update replaces it.
            _Trail.time = 0.2f;
            _Trail.startWidth = _Width;
            _Trail.endWidth = 0.01f;
			_Trail.autodestruct = true;
			
			
        }

        public override void Dispose()
        {
            base.Dispose();
			// Destroying the parent also destroys the child particle and its TrailRenderer, but not
			// the material made for it.
			if(_Trail != null)
			{
				UnityEngine.Object.Destroy(_Trail.materials[0]);
			}
			if(_Parent != null)
			{
				UnityEngine.Object.Destroy(_Parent);
				_Parent = null;
			}

			_Mesh = null;
   			_Trail = null;
   			_Particle = null;
		}
		
        /// <summary>
        ///  フレーム毎の更新
        /// </summary>
        public override void Update()
        {
            base.Update();

            if (!_IsStart)
            {
                return;
            }

            if (!IsRemove)
            {
                if (_Trail != null)
                {
                    // Trail time shrinks linearly with progress: _Value 0.4 gives (1 - 0.4) * 0.5
                    // = 0.3 seconds, reaching 0 at the end so the trail drains away.
                    _Trail.time = ((1 - _Value) * TRAIL_TIME);
					// Moving the parent rather than the child keeps the child's local offset, so
					// the trail follows the mesh's rotated offset point.
					_Parent.transform.position = _Mesh.transform.position;
					_Parent.transform.rotation = _Mesh.transform.rotation;
                }
            }
        }
	}
}
