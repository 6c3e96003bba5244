using UnityEngine;

namespace OBTANEX.DGraphics
{

    // アナログスティック
    public class AnalogStick
    {
        private Rect _Rect1;
        private Rect _Rect2;
        private Texture _Texture1;
        private Texture _Texture2;

        public bool IsInput;

        private Rect _Default_Rect1;
        private Vector2 _CenterPos;
        private float _MaxLength;
        public Vector2 Value;
        private bool _IsAnalog;

        private bool _IsVisible;
                

        public AnalogStick ( int x , int y , bool is_analog , string texture_key )
        {
            _IsAnalog = is_analog ;

            // Negative on purpose: r below is also negative, so "r < _MaxLength" caps the pull at
            // 50 design units scaled to the screen.
            _MaxLength = -50 * OBTANEX.DGUI.DScreen.ScreenScaleX;
            _Texture1 = OBTANEX.Data.DataManager.GetTexture ( "analog_stick_1" ) ;
            _Texture2 = OBTANEX.Data.DataManager.GetTexture ( texture_key ) ;
            _Rect1 = new Rect ( 0 , 0 , 76 * OBTANEX.DGUI.DScreen.ScreenScaleX, 76 * OBTANEX.DGUI.DScreen.ScreenScaleY ) ;
            _Rect2 = new Rect ( x * OBTANEX.DGUI.DScreen.ScreenScaleX, y * OBTANEX.DGUI.DScreen.ScreenScaleY, 172 * OBTANEX.DGUI.DScreen.ScreenScaleX, 172 * OBTANEX.DGUI.DScreen.ScreenScaleY ) ;

            _Rect1.x = _Rect2.x + _Rect2.width / 2.0f - _Rect1.width / 2.0f ;
            _Rect1.y = _Rect2.y + _Rect2.height / 2.0f - _Rect1.height / 2.0f ;
            _Default_Rect1 = _Rect1 ;

            // Screen position of the base centre, the point all pull is measured from.
            _CenterPos = new Vector2 ( _Rect2.x + _Rect2.width / 2.0f , _Rect2.y + _Rect2.height / 2.0f ) ;

            _IsVisible = true;
        }

        /// <summary>
        /// Releasing puts the knob back but leaves Value at its last reading.
        /// </summary>
        public void MouseUp ( Vector2 mouse_pos )
        {
            IsInput = false ;

            _Rect1 = _Default_Rect1 ;
        }
        
        public bool MouseDown ( Vector2 mouse_pos )
        {
            if ( !_IsVisible )
            {
                return false ;
            }
            
            if ( _Rect2.Contains( mouse_pos ) )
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
                // The vector runs from the touch to the centre; with r negative, cos and sin give
                // an offset that points toward the touch.
                float dx = _CenterPos.x - mouse_pos.x ;
                float dy = _CenterPos.y - mouse_pos.y ;
                float rad = Mathf.Atan2 ( dy , dx ) ;
                // -2乗根
                float r = -1 * Mathf.Sqrt ( Mathf.Pow ( dx , 2 ) + Mathf.Pow ( dy , 2 ) ) ;

                // 円から処理外に出ないようにする
                if ( r < _MaxLength )
                {
                    r = _MaxLength ;
                }

                // Knob offset from its rest position; at full pull its length is 50 scaled units.
                float rx = Mathf.Cos ( rad ) * r ;
                float ry = Mathf.Sin ( rad ) * r ;

                _Rect1.x = _Default_Rect1.x + rx ;
                _Rect1.y = _Default_Rect1.y + ry ;

                if ( _IsAnalog )
                {
                    // Both signs are negative, so the result points toward the touch: a touch to
                    // the right of the centre gives Value.x > 0, a touch below it gives Value.y >
                    // 0, since screen y grows down.
                    Value.x = rx / _MaxLength ;
                    Value.y = ry / _MaxLength ;
                }
                else 
                {
                    // Digital mode keeps only the larger axis, so exactly one axis is non-zero.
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

            // The base is drawn first so that the knob sits on top of it.
            GUI.DrawTexture ( _Rect2 , _Texture2 ) ;
            GUI.DrawTexture ( _Rect1 , _Texture1 ) ;
        }
        
        public void SetVisible ( bool flag ) 
        {
            _IsVisible = flag ;
        }

        public void Dispose ( )
        {
            _Texture1 = null ;
            _Texture2 = null ;
        }
    }
}
