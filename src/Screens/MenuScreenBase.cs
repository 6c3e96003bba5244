/*
 * Provides menu-style screens built on GUIScreen. MenuScreenBase turns an array of labels into a
 * column of clickable button images with text and keeps them in _MenuButtons for subclasses.
 * RequestScreen lists the scenarios with difficulty and a check mark for completed ones; picking
 * one writes its index into RequestSelectScreen.SelectedIndex and switches there.
 * RequestSelectScreen shows one scenario at a time and pages through them with wrap-around. On
 * confirmation it shows the active traps, fades them out in a coroutine, and then either starts
 * the ScripterScreen dungeon block or re-enables input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using OBTANEX.Lib;
using OBTANEX.Data;

using OBTANEX.DGUI;
using OBTANEX.DFont;

using OBTANEX.Explore;


namespace OBTANEX.Screens
{
    public class MenuScreenBase : GUIScreen
    {

        /// <summary>
        /// Holds only the buttons actually created, so a null label adds no entry; positions in
        /// this list need not match button IDs.
        /// </summary>
        protected List<ImageObj> _MenuButtons;

        /// <summary>
        /// A label's array index becomes its button ID and row: the button sits at y 9 + 125*i and
        /// its text at y 55 + 125*i. A null label is skipped but still uses up its index, leaving a
        /// gap. RequestSelectScreen passes null at index 2, so its order button keeps ID 3 at y
        /// 384.
        /// </summary>
        public MenuScreenBase(string[] button_list,string back_img="menu_back")
            : base(back_img, true)
        {
            this._MenuButtons = new List<ImageObj>();

            SpriteFont f = DataManager.GetFont(SpriteFont.Type.Multi_M);
            for (int i = 0; i < button_list.Length; i++)
            {
                string str = button_list[i];
                if (str == null)
                {
                    continue;
                }
                ImageObj iobj = new ImageObj(i, new Rect(632, 9 + 125 * i, 328, 122), DataManager.GetTexture("bt_up"), DataManager.GetTexture("bt_down"));
                iobj.Click += new ImageObj.MouseEventHandler(this._item_bt_Click);
                this._ImageObjController.Add(iobj);
                TextObj txt = new TextObj(new Rect(662, 55 + 125 * i, 270, f.LineHeight), str, f, Color.white, 2000);
                this._ImageObjController.Add(txt);
                this._MenuButtons.Add(iobj);
            }
        }

        public override void UnRegisterScreen()
        {
            base.UnRegisterScreen();
            this._MenuButtons.Clear();
            this._MenuButtons = null;
        }
    }

    public class RequestScreen : ListScreenBase
    {

        public RequestScreen()
        {
            //必要なボタンを追加
            SpriteFont f = DataManager.GetFont(SpriteFont.Type.Multi_M);
            // With i at 0 the header lands at y 230; i is not read again.
            int i = 0;
            this._ImageObjController.Add(new TextObj(new Rect(50, 230 + (60 * i++), 300, f.LineHeight * 2), MsgLib.get("request/request"), f, new Color(1, 1, 0)));
            List<string> list = new List<string>();
            // Entry j is scenario j, shown as its name, "\r★" and difficulty_view. The click
            // handler treats any ID other than -1 as this same index.
            for (int j = 0; j < DataManager.Scenario.Count; j++)
            {
                Scenario sce = DataManager.Scenario.Get(j);
                list.Add(sce.getName() + "\r★" + sce.difficulty_view);
            }
            this.SetList(list, "list_bt_up2", "list_bt_down2", 40);

        }

        /// <summary>
        /// After the base work, a completed scenario gets a non-clickable check image at x 385, y
        /// 31 + 83*index (index 2 gives y 197). The image goes into _UIObjs and the controller, and
        /// its rect into _DefaultRects.
        /// </summary>
        protected override void _AddList(int index)
        {
            base._AddList(index);

            Scenario sce = DataManager.Scenario.Get(index);
            if (sce.is_complete)
            {
                ImageObj img = new ImageObj(index, new Rect(385, 31 + (83 * (index)), 51, 38), DataManager.GetTexture("checked"));
                img.IsMouseEnabled = false;
                this._UIObjs.Add(img);

                this._ImageObjController.Add(img);
                this._DefaultRects.Add(img.Rect);
            }
        }

        protected override void _item_bt_HoldDown(ImageObj sender)
        {
            int id = sender.ID;
            switch (id)
            {
                case -1:
                    MainBehaviour.AddScreen(ScreenType.CityScreen, GUIScreen.ScrollType.None);
                    this.Hide(GUIScreen.ScrollType.Right);
                    break;
                default: break;
            }
        }

        protected override void _item_bt_Click(ImageObj sender)
        {
            base._item_bt_Click(sender);

            switch (sender.ID)
            {
                case -1:
                    MainBehaviour.AddScreen(ScreenType.CityScreen, GUIScreen.ScrollType.None);
                    this.Hide(GUIScreen.ScrollType.Right);
                    break;
                // The sender ID is handed over as a scenario index, and Show on
                // RequestSelectScreen wraps it into range.
                default: 
                    RequestSelectScreen frs = MainBehaviour.GetScreen(ScreenType.RequestSelectScreen) as RequestSelectScreen;
                    frs.SelectedIndex = sender.ID;
                    MainBehaviour.AddScreen(ScreenType.RequestSelectScreen, GUIScreen.ScrollType.Left);
                    this.Hide(GUIScreen.ScrollType.None);
                    break;
            }
        }
    }

    public class RequestSelectScreen : MenuScreenBase
    {
        /// <summary>
        /// Can fall out of range through the next and previous buttons or by being set from
        /// outside; it is wrapped only when Show runs.
        /// </summary>
        public int SelectedIndex = 0;

        private TextObj _AimTxt;
        private TextObj _MsgTxt;
        private TextObj _TitleTxt;
        private TextObj _RewardTxt;
        private TextObj _PageTxt;
        private TextObj _TrapTitleTxt;
        private TextObj _LevelTxt;

        private MessageBox _MessageBox;

        private ImageObj _TrapListBackImg;

        private List<UIObj> _TrapIcons;

        /// <summary>
        /// These labels produce next (ID 0), previous (ID 1) and order (ID 3); the null at index 2
        /// creates no button.
        /// </summary>
        public RequestSelectScreen()
            : base(
            new string[] { MsgLib.get("request/next"), MsgLib.get("request/prev"), null,MsgLib.get("request/order")
            }
            , "menu_back")
        {
            SpriteFont f = DataManager.GetFont(SpriteFont.Type.Multi_M);
            SpriteFont fs = DataManager.GetFont(SpriteFont.Type.Multi_S2);

            this._AimTxt = new TextObj(new Rect(360, 55, 250, f.LineHeight), f, Color.green);
            this._ImageObjController.Add(this._AimTxt);

            this._TitleTxt = new TextObj(new Rect(50, 170, 500, f.LineHeight), f, Color.white);
            this._ImageObjController.Add(this._TitleTxt);

            // The reward caption never changes; only _RewardTxt beside it is set in Show. _MsgTxt
            // below is six lines tall, for the memo.
            this._ImageObjController.Add(new TextObj(new Rect(50, 240, 190, f.LineHeight), MsgLib.get("request/reward"), f, Color.yellow));
            this._RewardTxt = new TextObj(new Rect(250, 240, 300, f.LineHeight), f, Color.white);
            this._ImageObjController.Add(this._RewardTxt);

            this._MsgTxt = new TextObj(new Rect(50, 290, 500, f.LineHeight * 6), f, Color.white);
            this._ImageObjController.Add(this._MsgTxt);

            this._LevelTxt = new TextObj(new Rect(50, 545, 510, f.LineHeight), f, Color.white);
            this._ImageObjController.Add(this._LevelTxt);

            this._PageTxt = new TextObj(new Rect(850, 600, 100, f.LineHeight), f, Color.white);
            this._ImageObjController.Add(this._PageTxt);

            this._MessageBox = new MessageBox(this._ImageObjController);
            this._MessageBox.Click += new MessageBox.MouseEventHandler(this._MessageBox_Click);
            this._MessageBox.Showed += new MessageBox.ShowedEventHandler(this._MessageBox_Showed);

            this._TrapIcons = new List<UIObj>();

            // The trap panel and its title (in the smaller fs font) are created once and start
            // hidden. Only _MessageBox_Showed makes them visible.
            this._TrapListBackImg = this._ImageObjController.Add(new ImageObj(0, new Rect(179, 224, 602, 120), DataManager.GetTexture("trap_list"), null, 3010)) as ImageObj;
            this._TrapListBackImg.IsVisible = false;

            this._TrapTitleTxt = this._ImageObjController.Add(new TextObj(new Rect(197, 186, 210, fs.LineHeight), MsgLib.get("request/trap"), fs, Color.white, 3010)) as TextObj;
            this._TrapTitleTxt.IsVisible = false;
        }

        /// <summary>
        /// Runs when the order dialog has appeared. It adds one 64x64 icon per active trap in a row
        /// at x 210 + 81*i (the third trap at x 372), loading each texture with Resources.Load from
        /// the trap's iconKey.
        /// </summary>
        private void _MessageBox_Showed()
        {
            for (int i = 0; i < DataManager.TrapDB.ActiveList.Count; i++)
            {
                Trap trap = DataManager.TrapDB.ActiveList[i];
                ImageObj img = this._ImageObjController.Add(new ImageObj(0, new Rect(210 + i * 81, 252, 64, 64), Resources.Load(trap.iconKey) as Texture, null, 3011)) as ImageObj;
                this._TrapIcons.Add(img);
            }
            this._TrapListBackImg.IsVisible = true;
            this._TrapTitleTxt.IsVisible = true;
        }

        /// <summary>
        /// Fades the overlay in 11 steps of alpha 1.0, 0.9 … 0.0 with a 0.001 s wait between steps,
        /// so each step lasts at least one frame. It then removes the icons, hides the panel and
        /// title, and resets their alpha to 1 so the next showing starts opaque.
        /// </summary>
        private IEnumerator _Close(bool is_scripter)
        {
            for (int i = 0; i <= 10; i++)
            {
                float alpha = 1.0f - ((float)i * 0.1f);
                for (int j = 0; j < this._TrapIcons.Count; j++)
                {
                    UIObj ui_obj = this._TrapIcons[j];
                    ui_obj.Color.a = alpha;
                }
                this._TrapTitleTxt.Color.a = alpha;
                this._TrapListBackImg.Color.a = alpha;

                yield return new WaitForSeconds(0.001f);
            }
            for (int i = 0; i < this._TrapIcons.Count; i++)
            {
                UIObj ui_obj = this._TrapIcons[i];
                this._ImageObjController.Remove(ui_obj);
            }
            this._TrapIcons.Clear();
            this._TrapTitleTxt.IsVisible = false;
            this._TrapTitleTxt.Color.a = 1.0f;
            this._TrapListBackImg.IsVisible = false;
            this._TrapListBackImg.Color.a = 1.0f;

            yield return new WaitForSeconds(0.001f);

            // On Yes, this screen hides and is marked for removal, and the scenario is committed
            // with SetSelected. ScripterScreen is set to go to the dungeon from the
            // "enter_dungeon" block before it is added. Otherwise input is restored for another
            // try.
            if (is_scripter)
            {
                this.Hide(ScrollType.None);
                this.IsRemove = true;
                DataManager.Scenario.SetSelected(this.SelectedIndex);

                ((ScripterScreen)MainBehaviour.GetScreen(ScreenType.ScripterScreen)).Script.Goto = OBTANEX.Lib.Script.Scripter.GotoTypes.Dungeon;
                ((ScripterScreen)MainBehaviour.GetScreen(ScreenType.ScripterScreen)).StartBlockName = "enter_dungeon";
                MainBehaviour.AddScreen(ScreenType.ScripterScreen, ScrollType.None);
            }
            else
            {
                this._IsButtonClick = false;
                this._SetMouseEnabled(true);
            }
        }

        /// <summary>
        /// Every dialog button starts _Close, but only Yes leads into the dungeon. The coroutine
        /// runs on MainBehaviour.Singleton rather than on this screen.
        /// </summary>
        private void _MessageBox_Click(MessageBox.Buttons button)
        {
            bool is_scripter = false;
            if (button == MessageBox.Buttons.Yes)
            {
                is_scripter = true;
            }
            MainBehaviour.Singleton.StartCoroutine(this._Close(is_scripter));
        }

        public override void Show(ScrollType scroll_type)
        {
            base.Show(scroll_type);


            // Wrap example with 5 scenarios: previous from 0 gives -1, shown as 4; next from 4
            // gives 5, shown as 0.
            if (this.SelectedIndex < 0)
            {
                this.SelectedIndex = DataManager.Scenario.Count - 1;
            }
            else if (this.SelectedIndex >= DataManager.Scenario.Count)
            {
                this.SelectedIndex = 0;
            }
            Scenario sce = DataManager.Scenario.Get(this.SelectedIndex);

            // One star per difficulty_view point, so 3 gives "★★★"; it is passed to the
            // "request/level" text as the fourth argument.
            string star = string.Empty;
            for (int i = 0; i < sce.difficulty_view; i++)
            {
                star += "★";
            }

            this._TitleTxt.SetText(sce.getName());
            this._RewardTxt.SetText(sce.getReward());
            this._AimTxt.SetText(sce.getAim());
            this._MsgTxt.SetText(sce.getMemo());
            this._LevelTxt.SetText(MsgLib.get("request/level", null, null, star));
            // The page reads index + 1 over the count, so index 0 of 5 shows "1/5".
            this._PageTxt.SetText((this.SelectedIndex + 1) + "/" + DataManager.Scenario.Count);
            this._SetMouseEnabled(true);
        }
        /// <summary>
        /// Sets input for all menu buttons and the back button. Next and previous also stay off,
        /// and take the disable colour, whenever the scenario count is 1, since paging would only
        /// show the same scenario again.
        /// </summary>
        private void _SetMouseEnabled(bool flag)
        {
            for (int i = 0; i < this._MenuButtons.Count; i++)
            {
                ImageObj img = this._MenuButtons[i];
                img.IsMouseEnabled = flag;
                if (img.ID == 0 || img.ID == 1)
                {
                    img.IsMouseEnabled = (DataManager.Scenario.Count != 1 && flag);
                    img.SetDisableColor(!img.IsMouseEnabled);
                }
            }
            this._BackButton.IsMouseEnabled = flag;
        }

        protected override void _item_bt_HoldDown(ImageObj sender)
        {
            int id = sender.ID;
            switch (id)
            {
                case -1:
                    MainBehaviour.AddScreen(ScreenType.RequestScreen, GUIScreen.ScrollType.None);
                    this.Hide(GUIScreen.ScrollType.Right);
                    break;
                default: break;
            }
        }

        protected override void _item_bt_Click(ImageObj sender)
        {
            base._item_bt_Click(sender);

            switch (sender.ID)
            {
                case -1:
                    MainBehaviour.AddScreen(ScreenType.RequestScreen, GUIScreen.ScrollType.None);
                    this.Hide(GUIScreen.ScrollType.Right);
                    break;
                // Next and previous only step the index and hide with an AfterShow scroll;
                // bringing the index back into range is left to Show.
                case 0://次
                    this.SelectedIndex++;
                    this.Hide(GUIScreen.ScrollType.AfterShowLeft);
                    break;
                case 1://前
                    this.SelectedIndex--;
                    this.Hide(GUIScreen.ScrollType.AfterShowRight);
                    break;
                case 2:
                    break;
                case 3://進む
                    // The dialog's Showed event fills the trap overlay and its Click event starts
                    // _Close, which re-enables input if the order is cancelled.
                    this._MessageBox.Show(1000, MsgLib.get("request/confirm?"), MessageBox.Buttons.OkCancel, MessageBox.TextAlign.MiddleCenter, true);
                    this._IsButtonClick = false;
                    this._SetMouseEnabled(false);
                    break;
                default: break;
            }
        }

        public override void UnRegisterScreen()
        {
            base.UnRegisterScreen();

            this._AimTxt = null;
            this._MsgTxt = null;
            this._TitleTxt = null;
            this._RewardTxt = null;
            this._PageTxt = null;


            this._MessageBox.Click -= new MessageBox.MouseEventHandler(this._MessageBox_Click);
            this._MessageBox.Showed -= new MessageBox.ShowedEventHandler(this._MessageBox_Showed);
            this._MessageBox.Dispose();

            this._MessageBox = null;


            this._TrapIcons.Clear();
            this._TrapIcons = null;

            this._TrapListBackImg = null;
            this._TrapTitleTxt = null;

            

            this._LevelTxt = null;
        }
    }
}
