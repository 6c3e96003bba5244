/*
 * Torch decoration: a FireMapObj with a fixed flame offset and scale, plus a torch model at the
 * base root with no local offset or rotation, so it shares the tile's position and rot.
 */
using OBTANEX.DGUI;
using UnityEngine;
using OBTANEX.Data;
using OBTANEX.Explore;
using OBTANEX.Lib;
using OBTANEX.Screens;

namespace OBTANEX.DGraphics.MapObj
{
    public class Torch : FireMapObj
    {
        /// <summary>
        /// Static and not readonly, so a change here affects every Torch built afterwards.
        /// </summary>
        private static Vector3 FIRE_POS = new Vector3(0, 0.95f, 0.46f);
        private static Vector3 FIRE_SCL = new Vector3(0.4f, 0.4f, 0.4f);

        public Torch(GameObject parent, int x, int y, int rot)
            : base(parent, "torch", x, y, rot, FIRE_POS, FIRE_SCL)
        {
            // 松明
            GameObject torch = Object.Instantiate(Resources.Load("res/model/map/torch")) as GameObject;
            torch.transform.parent = _Parent.transform;
            torch.transform.localPosition = Vector3.zero;
            torch.transform.localRotation = Quaternion.identity;
            torch.renderer.material.color = Color.white;
        }
    }
}
