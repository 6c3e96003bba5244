/*
 * Full-screen loading display driven by a LoaderInfo. Show resets the state and starts a coroutine
 * that rotates tips. About once per second OnGUI starts or polls a Resources.UnloadUnusedAssets
 * pass, and once that pass is done it calls LoaderInfo.Start; after that, Update calls
 * LoaderInfo.Update every frame. When SessionIndex reaches a non-zero SessionCount, StartMask
 * calls Complete, and Update then fades the background to black and the tips from black to white
 * over MASK_TIME before hiding. LoaderInfo must be set before Show, because OnGUI reads it without
 * a check.
 */
using UnityEngine;
using System.Collections;
using OBTANEX.Data;
using OBTANEX.Screens.LoadScreenHelpers;
using OBTANEX.DFont;
using OBTANEX.DGUI;
using System;
using OBTANEX.Lib;

namespace OBTANEX.Screens
{
    public class LoadScreen : ScreenBase
    {
        /// <summary>
        /// Seconds between memory checks in OnGUI.
        /// </summary>
        private const float UNLOAD_CHECK_TIME = 1;
        /// <summary>
        /// Progress is split into this many bands, and tips may change only from the second band
        /// on.
        /// </summary>
        private const int TIPS_COUNT = 4;
        /// <summary>
        /// Minimum time in milliseconds that a tip stays on screen before it may change.
        /// </summary>
        private const int TIPS_TIME = 2500;

        private float _Timer;
        /** 背景用テクスチャ  */
        private Texture _BackTexture;
        /** ロードの方法 */
        public LoaderInfo LoaderInfo;
        
        private Texture _ProgressImg1;
        private Texture _ProgressImg2;
        private bool _IsLoadStart;
        /** メモリ削除 */
        private AsyncOperation _UnloadOperation;
        /** チップス文字列 */
        private TextObj _TipsTxt;
        /** 使用フォント */
        private SpriteFont _Font;

        /** チップスデータ */
        private System.Diagnostics.Stopwatch _Stopwatch;
        /** チップスセッション */
        private int _TipsChangeSession;

        public LoadScreen()
        {
            _BackTexture = DataManager.GetTexture("game_load_back");

            //アセットバンドルからロードされないので直接。
            _ProgressImg1 = Resources.Load("res/ui/progress_bar1") as Texture;
            _ProgressImg2 = Resources.Load("res/ui/progress_bar2") as Texture;

            _Font = DataManager.GetFont(SpriteFont.Type.Multi_M);
            _TipsTxt = new TextObj(new Rect(0, 350, 900, _Font.LineHeight * 2), _Font, Color.white, false, 2000);

            _Stopwatch = new System.Diagnostics.Stopwatch();
        }

        /// <summary>
        /// Loops until the fade starts. A new tip is picked only when all of these hold: progress
        /// has passed the first band, the current tip has been shown for over 2500 ms, the session
        /// index differs from the one at the last change, and progress is under 0.8. With 10
        /// sessions, index 3 gives progress 0.3 in band 1, so a change is allowed; index 8 gives
        /// 0.8, which stops further changes.
        /// </summary>
        private IEnumerator _TipsLoop()
        {
            while (true)
            {
                if (LoaderInfo != null && _Stopwatch != null)
                {
                    float progress = (float)LoaderInfo.SessionIndex / (float)LoaderInfo.SessionCount;
                    int tipsIndex = (int)Mathf.Floor(progress * TIPS_COUNT);
                    if (tipsIndex > 0)
                    {
                        if (_Stopwatch.ElapsedMilliseconds > TIPS_TIME
                            && _TipsChangeSession != LoaderInfo.SessionIndex
                            && progress < 0.8f)
                        {
                            _TipsChangeSession = LoaderInfo.SessionIndex;
                            _Stopwatch.Reset();
                            _Stopwatch.Start();
                            _SetTipsTxt();
                        }
                    }
                    if (_IsMask)
                        break;
                }
                // The wait is far shorter than a frame, so the loop resumes about once per frame.
                yield return new WaitForSeconds(0.001f);
            }
        }

        public void SetLoaderInfo(LoaderInfo loaderInfo)
        {
            LoaderInfo = loaderInfo;
        }

        /// <summary>
        /// Resets the timers, the fade and the load flags so the screen can be reused, shows a
        /// first tip at once, and restarts the tip timer before launching the tip coroutine on the
        /// main behaviour.
        /// </summary>
        public override void Show(GUIScreen.ScrollType scroll_type)
        {
            base.Show(scroll_type);
            _Timer = 0;
            _MaskTimer = 0;
            _IsMask = false;
            _MaskColor = new Color(1, 1, 1, 1);
            _IsLoadStart = false;
            _UnloadOperation = null;

            _TipsTxt.Show();
            _SetTipsTxt();

            _Stopwatch.Reset();
            _Stopwatch.Start();

            MainBehaviour.Singleton.StartCoroutine(_TipsLoop());
        }

