/*
 * Loader for a floor change. Start hands itself to the already registered game screen's
 * ChangeFloor coroutine. Complete and Update do nothing, and this class never changes the session
 * fields that report progress.
 */
using OBTANEX.Data;
using UnityEngine;
namespace OBTANEX.Screens.LoadScreenHelpers
{
    class ChangeFloorLoaderInfo : LoaderInfo
    {
        public ChangeFloorLoaderInfo()
        {
        }

        public override void Start()
        {
            base.Start();
            GameScreen scr = MainBehaviour.GetScreen(ScreenBase.ScreenType.GameScreen) as GameScreen;
            MainBehaviour.Singleton.StartCoroutine(scr.ChangeFloor(this));
        }

        public override void Complete()
        {
        }

        public override void Update()
        {
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
