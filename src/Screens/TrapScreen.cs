/*
 * Runs the trap-planning screen that works alongside GameScreen. It snaps and pans the shared
 * camera and lays a tiled grid over the maze. The player picks an entry from a circle list, then
 * taps cells to place, rotate or mark traps for deletion. Each tap spends or refunds trap gauge
 * and materials in DataManager.PlayerData at once, so the gauge readout tracks the pending plan.
 * Init must run before the screen is shown, because showing reads the GameManager and the
 * GridController it supplies. The set button turns pending TrapItems into TrapQueue entries for
 * GameScreen; the back button, when items are pending, asks first and restores gauge and materials
 * on Yes.
 */
namespace OBTANEX.Screens
{
    using System;
    using System.Collections.Generic;
    using OBTANEX;
    using OBTANEX.Data;
    using OBTANEX.DFont;
    using OBTANEX.DGraphics;
    using OBTANEX.DGUI;
    using OBTANEX.Explore;
    using OBTANEX.Lib;
    using OBTANEX.Screens.GameScreenHelpers;
    using OBTANEX.TrapUI;
    using UnityEngine;

    /// <summary>
    /// Pointer input reaches the two InputController handlers, button clicks reach _item_bt_Click,
    /// a list choice reaches _TrapCircleList_Hided and the confirmation result reaches
    /// _MessageBox_Click; all of them share _Traps, _SelectedTrap and _ActiveTrapGrid.
    /// </summary>
    public class TrapScreen : GameScreenBase
    {
        // Tweakables

        /// <summary>
        /// トラップゲージのバーが最大値の時の長さ。
        /// </summary>
        private const float TRAP_GAUGE_BAR_WIDTH = 158.0f;

        /// <summary>
        /// ゲーム開始時点からのカメラの移動上限距離。
        /// </summary>
        private const float CAM_LENGTH_LIMIT = 4.0f;

        // x3d

        /// <summary>
        /// トラップサークルリスト
        /// </summary>
        private TrapCircleList _TrapCircleList = null;

        /// <summary>
        /// 入力制御
        /// </summary>
        private InputController _InputController = null;

        /// <summary>
        /// トラップ辞書
        /// </summary>
        private TrapDictionary _Traps = null;

        /// <summary>
        /// グリッド
        /// </summary>
        private GameObject _Grid = null;

        /// <summary>
        /// パーツを集約するオブジェクト
        /// </summary>
        private GameObject _Parent = null;

        /// <summary>
        /// 選択中のトラップ
        /// </summary>
        private Trap _SelectedTrap = null;

        /// <summary>
        /// Confirmation box shown when leaving with pending traps; while it is shown, MouseUp
        /// returns before any grid handling.
        /// </summary>
        private MessageBox _MessageBox = null;

        /// <summary>
        /// Right-side stick that pans the camera in Update; it gets the first claim on every press
        /// and release.
        /// </summary>
        private AnalogStick _AnalogStick_R = null;

        /// <summary>
        /// World bound for the camera root, supplied by Init; the rect's x and xMax clamp world x,
        /// and its y and yMax clamp world z.
        /// </summary>
        private Rect _LimitRect;

        // 2D

        /// <summary>
        /// グリッド描画制御
        /// </summary>
        private GridController _GridController = null;

        /// <summary>
        /// アクティブトラップグリッド一覧
        /// </summary>
        private List<DPoint> _ActiveTrapGrid = null;

        /// <summary>
        /// Numeric gauge readout, zero-padded to three digits by _UpdateTrapGauge.
        /// </summary>
        private TextObj _TrapGaugeTxt = null;

        /// <summary>
        /// Gauge fill whose width _UpdateTrapGauge scales by the gauge ratio. The back image shares
        /// this rect at full width, so it stays full length while the bar narrows.
        /// </summary>
        private ImageObj _TrapGaugeBarImg = null;

        /// <summary>
        /// ゲーム画面へ送るキュー用
        /// </summary>
        public List<TrapQueue> TrapQueue = new List<TrapQueue>();

        /// <summary>
        /// 一覧呼び出しボタン
        /// </summary>
        private ImageObj _ShowTrapBt = null;

        /// <summary>
        /// 開始時点の素材の残数
        /// </summary>
        private int[] _StartMatCount = new int[4];

        /// <summary>
        /// カメラの開始時点のポジション
        /// </summary>
        private Vector3 _CamStartPos;

