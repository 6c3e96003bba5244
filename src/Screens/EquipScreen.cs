/*
 * Shows the player's four equipment slots as rows: each equipped item's name, its non-zero attack
 * and defence, and its attribute icons, plus the player's attack and defence totals. The
 * constructor builds all fixed parts once; Show refreshes the per-slot text and rebuilds the icons
 * from the player's equip dictionary. Row index i links _Equips, _Buttons and _DescTxtList. It is
 * also the button ID, so a click tells EquipListScreen which slot to list. BackScreen is where
 * this screen and the list and description screens after it return; EquipDescScreen also uses it
 * for its caption colour and final destination.
 */
using System;
using System.Collections.Generic;
using OBTANEX.DGUI;
using UnityEngine;
using OBTANEX.Data;

namespace OBTANEX.Screens
{
    /// <summary>
    /// 装備画面
    /// </summary>
    public class EquipScreen : GUIScreen 
    {
        /// <summary>
        /// Vertical stride between slot rows; each element sits at a fixed offset plus BT_PADDING
        /// times the row index. For example, row 2's hit area starts at y 312 and its visible
        /// button at y 360.
        /// </summary>
        private const int BT_PADDING = 156;

        #region フィールド
        
        //選択肢のテキスト
        private List<ImageObj> _Buttons;
        //説明のテキスト
        private List<TextObj> _DescTxtList;
        //属性アイコンのリスト
        private List<ImageObj> _AttrIconList;

		//攻撃力
        private TextObj _AtkTxt;
		//防御力
        private TextObj _DefTxt;

        /// <summary>
        /// Row order of the slots: row i, button ID i, _Buttons[i] and _DescTxtList[i] all refer to
        /// _Equips[i].
        /// </summary>
        private Lib.AG04Lib.Equip[] _Equips = new Lib.AG04Lib.Equip[]{
            Lib.AG04Lib.Equip.weapon,
            Lib.AG04Lib.Equip.body,
            Lib.AG04Lib.Equip.arm,
            Lib.AG04Lib.Equip.amulet,
        };
        /// <summary>
        /// Screen to return to when leaving the equipment chain.
        /// </summary>
        public ScreenType BackScreen;

