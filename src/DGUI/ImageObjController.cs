/*
 * Holds a layer of UI objects for IMGUI in two depth-sorted lists: every object sits in _UIObjList
 * for drawing, and ImageObj instances also sit in _ImageObjList for pointer hit tests. Drawing
 * runs from lowest to highest depth, so higher depths paint on top. Hit tests run from the highest
 * depth down, so the topmost visible image takes the input. A press is tracked through MouseDown,
 * then MouseHoldDown or MouseUp, which act only on the image the press landed on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OBTANEX.DGUI
{
    
	internal class UIObjComparer : IComparer<UIObj> 
	{ 
		public int Compare(UIObj x, UIObj y)
		{ 
			// Sorts by Depth in ascending order. List.Sort is not stable, so objects of equal
			// depth may change order after any add.
			return x.Depth - y.Depth; 
		} 
	}
	
	internal class ImageComparer : IComparer<ImageObj> 
	{ 
		public int Compare(ImageObj x, ImageObj y)
		{ 
			return x.Depth - y.Depth; 
		} 
	}

	public class ImageObjController
	{
	    public Vector2 Offset;
		private List<ImageObj> _ImageObjList;
		private List<UIObj> _UIObjList;
		private ImageObj _MouseDownImgObj;
		public Color Color;
		private ImageComparer _ImageComparer;
		private UIObjComparer _UIObjComparer;
		
		public bool IsShow;
		
		
		
		public ImageObjController()
		{
			_UIObjList = new List<UIObj>();
			_ImageObjList = new List<ImageObj>();
			Color = new Color(1,1,1,1);
			_ImageComparer = new ImageComparer();
			_UIObjComparer = new UIObjComparer();
		}

		/// <summary>
		/// Overload resolution picks this method only when the argument's static type is ImageObj;
		/// an image passed as UIObj is drawn but never hit-tested.
		/// </summary>
		public UIObj Add(ImageObj img)
		{
			if(IsShow) img.Show();
            _UIObjList.Add(img);
            _ImageObjList.Add(img);
			_UIObjList.Sort(_UIObjComparer);
			_ImageObjList.Sort(_ImageComparer);
			
			return img;
		}
		public UIObj Add(UIObj obj)
		{
			if(IsShow) obj.Show();
            
			_UIObjList.Add(obj);
			
			_UIObjList.Sort(_UIObjComparer);
			
			return obj;
		}

		public void Remove(ImageObj img)
		{
            _UIObjList.Remove(img);
            _ImageObjList.Remove(img);
            img.Dispose();
		}

        public void Remove(UIObj obj)
        {
            _UIObjList.Remove(obj);
            if(obj is ImageObj)
            {
                _ImageObjList.Remove(obj as ImageObj);
            }
			
            if(obj is TextObj)
            {
				TextObj t = obj as TextObj;
                t.Dispose(false);
            }
            else
                obj.Dispose();
        }

		public bool MouseDown(Vector2 pos)
		{
			for(int i=_ImageObjList.Count-1; i>=0; i--)
			{
				var img = _ImageObjList[i];
                if (!img.IsVisible) continue;
				
				// Only the first visible hit is taken, and it is remembered for the hold and
				// release that follow.
				if(img.IsMouseDown(pos))
				{
					_MouseDownImgObj = img;
					return true;
				}
			}
			
			return false;
		}

	    public bool MouseHoldDown(Vector2 pos)
	    {
	        for (int i = _ImageObjList.Count - 1; i >= 0; i--)
	        {
	            var img = _ImageObjList[i];
                if (!img.IsVisible) continue;

	            if (img == _MouseDownImgObj)
	            {
	                if (img.IsClick(pos, true))
	                {
	                    return true;
	                }
	            }
	        }
	        return false;
	    }

	    public bool MouseUp(Vector2 pos)
		{
			for(int i=_ImageObjList.Count-1; i>=0; i--)
			{
				var img = _ImageObjList[i];
                if (!img.IsVisible) continue;
				
				if(img == _MouseDownImgObj)
				{
					if(img.IsClick(pos))
					{
						return true;
					}
				}
			}
			
			// A release outside the pressed image restores its up texture and forgets it; after a
			// successful click, IsClick has already restored the texture.
			if(_MouseDownImgObj != null)
			{
				_MouseDownImgObj.ClearMouseDown();
                _MouseDownImgObj = null;
			}
			
			return false;
		}
        public void MouseUpAll()
        {
			for(int i = 0; i < _ImageObjList.Count; i++)
			{
                var img = _ImageObjList[i];
				img.ClearMouseDown();
            }
            _MouseDownImgObj = null;
        }

        public void Show()
        {
			IsShow = true;
			for(int i=0; i < _UIObjList.Count; i++)
			{
				UIObj obj = _UIObjList[i];
				obj.Show();
			}
		}
		public void Hide()
		{
			IsShow = false;
			for(int i=0; i < _UIObjList.Count; i++)
			{
				UIObj obj = _UIObjList[i];
				obj.Hide();
			}
		}
		/// <summary>
		/// Every visible object gets the shared Offset and Color, and GUI.color is reset so later
		/// IMGUI drawing is not tinted.
		/// </summary>
		public void OnGUI()
		{
			for(int i=0; i < _UIObjList.Count; i++)
			{
				UIObj obj = _UIObjList[i];
				if(!obj.IsVisible) continue;
				obj.OnGUI(Offset, Color);
			}

            GUI.color = Color.white;
		}

        public void Dispose()
        {
            foreach (UIObj obj in _UIObjList)
            {
                if(obj is TextObj)
                {
					TextObj t = obj as TextObj;
                    t.Dispose(false);
                }
                else
                    obj.Dispose();
            }

            _ImageObjList.Clear();
            // The lists are set to null, so the controller cannot be used after Dispose.
            _ImageObjList = null;
            _UIObjList.Clear();
            _UIObjList = null;
			_MouseDownImgObj = null;
			
            _ImageComparer = null;
            _UIObjComparer = null;
        }
		
		public List<ImageObj> Images { get { return _ImageObjList; } }
		
	}
}
