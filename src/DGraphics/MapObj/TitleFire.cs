/*
 * Shows the same fire sprite as FireMapObj, but the plane hangs directly under the base class
 * root. Update runs whether or not the fire is on screen. Show, Hide and Dispose keep the base
 * class behaviour, so nothing here removes the created objects.
 */
using OBTANEX.DGUI;
using UnityEngine;
using OBTANEX.Data;
using OBTANEX.Explore;
using OBTANEX.Lib;
using OBTANEX.Screens;

namespace OBTANEX.DGraphics.MapObj
{
    public class TitleFire : MapObjBase
    {
        //アニメーションさせるタイルの数
        private const int uvAnimationTileX = 30; //横方向のコマ数
        private const int uvAnimationTileY = 1; //縦方向のコマ数

        //1秒あたりのコマ送り数
        private const float framesPerSecond = 20.0f;

        private GameObject _PlaneParent;
        private GameObject _Plane;

        public TitleFire(GameObject parent, string name, int x, int y, int rot, Vector3 fire_pos, Vector3 fire_scale)
            : base(parent, name, x, y, rot)
        {
            // モデルの親
            _PlaneParent = new GameObject("parent");
            // Parented to the base root, so fire_pos is in the tile's frame turned by rot.
            _PlaneParent.transform.parent = _Parent.transform;
            _PlaneParent.transform.localPosition = fire_pos;
            _PlaneParent.transform.localRotation = Quaternion.identity;

            // モデル
            _Plane = Object.Instantiate(Resources.Load("res/model/plane")) as GameObject;
            _Plane.transform.parent = _PlaneParent.transform;
            _Plane.transform.localPosition = new Vector3(0, 0.12f, 0);
            _Plane.transform.localRotation = Quaternion.AngleAxis(90, Vector3.right);
            _Plane.transform.localScale = fire_scale;

            _Plane.renderer.material.shader = Shader.Find("Transparent/Constant");
            _Plane.renderer.material.mainTexture = Resources.Load("res/texture/fire") as Texture;
            _Plane.renderer.material.color = Color.white;
            _Plane.renderer.material.renderQueue = 4000;
        }

        #region UPDATE/ DRAW
        /// <summary>
        /// Same billboard and frame stepping as FireMapObj.Update: the parent yaws to lookAngle +
        /// 90 to follow the camera, and the texture shows one of 30 horizontal tiles, advancing 20
        /// per second.
        /// </summary>
        public override void Update()
        {
            float lookAngle = Mathf.Atan2(DCamera.Main.transform.position.z-_PlaneParent.transform.position.z,DCamera.Main.transform.position.x-_PlaneParent.transform.position.x) * -Mathf.Rad2Deg;
            _PlaneParent.transform.rotation = Quaternion.AngleAxis(lookAngle+90, Vector3.up);

            //たいまーからタイルアニメーションのテクスチャ内座標を算出する
            int animationIndex = (int)(Time.time * framesPerSecond);
            animationIndex %= uvAnimationTileX;

            //テクスチャオフセット、スケール
            Vector2 size = new Vector2(1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY);

            int u = animationIndex % uvAnimationTileX;
            Vector2 offset = new Vector2(u * size.x, 0);

            _Plane.renderer.material.SetTextureOffset("_MainTex", offset); //テクスチャズレを設定
            _Plane.renderer.material.SetTextureScale("_MainTex", size);
        }
        #endregion
    }
}