        /// <summary>
        /// トラップ画面
        /// </summary>
        public TrapScreen() : base("trap_status_bottom")
        {
            // The small font is used only for the gauge number; the middle font sizes every button
            // label.
            var fontSmall = DataManager.GetFont(SpriteFont.Type.Multi_S);
            var fontMiddle = DataManager.GetFont(SpriteFont.Type.Multi_M);
            // Measured so the list button's label rectangle is exactly as wide as its localized
            // text.
            var labelRect = fontMiddle.GetRect(MsgLib.get("trap/show_list"), DScreen.Rect);
            // -- アイテム一覧ボタン
            this._ShowTrapBt = new ImageObj(2,
                                            new Rect(277.0f, 547.0f, 252.0f, 90.0f),
                                            DataManager.GetTexture("s_bt_up"),
                                            DataManager.GetTexture("s_bt_down"),
                                            1000);
            // The label is registered with the controller and also stored on the button, so it can
            // be greyed together with the button through Label.SetDisableColor.
            this._ShowTrapBt.Label = this._ImageObjController.Add(new TextObj(new Rect(317.0f, 575.0f, labelRect.width, fontMiddle.LineHeight),
                                                           MsgLib.get("trap/show_list"),
                                                           fontMiddle,
                                                           Color.white,
                                                           2000)) as TextObj;
            // The list button is created with ID 2, which routes its clicks to case 2 of
            // _item_bt_Click.
            this._ShowTrapBt.Click += this._item_bt_Click;
            this._ImageObjController.Add(this._ShowTrapBt);
            // -- もどるボタン。
            this._Button_Left.Label = new TextObj(new Rect(50.0f, 575.0f, 100.0f, fontMiddle.LineHeight),
                                                  MsgLib.get("menu/back"),
                                                  fontMiddle,
                                                  Color.white,
                                                  2000);
            this._ImageObjController.Add(this._Button_Left.Label);
            // -- 設置ボタン
            this._Button_Right.Label = new TextObj(new Rect(745.0f, 575.0f, 150.0f, fontMiddle.LineHeight),
                                                   MsgLib.get("trap/set"),
                                                   fontMiddle,
                                                   Color.yellow,
                                                   2000);
            // The set label starts yellow, but _ShowX3DObject greys the set button until a trap
            // has been chosen.
            this._ImageObjController.Add(this._Button_Right.Label);
            // -- 入力制御を初期化する
            this._InputController = new InputController();
            // All pointer input for this screen passes through these two handlers. They hand it in
            // priority order to the stick, the UI, the circle list or the grid.
            this._InputController.MouseUp += this._InputController_MouseUp;
            this._InputController.MouseDown += this._InputController_MouseDown;
            // -- メッセージボックスを初期化する
            this._MessageBox = new MessageBox(this._ImageObjController, this._3DRect);
            // Yes and No come back through _MessageBox_Click.
            this._MessageBox.Click += this._MessageBox_Click;
            // -- トラップサークルリストを初期化する
            this._TrapCircleList = new TrapCircleList(this._InputController, this._ImageObjController);
            // Hided fires when the player picks an entry. The handler re-enables the buttons and
            // builds the cells the next tap may act on.
            this._TrapCircleList.Hided += this._TrapCircleList_Hided;
            // -- トラップ辞書を初期化する
            this._Traps = new TrapDictionary();
            // -- 親ノードを作る場所
            this._Parent = new GameObject("trap");
            // -- グリッドプレハブを作る場所
            this._Grid = UnityEngine.Object.Instantiate(Resources.Load("res/model/plane")) as GameObject;
            this._Grid.name = "trap_grid_parent";
            this._Grid.renderer.material.shader = Shader.Find("Transparent/Constant");
            this._Grid.renderer.material.mainTexture = Resources.Load("res/trap_ui/grid") as Texture;
            // Parented under _Parent, so destroying _Parent in UnRegisterScreen also destroys the
            // plane, since Unity destroys children with their parent.
            this._Grid.transform.parent = this._Parent.transform;
            // Render queue 4000 comes after Unity's geometry and transparent queues, so the grid
            // texture is drawn over the maze.
            this._Grid.renderer.material.renderQueue = 4000;
            // Stays invisible until _ShowX3DObject sizes it to the current maze.
            this._Grid.renderer.enabled = false;
            // -- キャラクター画面用アナログスティック
            this._AnalogStick_R = new AnalogStick(780, 10, true, "analog_stick_3");

            // -- Trap Gauge
            this._ImageObjController.Add(new TextObj(new Rect(10f, 76f, 70f, fontMiddle.LineHeight),
                                         MsgLib.get("trap/tp"),
                                         fontMiddle,
                                         Color.white,
                                         2000));
            // Created without text; _UpdateTrapGauge fills it each time the gauge changes.
            this._TrapGaugeTxt = new TextObj(new Rect(170.0f, 89.0f, 75.0f, fontSmall.LineHeight),
                                             fontSmall,
                                             Color.white,
                                             false,
                                             2000);
            this._ImageObjController.Add(this._TrapGaugeTxt);
            this._TrapGaugeBarImg = new ImageObj(0,
                                                 new Rect(93.0f, 72.0f, TrapScreen.TRAP_GAUGE_BAR_WIDTH, 40.0f),
                                                 DataManager.GetTexture("trap_gauge_bar"),
                                                 null,
                                                 1000);
            // The frame rect (80, 63, 182 by 60) encloses the bar and back rect (93, 72, 158 by
            // 40).
            var TrapGaugeOverImg = new ImageObj(0,
                                                new Rect(80.0f, 63.0f, 182.0f, 60.0f),
                                                DataManager.GetTexture("trap_gauge_over"),
                                                null,
                                                2000);
            var TrapGaugeBackImg = new ImageObj(0,
                                                new Rect(93.0f, 72.0f, TrapScreen.TRAP_GAUGE_BAR_WIDTH, 40.0f),
                                                DataManager.GetTexture("trap_gauge_back"),
                                                null,
                                                900);
            // These three images are decoration only, so they take no part in mouse hit testing.
            this._TrapGaugeBarImg.IsMouseEnabled = false;
            TrapGaugeOverImg.IsMouseEnabled = false;
            TrapGaugeBackImg.IsMouseEnabled = false;
            this._ImageObjController.Add(this._TrapGaugeBarImg);
            this._ImageObjController.Add(TrapGaugeOverImg);
            this._ImageObjController.Add(TrapGaugeBackImg);
        }

