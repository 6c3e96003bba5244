/*
 * Runs the in-dungeon pause menu: five buttons from MenuScreenBase, plus text rows for floor,
 * scenario, player stats, gold, experience and elapsed time, all refilled from the current
 * exploration data each time Show runs. A click on a button either opens a registered sub-screen
 * and hides this one, or opens a confirmation MessageBox for retiring or quitting. The MessageBox
 * Click handler picks how the dialog hides. Its Closed handler re-enables the buttons and, on Yes,
 * saves to Slot1 and hands off to SaveScreen. Sub-screens registered in the constructor are
 * unregistered in UnRegisterScreen, which also detaches and disposes the MessageBox.
 */
using System;
using UnityEngine;

using OBTANEX.Lib;
using OBTANEX.Data;

using OBTANEX.DGUI;
using OBTANEX.DFont;

using OBTANEX.Explore;


namespace OBTANEX.Screens
{
    public class MenuScreen : MenuScreenBase
    {
        /// <summary>
        /// These text objects are created once in the constructor and filled only in Show.
        /// UnRegisterScreen sets them to null, so Show can no longer run after that.
        /// </summary>
        private TextObj _FloorTxt;

        private TextObj _SceTitleTxt;
        private TextObj _SceAimTxt;

        private TextObj _PlayerLvTxt;
        private TextObj _PlayerHpTxt;
        private TextObj _PlayerTpTxt;

        private TextObj _PlayerAtkTxt;
        private TextObj _PlayerDefTxt;

        private TextObj _GoldTxt;
        private TextObj _TimeTxt;
        private TextObj _ExpTxt;

        /// <summary>
        /// One dialog serves both retire and exit. Its ID (1000 for retire, 2000 for exit) is what
        /// both handlers switch on to tell the two apart.
        /// </summary>
        private MessageBox _MessageBox;

        /// <summary>
        /// The array index of each label becomes its button ID, 0 to 4 (item, equip, config,
        /// retire, exit), and _item_bt_Click switches on those IDs, so reordering this array
        /// changes which action each button triggers.
        /// </summary>
        public MenuScreen()
            : base(
new string[] {MsgLib.get("menu/item"),MsgLib.get("menu/equip"),MsgLib.get("menu/conf"),MsgLib.get("menu/retire"),MsgLib.get("menu/exit")}
                , "menu_back")
        {
            //登録
            MainBehaviour.RegisterScreen(ScreenType.ItemScreen);
            MainBehaviour.RegisterScreen(ScreenType.ItemSelectScreen);
            MainBehaviour.RegisterScreen(ScreenType.EquipScreen);
            MainBehaviour.RegisterScreen(ScreenType.EquipListScreen);
            MainBehaviour.RegisterScreen(ScreenType.EquipDescScreen);

            MainBehaviour.RegisterScreen(ScreenType.ConfScreen);

            // i counts rows and each i++ moves the next row 46 pixels further down from y 283.
            // This gives Lv 283, HP 329, TP 375, Atk 421, Def 467, Gold 513 and Exp 559.
            int i = 0;
            int h = 46;
            SpriteFont f = DataManager.GetFont(SpriteFont.Type.Multi_M);

            this._MessageBox = new MessageBox(this._ImageObjController);
            this._MessageBox.Click += new MessageBox.MouseEventHandler(this._MessageBox_Click);
            this._MessageBox.Closed += new MessageBox.ClosedEventHandler(this._MessageBox_Closed);

            this._FloorTxt = new TextObj(new Rect(420, 50, 150, f.LineHeight), f, Color.white);
            this._ImageObjController.Add(this._FloorTxt);

            this._SceTitleTxt = new TextObj(new Rect(40, 174, 500, f.LineHeight), f, Color.white);
            this._ImageObjController.Add(this._SceTitleTxt);
            this._SceAimTxt = new TextObj(new Rect(40, 215, 500, f.LineHeight), f, Color.green);
            this._ImageObjController.Add(this._SceAimTxt);

            this._PlayerLvTxt = new TextObj(new Rect(40, 283 + (h * i++), 150, f.LineHeight), f, Color.white);
            this._ImageObjController.Add(this._PlayerLvTxt);
            // HP gets a light red and TP a light blue, built from 0 to 255 channel values divided
            // by 255.
            this._PlayerHpTxt = new TextObj(new Rect(40, 283 + (h * i++), 500, f.LineHeight), f, new Color(1, 103.0f / 255.0f, 103.0f / 255.0f));
            this._ImageObjController.Add(this._PlayerHpTxt);
            this._PlayerTpTxt = new TextObj(new Rect(40, 283 + (h * i++), 500, f.LineHeight), f, new Color(122.0f / 255.0f, 188.0f / 255.0f, 1));
            this._ImageObjController.Add(this._PlayerTpTxt);

            this._PlayerAtkTxt = new TextObj(new Rect(40, 283 + (h * i++), 500, f.LineHeight), f, Color.white);
            this._ImageObjController.Add(this._PlayerAtkTxt);
            this._PlayerDefTxt = new TextObj(new Rect(40, 283 + (h * i++), 500, f.LineHeight), f, Color.white);
            this._ImageObjController.Add(this._PlayerDefTxt);

            this._GoldTxt = new TextObj(new Rect(40, 283 + (h * i++), 500, f.LineHeight), f, Color.yellow);
            this._ImageObjController.Add(this._GoldTxt);
            this._ExpTxt = new TextObj(new Rect(40, 283 + (h * i++), 500, f.LineHeight), f, Color.white);
            this._ImageObjController.Add(this._ExpTxt);

            // Resetting i to 0 puts the time text on the first row (y 283) at x 280, beside the
            // level text rather than below Exp.
            i = 0;
            this._TimeTxt = new TextObj(new Rect(280, 283 + (h * i++), 260, f.LineHeight), f, Color.white);
            this._ImageObjController.Add(this._TimeTxt);
        }

