/*
 * Shows the trap choices as icons on a ring centred a little below the screen middle; dragging
 * spins the ring, and tapping the frame over the front icon picks it. Init fills the ring from the
 * active trap list plus a delete entry, and each icon's ID is its index in _TrapInfoList. Each
 * Update eases the angle and radius, places and scales the icons, depth-sorts _DTraps so its last
 * element is the front icon, and refreshes the info texts when that icon changes. MouseUp raises
 * Hided with the chosen entry. TrapDictionary maps grid points to placed trap items through a
 * linear list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OBTANEX.TrapUI
{
	internal class TrapCircleList
	{
		public const string DELETE_TRAP = "DELETE_TRAP";
		public const int DELETE_TRAP_ACT = 10;

		/// <summary>
		/// Icons in ring order: an icon's index fixes its angle slot, while _DTraps holds the same
		/// objects re-sorted for drawing.
		/// </summary>
		private List<DGUI.ImageObj> _Traps;
		private List<DGUI.ImageObj> _DTraps;
		/// <summary>
		/// Target radius: _OpenRadius when shown, 0 when hidden. _CurrentTrapRadius eases 30% of
		/// the remaining gap toward it each Update.
		/// </summary>
		private float _TrapRadius;
		private float _CurrentTrapRadius;
		private List<TrapInfo> _TrapInfoList;
		public bool IsShow;
		private Vector3 _DragStartPos;
		private bool _IsDrag;
		private ImageObjComparer _ImageObjComparer;
		private DGUI.ImageObj _Frame;
		private float _OpenRadius;
		/// <summary>
		/// True when the press began on the frame, so the release selects a trap instead of ending
		/// a drag.
		/// </summary>
		private bool _IsDownHit;
		private InputController _InputController;
		/// <summary>
		/// Both angles start at -90 degrees, so icon 0 begins at the top, the front position.
		/// </summary>
		private float _Rad = -90 * Mathf.Deg2Rad;
		private float _RadNext = -90 * Mathf.Deg2Rad;
		private DGUI.ImageObj _DeleteIcoImg;
		private TrapInfo _DeleteIcoInfo;
		/// <summary>
		/// -1 means no entry is shown yet, which makes the next Update refresh the texts and play
		/// the select sound.
		/// </summary>
		private int _SelectedIndex = -1;

		//情報表示部分
		private DGUI.TextObj _NameText;
		private DGUI.TextObj _ActText;
		private DGUI.TextObj _DescText;

		//MAT表示部分
		private DGUI.TextObj _Mat1Text;
		private DGUI.TextObj _Mat2Text;
		private DGUI.TextObj _Mat3Text;
		private DGUI.TextObj _Mat4Text;
		private DGUI.ImageObj[] _MatIconList;

		public TrapCircleList(InputController input, DGUI.ImageObjController img_controller)
		{
			// The text objects and material icons go into img_controller; this class draws only
			// the ring icons and the frame itself.
			DFont.SpriteFont font = Data.DataManager.GetFont(DFont.SpriteFont.Type.Multi_S2);
			this._InputController = input;
			this._NameText = (DGUI.TextObj)img_controller.Add(new DGUI.TextObj(new Rect(685, 200, 270, font.LineHeight), "--", font, Color.white, 2000));
			this._ActText = (DGUI.TextObj)img_controller.Add(new DGUI.TextObj(new Rect(685, 240, 200, font.LineHeight * 2), "--", font, Color.white, 2000));
			this._DescText = (DGUI.TextObj)img_controller.Add(new DGUI.TextObj(new Rect(685, 385, 270, font.LineHeight * 4), "--", font, Color.white, 2000));
			this._Mat1Text = (DGUI.TextObj)img_controller.Add(new DGUI.TextObj(new Rect(710, 308, 35, font.LineHeight), "0", font, Color.white, 2000));
			this._Mat2Text = (DGUI.TextObj)img_controller.Add(new DGUI.TextObj(new Rect(790, 308, 35, font.LineHeight), "0", font, Color.white, 2000));
			this._Mat3Text = (DGUI.TextObj)img_controller.Add(new DGUI.TextObj(new Rect(710, 345, 35, font.LineHeight), "0", font, Color.white, 2000));
			this._Mat4Text = (DGUI.TextObj)img_controller.Add(new DGUI.TextObj(new Rect(790, 345, 35, font.LineHeight), "0", font, Color.white, 2000));
			this._ImageObjComparer = new ImageObjComparer();
			this._TrapInfoList = new List<TrapInfo>();
			this._OpenRadius = 150 * DGUI.DScreen.ScreenScaleX;
			// The frame starts with a placeholder rect until Update moves it onto the front icon.
			this._Frame = new DGUI.ImageObj( 0 , new Rect(-1, -1, -1, -1),Resources.Load("res/trap_ui/frame")as Texture,Resources.Load("res/trap_ui/frame_down")as Texture,1000);
			this._Traps = new List<DGUI.ImageObj>();
			this._DTraps = new List<DGUI.ImageObj>();

			this._MatIconList = new DGUI.ImageObj[]{
				new DGUI.ImageObj(0, new Rect(685, 319, 19, 20), Data.DataManager.GetTexture("mat_ico1"),           null, 1000),
				new DGUI.ImageObj(0, new Rect(765, 319, 19, 17), Data.DataManager.GetTexture("mat_ico2"),           null, 1000),
				new DGUI.ImageObj(0, new Rect(685, 351, 19, 20), Data.DataManager.GetTexture("mat_ico3"),           null, 1000),
				new DGUI.ImageObj(0, new Rect(765, 351, 21, 22), Data.DataManager.GetTexture("mat_ico4"),           null, 1000),
			};
			foreach(var icon in this._MatIconList)
			{
				icon.IsMouseEnabled = false;
				img_controller.Add(icon);
			}
		}

		public event TrapCircleEventHandler Hided;
		/// <summary>
		/// Hided must have a handler before MouseUp selects a trap, as the event is invoked without
		/// a null check.
		/// </summary>
		public delegate void TrapCircleEventHandler(TrapInfo select_trap);

		public void OnGUI()
		{
			// Skips drawing while the ring is shrunk below 10 units, so a hidden ring vanishes
			// once the easing brings it near zero.
			if (this._CurrentTrapRadius < 10)
			{
				return;
			}

			// Drawn in sorted order, so the front icon is drawn last and ends up above the others.
			for (int i = 0; i < this._DTraps.Count; i++)
			{
				DGUI.ImageObj obj = this._DTraps[i];
				GUI.color = obj.Color;
				GUI.DrawTexture(obj.Rect, obj.Texture);
				GUI.color = Color.white;
			}

			//情報フレーム表示
			GUI.color = this._Frame.Color;
			GUI.DrawTexture(this._Frame.Rect, this._Frame.Texture);
			GUI.color = Color.white;
		}

		public void Update()
		{
			if (this._IsDrag)
			{
				// While dragging, the angle follows the mouse from the snapped angle: a drag of
				// 100 pixels to the left adds 1 radian.
				this._Rad = this._RadNext + (this._DragStartPos.x - Input.mousePosition.x) * 0.01f;
			}
			else
			{
				this._Rad = this._Rad + (this._RadNext - this._Rad) * 0.3f;
			}
			this._CurrentTrapRadius = this._CurrentTrapRadius + (this._TrapRadius - this._CurrentTrapRadius) * 0.3f;


			for (int i = 0; i < this._Traps.Count; i++)
			{
				DGUI.ImageObj obj = this._Traps[i];
				// Icons are spread evenly, e.g. four icons sit about 1.57 radians apart starting
				// from _Rad.
				float base_rad = this._Rad + (6.28f / this._Traps.Count) * i;
				obj.x = Mathf.Cos(base_rad) * this._CurrentTrapRadius;
				obj.y = Mathf.Sin(base_rad) * this._CurrentTrapRadius;
				// Icons higher on screen get a rate closer to 1, used for both alpha and size;
				// with R=150, Rect.y at -150 gives 1 and Rect.y at 150 gives 1-300/350, about
				// 0.14.
				float rate = 1.0f - (obj.Rect.y + this._CurrentTrapRadius) / (this._CurrentTrapRadius * 2 + 50);
				obj.Color.a = rate;
				Rect rect = new Rect(obj.Rect.x, obj.Rect.y, obj.DefaultRect.width * rate, obj.DefaultRect.height * rate);
				// Centres the scaled rect on the icon position, offset from the screen middle and
				// pushed 50 scaled units down.
				rect.x += Screen.width / 2 - rect.width / 2.0f;
				rect.y += Screen.height / 2 - rect.height / 2.0f + 50 * DGUI.DScreen.ScreenScaleY;
				obj.SetRect(rect);
			}

			if (this.IsShow)
			{
				// ImageObjComparer sorts by descending Rect.y, so the last element is the icon
				// with the smallest Rect.y, the one at the top.
				this._DTraps.Sort(_ImageObjComparer);
				// An ID is also the index into _TrapInfoList, as Init assigns both in the same
				// order.
				var index = this._DTraps[this._DTraps.Count - 1].ID;
				if (index != this._SelectedIndex)
				{
					SoundController.EffPlay("sys_select2", 0f, 0f);//@sound
					this._SelectedIndex = index;
					this._NameText.SetText(this._TrapInfoList[index].Name);
					this._DescText.SetText(this._TrapInfoList[index].Desc);
					string act = Lib.MsgLib.get("trap/act_label") + this._TrapInfoList[index].Act;
					if (Lib.AG04Lib.trapDB.ContainsKey(this._TrapInfoList[index].ID))
					{
						var trap = Lib.AG04Lib.trapDB[this._TrapInfoList[index].ID];
						// Four material values shown on the four material texts; IDs not found in
						// trapDB show zeros and get no max HP line.
						var change_material = Screens.TrapScreen.ChangeTrapMatRateValue(trap.material);
						this._Mat1Text.SetText(change_material[0].ToString());
						this._Mat2Text.SetText(change_material[1].ToString());
						this._Mat3Text.SetText(change_material[2].ToString());
						this._Mat4Text.SetText(change_material[3].ToString());
						act += "\n" + Lib.MsgLib.get("trap/mhp", null, null, trap.mhp.ToString());
					}
					else
					{
						this._Mat1Text.SetText("0");
						this._Mat2Text.SetText("0");
						this._Mat3Text.SetText("0");
						this._Mat4Text.SetText("0");
					}
					this._ActText.SetText(act);
				}
			}

			// The frame follows the front icon every frame, including while the ring is hidden.
			var rectf = this._DTraps[this._DTraps.Count - 1].Rect;

			this._Frame.SetRect(rectf);
		}

		public void StartDrag()
		{
			// A press on the frame is kept for MouseUp and does not start a drag.
			if (this._Frame.IsMouseDown(_InputController.MousePos))
			{
				this._IsDownHit = true;
				return;
			}

			this._IsDownHit = false;
			this._DragStartPos = Input.mousePosition;
			this._IsDrag = true;
		}
		public void EndDrag()
		{
			this._IsDrag = false;
			// Snaps to the nearest slot measured from -90 degrees; with four icons and _Rad at
			// -1.57+0.9, 0.9/1.57 rounds to 1, so _RadNext becomes 0. Update then eases _Rad
			// toward it when not dragging.
			float rad = Mathf.PI * 2 / this._Traps.Count;
			this._RadNext = -90 * Mathf.Deg2Rad + Mathf.Round((this._Rad - (-90 * Mathf.Deg2Rad)) / rad) * rad;
		}

		public void Show()
		{
			this._SelectedIndex = -1;
			this.EndDrag();
			this.IsShow = true;
			// Expanding the target radius lets Update grow the ring from its current size.
			this._TrapRadius = this._OpenRadius;
			this._NameText.IsVisible = true;
			this._ActText.IsVisible = true;
			this._DescText.IsVisible = true;

			foreach (var icon in this._MatIconList)
			{
				icon.IsVisible = true;
			}
		}

		private void _Hide()
		{
			this.EndDrag();
			this.IsShow = false;
			// Only the target shrinks here; the ring eases down in Update and stops drawing below
			// radius 10.
			this._TrapRadius = 0;			
		}
		
		public void Remove()
		{
			this._Hide();
			this._NameText.IsVisible = false;
			this._ActText.IsVisible = false;
			this._DescText.IsVisible = false;
			foreach (var icon in this._MatIconList)
			{
				icon.IsVisible = true;
			}
			this._SelectedIndex = -1;
			// Zeroing the current radius and running Update once collapses the icons at once
			// instead of easing.
			this._CurrentTrapRadius = 0;
			this.Update();
		}

		public void MouseUp()
		{
			// Ignores releases whose press did not start on the frame, such as the end of a drag.
			if (!this._IsDownHit)
			{
				return;
			}

			if (this._Frame.IsClick(this._InputController.MousePos))
			{
				this._Hide();
				// The front icon's ID picks the TrapInfo passed to Hided.
				var trap_index = this._DTraps[this._DTraps.Count - 1].ID;
				this.Hided(this._TrapInfoList[trap_index]);
				SoundController.EffPlay("sys_select5", 0f, 0f);//@sound
			}
			else
			{
				this._Frame.ClearMouseDown();
			}
		}

		public void Init()
		{
			// The delete icon and its info are created once and reused across Init calls, so the
			// loop below does not dispose them.
			if (this._DeleteIcoImg == null && this._DeleteIcoInfo == null)
			{
				this._DeleteIcoImg = new DGUI.ImageObj(0, new Rect(0, 0, 150, 150),(Texture)Resources.Load("res/trap_ui/delete"),(Texture)Resources.Load("res/trap_ui/down"),1000);
				this._DeleteIcoInfo = new TrapInfo(DELETE_TRAP, Lib.MsgLib.get("del_trap"), Lib.MsgLib.get("del_trap_desc"), DELETE_TRAP_ACT);
			}
			foreach (DGUI.ImageObj img in this._Traps)
			{
				if (img != this._DeleteIcoImg) img.Dispose();
			}
			this._TrapInfoList.Clear();
			this._Traps.Clear();
			this._DTraps.Clear();
			int num = 0;
			foreach (var item in Data.DataManager.TrapDB.ActiveList)
			{
				//アイテム情報を保持し、CircleListのアイテムを生成
				this._TrapInfoList.Add(new TrapInfo(item.cid, item.getName(), item.getDescription(), item.act));
				// IDs run 0, 1, 2 in list order; with three active traps the delete entry gets ID
				// 3 and sits last in _TrapInfoList.
				var circle_list_item = new DGUI.ImageObj(num++, new Rect(0, 0, 150, 150), (Texture)Resources.Load(item.iconKey), (Texture)Resources.Load("res/trap_ui/down"),1000);
				this._Traps.Add(circle_list_item);
				this._DTraps.Add(circle_list_item);
			}

			//削除ボタンもリストに追加
			this._TrapInfoList.Add(this._DeleteIcoInfo);
			this._DeleteIcoImg.ID = num;
			this._Traps.Add(this._DeleteIcoImg);
			this._DTraps.Add(this._DeleteIcoImg);
		}

		/// <summary>
		/// Releases the icons, frame and trap info; no other member can be used afterwards.
		/// </summary>
		public void Dispose()
		{
			foreach (DGUI.ImageObj img in this._Traps)
			{
				img.Dispose();
			}
			this._Traps.Clear();
			this._Traps = null;
			this._DTraps.Clear();
			this._DTraps = null;

			foreach (TrapInfo info in this._TrapInfoList)
			{
				info.Dispose();
			}
			this._TrapInfoList.Clear();
			this._TrapInfoList = null;
			this._ImageObjComparer = null;
			this._Frame.Dispose();
			this._Frame = null;
			this._InputController = null;
			this._DeleteIcoImg = null;
			this._DeleteIcoInfo = null;
			this._NameText = null;
			this._ActText = null;
			this._DescText = null;
			this._Mat1Text = null;
			this._Mat2Text = null;
			this._Mat3Text = null;
			this._Mat4Text = null;
			for (var i = 0; i < this._MatIconList.Length; i++)
			{
				this._MatIconList[i] = null;
			}
			this._MatIconList = null;
		}
	}

	/// <summary>
	/// TrapCircleListをソートするためだけに作った
	/// </summary>
	public class ImageObjComparer : IComparer<DGUI.ImageObj>
	{
		public ImageObjComparer()
		{
		}

		#region IComparer<ImageObj> メンバ

		/// <summary>
		/// Orders by descending Rect.y, then descending Rect.x. Differences are truncated to int,
		/// so y values of 10.4 and 10.9 give 0 and fall through to the x comparison.
		/// </summary>
		public int Compare(DGUI.ImageObj a, DGUI.ImageObj b)
		{
			int result = (int)(b.Rect.y - a.Rect.y);
			if (result == 0)
			{
				result = (int)(b.Rect.x - a.Rect.x);
			}
			return result;
		}

		#endregion
	}

	/// <summary>
	/// トラップ情報格納用クラス
	/// </summary>
	public class TrapInfo
	{
		public string ID;
		public string Name;
		public string Desc;
		public int Act;

		public TrapInfo(string id, string name, string desc, int act)
		{
			this.ID = id;
			this.Name = name;
			this.Desc = desc;
			this.Act = act;
		}

		public void Dispose()
		{
			// Clears the strings but leaves Act unchanged.
			this.ID = null;
			this.Name = null;
			this.Desc = null;
		}
	}

	public class TrapDictionary
	{
		private List<TrapItemPair> _List;

		public TrapDictionary()
		{
			this._List = new List<TrapItemPair>();
		}

		/// <summary>
		/// Points are matched with DPoint's == operator, and adding a point already present throws.
		/// </summary>
		public void Add(DPoint point, TrapItem item)
		{
			for (int i = 0; i < this._List.Count; i++)
			{
				TrapItemPair pair = this._List[i];
				if (pair.Point == point)
				{
					throw new System.Exception("TrapDictionary Add already" + point);
				}
			}
			this._List.Add(new TrapItemPair(point, item));
		}

		/// <summary>
		/// Removes only the first matching pair; a point that is not present is ignored.
		/// </summary>
		public void Remove(DPoint point)
		{
			for (int i = 0; i < this._List.Count; i++)
			{
				TrapItemPair pair = this._List[i];
				if (pair.Point == point)
				{
					this._List.Remove(pair);
					break;
				}
			}
		}

		public void Clear()
		{
			this._List.Clear();
		}

		public TrapItem this[DPoint point]
		{
			get
			{
				for (int i = 0; i < this._List.Count; i++)
				{
					TrapItemPair pair = this._List[i];
					if (pair.Point == point)
					{
						return pair.Item;
					}
				}
				// Returns null when no item is stored at the point.
				return null;
			}
		}
		public TrapItem this[int index]
		{
			get
			{
				// Indexes in insertion order; an index out of range throws
				// ArgumentOutOfRangeException.
				return this._List[index].Item;
			}
		}

		/// <summary>
		/// Calls each item's OnGUI in insertion order.
		/// </summary>
		public void OnGUI()
		{
			for (int i = 0; i < this._List.Count; i++)
			{
				TrapItemPair pair = this._List[i];
				pair.Item.OnGUI();
			}
		}

		public int Count
		{
			get
			{
				return this._List.Count;
			}
		}

		public void Dispose()
		{
			// Empties the list without disposing the items, and the dictionary cannot be used
			// after this.
			this._List.Clear();
			this._List = null;
		}
	}

	class TrapItemPair
	{
		public DPoint Point;
		public TrapItem Item;
		public TrapItemPair(DPoint point, TrapItem item)
		{
			this.Point = point;
			this.Item = item;
		}
	}
}