        /// <summary>
        /// messagebox の button が押された時
        /// </summary>
        private void _MessageBox_Click(MessageBox.Buttons button)
        {
            // Case 0 of _item_bt_Click switches the camera off before showing the box, so it is
            // switched back on whichever button was pressed.
            DCamera.Main.gameObject.active = true;
            switch(button)
            {
            case MessageBox.Buttons.Yes:
                // Yes discards the plan. The list is closed, the gauge is set to its maximum, and
                // each held material gets back the count snapshotted in _ShowX3DObject, which
                // undoes the spending done by _AddTrapGaugeValue.
                if(this._TrapCircleList.IsShow)
                {
                    this._TrapCircleList.Remove();
                }
                // -- トラップゲージを戻す
                DataManager.PlayerData.TrapGauge = DataManager.PlayerData.TrapGaugeMax;
                // -- 素材も戻しておく
                for(int i = 0; i < AG04Lib.ItemMaterialKeyList.Length; i++)
                {
                    string key = AG04Lib.ItemMaterialKeyList[i];
                    // Materials the player no longer holds are skipped, so only held materials are
                    // reset to the snapshot.
                    if(DataManager.PlayerData.ContainsItem(key))
                    {
                        var item = DataManager.PlayerData.GetItem(key);
                        item.stackNum = this._StartMatCount[i];
                    }
                }
                // The screen hides before GameScreen is re-added. _HideX3DObject then hides the
                // pending TrapItems and clears the grid layers, so none of them are queued.
                this.Hide(GUIScreen.ScrollType.None);
                MainBehaviour.AddScreen(ScreenBase.ScreenType.GameScreen, GUIScreen.ScrollType.Fast);
                break;

            case MessageBox.Buttons.No:
                // No keeps the plan and re-enables the three buttons disabled when the box opened;
                // their grey colouring was already cleared in case 0.
                this._Button_Left.IsMouseEnabled = true;
                this._Button_Right.IsMouseEnabled = true;
                this._ShowTrapBt.IsMouseEnabled = true;
                break;
            }
        }
        /// <summary>
        /// gamescreen から初期化される
        /// </summary>
        /// <param name="gm">ゲームマネージャ</param>
        /// <param name="grid">グリッドコントローラ</param>
        /// <param name="limit_rect">カメラ移動範囲</param>
        public void Init(GameManager gm, GridController grid, Rect limit_rect)
        {
            // Must run before the screen is shown. _ShowX3DObject reads the GameManager's maze,
            // and the grid handlers draw through the GridController given here.
            this.GameManager = gm;
            this._GridController = grid;
            this._LimitRect = limit_rect;
            // -- トラップ一覧を初期化する
            this._TrapCircleList.Init();
        }

        /// <summary>
        /// 3Dオブジェクトを表示する処理
        /// </summary>
        protected override void _ShowX3DObject()
        {
            base._ShowX3DObject();
            DCamera.Main.gameObject.active = true;
            DCamera.Main.rect = DCamera.RectGame;
            // -- カメラは最初の位置から移動できない
            this._CamStartPos = DCamera.RootObject.transform.position;
            // -- 表示時にカメラのアングルをまっすぐ直しておく
            var rotationDeg = DCamera.Rotation.y;
            // Wraps the yaw into [0, 360) with a floor-based modulo that also handles negatives:
            // -30 becomes 330.
            rotationDeg -= Mathf.Floor(rotationDeg / 360.0f) * 360.0f;
            // Maps the wrapped value to (-180, 180]. After the step above only the second test can
            // fire, so 330 becomes -30 and 180 stays 180.
            if(rotationDeg < -180.0f)
            {
                rotationDeg += 360.0f;
            }
            if(rotationDeg > 180.0f)
            {
                rotationDeg -= 360.0f;
            }
            // Snaps the yaw to a multiple of 90, and each boundary goes to the first branch that
            // includes it. So 45 gives 0, 135 gives 90, and -45 gives -90. -30 gives 0, and 200
            // (-160 after wrapping) gives 180.
            if(rotationDeg >= 0.0f && rotationDeg <= 45.0f)
            {
                rotationDeg = 0.0f;
            }
            else if(rotationDeg >= 45.0f && rotationDeg <= 135.0f)
            {
                rotationDeg = 90.0f;
            }
            else if(rotationDeg >= 135.0f && rotationDeg <= 180.0f)
            {
                rotationDeg = 180.0f;
            }
            else if(rotationDeg >= -180.0f && rotationDeg <= -135.0f)
            {
                rotationDeg = 180.0f;
            }
            else if(rotationDeg >= -135.0f && rotationDeg <= -45.0f)
            {
                rotationDeg = -90.0f;
            }
            else if(rotationDeg >= -45.0f && rotationDeg <= 0.0f)
            {
                rotationDeg = 0.0f;
            }
            // The snapped yaw is handed to DCamera.Anim. Update ignores input while
            // DCamera.IsAnimation holds, so panning waits until this animation ends.
            DCamera.Anim(0.5f, -90.0f, rotationDeg, TrapScreen.CAM_LENGTH_LIMIT + 1.5f);
            // -- ゲーム画面から持ってくるライトをこの画面だけで使用する
            GameObject light = ((GameScreen)MainBehaviour.GetScreen(ScreenBase.ScreenType.GameScreen)).Light;
            light.transform.parent = DCamera.RootObject.transform;
            light.transform.position = DCamera.RootObject.transform.position + new Vector3(0.0f, 0.7f, 0.0f);
            // -- グリッドの表示
            this._Grid.renderer.enabled = true;
            // The plane is centred on the maze at Width/2 + 0.5 and Height/2 + 0.5, just above the
            // floor, and scaled to Width by Height. Its texture is tiled the same number of times,
            // so a 20 by 12 maze gets a 20 by 12 repeat centred at (10.5, 6.5).
            this._Grid.transform.position = new Vector3((this.GameManager.dm.maze.Width / 2.0f) + 0.5f, 0.05f, (this.GameManager.dm.maze.Height / 2.0f) + 0.5f);
            this._Grid.transform.localScale = new Vector3(this.GameManager.dm.maze.Width, 1.0f, this.GameManager.dm.maze.Height);
            this._Grid.renderer.material.SetTextureScale("_MainTex", new Vector2(this.GameManager.dm.maze.Width, this.GameManager.dm.maze.Height));

            // -- ボタンを有効にしておく
            this._Button_Left.IsMouseEnabled = true;
            // The set and list buttons start disabled and grey because the circle list opens next;
            // _TrapCircleList_Hided enables them once a choice is made.
            this._Button_Right.IsMouseEnabled = false;
            this._Button_Right.SetDisableColor(true);
            this._Button_Right.Label.SetDisableColor(true);
            this._ShowTrapBt.IsMouseEnabled = false;
            this._ShowTrapBt.SetDisableColor(true);
            this._ShowTrapBt.Label.SetDisableColor(true);

            // -- サークルリストを表示しておく
            this._TrapCircleList.Show();

            // Gauge text, bar and material labels are refreshed before the snapshot below, which
            // reads the same PlayerData counts.
            this._UpdateTrapGauge();

            // Snapshots each held material's count at show time, indexed like ItemMaterialKeyList;
            // the Yes branch of _MessageBox_Click writes it back. Slots for materials not held are
            // left unchanged.
            for(int i = 0; i < AG04Lib.ItemMaterialKeyList.Length; i++)
            {
                string key = AG04Lib.ItemMaterialKeyList[i];
                if(DataManager.PlayerData.ContainsItem(key))
                {
                    var item = DataManager.PlayerData.GetItem(key);
                    this._StartMatCount[i] = item.stackNum;
                }
            }
            SoundController.EffPlay("sys_gear");
        }