        /// <summary>
        /// Runs once the dialog has finished hiding. Buttons are re-enabled first for every
        /// outcome, so answering No leaves the menu usable; only Yes goes on to save.
        /// </summary>
        private void _MessageBox_Closed(MessageBox.Buttons button)
        {
            this._ButtonEnabled(true);
            switch (_MessageBox.ID)
            {
                case 1000://リタイア
                    if (button == MessageBox.Buttons.Yes)
                    {
                        //巻き戻し処理
                        DataManager.PlayerData.RestoreBackUpData();
                        // After restoring the backup, Slot1 is written with null as the first
                        // GetSaveData argument, so only the player snapshot goes in, while the
                        // exit path passes the GameManager snapshot too. SaveScreen then continues
                        // to CityScreen rather than TitleScreen.
                        DataManager.Save(DataManager.SaveSlot.Slot1, DataManager.GetSaveData(null, DataManager.PlayerData.Player.getSnapshotString(true, 0)));

                        ((SaveScreen)MainBehaviour.GetScreen(ScreenType.SaveScreen)).Init(SaveScreen.Types.Save);
                        ((SaveScreen)MainBehaviour.GetScreen(ScreenType.SaveScreen)).SaveToScreen = ScreenType.CityScreen;
                        ((SaveScreen)MainBehaviour.GetScreen(ScreenType.SaveScreen)).SaveToUnregScreen = ScreenType.GameScreen;
                        MainBehaviour.AddScreen(ScreenType.SaveScreen, GUIScreen.ScrollType.None);
                        this.Hide(GUIScreen.ScrollType.None);
                    }
                    break;
                case 2000://ゲーム終了
                    if (button == MessageBox.Buttons.Yes)
                    {
                        // Both snapshots are read through GameScreen.Singleton's GameManager, so
                        // GameScreen must still exist when the exit is confirmed.
                        DataManager.Save(DataManager.SaveSlot.Slot1, DataManager.GetSaveData(GameScreen.Singleton.GameManager.getSnapShotString(), GameScreen.Singleton.GameManager.dm.player.getSnapshotString(true, 0)));

                        ((SaveScreen)MainBehaviour.GetScreen(ScreenType.SaveScreen)).Init(SaveScreen.Types.Save);
                        ((SaveScreen)MainBehaviour.GetScreen(ScreenType.SaveScreen)).SaveToScreen = ScreenType.TitleScreen;
                        ((SaveScreen)MainBehaviour.GetScreen(ScreenType.SaveScreen)).SaveToUnregScreen = ScreenType.GameScreen;
                        MainBehaviour.AddScreen(ScreenType.SaveScreen, GUIScreen.ScrollType.None);
                        this.Hide(GUIScreen.ScrollType.None);
                    }
                    break;
            }
        }
        /// <summary>
        /// For both dialog IDs, Yes hides with HideType.Black and any other button with
        /// HideType.Alpha. The save work waits for _MessageBox_Closed.
        /// </summary>
        private void _MessageBox_Click(MessageBox.Buttons button)
        {
            switch (_MessageBox.ID)
            {
                case 1000:
                    if (button == MessageBox.Buttons.Yes)
                    {
                        _MessageBox.Hide(MessageBox.HideType.Black, 1);
                    }
                    else
                    {
                        _MessageBox.Hide(MessageBox.HideType.Alpha, -1);
                    }
                    break;
                case 2000:
                    if (button == MessageBox.Buttons.Yes)
                    {
                        _MessageBox.Hide(MessageBox.HideType.Black, 1);
                    }
                    else
                    {
                        _MessageBox.Hide(MessageBox.HideType.Alpha, -1);
                    }
                    break;
            }
        }

