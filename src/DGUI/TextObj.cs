/*
 * Draws a string glyph by glyph from a sprite font's atlas into a Texture2D and shows that texture
 * with GUI.DrawTexture. Textures are pooled in a static queue per size key ("WxH", sizes rounded
 * up to steps of 10), and a transparent pixel buffer per key is cached to clear them. Show takes a
 * texture from the pool and Hide gives it back, so a box has a texture only while shown. SetText
 * stores the text while hidden, draws it at once for a non-scrolling box, or starts a coroutine on
 * MainBehaviour.Singleton that slides the box and reveals the text page by page. Each layout pass
 * runs the text through _ColorController.Parse and tints every drawn glyph with the next color
 * NextColor gives.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using OBTANEX.DFont;
using OBTANEX.Data;

namespace OBTANEX.DGUI
{
 // 文字オブジェクト
    public class TextObj : UIObj
    {
        /// <summary>
        /// _AnimTime takes one of these two factors; it scales the slide step count, the slide
        /// distance per step and the waits, so FAST gives fewer, larger steps with shorter waits.
        /// </summary>
        private const float ANIM_TIME_FAST = 0.5f ; // 表示速度係数:速い
        private const float ANIM_TIME_NORMAL = 1.0f ; // 表示速度係数:普通
        /// <summary>
        /// Texture sizes are rounded to multiples of this step by GetTextureKey, so boxes of nearby
        /// sizes share one pool key.
        /// </summary>
        private const float TEXTURE_SIZE_STEP = 10 ;
        
        /// <summary>
        /// After a draw this holds the string returned by Parse; while hidden, SetText only stores
        /// the raw text here, and Show passes it back to SetText for a non-scrolling box. OnGUI
        /// draws nothing while it is empty.
        /// </summary>
        public string Text ;
        
        private SpriteFont _SpriteFont ;
        /// <summary>
        /// Layout bounds in texture pixels (0, 0, rounded width, rounded height); wrapping and the
        /// end of a page are measured against this, not against the on-screen _Rect.
        /// </summary>
        private Rect _TextureSize ;
        /// <summary>
        /// The cached array from _ResetColorDB, shared with every box of the same key; SetPixels
        /// only reads it to clear the texture, so it must not be written to.
        /// </summary>
        private Color [] _ResetColor ;
        /// <summary>
        /// True while a draw pass or the scroll coroutine runs; SetText uses it to append to a
        /// running scroll instead of restarting it.
        /// </summary>
        private bool _IsRendering ;
        private float _AnimTime = ANIM_TIME_NORMAL ;
        
        public bool IsScroll ;
        
        public Texture2D Texture ;
        
        // Key:String
        // Value:Queue<Texture2D>
        private static Dictionary<string, Queue<Texture2D>> _TextureDB = new Dictionary<string, Queue<Texture2D>>() ;
        
        // Key:String
        // Value:Color[]
        private static Dictionary<string, Color[]> _ResetColorDB = new Dictionary<string, Color[]>() ;


        /// <summary>
        /// Pool and cache key such as "200x60", matching _TextureWidth and _TextureHeight after
        /// rounding.
        /// </summary>
        private string _TextureKey ;
        private int _TextureWidth ;
        private int _TextureHeight ;
        private TextColorController _ColorController ;
        /// <summary>
        /// _TmpText is the parsed text the scroll coroutine lays out, and a "\r" cuts and reverses
        /// it in place; _SrcText is the raw text, to which a running scroll appends further lines.
        /// </summary>
        private string _TmpText ;
        private string _SrcText ;
        
        
        /// <summary>
        /// _Init reads _Rect and _SpriteFont, so both are set before it runs; Text starts empty, so
        /// nothing is drawn until SetText and Show.
        /// </summary>
        public TextObj ( Rect rect , SpriteFont font , Color color , bool is_scroll = false , int depth = 2000 ) : base ( depth )
        {
            _Rect = rect ;
            _SpriteFont = font ;
            this.Color = color ;
            IsScroll = is_scroll ;
            _Init() ;
            Text = string.Empty ;
        }
        
        /// <summary>
        /// IsScroll is left false here. The text is stored but not drawn; Show passes it to SetText
        /// once the box has a texture.
        /// </summary>
        public TextObj ( Rect rect , string text , SpriteFont font , Color color , int depth = 2000 ) : base ( depth )
        {
            _Rect = rect ;
            _SpriteFont = font ;
            this.Color = color ;
            _Init() ;
            Text = text ;
        }

        // テキストを設定
        public void SetText ( string text) 
        { 
            // 非表示の場合は変更しない
            if ( !_IsShow )
            {
                // A hidden box has no texture, so the text is only stored; for a non-scrolling box
                // Show draws it later.
                Text = text ;
            }
            // レンダリング中かつスクロールの場合、つなげる
            else if ( _IsRendering && IsScroll )
            {
                // While a scroll runs, the new line is joined to the whole source and the parsed
                // result replaces _TmpText, which the coroutine reads on its next pass while
                // keeping its index. The fast factor shortens the slides until a pass finds no
                // newline from its index on.
                _AnimTime = ANIM_TIME_FAST ;
                _SrcText = _SrcText + "\n" + text ;
                _TmpText = Text = _ColorController.Parse ( _SrcText ) ;
            }
            else 
            {
                _SrcText = text ;
                
                // Color state starts fresh for new text, so NextColor begins again from the first
                // glyph.
                _ColorController.Reset() ;
                
                // スクロールする場合
                if ( IsScroll )
                {
                    // TextObj is a plain class, so the coroutine runs on the singleton behaviour;
                    // the call returns at once and drawing goes on over later frames.
                    MainBehaviour.Singleton.StartCoroutine ( _SetText() ) ;
                }
                // スクロールしない場合
                else 
                {
                    // Draws synchronously, so the texture holds the result when SetText returns.
                    _SetTextNoScroll() ;
                }
            }
        }

        // テキストを設定 スクロールあり
        IEnumerator _SetText ()
        {
            // Set before the opening slide, so SetText calls during it append to this text rather
            // than start a second coroutine.
            _IsRendering = true ;
            
            // スクロールように行を開けておく
            if ( IsScroll )
            {
                int count = 0 ;
                // Each slide moves the box up 5.5*2/_AnimTime pixels per step for 5*_AnimTime
                // steps: at factor 1 that is 5 steps of 11, 55 in all; at factor 0.5 the test
                // count < 2.5 passes for 0, 1 and 2, so 3 steps of 22, 66 in all. Each step waits
                // 0.01 times the message speed setting, the factor and Time.timeScale.
                while ( count < 5 * _AnimTime )
                {
                    _Rect.y -= 5.5f*2 / _AnimTime ;
                    yield return new WaitForSeconds ( 0.01f * DataManager.Conf.MessageSpeedValue * _AnimTime *  Time.timeScale ) ;
                    count++ ;
                }
                // The slide ends at a fixed y of -43.75 whatever the steps added up to; the next
                // pass puts _DefaultRect back once it has drawn.
                _Rect.y = -43.75f ;
            }
            
            int index = 0 ;
            
            // Both hold the parsed text; _TmpText is then shortened and reversed by any "\r",
            // while Text keeps the full parse.
            _TmpText = Text = _ColorController.Parse ( _SrcText ) ;
            
            while ( true )
            {
                // A hidden box has given its texture back to the pool: the scroll waits until the
                // box is shown again with a texture of its own, and ends if it is disposed.
                while ( !_IsShow )
                {
                    // A box disposed while hidden ends the coroutine here without drawing again.
                    if ( _IsDisposed ) yield break ;
                    yield return null ;
                }
                
                // テキストの初期位置
                int x_step = 0 ;
                int y_step = 0 ;
                bool is_right_align = false ;
                bool is_line = false ;
                
                // テキストをレンダリングしていない場合
                int str_count = 0 ;
                
                // テクスチャのクリア
                Texture.SetPixels ( _ResetColor ) ;
                // Yields once after clearing; if Hide ran meanwhile the texture is back in the
                // pool, so the pass restarts and waits at the top for Show.
                yield return new WaitForSeconds( 0.0001f ) ;
                if ( !_IsShow ) continue ;
                
                // An index past the end is clamped to the length, so the layout loop below draws
                // nothing.
                if ( _TmpText.Length <= index )
                {
                    index = _TmpText.Length ;
                }
                
                // 改行がない場合は速度を戻す
                if ( _TmpText.IndexOf ( "\n" , index ) <= 0 )
                {
                    // IndexOf gives -1 when no newline follows index, and 0 only for a newline at
                    // the very start; both reset the speed. For "\nab" at index 0 it returns 0, so
                    // normal speed is used though a newline exists.
                    _AnimTime = ANIM_TIME_NORMAL ;
                }
                
                // テキストの長さ
                for ( int i = index ; i < _TmpText.Length ; i++ )
                {
                    // 文字を取得
                    string c = _TmpText.Substring ( i , 1 ) ;
                    
                    // 改行
                    if ( c == "\n" )
                    {
                        // A newline drops one font line and counts as consumed, so the next pass
                        // does not start on it again.
                        y_step += _SpriteFont.Data.FontSize.Height ;
                        x_step = 0 ;
                        index++ ;
                        is_line = true ;
                    }
                    // 逆順表示
                    else if ( c == "\r" )
                    {
                        
                        x_step = 0 ;
                        index++ ;
                        // Each "\r" flips the mode, so a second one switches mirrored drawing off
                        // and reverses the rest back.
                        is_right_align = !is_right_align ;
                        
                        // "\r" toggles reversed mode: everything after it is reversed and drawn
                        // from the right edge. Resetting i to -1 restarts the loop at 0 on the new
                        // string, and index counts from its start too.
                        _TmpText = _TmpText.Substring ( i + 1 , _TmpText.Length - i - 1 ) ;
                        i = -1 ;
                        index = 0 ;
                        
                        char [] c_list = _TmpText.ToCharArray() ;
                        for ( int j = 0 ; j < c_list.Length ; j++ )
                        {
                            // Reads from _TmpText, not from c_list, so writing c_list does not mix
                            // with the source. Drawn mirrored, the reversed text reads in its
                            // first order: "xyz" becomes "zyx", and with glyph width 10 and box
                            // width 100, z lands at x 90, y at 80 and x at 70, so "xyz" ends flush
                            // at the right edge.
                            c_list [ j ] = _TmpText [ c_list.Length - 1 - j ] ;
                        }
                        _TmpText = new string ( c_list ) ;
                    }
                    // 文字
                    else 
                    {                    
                        // 文字のサイズ、位置情報を取得
                        FontRect font_rect = _SpriteFont.Data.Rects [ c ] ;
                        
                        // 文字がテキストボックスのサイズを超える場合は無視
                        if ( ( font_rect.Width > _TextureSize.width ) || ( font_rect.Height > _TextureSize.height ) )
                        {
                            // A glyph larger than the whole box can never fit, so it is skipped
                            // and counted as consumed rather than wrapped again and again.
                            index++ ;
                        }
                        else 
                        {
                            // 横方向に文字がテキスト枠に収まらない場合は改行
                            if ( _TextureSize.width < x_step + font_rect.Width )
                            {
                                // Wrapping moves down a line and steps i back so the same glyph is
                                // tried again at x 0; index is not advanced.
                                y_step += _SpriteFont.Data.FontSize.Height ;
                                x_step = 0 ;
                                
                                // もう一度同じ文字を表示する
                                i-- ;
                                
                                is_line = true ;
                            }
                            // 縦方向に文字がテキスト枠に収まらない場合はレンダリングを中止
                            else if ( _TextureSize.height < y_step + font_rect.Height )
                            {
                                // The page is full: the pass stops with index on the first glyph
                                // not drawn, which the next pass starts from.
                                break ;
                            }
                            // レンダリング
                            else 
                            {
                                // 描画位置
                                int posX = x_step ;
                                // 逆順描画
                                if ( is_right_align )
                                {
                                    // Mirrored mode places glyphs from the right edge leftwards
                                    // while x_step still grows from 0.
                                    posX = ( int ) ( _TextureSize.width - x_step - font_rect.Width ) ;
                                }
                                
                                // textureの一部を切り抜き
                                Color [] colors = _SpriteFont.Data.Texture.GetPixels ( font_rect.X , font_rect.Y , font_rect.Width , font_rect.Height , 0 ) ;
                                
                                // 色を設定
                                Color color = _ColorController.NextColor() ;
                                // Tints the glyph's RGB by the color while keeping the atlas
                                // alpha: a pixel (1, 1, 1, 0.8) under red (1, 0, 0, 1) becomes (1,
                                // 0, 0, 0.8).
                                for ( int j = 0 ; j < colors.Length ; j++ )
                                {
                                    float a = colors [ j ].a ;
                                    colors [ j ] *= color ;
                                    colors [ j ].a = a ;
                                }
                                
                                // 文字をレンダリング
                                Texture.SetPixels ( posX , Texture.height - font_rect.Height - y_step , font_rect.Width , font_rect.Height , colors ) ;
                                
                                // Texture rows count from the bottom, so the write above used
                                // Texture.height - glyph height - y_step to lay lines from the
                                // top: height 60, glyph 20 and y_step 0 give row 40.
                                x_step += font_rect.Width ;
                                
                                str_count++ ;
                                
                                index++ ;
                            }
                        }
                    }
                }
                
                
                yield return new WaitForSeconds( 0.0001f ) ;
                
                // Undoes the slide, so the new page appears at the resting position.
                _Rect = _DefaultRect ;
                // Uploads the pixels without building mipmaps and without making the texture
                // unreadable, so later passes can SetPixels into it again.
                Texture.Apply ( false , false ) ;
                
                // レンダリングする文字数が0の場合で改行を処理した場合はコマ送りしない
                if ( str_count == 0 && is_line )
                {
                    // A pass that drew no glyph but crossed newlines starts the next pass at once,
                    // with no wait or slide, so runs of blank lines do not cost a page.
                    continue ;
                }
                
                // スクロールする場合
                if ( IsScroll )
                {
                    // 残りレンダリングする文字数が0の場合
                    if ( index > _TmpText.Length - 1 )
                    {
                        // index past the last character means all text is consumed; the coroutine
                        // ends without a final slide.
                        break ;
                    }
                    
                    // The page stays for ANIM_TIME_FAST times the speed setting, the factor and
                    // Time.timeScale before sliding on to the next one.
                    yield return new WaitForSeconds ( ANIM_TIME_FAST * DataManager.Conf.MessageSpeedValue * _AnimTime * Time.timeScale ) ;
                    int count = 0 ;
                    while ( count < 5 * _AnimTime )
                    {
                        _Rect.y -= 5.5f*2 / _AnimTime ;
                        yield return new WaitForSeconds ( 0.01f * DataManager.Conf.MessageSpeedValue * _AnimTime * Time.timeScale ) ;
                        count++ ;
                    }
                    _Rect.y = -43.75f ;
                }
                // Rectの縦サイズをオーバーしたらレンダリング中止
                else if ( _TextureSize.height < y_step + _SpriteFont.Data.FontSize.Height )
                {
                    // Without scrolling only one page shows: the coroutine ends when not one more
                    // line of font height fits.
                    break ;
                }
                
                // 残りレンダリングする文字数が0の場合
                if ( index > _TmpText.Length - 1 )
                {
                    break ;
                }
            }
            
            // Also reached when a non-scrolling pass fills up; a later SetText then starts a new
            // render rather than appending.
            _IsRendering = false ;
        }

        // テキストを設定 スクロールなし
        private void _SetTextNoScroll () 
        {
            // Same layout as the scroll coroutine but in one call with no waits and no hidden-box
            // checks, so Texture must already be set, as Show does before calling SetText.
            _IsRendering = true ;
            
            // スクロールなし
            {
                int index = 0 ;
                while ( true )
                {
                    // テキストの初期位置
                    int x_step = 0 ;
                    int y_step = 0 ;
                    bool is_right_align = false ;
                    bool is_line = false ;
                    
                    // テキストをレンダリングしていない場合
                    int str_count = 0 ;
                    
                    // テクスチャのクリア
                    Texture.SetPixels ( _ResetColor ) ;
                    
                    // Each pass parses _SrcText again and keeps the result in Text; a "\r" then
                    // shortens and reverses only the local copy.
                    string text = Text = _ColorController.Parse ( _SrcText ) ;
                    
                    if ( text.Length <= index )
                    {
                        index = text.Length ;
                    }
                    
                    // 改行がない場合は速度を戻す
                    if ( text.IndexOf ( "\n" , index ) <= 0 )
                    {
                        _AnimTime = ANIM_TIME_NORMAL ;
                    }
                    
                    // テキストの長さ
                    for ( int i = index ; i < text.Length ; i++ )
                    {
                        // 文字を取得
                        string c = text.Substring ( i , 1 ) ;
                        
                        // 改行
                        if ( c == "\n" )
                        {
                            y_step += _SpriteFont.Data.FontSize.Height ;
                            x_step = 0 ;
                            index++ ;
                            is_line = true ;
                        }
                            // 逆順表示
                        else if ( c == "\r" )
                        {
                            
                            x_step = 0 ;
                            index++ ;
                            is_right_align = !is_right_align ;
                            
                            text = text.Substring ( i + 1 , text.Length - i - 1 ) ;
                            // i = -1 restarts the loop at position 0 of the reversed rest.
                            i = -1 ;
                            
                            char [] c_list = text.ToCharArray() ;
                            for ( int j = 0 ; j < c_list.Length ; j++ )
                            {
                                c_list [ j ] = text [ c_list.Length - 1 - j ] ;
                            }
                            text = new string ( c_list ) ;
                        }
                        // 文字
                        else 
                        {                    
                            // 文字のサイズ、位置情報を取得
                            FontRect font_rect = _SpriteFont.Data.Rects [ c ] ;
                            
                            // 文字がテキストボックスのサイズを超える場合は無視
                            if ( ( font_rect.Width > _TextureSize.width ) || ( font_rect.Height > _TextureSize.height ) )
                            {
                                index++ ;
                            }
                            else 
                            {
                                // 横方向に文字がテキスト枠に収まらない場合は改行
                                if ( _TextureSize.width < x_step + font_rect.Width )
                                {
                                    y_step += _SpriteFont.Data.FontSize.Height ;
                                    x_step = 0 ;
                                    
                                    // もう一度同じ文字を表示する
                                    i-- ;
                                    
                                    is_line = true ;
                                }
                                    // 縦方向に文字がテキスト枠に収まらない場合はレンダリングを中止
                                else if ( _TextureSize.height < y_step + font_rect.Height )
                                {
                                    break ;
                                }
                                    // レンダリング
                                else 
                                {
                                    // 描画位置
                                    int posX = x_step ;
                                    // 逆順描画
                                    if ( is_right_align )
                                    {
                                        posX = ( int ) ( _TextureSize.width - x_step - font_rect.Width ) ;
                                    }
                                    
                                    // textureの一部を切り抜き
                                    Color [] colors = _SpriteFont.Data.Texture.GetPixels ( font_rect.X , font_rect.Y , font_rect.Width , font_rect.Height , 0 ) ;
                                    
                                    // 色を設定
                                    Color color = _ColorController.NextColor() ;
                                    for ( int j = 0 ; j < colors.Length ; j++ )
                                    {
                                        float a = colors [ j ].a ;
                                        colors [ j ] *= color ;
                                        colors [ j ].a = a ;
                                    }
                                    
                                    // 文字をレンダリング
                                    Texture.SetPixels ( posX , Texture.height - font_rect.Height - y_step , font_rect.Width , font_rect.Height , colors ) ;
                                    
                                    x_step += font_rect.Width ;
                                    
                                    str_count++ ;
                                    
                                    index++ ;
                                }
                            }
                        }
                    }

                    
                    _Rect = _DefaultRect ;
                    // Each pass clears the texture first, so when the loop makes more than one
                    // pass only the last one stays on screen.
                    Texture.Apply ( false , false ) ;
                    
                    
                    // レンダリングする文字数が0の場合で改行を処理した場合はコマ送りしない
                    if ( str_count == 0 && is_line )
                    {
                        // Only newlines in this pass: go straight on to the next one.
                        continue ;
                    }
                    
                    // Rectの縦サイズをオーバーしたらレンダリング中止
                    if ( _TextureSize.height < y_step + _SpriteFont.Data.FontSize.Height )
                    {
                        // No room for another line of font height: the rest of the text is not
                        // drawn.
                        break ;
                    }
                    
                    // 残りレンダリングする文字数が0の場合
                    if ( index > Text.Length - 1 )
                    {
                        break ;
                    }
                }
            }
            
            // _IsRendering is false again before SetText returns, so SetText on a non-scrolling
            // box never takes the append branch.
            _IsRendering = false ;
        }
        
        // テクスチャ情報を出力
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        public static void DebugTraceTextureDBInfo () 
        {
            // Calls compile only where UNITY_EDITOR is defined, through the Conditional attribute;
            // logs how many free textures each key holds and their total.
            string text = "{\n" ;
            
            int total_count = 0 ;
            foreach ( string key in _TextureDB.Keys )
            {
                text += "\t" + key + " = " + _TextureDB [ key ].Count + "\n" ;
                total_count += _TextureDB [ key ].Count ;
            }
            
            text += "\n\n\ttotal_count=" + total_count + "\n" ;
            text += "}" ;
            Debug.Log ( text ) ;
        }
        
        public static void RemoveTexture2D ( string key , Texture2D texture )
        {
            // A key that GetTexture2D never created, or that Clear removed, drops the texture
            // without queuing or destroying it.
            if ( !_TextureDB.ContainsKey ( key ) )
            {
                return ;
            }
            
            // The texture keeps its pixels; its next user clears it before drawing.
            _TextureDB [ key ].Enqueue ( texture ) ;
        }
        
        public static void Clear ()
        {
            // Destroys every free texture and empties both caches. Textures held by shown boxes
            // are not in the pool, so they survive and are dropped by RemoveTexture2D until
            // GetTexture2D adds their key again.
            foreach ( string key in _TextureDB.Keys )
            {
                Queue<Texture2D> queue = _TextureDB [ key ] ;
                foreach ( Texture2D tex2d in queue )
                {
                    UnityEngine.Object.Destroy ( tex2d ) ;
                }
                queue.Clear() ;
            }
            
            _TextureDB.Clear() ;
            _ResetColorDB.Clear() ;
        }
        
        /// <summary>
        /// Hands out a texture of the given size for key; width and height should already be
        /// rounded by GetTextureKey so they match the key.
        /// </summary>
        public static Texture2D GetTexture2D ( int width , int height , string key , bool is_reset = false )
        {            
            // A free texture of the key is reused when there is one; otherwise a new ARGB32
            // texture without mipmaps is made, and the first request for a key also opens its
            // empty queue.
            Texture2D ret_texture ;
            bool is_new_texture = false ;
            
            // DBに該当テクスチャがある場合
            if ( _TextureDB.ContainsKey ( key ) )
            {
                // グローバルout of memory対策
                if ( _TextureDB [ key ].Count == 0 )
                {
                    ret_texture = new Texture2D ( width , height , TextureFormat.ARGB32 , false ) ;
                    is_new_texture = true ;
                }
                // キューの先頭を抜き出す
                else 
                {
                    ret_texture = _TextureDB [ key ].Dequeue () ;
                }
            }
            // DBに該当テクスチャがない場合
            else 
            {
                _TextureDB.Add ( key , new Queue<Texture2D>() ) ;
                
                ret_texture = new Texture2D ( width , height , TextureFormat.ARGB32 , false ) ;
                is_new_texture = true ;
            }
            
            // 新規作成、もしくはリセットする場合はピクセルをすべて透明にする
            if ( is_new_texture || is_reset )
            {
                // New textures and resets are cleared to transparent from the cached buffer; a
                // reused texture without is_reset keeps what its last user drew.
                ret_texture.SetPixels ( _GetResetColor ( width , height , key ) ) ;
                ret_texture.Apply() ;
            }
            
            return ret_texture ;
        }
        
        private static Color [] _GetResetColor ( int width , int height , string key ) 
        {
            // キャッシュを返す
            if ( _ResetColorDB.ContainsKey ( key ) )
            {
                // Cached by key only, so the first caller's width and height decide the size and
                // one key must always mean one size, as GetTextureKey gives. For 200x60 the buffer
                // has 12000 entries.
                return _ResetColorDB [ key ] ;
            }
            
            // キャッシュにに該当キーがない場合は生成
            Color [] ret_reset_color = new Color [ width * height ] ;
            int index = 0 ;
            for ( int x = 0 ; x < width ; x++ )
            {
                for ( int y = 0 ; y < height ; y++ )
                {
                    ret_reset_color[index++] = new Color(0,0,0,0) ;
                }
            }
            
            // キャッシュに保存
            _ResetColorDB.Add ( key , ret_reset_color ) ;
            
            return ret_reset_color ;
        }
        
        public static string GetTextureKey ( ref int width , ref int height )
        {
            // Rounds up to a multiple of the step: 95 becomes Round(10.0)*10 = 100 and 101 becomes
            // Round(10.6)*10 = 110; Mathf.Round sends halves to the even number, so 100 stays
            // Round(10.5)*10 = 100 while 110 becomes Round(11.5)*10 = 120.
            width = ( int ) ( Mathf.Round( width / TEXTURE_SIZE_STEP + 0.5f ) * TEXTURE_SIZE_STEP ) ;
            // Height is rounded the same way: 53 gives Round(5.8)*10 = 60.
            height = ( int ) ( Mathf.Round(height / TEXTURE_SIZE_STEP + 0.5f ) * TEXTURE_SIZE_STEP ) ;
            
            // Both ref arguments now hold the rounded sizes, so callers size the texture to match
            // the key.
            return width + "x" + height ;
        }
        
        
        private void _Init () 
        {            
            _ColorController = new TextColorController () ;
            
            // Texture size is the rect size divided by the font's Scale, so glyphs are drawn at
            // atlas size and DrawTexture stretches them to the rect: width 400 at Scale 2 gives
            // 200, which rounds to Round(20.5)*10 = 200.
            _TextureWidth = ( int ) ( _Rect.width / _SpriteFont.Scale ) ;
            _TextureHeight = ( int ) ( _Rect.height / _SpriteFont.Scale ) ;
            
            _TextureKey = GetTextureKey ( ref _TextureWidth , ref _TextureHeight ) ;
            _TextureSize = new Rect ( 0 , 0 , _TextureWidth , _TextureHeight ) ;
            
            // _Rect now holds screen pixels, while _TextureSize keeps the texture size used for
            // layout.
            _Rect = new Rect ( _Rect.x * DScreen.ScreenScaleX , _Rect.y * DScreen.ScreenScaleY , _Rect.width * DScreen.ScreenScaleX , _Rect.height * DScreen.ScreenScaleY ) ;
            // _DefaultRect keeps this resting position; scroll slides move only _Rect, and each
            // pass restores it from here.
            _DefaultRect = _Rect ;
            // Fetched now so the buffer exists before Show gets a texture and before any pass
            // clears it.
            _ResetColor = _GetResetColor ( _TextureWidth , _TextureHeight , _TextureKey ) ;
        }



        public override void Show()
        {
            // base.Show sets _IsShow first, which a waiting scroll coroutine checks to resume with
            // the new texture.
            base.Show ();
            // A reused texture may still carry old pixels; every pass clears it before drawing.
            Texture = GetTexture2D ( _TextureWidth , _TextureHeight , _TextureKey ) ;
            
            // スクロール表示ではない場合
            if ( !IsScroll )
            {
                // A scrolling box is not redrawn here; its running coroutine draws again on its
                // next pass.
                SetText ( Text ) ;
            }
        }
        
        public override void Hide()
        {
            // base.Hide clears _IsShow, which the scroll coroutine checks after its yields.
            base.Hide ();
            // The Texture field still points at the pooled texture after this; a running scroll
            // waits until Show gives the box a texture again.
            RemoveTexture2D ( _TextureKey , Texture ) ;
        }
        
        public override void OnGUI ( Vector2 offset , Color color ) 
        {
            // Empty Text, as in a newly built box, draws nothing.
            if ( Text.Length == 0 )
            {
                return ;
            }
            
            // Skips drawing only when both the top-left and the bottom-right corners are off
            // screen.
            if ( !DScreen.Rect.Contains ( new Vector2 ( _Rect.x + offset.x , _Rect.y ) ) && !DScreen.Rect.Contains ( new Vector2 ( _Rect.x + offset.x + _Rect.width , _Rect.y + _Rect.height ) ) ) 
            {
                return ;
            }
            
            // GUI.color is the product of the box color, the caller's color and the gray or white
            // disable tint; the offset below shifts only x, and y is drawn as stored.
            GUI.color = Color * color * _DisableColor ;
            GUI.DrawTexture ( new Rect ( _Rect.x + offset.x , _Rect.y , _Rect.width , _Rect.height ) , Texture ) ;
        }
        
        
        public override float x
        {
            set 
            {
                // Moves both rects, so the reset to _DefaultRect after a pass keeps the new value;
                // the value is used as given, without the screen scaling the constructor applies.
                _Rect.x = _DefaultRect.x = value ;
            }
        }
        
        public override float y
        {
            set 
            {
                // As with x, _DefaultRect follows so that scroll resets land on the new y.
                _Rect.y = _DefaultRect.y = value ;
            }
        }
        
        public override float width
        {
            set 
            {
                _Rect.width = _DefaultRect.width = value ;
            }
        }
        
        
        public override float height
        {
            set 
            {
                _Rect.height = _DefaultRect.height = value ;
            }
        }
        
        public override void SetRect ( Rect rect )
        {
            // Replaces both rects as given; _TextureSize and the texture keep the size set in the
            // constructor.
            _Rect = rect ;
            _DefaultRect = rect ;
        }
        
        /// <summary>
        /// With is_del_texture the texture of a shown box is destroyed (a hidden box has given it
        /// back to the pool) and the clear buffer for that size is removed from the shared cache;
        /// other boxes of the same size will build it again.
        /// </summary>
        public void Dispose ( bool is_del_texture )
        {
            // A second call does nothing.
            if ( _IsDisposed )
            {
                return ;
            }

            // Sets _IsDisposed, which ends a scroll coroutine waiting for the box to be shown
            // again.
            base.Dispose () ;

            if ( is_del_texture )
            {
                // Only a shown box owns its texture; a hidden box's texture sits in the pool for
                // other boxes.
                if ( _IsShow ) UnityEngine.Object.Destroy ( Texture ) ;
                // Other boxes of this key keep their own reference to the removed buffer in
                // _ResetColor.
                _ResetColorDB.Remove ( _TextureKey ) ;
            }
            // OnGUI reads Text.Length, so it must not be called after this.
            Text = null ;

            _SpriteFont = null ;
            _ResetColor = null ;
            Texture = null ;
            _TextureKey = null ;
            _ColorController.Dispose () ;
            _ColorController = null ;
            _TmpText = null ;
            _SrcText = null ;
        }
    }
}