        /// <summary>
        /// トラップゲージを更新する
        /// </summary>
        private void _UpdateTrapGauge()
        {
            // Only the gauge value is zero-padded to three digits, not the maximum. At 7 of 200 it
            // shows "007/200", at 45 "045/200", and at 120 "120/200".
            string tp_str = DataManager.PlayerData.TrapGauge + "/" + DataManager.PlayerData.TrapGaugeMax;
            if(DataManager.PlayerData.TrapGauge < 10)
            {
                tp_str = "00" + tp_str;
            }
            else if(DataManager.PlayerData.TrapGauge < 100)
            {
                tp_str = "0" + tp_str;
            }
            this._TrapGaugeTxt.SetText(tp_str);
            // -- トラップゲージの描画
            float rate = (float)DataManager.PlayerData.TrapGauge / (float)(DataManager.PlayerData.TrapGaugeMax);
            this._TrapGaugeBarImg.width = (rate * DScreen.ScreenScaleX) * TrapScreen.TRAP_GAUGE_BAR_WIDTH;
            // Material labels are refreshed with the gauge because placing, cancelling and
            // deleting change material counts together with the gauge.
            this._RefreshMaterialLabel();
        }

        /// <summary>
        /// Runs on every exit path. After the base hide and clearing the log line, each held
        /// material whose count has dropped to zero or below is passed to SubItem with 1.
        /// </summary>
        public override void Hide(GUIScreen.ScrollType scrollType)
        {
            base.Hide(scrollType);
            this._LogText.SetText(string.Empty);
            for(int i = 0; i < AG04Lib.ItemMaterialKeyList.Length; i++)
            {
                string key = AG04Lib.ItemMaterialKeyList[i];
                if(DataManager.PlayerData.ContainsItem(key))
                {
                    Item item = DataManager.PlayerData.GetItem(key);
                    if(item.stackNum <= 0)
                    {
                        DataManager.PlayerData.SubItem(item, 1);
                    }
                }
            }
        }

        /// <summary>
        /// 3Dオブジェクトを非表示にする処理
        /// </summary>
        protected override void _HideX3DObject()
        {
            // The pending TrapItems are hidden and the dictionary emptied, so the next show starts
            // with no plan. The trap0, trap1 and trap2 layers drawn by this screen are cleared
            // from the shared GridController.
            base._HideX3DObject();
            DCamera.Main.gameObject.active = false;
            // -- グリッドの表示を切る
            this._Grid.renderer.enabled = false;
            // -- トラップ一覧を削除する
            for(int i = 0; i < this._Traps.Count; i++)
            {
                var trap = this._Traps[i];
                trap.Hide();
            }
            this._Traps.Clear();

            this._GridController.Clear("trap0");
            this._GridController.Clear("trap1");
            this._GridController.Clear("trap2");
        }

        public override void UnRegisterScreen()
        {
            // Tears down everything the constructor built, detaching each event handler before its
            // owner is disposed. Destroying _Parent also removes the grid plane parented under it.
            base.UnRegisterScreen();
            // -- 3Dオブジェクトの破棄
            UnityEngine.Object.Destroy(this._Parent);
            this._Parent = null;
            // -- トラップ一覧を破棄
            for(int i = 0; i < this._Traps.Count; i++)
            {
                var trap = this._Traps[i];
                // Each TrapItem is disposed before the dictionary itself is disposed.
                trap.Dispose();
            }
            this._Traps.Dispose();
            this._Traps = null;
            // -- グリッドを破棄
            this._Grid = null;
            // -- TrapCircleList を破棄する
            this._TrapCircleList.Hided -= this._TrapCircleList_Hided;
            this._TrapCircleList.Dispose();
            this._TrapCircleList = null;
            // -- 入力制御を破棄する
            this._InputController.MouseUp -= this._InputController_MouseUp;
            this._InputController.MouseDown -= this._InputController_MouseDown;
            this._InputController.Dispose();
            this._InputController = null;
            // -- 選択中のトラップの破棄
            this._SelectedTrap = null;
            // -- messagebox を破棄する
            this._MessageBox.Click -= this._MessageBox_Click;
            this._MessageBox.Dispose();
            this._MessageBox = null;
            // -- キャラクター画面用アナログスティックの破棄
            this._AnalogStick_R.Dispose();
            this._AnalogStick_R = null;
            // -- アクティブグリッド一覧の破棄
            if(this._ActiveTrapGrid != null)
            {
                this._ActiveTrapGrid.Clear();
            }
            this._ActiveTrapGrid = null;

            this._TrapGaugeTxt = null;
            this._TrapGaugeBarImg = null;

            // TrapQueue is public; it is cleared and nulled here.
            this.TrapQueue.Clear();
            this.TrapQueue = null;

            this._ShowTrapBt = null;

            this._StartMatCount = null;
        }
        #region events

