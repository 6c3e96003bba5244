/*
 * Loads the game's static data and starting state in a coroutine, then answers lookups for
 * textures, fonts, attribute icons, animation timings and model shadow settings from static
 * dictionaries. _Init runs its steps in a fixed order and bumps LoadProgress after each one, so a
 * title screen can draw a bar against CurrentLoadProgressTotal. It sets IsInitComplete only when
 * the count matches. On a repeated Init, IsInited skips the resource tables but rebuilds scenario,
 * trap and player state and reapplies the start data. GetSaveData turns the shared static state
 * into an XML string; Save XORs it with an RC4 keystream into a per-slot file, and Load reverses
 * that and writes the parsed values back into the same static objects, with both save coroutines
 * stepping SaveProgress up to SaveProgressTotal and reporting exceptions through
 * MainBehaviour.Error.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Text;
using System.IO;

using UnityEngine;

using OBTANEX.DFont;
using OBTANEX.DDebug;
using OBTANEX.Screens;
using OBTANEX.Explore;
using OBTANEX.Lib;



namespace OBTANEX.Data {

    /// <summary>
    /// データマネージャクラス
    /// </summary>
    public class DataManager {

        // データロードの際のシーンプログレスの最大値（ロードができたらインクリメントしていき、ゲームスタート状態でのプログレスの値を意味する）
        private const int LOAD_PROGRESS_TOTAL = 15;

        // セーブデータのプログレスの最大値
        public const int SaveProgressTotal = 5;

        /// <summary>
        /// Wait used between save and load stages; each WaitForSeconds yield resumes on a later
        /// frame, so the work is spread out and the UI can redraw SaveProgress between stages.
        /// </summary>
        private const float SAVE_LOAD_SLEEP_TIME = 0.001f;



        /// <summary>
        /// Maps a registered image name to its Resources path; filled once from res/data/reg_img
        /// and resolved by GetTexture, which loads the asset on every call rather than keeping
        /// textures here.
        /// </summary>
        private static Dictionary<string, string> _Textures;

        /// <summary>
        /// Font definitions keyed by the name read from each font XML's info/name element; the
        /// _Fonts entries look up "font_multi_m" here, so that XML must declare exactly that name.
        /// </summary>
        private static Dictionary<string, FontData> _FontDataDB;

        // フォントのSpriteFont定義
        private static Dictionary<SpriteFont.Type, SpriteFont> _Fonts;

        // モデルのデータインフォ定義
        private static Dictionary<string, ModelDataInfo> _ModelInfoDB;

        // トレールのデータDB
        public static TrailDB TrailDB;

        // 開始画面の指定
        public static ScreenBase.ScreenType StartScreen;



        // アニメーションの秒数情報DB
        private static Dictionary<string, Dictionary<string, float>> _AnimCompleteDB;

        // アニメーションの再生速度情報DB
        private static Dictionary<string, Dictionary<string, RandomData>> _AnimSpeedDB;

        /// <summary>セーブデータとして扱っている値が含まれるクラスです。</summary>
        public static PlayerData PlayerData;

        /// <summary>ゲームマネージャクラスのメイズログを含めるかどうか</summary>
        public static bool IsMazeLogSave;

        /// <summary>
        /// Paired with IsMazeLogSave. Nothing reads it.
        /// </summary>
        public static bool IsSaveDataLogSave;

        /// <summary>データ初期化が全て完了してるかのフラグです</summary>
        public static bool IsInitComplete;

        /// <summary>一度でも初期化した事があるかどうかのフラグ</summary>
        public static bool IsInited;

        // 初期処理ロード状況のテキスト表示のための変数
        public static string LoadingInfo;

        // データロードの際のシーンプログレス
        public static int LoadProgress;

        // 上記プログレスシーンの最大値
        public static int CurrentLoadProgressTotal;

        /// <summary>シナリオデータとシナリオの進行状態を管理してるクラスです。</summary>
        public static ScenarioController Scenario;

        /// <summary>トラップデータとトラップの進行状態を管理してるクラスです。</summary>
        public static TrapDB TrapDB;

        // 属性アイコンのテクスチャ
        private static Dictionary<AG04Lib.Attr, UnityEngine.Texture> _AttrIconDB;



        /// <summary>コンフィングデータを含むクラスです。</summary>
        public static ConfData Conf;

        /// <summary>セーブ・ロードの際のプログレス</summary>
        public static int SaveProgress;

        /// <summary>セーブデータからロードしたエクスプロアの進行データを保持しておくためのデータです。</summary>
        public static string ExploreContinueData;

        // アイテムリストです。
        public static List<Item> Items;

        // チュートリアルデータです。
        public static Hash TutorialData;

        // イベントフラグが入ります。
        public static Dictionary<string, string> EventFlag;





        /// <summary>
        /// 初期化メソッド
        /// </summary>
        public static void Init() {
            // Reset before the coroutine starts so a poller comparing LoadProgress with
            // CurrentLoadProgressTotal never sees the previous run's finished count.
            LoadProgress = 0;
            IsInitComplete = false;
            // Loading runs as a coroutine on the shared MainBehaviour, so Init returns at once;
            // callers must wait for IsInitComplete before using the getters below.
            MainBehaviour.Singleton.StartCoroutine( _Init());
        }

        /// <summary>
        /// Runs the loading steps in order, each ending with LoadProgress++, sixteen in all; steps
        /// under ! IsInited fill tables kept for the life of the process, the rest run on every
        /// Init.
        /// </summary>
        private static IEnumerator _Init() {
            // Flags from a previous session are dropped on every Init, so a later Load fills an
            // empty table.
            if (EventFlag != null) EventFlag.Clear();
            EventFlag = new Dictionary<string, string>();

            // Starts from the constant and then adds one, so with LOAD_PROGRESS_TOTAL at 15 the
            // target becomes 16, equal to the number of LoadProgress++ steps below.
            CurrentLoadProgressTotal = LOAD_PROGRESS_TOTAL;

            // タイトル画面で表示するプログレスバーの進捗幅を変えるのに使います。
            CurrentLoadProgressTotal++;

            // ■----------------------------------------------------------------------------------------
            // ■ counter stop data
            // ■----------------------------------------------------------------------------------------
            LoadingInfo = "read counter stop";
            // Each 0.1 s wait lets the title screen redraw LoadingInfo before the next blocking
            // step. Fifteen waits give about 1.5 s of deliberate delay.
            yield return new WaitForSeconds(0.1f);
            // Read only on the first initialisation; later Inits keep what it loaded.
            if ( ! IsInited) CounterStop.Read();
            // LoadProgress still advances when a step is skipped, so the count reaches the total
            // on every run.
            LoadProgress++;

            // ■----------------------------------------------------------------------------------------
            // ■ attr icon
            // ■----------------------------------------------------------------------------------------
            LoadingInfo = "attr icon";
            yield return new WaitForSeconds(0.1f);

            // The icon table is built once; a second Add with the same key would throw, so it
            // stays behind IsInited like the other one-time tables.
            if ( ! IsInited) {
                _AttrIconDB = new Dictionary<AG04Lib.Attr, Texture>();
                // Each attribute maps to a texture under res/ui/attr named after it; if the asset
                // is missing the as-cast stores null, which GetAttrIcon then returns as is.
                _AttrIconDB.Add(AG04Lib.Attr.slash, Resources.Load( "res/ui/attr/slash") as Texture);
                _AttrIconDB.Add(AG04Lib.Attr.strike, Resources.Load("res/ui/attr/strike") as Texture);
                _AttrIconDB.Add(AG04Lib.Attr.stab, Resources.Load( "res/ui/attr/stab") as Texture);
                _AttrIconDB.Add(AG04Lib.Attr.fire, Resources.Load( "res/ui/attr/fire") as Texture);
                _AttrIconDB.Add(AG04Lib.Attr.ice, Resources.Load( "res/ui/attr/ice") as Texture);
                _AttrIconDB.Add(AG04Lib.Attr.shock, Resources.Load( "res/ui/attr/shock") as Texture);
                _AttrIconDB.Add(AG04Lib.Attr.earth, Resources.Load( "res/ui/attr/earth") as Texture);
                _AttrIconDB.Add(AG04Lib.Attr.pal, Resources.Load( "res/ui/attr/pal") as Texture);
                _AttrIconDB.Add(AG04Lib.Attr.poison, Resources.Load( "res/ui/attr/poison") as Texture);
                _AttrIconDB.Add(AG04Lib.Attr.sleep, Resources.Load( "res/ui/attr/sleep") as Texture);
                _AttrIconDB.Add(AG04Lib.Attr.sound, Resources.Load( "res/ui/attr/sound") as Texture);
                _AttrIconDB.Add(AG04Lib.Attr.flash, Resources.Load( "res/ui/attr/flash") as Texture);
                // Thirteen attributes are registered; GetAttrIcon throws KeyNotFoundException for
                // any attribute not listed here.
                _AttrIconDB.Add(AG04Lib.Attr.smell, Resources.Load( "res/ui/attr/smell") as Texture);
            }
            LoadProgress++;

            // ■----------------------------------------------------------------------------------------
            // ■ config
            // ■----------------------------------------------------------------------------------------
            LoadingInfo = "config";
            yield return new WaitForSeconds(0.1f);
            // Runs on every Init and only resets StartScreen to the title screen.
            _SetConf();
            LoadProgress++;


            // ■----------------------------------------------------------------------------------------
            // ■ font
            // ■----------------------------------------------------------------------------------------
            LoadingInfo = "add font";
            yield return new WaitForSeconds(0.1f);

            // Fonts are created once; all five SpriteFonts share one FontData and differ only in
            // the scale factor passed in.
            if ( ! IsInited) {
                _FontDataDB = new Dictionary<string, FontData>();
                _Fonts = new Dictionary<SpriteFont.Type, SpriteFont>();
                // Must run before the Adds below, since they read the "font_multi_m" entry this
                // call registers.
                _RegFontImage( "font/font_multi_m");
                // Scale 1.0 is the base size; S2 is 1.5, M 2.0, L2 2.5 and L 3.0, so L draws
                // glyphs three times the base size.
                _Fonts.Add( SpriteFont.Type.Multi_S, new SpriteFont( _FontDataDB[ "font_multi_m"], 1.0f));
                _Fonts.Add( SpriteFont.Type.Multi_S2, new SpriteFont( _FontDataDB[ "font_multi_m"], 1.5f));
                _Fonts.Add( SpriteFont.Type.Multi_M, new SpriteFont( _FontDataDB[ "font_multi_m"], 2.0f));
                _Fonts.Add( SpriteFont.Type.Multi_L, new SpriteFont( _FontDataDB[ "font_multi_m"], 3.0f));
                _Fonts.Add( SpriteFont.Type.Multi_L2, new SpriteFont( _FontDataDB[ "font_multi_m"], 2.5f));
            }
            LoadProgress++;


            // ■----------------------------------------------------------------------------------------
            // ■ image
            // ■----------------------------------------------------------------------------------------
            LoadingInfo = "register image";
            yield return new WaitForSeconds(0.1f);

            // The image list XML is parsed on every Init even when the table already exists,
            // because the else branch below walks its child count for the progress text.
            var textAsset = Resources.Load( "res/data/reg_img") as TextAsset;

            // xmlを解析
            var xml = new XmlDocument();
            // LoadXml throws on malformed text and a missing asset leaves textAsset null; either
            // exception ends the coroutine here, so IsInitComplete stays false.
            xml.LoadXml( textAsset.text);
            var rootNode = xml.DocumentElement; // rootノードを取得する
            if ( ! IsInited) {
                _Textures = new Dictionary<string, string>();
                // Each child element must supply name and path attributes; a missing attribute
                // throws on .Value and a duplicate name throws from Dictionary.Add.
                for (int i = 0; i < rootNode.ChildNodes.Count; ++i) {
                    var node = rootNode.ChildNodes[ i];
                    // Shows text such as "register image 3 / 40"; the index counts comment nodes
                    // too, since it is set before they are skipped.
                    LoadingInfo = "register image " + i + " / " + rootNode.ChildNodes.Count;

                    // Comments are child nodes as well and carry no attributes, so they must be
                    // skipped before Attributes is read.
                    if (node.NodeType == XmlNodeType.Comment) continue;

                    // 要素の取得
                    var name = node.Attributes[ "name"].Value;
                    var path = node.Attributes[ "path"].Value;

                    _Textures.Add( name, path);
                }
            } else {
                // On later Inits only the progress text is updated; the table from the first run
                // is kept.
                for (int i = 0; i < rootNode.ChildNodes.Count; ++i) {
                    LoadingInfo = "register image " + i + " / " + rootNode.ChildNodes.Count;
                }
            }
            LoadProgress++;

            // ■----------------------------------------------------------------------------------------
            // ■ sound
            // ■----------------------------------------------------------------------------------------
            MainBehaviour._SoundController.Init();
            // The sound controller is initialised on every Init, with no wait before it, and still
            // counts as one step.
            LoadProgress++;


            // ■----------------------------------------------------------------------------------------
            // ■ config
            // ■----------------------------------------------------------------------------------------
            LoadingInfo = "read conf";
            yield return new WaitForSeconds(0.1f);
            // The config file is read only once; the earlier config step only set StartScreen.
            if ( ! IsInited) Conf = ConfData.Read();
            LoadProgress++;




            // ■========================================================================================
            // ■ effect
            // ■========================================================================================
            LoadingInfo = "register effect1";
            yield return new WaitForSeconds(0.1f);

            // TrailDB must exist before _RegTrail, which adds into its Motion and Weapon tables.
            if ( ! IsInited) {
                TrailDB = new TrailDB();
                _RegTrail( "res/data/trail");
            }
            LoadProgress++;

            // ■----------------------------------------------------------------------------------------
            // ■ animation
            // ■----------------------------------------------------------------------------------------
            LoadingInfo = "register animation";
            yield return new WaitForSeconds(0.1f);
            // Both animation tables are created first because _RegMotion adds into them.
            if ( ! IsInited) {
                _AnimCompleteDB = new Dictionary<string, Dictionary<string, float>>();
                _AnimSpeedDB = new Dictionary<string, Dictionary<string, RandomData>>();
                _RegMotion( "res/data/motion");
            }
            LoadProgress++;

            // ■----------------------------------------------------------------------------------------
            // ■ modelInfo
            // ■----------------------------------------------------------------------------------------
            LoadingInfo = "register model info";
            yield return new WaitForSeconds(0.1f);
            // Created before _RegModelInfo fills it.
            if ( ! IsInited) {
                _ModelInfoDB = new Dictionary<string, ModelDataInfo>();
                _RegModelInfo( "res/data/model");
            }
            LoadProgress++;

            // ■----------------------------------------------------------------------------------------
            // ■ scenario data
            // ■----------------------------------------------------------------------------------------
            LoadingInfo = "load scenario";

            // 表示が間に合わないのでwaitだけしとく
            yield return new WaitForSeconds(0.1f);
            // Scenario, TrapDB and PlayerData are rebuilt on every Init; the old instance is
            // disposed first and the new one replaces it.
            if ( Scenario != null) Scenario.Dispose();
            // Built from the scelist resource each time, so scenario progress is back to its
            // initial state until Load applies saved values.
            Scenario = new ScenarioController( "sys/scenario/scelist");
            LoadProgress++;

            // ■----------------------------------------------------------------------------------------
            // ■ ライブラリ
            // ■----------------------------------------------------------------------------------------
            LoadingInfo = "init library";
            yield return new WaitForSeconds(0.1f);

            if ( ! IsInited) {
                // Must run before _ReadStartData, which reads AG04Lib.itemDB and AG04Lib.trapDB.
                AG04Lib.init();
                Items = new List<Item>();
                // Items gets the itemDB entries themselves, without clone, in the order the
                // dictionary enumerates its keys.
                foreach( var id in AG04Lib.itemDB.Keys) { Items.Add( AG04Lib.itemDB[ id]); }
            }
            LoadProgress++;

            // ■----------------------------------------------------------------------------------------
            // ■ trap data
            // ■----------------------------------------------------------------------------------------
            LoadingInfo = "load trap";
            yield return new WaitForSeconds(0.1f);
            if ( TrapDB != null) TrapDB.Dispose();
            // Recreated before _ReadStartData, which appends the starting traps to its ActiveList.
            TrapDB = new TrapDB();
            LoadProgress++;

            // ■----------------------------------------------------------------------------------------
            // ■ system save data
            // ■----------------------------------------------------------------------------------------
            LoadingInfo = "system data";
            yield return new WaitForSeconds(0.1f);
            if ( PlayerData != null) PlayerData.Dispose();
            // PlayerData must exist before _ReadStartData adds items and equipment to it.
            PlayerData = new PlayerData();
            LoadProgress++;

            // ■----------------------------------------------------------------------------------------
            // ■ tutorial data
            // ■----------------------------------------------------------------------------------------
            LoadingInfo = "tutorial data";
            yield return new WaitForSeconds(0.1f);
            if ( ! IsInited) {
                // Tutorial data is loaded once and kept.
                TutorialData = Hash.loadHashResource( "tutorial/data", true, "data", true);
            }
            LoadProgress++;


            // ■----------------------------------------------------------------------------------------
            // ■ スタートデータの読み込み
            // ■----------------------------------------------------------------------------------------
            LoadingInfo = "read start data";
            yield return new WaitForSeconds(0.1f);
            // Runs on every Init, after PlayerData, TrapDB and AG04Lib are ready; because
            // PlayerData was just replaced, the starting items go to a fresh player each time.
            _ReadStartData();
            LoadProgress++;

            // Only a full count marks the data ready. If a step is added without raising
            // LOAD_PROGRESS_TOTAL, LoadProgress ends at 17 against 16, IsInitComplete stays false
            // and the screen shows "DataManager.ProgressTotal change [17]".
            if (LoadProgress == CurrentLoadProgressTotal) {
                IsInitComplete = true;
                // IsInited is set only here, so a run that ends with a mismatched count repeats
                // the one-time loads on the next Init.
                IsInited = true;
            } else {
                LoadingInfo = "DataManager.ProgressTotal change [" + LoadProgress + "]";
            }
        }

        /// <summary>
        /// Reads the starting inventory. Each "item" entry is "id:count" or "id:count:on". For
        /// example "abc:3:on" gives 3 of abc and equips it. An unknown id throws
        /// KeyNotFoundException, and a missing count throws on entryAr[1].
        /// </summary>
        private static void _ReadStartData() {
            // The "item", "store" and "trap" keys are each optional; a missing key skips that
            // section.
            var hash = Hash.loadHashResource( "sys/sysdata/start_data", true, "data", true);
            if (hash.Contains("item")) {
                // The as-cast gives null if the value is not a string array, and the foreach over
                // null would then throw.
                var itemAr = hash.get("item") as string[];
                foreach( var entry in itemAr) {
                    var entryAr = entry.Split( new char[]{':'});
                    string item_id = entryAr[ 0];
                    // int.Parse throws FormatException for a non-numeric count.
                    int count = int.Parse( entryAr[ 1]);
                    bool equip = false;
                    // Only a third field of exactly "on" equips; "abc:3:off" or "abc:3" leaves the
                    // item unequipped, and any fourth field disables equipping because Length is
                    // then 4.
                    if (entryAr.Length == 3) equip = entryAr[ 2] == "on";

                    var item = AG04Lib.itemDB[ item_id].clone(true);
                    item.stackNum = count;
                    // Equipping is tried only when eq_type is not none, so "on" on a
                    // non-equippable item is ignored; the item is equipped before it is added to
                    // the inventory.
                    if (equip && item.eq_type != AG04Lib.Equip.none) {
                        PlayerData.Player.changeEquip( item, item.eq_type);
                    }
                    PlayerData.AddItem( item);
                }
            }

            if (hash.Contains("store")) {
                var itemAr = hash.get("store") as string[];
                foreach( var entry in itemAr) {
                    // Store entries use "id:count"; any third field is ignored.
                    var entryAr = entry.Split( new char[]{':'});
                    string item_id = entryAr[ 0];
                    int count = int.Parse( entryAr[ 1]);
                    var item = AG04Lib.itemDB[ item_id].clone(true);
                    item.stackNum = count;
                    // Store items go to the storage list through AddStoreItem, not to the carried
                    // inventory.
                    PlayerData.AddStoreItem( item, false);
                }
            }

            if (hash.Contains("trap")) {
                var itemAr = hash.get("trap") as string[];
                foreach( var entry in itemAr) {
                    // Each trap entry is a bare id looked up in AG04Lib.trapDB; an unknown id
                    // throws KeyNotFoundException. Traps are appended without the SortActiveList
                    // call that Load makes.
                    var trap = AG04Lib.trapDB[ entry];
                    TrapDB.ActiveList.Add( trap);
                }
            }
        }


        /// <summary>
        /// Because of the Conditional attributes, calls to this method are compiled only when
        /// UNITY_STANDALONE_WIN or UNITY_EDITOR is defined; in other builds the calls are removed.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_STANDALONE_WIN")]
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        private static void _ReadDebugData() {
            // Applies only before the first completed Init.
            if (IsInited) return;
            // conf.xml is a relative path, so it is looked up in the process working directory;
            // without the file the method does nothing.
            if ( ! File.Exists( "conf.xml")) return;

            // debug用の設定ファイルをロード
            var xml = new XmlDocument();
            xml.Load( "conf.xml");
            var rootNode = xml.DocumentElement; // rootノードを取得する

            XmlNode itemNode = null;
            XmlNode trapNode = null;

            // デバッグ情報の表示ONオフ
            // アイテムの追加
            // トラップの追加
            foreach( XmlNode node in rootNode) {
                // Recognised children are Items, Traps and DebugDisplay; other names are ignored,
                // and a later duplicate replaces an earlier one.
                switch( node.LocalName) {
                case "Items": itemNode = node; break;
                case "Traps": trapNode = node; break;
                // bool.Parse accepts "true" or "false" in any letter case and throws on anything
                // else; true calls DSystemInfo.Init.
                case "DebugDisplay": if (bool.Parse( node.InnerText)) DSystemInfo.Init(); break;
                }
            }

            // アイテムの追加
            if (itemNode != null) {
                foreach( XmlNode node in itemNode.ChildNodes) {
                    // Skips comments and text nodes so that only elements reach the Attributes
                    // lookup.
                    if (node.NodeType != XmlNodeType.Element) continue;

                    var item_id = node.Attributes[ "id"].Value;
                    // Each item element needs id and count, e.g. <item id="abc" count="5"/> adds 5
                    // of abc; an unknown id throws KeyNotFoundException.
                    Item item = AG04Lib.itemDB[ item_id].clone(true);
                    item.stackNum = int.Parse( node.Attributes[ "count"].Value);
                    PlayerData.AddItem( item);
                }
            }

            // トラップの追加
            if (trapNode != null) {
                foreach( XmlNode node in trapNode.ChildNodes) {
                    if (node.NodeType != XmlNodeType.Element) continue;

                    var trap_id = node.Attributes[ "id"].Value;
                    // An unknown trap id throws KeyNotFoundException.
                    Trap trap = AG04Lib.trapDB[ trap_id];
                    TrapDB.ActiveList.Add( trap);
                }
            }
        }


        private static void _SetConf() {
            // Runs on each Init; StartScreen is reset to the title screen here.
            StartScreen = ScreenBase.ScreenType.TitleScreen;
        }

        /// <summary>
        /// モデルデータを登録します。
        /// </summary>
        /// <param name="model_data_path"></param>
        private static void _RegModelInfo( string model_data_path) {
            // The root holds one element per model, each keyed by its model attribute.
            var textAsset = Resources.Load( model_data_path) as TextAsset;
            var xml = new XmlDocument();
            xml.LoadXml( textAsset.text);
            var rootNode = xml.DocumentElement; // rootノードを取得する

            // Every root child is read as a model entry, so all root children must be elements
            // with a model attribute.
            foreach( XmlNode node in rootNode) {
                var modelInfo = new ModelDataInfo();
                string model_path = node.Attributes[ "model"].Value;

                foreach( XmlNode cnode in node.ChildNodes) {
                    // Only a shadow child is recognised; its presence sets IsShadow, and other
                    // child names are ignored.
                    switch( cnode.LocalName) {
                    case "shadow":
                        modelInfo.IsShadow = true;
                        // A single scale gives a uniform shadow, e.g. scale="1.5" becomes (1.5,
                        // 1.5); without it both scaleX and scaleY are required.
                        if (cnode.Attributes[ "scale"] != null) {
                            // InvariantCulture makes "1.5" parse the same way under locales that
                            // use a decimal comma.
                            float scale = float.Parse( cnode.Attributes[ "scale"].Value, CultureInfo.InvariantCulture);
                            modelInfo.ShadowScale = new Vector2( scale, scale);
                        } else {
                            modelInfo.ShadowScale = new Vector2( float.Parse( cnode.Attributes[ "scaleX"].Value, CultureInfo.InvariantCulture), float.Parse( cnode.Attributes[ "scaleY"].Value, CultureInfo.InvariantCulture));
                        }

                        // Offsets are optional and each axis is set on its own; an absent axis
                        // keeps the value ModelDataInfo starts with.
                        if (cnode.Attributes[ "offsetX"] != null) modelInfo.ShadowOffset.x = float.Parse( cnode.Attributes[ "offsetX"].Value, CultureInfo.InvariantCulture);
                        if (cnode.Attributes[ "offsetY"] != null) modelInfo.ShadowOffset.y = float.Parse( cnode.Attributes[ "offsetY"].Value, CultureInfo.InvariantCulture);
                        break;
                    }
                }
                // A duplicate model path throws ArgumentException from Dictionary.Add.
                _ModelInfoDB.Add( model_path, modelInfo);
            }
        }

        /// <summary>
        /// フォント定義ファイルを登録します。
        /// </summary>
        /// <param name="font_data_path"></param>
        private static void _RegFontImage( string font_data_path) {
            // Expects a root with an info element (name, width, height) and a fonts element
            // listing glyph rectangles.
            var textAsset = Resources.Load( font_data_path) as TextAsset;
            var xml = new XmlDocument();
            xml.LoadXml( textAsset.text);
            var rootNode = xml.DocumentElement; // rootノードを取得する

            XmlNode infoNode = null;
            XmlNode fontsNode = null;

            // If info or fonts is absent, the later foreach over the null node throws.
            foreach( XmlNode node in rootNode) {
                switch( node.LocalName) {
                case "info": infoNode = node; break;
                case "fonts": fontsNode = node; break;
                }
            }

            var info = new FontData();
            foreach( XmlNode node in infoNode) {
                switch( node.LocalName) {
                case "name": info.Name = node.InnerText; break;
                case "width": info.FontSize.Width = int.Parse( node.InnerText); break;
                case "height": info.FontSize.Height = int.Parse( node.InnerText); break;
                }
            }
            // The glyph texture is loaded from font/texture/ plus the name read above, so the name
            // must match the texture asset.
            info.Texture = Resources.Load( "font/texture/" + info.Name) as Texture2D;

            foreach( XmlNode node in fontsNode) {
                // Each glyph element maps its str attribute to a FontRect built from integer x, y,
                // w and h, e.g. str="A" x="0" y="0" w="16" h="16".
                info.Rects.Add( node.Attributes[ "str"].Value, new FontRect( int.Parse( node.Attributes[ "x"].Value), int.Parse( node.Attributes[ "y"].Value), int.Parse( node.Attributes[ "w"].Value), int.Parse( node.Attributes[ "h"].Value)));
            }
            // Registered under the font's own name, not the resource path passed in.
            _FontDataDB.Add( info.Name, info);
        }


        /// <summary>
        /// Reads trail settings from two sections, motion and weapon; both must be present or the
        /// foreach over a null node throws.
        /// </summary>
        private static void _RegTrail( string path) {
            var textAsset = Resources.Load( path) as TextAsset;
            var xml = new XmlDocument();
            xml.LoadXml( textAsset.text);
            var rootNode = xml.DocumentElement; // rootノードを取得する

            XmlNode motionNode = null;
            XmlNode weaponNode = null;

            foreach( XmlNode node in rootNode) {
                switch( node.LocalName) {
                case "motion": motionNode = node; break;
                case "weapon": weaponNode = node; break;
                }
            }

            foreach( XmlNode node in motionNode) {
                var info = new TrailMotionInfo();
                foreach( XmlNode cnode in node.ChildNodes) {
                    switch( cnode.LocalName) {
                    // Unrecognised child elements are skipped; fields with no element keep the
                    // values the info object starts with.
                    case "time": info.Time = float.Parse( cnode.InnerText, CultureInfo.InvariantCulture); break;
                    case "delay": info.Delay = float.Parse( cnode.InnerText, CultureInfo.InvariantCulture); break;
                    }
                }
                // Motion entries are keyed by their motion attribute, weapon entries below by
                // their model attribute; duplicates throw if the tables are dictionaries.
                TrailDB.Motion.Add( node.Attributes[ "motion"].Value, info);
            }

            foreach( XmlNode node in weaponNode) {
                var info = new TrailWeaponInfo();
                foreach( XmlNode cnode in node.ChildNodes) {
                    switch( cnode.LocalName) {
                    case "width": info.Width = float.Parse( cnode.InnerText, CultureInfo.InvariantCulture); break;
                    case "offset": info.Offset = float.Parse( cnode.InnerText, CultureInfo.InvariantCulture); break;
                    }
                }
                TrailDB.Weapon.Add( node.Attributes[ "model"].Value, info);
            }
        }

        /// <summary>
        /// モーションデータを登録します。
        /// </summary>
        /// <param name="path"></param>
        private static void _RegMotion( string path) {
            // Builds two per-motion tables, completion times and playback speed ranges, each keyed
            // by motion and then by animation id.
            var textAsset = Resources.Load( path) as TextAsset;

            var xml = new XmlDocument();
            xml.LoadXml( textAsset.text);
            var rootNode = xml.DocumentElement; // rootノードを取得する

            foreach( XmlNode mnode in rootNode) {
                string motionkey = mnode.Attributes[ "motion"].Value;
                var complete_DB = new Dictionary<string, float>();
                var speed_DB = new Dictionary<string, RandomData>(); // ランダム幅が返ってくるデータ

                foreach( XmlNode anode in mnode) {
                    // An animation element may carry complete_time, speed, both or neither; each
                    // attribute is stored separately.
                    if (anode.Attributes[ "complete_time"] != null) {
                        complete_DB.Add( anode.Attributes[ "id"].Value, float.Parse( anode.Attributes[ "complete_time"].Value, CultureInfo.InvariantCulture));
                    }

                    if (anode.Attributes[ "speed"] != null) {
                        // speed holds two comma-separated numbers, e.g. "0.8,1.2" becomes
                        // RandomData(0.8, 1.2); a single value makes par[1] throw
                        // IndexOutOfRangeException.
                        var par = anode.Attributes[ "speed"].Value.Split( new char[] {','});
                        speed_DB.Add( anode.Attributes[ "id"].Value, new RandomData( float.Parse( par[ 0], CultureInfo.InvariantCulture), float.Parse( par[ 1], CultureInfo.InvariantCulture)));
                    }
                }

                // Motions with no entries for a table are not added to it, so lookups for them
                // fall through to -1.
                if (complete_DB.Count > 0) _AnimCompleteDB.Add( motionkey, complete_DB);
                if (speed_DB.Count > 0) _AnimSpeedDB.Add( motionkey, speed_DB);
            }
        }


        /// <summary>
        /// テキスト上の\nをLFへ変換する。
        /// </summary>
        /// <param name="text"></param>
        private static string _ConvertRegString( string text) {
            // Replaces each two-character backslash-n sequence with a real line feed, so text
            // stored as a\nb prints on two lines.
            return text.Replace( "\\n", "\n");
        }

        /// <summary>
        /// テクスチャを取得します。
        /// </summary>
        /// <param name="name"></param>
        public static Texture GetTexture( string name) {
            // Unknown names throw PlayerPrefsException carrying the name, rather than
            // KeyNotFoundException.
            if ( ! _Textures.ContainsKey( name)) throw new PlayerPrefsException( "GetTexture [" + name + "] unknown.");
            // Resources.Load runs on every call; the as-cast returns null if the path does not
            // point to a texture.
            return Resources.Load( _Textures[ name]) as Texture;
        }

        public static SpriteFont GetFont( SpriteFont.Type font_type) {
            // The indexer throws KeyNotFoundException for a type not registered in _Init; five
            // types are registered.
            return _Fonts[ font_type];
        }

        /// <summary>戦闘行動（モーション）の完了時間を取得します。</summary>
        public static float GetAnimCompleteTime( string motionKey, string anim_key) {
            // Returns -1.0 when either the motion or the animation id is missing, so callers must
            // treat a negative value as not configured.
            if (_AnimCompleteDB.ContainsKey( motionKey)) {
                var anim_info = _AnimCompleteDB[ motionKey];
                if (anim_info.ContainsKey( anim_key)) return anim_info[ anim_key];
            }
            return -1.0f;
        }

        /// <summary>戦闘行動（モーション）の再生速度を取得します。</summary>
        public static float GetAnimSpeed( string motionKey, string anim_key) {
            if (_AnimSpeedDB.ContainsKey( motionKey)) {
                var anim_info = _AnimSpeedDB[ motionKey];
                // Each call draws a new value through GetRandom, so two calls with the same keys
                // may differ; missing keys give -1.0.
                if (anim_info.ContainsKey( anim_key)) return anim_info[ anim_key].GetRandom();
            }
            return -1.0f;
        }

        public static ModelDataInfo GetModelInfo( string model_path) {
            // Missing paths get ModelDataInfo.Default instead of throwing.
            if ( ! _ModelInfoDB.ContainsKey( model_path)) return ModelDataInfo.Default;
            return _ModelInfoDB[ model_path];
        }

        public static Texture GetAttrIcon( AG04Lib.Attr attr) {
            // Throws KeyNotFoundException for attributes not registered in _Init.
            return _AttrIconDB[ attr];
        }

        /// <summary>
        /// _GetRC4Key joins the three arrays into one 21-byte key used by both _Save and _Load;
        /// changing any byte makes existing save files decode to unreadable bytes that fail XML
        /// parsing in Load.
        /// </summary>
        private static byte[] RC4_KEY_1 = new byte[] {0, 0, 0, 0, 0, 0, 0};
        private static byte[] RC4_KEY_2 = new byte[] {0, 0, 0, 0, 0, 0, 0};
        private static byte[] RC4_KEY_3 = new byte[] {0, 0, 0, 0, 0, 0, 0};

        /// <summary>
        /// セーブ処理を行います。コルーチン処理です。
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="data"></param>
        /// <param name="wait_time"></param>
        public static void Save( SaveSlot slot, string data, float wait_time = 1.0f) {
            // Returns immediately; the write happens over several frames, and SaveProgress reaches
            // SaveProgressTotal (5) once the file is closed.
            MainBehaviour.Singleton.StartCoroutine( _Save( slot, data, wait_time));
        }

        /// <summary>
        /// The while (true) loop runs once, so break can leave from any stage; C# forbids yield
        /// return inside a try block that has a catch, so each failing call gets its own try and
        /// the waits sit between them.
        /// </summary>
        private static IEnumerator _Save( SaveSlot slot, string data, float wait_time) {

            while (true) {
                string save_path;
                byte[] bytes;
                byte[] key;
                try {
                    save_path = GetSavePath( slot);
                    bytes = UTF8Encoding.UTF8.GetBytes( data);
                    key = _GetRC4Key();

                    // Progress resets only after the inputs are ready, so a failure here leaves
                    // the previous value in SaveProgress.
                    SaveProgress = 0;
                } catch( Exception e) {
                    MainBehaviour.Error( e.Message + "\n" + e.StackTrace); // エラー
                    break;
                }

                // wait_time, 1 s by default, delays the encoding; the bytes and key are already
                // built, so state changes after Save is called do not reach the file.
                yield return new WaitForSeconds( wait_time);



                // ■========================================================================================
                // Encode
                // ■========================================================================================

                // 初期化
                byte[] s = new byte [256];
                // RC4 key scheduling: s starts as the identity 0..255 and k repeats the key, so
                // with the 21-byte key k[21] is key[0].
                byte[] k = new byte [256];

                for (int i = 0; i < 256; i++) {
                    s[ i] = ( byte) i;
                    k[ i] = key[ i % key.GetLength( 0)];
                }
                SaveProgress++;

                yield return new WaitForSeconds( SAVE_LOAD_SLEEP_TIME);

                // S-box入れ替え
                int j = 0;
                // Permutes s using the key; the sum j + s[i] + k[i] is at most 765, and % 256
                // keeps j in 0..255.
                for (int i = 0; i < 256; i++) {
                    j = ( j + s[ i] + k[ i]) % 256;

                    byte temp = s[ i];
                    s[ i] = s[ j];
                    s[ j] = temp;
                }
                SaveProgress++;

                yield return new WaitForSeconds( SAVE_LOAD_SLEEP_TIME);

                // 暗号化/複合化
                for (int i = j = 0, x = 0; x < bytes.GetLength( 0); x++) {
                    // Keystream: j is reset to 0 in the loop header, i steps by one, j follows
                    // s[i], the two entries swap, and s[(s[i] + s[j]) % 256] is XORed into the
                    // byte. Running the same steps in _Load undoes this, since XOR with the same
                    // keystream is its own inverse.
                    i = ( i + 1) % 256;
                    j = ( j + s[ i]) % 256;

                    byte temp = s[ i];
                    s[ i] = s[ j];
                    s[ j] = temp;

                    int t = ( s[ i] + s[ j]) % 256;
                    bytes[ x] ^= s[ t];
                }
                SaveProgress++;


                yield return new WaitForSeconds( SAVE_LOAD_SLEEP_TIME);

                // ファイルオープン
                FileStream fs;
                try {
                    // FileMode.Create creates or truncates the slot file, so from here a failed
                    // write can leave a shorter or empty file.
                    fs = new FileStream( save_path, FileMode.Create);
                    SaveProgress++;
                } catch( Exception e) {
                    MainBehaviour.Error( e.Message + "\n" + e.StackTrace); // エラー
                    break;
                }

                yield return new WaitForSeconds( SAVE_LOAD_SLEEP_TIME);

                try {
                    // SetLength(0) and Seek(0) make the file hold only the new bytes.
                    fs.SetLength( 0);

                    // 書き込み
                    var bw = new BinaryWriter( fs);
                    bw.Seek( 0, SeekOrigin.Begin);
                    bw.Write( bytes);
                    // Closing the BinaryWriter also closes fs; the second Close on the already
                    // closed stream does nothing.
                    bw.Close();
                    fs.Close();
                    SaveProgress++;
                } catch( Exception e) {
                    // On a write failure the stream is closed before the error is reported.
                    fs.Close();
                    MainBehaviour.Error( e.Message + "\n" + e.StackTrace); // エラー
                    break;
                }

                yield return new WaitForSeconds( SAVE_LOAD_SLEEP_TIME);

                // Normal exit after the fifth progress step.
                break;
            }
        }

        /// <summary>
        /// セーブデータを削除します。
        /// </summary>
        public static bool DeleteSaveData( SaveSlot slot) {
            string path = GetSavePath( slot);
            // Returns false when no file exists for the slot and true after deleting it;
            // File.Delete can still throw, e.g. on an access error.
            if ( ! File.Exists( path)) return false;
            File.Delete( path);
            return true;
        }

        /// <summary>
        /// セーブデータのファイルパスを取得します。
        /// </summary>
        /// <returns></returns>
        public static string GetSavePath( SaveSlot slot) {
            // Slot values start at 1, so Slot1 maps to persistentDataPath + "/save1.dat".
            return Application.persistentDataPath + "/save" + (int) slot + ".dat";
        }

        /// <summary>
        /// 引数に指定したデータからセーブデータ用のテキストを取得します。
        /// </summary>
        /// <param name="gm_data"></param>
        /// <param name="player_data"></param>
        /// <returns></returns>
        public static string GetSaveData( string gm_data, string player_data) {

            var settings = new XmlWriterSettings();
            settings.Indent = true; // 改行するか
            settings.IndentChars = "\t"; // インデントの文字列
            settings.OmitXmlDeclaration = true; // XML宣言の出力するかどうか
            // Fragment conformance with no declaration lets the result be a bare <data> element,
            // which is what Load parses with LoadXml.
            settings.ConformanceLevel = ConformanceLevel.Fragment;

            var sb = new StringBuilder();
            var w = XmlWriter.Create( sb, settings);

            w.WriteStartElement( "data");

            w.WriteStartElement( "version");
            // version is written, but Load's switch does not read it.
            w.WriteString( CommonLib.GetBundleVersion());
            w.WriteEndElement();

            // イベントフラグ
            w.WriteStartElement( "event_flag");
            // Each flag becomes an element named by its key with its value as text, e.g. key
            // quest1 with value "done" writes <quest1>done</quest1>; keys must be valid XML names
            // or WriteStartElement throws.
            foreach( var key in EventFlag.Keys) {
                w.WriteStartElement( key);
                w.WriteString( EventFlag[ key]);
                w.WriteEndElement();
            }
            w.WriteEndElement();

            // プレイヤーデータ
            w.WriteStartElement( "player_data");
            // WriteRaw inserts player_data unescaped, so it must already be well-formed XML; Load
            // reparses this element into PlayerData.Player.
            w.WriteRaw( player_data);
            w.WriteEndElement();

            // エクスプロアの進行データ
            if (gm_data != null) {
                // gm_data is written only when given; Load sets ExploreContinueData to null when
                // the element is absent.
                w.WriteStartElement( "gm_data");
                w.WriteRaw( gm_data);
                w.WriteEndElement();
            }

            // ■----------------------------------------------------------------------------------------
            // アイテム
            // ■----------------------------------------------------------------------------------------
            w.WriteStartElement( "item");
            // Non-equipment is stored by id and count only; Load rebuilds each item from itemDB
            // and skips ids no longer in it.
            foreach( var item in PlayerData.Items) {
                if (item.type == Item.ItemType.equip) continue;
                w.WriteStartElement( "item");
                w.WriteAttributeString( "id", item.id);
                w.WriteAttributeString( "stackNum", item.stackNum.ToString());
                w.WriteEndElement();
            }
            w.WriteEndElement();

            // ■----------------------------------------------------------------------------------------
            // 装備品
            // ■----------------------------------------------------------------------------------------
            w.WriteStartElement( "equip");
            // Equipment is stored as the item's snapshot string plus an equip flag of "True" or
            // "False" from bool.ToString, which Load reads back with bool.Parse to re-equip.
            foreach( var item in PlayerData.Items) {
                if (item.type != Item.ItemType.equip) continue;
                w.WriteStartElement( "item");
                w.WriteAttributeString( "equip", item.isEquiped.ToString());
                w.WriteRaw( item.getSnapshotString(false, 0));
                w.WriteEndElement();
            }
            w.WriteEndElement();

            // ■----------------------------------------------------------------------------------------
            // ストックアイテム
            // ■----------------------------------------------------------------------------------------
            w.WriteStartElement( "store_item");
            // Store items are split the same way, but store equipment carries no equip flag.
            foreach( var item in PlayerData.StoreItems) {
                if (item.type == Item.ItemType.equip) continue;
                w.WriteStartElement( "item");
                w.WriteAttributeString( "id", item.id);
                w.WriteAttributeString( "stackNum", item.stackNum.ToString());
                w.WriteEndElement();
            }
            w.WriteEndElement();

            // ■----------------------------------------------------------------------------------------
            // ストック装備品
            // ■----------------------------------------------------------------------------------------
            w.WriteStartElement( "store_equip");
            foreach( var item in PlayerData.StoreItems) {
                if (item.type != Item.ItemType.equip) continue;
                w.WriteStartElement( "item");
                w.WriteRaw( item.getSnapshotString(false, 0));
                w.WriteEndElement();
            }
            w.WriteEndElement();


            // ■----------------------------------------------------------------------------------------
            // シナリオ（ステータス経験値）
            // ■----------------------------------------------------------------------------------------

            w.WriteStartElement( "scenario");
            w.WriteStartElement( "lv");
            // Level and experience are written as decimal strings; Load reads them with int.Parse.
            w.WriteString( Scenario.Lv.ToString());
            w.WriteEndElement();
            w.WriteStartElement( "exp");
            w.WriteString( Scenario.Exp.ToString());
            w.WriteEndElement();

            w.WriteStartElement( "current");
            var scenario = Scenario.GetSelected();
            // An empty sceid marks no selected scenario; Load skips SetSelected for it.
            w.WriteAttributeString( "sceid", scenario == null ? string.Empty : scenario.sceid);
            w.WriteEndElement();

            w.WriteStartElement( "snap");
            // One entry per scenario with its completion flag, in index order; Load finds each by
            // sceid, not by position.
            for (int i = 0; i < Scenario.Count; ++i) {
                var item = Scenario.Get( i);
                w.WriteStartElement("item");
                w.WriteAttributeString( "sceid", item.sceid);
                w.WriteAttributeString( "is_complete", item.is_complete.ToString());
                w.WriteEndElement();
            }
            w.WriteEndElement();

            w.WriteEndElement();

            // トラップのデータ
            w.WriteStartElement( "trap");
            // Traps are written as their cid text; Load looks each one up in AG04Lib.trapDB and
            // re-sorts the list.
            foreach( var trap in TrapDB.ActiveList) {
                w.WriteStartElement( "item");
                w.WriteString( trap.cid);
                w.WriteEndElement();
            }
            w.WriteEndElement();

            // バックアップ
            w.WriteStartElement( "backup");
            // The backup element is always written but stays empty when there are no backups; Load
            // then ends up with an empty BackUp_Items list rather than null.
            if (PlayerData.BackUp_Items != null) {

                // ■----------------------------------------------------------------------------------------
                // アイテム
                // ■----------------------------------------------------------------------------------------
                w.WriteStartElement( "item");
                foreach( var item in PlayerData.BackUp_Items) {
                    if (item.type == Item.ItemType.equip) continue;
                    w.WriteStartElement( "item");
                    w.WriteAttributeString( "id", item.id);
                    w.WriteAttributeString( "stackNum", item.stackNum.ToString());
                    w.WriteEndElement();
                }
                w.WriteEndElement();

                // ■----------------------------------------------------------------------------------------
                // 装備品
                // ■----------------------------------------------------------------------------------------
                w.WriteStartElement( "equip");
                foreach( var item in PlayerData.BackUp_Items) {
                    if (item.type != Item.ItemType.equip) continue;
                    w.WriteStartElement( "item");
                    w.WriteRaw( item.getSnapshotString(false, 0));
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }

            // プレイヤー
            if (PlayerData.BackUp_Player != null) {

                // プレイヤーデータ
                w.WriteStartElement( "player_data");
                // The backup player is written with getSnapshotString(true, 0), while equipment
                // snapshots pass false.
                w.WriteRaw( PlayerData.BackUp_Player.getSnapshotString(true, 0));
                w.WriteEndElement();
            }
            w.WriteEndElement();

            w.WriteEndElement();

            // Flush pushes buffered output into sb before it is read; without it the returned
            // string could be cut short.
            w.Flush();
            return sb.ToString();
        }

        /// <summary>
        /// Concatenates the three key arrays in order 1, 2, 3; both save and load build their key
        /// here, so they always use the same bytes.
        /// </summary>
        private static byte[] _GetRC4Key() {
            var bytes = new byte[ RC4_KEY_1.Length + RC4_KEY_2.Length + RC4_KEY_3.Length];

            int index = 0;
            foreach( var b in RC4_KEY_1) bytes[ index++] = b;
            foreach( var b in RC4_KEY_2) bytes[ index++] = b;
            foreach( var b in RC4_KEY_3) bytes[ index++] = b;
            return bytes;
        }

        /// <summary>
        /// セーブデータをロードします。コルーチン処理です。
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="wait_time"></param>
        public static void Load( SaveSlot slot, float wait_time) {
            // Like Save, returns immediately; Load has no default wait time.
            MainBehaviour.Singleton.StartCoroutine( _Load( slot, wait_time));
        }

        /// <summary>
        /// Same single-pass loop as _Save. Parsed values go straight into PlayerData, Scenario,
        /// TrapDB, EventFlag and ExploreContinueData, so Init must have run first; if parsing fails
        /// midway, values set before the failure remain.
        /// </summary>
        private static IEnumerator _Load( SaveSlot slot, float wait_time) {

            while (true) {
                SaveProgress = 0;

                // The wait comes first, so SaveProgress shows 0 for wait_time seconds.
                yield return new WaitForSeconds( wait_time);


                string load_path;
                try {
                    load_path = GetSavePath( slot);
                } catch( Exception e) {
                    MainBehaviour.Error( e.Message + "\n" + e.StackTrace); // エラー
                    break;
                }

                yield return new WaitForSeconds( SAVE_LOAD_SLEEP_TIME);


                byte[] bytes;
                byte[] key;

                // ■----------------------------------------------------------------------------------------
                // ファイル読み込み
                // ■----------------------------------------------------------------------------------------
                try {
                    // The whole file is read into one array sized by its length; a missing file
                    // throws FileNotFoundException, which the catch reports.
                    using var fs = new FileStream( load_path, FileMode.Open, FileAccess.Read);
                    using var br = new BinaryReader( fs);

                    bytes = new byte [fs.Length];
                    br.Read( bytes, 0, bytes.Length);
                    br.Close();
                    fs.Close();
                    SaveProgress++;
                    key = _GetRC4Key();
                } catch( Exception e) {
                    MainBehaviour.Error( e.Message + "\n" + e.StackTrace); // エラー
                    break;
                }

                // ■----------------------------------------------------------------------------------------
                // デコード
                // ■----------------------------------------------------------------------------------------
                // 初期化
                byte[] s = new byte [256];
                // Same RC4 scheduling and keystream as _Save; applying them again to the stored
                // bytes recovers the original UTF-8 text.
                byte[] k = new byte [256];

                for (int i = 0; i < 256; i++) {
                    s[ i] = ( byte) i;
                    k[ i] = key[ i % key.GetLength( 0)];
                }
                SaveProgress++;

                yield return new WaitForSeconds( SAVE_LOAD_SLEEP_TIME);

                // S-box入れ替え
                int j = 0;
                for (int i = 0; i < 256; i++) {
                    j = ( j + s[ i] + k[ i]) % 256;

                    byte temp = s[ i];
                    s[ i] = s[ j];
                    s[ j] = temp;
                }
                SaveProgress++;

                yield return new WaitForSeconds( SAVE_LOAD_SLEEP_TIME);

                // 暗号化/複合化
                for (int i = j = 0, x = 0; x < bytes.GetLength( 0); x++) {
                    i = ( i + 1) % 256;
                    j = ( j + s[ i]) % 256;

                    byte temp = s[ i];
                    s[ i] = s[ j];
                    s[ j] = temp;

                    int t = ( s[ i] + s[ j]) % 256;
                    bytes[ x] ^= s[ t];
                }
                SaveProgress++;

                yield return new WaitForSeconds( SAVE_LOAD_SLEEP_TIME);

                yield return new WaitForSeconds( SAVE_LOAD_SLEEP_TIME);

                // ■----------------------------------------------------------------------------------------
                // セーブファイルから展開
                // ■----------------------------------------------------------------------------------------
                try {
                    // Decodes as UTF-8, matching GetBytes in _Save.
                    var data = UTF8Encoding.UTF8.GetString( bytes);

                    var xml = new XmlDocument();
                    // A null XmlResolver stops the parser from fetching external resources while
                    // loading this text.
                    xml.XmlResolver = null;
                    xml.LoadXml( data);
                    var rootNode = xml.DocumentElement; // rootノードを取得する

                    XmlNode eventFlagNode = null;
                    XmlNode itemNode = null;
                    XmlNode equipNode = null;
                    XmlNode storeItemNode = null;
                    XmlNode storeEquipNode = null;
                    XmlNode scenarioNode = null;
                    XmlNode gm_dataNode = null;
                    XmlNode trapNode = null;
                    XmlNode backupNode = null;

                    // Only player_data is handled inside this scan; parsing it here makes
                    // PlayerData.Player exist before the equip section below calls changeEquip,
                    // whatever order the elements are in.
                    foreach( XmlNode node in rootNode.ChildNodes) {
                        switch( node.LocalName) {
                        case "event_flag": eventFlagNode = node; break;
                        case "player_data":
                            {
                                var playerXml = new XmlDocument();
                                playerXml.XmlResolver = null;
                                // The element is reparsed as its own document and turned into a
                                // Hash, and Chr.read builds the player from the entry under
                                // "player_data".
                                playerXml.LoadXml( Hash.trimString( node.OuterXml, false));
                                var playerHash = Hash.xmlToHash( playerXml, "player_data")[ "player_data"] as Hash;
                                PlayerData.Player = Chr.read( playerHash);
                            }
                            break;
                        case "gm_data": gm_dataNode = node; break;
                        case "item": itemNode =  node; break;
                        case "equip": equipNode = node; break;
                        case "store_item": storeItemNode = node; break;
                        case "store_equip": storeEquipNode = node; break;
                        case "scenario": scenarioNode =  node; break;
                        case "trap": trapNode = node; break;
                        case "backup": backupNode = node; break;
                        }
                    }

                    // イベントフラグの取得
                    foreach( XmlNode node in eventFlagNode) {
                        // Each child element becomes a flag named by its element name; if
                        // event_flag is absent the foreach over null throws, and a key already
                        // present makes Add throw, both reported by the catch.
                        EventFlag.Add( node.LocalName, node.InnerText);
                    }

                    // エクスプロアの進行データ
                    if (gm_dataNode == null) {
                        ExploreContinueData = null;
                    } else {
                        // InnerXml keeps the child markup of gm_data as one string for the explore
                        // code to read later.
                        ExploreContinueData = gm_dataNode.InnerXml;
                    }

                    // ■----------------------------------------------------------------------------------------
                    // アイテム
                    // ■----------------------------------------------------------------------------------------
                    PlayerData.ResetItems();

                    // Unknown ids are skipped, so a save still loads after items are removed from
                    // the database; stackNum is restored from the saved count.
                    foreach( XmlNode node in itemNode.ChildNodes) {
                        var item_id = node.Attributes[ "id"].Value;
                        if ( ! AG04Lib.itemDB.ContainsKey( item_id)) continue;

                        var item = AG04Lib.itemDB[ item_id].clone(false);
                        item.stackNum = int.Parse( node.Attributes[ "stackNum"].Value);
                        PlayerData.AddItem( item);
                    }

                    // ■----------------------------------------------------------------------------------------
                    // 装備品
                    // ■----------------------------------------------------------------------------------------
                    foreach( XmlNode node in equipNode.ChildNodes) {
                        // Entries that readInstanceString cannot turn into an item come back null
                        // and are skipped.
                        var item = Item.readInstanceString( node.InnerText);
                        if (item == null) continue;

                        PlayerData.AddItem( item);

                        // 装備中かどうか
                        if (bool.Parse( node.Attributes[ "equip"].Value)) {
                            // Equipping happens after AddItem, and setCurrentValues runs after
                            // each change.
                            PlayerData.Player.changeEquip( item, item.eq_type);
                            PlayerData.Player.setCurrentValues();
                        }
                    }

                    // ■----------------------------------------------------------------------------------------
                    // ストックアイテム
                    // ■----------------------------------------------------------------------------------------
                    PlayerData.StoreItems.Clear();
                    // The store list is cleared first so the saved store replaces the current one.
                    foreach( XmlNode node in storeItemNode.ChildNodes) {
                        var item_id = node.Attributes[ "id"].Value;
                        if ( ! AG04Lib.itemDB.ContainsKey( item_id)) continue;

                        var item = AG04Lib.itemDB[ item_id].clone(false);
                        item.stackNum = int.Parse( node.Attributes[ "stackNum"].Value);
                        PlayerData.AddStoreItem( item, false);
                    }

                    // ■----------------------------------------------------------------------------------------
                    // ストック装備品
                    // ■----------------------------------------------------------------------------------------
                    foreach( XmlNode node in storeEquipNode.ChildNodes) {
                        var item = Item.readInstanceString( node.InnerText);
                        if (item == null) continue;
                        PlayerData.AddStoreItem( item, false);
                    }

                    // ■----------------------------------------------------------------------------------------
                    // シナリオ（ステータス経験値）
                    // ■----------------------------------------------------------------------------------------
                    foreach( XmlNode node in scenarioNode.ChildNodes) {
                        // lv, exp, current and snap may appear in any order; other names are
                        // ignored.
                        if (node.LocalName == "lv") {
                            Scenario.Lv = int.Parse( node.InnerText);
                        } else if (node.LocalName == "exp") {
                            Scenario.Exp = int.Parse( node.InnerText);
                        } else if (node.LocalName == "current") {
                            // SetSelected runs only for a non-empty sceid.
                            if (node.Attributes[ "sceid"].Value != string.Empty) Scenario.SetSelected( node.Attributes[ "sceid"].Value);
                        } else if (node.LocalName == "snap") {
                            foreach( XmlNode scesnapNode in node.ChildNodes) {
                                var sce = Scenario.Get( scesnapNode.Attributes[ "sceid"].Value);
                                // Each snapshot entry is looked up by sceid and its is_complete
                                // flag is restored from "True" or "False".
                                sce.is_complete = bool.Parse( scesnapNode.Attributes[ "is_complete"].Value);
                            }
                        }
                    }

                    // ■----------------------------------------------------------------------------------------
                    // トラップのデータ
                    // ■----------------------------------------------------------------------------------------
                    TrapDB.ActiveList.Clear();
                    // Trap ids are looked up directly, so an id missing from trapDB throws
                    // KeyNotFoundException and the backup section below is not read.
                    foreach( XmlNode node in trapNode.ChildNodes) {
                        Trap trap = AG04Lib.trapDB[ node.InnerText];
                        TrapDB.ActiveList.Add( trap);
                    }
                    // Sorted after loading, since the saved order is just the list order at save
                    // time.
                    TrapDB.SortActiveList();

                    // バックアップ
                    PlayerData.BackUp_Items = new List<Item>();
                    // BackUp_Items is always replaced by a new list; BackUp_Player is replaced
                    // only when a player_data child exists.
                    foreach( XmlNode node in backupNode.ChildNodes) {
                        if (node.LocalName == "item") {

                            foreach( XmlNode bitemNode in node.ChildNodes) {
                                var item_id = bitemNode.Attributes[ "id"].Value;
                                // Same rules as the main lists: unknown ids and unreadable
                                // equipment are skipped.
                                if ( ! AG04Lib.itemDB.ContainsKey( item_id)) continue;

                                var item = AG04Lib.itemDB[ item_id].clone(false);
                                item.stackNum = int.Parse( bitemNode.Attributes[ "stackNum"].Value);
                                PlayerData.BackUp_Items.Add( item);
                            }

                        } else if (node.LocalName == "equip") {

                            foreach( XmlNode bitemNode in node.ChildNodes) {
                                var item = Item.readInstanceString( bitemNode.InnerText);
                                if (item == null) continue;
                                PlayerData.BackUp_Items.Add( item);
                            }

                        } else if (node.LocalName == "player_data") {
                            var playerXml = new XmlDocument();
                            playerXml.XmlResolver = null;
                            playerXml.LoadXml( Hash.trimString( node.OuterXml, false));
                            var playerHash = Hash.xmlToHash( playerXml, "player_data")[ "player_data"] as Hash;
                            PlayerData.BackUp_Player = Chr.read( playerHash);
                        }
                    }

                    // Refresh runs only after all saved values are applied.
                    Scenario.Refresh();
                    TrapDB.Refresh();

                } catch( Exception e) {
                    MainBehaviour.Error( e.Message + "\n" + e.StackTrace); // エラー
                    break;
                }

                // The fifth step is reached only when parsing succeeds; after a caught error
                // SaveProgress stays below SaveProgressTotal, which callers can check.
                SaveProgress++;
                break;
            }
        }

        /// <summary>
        /// セーブデータのスロットです。
        /// </summary>
        public enum SaveSlot {
            /// <summary>
            /// The value 1 goes into the file name, giving save1.dat.
            /// </summary>
            Slot1 = 1,
        }
    }
}
