/*
 * Lists the inventory's equipment items for one slot, EquipType, which EquipScreen sets before
 * opening this screen. Show rebuilds two parallel lists each time: the button labels and
 * _ItemList. Items currently equipped come first, marked "[E]", and the labels are then passed to
 * SetList. A click hands the matching item to EquipDescScreen through its SelectItem and opens it.
 * Back leads to EquipScreen, and holding back leads straight to EquipScreen.BackScreen.
 */
using System;
using System.Collections.Generic;
using OBTANEX.DGUI;
using UnityEngine;
using OBTANEX.Data;

namespace OBTANEX.Screens
{
    /// <summary>
    /// 装備リスト画面
    /// </summary>
    public class EquipListScreen : ListScreenBase 
    {
        /// <summary>
        /// Each name, including any "[E]" prefix, is trimmed by the font to this width.
        /// </summary>
        private const int LIST_LABEL_WIDTH = 375;    //リストラベルの横幅

        public Lib.AG04Lib.Equip EquipType;
        private TextObj _LeftLabel;
        /// <summary>
        /// Kept in the same order as the labels given to SetList, because a clicked button's ID is
        /// used directly as the index into this list.
        /// </summary>
        private List<Explore.Item> _ItemList;
		private TextObj _AtkTxt;
		private TextObj _DefTxt;

        public EquipListScreen():base()
        {
            int i = 0;
            DFont.SpriteFont default_font = DataManager.GetFont(DFont.SpriteFont.Type.Multi_M);
            // i starts at 0, so the slot label sits at y 230.
            this._LeftLabel = new TextObj(new Rect(50, 230 + (60 * i++), 200, default_font.LineHeight), default_font, Color.white, false, 2000);
            this._ImageObjController.Add(this._LeftLabel);

			this._AtkTxt = _ImageObjController.Add(new TextObj(new Rect(50f, 300f, 230f, default_font.LineHeight), default_font, Color.red, false, 2000)) as TextObj;
			this._DefTxt = _ImageObjController.Add(new TextObj(new Rect(50f, 340f, 230f, default_font.LineHeight), default_font, Color.green, false, 2000)) as TextObj;
        }

        public override void Show(GUIScreen.ScrollType scroll_type)
        {
            base.Show(scroll_type);
            DFont.SpriteFont default_font = Data.DataManager.GetFont(DFont.SpriteFont.Type.Multi_M);

            this._ItemList = new List<Explore.Item>();
            List<string> list_items = new List<string>();

            //装備品とそのリストを生成
            List<Explore.Item> equipeds = new List<Explore.Item>();
            // Non-equipment items and items for other slots are skipped.
            foreach (Explore.Item item in Data.DataManager.PlayerData.Items)
            {
                if (item.type != Explore.Item.ItemType.equip)
                    continue;

                if (item.eq_type == this.EquipType)
                {
                    if (Data.DataManager.PlayerData.Player.equip.ContainsValue(item))
                    {
                        // Equipped items are inserted at the front here and again below, and the
                        // two reversals keep them in inventory order. Example: equipped A then B
                        // gives equipeds [B, A], and the later inserts put A, B ahead of the rest.
                        equipeds.Insert(0, item);
                    }
                    else
                    {
                        list_items.Add(default_font.TrimString(item.getName(), LIST_LABEL_WIDTH));
                        this._ItemList.Add(item);
                    }
                }
            }

            for (int i = 0; i < equipeds.Count; i++)
            {
                Explore.Item item = equipeds[i];
                // Each label and its item are inserted at the same index so the two lists stay
                // aligned.
                list_items.Insert(0, default_font.TrimString("[E]" + item.getName(), LIST_LABEL_WIDTH));
                this._ItemList.Insert(0, item);
            }

            //リスト生成
            this.SetList(list_items, "list_bt_up", "list_bt_down");

            // Sets the slot name for the four Equip values; any other value leaves the previous
            // text.
            switch (this.EquipType)
            {
                case Lib.AG04Lib.Equip.weapon:
                    this._LeftLabel.SetText(Lib.MsgLib.get("equip/sword"));
                    break;
                case Lib.AG04Lib.Equip.body:
                    this._LeftLabel.SetText(Lib.MsgLib.get("equip/armor"));
                    break;
                case Lib.AG04Lib.Equip.arm:
                    this._LeftLabel.SetText(Lib.MsgLib.get("equip/arm"));
                    break;
                case Lib.AG04Lib.Equip.amulet:
                    this._LeftLabel.SetText(Lib.MsgLib.get("equip/amulet"));
                    break;
            }


			Explore.Chr player = Data.DataManager.PlayerData.Player;
			// Player totals are refreshed on every Show, so they reflect any change made on
			// EquipDescScreen.
			_AtkTxt.SetText(Lib.MsgLib.get("status/atk") + "\r" + player.getAtk());
			_DefTxt.SetText(Lib.MsgLib.get("status/def") + "\r" + player.getDef());
        }

        #region ボタン処理

        protected override void _item_bt_HoldDown(ImageObj sender)
        {
            switch (sender.ID)
            {
                case -1:
                    MainBehaviour.AddScreen(((EquipScreen)MainBehaviour.GetScreen(ScreenType.EquipScreen)).BackScreen);
                    this.Hide(GUIScreen.ScrollType.Right);
                    break;
            }
        }

        protected override void _item_bt_Click(ImageObj sender)
        {
            base._item_bt_Click(sender);
            switch (sender.ID)
            {
                case -1:
                    MainBehaviour.AddScreen(ScreenType.EquipScreen);
                    this.Hide(GUIScreen.ScrollType.Right);
                    break;

                // For an item button, SelectItem is set before AddScreen so the description
                // screen's Show finds it.
                default:
                    Explore.Item item = this._ItemList[sender.ID];
                    EquipDescScreen eds = MainBehaviour.GetScreen(ScreenType.EquipDescScreen) as EquipDescScreen;
                    eds.SelectItem = item;
                    MainBehaviour.AddScreen(ScreenType.EquipDescScreen, GUIScreen.ScrollType.Left);
                    this.Hide();
                    break;

            }
        }

        #endregion
        public override void UnRegisterScreen()
        {
            base.UnRegisterScreen();
            this._LeftLabel = null;
            // _ItemList is null until the first Show runs, hence the check.
            if (this._ItemList != null){
                this._ItemList.Clear();
            }
            this._ItemList = null;
            this._AtkTxt = null;
            this._DefTxt = null;
        }
    }
}
