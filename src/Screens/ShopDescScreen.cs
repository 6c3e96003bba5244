/*
 * Shows one shop item's details along with the player's gold and material counts, and runs the buy
 * or sell flow for that item. The caller sets Type, SelectItem and IsMaterial before Show builds
 * the text and labels the action button. For non-equipment, the button opens a quantity stepper;
 * for equipment, it goes straight to a confirm box. The message-box close handler dispatches on
 * box ID: 1000 performs the trade, 2000 returns to the list, and 3000 only closes. The buttons
 * stay mouse-disabled while a dialog is open.
 */
using OBTANEX.Data;
using OBTANEX.DFont;
using OBTANEX.DGUI;
using OBTANEX.Explore;
using OBTANEX.Lib;
using UnityEngine;

namespace OBTANEX.Screens
{/// <summary>
 /// アイテムと装備品の説明画面
 /// </summary>
	public class ShopDescScreen : DescScreenBase
	{

		//=========================================================================
		// 変数
		//=========================================================================
		private TextObj _Text;
		/// <summary>
		/// Buy or sell mode. It sets the button label, the prices shown, the stepper limit and what
		/// a confirmed trade does.
		/// </summary>
		public ShopScreen.Types Type;

		public Item SelectItem;
			/// <summary>
			/// 購入個数指定画面
			/// </summary>
		private NumericStepper _NumStep;
		/// <summary>
		/// 購入確認MsgBox
		/// </summary>
		private MessageBox _MessageBox;
		public AG04Lib.Equip EquipType;
		/// <summary>
		/// Quantity for the pending trade. The stepper sets it, and equipment always uses 1.
		/// </summary>
		private int _ItemNum;

		/// <summary>
		/// When set, the material counts are refreshed after a purchase.
		/// </summary>
		public bool IsMaterial;
		private TextObj _GoldTxt;
		/// <summary>
		/// Four count labels in a 2x2 grid, matched by index to AG04Lib.ItemMaterialKeyList.
		/// </summary>
		private TextObj[] _MatTxtList;

		//=========================================================================
		// 関数
		//=========================================================================

		public ShopDescScreen(): base(new string[1])
		{		
			SpriteFont descFont = DataManager.GetFont(SpriteFont.Type.Multi_M);
			SpriteFont goldFont = DataManager.GetFont(SpriteFont.Type.Multi_S2);
			_Text = _ImageObjController.Add(
				new TextObj(new Rect(385,20,550,50*12), descFont, Color.white, false, 2000)) as TextObj;
			
			_GoldTxt = _ImageObjController.Add(new TextObj(new Rect(50,400,270,goldFont.LineHeight),
				goldFont, Color.white, false, 2000)) as TextObj;
			_ImageObjController.Add(
				new ImageObj(0, new Rect(20, 400, 25, 24), DataManager.GetTexture("ico_gold"), null, 1000));
			//数入力ダイアログ
			_NumStep = new OBTANEX.DGUI.NumericStepper(_ImageObjController);
			_NumStep.Closed += _NumStep_Closed;
			//エラー出力用ダイアログ
			_MessageBox = new OBTANEX.DGUI.MessageBox(_ImageObjController,null);
			_MessageBox.Closed += _MessageBox_Closed;

			//材料リスト表示
			int offset = 140;
			// offset moves the whole material panel 140 units down from its base coordinates.
			ImageObj matBack = new ImageObj(0,new Rect(37,374 + offset,288,105),DataManager.GetTexture("mat_group"),null,1000);
			matBack.IsMouseEnabled = false;
			_ImageObjController.Add(matBack);
			_ImageObjController.Add(
				new TextObj(new Rect(50,325+offset,200,descFont.LineHeight),Lib.MsgLib.get("menu/material"),descFont,Color.white,2000)
			);
			_MatTxtList = new TextObj[]{
				new TextObj(new Rect(126,382+offset,45,descFont.LineHeight),descFont,Color.white,false,2000),
				new TextObj(new Rect(254,382+offset,45,descFont.LineHeight),descFont,Color.white,false,2000),
				new TextObj(new Rect(126,436+offset,45,descFont.LineHeight),descFont,Color.white,false,2000),
				new TextObj(new Rect(254,436+offset,45,descFont.LineHeight),descFont,Color.white,false,2000)
			};
			_ImageObjController.Add(_MatTxtList[0]);
			_ImageObjController.Add(_MatTxtList[1]);
			_ImageObjController.Add(_MatTxtList[2]);
			_ImageObjController.Add(_MatTxtList[3]);
		}

