/*
 * Lists the items held in the player's store for one category and moves the chosen item back into
 * the player's inventory. EquipType must be set before Show, which labels the screen with the
 * category name and calls _RefreshList to rebuild both the button labels and _ItemList from
 * PlayerData.StoreItems. Clicking a stack of more than one opens the numeric stepper, and the move
 * finishes in _NumStep_Closed; a single item moves at once. While the stepper or the
 * full-inventory message box is up, the screen's buttons stay disabled until the matching close
 * handler turns them back on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using OBTANEX.DGUI;
using OBTANEX.DFont;
using OBTANEX.Explore;
using OBTANEX.Data;
using OBTANEX.Lib;

using OBTANEX;

namespace OBTANEX.Screens
{
	class StoreItemVaultScreen:ListScreenBase
	{
		public AG04Lib.Equip EquipType;
		private List<Item> _ItemList;
		private TextObj _LeftLabel;
		private NumericStepper _NumStep;
		private Item _SelectItem;
		
		private MessageBox _MessageBox;
		
		private ImageObj _GoItemBoxBt;
		
		public StoreItemVaultScreen()
		{
			SpriteFont font = OBTANEX.Data.DataManager.GetFont(SpriteFont.Type.Multi_M);
			
			_LeftLabel = _ImageObjController.Add(new TextObj(new Rect(20f,360f,300f,font.LineHeight*3),font,Color.white,false,2000)) as TextObj;
			
			// ID -2 keeps this button apart from the back button (-1) and from the non-negative
			// IDs that the default click case reads as _ItemList indexes.
			_GoItemBoxBt = new ImageObj(-2,new Rect(10,184f,328,122),Data.DataManager.GetTexture("bt_up"),Data.DataManager.GetTexture("bt_down"));
			_GoItemBoxBt.Click += new ImageObj.MouseEventHandler(_item_bt_Click);
			_ImageObjController.Add(_GoItemBoxBt);
			
			_GoItemBoxBt.Label = _ImageObjController.Add(new TextObj(new Rect(40f,230f,300f,font.LineHeight),MsgLib.get("store_item/go_item_list"),font,Color.white,2000)) as TextObj;
			
			_NumStep = new NumericStepper(_ImageObjController);
			_NumStep.Closed += new NumericStepper.ClosedEventHandler(_NumStep_Closed);
			
			_MessageBox = new MessageBox(_ImageObjController);
			_MessageBox.Click += new MessageBox.MouseEventHandler(_MessageBox_Click);
		}

		private void _MessageBox_Click (MessageBox.Buttons button)
		{
			_SetMouseEnabled(true);
			_IsButtonClick = false;
		}
		
		void _NumStep_Closed (bool is_ok, int value)
		{
			if(is_ok)
			{
				// A clone carrying only the chosen count is checked, so the room test covers the
				// amount being moved rather than the whole stack; MoveStoreItem still takes the
				// original _SelectItem.
				Item item = _SelectItem.clone();
				item.stackNum = value;
				if(OBTANEX.Data.DataManager.PlayerData.CheckAddItem(item))
				{
					SoundController.EffPlay("sys_select5");
					OBTANEX.Data.DataManager.PlayerData.MoveStoreItem(_SelectItem,true,value);
					
					_RefreshList();
				}
				else
				{
					SoundController.EffPlay("sys_cancel");
					_MessageBox.Show(1000,MsgLib.get("store_item/!move2"),MessageBox.Buttons.OK,MessageBox.TextAlign.LEFT | MessageBox.TextAlign.TOP,true,true);
					_IsButtonClick = false;
					// Returning here leaves the buttons disabled; _MessageBox_Click turns them
					// back on when the message is dismissed.
					return;
				}
			}
			
			_SetMouseEnabled(true);
			_IsButtonClick = false;
		}
		
		private void _SetMouseEnabled(bool flag)
		{
			for(int i=0;i<_UIObjs.Count;i++)
			{
				UIObj obj = _UIObjs[i];
				if(obj is ImageObj)
				{
					ImageObj img = obj as ImageObj;
					img.IsMouseEnabled = flag;
				}
			}
			_GoItemBoxBt.IsMouseEnabled = flag;
			_BackButton.IsMouseEnabled = flag;
		}
		
		public override void Show (ScrollType scroll_type)
		{
			base.Show (scroll_type);
			string equip_name=null;
			switch(EquipType)
			{
			case AG04Lib.Equip.none:
				equip_name = MsgLib.get("menu/item");
			break;
			case AG04Lib.Equip.weapon:
				equip_name = MsgLib.get("equip/sword");
			break;
			case AG04Lib.Equip.body:
				equip_name = MsgLib.get("equip/armor");
			break;
			case AG04Lib.Equip.arm:
				equip_name = MsgLib.get("equip/arm");
			break;
			case AG04Lib.Equip.amulet:
				equip_name = MsgLib.get("equip/amulet");
			break;
			}
			
			// An EquipType outside the five cases leaves equip_name null, and the concatenation
			// then starts the label with just the newline.
			_LeftLabel.SetText(equip_name+"\n"+MsgLib.get("store_item/help3"));
			
			_RefreshList();
		}
		
		private void _RefreshList()
		{
			SpriteFont font = OBTANEX.Data.DataManager.GetFont(SpriteFont.Type.Multi_M);
			List<string> strs= new List<string>();
			// A new list on each call keeps _ItemList in the same order as strs, so a row's index
			// still finds its item after a move.
			_ItemList = new List<Item>();
			
			OBTANEX.Data.DataManager.PlayerData.SortItemList(OBTANEX.Data.DataManager.PlayerData.StoreItems);
			
			foreach(Item item in OBTANEX.Data.DataManager.PlayerData.StoreItems)
			{
				// Entries with these ids and equipped items are never listed, whatever the
				// category.
				if(item.id == "mat1" || item.id == "mat2" || item.id == "mat3" || item.id == "mat4" || item.id == "gold")
				{
					continue;
				}
				if(item.isEquiped)
				{
					continue;
				}
				if(EquipType == AG04Lib.Equip.none)
				{
					if(item.eq_type == AG04Lib.Equip.none)
					{
						// Plain items show a trimmed name and a count; a stack of 3 shows as the
						// name followed by " x 3". Equipment rows show only the untrimmed name.
						strs.Add(font.TrimString(item.getName(),LIST_LABEL_WIDTH)+" x "+item.stackNum);
						_ItemList.Add(item);
					}
				}
				else
				{
					if(item.eq_type == EquipType)
					{
						strs.Add(item.getName());
						_ItemList.Add(item);
					}
				}
			}
			SetList(strs,"list_bt_up","list_bt_down",0);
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
			switch(sender.ID)
			{
			case -1:
				MainBehaviour.AddScreen(OBTANEX.Screens.ScreenBase.ScreenType.StoreItemScreen,GUIScreen.ScrollType.None);
				Hide(ScrollType.Right);
			break;
			// Sets StoreItemScreen to Deposit and passes the current category to the list screen
			// before showing it, so the player moves from taking out to putting in for the same
			// category.
			case -2:
				(MainBehaviour.GetScreen(OBTANEX.Screens.ScreenBase.ScreenType.StoreItemScreen) as StoreItemScreen).Type = StoreItemScreen.Types.Deposit;

				StoreItemListScreen scr = MainBehaviour.GetScreen(OBTANEX.Screens.ScreenBase.ScreenType.StoreItemListScreen) as StoreItemListScreen;
				scr.EquipType = EquipType;
				MainBehaviour.AddScreen(OBTANEX.Screens.ScreenBase.ScreenType.StoreItemListScreen,GUIScreen.ScrollType.Left);
				Hide(ScrollType.None);
			break;
			default:
				// sender.ID is read as an index into _ItemList, which relies on row IDs following
				// the order of the labels passed to SetList.
				_SelectItem = _ItemList[sender.ID];
				if(_SelectItem.stackNum != 1)
				{
					_NumStep.Show(MsgLib.get("store_item/help5"),1,1,_SelectItem.stackNum,1);
					_SetMouseEnabled(false);
				}
				else
				{
					// This branch runs only when stackNum is 1, so no count is asked for; the
					// check and the move use the item itself.
					if(OBTANEX.Data.DataManager.PlayerData.CheckAddItem(_SelectItem))
					{
						SoundController.EffPlay("sys_select5");
						OBTANEX.Data.DataManager.PlayerData.MoveStoreItem(_SelectItem,true,_SelectItem.stackNum);
						_RefreshList();
					}
					else
					{
						SoundController.EffPlay("sys_cancel");
						_MessageBox.Show(1000,MsgLib.get("store_item/!move2"),MessageBox.Buttons.OK,MessageBox.TextAlign.LEFT | MessageBox.TextAlign.TOP,true,true);
						_SetMouseEnabled(false);
					}
				}
				_IsButtonClick = false;
			break;
			}
		}

		public override void UnRegisterScreen ()
		{
			// Handlers are detached before Dispose. Using -= with a new delegate for the same
			// method and target removes the one added in the constructor.
			_NumStep.Closed -= new NumericStepper.ClosedEventHandler(_NumStep_Closed);
			_NumStep.Dispose();
			_NumStep = null;
						
			base.UnRegisterScreen ();
			if(_ItemList != null)
			{
				_ItemList.Clear();
			}
			_LeftLabel = null;
			_SelectItem = null;
			
			_MessageBox.Click -= new MessageBox.MouseEventHandler(_MessageBox_Click);
			_MessageBox.Dispose();
			_MessageBox = null;
			
			_GoItemBoxBt = null;
		}
	}
}
