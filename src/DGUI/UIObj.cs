/*
 * Base for GUI elements: it keeps a drawing rect and a resting rect, a depth, a tint color, a
 * gray-or-white disable tint, and the shown and disposed flags that subclasses read. Its Show,
 * Hide and Dispose only set flags, OnGUI draws nothing, and the position setters move only _Rect;
 * subclasses override these to add work.
 */
using UnityEngine;
using OBTANEX;
using OBTANEX.Data;


namespace OBTANEX.DGUI
{
    // UIオブジェクト
    public class UIObj 
    {
        /// <summary>
        /// Resting rect that subclasses restore _Rect from; the base setters and SetRect leave it
        /// alone.
        /// </summary>
        protected Rect _DefaultRect ;
        protected Rect _Rect ;
        
        public bool IsVisible ;
        public int Depth ;
        public Color Color ;
        protected Color _DisableColor ;
        
        public Rect Rect
        {
            get 
            {
                return _Rect ;
            }
        }
        
        public Rect DefaultRect
        {
            get 
            {
                return _DefaultRect ;
            }
        }
        
        protected bool _IsShow;
        protected bool _IsDisposed ;
        
        
        
        public UIObj ( int depth ) 
        {
            Depth = depth ;
            Color = new Color ( 1.0f , 1.0f , 1.0f , 1.0f ) ;
            IsVisible = true ;
            _DisableColor = Color.white ;
        }
        
        public virtual void OnGUI ( Vector2 offset , Color color ) 
        {
        }
        
        public void SetDisableColor ( bool is_disable )
        {
            if ( is_disable )
            {
                // Gray dims an element when a subclass multiplies its draw color by _DisableColor;
                // white leaves the color unchanged.
                _DisableColor = Color.gray ;
            }
            else 
            {
                _DisableColor = Color.white ;
            }
        }
        
        public virtual float x 
        {
            set 
            {
                _Rect.x = value ;
            }
        }
        
        public virtual float y 
        {
            set 
            {
                _Rect.y = value ;
            }
        }
        
        public virtual float width 
        {
            set 
            {
                _Rect.width = value ;
            }
        }
        
        public virtual float height
        {
            set 
            {
                _Rect.height = value ;
            }
        }
        
        public virtual void SetRect ( Rect rect ) 
        {
            _Rect = rect ;
        }
        
        public virtual void Show ( ) 
        {
            _IsShow = true ;
        }
        
        public virtual void Hide ( ) 
        {
            _IsShow = false ;
        }
        
        public virtual void Dispose () 
        {
            _IsDisposed = true ;
        }
    }
}
