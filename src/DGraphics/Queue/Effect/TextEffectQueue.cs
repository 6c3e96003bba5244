/*
 * Renders a string as one texture built from sprite-font glyphs and draws it as a GUI overlay that
 * follows a target's screen position, rising upward while it fades in and later out. The
 * constructor measures the glyphs, gets a texture from TextObj under a size-derived key, copies
 * each glyph's pixels into it, and only then scales the display rect. Update moves and fades that
 * rect, OnGUI draws it once the queue has started, and Dispose hands the texture back to TextObj
 * under the same key. GetTime and GetScale map effect-type flags to a duration and a scale value.
 */
using UnityEngine;
using System.Collections;
using OBTANEX.Explore;
using OBTANEX.Data;
using OBTANEX.DGUI;
using OBTANEX.DFont;
using OBTANEX.Lib;

namespace OBTANEX.DGraphics.Queue.Effect
{

    /// <summary>
    /// テキストエフェクトキュー
    /// </summary>
    public class TextEffectQueue : EffectQueue
    {
        private const float FADE_TIME = 0.3f;//フェードに使用する時間
    
        private Rect _TextureRect;
        private Texture2D _Texture;
        private Color _Color;
        private float _PosValue;
        public float OffsetY;
        private string _TextureKey;
        
        ///<summary>
        ///コンストラクタ
        ///</summary>
        ///<param name="efx_queue">追加されるエフェクトキュー</param>
        ///<param name="time">使用時間</param>
        ///<param name="delay">エフェクトを遅延開始させるための遅延時間</param>
        ///<param name="scale">大きさ</param>
        ///<param name="font">テキストを描画するのに使用するフォント</param>
        ///<param name="text">表示テキスト</param>
        ///<param name="color">描画するテキストの色</param>
        public TextEffectQueue(DisplayObject dobj, EfxQueue efx_queue, float time, float delay, float scale, SpriteFont font, string text, Color color) : base(dobj, efx_queue, time)
        {
            _Color = color;
            // Alpha starts at 0, so Update fades the text in from invisible.
            _Color.a = 0;
            Delay = delay;

            // Width is the sum of the glyph widths and height is the tallest glyph, so glyphs of
            // 10x16 and 12x18 give a 22x18 rect. Each character is looked up as a one-character
            // string key.
            for (int i = 0; i < text.Length; i++)
            {
                string s = text.Substring(i, 1);
                FontRect r = font.Data.Rects[s];
                _TextureRect.width += r.Width;

                if (_TextureRect.height < r.Height)
                {
                    _TextureRect.height = r.Height;
                }
            }


			int lWidth = (int)_TextureRect.width;
			int lHeight = (int)_TextureRect.height;
			// GetTextureKey takes the size by ref and may change it, so the adjusted width and
			// height are written back before the texture is requested with that same key.
			_TextureKey = TextObj.GetTextureKey(ref lWidth, ref lHeight);
			_TextureRect.width  = lWidth;
			_TextureRect.height = lHeight;
            _Texture = TextObj.GetTexture2D((int)_TextureRect.width, (int)_TextureRect.height, _TextureKey, true);
            

			int x = 0;

			for (int i = 0; i < text.Length; i++)
			{
				string s = text.Substring(i, 1);
				FontRect r = font.Data.Rects[s];

				// Glyphs are copied left to right starting at row 0, which is Unity's bottom row,
				// so shorter glyphs sit on the bottom edge. The sizes here are still unscaled
				// source pixels.
				_Texture.SetPixels(x, 0, r.Width, r.Height, font.Data.Texture.GetPixels(r.X, r.Y, r.Width, r.Height));
				x += r.Width;
			}
            // Apply uploads the SetPixels edits to the texture. Without it, the drawn texture
            // would not show them.
            _Texture.Apply();


            // Scaling comes after the pixel copy, so the texture keeps its source size and only
            // the on-screen rect changes. For example, scale 0.5 with font scale 2 and screen
            // scale 1 keeps a 22-wide rect at 22.
            _TextureRect.width *= scale * font.Scale * DScreen.ScreenScaleX;
            _TextureRect.height *= scale * font.Scale * DScreen.ScreenScaleY;

            _IsComplete = true;
        }

