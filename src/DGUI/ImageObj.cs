/*
 * A clickable image whose rectangle is given in base-layout coordinates and converted to screen
 * pixels when it is built. It shows the up texture normally and the down texture while pressed.
 * IsMouseDown switches to the down texture on a hit, and IsClick or ClearMouseDown switch back,
 * with IsClick also raising Click or HoldDown.
 */
using System;
using UnityEngine;

namespace OBTANEX.DGUI
{
	
    public class ImageObj : UIObj
    {
	    public delegate void MouseEventHandler(ImageObj sender);
	    public event MouseEventHandler Click;
	    public event MouseEventHandler HoldDown;

		public int ID = 0;
		private Texture _UpTexture;
		private Texture _DownTexture;

		public bool IsMouseEnabled;

	    public TextObj Label;
		public Texture Texture;

	    public ImageObj(int id, Rect rect, Texture up_tex, Texture down_tex = null, int depth = 1000)
            : base(depth)
        {
            ID = id;
            _Rect = rect;
            _DefaultRect = rect;
            IsMouseEnabled = true;
	        Depth = depth;
	        // The rect scales by DScreen's factors, so DScreen.Init must have run first. At scales
	        // 2 and 1.6875, (100, 50, 200, 100) becomes (200, 84.375, 400, 168.75).
	        _Rect = new Rect(_Rect.x * DScreen.ScreenScaleX, _Rect.y * DScreen.ScreenScaleY, _Rect.width * DScreen.ScreenScaleX, _Rect.height * DScreen.ScreenScaleY);
	        _DefaultRect = _Rect;
			
			SetTexture(up_tex, down_tex);
		}
		
		public void SetTexture(Texture up_tex, Texture down_tex = null) {
			Texture = up_tex;
			_UpTexture = up_tex;
			if(down_tex == null) _DownTexture = up_tex;
            else _DownTexture = down_tex;
		}

	    public bool IsClick(Vector2 pos, bool is_hold = false)
        {
	        if(!IsMouseEnabled)
	        {
	            return false;
	        }

	        if(_Rect.Contains(pos))
	        {
	            if(is_hold)
	            {
	                // A hold with no HoldDown handler counts as no hit and keeps the down texture.
	                if(HoldDown != null)
	                    HoldDown(this);
	                else
	                    return false;
	            }
	            else
	            {
	                if (Click != null) 
	                 Click(this);
	            }
	            
	            Texture = _UpTexture;
	            return true;
	        }

	        return false;
	    }

	    public bool IsMouseDown(Vector2 pos)
        {
	        if(!IsMouseEnabled)
	        {
	            return false;
	        }
            if(_Rect.Contains(pos))
            {
	            Texture = _DownTexture;
                return true;
            }
            return false;
	    }
        internal void ClearMouseDown()
        {
            Texture = _UpTexture;
        }

        public override void OnGUI(Vector2 offset, Color color)
        {
			float x = _Rect.x + offset.x;
			
			// Drawing is skipped only when neither the top-left nor the bottom-right corner is on
			// screen, and the offset shifts x alone.
			if(!DScreen.Rect.Contains(new Vector2(x, _Rect.y)) && !DScreen.Rect.Contains(new Vector2(x + _Rect.width, _Rect.y + _Rect.height)))
			return;
			
			// The final tint multiplies the object's own color, the caller's color and the
			// disabled tint.
			GUI.color = Color * color * _DisableColor;
			GUI.DrawTexture(new Rect(x, _Rect.y, _Rect.width, _Rect.height), Texture);
		}

        public override void Dispose()
        {
            if (_IsDisposed) return;
            base.Dispose();
			
            Label = null;
		}
    }
}
