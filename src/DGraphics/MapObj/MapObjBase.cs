/*
 * Base for map decorations. The constructor records the tile in Pos and creates a root GameObject
 * at world (x, 0, y) under parent, turned rot degrees about Y; for name "torch", x 3 and y 5 the
 * root is named "torch_3x5".
 */
using OBTANEX.DGUI;
using UnityEngine;
using OBTANEX.Data;
using OBTANEX.Explore;
using OBTANEX.Lib;
using OBTANEX.Screens;

namespace OBTANEX.DGraphics.MapObj
{
    public class MapObjBase
    {
        protected GameObject _Parent;
        public DPoint Pos;

        public MapObjBase(GameObject parent, string name, int x, int y, float rot)
        {
            Pos = new DPoint(x, y);
            _Parent = new GameObject(name+"_"+x+"x"+y);
            _Parent.transform.position = new Vector3(x, 0, y);
            _Parent.transform.rotation = Quaternion.AngleAxis(rot, Vector3.up);
            _Parent.transform.parent = parent.transform;
        }

        #region UPDATE/DRAW
        public virtual void Update()
        {
        }

        public virtual void Show()
        {

        }
        public virtual void Hide()
        {

        }
        public GameObject GameObject { get{return _Parent;}}
        #endregion

        /// <summary>
        /// Only drops the reference; the root stays in the scene unless an override destroys it.
        /// </summary>
        public virtual void Dispose()
        {
            _Parent = null;
        }
    }
}
