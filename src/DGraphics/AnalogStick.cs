/*
 * Draws an on-screen stick as a base texture and a knob texture, and turns a held pointer position
 * into the Value vector. MouseDown starts input when the point falls inside the base, Update then
 * moves the knob toward the pointer, capped at 50 screen-scaled pixels from the center, and
 * MouseUp puts the knob back and ends input. Sizes and positions are multiplied by the DScreen
 * scale factors when built.
 */
using UnityEngine;

namespace OBTANEX.DGraphics
{

    // アナログスティック
    public class AnalogStick
    {
        private Rect _KnobRect;
        private Rect _BaseRect;
        private Texture _KnobTexture;
        private Texture _BaseTexture;

        public bool IsInput;

        private Rect _Default_KnobRect;
        private Vector2 _CenterPos;
        /// <summary>
        /// Kept negative: Update measures the distance as a negative number, so the cap test is r
        /// &lt; _MaxLength.
        /// </summary>
        private float _MaxLength;
        /// <summary>
        /// Knob offset divided by _MaxLength, so each component lies between -1 and 1, with the
        /// sign opposite to that of the offset since _MaxLength is negative; it keeps its last
        /// value after MouseUp.
        /// </summary>
        public Vector2 Value;
        private bool _IsAnalog;

        private bool _IsVisible;
                

        public AnalogStick ( int x , int y , bool is_analog , string texture_key )
        {
            _IsAnalog = is_analog ;

            _MaxLength = -50 * OBTANEX.DGUI.DScreen.ScreenScaleX;
            _KnobTexture = OBTANEX.Data.DataManager.GetTexture ( "analog_stick_1" ) ;
            _BaseTexture = OBTANEX.Data.DataManager.GetTexture ( texture_key ) ;
            _KnobRect = new Rect ( 0 , 0 , 76 * OBTANEX.DGUI.DScreen.ScreenScaleX, 76 * OBTANEX.DGUI.DScreen.ScreenScaleY ) ;
            _BaseRect = new Rect ( x * OBTANEX.DGUI.DScreen.ScreenScaleX, y * OBTANEX.DGUI.DScreen.ScreenScaleY, 172 * OBTANEX.DGUI.DScreen.ScreenScaleX, 172 * OBTANEX.DGUI.DScreen.ScreenScaleY ) ;

            // Centers the knob in the base; this centered rect is where MouseUp returns it.
            _KnobRect.x = _BaseRect.x + _BaseRect.width / 2.0f - _KnobRect.width / 2.0f ;
            _KnobRect.y = _BaseRect.y + _BaseRect.height / 2.0f - _KnobRect.height / 2.0f ;
            _Default_KnobRect = _KnobRect ;

            _CenterPos = new Vector2 ( _BaseRect.x + _BaseRect.width / 2.0f , _BaseRect.y + _BaseRect.height / 2.0f ) ;

            _IsVisible = true;
        }

        public void MouseUp ( Vector2 mouse_pos )
        {
            IsInput = false ;

            _KnobRect = _Default_KnobRect ;
        }
        
        public bool MouseDown ( Vector2 mouse_pos )
        {
            if ( !_IsVisible )
            {
                return false ;
            }
            
            // Only a press inside the base square starts input; a press elsewhere leaves IsInput
            // as it was.
            if ( _BaseRect.Contains( mouse_pos ) )
            {
                IsInput = true ;
                return true ;
            }
            
            return false ;
        }

        public void Update ( Vector2 mouse_pos )
        {
            if ( !_IsVisible )
            {
                return ; 
            }

            if ( IsInput )
            {
                // d points from the pointer to the center; the negative length r flips that
                // direction, so the knob moves toward the pointer. Pointer 30 right of center: dx
                // -30, rad pi, r -30, rx = cos(pi) * -30 = 30.
                float dx = _CenterPos.x - mouse_pos.x ;
                float dy = _CenterPos.y - mouse_pos.y ;
                float rad = Mathf.Atan2 ( dy , dx ) ;
                // -2乗根
                float r = -1 * Mathf.Sqrt ( Mathf.Pow ( dx , 2 ) + Mathf.Pow ( dy , 2 ) ) ;

                // 円から処理外に出ないようにする
                if ( r < _MaxLength )
                {
                    // Caps the distance: a pointer 100 right of center at scale 1 gives r -50, rx
                    // 50 and Value.x 50 / -50 = -1.
                    r = _MaxLength ;
                }

                float rx = Mathf.Cos ( rad ) * r ;
                float ry = Mathf.Sin ( rad ) * r ;

                _KnobRect.x = _Default_KnobRect.x + rx ;
                _KnobRect.y = _Default_KnobRect.y + ry ;

                if ( _IsAnalog )
                {
                    Value.x = rx / _MaxLength ;
                    Value.y = ry / _MaxLength ;
                }
                else 
                {
                    // Digital mode keeps only the larger axis; on a tie the y axis wins.
                    if ( rx * rx > ry * ry )
                    {
                        Value.x = rx / _MaxLength ;
                        Value.y = 0 ;
                    }
                    else 
                    {
                        Value.x = 0 ;
                        Value.y = ry / _MaxLength ;
                    }
                }
            }
        }

        public void OnGUI ()
        {
            if ( !_IsVisible )
            {
                return ; 
            }

            GUI.DrawTexture ( _BaseRect , _BaseTexture ) ;
            GUI.DrawTexture ( _KnobRect , _KnobTexture ) ;
        }
        
        public void SetVisible ( bool flag ) 
        {
            _IsVisible = flag ;
        }

        /// <summary>
        /// Drops the texture references without destroying the textures.
        /// </summary>
        public void Dispose ( )
        {
            _KnobTexture = null ;
            _BaseTexture = null ;
        }
    }
}