        public static void Register(string text)
		{
            // Repeats the constructor's sizing with the Multi_M font, gets the texture for that
            // key, and at once passes it back to RemoveTexture2D without drawing anything.
            SpriteFont font = DataManager.GetFont(SpriteFont.Type.Multi_M);
            Rect rect = new Rect();

            for (int i = 0; i < text.Length; i++)
			{
				string s = text.Substring(i, 1);
				FontRect r = font.Data.Rects[s];
				rect.width += r.Width;

				if (rect.height < r.Height)
				{
					rect.height = r.Height;
				}
			}


			int lWidth = (int)rect.width;
			int lHeight = (int)rect.height;
			string key = TextObj.GetTextureKey(ref lWidth, ref lHeight);
			rect.width  = lWidth;
			rect.height = lHeight;

            Texture2D tex = TextObj.GetTexture2D((int)rect.width, (int)rect.height, key, true);

            TextObj.RemoveTexture2D(key, tex);
        }

        public override void OnGUI()
        {
            base.OnGUI();

            if (!_IsStart)
            {
                return;
            }

            // Tints by _Color so its alpha fades the texture, then resets to white so later GUI
            // drawing is not tinted.
            GUI.color = _Color;
            GUI.DrawTexture(_TextureRect, _Texture);
            GUI.color = Color.white;
        }

        public override void Update()
        {
            base.Update();
            if (!_IsStart)
            {
                return;
            }
            // The target alpha is 1 until _TimeMax + Delay - _Timer falls below 0.2, and 0 after
            // that, so the text fades out near the end.
            float ca = 1;

            // フェードアルファ
            if (_TimeMax + Delay - _Timer < 0.2f)
            {
                ca = 0;
            }
            // Eases alpha toward its target by deltaTime*10 each frame, an exponential approach
            // that is only roughly independent of frame rate.
            _Color.a += (ca - _Color.a) * Time.deltaTime * 10;

            // テキスト座標
            Vector2 pos = DCamera.GetScreenPoint(Target.graphic.GameObject.transform.position);
            // Centres the rect horizontally on the target's screen point. It lifts the rect by up
            // to 100 screen-scaled pixels as _PosValue rises, less OffsetY.
            _TextureRect.x = pos.x - (_TextureRect.width / 2);
            _TextureRect.y = pos.y - 100f * DScreen.ScreenScaleY * _PosValue - (_TextureRect.height / 2) - OffsetY;
            // _PosValue eases from 0 toward 1. At 60 fps each frame closes about a sixth of the
            // remaining gap, giving 0, then 0.17, then 0.31.
            _PosValue += (1 - _PosValue) * Time.deltaTime * 10;
        }

        public static float GetTime(AG04Lib.EffectType type)
        {
            // Flags are checked in the order fast, normal, slow, and the first one set wins.
            // SpeedFast|SpeedSlow gives 0.5, and no speed flag gives 1.
            if ((type & AG04Lib.EffectType.SpeedFast) == AG04Lib.EffectType.SpeedFast)
            {
                return 0.5f;
            }

            if ((type & AG04Lib.EffectType.SpeedNormal) == AG04Lib.EffectType.SpeedNormal)
            {
                return 1f;
            }

            if ((type & AG04Lib.EffectType.SpeedSlow) == AG04Lib.EffectType.SpeedSlow)
            {
                return 2f;
            }
            
            return 1;
        }

        public static float GetScale(AG04Lib.EffectType type)
        {
            // Uses the same precedence as GetTime: small before normal before big, and 1 when none
            // is set.
            if( (type & AG04Lib.EffectType.SizeSmall) == AG04Lib.EffectType.SizeSmall)
            {
                return 0.5f;
            }

            if ((type & AG04Lib.EffectType.SizeNormal) == AG04Lib.EffectType.SizeNormal)
            {
                return 1f;
            }

            if ((type & AG04Lib.EffectType.SizeBig) == AG04Lib.EffectType.SizeBig)
            {
                return 5f;
            }
            
            return 1;
        }

        public override void Dispose()
        {
            base.Dispose();

            // The null check and the nulling make a second Dispose skip the release.
            if (_Texture != null)
            {
                TextObj.RemoveTexture2D(_TextureKey, _Texture);
                _Texture = null;
            }

            _TextureKey = null;
        }

	}
}