		public override void Show(GUIScreen.ScrollType scroll_type)
		{
			base.Show(scroll_type);
			_GoldTxt.SetText("\r"+DataManager.PlayerData.GetGold()+"G");
			if(Type == ShopScreen.Types.Buy){
				_Buttons[0].Label.SetText(MsgLib.get("shop/buy"));
			}else{
				_Buttons[0].Label.SetText(MsgLib.get("shop/sell"));
			}
			string str;
			if(Type == ShopScreen.Types.Buy){
				str = SelectItem.getName() + "\n" + SelectItem.getPrice() + "G\n";
			}else{
				// Sell mode shows both prices, buy then sell, e.g. 100G/50G.
				str = SelectItem.getName() + "\n" + SelectItem.getPrice() + "G/" + SelectItem.getSellPrice() + "G\n";
			}
			// Attack and defence lines appear only for equipment, and each only when it is
			// nonzero.
			if(SelectItem.eq_type != AG04Lib.Equip.NONE){
				str += "\n";
				if(SelectItem.getAtk() != 0){
					str += MsgLib.get("status/atk") + ":" + SelectItem.getAtk() + "\n"; 
				}
				if(SelectItem.getDef() != 0){
					str += MsgLib.get("status/def") + ":" + SelectItem.getDef() + "\n";
				}
			}
			
			str += SelectItem.getDescription();
			_Text.SetText(str);
			_RefreshMatLabel();
		}

		void _MessageBox_Closed(MessageBox.Buttons button)
		{
			// Closing any box re-enables the buttons. Paths that open another box disable them
			// again right after.
			_SetMouseEnabled(true);
			_IsButtonClick = false;
			switch(_MessageBox.ID)
			{
				case 1000:
					if(button == MessageBox.Buttons.Yes)
					{
						if(Type == ShopScreen.Types.Buy){
							// A probe clone with the requested count is checked first, so gold is
							// spent only if the inventory accepts the items. A second clone is the
							// one actually added.
							Item clone = SelectItem.clone(false,false);
							clone.stackNum = _ItemNum;
							if(DataManager.PlayerData.CheckAddItem(clone)){
								// The cost is unit price times quantity; for example, 3 at 50G
								// deducts 150G.
								DataManager.PlayerData.AddGold(-SelectItem.getPrice()*_ItemNum);
								SoundController.EffPlay("sys_gold");
								Item item = SelectItem.clone(false,false);
								item.stackNum = _ItemNum;
								DataManager.PlayerData.AddItem(item);
								_SetMouseEnabled(false);
								string text = "";
								// The quantity phrase is filled in only for counts other than one.
								if(_ItemNum != 1){
									text = MsgLib.get("shop/buy_after_num",null,null,_ItemNum.ToString());
								}
								_MessageBox.Show(2000, MsgLib.get("shop/buy_after",null,item.getName(),text), MessageBox.Buttons.OK);
								if(IsMaterial){
									_RefreshMatLabel();
								}
								_GoldTxt.SetText("\r"+DataManager.PlayerData.GetGold()+"G");
							}else{
								SoundController.EffPlay("sys_cancel");
								_MessageBox.Show(3000,MsgLib.get("shop/!move"),MessageBox.Buttons.OK);
								_SetMouseEnabled(false);
							}
						}else{
							// Selling credits sell price times quantity, removes that many items
							// and returns to the list without a follow-up box.
							DataManager.PlayerData.AddGold(SelectItem.getSellPrice()*_ItemNum);
							SoundController.EffPlay("sys_gold2");
							DataManager.PlayerData.SubItem(SelectItem,_ItemNum);

							MainBehaviour.AddScreen(ScreenBase.ScreenType.ShopListScreen, GUIScreen.ScrollType.None);
							Hide(GUIScreen.ScrollType.Right);
						}
					}
					break;
				// Box 2000 is the notice shown after a purchase; closing it returns to the shop
				// list.
				case 2000:
					MainBehaviour.AddScreen(ScreenBase.ScreenType.ShopListScreen, GUIScreen.ScrollType.None);
					Hide(GUIScreen.ScrollType.Right);
					_IsButtonClick = false;
					break;
				case 3000:
					break;
			}
		 }

		void _NumStep_Closed(bool is_ok, int value)
		{
			if(is_ok)
			{
				_ItemNum = value;
				// Only buying checks funds. A shortfall shows a box with ID 0, whose closing only
				// re-enables the buttons.
				if(Type == ShopScreen.Types.Buy && DataManager.PlayerData.GetGold() < SelectItem.getPrice()*_ItemNum)
				{
					SoundController.EffPlay("sys_cancel");
					_MessageBox.Show(0,MsgLib.get("shop/out_money"),MessageBox.Buttons.OK);
				}
				else
				{
					string msg = (Type == ShopScreen.Types.Buy)?(MsgLib.get("shop/buy/confirm", SelectItem.getName())):(MsgLib.get("shop/sell/confirm", SelectItem.getName()));
					_MessageBox.Show(1000, msg, MessageBox.Buttons.OKCancel);
				}
			}
			else
			{
				// Cancelling the stepper just restores the buttons.
				_SetMouseEnabled(true);
			}
			_IsButtonClick = false;
		}

