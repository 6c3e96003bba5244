/*
 * Shows the store's entry menu: a title and two buttons, deposit (ID 0) and eject (ID 1), each
 * opening StoreItemScreen in the matching mode, while the back button returns to HomeScreen.
 */
using System;
using UnityEngine;
using OBTANEX.DFont;
using OBTANEX.DGUI;
using OBTANEX.Lib;

namespace OBTANEX.Screens
{
	public class StoreScreen:MenuScreenBase
	{
		public StoreScreen():base(new string[]{MsgLib.get("store_item/deposit"),MsgLib.get("store_item/eject")},"store_back")
		{
			
			SpriteFont font = OBTANEX.Data.DataManager.GetFont(SpriteFont.Type.Multi_M);
			
			// The title is a plain text object with no click handler; only the menu buttons from
			// the base constructor react to input.
			_ImageObjController.Add(new TextObj(new Rect(390f,50f,150f,font.LineHeight),MsgLib.get("store_item/title"),font,Color.white,2000));
		}
		
		protected override void _item_bt_HoldDown(ImageObj sender)
		{
			switch(sender.ID)
			{
			// Holding the back button (-1) returns home, the same as clicking it.
			case -1:
				MainBehaviour.AddScreen(OBTANEX.Screens.ScreenBase.ScreenType.HomeScreen,GUIScreen.ScrollType.None);
				Hide(ScrollType.Right);
			break;
			}
		}
		
		protected override void _item_bt_Click(ImageObj sender)
		{
			base._item_bt_Click (sender);
			
			switch(sender.ID)
			{
			case -1:
				MainBehaviour.AddScreen(OBTANEX.Screens.ScreenBase.ScreenType.HomeScreen,GUIScreen.ScrollType.None);
				Hide(ScrollType.Right);
			break;
			
			case 0:
			case 1:
				// Type is set on the shared StoreItemScreen instance before AddScreen, because
				// that screen's Show picks its title and help text from it.
				StoreItemScreen scr = MainBehaviour.GetScreen(OBTANEX.Screens.ScreenBase.ScreenType.StoreItemScreen) as StoreItemScreen;
				if(sender.ID == 0)
				{
					scr.Type = StoreItemScreen.Types.Deposit;
				}
				else
				{
					scr.Type = StoreItemScreen.Types.Eject;
				}
				MainBehaviour.AddScreen(OBTANEX.Screens.ScreenBase.ScreenType.StoreItemScreen,GUIScreen.ScrollType.Left);
				Hide(ScrollType.None);
			break;
			}
		}
	}
}
