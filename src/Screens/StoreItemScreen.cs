/*
 * Shows the store's category picker: five buttons, one per category (plain items, then weapon,
 * body, arm and amulet equipment), under a title and help text that depend on whether the screen
 * is in Deposit or Eject mode. The mode is set through the public Type field before the screen is
 * added, and Show reads it each time the screen appears. A category click hands the matching
 * AG04Lib.Equip value to the list screen for deposit or to the vault screen for eject, then hides
 * this screen. The back button (ID -1) returns to StoreScreen.
 */
using System;
using UnityEngine;
using OBTANEX.DGUI;
using OBTANEX.DFont;
using OBTANEX.Lib;

namespace OBTANEX.Screens
{
	public class StoreItemScreen: GUIScreen
	{
		public enum Types
		{
			Deposit,
			Eject,
		}
		
		public StoreItemScreen.Types Type = Types.Deposit;
		private const int BT_PADDING = 85;
		/// <summary>
		/// Indexed by button ID, so its order must match the button labels built in the
		/// constructor: ID 0 is plain items (Equip.none) and ID 4 is amulet.
		/// </summary>
		private AG04Lib.Equip[] _Equips = new AG04Lib.Equip[]{AG04Lib.Equip.none,AG04Lib.Equip.weapon,AG04Lib.Equip.body,AG04Lib.Equip.arm,AG04Lib.Equip.amulet};
		private TextObj _TitleTxt;
		private TextObj _DescTxt;
		
		public StoreItemScreen():base("list_back",true)
		{
			SpriteFont font = OBTANEX.Data.DataManager.GetFont(SpriteFont.Type.Multi_M);
			
			ImageObj img = new ImageObj(0,new Rect(521f,34f,243f,158f),Data.DataManager.GetTexture("store_item_img"),null);
			_ImageObjController.Add(img);
			
			_TitleTxt = _ImageObjController.Add(new TextObj(new Rect(521f+39,80f,200f,font.LineHeight),font,Color.yellow,false,3000)) as TextObj;
			_DescTxt = _ImageObjController.Add(new TextObj(new Rect(15f,200f,340f,font.LineHeight*2),font,Color.white,false,3000)) as TextObj;
			
			Texture bt_up;
			Texture bt_down;
			
			ImageObj ico = new ImageObj(0,new Rect(398f,215f,25f,24f),OBTANEX.Data.DataManager.GetTexture("ico_item"),null,2000);
			// The icons are decoration only; turning off their mouse input keeps them from taking
			// events over the button rows they sit on.
			ico.IsMouseEnabled = false;
			_ImageObjController.Add(ico);
			
			ico = new ImageObj(0,new Rect(400f,300f,20f,28f),OBTANEX.Data.DataManager.GetTexture("ico_sword"),null,2000);
			ico.IsMouseEnabled = false;
			_ImageObjController.Add(ico);
			
			ico = new ImageObj(0,new Rect(398f,385f,30f,29f),OBTANEX.Data.DataManager.GetTexture("ico_armor"),null,2000);
			ico.IsMouseEnabled = false;
			_ImageObjController.Add(ico);
			
			ico = new ImageObj(0,new Rect(398f,473f,33f,30f),OBTANEX.Data.DataManager.GetTexture("ico_arm"),null,2000);
			ico.IsMouseEnabled = false;
			_ImageObjController.Add(ico);
			
			ico = new ImageObj(0,new Rect(398f,555f,30f,32f),OBTANEX.Data.DataManager.GetTexture("ico_amulet"),null,2000);
			ico.IsMouseEnabled = false;
			_ImageObjController.Add(ico);
			
			string[] list = new string[]{MsgLib.get("menu/item"),MsgLib.get("equip/sword"),MsgLib.get("equip/armor"),MsgLib.get("equip/arm"),MsgLib.get("equip/amulet")};
			
			// Each button's ID is its loop index, which _item_bt_Click uses to pick from _Equips.
			// Rows step down by BT_PADDING, so row 2 sits at y 192+85*2 = 362 and its label at
			// 380.
			for(int i=0;i<5;i++)
			{
				bt_up = OBTANEX.Data.DataManager.GetTexture("list_bt_up");
				bt_down = OBTANEX.Data.DataManager.GetTexture("list_bt_down");
				
				ImageObj btn = new ImageObj(i,new Rect(385f,192f+BT_PADDING*i,553,70),bt_up,bt_down);
				btn.Click += new ImageObj.MouseEventHandler(_item_bt_Click);
				_ImageObjController.Add(btn);
				
				btn.Label = new TextObj(new Rect(435f,210f+BT_PADDING*i,300,font.LineHeight),list[i],font,Color.white,3000);
				_ImageObjController.Add(btn.Label);
			}
		}
		
		public override void Show(ScrollType scroll_type)
		{
			base.Show (scroll_type);
			
			string title;
			string txt;
			// Only Deposit gets the deposit texts; any other Type value falls into the eject
			// branch.
			if(Type == Types.Deposit)
			{
				title = MsgLib.get("store_item/deposit");
				txt = MsgLib.get("store_item/help1");
			}
			else
			{
				title = MsgLib.get("store_item/eject");
				txt = MsgLib.get("store_item/help6");
			}
			_TitleTxt.SetText(title);
			_DescTxt.SetText(txt);
		}
		
		protected override void _item_bt_HoldDown(ImageObj sender)
		{
			int id = sender.ID;
			switch(id)
			{
			case -1:
				MainBehaviour.AddScreen(OBTANEX.Screens.ScreenBase.ScreenType.StoreScreen,GUIScreen.ScrollType.None);
				Hide(ScrollType.Right);
			break;
			}
		}
		protected override void _item_bt_Click(ImageObj sender)
		{
			base._item_bt_Click(sender);
			
			OBTANEX.Screens.ScreenBase screen;
			OBTANEX.Screens.ScreenBase.ScreenType type;
			
			int id = sender.ID;
			switch(id)
			{
			case -1:
				MainBehaviour.AddScreen(OBTANEX.Screens.ScreenBase.ScreenType.StoreScreen,GUIScreen.ScrollType.None);
				Hide(ScrollType.Right);
			break;
			// The target screen is fetched and given the category before AddScreen, so its own
			// Show sees the new EquipType when it builds its list.
			default:
				if(Type == Types.Deposit)
				{
					type = OBTANEX.Screens.ScreenBase.ScreenType.StoreItemListScreen;
					screen = MainBehaviour.GetScreen(type);
					(screen as StoreItemListScreen).EquipType = _Equips[sender.ID];
				}
				else
				{
					type = OBTANEX.Screens.ScreenBase.ScreenType.StoreItemVaultScreen;
					screen = MainBehaviour.GetScreen(type);
					(screen as StoreItemVaultScreen).EquipType = _Equips[sender.ID];
				}
				MainBehaviour.AddScreen(type,GUIScreen.ScrollType.Left);
				Hide(ScrollType.None);
			break;
			}
		}
		
		public override void UnRegisterScreen ()
		{
			base.UnRegisterScreen ();
			_Equips = null;
			_TitleTxt = null;
			_DescTxt = null;
		}
	}
}
