/*
 * Shows up to four flat arrow planes around a point, one per direction, and fades their color in
 * or out over TIME_MAX seconds. Show places the arrow group, turns on the planes whose Dir flags
 * are set and starts a fade from transparent to the given color; Hide starts a fade back to
 * transparent. Update must be called every frame to move the fade on, and it turns the planes off
 * when a fade-out ends. A fade-in started with is_complete_hide turns into a fade-out when it
 * finishes.
 */
using UnityEngine;


namespace OBTANEX.DGraphics
{
    // カーソル攻撃方向を表示
    public class ArrowController
    {
        // 方向を定義
        public enum Dir
        {
            /// <summary>
            /// Bit flags, so directions combine with |; All sets all four bits, 15.
            /// </summary>
            Left    =   1 ,
            Right   =   2 ,
            Forward =   4 ,
            Back    =   8 ,
            All     =   1 + 2 + 4 + 8
        }

        /// <summary>
        /// Length of each fade in seconds.
        /// </summary>
        private const float TIME_MAX = 0.3f;        
        
        private GameObject _Player;
        private GameObject _Parent ;
        private GameObject _Model_X1 ;
        private GameObject _Model_X2 ;
        private GameObject _Model_Z1 ;
        private GameObject _Model_Z2 ;
        private Color _StartColor ;
        private Color _EndColor ;
        /// <summary>
        /// Where Hide starts its fade; Show sets it to the end color at once, not as the fade goes.
        /// </summary>
        private Color _CurrentColor ;
        private float _Timer ;
        /// <summary>
        /// True while a fade runs; Update does nothing otherwise.
        /// </summary>
        private bool _IsTimer ;
        /// <summary>
        /// _IsHide marks a fade-out, after which the planes are turned off; _IsCompleteHide asks
        /// for a fade-out once a fade-in ends.
        /// </summary>
        private bool _IsHide ;
        private bool _IsCompleteHide ;
        
        public static Color COLOR_DEFAULT = new Color ( 0 , 0.7f , 1 ) ;
        public static Color COLOR_ATTACK = new Color ( 1 , 0 , 0 ) ;
        public static Color COLOR_SELECT = new Color ( 1 , 1 , 0 ) ;
        
        /// <summary>
        /// Start or end point of every fade; lerping to it takes alpha to 0.
        /// </summary>
        public static Color COLOR_TRANSPARENT = new Color ( 0 , 0 , 0 , 0 ) ;
        

        public ArrowController ( GameObject parent )
        {
            // One parent object carries the four planes, so Show moves them together and Dispose
            // destroys them together.
            _Parent = new GameObject ( "arrow" ) ;
            _Parent.transform.parent = parent.transform ;
            _Model_X1 = GameObject.Instantiate ( Resources.Load ( "res/model/plane" ) ) as GameObject ;
            _Model_X2 = GameObject.Instantiate ( Resources.Load ( "res/model/plane" ) ) as GameObject ;
            _Model_Z1 = GameObject.Instantiate ( Resources.Load ( "res/model/plane" ) ) as GameObject ;
            _Model_Z2 = GameObject.Instantiate ( Resources.Load ( "res/model/plane" ) ) as GameObject ;

            _Model_X1.name = "left" ;
            _Model_X2.name = "right" ;
            _Model_Z1.name = "forward" ;
            _Model_Z2.name = "back" ;

            _Model_X1.renderer.material.mainTexture = Resources.Load ( "res/texture/arrow" ) as Texture ;
            _Model_X2.renderer.material.mainTexture = Resources.Load ( "res/texture/arrow" ) as Texture ;
            _Model_Z1.renderer.material.mainTexture = Resources.Load ( "res/texture/arrow" ) as Texture ;
            _Model_Z2.renderer.material.mainTexture = Resources.Load ( "res/texture/arrow" ) as Texture ;
            
            // A render queue of 10000 puts the arrows after objects in lower queues.
            _Model_X1.renderer.material.renderQueue = 10000 ;
            _Model_X2.renderer.material.renderQueue = 10000 ;
            _Model_Z1.renderer.material.renderQueue = 10000 ;
            _Model_Z2.renderer.material.renderQueue = 10000 ;
            
            _Model_X1.renderer.material.color = COLOR_DEFAULT;
            _Model_X2.renderer.material.color = COLOR_DEFAULT;
            _Model_Z1.renderer.material.color = COLOR_DEFAULT;
            _Model_Z2.renderer.material.color = COLOR_DEFAULT;
            
            _Model_X1.renderer.material.shader=Shader.Find("Transparent/Constant");
            _Model_X2.renderer.material.shader=Shader.Find("Transparent/Constant");
            _Model_Z1.renderer.material.shader=Shader.Find("Transparent/Constant");
            _Model_Z2.renderer.material.shader=Shader.Find("Transparent/Constant");

            _Model_X1.transform.parent = _Parent.transform ;
            _Model_X2.transform.parent = _Parent.transform ;
            _Model_Z1.transform.parent = _Parent.transform ;
            _Model_Z2.transform.parent = _Parent.transform ;
            
            // Each plane sits 0.9 units off the center along its axis, slightly raised on y, and
            // is turned about the up axis to point its way.
            _Model_X1.transform.localPosition = new Vector3 ( -0.9f , 0.1f , 0 ) ;
            _Model_X2.transform.localPosition = new Vector3 ( 0.9f , 0.1f , 0 ) ;
            _Model_Z1.transform.localPosition = new Vector3 ( 0 , 0.1f , 0.9f ) ;
            _Model_Z2.transform.localPosition = new Vector3 ( 0 , 0.1f , -0.9f ) ;
            
            _Model_X1.transform.localScale = new Vector3 ( 0.9f , 1 , 0.4f ) ;
            _Model_X2.transform.localScale = new Vector3 ( 0.9f , 1 , 0.4f ) ;
            _Model_Z1.transform.localScale = new Vector3 ( 0.9f , 1 , 0.4f ) ;
            _Model_Z2.transform.localScale = new Vector3 ( 0.9f , 1 , 0.4f ) ;
            
            _Model_X1.transform.localRotation = Quaternion.AngleAxis ( 90 , Vector3.up ) ;
            _Model_X2.transform.localRotation = Quaternion.AngleAxis ( 270 , Vector3.up ) ;
            _Model_Z1.transform.localRotation = Quaternion.AngleAxis ( 180 , Vector3.up ) ;
            _Model_Z2.transform.localRotation = Quaternion.AngleAxis ( 0 , Vector3.up ) ;
            
            // All planes start hidden until Show.
            _Model_X1.renderer.enabled = false ;
            _Model_X2.renderer.enabled = false ;
            _Model_Z1.renderer.enabled = false ;
            _Model_Z2.renderer.enabled = false ;
        }
        