        public EquipScreen()
            : base("list_back", true)
        {
            var default_font = DataManager.GetFont(DFont.SpriteFont.Type.Multi_M);
            _ImageObjController.Add(new TextObj(new Rect(50f, 230f, 180, default_font.LineHeight), Lib.MsgLib.get("menu/equip"), default_font, Color.white, 2000));

			this._AtkTxt = _ImageObjController.Add(new TextObj(new Rect(50f, 300f, 230f, default_font.LineHeight), default_font, Color.red, false, 2000)) as TextObj;
	        this._DefTxt = _ImageObjController.Add(new TextObj(new Rect(50f, 340f, 230f, default_font.LineHeight), default_font, Color.green, false, 2000)) as TextObj;

            // Slot icons are decoration only and take no mouse input.
            ImageObj sword_ico = new ImageObj(0, new Rect(398, 15, 20, 28), DataManager.GetTexture("ico_sword"), null, 1000);
            sword_ico.IsMouseEnabled = false;
            this._ImageObjController.Add(sword_ico);

            ImageObj armor_ico = new ImageObj(0, new Rect(395, 170, 30, 29), DataManager.GetTexture("ico_armor"), null, 1000);
            armor_ico.IsMouseEnabled = false;
            this._ImageObjController.Add(armor_ico);

            ImageObj arm_ico = new ImageObj(0, new Rect(393, 325, 33, 30), DataManager.GetTexture("ico_arm"), null, 1000);
            arm_ico.IsMouseEnabled = false;
            this._ImageObjController.Add(arm_ico);

            ImageObj amulet_ico = new ImageObj(0, new Rect(398, 478, 30, 32), DataManager.GetTexture("ico_amulet"), null, 1000);
            amulet_ico.IsMouseEnabled = false;
            this._ImageObjController.Add(amulet_ico);

            this._Buttons = new List<ImageObj>();
            // Four rows, matching _Equips and the four description labels that Show indexes in
            // step with it.
            for (int i = 0; i < 4; i++)
            {
                // An invisible hit area (alpha 0), 50 px high at the top of the row, sends the
                // same ID to the click handler, so the slot name area is clickable too.
                ImageObj bt = _ImageObjController.Add(new ImageObj(i, new Rect(385, 0 + (BT_PADDING * i), 553,  50), DataManager.GetTexture("blank_orange"), null, 1000)) as ImageObj;
                bt.Click += new ImageObj.MouseEventHandler(this._item_bt_Click);
                bt.Color.a = 0;

                Texture btUpImg = DataManager.GetTexture("list_bt_up");
                Texture btDownImg = DataManager.GetTexture("list_bt_down");
                // The visible button sits below the hit area; only this button is kept in
                // _Buttons, and its Label shows the equipped item's name.
                ImageObj button = new ImageObj(i, new Rect(385, 48 + (BT_PADDING * i), 553, 70), btUpImg, btDownImg, 1000);
                button.Click += new ImageObj.MouseEventHandler(this._item_bt_Click);
                this._ImageObjController.Add(button);
                
                button.Label = new TextObj(new Rect(410, 68 + (BT_PADDING * i), 500, default_font.LineHeight), default_font, Color.white, false, 3000);
                this._ImageObjController.Add(button.Label);
                this._Buttons.Add(button);
            }

            int t = 0;

            // Slot names are drawn in orange at x 430, one per row.
            Color labelColor = new Color(1.0f, 0.68f, 0.0f);
            this._ImageObjController.Add(new TextObj(new Rect(430f, 8f + BT_PADDING * t++, 150f, default_font.LineHeight), Lib.MsgLib.get("equip/sword"), default_font, labelColor, 3000));
            this._ImageObjController.Add(new TextObj(new Rect(430f, 8 + BT_PADDING * t++, 150f, default_font.LineHeight), Lib.MsgLib.get("equip/armor"), default_font, labelColor, 3000));
            this._ImageObjController.Add(new TextObj(new Rect(430f, 8 + BT_PADDING * t++, 150f, default_font.LineHeight), Lib.MsgLib.get("equip/arm"), default_font, labelColor, 3000));
            this._ImageObjController.Add(new TextObj(new Rect(430f, 8 + BT_PADDING * t++, 150f, default_font.LineHeight), Lib.MsgLib.get("equip/amulet"), default_font, labelColor, 3000));

            this._DescTxtList = new List<TextObj>();
            int d = 0;

            Color descColor = Color.white;
            // Per-row stat text sits at x 590 on the same line as the slot name and is filled by
            // _GetDesc.
            this._DescTxtList.Add(this._ImageObjController.Add(new TextObj(new Rect(590, 8f + BT_PADDING * d++, 300, default_font.LineHeight), default_font, descColor, false, 3000)) as TextObj);
            this._DescTxtList.Add(this._ImageObjController.Add(new TextObj(new Rect(590, 8 + BT_PADDING * d++, 300, default_font.LineHeight), default_font, descColor, false, 3000)) as TextObj);
            this._DescTxtList.Add(this._ImageObjController.Add(new TextObj(new Rect(590, 8 + BT_PADDING * d++, 300, default_font.LineHeight), default_font, descColor, false, 3000)) as TextObj);
            this._DescTxtList.Add(this._ImageObjController.Add(new TextObj(new Rect(590, 8 + BT_PADDING * d++, 300, default_font.LineHeight), default_font, descColor, false, 3000)) as TextObj);
            this._AttrIconList = new List<ImageObj>();
        }

        #endregion

