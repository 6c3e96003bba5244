/*
 * Shows one equipment item in detail, with a single button that equips or unequips it for the
 * player. Show rebuilds everything from SelectItem each time: the button caption, the name, stat
 * and description text, the attribute icons, and the attack and defence change the player would
 * get. SelectItem must be set before Show runs, as EquipListScreen does before opening this
 * screen. Clicking the button changes the player's equipment and recomputes derived values. It
 * then moves on to the screen EquipScreen.BackScreen names, or to GameScreen with an EquipChanged
 * entry queued when that screen is MenuScreen.
 */
using System;
using System.Collections.Generic;
using OBTANEX.DGUI;
using UnityEngine;

namespace OBTANEX.Screens
{
    /// <summary>
    /// 道具の説明表示画面
    /// </summary>
    public class EquipDescScreen : DescScreenBase 
    {
        //表示している道具情報
        public Explore.Item SelectItem;

        //装備名
        private TextObj _Text;

        /// <summary>
        /// Icons are rebuilt on every Show; the next Show removes and disposes the old ones first,
        /// so they never pile up in the controller.
        /// </summary>
        private List<ImageObj> _AttrIconList;
        /// <summary>
        /// _AtkTxt and _DefTxt show the player's current totals; the "2" variants beside them show
        /// the signed change the selected item would cause.
        /// </summary>
        private TextObj _AtkTxt;
        private TextObj _AtkTxt2;
        private TextObj _DefTxt;
        private TextObj _DefTxt2;
        
        /// <summary>
        /// The base gets one button caption; Show overwrites this caption of _Buttons[0] with the
        /// equip or remove text.
        /// </summary>
        public EquipDescScreen() : base(new string[] {Lib.MsgLib.get("select/equip")})
        {
            var default_font = Data.DataManager.GetFont(DFont.SpriteFont.Type.Multi_M);
            _Text = _ImageObjController.Add(new TextObj(new Rect(385f, 20f, 550f, 600f), default_font, Color.white, false, 2000)) as TextObj;
            _AttrIconList = new List<ImageObj>();
            // Current totals sit at x 50 on rows y 350 and 390; the change texts sit on the same
            // rows at x 210.
            _AtkTxt = _ImageObjController.Add(new TextObj(new Rect(50f, 350f, 170f, default_font.LineHeight), default_font, Color.white, false, 2000)) as TextObj;
			_DefTxt = _ImageObjController.Add(new TextObj(new Rect(50f, 390f, 170f, default_font.LineHeight), default_font, Color.white, false, 2000)) as TextObj;
			_AtkTxt2 = _ImageObjController.Add(new TextObj(new Rect(210f, 350f, 80f, default_font.LineHeight), default_font, Color.white, false, 2000)) as TextObj;
			_DefTxt2 = _ImageObjController.Add(new TextObj(new Rect(210f, 390f, 80f, default_font.LineHeight), default_font, Color.white, false, 2000)) as TextObj;
        }