        /// <summary>
        /// The base Show runs first, then every text is rewritten from
        /// GameScreen.Singleton.GameManager.dm, so values are current each time the menu opens.
        /// </summary>
        public override void Show(ScrollType scroll_type)
        {
            base.Show(scroll_type);

            ExploreDataManager edm = GameScreen.Singleton.GameManager.dm;
            Chr player = edm.player;
            Scenario sce = edm.sce;

            // Gold is the stack count of the "gold" item and stays 0 when the player holds none.
            int gold = 0;
            if (DataManager.PlayerData.ContainsItem("gold"))
            {
                Item itm = DataManager.PlayerData.GetItem("gold");
                gold = itm.stackNum;
            }

            this._FloorTxt.SetText(edm.fnum + MsgLib.get("menu/floor"));

            this._SceTitleTxt.SetText(sce.getName());
            this._SceAimTxt.SetText(sce.getAim());

            this._PlayerLvTxt.SetText(MsgLib.get("status/lv") + "\r" + player.lv);
            this._PlayerHpTxt.SetText(MsgLib.get("status/hp") + "\r" + player.hp + "/" + player.mhp);
            // TP shows the trap gauge from DataManager.PlayerData, not a field of the player Chr.
            this._PlayerTpTxt.SetText(MsgLib.get("status/tp") + "\r" + DataManager.PlayerData.TrapGauge);

            this._PlayerAtkTxt.SetText(MsgLib.get("status/attack") + "\r" + player.getAtk());
            this._PlayerDefTxt.SetText(MsgLib.get("status/defence") + "\r" + player.getDef());

            this._GoldTxt.SetText(MsgLib.get("menu/gold") + "\r" + gold);
            this._ExpTxt.SetText(MsgLib.get("menu/exp") + "\r" + AG04Lib.getExpStr(player.lv, player.exp));

            this._TimeTxt.SetText(MsgLib.get("menu/time") + "\r" + edm.getTimeString());
        }

        /// <summary>
        /// Switches mouse input for every menu button and the back button together. It is turned
        /// off while a confirmation is open and back on in _MessageBox_Closed.
        /// </summary>
        private void _ButtonEnabled(bool flag)
        {
            for (int i = 0; i < this._MenuButtons.Count; i++)
            {
                ImageObj img = this._MenuButtons[i];
                img.IsMouseEnabled = flag;
            }
            this._BackButton.IsMouseEnabled = flag;
        }

