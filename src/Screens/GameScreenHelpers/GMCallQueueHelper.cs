/*
 * Forwards each GMCallQueue straight to the GameScreen given at construction through QueueProc,
 * with no buffering here.
 */
using UnityEngine;

namespace OBTANEX.Screens.GameScreenHelpers{
	/// <summary>
	/// GameScreen操作用キュー
	/// </summary>
	public class GMCallQueueHelper{
		GameScreen _GameScreen;

		public GMCallQueueHelper(GameScreen game_screen){
			_GameScreen = game_screen;
		}
		
		public void Add(GMCallQueue queue){
			_GameScreen.QueueProc( queue );
		}
		
		public void Dispose(){
		}
	}
}
