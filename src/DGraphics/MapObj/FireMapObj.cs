/*
 * Places an animated fire sprite on a map tile. The constructor builds its own root at the tile, a
 * parent offset by fire_pos, and a textured plane under that parent. When the fire is on screen,
 * Update turns the parent toward the camera and steps the plane through a 30-frame texture strip.
 * Show, Hide and Dispose reach the root through _PlaneParent's transform parent.
 */
using OBTANEX.DGUI;
using UnityEngine;
using OBTANEX.Data;
using OBTANEX.Explore;
using OBTANEX.Lib;
using OBTANEX.Screens;

namespace OBTANEX.DGraphics.MapObj
{
    public class FireMapObj : MapObjBase
    {
        //アニメーションさせるタイルの数
        private const int uvAnimationTileX = 30; //横方向のコマ数
        private const int uvAnimationTileY = 1; //縦方向のコマ数

        //1秒あたりのコマ送り数
        private const float framesPerSecond = 20.0f;

        private GameObject _PlaneParent;
        private GameObject _Plane;

        public FireMapObj(GameObject parent, string name, int x, int y, int rot, Vector3 fire_pos, Vector3 fire_scale)
            : base(parent, name, x, y, rot)
        {
            // 根元
            GameObject go = new GameObject(name+"_"+x+"x"+y);
            go.transform.position = new Vector3(x, 0, y);
            go.transform.rotation = Quaternion.AngleAxis(rot, Vector3.up);
            go.transform.parent = parent.transform;

            // モデルの親
            _PlaneParent = new GameObject("parent");
            _PlaneParent.transform.parent = go.transform;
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
            // Queue 4000 draws the plane after Unity's geometry (2000) and transparent (3000)
            // queues.
            _Plane.renderer.material.renderQueue = 4000;
        }

        #region UPDATE/ DRAW
        public override void Update()
        {
            if (!DCamera.IsScreen(_PlaneParent.transform.position))
            {
                //カメラに写っていない
                return;
            }
            // Atan2 gives the camera's horizontal direction counter-clockwise from +X, and
            // negating it matches Unity's clockwise turn about Y. With the camera straight along
            // +X, Atan2 gives 0 and the parent is turned 90 degrees.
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
        public override void Show()
        {
            _PlaneParent.active = true;
            _PlaneParent.transform.parent.gameObject.active = true;
            _Plane.active = true;
            _Plane.renderer.enabled = true;
        }
        public override void Hide()
        {
            _PlaneParent.active = false;
            _PlaneParent.transform.parent.gameObject.active = false;
            _Plane.active = false;
            _Plane.renderer.enabled = false;
        }
        public override void Dispose()
        {
            base.Dispose();
            Object.Destroy(_PlaneParent.transform.parent.gameObject);
            _PlaneParent = null;
            _Plane = null;
        }
        #endregion
    }
}
