/*
 * Builds and runs the title screen: a small 3D scene of a character by a campfire in a dungeon,
 * under 2D buttons for new game, continue, the full version and language choice. Init is a
 * coroutine that creates the buttons and scene objects step by step, bumping
 * loaderInfo.SessionIndex and yielding after each step so a loader can report progress. When
 * shown, _ShowX3DObject places the camera and lays out the buttons by whether slot 1's save file
 * exists. Update animates the fire, light and fog, and after a start choice runs a timed fade that
 * walks the character off and hands over to the save or load screen. UnRegisterScreen destroys the
 * scene and unhooks every handler that Init attached.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using System.IO;

using OBTANEX.Data;

using OBTANEX.Explore;
using OBTANEX.DGraphics;
using OBTANEX.DGraphics.MapObj;
using OBTANEX.DGraphics.Queue.Effect;
using OBTANEX.Lib;

using OBTANEX.DGUI;
using OBTANEX.DFont;

namespace OBTANEX.Screens
{
    /// <summary>
    /// Title screen built on X3DScreenBase; the inherited _IsX3DInited flag gates the per-frame
    /// work in Update and the drawing in OnGUI.
    /// </summary>
    public class TitleScreen : X3DScreenBase
    {
        // ローカル

        #region フィールド
        InputController _InputController;
        /// <summary>
        /// Holds every 2D element (buttons, logo, texts); its Color is darkened during the fade,
        /// and its Images list is walked at teardown to unhook click handlers.
        /// </summary>
        ImageObjController _ImageObjController;

        ImageObj _LogoImg;
        ImageObj _NewGameImg;
        ImageObj _ContinueGameImg;
        ImageObj _GetFullVersionImg;
        /// <summary>
        /// Seconds since a start choice; reset by _HideStartTitle and read by Update's fade
        /// timeline.
        /// </summary>
        float _FadeTime = 0;
        /// <summary>
        /// Set by _HideStartTitle, and cleared after the hand-off or whenever the scene is shown
        /// again.
        /// </summary>
        bool _IsFade = false;

        GameObject _Player;
        /// <summary>
        /// Root of the 3D scene objects (player, dungeon, bonfire particles, light, fog, smoke), so
        /// destroying it in UnRegisterScreen removes them together.
        /// </summary>
        GameObject _Parent;
        GameObject _Fog;

        Light _Light1;
        /// <summary>
        /// Three phases, each advanced at its own random rate every frame, so their sines give
        /// independent flicker in the light's range and position.
        /// </summary>
        float _LightRad1 = 0;
        float _LightRad2 = 0;
        float _LightRad3 = 0;

        /// <summary>
        /// Makes sure _FadeOut is called once per fade; FADE_OUT_TIME is the seconds before the
        /// hand-off, and FADE_OUT_TIME2 is the length passed to _FadeOut.
        /// </summary>
        bool _IsFadeOut = false;
        const float FADE_OUT_TIME = 2.0f;
        const float FADE_OUT_TIME2 = 1.5f;
        GameObject _Particle;

        /// <summary>
        /// Base position of the character; during the fade _PlayerZ is added to its Z, and because
        /// _PlayerZSpeed keeps falling the character speeds up along -Z.
        /// </summary>
        Vector3 _PlayerPos = new Vector3(7.0f, 0, 7);
        float _PlayerZ;
        float _PlayerZSpeed;

        MessageBox _MessageBox;
        /// <summary>
        /// Chooses the hand-off target when the fade ends: true loads slot 1 into the save screen,
        /// false starts a new game through the load screen.
        /// </summary>
        bool _IsContinue = false;

        ParticleQueue _BonParticle;
        const int BON_P_TIME = 3;
        /// <summary>
        /// Bonfire particles are updated only when this counter's old value exceeds BON_P_TIME: old
        /// values 0 to 4 give one update every fifth frame.
        /// </summary>
        int _BonParticleTimer = 0;
        MapObjBase _FireMapObj;

        TextObj _LangTxt;
        ImageObj _Lang_Ja_Img;
        ImageObj _Lang_En_Img;

        const int DEBUG_CLICK_COUNT = 10;
        int _DebugClickCount = 0;
        /// <summary>
        /// Hidden debug area, 100 by 100 pixels at the top-left in GUI coordinates; presses inside
        /// it are counted in _DebugClickCount.
        /// </summary>
        Rect _DebugRect = new Rect(0, 0, 100, 100);
        #endregion

        #region コンストラクタ
        #endregion

        #region 初期化
        /// <summary>
        /// Each step ends with SessionIndex++ and a 0.001 s wait, so at least a frame passes
        /// between steps; there are fourteen such steps before LoadingInfo is set.
        /// </summary>
        public IEnumerator Init(LoadScreenHelpers.LoaderInfo loaderInfo)
        {
            float s_time = 0.001f;
            SpriteFont font_s = DataManager.GetFont(SpriteFont.Type.Multi_S);

            _InputController = new InputController();
            _InputController.MouseUp += new InputController.MouseEventHandler(_InputController_MouseUp);
            _InputController.MouseDown += new InputController.MouseEventHandler(_InputController_MouseDown);

            _ImageObjController = new ImageObjController();

            // メッセージボックス
            _MessageBox = new MessageBox(_ImageObjController);
            // Only a box shown with ID 1000 (the overwrite prompt) is handled in
            // _MessageBox_Click.
            _MessageBox.Click += new MessageBox.MouseEventHandler(_MessageBox_Click);
            loaderInfo.SessionIndex++;
            yield return new WaitForSeconds(s_time);

            // The first ImageObj argument is the ID that _item_bt_Click switches on: 0 new game, 1
            // continue, 2 full version, 3 Japanese, 4 English.
            _NewGameImg = new ImageObj(0, new Rect(80, 460, 427, 83), DataManager.GetTexture("new_game_up"), DataManager.GetTexture("new_game_down"), 1000);
            _NewGameImg.Click += new ImageObj.MouseEventHandler(_item_bt_Click);
            _ImageObjController.Add(_NewGameImg);
            loaderInfo.SessionIndex++;
            yield return new WaitForSeconds(s_time);

            _ContinueGameImg = new ImageObj(1, new Rect(80, 330, 427, 83), DataManager.GetTexture("continue_up"), DataManager.GetTexture("continue_down"), 1000);
            _ContinueGameImg.Click += new ImageObj.MouseEventHandler(_item_bt_Click);
            _ImageObjController.Add(_ContinueGameImg);

            _GetFullVersionImg = new ImageObj(2, new Rect(544, 333, 416, 77), DataManager.GetTexture("get_full_version_up"), DataManager.GetTexture("get_full_version_down"), 1000);
            _GetFullVersionImg.Click += new ImageObj.MouseEventHandler(_item_bt_Click);
            _ImageObjController.Add(_GetFullVersionImg);
            loaderInfo.SessionIndex++;
            yield return new WaitForSeconds(s_time);

            // The logo also uses ID 0, but it gets no Click handler and has mouse input turned
            // off.
            _LogoImg = new ImageObj(0, new Rect(27, 40, 650, 210), DataManager.GetTexture("logo"), null, 1000);
            _LogoImg.IsMouseEnabled = false;
            loaderInfo.SessionIndex++;
            yield return new WaitForSeconds(s_time);

            // Both width and height are scaled by ScreenScaleX, which keeps the logo's 650:210
            // ratio.
            _LogoImg.SetRect(new Rect(_LogoImg.Rect.x, _LogoImg.Rect.y, 650.0f * DScreen.ScreenScaleX, 210.0f * DScreen.ScreenScaleX));
            _ImageObjController.Add(_LogoImg);

            _ImageObjController.Add(new TextObj(new Rect(750, 10, 200, font_s.LineHeight), "\rVersion " + CommonLib.GetBundleVersion(), font_s, Color.white, 2000));
            _ImageObjController.Add(new TextObj(new Rect(200, DScreen.BASE_SCREEN_HEIGHT - font_s.LineHeight - 10, 440, font_s.LineHeight), "copyright(c) 2011 Northwind Games. All Rights Reserved.", font_s, Color.white, 2000));
            
            // Add returns the object it was given, so the cast keeps a typed reference for later
            // SetText calls.
            _LangTxt = _ImageObjController.Add(new TextObj(new Rect(730, 540, 190, font_s.LineHeight), font_s, Color.white, false, 2000)) as TextObj;
            _Lang_Ja_Img = _ImageObjController.Add(new ImageObj(3, new Rect(718, 562, 126, 78), DataManager.GetTexture("ja_up"), DataManager.GetTexture("ja_down"), 1000)) as ImageObj;
            _Lang_En_Img = _ImageObjController.Add(new ImageObj(4, new Rect(844, 562, 116, 78), DataManager.GetTexture("en_up"), DataManager.GetTexture("en_down"), 1000)) as ImageObj;

            _Lang_Ja_Img.Click += new ImageObj.MouseEventHandler(_item_bt_Click);
            _Lang_En_Img.Click += new ImageObj.MouseEventHandler(_item_bt_Click);
            // The button for the current language shows its pressed texture and has mouse input
            // off so it can't be picked again; _SetMouseEnabled and the language branch keep this
            // rule.
            if (DataManager.Conf.Lang == SystemLanguage.Japanese)
            {
                _Lang_Ja_Img.SetTexture(DataManager.GetTexture("ja_down"), null);
                _Lang_Ja_Img.IsMouseEnabled = false;
                _LangTxt.SetText("select language - JA");
            }
            else
            {
                _Lang_En_Img.SetTexture(DataManager.GetTexture("en_down"), null);
                _Lang_En_Img.IsMouseEnabled = false;
                _LangTxt.SetText("select language - EN");
            }


            loaderInfo.SessionIndex++;
            yield return new WaitForSeconds(s_time);

            _Parent = new GameObject("parent");

            _Player = Object.Instantiate(Resources.Load("res/model/chr/c001_h")) as GameObject;
            // Same point as _PlayerPos, which the fade later offsets along Z.
            _Player.transform.position = new Vector3(7.0f, 0, 7);
            _Player.transform.parent = _Parent.transform;
            loaderInfo.SessionIndex++;
            yield return new WaitForSeconds(s_time);

            // fire_pos is used both for the fire object and as the emit position of the bonfire
            // particle queue.
            Vector3 fire_pos = new Vector3(0.4f, 0, 0.95f);
            _FireMapObj = new TitleFire(_Parent, "fire", 7, 6, 0, fire_pos, new Vector3(0.2f, 1.0f, 0.75f));
            _FireMapObj.GameObject.transform.position += new Vector3(0, 0.25f, 0);

            GameObject dungeon = Object.Instantiate(Resources.Load("res/model/title_dungeon")) as GameObject;
            dungeon.transform.position = new Vector3(9, 0, 10);
            dungeon.transform.parent = _Parent.transform;
            loaderInfo.SessionIndex++;
            yield return new WaitForSeconds(s_time);

            
            // Upward force and velocity with random spread plus a negative sizeGrow make the
            // particles rise and shrink.
            ParticleParameter p = new ParticleParameter();

            p.worldRotationAxis = new Vector3(-1.228969f, 1.638307f, -1);
            p.rndForce = new Vector3(0.3f, 1, 0.3f);
            p.sizeGrow = -0.6f;
            p.force = new Vector3(0, 1, 0);
            p.localRotationAxis = Vector3.zero;
            p.damping = 1;
            p.doesAnimateColor = false;
            p.velocity = new Vector3(0, 0.6f, 0);
            p.velocityRnd = new Vector3(0.1f,0.6f,0.1f);
            // The queue gets the fire's GameObject through this DisplayObject.
            DisplayObject dobj = new DisplayObject();
            dobj.graphic.GameObject = _FireMapObj.GameObject;
            _BonParticle = new ParticleQueue(dobj, fire_pos, fire_pos, null, -1.0f, 0.0f, "res/texture/g_ball", new Vector3(0.05f, 0.1f, 0.05f),
                                                                                  new Color(1, 1, 0, 0.5f),
                                                                                  p,
                                                                                  "Transparent/Additive",
                                                                                   new Vector2(0, 360),
                                                                                  new Vector2(-60, 60), 0.02f, new Vector3(0.4f, 0.3f, 0.95f), 1.0f);

            _BonParticle.IsEndProc = false;
            // The particle renderer is put under _Parent so it is destroyed with the rest of the
            // scene.
            _BonParticle.GetRender().transform.parent = _Parent.transform;
            loaderInfo.SessionIndex++;
            yield return new WaitForSeconds(s_time);

            // ライト
            GameObject light = new GameObject("light2");
            light.transform.parent = _Parent.transform;
            // Starts at _PlayerPos; Update then keeps it near (7.2, 0.6, 7.2) with a range of 3 ±
            // 0.1.
            light.transform.localPosition = _PlayerPos;
            _Light1 = light.AddComponent<Light>();
            light.light.renderMode = LightRenderMode.ForceVertex;
            light.light.range = 3;
            loaderInfo.SessionIndex++;
            yield return new WaitForSeconds(s_time);

            // フォグ
            _Fog = Object.Instantiate(Resources.Load("res/model/plane")) as GameObject;
            _Fog.name = "fog";
            _Fog.transform.parent = _Parent.transform;
            _Fog.transform.position = new Vector3(6.920946f, 0.4f, 7.487953f);
            // Turned 90° about X and then 10° about Y, so the plane stands upright and is slightly
            // angled.
            _Fog.transform.rotation = Quaternion.AngleAxis(10.0f, Vector3.up) * Quaternion.AngleAxis(90.0f, Vector3.right);
            _Fog.transform.localScale = new Vector3(1.5f, 1, 0.4f);
            _Fog.renderer.material.shader = Shader.Find("Transparent/Additive");
            _Fog.renderer.material.color = new Color(1, 1, 1, 0.3f);
            _Fog.renderer.material.mainTexture = Resources.Load("res/texture/fog") as Texture;
            // Scale (2, -1) tiles the fog texture twice across and flips it vertically; Update
            // scrolls its X offset at 0.05 per second.
            _Fog.renderer.material.SetTextureScale("_MainTex", new Vector2(2, -1));
            loaderInfo.SessionIndex++;
            yield return new WaitForSeconds(s_time);

            // 霧
            _Particle = new GameObject("particle_dark");
            _Particle.transform.parent = _Parent.transform;

            ParticleEmitter pe = _Particle.AddComponent("EllipsoidParticleEmitter") as ParticleEmitter;
            ParticleAnimator pa = _Particle.AddComponent<ParticleAnimator>();
            ParticleRenderer pr = _Particle.AddComponent<ParticleRenderer>();

            _Particle.transform.position = new Vector3(7.1f, 0.6f, 1);
            // The smoke starts without emitting; _HideStartTitle turns emission on when a start
            // choice is made.
            pe.emit = false;
            pe.rndRotation = true;
            pe.minEmission = 10;
            pe.maxEmission = 30;
            pe.minSize = 2;
            pe.maxSize = 3;
            pa.worldRotationAxis = new Vector3(-0.26f, 0.55f, 4);
            pa.rndForce = new Vector3(1, 1, 1);
            pa.force = new Vector3(-1, 1, 3);
            pa.damping = 1;
            pa.sizeGrow = 0;
            pr.materials = new Material[] { new Material(Shader.Find("Transparent/Constant")) };
            pr.materials[0].mainTexture = Resources.Load("res/texture/p_black_smoke") as Texture;
            // A render queue this high puts the black smoke after the other geometry in draw
            // order.
            pr.materials[0].renderQueue = 10000;
            pr.materials[0].color = Color.black;
            pr.maxParticleSize = 1.0f;

            loaderInfo.SessionIndex++;
            yield return new WaitForSeconds(s_time);

            // OnGUI is called once here, before the screen is shown.
            OnGUI();
            loaderInfo.SessionIndex++;
            yield return new WaitForSeconds(s_time);

            // The main camera is switched on for one yielded step and then off again; Show and
            // _ShowX3DObject switch it back on.
            DCamera.Main.gameObject.active = true;
            loaderInfo.SessionIndex++;
            yield return new WaitForSeconds(s_time);

            DCamera.Main.gameObject.active = false;
            loaderInfo.SessionIndex++;
            yield return new WaitForSeconds(s_time);

            DataManager.LoadingInfo = "title done";
        }

        void _MessageBox_Click(MessageBox.Buttons button)
        {
            // Box 1000 is the overwrite prompt from a new game choice: Yes starts the fade with
            // _IsContinue unchanged, No re-enables the buttons that the click disabled.
            int id = _MessageBox.ID;

            switch (id)
            {
                case 1000:
                    switch (button)
                    {
                        case MessageBox.Buttons.Yes:
                            _HideStartTitle();
                            break;
                        case MessageBox.Buttons.No:
                            _SetMouseEnabled(true);
                            break;
                    }
                    break;
            }
        }
        #endregion

        #region フェード
        public override void Show(GUIScreen.ScrollType scroll_type)
        {
            base.Show(scroll_type);
            // Resets the base class's wait timer each time the screen is shown.
            _WaitTimer = _WaitTimeMax;
            _ImageObjController.Show();
            DCamera.Main.gameObject.active = true;
        }

        public override void Hide(GUIScreen.ScrollType scroll_type)
        {
            base.Hide(scroll_type);
            _ImageObjController.Hide();
        }
        #endregion

        #region イベント
        protected override void _ShowX3DObject()
        {
            base._ShowX3DObject();
            SoundController.BGMPlay("bgm_title", 0.5f, 0.5f);

            // The camera is unlimited and fixed just behind the fire; the fade later moves its Z
            // back by up to one unit.
            DCamera.SetLimit(false);
            DCamera.SetPos(7.4f, 0.55f, 7.8f);
            DCamera.SetZoom(0);
            DCamera.SetRot(5, 10);
            DCamera.Main.fieldOfView = 35;
            DCamera.Main.gameObject.active = true;
            DCamera.Main.rect = DCamera.RectFull;

            _NewGameImg.IsVisible = true;
            _LogoImg.IsVisible = true;
            _GetFullVersionImg.IsVisible= true;

            // With a save in slot 1, new game sits at y 460 and continue is shown, with the full
            // version at 333; without one, new game and the full version both move to 395.
            if (File.Exists(DataManager.GetSavePath(DataManager.SaveSlot.Slot1)))
            {
                _NewGameImg.y = 460.0f * DScreen.ScreenScaleY;
                _ContinueGameImg.IsVisible = true;
                _GetFullVersionImg.y = 333.0f * DScreen.ScreenScaleY;
            }
            else
            {
                _NewGameImg.y = 395.0f * DScreen.ScreenScaleY;
                _ContinueGameImg.IsVisible = false;
                _GetFullVersionImg.y = 395.0f * DScreen.ScreenScaleY;
            }

            // Overrides the earlier IsVisible = true: the full version button is shown only if
            // IsDemoVersion returns true.
            _GetFullVersionImg.IsVisible = CommonLib.IsDemoVersion();
            _IsFade = false;
        }

        protected override void _HideX3DObject()
        {
            base._HideX3DObject();
            DCamera.Main.gameObject.active = false;
        }

        public override void UnRegisterScreen()
        {
            base.UnRegisterScreen();

            // The base teardown runs first; destroying _Parent then removes every 3D object
            // parented to it in one call.
            Object.Destroy(_Parent);

            _FireMapObj.Dispose();
            _FireMapObj = null;

            // Removing a new delegate instance works because C# delegate removal matches on target
            // and method.
            _InputController.MouseUp -= new InputController.MouseEventHandler(_InputController_MouseUp);
            _InputController.MouseDown -= new InputController.MouseEventHandler(_InputController_MouseDown);
            _InputController.Dispose();
            _InputController = null;

            // Removes the click handler from each image; images that never had it attached are
            // unaffected.
            foreach (ImageObj o in _ImageObjController.Images)
            {
                o.Click -= new ImageObj.MouseEventHandler(_item_bt_Click);
            }

            _ImageObjController.Dispose();
            _ImageObjController = null;

            _LogoImg = null;
            _NewGameImg = null;
            _ContinueGameImg = null;
            _GetFullVersionImg= null;
            _Player = null;
            _Parent = null;
            _Fog = null;
            _Light1 = null;
            _Particle = null;

            _MessageBox.Click -= new MessageBox.MouseEventHandler(_MessageBox_Click);
            _MessageBox.Dispose();
            _MessageBox = null;

            _BonParticle.Dispose();
            _BonParticle = null;
            _LangTxt = null;
            _Lang_Ja_Img = null;
            _Lang_En_Img = null;
        }

        /// <summary>
        /// ボタン
        /// </summary>
        void _item_bt_Click(ImageObj sender)
        {
            // Every button is disabled first so a second click can't start another action; each
            // branch that stays on the title turns them back on.
            _SetMouseEnabled(false);
            switch (sender.ID)
            {
                case 0:
                    // A visible continue button means slot 1 has a save, so a new game first asks
                    // for confirmation in box 1000.
                    if (_ContinueGameImg.IsVisible)
                    {
                        SoundController.EffPlay("sys_select5");
                        _MessageBox.Show(1000, MsgLib.get("title/override_save?"), MessageBox.Buttons.Yes | MessageBox.Buttons.No, MessageBox.TextAlign.Center, true, true);
                    }
                    else
                    {
                        SoundController.EffPlay("sys_ok");
                        _IsContinue = false;
                        _HideStartTitle();
                    }
                    break;
                case 1:
                    SoundController.EffPlay("sys_ok");
                    _IsContinue = true;
                    _HideStartTitle();
                    break;
                case 2:
                    // The store opens and the title stays active, so the buttons are enabled
                    // again.
                    CommonLib.OpenStore();
                    _SetMouseEnabled(true);
                    break;
                case 3:
                case 4:
                    SoundController.EffPlay("sys_select5");
                    if (sender.ID == 3)
                    {
                        _Lang_Ja_Img.SetTexture(DataManager.GetTexture("ja_down"), null);
                        _Lang_Ja_Img.IsMouseEnabled = false;

                        _Lang_En_Img.SetTexture(DataManager.GetTexture("en_up"), null);
                        _Lang_En_Img.IsMouseEnabled = true;

                        _LangTxt.SetText("select language - JA");
                        DataManager.Conf.Lang = SystemLanguage.Japanese;
                    }
                    else
                    {
                        _Lang_Ja_Img.SetTexture(DataManager.GetTexture("ja_up"), null);
                        _Lang_Ja_Img.IsMouseEnabled = true;

                        _Lang_En_Img.SetTexture(DataManager.GetTexture("en_down"), null);
                        _Lang_En_Img.IsMouseEnabled = false;

                        _LangTxt.SetText("select language - EN");
                        DataManager.Conf.Lang = SystemLanguage.English;
                    }

                    // After a language switch the message box is asked to refresh its button
                    // labels, then input is restored.
                    _MessageBox.RefreshBtLabel();
                    _SetMouseEnabled(true);
                    break;
            }
        }
        #endregion

        #region 関数
        void _SetMouseEnabled(bool flag)
        {
            // All five buttons follow flag; when enabling, the current language's button is turned
            // off again so only the other language can be picked.
            _NewGameImg.IsMouseEnabled = flag;
            _ContinueGameImg.IsMouseEnabled = flag;
            _GetFullVersionImg.IsMouseEnabled = flag;
            _Lang_Ja_Img.IsMouseEnabled = flag;
            _Lang_En_Img.IsMouseEnabled = flag;
            if (flag)
            {
                if (DataManager.Conf.Lang == SystemLanguage.Japanese)
                {
                    _Lang_Ja_Img.IsMouseEnabled = false;
                }
                else
                {
                    _Lang_En_Img.IsMouseEnabled = false;
                }
            }
        }

        void _HideStartTitle()
        {
            // Starts the fade that Update runs: resets the timer, plays the start animation, turns
            // on the smoke and stops the title music.
            SoundController.EffPlay("jingle_gamestart");

            _IsFade = true;
            _FadeTime = 0;

            _Player.animation.CrossFade("walk_start", 0.1f);
            _Particle.GetComponent<ParticleEmitter>().emit = true;

            SoundController.BGMStop("bgm_title", 0, 2);
        }
        #endregion

        #region マウスイベント
        void _InputController_MouseDown()
        {
            // ★デバッグシステム
            if (_DebugRect.Contains(new Vector2(UnityEngine.Input.mousePosition.x, Screen.height - UnityEngine.Input.mousePosition.y)))
            {
                // The post-increment compares the old count: old values 0 to 9 do nothing, the
                // eleventh press inside the rect (old value 10) opens the debug info and resets
                // the count.
                if (_DebugClickCount++ >= DEBUG_CLICK_COUNT)
                {
                    DDebug.DSystemInfo.Init();
                    _DebugClickCount = 0;
                }
            }

            // Every press, debug area or not, is also passed to the 2D elements for button
            // handling.
            _ImageObjController.MouseDown(_InputController.MousePos);
        }

        void _InputController_MouseUp()
        {
            _ImageObjController.MouseUp(_InputController.MousePos);
        }
        #endregion

        #region 更新
        public override void Update()
        {
            if (_IsX3DInited) 
            {
                // Escape quits the application at once and skips the rest of the frame, including
                // base.Update.
                if (Input.GetKey(KeyCode.Escape))
                {
                    Application.Quit(); 
                    return;
                }

                _FireMapObj.Update();

                if (_BonParticleTimer++ > BON_P_TIME)
                {
                    _BonParticleTimer = 0;
                    _BonParticle.Update();
                }               

                _InputController.Update();

                // 霧
                _Fog.renderer.material.SetTextureOffset("_MainTex", new Vector2(Time.time * 0.05f, 0));

                // ライトの変動
                _LightRad1 += Random.Range(0.1f, 40) * Time.deltaTime;
                _LightRad2 += Random.Range(0.1f, 40) * Time.deltaTime;
                _LightRad3 += Random.Range(0.1f, 40) * Time.deltaTime;
                // The range jitters by ±0.1 and the position by at most 0.01 to 0.03 units, giving
                // a gentle flicker.
                _Light1.range = 3 + Mathf.Sin(_LightRad1) * 0.1f;
                _Light1.transform.position = new Vector3(7.2f + Mathf.Sin(_LightRad1) * 0.01f,
                                                         0.6f + Mathf.Sin(_LightRad2) * 0.03f,
                                                         7.2f + Mathf.Sin(_LightRad3) * 0.01f);

                // フェードアウトの処理
                if (_IsFade)
                {
                    // Fade timeline in seconds: after 0.6 the screen fade starts and the character
                    // moves, after 0.9 the walk loop blends in, after FADE_OUT_TIME (2.0) the
                    // hand-off happens.
                    _FadeTime += Time.deltaTime;

                    if (!_IsFadeOut && _FadeTime > 0.6f)   
                    {
                        _IsFadeOut = true;
                        _FadeOut(FADE_OUT_TIME2);
                    }

                    if (_FadeTime > 0.6f)
                    {
                        _PlayerZSpeed -= 0.02f * Time.deltaTime;
                        _PlayerZ += _PlayerZSpeed;
                        _Player.transform.position = _PlayerPos + new Vector3(0, 0, _PlayerZ);
                    }

                    if (_FadeTime > 0.9f)
                    {
                        // Called every frame after 0.9 s; repeating a CrossFade to a clip that is
                        // already playing keeps it playing.
                        _Player.animation.CrossFade("walk", 0.3f);
                    }

                    if (_FadeTime > FADE_OUT_TIME)
                    {
                        // Continue loads slot 1 and opens the save screen in load mode; a new game
                        // adds the load screen and gives it city loader info.
                        if (_IsContinue)
                        {
                            DataManager.Load(DataManager.SaveSlot.Slot1, 1);
                            (MainBehaviour.GetScreen(ScreenType.SaveScreen) as SaveScreen).Init(SaveScreen.Types.Load);
                            MainBehaviour.AddScreen(ScreenType.SaveScreen);
                        }
                        else
                        {
                            MainBehaviour.AddScreen(ScreenType.LoadScreen);
                            (MainBehaviour.GetScreen(ScreenType.LoadScreen) as LoadScreen).SetLoaderInfo(new LoadScreenHelpers.CityLoaderInfo()); 
                        }

                        // The config is saved here so a language change made on the title is kept,
                        // and then this screen hides and unregisters itself.
                        DataManager.Conf.Save();
                        Hide(GUIScreen.ScrollType.Fast);
                        MainBehaviour.UnRegisterScreen(ScreenType.TitleScreen);
                        _IsFade = false;
                    }
                    else
                    {
                        // rad = _FadeTime / 2, so the UI tint is 1 - _FadeTime: for example 0.5 at
                        // 0.5 s and 0 at 1 s, while the camera moves back by rad (up to 1 unit at
                        // 2 s).
                        float rad = _FadeTime / 2;
                        _ImageObjController.Color.r = 1 - rad * 2;
                        _ImageObjController.Color.g = 1 - rad * 2;
                        _ImageObjController.Color.b = 1 - rad * 2;
                        
                        DCamera.SetPos(7.4f, 0.55f, 7.8f + rad);
                        _Fog.transform.position = new Vector3(6.920946f, 0.3555892f, 7.487953f + rad * 0.8f);
                        // The smoke slides toward -X: x = 8.7 - 5 * rad, which gives 3.7 at 2 s.
                        _Particle.transform.position = new Vector3(8.7f + rad * -5, 0.15f, 4);
                    }
                }
            }

            base.Update();
        }
        #endregion

        #region 描画
        public override void OnGUI()
        {
            if (_IsX3DInited)
            {
                // The 2D elements are drawn only after the 3D side has been set up.
                _ImageObjController.OnGUI();
            }

            base.OnGUI();
        }
        #endregion
    }
}