        /// <summary>
        /// Holding the button with ID -1 returns to GameScreen exactly as a click does; holding any
        /// other ID does nothing.
        /// </summary>
        protected override void _item_bt_HoldDown(ImageObj sender)
        {
            int id = sender.ID;
            switch (id)
            {
                case -1:
                    MainBehaviour.AddScreen(ScreenType.GameScreen, GUIScreen.ScrollType.None);
                    this.Hide(GUIScreen.ScrollType.Right);
                    break;
                default: break;
            }
        }

        protected override void _item_bt_Click(ImageObj sender)
        {
            base._item_bt_Click(sender);

            // While a confirmation is showing, clicks still reach the base handler above but
            // trigger no menu action here.
            if (this._MessageBox.IsShow)
            {
                return;
            }
            switch (sender.ID)
            {
                case -1:
                    MainBehaviour.AddScreen(ScreenType.GameScreen, GUIScreen.ScrollType.None);
                    this.Hide(GUIScreen.ScrollType.Right);
                    break;
                case 0://アイテム
                    MainBehaviour.AddScreen(ScreenType.ItemScreen, GUIScreen.ScrollType.Left);
                    this.Hide(GUIScreen.ScrollType.None);
                    break;
                case 1://冒険/装備
                    EquipScreen es = MainBehaviour.GetScreen(ScreenType.EquipScreen) as EquipScreen;
                    es.BackScreen = ScreenType.MenuScreen;
                    MainBehaviour.AddScreen(ScreenType.EquipScreen, GUIScreen.ScrollType.Left);
                    this.Hide(GUIScreen.ScrollType.None);
                    break;
                case 2://設定
                    ((ConfScreen)MainBehaviour.GetScreen(ScreenType.ConfScreen)).BackScreen = ScreenType.MenuScreen;
                    MainBehaviour.AddScreen(ScreenType.ConfScreen, GUIScreen.ScrollType.Left);
                    this.Hide(GUIScreen.ScrollType.None);
                    break;
                case 3://リタイア
                    // _IsButtonClick is cleared and input is disabled before the dialog opens;
                    // _MessageBox_Closed restores input.
                    this._IsButtonClick = false;
                    this._ButtonEnabled(false);
                    this._MessageBox.Show(1000, MsgLib.get("menu/retire?"), MessageBox.Buttons.OkCancel, MessageBox.TextAlign.MiddleCenter, false);
                    break;
                case 4://ゲーム終了
                    this._IsButtonClick = false;
                    this._ButtonEnabled(false);
                    this._MessageBox.Show(2000, MsgLib.get("menu/exit?"), MessageBox.Buttons.OkCancel, MessageBox.TextAlign.MiddleCenter, false);
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Undoes the constructor: base teardown, then the sub-screens registered there, then the
        /// text references. The dialog handlers are detached before Dispose so the disposed dialog
        /// keeps no handler from this screen.
        /// </summary>
        public override void UnRegisterScreen()
        {
            base.UnRegisterScreen();

            MainBehaviour.UnRegisterScreen(ScreenType.ItemScreen);
            MainBehaviour.UnRegisterScreen(ScreenType.ItemSelectScreen);
            MainBehaviour.UnRegisterScreen(ScreenType.EquipScreen);
            MainBehaviour.UnRegisterScreen(ScreenType.EquipListScreen);
            MainBehaviour.UnRegisterScreen(ScreenType.EquipDescScreen);

            MainBehaviour.UnRegisterScreen(ScreenType.ConfScreen);

            this._FloorTxt = null;
            this._SceTitleTxt = null;
            this._SceAimTxt = null;
            this._PlayerLvTxt = null;
            this._PlayerHpTxt = null;
            this._PlayerTpTxt = null;
            this._PlayerAtkTxt = null;
            this._PlayerDefTxt = null;
            this._GoldTxt = null;
            this._TimeTxt = null;
            this._ExpTxt = null;

            this._MessageBox.Click -= new MessageBox.MouseEventHandler(this._MessageBox_Click);
            this._MessageBox.Closed -= new MessageBox.ClosedEventHandler(this._MessageBox_Closed);
            this._MessageBox.Dispose();

            this._MessageBox = null;
        }
    }
}