        // 変更
        public void Update ()
        {
            if ( !_IsTimer )
            {
                return ;
            }

            // t is taken before the timer moves on, so it lags one frame: the first frame after
            // Show uses t 0, and at 0.15 s, half of TIME_MAX, t is 0.5.
            float t = _Timer / TIME_MAX ;
            _Timer += Time.deltaTime ;

            if ( _Timer > TIME_MAX )
            {
                t = 1 ;
                _IsTimer = false ;
                
                // End of a fade-out: the planes go off, and the color loop below then skips them.
                if ( _IsHide )
                {
                    _Model_X1.renderer.enabled = false ;
                    _Model_X2.renderer.enabled = false ;
                    _Model_Z1.renderer.enabled = false ;
                    _Model_Z2.renderer.enabled = false ;
                }
                else if ( _IsCompleteHide )
                {
                    // End of an auto-hide fade-in: Hide starts the fade-out from _CurrentColor,
                    // and this frame leaves the color as it was.
                    Hide () ;
                    return ;
                }
            }
  
            Color color = Color.Lerp ( _StartColor , _EndColor , t ) ;
            // Only planes turned on by Show are tinted.
            if ( _Model_X1.renderer.enabled ) 
            {
                _Model_X1.renderer.material.color = color ;
            }
            if ( _Model_X2.renderer.enabled ) 
            {
                _Model_X2.renderer.material.color = color ;
            }
            if ( _Model_Z1.renderer.enabled ) 
            {
                _Model_Z1.renderer.material.color = color ;
            }
            if ( _Model_Z2.renderer.enabled ) 
            {
                _Model_Z2.renderer.material.color = color ;
            }           
        }
        
        public void Show ( Vector3 pos , Dir dir , Color end_color , bool is_complete_hide )
        {
            _Parent.transform.position = pos ;
            
            _IsTimer = true ;
            _Timer = 0 ;
            _IsHide = false ;
            _IsCompleteHide = is_complete_hide ;
            _StartColor = COLOR_TRANSPARENT ;
            _EndColor = end_color ;
            // Hide fades from this color even when called before the fade-in reaches it.
            _CurrentColor = _EndColor ;
            
            // All planes go off first, so only the directions in dir show; flags of an earlier
            // Show are not kept.
            _Model_X1.renderer.enabled = false ;
            _Model_X2.renderer.enabled = false ;
            _Model_Z1.renderer.enabled = false ;
            _Model_Z2.renderer.enabled = false ;
 
            if ( ( dir & Dir.Left ) == Dir.Left )
            {
                _Model_X1.renderer.enabled = true ;
            }
            if ( ( dir & Dir.Right ) == Dir.Right )
            {
                _Model_X2.renderer.enabled = true ;
            }
            if ( ( dir & Dir.Forward ) == Dir.Forward )
            {
                _Model_Z1.renderer.enabled = true ;
            }
            if ( ( dir & Dir.Back ) == Dir.Back )
            {
                _Model_Z2.renderer.enabled = true ;
            }
        }
        
        public void Hide ()
        {
            _IsTimer = true ;
            _Timer = 0 ;
            _IsHide = true ;
            _IsCompleteHide = false ;
            // The planes stay on while fading; Update turns them off at the end.
            _StartColor = _CurrentColor ;
            _EndColor = COLOR_TRANSPARENT ;
            
        }
        
        public static Dir DPointToDir ( DPoint vec ) 
        {
            if ( vec == DPoint.Forward ) 
            {
                return Dir.Forward ;
            }
            if ( vec == DPoint.Back )
            {
                return Dir.Back ;
            }
            if ( vec == DPoint.Left )
            {
                return Dir.Left ;
            }
            if ( vec == DPoint.Right )
            {
                return Dir.Right ;
            }
            
            // Any vector equal to none of the four gives Forward.
            return Dir.Forward ;
        }
        
        public void Dispose ()
        {
            // Destroying the parent destroys the four planes with it; the object given to the
            // constructor stays.
            GameObject.Destroy ( _Parent ) ;
        }

    }
}
