/*
 * Holds a display object and the string model key that goes with it, as a plain value pair;
 * copying the struct copies both references.
 */
using OBTANEX.Explore;

namespace OBTANEX.DGraphics {
    public struct AppendInfo {
        #region member variable

        public DisplayObject DisplayObject;
        public string ModelKey;

        #endregion member variable
        #region constructors

        public AppendInfo(DisplayObject dobj, string modelKey) {
            DisplayObject = dobj;
            ModelKey = modelKey;
        }

        #endregion constructors
    }
}
