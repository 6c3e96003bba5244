/*
 * Groups a list of effect queues under a single type, either Action or Append.
 */
using System.Collections.Generic;

using OBTANEX.DGraphics.Queue.Effect;

namespace OBTANEX.DGraphics {
    public class EffectSet {
        #region member variable

        public EffectSet.Types Type;
        public List<EffectQueue> Effects;

        #endregion member variable
        #region constructors

        public EffectSet(EffectSet.Types type, List<EffectQueue> effects) {
            Type = type;
            Effects = effects;
        }

        #endregion constructors
        #region member method

        /// <summary>
        /// Empties the list before dropping it, so any other holder of the same list sees it empty
        /// too; a second call throws because Effects is then null.
        /// </summary>
        public void Dispose() {
            Effects.Clear();
            Effects = null;
        }

        #endregion member method
        #region enum

        public enum Types {
            Action,
            Append
        }

        #endregion enum
    }
}
