/*
 * Base loader whose steps do nothing. SessionIndex over SessionCount gives the progress fraction,
 * and the loading screen finishes when the two become equal.
 */
using UnityEngine;

namespace OBTANEX.Screens.LoadScreenHelpers
{
    public class LoaderInfo
    {
        public int SessionIndex = 0;
        public int SessionCount = 1;

        public LoaderInfo()
        {
        
        }

        public virtual void Start()
        {
           
        }

        public virtual void Complete()
        {
           
        }

        public virtual void Update()
        {
          
        }

        public virtual void Dispose()
        {
          
        }
    }
}
