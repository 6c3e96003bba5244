/*
 * Shows the details of one chosen inventory item and offers three buttons labelled from message
 * keys: use, throw and drop. The caller must set SelectItem before Show, because Show, the button
 * handlers and the stepper callback all read it without a null check. Use and throw hand the item
 * to the game screen and leave. Drop removes a single item at once; for a larger stack it locks
 * the buttons and opens a NumericStepper, and that stepper's Closed event subtracts the chosen
 * count. When the stack reaches zero the screen returns to the item list.
 */
using UnityEngine;
using OBTANEX.DGUI;
using OBTANEX.DFont;
using OBTANEX.Lib;
using OBTANEX.Data;
using OBTANEX.Explore;
using OBTANEX.Screens.GameScreenHelpers;

namespace OBTANEX.Screens
{
    public class ItemSelectScreen : DescScreenBase
    {
        public Item SelectItem;

        private TextObj _DescText;

        private NumericStepper _NumStep;

        public ItemSelectScreen()
            : base
        (new string[]{
            MsgLib.get("select/use"),
            MsgLib.get("select/throw"),
            MsgLib.get("select/drop")
        })
        {
            SpriteFont font = DataManager.GetFont(DFont.SpriteFont.Type.Multi_M);
            // The description text sits to the right of the buttons at x 385. The object that Add
            // returns is kept as a TextObj so _Refresh can set its text later.
            _DescText = _ImageObjController.Add(new TextObj(new Rect(385, 20, 550, 600), font, Color.white, false, 2000)) as TextObj;

            // One stepper is created per screen and reused for every drop. Its Closed handler is
            // detached in UnRegisterScreen.
            _NumStep = new NumericStepper(_ImageObjController);
            _NumStep.Closed += _NumStep_Closed;

            // Only the use and throw labels are tinted yellow; the drop label keeps its default
            // colour.
            _Buttons[0].Label.Color = Color.yellow;
            _Buttons[1].Label.Color = Color.yellow;
        }

        /// <summary>
        /// Runs when the stepper closes. When is_ok is false nothing is removed. When it is true
        /// the chosen count leaves the inventory; for example, a stack of 5 with value 5 falls to
        /// 0, so the screen goes back to the item list instead of refreshing an empty item. In
        /// every other case the buttons are unlocked and _IsButtonClick is cleared, so the next
        /// click is accepted.
        /// </summary>
        void _NumStep_Closed(bool is_ok, int value)
        {
          
            if (is_ok)
            {
                DataManager.PlayerData.SubItem(SelectItem, value);
                if (SelectItem.stackNum <= 0)
                {
                    MainBehaviour.AddScreen(ScreenType.ItemScreen, ScrollType.None);
                    Hide(ScrollType.Right);

                    return;
                }
                _Refresh();
            }
            _SetMouseEnabled(true);
            _IsButtonClick = false;
        }

        /// <summary>
        /// Turns every action button and the back button on or off together, then applies per-item
        /// limits. An important item greys out all action buttons. Button 0 (use) is enabled only
        /// when flag is true and the item type is usable, so a non-usable item never offers use.
        /// </summary>
        private void _SetMouseEnabled(bool flag)
        {
            for(int i=0; i<_Buttons.Count; ++i){
                ImageObj bt = _Buttons[i];
          
                bt.IsMouseEnabled = flag;
                bt.SetDisableColor(false);
                bt.Label.SetDisableColor(false);
     
                // Important items can never be thrown or dropped, whatever the flag says; the use
                // button is set again below.
                if (SelectItem.important)
                {
                    bt.IsMouseEnabled = false;
                    bt.SetDisableColor(true);
                    bt.Label.SetDisableColor(true);
                }
            }

            _BackButton.IsMouseEnabled = flag;

            bool f = flag;
            if (SelectItem.type != Item.ItemType.usable)
                f = false;
            _Buttons[0].IsMouseEnabled = f;
            _Buttons[0].SetDisableColor(!f);
            _Buttons[0].Label.SetDisableColor(!f);
        }

       

        public override void Show(ScrollType scroll_type)
        {
            base.Show(scroll_type);
            // Buttons are re-enabled on every show, because a drop that emptied the stack hides
            // the screen without unlocking them.
            _SetMouseEnabled(true);
            _Refresh();
        }

        private void _Refresh()
        {
            // Builds the name, then " x " and the count (for example " x 3"), a blank line, and
            // the description.
            _DescText.SetText(SelectItem.getName() + " x " + SelectItem.stackNum + "\n\n" + SelectItem.getDescription());
        }

        /// <summary>
        /// Holding the back button (ID -1) goes to the menu screen, whereas a plain click on it
        /// returns to the item list.
        /// </summary>
        protected override void _item_bt_HoldDown(ImageObj sender)
        {
            int id = sender.ID;
            switch (id)
            {
                case -1:
                    //戻る
                    MainBehaviour.AddScreen(ScreenType.MenuScreen, ScrollType.None);
                    Hide(ScrollType.Right);
                    break;
            }
        }

        protected override void _item_bt_Click(ImageObj sender)
        {
            base._item_bt_Click(sender);
            int id = sender.ID;
            switch (id)
            {
                case -1:
                    //戻る
                    MainBehaviour.AddScreen(ScreenType.ItemScreen, ScrollType.None);
                    Hide(ScrollType.Right);
                    break;
                // Use is queued on the game screen as a UseItem call that carries the item, and
                // then the game screen is shown.
                case 0:
                    //使う
                    GameScreen.Singleton.AddShowQueue(new GameScreenHelpers.GMCallQueue(GameScreenHelpers.GMCallQueue.Types.UseItem) { Item = SelectItem });
                    MainBehaviour.AddScreen(ScreenType.GameScreen, ScrollType.None);
                    Hide(ScrollType.Right);
                    break;
                // Throw asks the existing game screen to open its throw menu for this item before
                // switching to that screen.
                case 1:
                    //投げる
                    GameScreen scr = MainBehaviour.GetScreen(ScreenType.GameScreen) as GameScreen;
                    scr.ShowThrowItemMenu(SelectItem);
                    MainBehaviour.AddScreen(ScreenType.GameScreen, ScrollType.None);
                    Hide(ScrollType.Right);
                    break;
                case 2:
                    //捨てる
                    if (SelectItem.stackNum == 1)
                    {
                        DataManager.PlayerData.SubItem(SelectItem, 1);
                        MainBehaviour.AddScreen(ScreenType.ItemScreen, ScrollType.None);
                        Hide(ScrollType.Right);
                    }
                    else
                    {
                        // For a larger stack the buttons are locked and the stepper opens with the
                        // current stackNum. The count is applied only later, in _NumStep_Closed.
                        _SetMouseEnabled(false);
                        _NumStep.Show(MsgLib.get("item/help1"), 1, 1, SelectItem.stackNum);
                        _IsButtonClick = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// The stepper handler is detached before disposal, and the references are cleared after
        /// the base teardown.
        /// </summary>
        public override void UnRegisterScreen()
        {
            _NumStep.Closed -= _NumStep_Closed;
            _NumStep.Dispose();
            _NumStep = null;

            base.UnRegisterScreen();
            SelectItem = null;
            _DescText = null;
        }
    }
}