        public override void Show(GUIScreen.ScrollType scroll_type)
        {
            base.Show(scroll_type);
            // Icons from the previous Show are removed and disposed before new ones are made.
            for (int i = 0; i < this._AttrIconList.Count; i++)
            {
                ImageObj io = this._AttrIconList[i];
                this._ImageObjController.Remove(io);
                io.Dispose();
            }
            this._AttrIconList.Clear();

            Explore.Chr player = DataManager.PlayerData.Player;
            for (int i = 0; i < this._Equips.Length; i++)
            {
                Lib.AG04Lib.Equip eq_type = this._Equips[i];
                ImageObj button = this._Buttons[i];
                TextObj descLabel = this._DescTxtList[i];
                // A slot missing from the dictionary counts as empty.
                if (player.equip.ContainsKey(eq_type))
                {
                    Explore.Item item = player.equip[eq_type];
                    button.Label.SetText(item.getName());
                    button.Label.Color = Color.white;
                    descLabel.SetText(this._GetDesc(item));

                    // Icons here run right to left from x 884, stepping 47 px each, on the row's
                    // lower line at y 122 plus the row offset; x and the flag restart for every
                    // row.
                    int x = 884;
                    int size = 46;

                    bool placeAtkAttrFlag = false;

                    if (item.enchant != null)
                    {
                        foreach (Explore.ItemEnchant ie in item.enchant)
                        {
                            if (ie.type == Explore.ItemEnchant.Type.resist || ie.type == Explore.ItemEnchant.Type.atk_attr)
                            {
                                ImageObj io = new ImageObj(0, new Rect(x, 122 + (BT_PADDING * i), size, size), DataManager.GetAttrIcon(ie.val_attr), null, 1000);
                                io.IsMouseEnabled = false;
                                this._AttrIconList.Add(io);
                                x -= size + 1;

                                if (ie.type == Explore.ItemEnchant.Type.atk_attr)
                                {
                                    placeAtkAttrFlag = true;
                                }
                            }
                        }
                    }
                    // This gap step comes before the item's own attack attribute icon. Example:
                    // one resist enchant draws at 884, x falls to 837, then 790, where the
                    // atk_attr icon goes.
                    x -= size+1;

                    // Drawn only when no atk_attr enchant already showed the attack attribute and
                    // the value is non-zero.
                    if (!placeAtkAttrFlag && item.atk_attr != 0)
                    {
                        ImageObj io = new ImageObj(i, new Rect(x, 122 + (BT_PADDING * i), size, size), DataManager.GetAttrIcon(item.atk_attr), null, 1000);
                        io.IsMouseEnabled = false;
                        this._AttrIconList.Add(io);
                        x -= size + 1;
                    }
                }
                else
                {
                    // An empty slot shows the no-equipment text in gray and clears the stat text
                    // left by an earlier Show.
                    button.Label.SetText(Lib.MsgLib.get("menu/no_equip"));
                    button.Label.Color = Color.gray;
                    descLabel.SetText(string.Empty);
                }
            }

	        this._AtkTxt.SetText(Lib.MsgLib.get("status/atk") + "\r" + player.getAtk());
			this._DefTxt.SetText(Lib.MsgLib.get("status/def") + "\r" + player.getDef());


            // Icons are handed to the controller after all rows are built.
            for (int i = 0; i < this._AttrIconList.Count; i++)
            {
                ImageObj io = this._AttrIconList[i];
                this._ImageObjController.Add(io);
            }
        }

        /// <summary>
        /// Joins the non-zero attack and defence entries with a space; when both are zero the
        /// result is an empty string. Example: attack 5 and defence 0 give only the attack entry.
        /// </summary>
        private string _GetDesc(Explore.Item item)
        {
            List<string> str = new List<string>();
            if (item.getAtk() != 0)
            {
                str.Add(Lib.MsgLib.get("status/atk") + ":" + item.getAtk());
            }
            if (item.getDef() != 0)
            {
                str.Add(Lib.MsgLib.get("status/def") + ":" + item.getDef());
            }

            return string.Join(" ", str.ToArray());
        }

        #region ボタン処理

        /// <summary>
        /// Holding back reads BackScreen through MainBehaviour's registered EquipScreen and returns
        /// to the same place as a plain back click.
        /// </summary>
        protected override void _item_bt_HoldDown(ImageObj sender)
        {
            switch (sender.ID)
            {
                case -1:
                    MainBehaviour.AddScreen(((EquipScreen)MainBehaviour.
                        GetScreen(ScreenType.EquipScreen)).BackScreen);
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
                    MainBehaviour.AddScreen(this.BackScreen);
                    this.Hide(GUIScreen.ScrollType.Right);
                    break;

                default:
                    // EquipType is set before AddScreen so the list's Show filters by the chosen
                    // slot.
                    EquipListScreen els = (EquipListScreen)MainBehaviour.GetScreen(ScreenType.EquipListScreen);
                    els.EquipType = this._Equips[sender.ID];
                    MainBehaviour.AddScreen(ScreenType.EquipListScreen, ScrollType.Left);
                    this.Hide();
                    break;
            }
        }

        #endregion
        /// <summary>
        /// Releases the lists and text references; the icons in _AttrIconList are only dropped from
        /// the list here.
        /// </summary>
        public override void UnRegisterScreen()
        {
            base.UnRegisterScreen();
            this._Buttons.Clear();
            this._Buttons = null;
            this._Equips = null;
            this._DescTxtList.Clear();
            this._DescTxtList = null;
            this._AttrIconList.Clear();
            this._AttrIconList = null;
			this._AtkTxt = null;
	        this._DefTxt = null;
        }
    }
}