        private void _SetTipsTxt()
        {
            string tips_str = AG04Lib.GetTips();

            Rect rect = _Font.GetRect(tips_str, new Rect(0, 0, 900, 1000));
            // Centres the tip horizontally. Its measured width inside a 900-wide box is centred
            // within the base screen width, and the result is scaled to real pixels.
            _TipsTxt.x =  (DScreen.BASE_SCREEN_WIDTH - rect.width) / 2 * DScreen.ScreenScaleX;
            _TipsTxt.SetText(tips_str);
        }

        public override void Hide(GUIScreen.ScrollType scroll_type)
        {
            base.Hide(scroll_type);

            _TipsTxt.Hide();
            // Hiding also calls the static TextObj.Clear and forces two full garbage collections.
            TextObj.Clear();

            GC.Collect();
            GC.Collect();
        }

        public override void Update()
        {
            if (_IsMask)
            {
                _MaskTimer += Time.deltaTime;
                // c falls from 1 to 0 across MASK_TIME. Halfway through, both the background and
                // the tips are at 0.5.
                float c = 1 - (_MaskTimer / MASK_TIME);

                _MaskColor.r = c;
                _MaskColor.g = c;
                _MaskColor.b = c;

                c = 1 - c;
                _TipsTxt.Color.r = c;
                _TipsTxt.Color.g = c;
                _TipsTxt.Color.b = c;

                if (_MaskTimer > MASK_TIME)
                {
                    Hide(GUIScreen.ScrollType.Right);
                }
                
                // During the fade the loader is no longer updated.
                return;
            }
            //ロード開始
            if (_IsLoadStart)
            {
                LoaderInfo.Update();
            }
        }

        /// <summary>
        /// Setting the fade flag first stops OnGUI from calling this again. The loader's Complete
        /// then runs; CityLoaderInfo, for example, switches to its screen there.
        /// </summary>
        public void StartMask()
        {
            _IsMask = true;
            LoaderInfo.Complete();
        }

        public override void OnGUI()
        {
            if (!_IsMask)
            {
                _Timer += Time.deltaTime;
                //メモリ削除
                if (_Timer > UNLOAD_CHECK_TIME)
                {
                    _Timer = 0;
                    if (_UnloadOperation == null)
                    {
                        _UnloadOperation = Resources.UnloadUnusedAssets();
                    }
                    if (!_IsLoadStart && _UnloadOperation.isDone)
                    {
                        _IsLoadStart = true;
                        LoaderInfo.Start();
                    }
                }
               
                // A loader that reports zero sessions never triggers the fade here.
                if (LoaderInfo.SessionCount != 0 && LoaderInfo.SessionIndex == LoaderInfo.SessionCount && !_IsMask)
                {
                    StartMask();
                }
            }

            GUI.color = _MaskColor;
            GUI.DrawTexture(DScreen.Rect, _BackTexture);

            float width = 512 * DScreen.ScreenScaleX;
            float height = 7 * DScreen.ScreenScaleY;
            Rect rect = new Rect((Screen.width-width) / 2f, 275 * DScreen.ScreenScaleY, width, height);
            Rect scale_rect = rect;
            // The filled width follows the session fraction; for example, 3 of 4 sessions fills
            // 384 of the 512 scaled units.
            scale_rect.width = rect.width * ((float)(LoaderInfo.SessionIndex) / (float)(LoaderInfo.SessionCount));
            // The track is drawn at 20% alpha, then the fill and the frame at full alpha, all
            // tinted by the fade colour.
            GUI.color = new Color(1, 1, 1, 0.2f) * _MaskColor;
            GUI.DrawTexture(rect, _ProgressImg2);
            GUI.color = Color.white * _MaskColor;
            GUI.DrawTexture(scale_rect, _ProgressImg2);
            GUI.DrawTexture(rect, _ProgressImg1);
            _TipsTxt.OnGUI(Vector2.zero, Color.white);
        }

        /// <summary>
        /// Disposes the loader and the tips text that this screen holds.
        /// </summary>
        public override void UnRegisterScreen()
        {
            base.UnRegisterScreen();
            
            _BackTexture = null;

            LoaderInfo.Dispose();
            LoaderInfo = null;

            _ProgressImg1 = null;
            _ProgressImg2 = null;

            _UnloadOperation = null;

            _TipsTxt.Dispose();
            _TipsTxt = null;

            _Font = null;

            _Stopwatch = null;
        }
    }
}