        /// <summary>
        /// Dispatches on the clicked object's ID. The list button is built with ID 2, and Update
        /// also sends the Escape key here through _Button_Left.
        /// </summary>
        protected override void _item_bt_Click(ImageObj sender)
        {
            switch(sender.ID)
            {
            // Back: all three buttons are disabled first. With pending items the player must
            // confirm through the message box; otherwise the screen leaves at once.
            case 0:
                SoundController.EffPlay("sys_select4");
                this._Button_Left.IsMouseEnabled = false;
                this._Button_Right.IsMouseEnabled = false;
                this._ShowTrapBt.IsMouseEnabled = false;
                // -- ゲーム画面で作ったトラップが他に存在するなら
                if(this._Traps.Count > 0)
                {
                    // The camera is switched off while the box is shown; _MessageBox_Click
                    // switches it back on.
                    DCamera.Main.gameObject.active = false;
                    // -- サークルリストを閉じる
                    if(this._TrapCircleList.IsShow)
                    {
                        this._TrapCircleList.Remove();
                    }
                    // -- 無効にしておく
                    this._Button_Right.SetDisableColor(false);
                    this._Button_Right.Label.SetDisableColor(false);
                    this._ShowTrapBt.SetDisableColor(false);
                    this._ShowTrapBt.Label.SetDisableColor(false);
                    this._MessageBox.Show(2000,
                                          MsgLib.get("select/trap_exit?"),
                                          MessageBox.Buttons.Yes | MessageBox.Buttons.No,
                                          MessageBox.TextAlign.Center | MessageBox.TextAlign.Middle,
                                          true,
                                          true);
                }
                // -- なければ素直にもどる
                else
                {
                    // -- サークルリストを閉じる
                    if(this._TrapCircleList.IsShow)
                    {
                        this._TrapCircleList.Remove();
                    }

                    // With nothing pending, there is no gauge or material to restore before
                    // returning to GameScreen.
                    this.Hide(GUIScreen.ScrollType.None);
                    MainBehaviour.AddScreen(ScreenBase.ScreenType.GameScreen, GUIScreen.ScrollType.Fast);
                }
                break;

            // Set: each pending TrapItem becomes a TrapQueue entry. A delete marker becomes an
            // entry with Dir.None and no cid; a placement carries its position, direction and the
            // trap's cid.
            case 1:
                SoundController.EffPlay("sys_select6");
                this._Button_Right.IsMouseEnabled = false;

                // -- トラップキューを作る
                this.TrapQueue.Clear();
                // Each item is hidden after its entry is made. Gauge and materials are not
                // refunded here, so the spending recorded while planning stands.
                for(int i = 0; i < this._Traps.Count; i++)
                {
                    var item = this._Traps[i];
                    // -- 削除開始のみ
                    if(item.IsDelete)
                    {
                        this.TrapQueue.Add(new TrapQueue(item.Pos, AG04Lib.Dir.None, null));
                    }
                    // -- 設置のみ
                    else
                    {
                        this.TrapQueue.Add(new TrapQueue(item.Pos, item.Dir, item.Trap.cid));
                    }
                    // -- 不要になったので破棄。内部で削除完了を検知する
                    item.Hide();
                }

                // The screen leaves before the call is queued on GameScreen.Singleton. The SetTrap
                // call is added only when the queue has entries, and input on both the GameManager
                // and GMCall is then turned off.
                this.Hide(GUIScreen.ScrollType.None);
                MainBehaviour.AddScreen(ScreenBase.ScreenType.GameScreen, GUIScreen.ScrollType.Fast);
                // -- キューにトラップ制御を追加して画面遷移
                if(this.TrapQueue.Count > 0)
                {
                    var call_queue = new GMCallQueue(GMCallQueue.Types.SetTrap);
                    GameScreen.Singleton.AddShowQueue(call_queue);
                    // -- トラップ設置中は入力を受け付けない
                    GameScreen.Singleton.GameManager.isAvailableInput = false;
                    GameScreen.Singleton.GMCall.ChangeAvailableInput(false);
                }

                break;

            // List button: reopens the circle list if it is closed. It disables the set and list
            // buttons until the next Hided event re-enables them.
            case 2:
                // -- 表示されていなかったら表示する処理
                if(!this._TrapCircleList.IsShow)
                {
                    this._TrapCircleList.Show();
                }
                this._Button_Right.IsMouseEnabled = false;
                this._Button_Right.SetDisableColor(true);
                this._Button_Right.Label.SetDisableColor(true);
                this._ShowTrapBt.IsMouseEnabled = false;
                this._ShowTrapBt.SetDisableColor(true);
                this._ShowTrapBt.Label.SetDisableColor(true);
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Called when the circle list closes with a selection. It re-enables the set and list
        /// buttons, then builds the cells the next tap can act on.
        /// </summary>
        private void _TrapCircleList_Hided(TrapInfo select_trap)
        {
            this._Button_Right.IsMouseEnabled = true;
            this._Button_Right.SetDisableColor(false);
            this._Button_Right.Label.SetDisableColor(false);
            this._ShowTrapBt.IsMouseEnabled = true;
            this._ShowTrapBt.SetDisableColor(false);
            this._ShowTrapBt.Label.SetDisableColor(false);

            int range;
            // The delete entry has no trap record, so _SelectedTrap becomes null, which puts
            // MouseUp into delete mode, and a fixed radius of 3 is used. Any other ID is looked up
            // in trapDB for its trap and put_range.
            if(select_trap.ID == "DELETE_TRAP")
            {
                this._SelectedTrap = null;
                range = 3;
            }
            else
            {
                this._SelectedTrap = AG04Lib.trapDB[select_trap.ID];
                range = this._SelectedTrap.put_range;
            }

            // -- アクティブグリッドを作る
            this._ActiveTrapGrid = AreaInfo.getCircleArea(range);
            // The circle offsets from getCircleArea are shifted in place onto the player's
            // position. With the player at (10, 5), offset (1, -2) becomes (11, 3).
            for(int i = 0; i < this._ActiveTrapGrid.Count; i++)
            {
                var pos = this._ActiveTrapGrid[i];
                this._ActiveTrapGrid[i] = pos + this.GameManager.dm.player.pos;
            }
            // -- アクティブグリッドを描画する
            this._GridController.Clear("trap2");
            // All three layers are cleared so marks from the previous choice do not remain.
            this._GridController.Clear("trap1");
            this._GridController.Clear("trap0");
            // -- 削除
            if(select_trap.ID == "DELETE_TRAP")
            {
                // Delete mode marks every Trap unit found in the circle in red on layer trap1, and
                // MouseUp accepts delete taps only on trap1 cells. The whole circle stays in
                // _ActiveTrapGrid and is still drawn green below.
                List<DisplayObject> list = this.GameManager.dm.getUnitList(this._ActiveTrapGrid, null, AG04Lib.Target.both);
                if(list != null)
                {
                    for(int i = 0; i < list.Count; i++)
                    {
                        var item = list[i];
                        // -- トラップのみ
                        if(item is Trap)
                        {
                            this._GridController.Add("trap1", item.pos, 6000, Color.red);
                        }
                    }
                }
            }
            // -- 追加
            else
            {
                // -- 壁の都合上、設置できないグリッドも存在する
                var enableGrid = new List<DPoint>();
                for(int i = 0; i < this._ActiveTrapGrid.Count; i++)
                {
                    var item = this._ActiveTrapGrid[i];
                    // -- 判定
                    if(this.GameManager.dm.isPutable(this._SelectedTrap, item, false))
                    {
                        // -- 壁トラップは、上下左右に地形がある場合かつX字でない時のみ
                        if(this._SelectedTrap.put_wall)
                        {
                            // -- X字のみ除外
                            if(!this.GameManager.dm.maze.GetPoleGridFlag(item.X, item.Y))
                            {
                                if(!this.GameManager.dm.maze.GetMoveGridFlag(item.X + 1, item.Y) ||
                                   !this.GameManager.dm.maze.GetMoveGridFlag(item.X - 1, item.Y) ||
                                   !this.GameManager.dm.maze.GetMoveGridFlag(item.X, item.Y + 1) ||
                                   !this.GameManager.dm.maze.GetMoveGridFlag(item.X, item.Y - 1))
                                {
                                    enableGrid.Add(item);
                                }
                            }
                        }
                        // -- 通常トラップは、背景のみ
                        else
                        {
                            enableGrid.Add(item);
                        }
                    }
                }
                this._ActiveTrapGrid = enableGrid;            
            }
            // Green trap0 cells show where the current choice may act; _IsActiveTrapGrid checks
            // taps against the same list.
            this._GridController.Add("trap0", this._ActiveTrapGrid, 5000, Color.green);
        }
        private void _InputController_MouseDown()
        {
            // The analog stick gets first claim on a press, and only when it does not take it does
            // the UI see the press. A press inside the 3D area while the circle list is open also
            // starts dragging the list.
            if(!this._AnalogStick_R.MouseDown(this._InputController.MousePos))
            {
                this._ImageObjController.MouseDown(this._InputController.MousePos);
                if(this._TrapCircleList.IsShow)
                {
                    if(this._3DRect.Contains(this._InputController.MousePos))
                    {
                        this._TrapCircleList.StartDrag();
                    }
                }
            }
        }
        private void _InputController_MouseUp()
        {
            // A release ends the stick if it is active; otherwise the UI sees it and the checks
            // below decide whether it reaches the grid. An open message box blocks it, an open
            // circle list consumes it, and drags and releases outside the 3D area are ignored.
            if(this._AnalogStick_R.IsInput)
            {
                this._AnalogStick_R.MouseUp(this._InputController.MousePos);
            }
            else
            {
                this._ImageObjController.MouseUp(this._InputController.MousePos);
                // -- messagebox が有効なら回避する
                if(this._MessageBox.IsShow)
                {
                    return;
                }
                // -- サークルリストが有効なら回避する
                if(this._TrapCircleList.IsShow)
                {
                    this._TrapCircleList.MouseUp();
                    this._TrapCircleList.EndDrag();
                    return;
                }
                // -- ドラッグ中は回避する
                if(this._InputController.IsDrag)
                {
                    return;
                }
                // -- 3Dリアから漏れた時は回避する
                if(!this._3DRect.Contains(this._InputController.MousePos))
                {
                    return;
                }
                // The tap position comes from the InputController's grid cell, not the screen
                // coordinates.
                var pos = new DPoint(this._InputController.Grid.X, this._InputController.Grid.Y);

                // -- トラップを選択中
                if(this._SelectedTrap != null)
                {
                    // -- トラップを設置可能グリッドからのみ設置可能
                    if(this._IsActiveTrapGrid(pos))
                    {
                        // ---- マーカーを消す
                        this._GridController.Clear("trap1");
                        this._GridController.Clear("trap2");
                        // ---- さらに選択タイルが他のトラップであれば、以前のトラップを破棄する
                        TrapItem trap = this._Traps[pos];
                        // Placement mode: a different trap already on this cell is cancelled
                        // first. Its own act and material cost are refunded and it is removed, so
                        // the cell counts as empty. A trap of the same type goes straight to
                        // rotation.
                        if(trap != null && this._SelectedTrap != trap.Trap)
                        {
                            // -- 設置キャンセル
                            this._AddTrapGaugeValue(true, trap.Trap.act, trap.Trap.material);
                            trap.Hide();
                            this._Traps.Remove(pos);
                            trap = null;
                        }
                        // -- トラップが存在していないなら、
                        if(trap == null)
                        {
                            // -- ちゃんとトラップゲージ足りてるか調べろ
                            if(this._CheckTrapGaugeValue(this._SelectedTrap.act, this._SelectedTrap.material))
                            {
                                // The cost is checked before anything is created. If the gauge or
                                // a material falls short, trap stays null, nothing changes on the
                                // cell, and the log shows the reason.
                                trap = new TrapItem(this._Parent, pos, this._SelectedTrap, this.GameManager.dm.maze);
                                this._Traps.Add(pos, trap);
                                // -- 足りるのでトラップゲージを消費する。
                                this._AddTrapGaugeValue(false, this._SelectedTrap.act, this._SelectedTrap.material);
                            }
                        }
                        // -- トラップが存在しているなら、
                        if(trap != null)
                        {
                            // -- 回転して、
                            if(trap.Next())
                            {
                                // -- 最後まで行ったので
                                this._AddTrapGaugeValue(true, this._SelectedTrap.act, this._SelectedTrap.material);
                                // Every tap advances the item with Next, including the tap that
                                // just created it. When Next reports the end of its cycle, the
                                // trap's cost is refunded and the cell is freed. The refund can
                                // use _SelectedTrap because a different type on the cell was
                                // replaced above.
                                this._Traps.Remove(pos);
                            }
                            else
                            {
                                // -- 効果範囲グリッドを生成しておく
                                this._GridController.Add("trap1",
                                                         this._SelectedTrap.getArea(trap.Pos, trap.Dir, true, true, null),
                                                         10000,
                                                         Color.blue);
                                // While the item is still in its cycle, trap1 shows the blue area
                                // from getArea and trap2 the red area from getExecArea for its
                                // current position and direction.
                                this._GridController.Add("trap2",
                                                         this._SelectedTrap.getExecArea(trap.Pos, trap.Dir, true, true, null),
                                                         10000,
                                                         Color.red);
                            }
                            // -- トラップゲージの値の増減ここで終わり
                            this._UpdateTrapGauge();
                        }
                    }
                }
                // -- トラップを選択していない場合で、
                else
                {
                    // -- 削除可能グリッドだったとき
                    if(this._GridController.IsGrid("trap1", pos))
                    {
                        // Delete mode reacts only on cells marked on trap1. A first tap reserves
                        // DELETE_TRAP_ACT gauge and creates a TrapItem with no trap as the delete
                        // marker. Later taps advance it with Next, and at the end of its cycle the
                        // reservation is refunded and the marker removed.
                        TrapItem trap = this._Traps[pos];
                        // -- 存在していないなら、
                        if(trap == null)
                        {
                            // -- トラップ変更用に10TPは確保されているはずなので、無いとかありえない
                            if(this._CheckTrapGaugeValue(TrapCircleList.DELETE_TRAP_ACT, null))
                            {
                                trap = new TrapItem(this._Parent, pos, null, null);
                                this._Traps.Add(pos, trap);
                                this._AddTrapGaugeValue(false, TrapCircleList.DELETE_TRAP_ACT, null);
                            }
                        }
                        // -- 存在しているか削除用の10TP確保が終わっていたら、
                        if(trap != null)
                        {
                            // -- 回転する
                            if(trap.Next())
                            {
                                // -- 削除まで行ったら削除する
                                this._AddTrapGaugeValue(true, TrapCircleList.DELETE_TRAP_ACT, null);
                                this._Traps.Remove(pos);
                            }
                            // -- トラップゲージの値の増減ここで終わり
                            this._UpdateTrapGauge();
                        }
                    }
                }
            }
        }

        #endregion
        #region public static method

        /// <summary>
        /// 素材の配置を素材の変換用０レートで計算しなおして返す
        /// </summary>
        /// <param name="need_mat"></param>
        /// <returns></returns>
        public static int[] ChangeTrapMatRateValue(int[] need_mat)
        {
            // A null cost, as used for delete markers, stays null, which makes both callers skip
            // the material step.
            if(need_mat == null)
            {
                return null;
            }
            int[] rate_mat = new int[4];
            // Each required amount is scaled by the player's percentage rate for its slot using
            // integer division, which truncates. Need 3 at rate 50 gives 1; need 5 at rate 100
            // gives 5. Only the first need_mat.Length of the four slots are filled; the rest stay
            // 0.
            int[] rate = GameScreen.Singleton.GameManager.dm.player.getMtRate(false);
            for(int i = 0; i < need_mat.Length; i++)
            {
                rate_mat[i] = (need_mat[i] * rate[i]) / 100;
            }
            return rate_mat;
        }

        #endregion
        #region private method

        /// <summary>
        /// トラップゲージの使用を記録する
        /// </summary>
        /// <param name="is_add"></param>
        /// <param name="act"></param>
        /// <param name="need_mat"></param>
        private void _AddTrapGaugeValue(bool is_add, int act, int[] need_mat)
        {
            // Costs go through the material rate first, matching the amounts _CheckTrapGaugeValue
            // tested. v is -1 for spending and +1 for a refund: act 10 on a gauge of 50 leaves 40
            // when spent, and a refund brings it back to 50.
            need_mat = ChangeTrapMatRateValue(need_mat);
            int v = 1;
            if(!is_add)
            {
                v = -1;
            }
            DataManager.PlayerData.TrapGauge += act * v;
            if(need_mat != null)
            {
                // Only materials the player holds are changed; a material not held is skipped even
                // when its converted need is non-zero.
                for(int i = 0; i < AG04Lib.ItemMaterialKeyList.Length; i++)
                {
                    string key = AG04Lib.ItemMaterialKeyList[i];
                    if(DataManager.PlayerData.ContainsItem(key))
                    {
                        var item = DataManager.PlayerData.GetItem(key);
                        item.stackNum += need_mat[i] * v;
                    }
                }
            }
        }
        /// <summary>
        /// トラップゲージの使用をチェックする
        /// </summary>
        /// <param name="act"></param>
        /// <param name="need_mat"></param>
        /// <returns></returns>
        private bool _CheckTrapGaugeValue(int act, int[] need_mat)
        {
            // Tests without changing anything. The gauge must be at least act, and no converted
            // need may exceed the held count; a non-zero need on a material not held also fails. A
            // material shortage overwrites a gauge message, the scan stops at the first short
            // material, and any failure plays the alarm.
            need_mat = ChangeTrapMatRateValue(need_mat);
            bool ret = true;
            // -- ゲージを叩けるかチェック
            if(DataManager.PlayerData.TrapGauge < act)
            {
                ret = false;
                this._LogText.SetText(MsgLib.get("trap/tp_miss"));
            }
            // -- 素材も叩けるかチェック
            if(need_mat != null)
            {
                for(int i = 0; i < AG04Lib.ItemMaterialKeyList.Length; i++)
                {
                    string key = AG04Lib.ItemMaterialKeyList[i];
                    if(DataManager.PlayerData.ContainsItem(key))
                    {
                        var item = DataManager.PlayerData.GetItem(key);
                        if(need_mat[i] > item.stackNum)
                        {
                            ret = false;
                            this._LogText.SetText(MsgLib.get("trap/mat_miss"));
                            break;
                        }
                    }
                    // -- そもそも所持してない（０個以下の素材 - ０個ではない場合のみ
                    else if(need_mat[i] > 0)
                    {
                        ret = false;
                        this._LogText.SetText(MsgLib.get("trap/mat_miss"));
                        break;
                    }
                }
            }
            if(!ret)
            {
                SoundController.EffPlay("sys_alarm");
            }
            return ret;
        }

        /// <summary>
        /// アクティブグリッドの中に入っているか調べ、該当すればtrueを返す
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        private bool _IsActiveTrapGrid(DPoint point)
        {
            // isPutable is tested again at tap time before the list search. The list holds the
            // cells computed when the trap was chosen, and each is compared with ==.
            if(this.GameManager.dm.isPutable(this._SelectedTrap, point, false))
            {
                for(int i = 0; i < this._ActiveTrapGrid.Count; i++)
                {
                    var grid = this._ActiveTrapGrid[i];
                    if(grid == point)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion
        #region public override method

        public override void OnGUI()
        {
            // Nothing is drawn until the 3D side is initialised. Traps, circle list, UI and stick
            // are drawn in that order, before the base screen.
            if(this._IsX3DInited)
            {
                this._Traps.OnGUI();
                this._TrapCircleList.OnGUI();
                this._ImageObjController.OnGUI();
                this._AnalogStick_R.OnGUI();
            }
            base.OnGUI();
        }

        public override void Update()
        {
            // Input runs only once the 3D side is ready and the camera is not animating, so the
            // snap from _ShowX3DObject finishes first. Escape acts as the back button while that
            // button is enabled.
            if(this._IsX3DInited)
            {
                if(!DCamera.IsAnimation)
                {
                    if(this._Button_Left.IsMouseEnabled && Input.GetKey(KeyCode.Escape))
                    {
                        this._item_bt_Click(this._Button_Left);
                    }
                    else
                    {
                        this._InputController.Update();
                        this._AnalogStick_R.Update(this._InputController.MousePos);
                        // -- アナログカメラ移動
                        if(this._AnalogStick_R.IsInput)
                        {
                            // The stick vector is split into length and angle, and the angle is
                            // turned by the camera's yaw so the push direction follows the view.
                            // The move is applied at up to CAM_LENGTH_LIMIT units per second, with
                            // z negated.
                            float mag = Mathf.Sqrt(Mathf.Pow(this._AnalogStick_R.Value.x, 2.0f) + Mathf.Pow(this._AnalogStick_R.Value.y, 2.0f));
                            float angle = Mathf.Atan2(this._AnalogStick_R.Value.y, this._AnalogStick_R.Value.x);
                            angle += DCamera.Rotation.y * Mathf.Deg2Rad;
                            var move = new Vector2(Mathf.Cos(angle) * mag, Mathf.Sin(angle) * mag);
                            DCamera.MovePos(move.x * TrapScreen.CAM_LENGTH_LIMIT * Time.deltaTime,
                                            0.0f,
                                            move.y * -TrapScreen.CAM_LENGTH_LIMIT * Time.deltaTime);
                            // -- 移動範囲のリミッター
                            Vector3 cam_pos = DCamera.RootObject.transform.position;
                            // Keeps the camera within CAM_LENGTH_LIMIT of its position at show
                            // time. angle2 points from the start towards the camera, and the
                            // camera is put back on the circle along that line. From start (0, 0),
                            // a camera at (5, 0) gives angle2 = 2pi and lands at (4, 0).
                            if(Vector3.Distance(this._CamStartPos, cam_pos) > TrapScreen.CAM_LENGTH_LIMIT)
                            {
                                float angle2 = Mathf.Atan2(this._CamStartPos.z - cam_pos.z, this._CamStartPos.x - cam_pos.x) + Mathf.PI;
                                float lengthX = Mathf.Cos(angle2) * TrapScreen.CAM_LENGTH_LIMIT;
                                float lengthZ = Mathf.Sin(angle2) * TrapScreen.CAM_LENGTH_LIMIT;
                                cam_pos = this._CamStartPos;
                                cam_pos.x += lengthX;
                                cam_pos.z += lengthZ;
                            }
                            // The result is then clamped to _LimitRect, with the rect's y range
                            // bounding world z.
                            if(this._LimitRect.x > cam_pos.x)
                            {
                                cam_pos.x = this._LimitRect.x;
                            }
                            if(this._LimitRect.y > cam_pos.z)
                            {
                                cam_pos.z = this._LimitRect.y;
                            }
                            if(this._LimitRect.xMax < cam_pos.x)
                            {
                                cam_pos.x = this._LimitRect.xMax;
                            }
                            if(this._LimitRect.yMax < cam_pos.z)
                            {
                                cam_pos.z = this._LimitRect.yMax;
                            }
                            DCamera.RootObject.transform.position = cam_pos;
                        }
                        // The circle list updates on every frame the screen accepts input, after
                        // the camera has moved.
                        this._TrapCircleList.Update();
                    }
                }
            }
            base.Update();
        }

        #endregion
    }
}