        public override void Show(GUIScreen.ScrollType scroll_type)
        {
            base.Show(scroll_type);
            var default_color = Color.white;
            // The caption turns yellow when the equipment chain was entered from MenuScreen; the
            // same check decides where the button leads in _item_bt_Click.
            if (((EquipScreen)MainBehaviour.GetScreen(ScreenBase.ScreenType.EquipScreen)).BackScreen == ScreenBase.ScreenType.MenuScreen){
                default_color = Color.yellow;
            }

            this._Buttons[0].Label.Color = default_color;
            // Drops the icons built by the previous Show before new ones are made for the current
            // item.
            for (int i = 0; i < this._AttrIconList.Count; i++)
            {
                ImageObj io = this._AttrIconList[i];
                this._ImageObjController.Remove(io);
                io.Dispose();
            }
            this._AttrIconList.Clear();


            // The caption follows the item's isEquiped flag: remove for an equipped item, equip
            // otherwise.
            if (this.SelectItem.isEquiped)
            {
                this._Buttons[0].Label.SetText(Lib.MsgLib.get("select/remove"));
            }
            else
            {
                this._Buttons[0].Label.SetText(Lib.MsgLib.get("select/equip"));
            }

            // The blank lines under the name line up with the icon row drawn at y 70. Stat lines
            // appear only when non-zero; for example, attack 12 and defence 0 give just the attack
            // line before the description.
            string str = this.SelectItem.getName() + "\n\n\n"; 
            if (this.SelectItem.getAtk() != 0) {
                str += Lib.MsgLib.get("status/atk") + ":" + this.SelectItem.getAtk() + "\n";
            }
            if (this.SelectItem.getDef() != 0)
            {
                str += Lib.MsgLib.get("status/def") + ":" + this.SelectItem.getDef() + "\n";
            }
            str += this.SelectItem.getDescription();
            this._Text.SetText(str);


            // Icons run left to right from x 385. Each is 46 px wide with a 1 px gap, so each one
            // steps x by 47.
            int x = 385;
            int size = 46;
            bool placeAtkAttrFlag = false;

            if (this.SelectItem.enchant != null)
            {
                for (int i = 0; i < this.SelectItem.enchant.Count; i++)
                {
                    Explore.ItemEnchant ie = this.SelectItem.enchant[i];
                    // Only resist and atk_attr enchants get an icon; placeAtkAttrFlag records that
                    // the attack attribute is already shown through an enchant.
                    if (ie.type == Explore.ItemEnchant.Type.resist || ie.type == Explore.ItemEnchant.Type.atk_attr)
                    {
                        ImageObj io = new ImageObj(0, new Rect(x, 70, size, size), Data.DataManager.GetAttrIcon(ie.val_attr), null, 1000);
                        io.IsMouseEnabled = false;
                        this._AttrIconList.Add(io);
                        x += size + 1;

                        if (ie.type == Explore.ItemEnchant.Type.atk_attr)
                        {
                            placeAtkAttrFlag = true;
                        }
                    }
                }
            }
            // This extra step leaves an empty slot between the enchant icons and the item's own
            // attack attribute icon. Example: two resist enchants draw at 385 and 432, x becomes
            // 479, then 526, where the atk_attr icon goes.
            x += size+1;

            // The item's own atk_attr is drawn only when no atk_attr enchant was drawn and the
            // value is non-zero.
            if (!placeAtkAttrFlag && this.SelectItem.atk_attr!=0) { 
                ImageObj io = new ImageObj(0, new Rect(x, 70, size, size), Data.DataManager.GetAttrIcon(this.SelectItem.atk_attr), null, 1000);
                io.IsMouseEnabled =(false);
                this._AttrIconList.Add(io);
                x += size + 1;
            }

            // Icons are handed to the controller only after the whole row is built.
            for (int i = 0; i < this._AttrIconList.Count; i++)
            {
                ImageObj io = this._AttrIconList[i];
                this._ImageObjController.Add(io);
            }

            Explore.Chr player = Data.DataManager.PlayerData.Player;
            this._AtkTxt.SetText(Lib.MsgLib.get("status/atk") + ":" + player.getAtk());
            this._DefTxt.SetText(Lib.MsgLib.get("status/def") + ":" + player.getDef());

            // atk and def hold the change the button would make. If the slot is filled and this
            // item is equipped, the change is minus the item's stats, because pressing removes it.
            // If another item fills the slot, it is new minus old; for example, 12 attack against
            // 8 gives +4. If the slot is empty, it is the item's own stats.
            int atk = 0, def = 0;
            if (player.equip.ContainsKey(this.SelectItem.eq_type))
            {
                if (this.SelectItem.isEquiped)
                {
                    def = -this.SelectItem.getDef();
                    atk = -this.SelectItem.getAtk();
                }
                else
                {
                    def = this.SelectItem.getDef() - player.equip[this.SelectItem.eq_type].getDef();
                    atk = this.SelectItem.getAtk() - player.equip[this.SelectItem.eq_type].getAtk();
                }
            }
            else
            {
                atk = this.SelectItem.getAtk();
                def = this.SelectItem.getDef();
            }

            // Visibility is reset first because an earlier Show may have hidden these texts. A
            // positive change shows green with a plus sign, a negative one red, and zero hides the
            // text.
            this._AtkTxt2.IsVisible = true;
            this._DefTxt2.IsVisible = true;
			if (atk > 0){
				this._AtkTxt2.Color = Color.green;
				this._AtkTxt2.SetText("+" + atk.ToString());
			}else if (atk != 0){
				this._AtkTxt2.Color = Color.red;
				this._AtkTxt2.SetText(atk.ToString());
			}else{
				this._AtkTxt2.IsVisible = false;
			}

            if (def > 0){
				this._DefTxt2.Color = Color.green;
				this._DefTxt2.SetText("+" + def.ToString());
			}else if (def != 0){
				this._DefTxt2.Color = Color.red;
				this._DefTxt2.SetText(def.ToString());
			}else{
				this._DefTxt2.IsVisible = false;
			}
        }

