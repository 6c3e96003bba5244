/*
 * Loader for entering the game. Start registers a game screen and runs its Init coroutine with
 * this loader. Complete and Update do nothing, so the switch to the game screen is left outside
 * this class.
 */
using OBTANEX.Data;
using UnityEngine;

namespace OBTANEX.Screens.LoadScreenHelpers
{
    public class GameLoaderInfo : LoaderInfo
    {
        private GameScreen _GameScreen;

        public GameLoaderInfo()
        {
       
        }
		

		public override void Start()
        {
            base.Start();
            _GameScreen = MainBehaviour.RegisterScreen(ScreenBase.ScreenType.GameScreen) as GameScreen;
            MainBehaviour.Singleton.StartCoroutine(_GameScreen.Init(this));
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
            _GameScreen = null;
        }
    }
}
