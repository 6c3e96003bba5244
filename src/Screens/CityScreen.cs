/*
 * Builds and runs the town hub: a 3D city map where a click on a building selects it, and a second
 * click on the selected one opens that building's screen. Init is a coroutine that registers the
 * sub-screens and loads the map. It then creates the four ShopInfo entries with their hidden click
 * boxes and labels, and sets up the lights, player, fog, bonfire, dust and the name and gold UI,
 * yielding between steps so the loader can count progress. Each frame Update animates the scene,
 * walks the player toward the selected entry, steers the camera from the player's position and
 * projects every label onto the screen. _CurrentShopInfo is the state shared by the click handler,
 * Update and _HideX3DObject, and UnRegisterScreen tears down what Init made.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using OBTANEX.DGraphics;
using OBTANEX.DGraphics.MapObj;
using OBTANEX.DGraphics.Queue;
using OBTANEX.DGraphics.Queue.Effect;
using OBTANEX.DDebug;
using OBTANEX.DFont;
using OBTANEX.DGUI;
using OBTANEX.Data;
using OBTANEX.Explore;
using OBTANEX.Lib;
using OBTANEX.Lib.Script;
using OBTANEX.Screens.LoadScreenHelpers;

namespace OBTANEX.Screens
{
    /// <summary>
    /// Init must finish before the screen is shown, since Show, Hide, Update and UnRegisterScreen
    /// dereference the objects it creates; Update and OnGUI also wait for the base class's
    /// _IsX3DInited flag.
    /// </summary>
    public class CityScreen : X3DScreenBase
    {
        // プレイヤーがディレイする時間
        private const int BON_P_TIME = 3;

        // ほこりがディレイする時間
        private const int DUST_P_TIME = 10;

        // 街の光源
        private GameObject _Light1;
        private GameObject _Light2;

        // 街
        private GameObject _City;

        // プレイヤー
        private GameObject _Player;

        // 霧
        private GameObject _Fog;

        // ショップ情報
        private ShopInfo[] _ShopInfoList;
        /// <summary>
        /// The entry the player walks to and whose label is green; a click on its box opens its
        /// screen, and a click on another entry's box replaces it.
        /// </summary>
        private ShopInfo _CurrentShopInfo;

        // 入力コントローラ
        private InputController _InputController;

        // 店が選択された？
        private bool _IsPickShop;

        // たき火
        private FireMapObj _BonFire;

        // パーティクル
        private ParticleQueue _BonParticle;
        private int _BonParticleTimer;     // パーティクルディレイタイマー

        // ほこり
        private ParticleQueue _DustParticle;
        private int _DustParticleTimer;   // ほこりディレイタイマー

        // ライトの振動制御
        private float _LightRad1;
        /// <summary>
        /// Three independent phases feed the sine waves that flicker the bonfire light: _LightRad1
        /// drives the range and x offset, _LightRad2 the y offset and _LightRad3 the z offset.
        /// </summary>
        private float _LightRad2;
        private float _LightRad3;

        // UIオブジェクト
        private List<UIObj> _UIObjs;
        /// <summary>
        /// Kept apart from _UIObjs so its text can be set in _ShowX3DObject, and disposed on its
        /// own in UnRegisterScreen.
        /// </summary>
        private TextObj _GoldTxt;
        /// <summary>
        /// False until the first Show; only that call checks whether the enter_city script block
        /// should run.
        /// </summary>
        private bool _HasEnteredCity;

        // コンストラクタ
        public CityScreen()
            : base()
        {
            // Handlers are attached here, once per instance, and detached in UnRegisterScreen;
            // removing a new delegate for the same method and target removes the attached one.
            _InputController = new InputController();
            _InputController.MouseUp += new InputController.MouseEventHandler(_InputController_MouseUp);
            _InputController.MouseDown += new InputController.MouseEventHandler(_InputController_MouseDown);
        }

        // 3Dオブジェクトの初期化
        public IEnumerator Init(LoaderInfo loaderInfo)
        {
            // ローディングセッション数加算
            loaderInfo.SessionCount = 20;

            // ウエイト
            float s_time = 0.0001f;

            // スクリーンを登録
            DStopwatch.Start();
            // Eighteen screens are registered, one per loading session; with the two increments at
            // the end of Init this reaches the SessionCount of 20. UnRegisterScreen unregisters
            // the same eighteen, so both lists must change together.
            List<ScreenBase.ScreenType> load_screens = new List<ScreenBase.ScreenType>() {
                ScreenBase.ScreenType.HomeScreen,
                ScreenBase.ScreenType.ShopScreen,
                ScreenBase.ScreenType.ShopGroupScreen,
                ScreenBase.ScreenType.ShopListScreen,
                ScreenBase.ScreenType.ShopDescScreen,
                ScreenBase.ScreenType.TutorialScreen,
                ScreenBase.ScreenType.RequestScreen,
                ScreenBase.ScreenType.RequestSelectScreen,
                ScreenBase.ScreenType.StoreItemScreen,
                ScreenBase.ScreenType.StoreItemListScreen,
                ScreenBase.ScreenType.StoreItemVaultScreen,
                ScreenBase.ScreenType.EquipScreen,
                ScreenBase.ScreenType.EquipListScreen,
                ScreenBase.ScreenType.EquipDescScreen,
                ScreenBase.ScreenType.TrapSetupScreen,
                ScreenBase.ScreenType.ScripterScreen,
                ScreenBase.ScreenType.ConfScreen,
                ScreenBase.ScreenType.StoreScreen
            };
            foreach (var screenType in load_screens)
            {
                // ローディングセッション
                loaderInfo.SessionIndex++;
                // Yielding after each increment spreads the registrations over several frames
                // instead of doing them all in one.
                yield return new WaitForSeconds(s_time);

                MainBehaviour.RegisterScreen(screenType);
            }

            // 街マップを読み込む
            DStopwatch.Start();
            // The city object is the parent for the lights, fog, collision boxes and particle
            // renderers created below, so it must exist before them.
            _City = UnityEngine.Object.Instantiate(Resources.Load("res/city/city")) as GameObject;

            // ショップ情報を作成
            _ShopInfoList = new ShopInfo[]{
                new ShopInfo(ScreenBase.ScreenType.HomeScreen,        "home",      new Vector3(0.25f, 0.24f, -0.27f), new Vector3(0.25f, 0f, -0.27f), new Vector3(0.25f, 0.1f, -0.4f),  new Vector3(0f, 0f, 0f), new Vector3(0.3f, 0.2f, 0.3f), _City),
                new ShopInfo(ScreenBase.ScreenType.ShopScreen,        "shop",      new Vector3(-0.25f, 0.24f, -0.23f), new Vector3(-0.22f, 0f, -0.23f), new Vector3(-0.33f, 0.1f, -0.4f), new Vector3(0f, 25f, 0f), new Vector3(0.3f, 0.2f, 0.3f), _City),
                new ShopInfo(ScreenBase.ScreenType.TutorialScreen,    "tutorial",  new Vector3(-0.25f, 0.15f, 0.15f), new Vector3(-0.3f, 0f, 0.15f), new Vector3(-0.4f, 0.1f, 0.16f),  new Vector3(0f, 0f, 0f), new Vector3(0.4f, 0.2f, 0.3f), _City),
                new ShopInfo(ScreenBase.ScreenType.RequestScreen,     "request",   new Vector3(0.32f, 0.15f, 0.1f), new Vector3(0.24f, 0f, 0.1f), new Vector3(0.4f, 0.05f, 0.13f),  new Vector3(0f, 0f, 0f), new Vector3(0.3f, 0.1f, 0.3f), _City)
            };
            // Home is selected at start and the player is placed at its Pos below, so the first
            // Update finds no distance to cover and plays idle.
            _CurrentShopInfo = _ShopInfoList[0];
            _CurrentShopInfo.LabelTxt.Color = Color.green;

  
            // 光源を生成
            _Light1 = new GameObject("light1");
            _Light2 = new GameObject("light2");
            _Light1.AddComponent<Light>();
            _Light2.AddComponent<Light>();
            _Light1.light.type = LightType.Point;
            _Light2.light.type = LightType.Point;
            // These base coordinates are repeated in Update, which adds a small jitter to Light1
            // around them; changing one without the other makes the light jump on the first frame.
            _Light1.transform.position = new Vector3(0.02133862f, 0.03522694f, -0.1074257f);
            _Light2.transform.position = new Vector3(0.02133862f,0.8871484f,0.3964974f);
            _Light1.light.intensity = 0.7f;        // 強度
            _Light2.light.intensity = 0.3f;
            // ForceVertex makes both lights per-vertex rather than per-pixel.
            _Light1.light.renderMode = LightRenderMode.ForceVertex;
            _Light2.light.renderMode = LightRenderMode.ForceVertex;
            _Light1.transform.parent = _City.transform;
            _Light2.transform.parent = _City.transform;

            // プレイヤー
            _Player = UnityEngine.Object.Instantiate(Resources.Load("res/model/chr/c001")) as GameObject;
            _Player.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            _Player.transform.position = _CurrentShopInfo.Pos;

            // ダイレクトライト用のシェーダを設定
            _Player.GetComponentInChildren<SkinnedMeshRenderer>().renderer.material.shader =
                Shader.Find("Diffuse");

            // アクセサリのparentの影を消す
            var skins = _Player.GetComponentsInChildren<SkinnedMeshRenderer>();

            // Shadow casting and receiving are turned off on every skinned mesh, and the blob
            // shadow plane below stands in for them; updateWhenOffscreen keeps the skinning
            // running even when a mesh is off screen.
            foreach (var skin in skins)
            {
                skin.castShadows = false;
                skin.receiveShadows = false;
                skin.updateWhenOffscreen = true;
            }

            // 影生成
            var shadow = UnityEngine.Object.Instantiate(Resources.Load("res/model/plane")) as GameObject;
            shadow.transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
            // Parented to the player, the shadow follows the movement; local offsets are in the
            // player's 0.1-scaled space, so 0.001 up is 0.0001 in world units, and the point
            // marker at 0.002 sits just above the shadow.
            shadow.transform.parent = _Player.transform;
            shadow.renderer.material.shader = Shader.Find("Transparent/Constant");
            shadow.renderer.material.mainTexture = Resources.Load("res/texture/shadow") as Texture;
            shadow.transform.localPosition = new Vector3(0, 0.001f, 0);

            // ポイント生成
            var player_point = UnityEngine.Object.Instantiate(Resources.Load("res/city/player_point")) as GameObject;
            // A local scale of 5 under the player's 0.1 gives a world scale of 0.5.
            player_point.transform.localScale = new Vector3(5f, 5f, 5f);
            player_point.transform.parent = _Player.transform;
            player_point.renderer.material.mainTexture = Resources.Load("res/city/texture/player_point") as Texture;
            player_point.transform.localPosition = new Vector3(0,0.002f,0); 

            // 霧を生成
            _Fog = UnityEngine.Object.Instantiate(Resources.Load("res/model/plane")) as UnityEngine.GameObject;
            _Fog.name = "fog";
            _Fog.transform.position = new Vector3(0.05670559f,0.3166319f,0.5173168f);
            // The right-hand rotation applies first: the plane is tilted 53.66 degrees about x,
            // then turned 10 degrees about up.
            _Fog.transform.rotation = Quaternion.AngleAxis(10f, Vector3.up) * Quaternion.AngleAxis(53.65973f, Vector3.right);
            _Fog.transform.localScale = new Vector3(2f, 1f, 0.5f);
            _Fog.renderer.material.shader = Shader.Find("Transparent/Additive");
            _Fog.renderer.material.color = new Color(1f, 1f, 1f, 0.35f);
            _Fog.renderer.material.mainTexture = Resources.Load("res/texture/fog") as Texture;
            // The texture repeats twice across the plane's width; Update scrolls its x offset at
            // 0.05 per second, one full texture width every 20 seconds.
            _Fog.renderer.material.SetTextureScale("_MainTex", new Vector2(2f, 1f));
            _Fog.transform.parent = _City.transform;

            // たき火を作成
            var fire_pos = new Vector3(0.0354482f, -0.0906346f, -0.2615055f);
            _BonFire = new FireMapObj(_City, "fire", 0, 0, 0, fire_pos, new Vector3(0.08f, 1f, 0.05f));

            // たき火のパーティクルを作成
            var bon_dobj = new DisplayObject();
            bon_dobj.graphic.GameObject = _BonFire.GameObject;
            // The bonfire particles are attached to a DisplayObject wrapping the bonfire's own
            // GameObject, and fire_pos is used again as their position.
            _BonParticle = new ParticleQueue(bon_dobj, fire_pos, fire_pos, null, -1f, 0f, "res/texture/g_ball", new Vector3(0.005f, 0.01f, 0.005f), new Color(1f, 1f, 0f, 0.5f), new ParticleParameter()
            {
                worldRotationAxis = new Vector3(-1.228969f, 1.638307f, -2.268158f),
                rndForce = new Vector3(0.3f, 1f, 0.3f),
                sizeGrow = -0.5f,
                force = new Vector3(0, 0.1f, 0),
                localRotationAxis = Vector3.zero,
                damping = 1f,
                doesAnimateColor = false,
                velocity = new Vector3(0, 0.08f, 0),
                velocityRnd = new Vector3(0.01f, 0.08f, 0.01f)
            }, "Transparent/Additive", new Vector2(0f, 360f), new Vector2(-60f, 60f), 0.008f, new Vector3(0.0354482f, 0.01f, -0.28f), 1f);
            _BonParticle.IsEndProc = false;
            // The renderer is moved under the city, so destroying _City also takes it out of the
            // scene.
            _BonParticle.GetRender().transform.parent = _City.transform;

            // ほこりを作成
            var dust_param = new ParticleParameter()
            {
                worldRotationAxis = new Vector3(-3, 0, 0.5f),
                rndForce = new Vector3(0f, 0f, 0f),
                sizeGrow = 0f,
                force = new Vector3(0f, 0.0f, 0f),
                localRotationAxis = new Vector3(0,1,0),
                damping = 1f,
                doesAnimateColor = false,
                velocity = new Vector3(0.1f, 0.0f, 0),
                velocityRnd = new Vector3(0.05f, 0.0f, 0)
            };

            // ダミーの配置ポイントを作成
            var dust_dobj = new DisplayObject();
            // An empty node that only serves as the dust emitter's anchor; the loop below moves
            // it.
            var p_target = new GameObject("dust_target");
            p_target.transform.parent = _City.transform;
            dust_dobj.graphic.GameObject = p_target;

            _DustParticle = new ParticleQueue(dust_dobj, fire_pos, fire_pos, null, -1f, 0f, "res/texture/g_ball", new Vector3(0f, 0.5f, 0.5f), new Color(1f, 1f, 1f, 0.2f), dust_param, "Transparent/Constant", new Vector2(0f, 360f), new Vector2(-60f, 60f), 0.008f, Vector3.zero, 15f);
            _DustParticle.IsEndProc = false;
            _DustParticle.GetRender().transform.parent = _City.transform;

            // ほこりターゲットを動かして待機状態を作る
            var startpos = new Vector3(3f, 0.394887f, 0.1683179f);
            var endpos = new Vector3(-0.66f, 0.394887f, 0.1683179f);
            // Steps the dust queue 101 times while sliding the target from x 3 to x -0.66, so the
            // queue has already run along the whole path before the screen is first drawn; each
            // Update runs before the move, so the first step sees the target where it was created.
            for (int i = 0; i <= 100; i++)
            {
                _DustParticle.Update();
                // i * 0.01 runs from 0.0 to 1.0; for example, i = 50 gives x = 3 + (-0.66 - 3) *
                // 0.5 = 1.17.
                p_target.transform.position = Vector3.Lerp(startpos, endpos, i * 0.01f);
            }

            // 街の名前 ＆ ゴールド表示
            _UIObjs = new List<UIObj>();
            var font = DataManager.GetFont(SpriteFont.Type.Multi_L);
            string name_txt = MsgLib.get("city/name");

            // The name is measured inside a 1000 by 1000 box, then placed 50 units in from the
            // bottom-right of the base screen rect; a 300-wide name on a 960-wide base gets x =
            // 960 - 300 - 50 = 610.
            var rect = font.GetRect(name_txt, new Rect(0, 0, 1000, 1000));
            rect.x = DScreen.BaseRect.width - rect.width - 50;
            rect.y = DScreen.BaseRect.height - rect.height - 50;

            _UIObjs.Add(new TextObj(rect, name_txt, font, new Color(0.8f, 0.6f, 0.1f), 2000));

            // ゴールド
            var font_s2 = DataManager.GetFont(SpriteFont.Type.Multi_S2);
            // The gold row sits 30 units below the top of the name, at the left edge; the 25-wide
            // coin icon at x 40 ends at 65, just left of the text at 70.
            _GoldTxt = new TextObj(new Rect(70, rect.y + 30, 270, font_s2.LineHeight), font_s2, Color.white, false, 2000);
            _UIObjs.Add(_GoldTxt);
            _UIObjs.Add(new ImageObj(0, new Rect(40, rect.y + 30, 25, 24), OBTANEX.Data.DataManager.GetTexture("ico_gold"), null, 1000));

            // ローディングセッション
            loaderInfo.SessionIndex++;
            // This is the 19th of the 20 loading sessions.
            yield return new WaitForSeconds(s_time);

            // スクリーン初期化
            DStopwatch.Start();
            // OnGUI draws the labels and UI only once _IsX3DInited is set; before that it runs
            // only the base OnGUI. The final increment after it brings the count to 20.
            OnGUI();
            // ローディングセッション
            loaderInfo.SessionIndex++;
            yield return new WaitForSeconds(s_time);
        }

        /// <summary>
        /// Shows the base screen, then every shop label and every UI object; both the normal path
        /// and the first-entry path of Show use it.
        /// </summary>
        private void _Show(GUIScreen.ScrollType dir)
        {
            base.Show(dir);

            // ショップラベルの表示
            for (int i = 0; i < _ShopInfoList.Length; i++)
            {
                var si = _ShopInfoList[i];
                si.LabelTxt.Show();
            }

            // UIの表示
            for (int i = 0; i < _UIObjs.Count; i++)
            {
                var ui = _UIObjs[i];
                ui.Show();
            }
        }

        // 表示
        public override void Show(GUIScreen.ScrollType dir)
        {
            // 最初に入ったかどうか
            if (_HasEnteredCity)
            {
                _Show(dir);
            }
            else
            {
                // The flag is set before the check, so the script test runs only on the first
                // Show. If the scripter reports an enter_city block, the scenario selection is
                // cleared, the script is pointed at that block, the scripter screen is added and
                // this screen is flagged for removal instead of being shown; otherwise the city
                // shows normally.
                _HasEnteredCity = true;

                var tsc = MainBehaviour.GetScreen(ScreenBase.ScreenType.ScripterScreen) as ScripterScreen;
                var t = "enter_city";
                if (tsc.Check(t))
                {
                    // シナリオの選択を解除しとく
                    DataManager.Scenario.SetSelected((Scenario)null);

                    ((ScripterScreen)MainBehaviour.GetScreen(ScreenBase.ScreenType.ScripterScreen)).Script.Goto = Scripter.GotoTypes.NewGameAfter;
                    ((ScripterScreen)MainBehaviour.GetScreen(ScreenBase.ScreenType.ScripterScreen)).StartBlockName = t;
                    MainBehaviour.AddScreen(ScreenBase.ScreenType.ScripterScreen, GUIScreen.ScrollType.None);
                    // With IsRemove set, the labels and UI are not shown on this path.
                    IsRemove = true;
                }
                else
                {
                    _Show(dir);
                }
            }
        }

        // 非表示
        public override void Hide(GUIScreen.ScrollType dir)
        {
            // The mirror of _Show: it hides the base screen, every shop label and every UI object
            // without destroying anything.
            base.Hide(dir);

            // ショップラベルの非表示
            for (int i = 0; i < _ShopInfoList.Length; i++)
            {
                var si = _ShopInfoList[i];
                si.LabelTxt.Hide();
            }

            // UIの非表示
            for (int i = 0; i < _UIObjs.Count; i++)
            {
                var ui = _UIObjs[i];
                ui.Hide();
            }
        }

        // X3Dを表示
        protected override void _ShowX3DObject()
        {
            base._ShowX3DObject();
            // Clears the click lock set when a shop was entered, so the buildings can be clicked
            // again after returning to the city. The gold text below is refreshed each time the 3D
            // view is shown rather than every frame.
            _IsPickShop = false;

            // カメラ
            DCamera.SetLimit(false);
            DCamera.SetPos(0.215f, 0.68f, 1.15f);
            DCamera.SetZoom(0f);
            DCamera.Main.fieldOfView = 30f;
            DCamera.Main.rect = DCamera.RectFull;
            DCamera.Main.gameObject.active = true;
            
            // 音楽
            if (!SoundController.IsPlaying("bgm_town"))
            {
                // BGMPlay is skipped while bgm_town is already playing, so returning from a
                // sub-screen doesn't start the track again.
                SoundController.BGMPlay("bgm_town", 0f, 0.5f);     // 街BGM
            }


            // ゴールドを更新
            _GoldTxt.SetText(DataManager.PlayerData.GetGold().ToString() + "G");
        }

        // X3Dを非表示
        protected override void _HideX3DObject()
        {
            base._HideX3DObject();

            DCamera.Main.gameObject.active = false;
            // The player is snapped to the selected entry and set to idle, so any walk still in
            // progress when the view is hidden is finished at once and the next showing begins at
            // rest.
            _Player.transform.position = _CurrentShopInfo.Pos;
            _Player.animation.CrossFade(AnimationParameter.DB["idle1"].Key, 0);
        }

        // スクリーン登録を解除
        public override void UnRegisterScreen()
        {
            // 光源を削除
            UnityEngine.Object.Destroy(_Light1);
            UnityEngine.Object.Destroy(_Light2);
            _Light1 = null;
            _Light2 = null;

            // 街の削除
            UnityEngine.Object.Destroy(_City);
            _City = null;

            // たき火の削除
            _BonFire.Dispose();
            _BonFire = null;

            // プレイヤー
            UnityEngine.Object.Destroy(_Player);
            _Player = null;

            // 各店の情報を削除
            for(int i=0; i<_ShopInfoList.Length; i++){
                var si = _ShopInfoList[i];
                // ShopInfo.Hide is the teardown for each entry: it disposes the label and destroys
                // the collision box.
                si.Hide();
            }
            _ShopInfoList = null;

            // 霧
            UnityEngine.Object.Destroy(_Fog);
            _Fog = null;

            // 現在選択中のショップ情報を削除
            _CurrentShopInfo = null;

            // 入力コントローラ
            _InputController.MouseUp -= new InputController.MouseEventHandler(_InputController_MouseUp);
            // Detaches the handlers added in the constructor; the controller is then dropped, so
            // this instance gets no further clicks.
            _InputController.MouseDown -= new InputController.MouseEventHandler(_InputController_MouseDown);
            _InputController = null;

            // パーティクル解放
            _BonParticle.Dispose();
            _BonParticle = null;
            _DustParticle.Dispose();
            _DustParticle = null;

            // UI
            _UIObjs.Clear();
            _UIObjs = null;
            _GoldTxt.Dispose();
            _GoldTxt = null;

            // スクリーン登録を解除
            MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.HomeScreen);
            // These are the same eighteen screens, in the same order, as the registration list in
            // Init.
            MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.ShopScreen);
            MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.ShopGroupScreen);
            MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.ShopListScreen);
            MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.ShopDescScreen);
            MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.TutorialScreen);
            MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.RequestScreen);
            MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.RequestSelectScreen);
            MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.StoreItemScreen);
            MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.StoreItemListScreen);
            MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.StoreItemVaultScreen);
            MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.EquipScreen);
            MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.EquipListScreen);
            MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.EquipDescScreen);
            MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.TrapSetupScreen);
            MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.ScripterScreen);
            MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.ConfScreen);
            MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.StoreScreen);
         
            // 市街BGM終わり
            SoundController.BGMStop("bgm_town", 0f, 1f);
        }

        // マウスアップ
        private void _InputController_MouseUp()
        {
            // Once a shop has been entered, further clicks are ignored until _ShowX3DObject clears
            // the flag.
            if (_IsPickShop)
            {
                return;
            }

            // レイキャスト
            Ray ray = DCamera.Main.ScreenPointToRay(Input.mousePosition);
            RaycastHit rh;
            // Only the closest hit is checked; the boxes are invisible cubes that keep their
            // colliders, so clicking a building means hitting its box.
            if(Physics.Raycast(ray, out rh))
            {
                // シーン切り替えチェック
                for (int i = 0; i < _ShopInfoList.Length; i++)
                {
                    var si = _ShopInfoList[i];
                    if (rh.transform.gameObject == si.Collision)
                    {
                        // A click on a box that isn't selected selects its entry; a click on the
                        // box of the entry already selected opens that entry's screen, even if the
                        // player hasn't arrived yet.
                        if (_CurrentShopInfo == si)
                        {
                            // スクリーン移動
                            _IsPickShop = true;
                            // The target screen is added and the city is only hidden, with its
                            // objects left in place.
                            MainBehaviour.AddScreen(si.Screen, GUIScreen.ScrollType.Left);
                            Hide(GUIScreen.ScrollType.None);
                            SoundController.EffPlay("sys_ok", 0f, 0f);
                        }
                        else
                        {
                            // The old label turns white and the new one green; Update then walks
                            // the player toward the new Pos.
                            _CurrentShopInfo.LabelTxt.Color = Color.white;
                            _CurrentShopInfo = si;
                            _CurrentShopInfo.LabelTxt.Color = Color.green;
                            SoundController.EffPlay("sys_select1", 0f, 0f);
                        }

                        // Each entry has its own box, so at most one entry can match and the
                        // search stops there.
                        break;
                    }
                }
            }
        }

        // マウスダウン
        private void _InputController_MouseDown()
        {
        }

        /// <summary>
        /// Draws every shop label and UI object at its current position with no offset and a white
        /// tint, then the base GUI; before _IsX3DInited only the base part runs.
        /// </summary>
        public override void OnGUI()
        {
            if (_IsX3DInited)
            {
                // ショップラベル
                for (int i = 0; i < _ShopInfoList.Length; i++)
                {
                    var si = _ShopInfoList[i];
                    si.LabelTxt.OnGUI(Vector2.zero, Color.white);
                }

                // UI
                for (int i = 0; i < _UIObjs.Count; i++)
                {
                    var ui = _UIObjs[i];
                    ui.OnGUI(Vector2.zero, Color.white);
                }
            }
            base.OnGUI();
        }

        // 更新処理
        public override void Update()
        {
            // Nothing animates until the base class has set _IsX3DInited. Inside, the fog texture
            // scrolls along x at 0.05 per second of Time.time.
            if (_IsX3DInited)
            {
                // 霧
                _Fog.renderer.material.SetTextureOffset("_MainTex", new Vector2(Time.time * 0.05f, 0));

                // たき火
                _BonFire.Update();

                // パーティクル
                if (_BonParticleTimer++ > BON_P_TIME)
                {
                    // The timer is compared before it is incremented, so with BON_P_TIME 3 the
                    // values 0 to 3 pass and 4 triggers: the bonfire particles step once every 5
                    // frames.
                    _BonParticleTimer = 0;
                    _BonParticle.Update();
                }
                // The same scheme with DUST_P_TIME 10: values 0 to 10 pass and 11 triggers, so the
                // dust steps once every 12 frames.
                if (_DustParticleTimer++ > DUST_P_TIME)
                {
                    _DustParticleTimer = 0;
                    _DustParticle.Update();
                }

                // たき火による照らされ
                _LightRad1 += UnityEngine.Random.Range(0.1f, 40f) * Time.deltaTime;
                // Each phase advances by a random 0.1 to 40 radians per second, so the three sines
                // drift apart and the flicker doesn't settle into one fixed period.
                _LightRad2 += UnityEngine.Random.Range(0.1f, 40f) * Time.deltaTime;
                _LightRad3 += UnityEngine.Random.Range(0.1f, 40f) * Time.deltaTime;
                // The range swings between 0.9 and 1.1; the position jitters by at most 0.001 in x
                // and z and 0.003 in y around the base point set in Init.
                _Light1.light.range = 1f + Mathf.Sin(_LightRad1) * 0.1f;
                _Light1.transform.position = new Vector3(0.02133862f + Mathf.Sin(_LightRad1) * 0.001f, 0.03522694f + Mathf.Sin(_LightRad2) * 0.003f, -0.1074257f + Mathf.Sin(_LightRad3) * 0.001f);

                // 主人公キャラ
                // 移動
                if (Vector3.Distance(_CurrentShopInfo.Pos, _Player.transform.position) > 0.01f)
                {
                    // The heading is taken on the ground plane only, as the Atan2 of the z and x
                    // differences; the player moves along it at 0.35 units per second until within
                    // 0.01 of Pos.
                    var ang = Mathf.Atan2(_CurrentShopInfo.Pos.z - _Player.transform.position.z, _CurrentShopInfo.Pos.x - _Player.transform.position.x);
                    var xx = Mathf.Cos(ang) * Time.deltaTime * 0.35f;
                    var zz = Mathf.Sin(ang) * Time.deltaTime * 0.35f;
                    _Player.transform.position += new Vector3(xx, 0f, zz);
                    // Converts the heading to a yaw: a target straight along +x gives ang 0 and a
                    // yaw of 90, facing +x, while a target along +z gives ang 90 degrees and a yaw
                    // of 0, facing +z.
                    _Player.transform.rotation = Quaternion.AngleAxis(-(ang * Mathf.Rad2Deg) + 90, Vector3.up);
                    // run_f plays while moving and idle1 once arrived, each with its own crossfade
                    // time from AnimationParameter.DB.
                    _Player.animation.CrossFade(AnimationParameter.DB["run_f"].Key, AnimationParameter.DB["run_f"].Fade);
                }
                else
                {
                    // The camera rotation set below follows the player: at the home position
                    // (0.25, 0, -0.27) it gets 330 + 1.35 = 331.35 and 11 - 3.75 = 7.25.
                    _Player.animation.CrossFade(AnimationParameter.DB["idle1"].Key, AnimationParameter.DB["idle1"].Fade);
                }

                // カメラ
                DCamera.SetRot(330f - _Player.transform.position.z * 5f, 11f - _Player.transform.position.x * 15f);

                // ラベルテキストのポジショニング
                for (int i = 0; i < _ShopInfoList.Length; i++)
                {
                    var si = _ShopInfoList[i];
                    // Each label's world anchor becomes a viewport point from 0 to 1, with its
                    // origin at the bottom-left.
                    Vector3 screen_pos = DCamera.Main.WorldToViewportPoint(si.LabelPos);
                    // Viewport x times the screen width gives pixels, minus half the label width
                    // to centre it; y is flipped because GUI coordinates grow downward from the
                    // top.
                    si.LabelTxt.x = screen_pos.x * Screen.width - si.LabelTxt.Rect.width / 2f;
                    si.LabelTxt.y = Screen.height - (screen_pos.y * Screen.height);

                    // 調整
                    if (si.LabelTxt.Rect.xMax > Screen.width - 20)
                    {
                        // Labels are kept 20 pixels inside the left and right edges; a label too
                        // wide for both margins keeps the right-edge placement.
                        si.LabelTxt.x = Screen.width - 20 - si.LabelTxt.Rect.width;
                    }
                    else if (si.LabelTxt.Rect.x < 20)
                    {
                        si.LabelTxt.x = 20;
                    }
                }

                // 入力を更新
                _InputController.Update();
            }
            // The base update runs every frame, whether or not the 3D view is initialised.
            base.Update();
        }
    }

    // ショップ情報
    public class ShopInfo
    {
        // 各情報
        public ScreenBase.ScreenType Screen;  // 移動先スクリーン
        /// <summary>
        /// Where the player stands for this entry; Update walks the player here while the entry is
        /// selected.
        /// </summary>
        public Vector3 Pos;            // 主人公キャラ座標
        /// <summary>
        /// The invisible cube that the click raycast's hit object is compared against.
        /// </summary>
        public GameObject Collision;   // 当たり判定用オブジェクト
        public TextObj LabelTxt;    // ラベルテキスト
        /// <summary>
        /// The world point projected each frame to place the label on screen.
        /// </summary>
        public Vector3 LabelPos;       // ラベルテキスト表示座標（x3d）

        /// <summary>
        /// Serves both as the suffix of the message key under city/ and as part of the collision
        /// object's name.
        /// </summary>
        private string _LabelStr;  // ラベル文字列
        private Vector3 _ColPos;       // 当たり判定用オブジェクト座標
        private Vector3 _ColRot;       // 当たり判定用オブジェクト回転
        private Vector3 _ColScl;       // 当たり判定用オブジェクトスケール

        // コンストラクタ
        public ShopInfo(ScreenBase.ScreenType screen, string label, Vector3 label_pos, Vector3 player_pos, Vector3 col_pos, Vector3 col_rot, Vector3 col_scl, GameObject parent)
        {
            // 各情報
            Screen = screen;
            _LabelStr = label;
            LabelPos = label_pos;
            Pos = player_pos;
            _ColPos = col_pos;
            _ColRot = col_rot;
            _ColScl = col_scl;

            // ラベルテキスト
            var font = DataManager.GetFont(SpriteFont.Type.Multi_M);
            // For the label shop, the text comes from the key city/shop and the box is named
            // collision_shop.
            var lb = MsgLib.get("city/" + _LabelStr);
            // The rect is as wide as the measured text and one line high; its position is set
            // later from LabelPos in the city's Update.
            LabelTxt = new TextObj(new Rect(0, 0, font.GetRect(lb, DScreen.Rect).width, font.LineHeight), lb, font, Color.white, 2000);

            // 当たり判定オブジェクト
            Collision = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // The world placement is set before parenting, and assigning transform.parent
            // afterwards keeps that world placement, so the given values act in world space.
            Collision.transform.position = _ColPos;
            // Multiplied x * y * z, the rotations apply z first, then y, then x; for the shop
            // entry only the 25-degree turn about y is non-zero.
            Collision.transform.rotation = Quaternion.AngleAxis(_ColRot.x, Vector3.right) * Quaternion.AngleAxis(_ColRot.y, Vector3.up) * Quaternion.AngleAxis(_ColRot.z, Vector3.forward);
            Collision.transform.localScale = _ColScl;
            Collision.transform.parent = parent.transform;
            Collision.name = "collision_" + _LabelStr;
            // Only the renderer is disabled: the cube's collider stays active, so it still catches
            // the raycast while invisible.
            Collision.renderer.enabled = false;
        }

        // 非表示
        public void Hide()
        {
            // A teardown rather than a temporary hide: the label is disposed and the box
            // destroyed, so the entry can't be shown again.
            LabelTxt.Dispose();
            GameObject.Destroy(Collision);
            Collision = null;
        }
    }
}
