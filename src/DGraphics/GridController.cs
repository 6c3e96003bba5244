/*
 * Spawns textured plane objects on grid tiles given as DPoints and files them under a string id,
 * so each group can be looked up and removed together. All planes are parented to one root object
 * made in the constructor. Clear and ClearAll destroy the planes and forget their ids. Destroy
 * removes the root, and the controller should not be used after that.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OBTANEX.DGraphics {
    public class GridController {
        private GameObject _Parent;
        private Dictionary<string, List<GameObject>> _List;

        public GridController() {
            _Parent = new GameObject("grid_controller");
            _List   = new Dictionary<string, List<GameObject>>();
        }

        public void Add(string id, List<DPoint> points, int renderQueue, Color color) {
            for(int i = 0; i < points.Count; i++) {
                var point = points[i];
                Add(id, point, renderQueue, color);
            }
        }
        public void Add(string id, DPoint point, int renderQueue, Color color) {
            GameObject obj = MonoBehaviour.Instantiate(Resources.Load("res/model/plane")) as GameObject;
            // Names the plane after its tile, so point (3, 5) gives "3x5".
            obj.name = point.X + "x" + point.Y;
            obj.renderer.material.shader      = Shader.Find("Transparent/Constant");
            obj.renderer.material.mainTexture = Resources.Load("res/trap_ui/grid") as Texture;
            obj.transform.position            = new Vector3(point.X, 0.01f, point.Y);
            obj.transform.parent              = _Parent.transform;
            obj.renderer.material.renderQueue = renderQueue;
            obj.renderer.material.color       = color;

            // Groups are created on first use; adding the same point twice under one id makes two
            // planes.
            if(!_List.ContainsKey(id)) {
                _List.Add(id, new List<GameObject>());
            }
            _List[id].Add(obj);
        }
        public void Clear(string id) {
            if(!_List.ContainsKey(id)) {
                return;
            }
            for (int i = 0; i < _List[id].Count; i++) {
                var obj = _List[id][i];
                MonoBehaviour.Destroy(obj);
            }
            _List[id].Clear();
            // Dropping the key makes IsGrid return false for this id, and a later Add starts a
            // fresh list.
            _List.Remove(id);
        }
        public void ClearAll() {
            // Keys are copied first because Clear removes entries, and changing the dictionary
            // while enumerating it would throw.
            var keys = new List<string>();
            foreach(var pair in _List) {
                keys.Add(pair.Key);
            }
            for (int i = 0; i < keys.Count; i++) {
                Clear(keys[i]);
            }
        }
        public bool IsGrid(string id, DPoint point) {
            if(!_List.ContainsKey(id)) {
                return false;
            }
            var list = _List[id];
            for (int i = 0; i < list.Count; i++) {
                var obj = list[i];
                // Converts each plane's position (X, 0.01, Y) back to a DPoint, so a match depends
                // on that conversion returning the point passed to Add.
                if(point == DPoint.ToPoint(obj.transform.position)) {
                    return true;
                }
            }
            return false;
        }

        public void Destroy() {
            // Destroying the root also destroys every child plane, so the lists only need to be
            // emptied.
            _List.Clear();
            MonoBehaviour.Destroy(_Parent);
            _Parent = null;
        }
    }
}
