/*
 * Loader for the city. Start registers the city screen and runs its Init coroutine with this
 * loader, whose session fields the loading screen reads as progress. Complete runs when loading
 * ends and shows the city screen; Update keeps the base no-op.
 */
using OBTANEX.Data;
using OBTANEX.Screens.LoadScreenHelpers;
using UnityEngine;

namespace OBTANEX.Screens.LoadScreenHelpers
{
    public class CityLoaderInfo : LoaderInfo
    {
     
        private CityScreen _CityScreen;

        public CityLoaderInfo()
        {
           
        }

        public override void Start()
        {
            base.Start();
            _CityScreen = MainBehaviour.RegisterScreen(ScreenBase.ScreenType.CityScreen) as CityScreen;
           
            MainBehaviour.Singleton.StartCoroutine(_CityScreen.Init(this));
		}

        public override void Complete()
        {
        
            MainBehaviour.AddScreen(ScreenBase.ScreenType.CityScreen, GUIScreen.ScrollType.Fast);
        }

        public override void Dispose()
        {
            base.Dispose();
            _CityScreen = null;
        }
    }
}