        #region ボタン処理

        /// <summary>
        /// Holding back (ID -1) skips the list and returns straight to the screen
        /// EquipScreen.BackScreen names.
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
                // A plain back click returns one step, to the item list.
                case -1:
                    MainBehaviour.AddScreen(ScreenType.EquipListScreen);
                    this.Hide(GUIScreen.ScrollType.Right);
                    break;

                case 0:
                    // The item is unequipped when it is among the player's equipped items, by
                    // passing null for its slot; otherwise it goes into its eq_type slot.
                    // setCurrentValues follows either change so the totals reflect the new
                    // equipment.
                    if (Data.DataManager.PlayerData.Player.equip.ContainsValue(this.SelectItem))
                    {
                        SoundController.EffPlay("sys_select4");
                        Data.DataManager.PlayerData.Player.changeEquip(null, this.SelectItem.eq_type);
                        Data.DataManager.PlayerData.Player.setCurrentValues();
                    }
                    else
                    {
                        SoundController.EffPlay("sys_select5");
                        Data.DataManager.PlayerData.Player.changeEquip(this.SelectItem, this.SelectItem.eq_type);
                        Data.DataManager.PlayerData.Player.setCurrentValues();
                    }
					
					// The trap gauge maximum comes from getTpBoost, so it is read again after the
					// equipment change.
					Data.DataManager.PlayerData.TrapGaugeMax = Data.DataManager.PlayerData.Player.getTpBoost();
					
		 			var to = ((EquipScreen)MainBehaviour.GetScreen(ScreenType.EquipScreen)).BackScreen;
					// From MenuScreen the flow goes to GameScreen with an EquipChanged entry
					// queued; from anywhere else it goes to the recorded back screen.
					if (to == ScreenType.MenuScreen){
		               GameScreen.Singleton.AddShowQueue(
		                   new Screens.GameScreenHelpers.GMCallQueue(
		                       Screens.GameScreenHelpers.GMCallQueue.Types.EquipChanged
		                   )
		               );
						MainBehaviour.AddScreen(ScreenType.GameScreen);
					}else{
						MainBehaviour.AddScreen(to);
					}
                    
                    this.Hide(GUIScreen.ScrollType.Right);
                    break;
            }
        }

        #endregion
        /// <summary>
        /// Releases the item and text references; the icon list is emptied and dropped.
        /// </summary>
        public override void UnRegisterScreen()
        {
            base.UnRegisterScreen();
            SelectItem = null;
            this._Text = null;
			this._AttrIconList.Clear();
            this._AttrIconList = null;
        	this._AtkTxt = null;
	        this._AtkTxt2 = null;
	        this._DefTxt = null;
	        this._DefTxt2 = null;
        }
    }
}