		private void _SetMouseEnabled(bool flag){
			for(int i=0;i<_Buttons.Count;i++){
				_Buttons[i].IsMouseEnabled = flag;
			}
			_BackButton.IsMouseEnabled = flag;
		}

		private void _RefreshMatLabel(){
			for(int i=0;i<_MatTxtList.Length;i++){
				TextObj obj = _MatTxtList[i];
				string key = AG04Lib.ItemMaterialKeyList[i];
				// A material the player lacks shows as 0.
				if(DataManager.PlayerData.ContainsItem(key)){
					Item mat = DataManager.PlayerData.GetItem(key);
					obj.SetText(mat.stackNum.ToString());
				}else{
					obj.SetText("0");
				}
			}
		}

		protected override void _item_bt_HoldDown(ImageObj sender)
		{
			int id = sender.ID;
			switch(id)
			{
				// Holding the back button jumps straight to the shop top screen, while a click
				// goes back only to the list.
				case -1:
					MainBehaviour.AddScreen(ScreenType.ShopScreen, GUIScreen.ScrollType.None);
					Hide(GUIScreen.ScrollType.Right);
					break;
			}
		}

		protected override void _item_bt_Click(ImageObj sender)
		{
			base._item_bt_Click(sender);
			int id = sender.ID;
			switch(id)
			{
				case -1:
					//戻る
					MainBehaviour.AddScreen(ScreenType.ShopListScreen, GUIScreen.ScrollType.None);
					Hide(GUIScreen.ScrollType.Right);
					break;
				case 0:
					// Non-equipment items ask for a quantity; equipment trades one at a time.
					if(SelectItem.eq_type == AG04Lib.Equip.NONE)
					{
						//個数指定
						string message;
						int maxnum = 0;
						int value = 0;
						if(Type == ShopScreen.Types.Buy)
						{
							Item checkitem = DataManager.PlayerData.GetItem(SelectItem.id);
							int c_num = 0;
							if(checkitem != null)
								c_num = checkitem.stackNum;
							message = MsgLib.get("shop/buy/help2");
							// The buy limit is CounterStop.item_num minus the count already held;
							// for example, 99 with 90 held allows 9. The sell limit is the owned
							// stack.
							maxnum = CounterStop.item_num - c_num;
							value = SelectItem.getPrice();
						}
						else
						{
							message = MsgLib.get("shop/sell/help2");
							maxnum = SelectItem.stackNum;
							value = SelectItem.getSellPrice();
						}

						// A zero limit when buying shows box 3000. When selling, a zero limit only
						// logs an error.
						if(maxnum == 0){
							if(Type == ShopScreen.Types.Buy)
							{
								SoundController.EffPlay("sys_cancel");
								_MessageBox.Show(3000, MsgLib.get("shop/!move"), MessageBox.Buttons.OK, MessageBox.TextAlign.TOP|MessageBox.TextAlign.LEFT);
							}
							else
							{
								Debug.LogError("ShopListScreen.Sell NumStepper max が0になりました!");
							}
							// 実際にはこのルートにはこない
						}
						else
						{
							_NumStep.Show(message,1,1,maxnum,1,value,"shop/price");
						}
					}
					else
					{
						_ItemNum = 1;
						//１個だけ
						if(Type == ShopScreen.Types.Buy && DataManager.PlayerData.GetGold() < SelectItem.getPrice()*_ItemNum)
						{
							SoundController.EffPlay("sys_cancel");
							_MessageBox.Show(0,MsgLib.get("shop/out_money"),MessageBox.Buttons.OK);
						}
						else
						{
							string msg = (Type == ShopScreen.Types.Buy)?(MsgLib.get("shop/buy/confirm", SelectItem.getName())):(MsgLib.get("shop/sell/confirm",SelectItem.getName()));
							_MessageBox.Show(1000, msg, MessageBox.Buttons.OKCancel);
						}
					}
					// The buttons are disabled while the stepper or box is open; their close
					// handlers turn them back on.
					_SetMouseEnabled(false);
					_IsButtonClick = false;
					break;
			}
		}

		public override void UnRegisterScreen()
		{
			// Handlers are detached before the dialogs are disposed, so the dialogs no longer call
			// back into this screen.
			_NumStep.Closed -= _NumStep_Closed;
			_NumStep.Dispose();
			_NumStep = null;
			base.UnRegisterScreen();
			_Text = null;
			SelectItem = null;
			_MessageBox.Closed -= _MessageBox_Closed;
			_MessageBox.Dispose();
			_MessageBox = null;
			_GoldTxt = null;
			for(int i=0;i<_MatTxtList.Length;i++){
				_MatTxtList[i] = null;
			}
			_MatTxtList = null;
		}
	}
}
