using OBTANEX.Lib;
using System.Collections.Generic;
using UnityEngine;

namespace OBTANEX.Explore
{
	/// <summary>
	/// Cell attribute codes for area data; the values must match the map data they are compared
	/// against.
	/// </summary>
	public struct AttrCode{
		public const int START = 0;
		public const int GOAL = 1;
		public const int WALL = 2;
		public const int EMPTY = 3;
	}
	
	/// <summary>
	/// 範囲情報を扱うIF
	/// </summary>
	interface IAreaInfo
	{
		/// <summary>
		/// 自身の位置、方向に基づいたマス座標を取得する
		/// </summary>
		List<DPoint> getArea();
		/// <summary>
		/// 指定した位置、方向に基づいたマス座標を取得する
		/// </summary>
		List<DPoint> getArea(DPoint _pos, AG04Lib.Dir _dir, bool useMapData, bool useAstar, int[,] mdata = null);
		/// <summary>
		/// Stores the area for the given position and direction; mdata is optional map data used
		/// when useMapData is set.
		/// </summary>
		void setArea(DPoint _pos, AG04Lib.Dir _dir, bool useMapData, bool useAstar, int[,] mdata = null);
	}

	/// <summary>
	/// A trap's cells relative to its position, for a trap facing Down (+Y), turned with its facing
	/// unless turn=fix. The target section holds "area" (and optionally "earea" for the cells where
	/// it acts) as cells "x,y" separated by spaces, e.g. "area=0,0 0,1".
	/// </summary>
	public class AreaInfo : IAreaInfo
	{
		private List<DPoint> _Offsets;
		private AG04Lib.DirUnit _Turn;
		private List<DPoint> _Area = new List<DPoint>();

		/// <summary>Null when the section has no valid cell list.</summary>
		public static AreaInfo read(Hash src, bool isTrap, bool isExecArea)
		{
			string cells = src[isExecArea ? "earea" : "area"] as string;
			if (cells == null)
			{
				return null;
			}
			AreaInfo ai = new AreaInfo();
			ai._Offsets = new List<DPoint>();
			foreach (string c in cells.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
			{
				int[] xy = AG04Lib.parseCSV(c, ",", 2);
				if (xy == null)
				{
					return null;
				}
				ai._Offsets.Add(new DPoint(xy[0], xy[1]));
			}
			if (src.ContainsKey("turn"))
			{
				ai._Turn = readTurnDir(src["turn"] as string, isTrap);
			}
			return ai;
		}

		/// <summary>"fix" keeps the area as written; anything else turns it with the facing.</summary>
		public static AG04Lib.DirUnit readTurnDir(string src, bool isTrap)
		{
			return src == "fix" ? AG04Lib.DirUnit.fix : AG04Lib.DirUnit.dir;
		}

		/// <summary>The cells at distance d (by DPoint.GridLength), or with upTo all cells up to d,
		/// nearest first.</summary>
		public static List<DPoint> getDistArea(int d, DPoint center, bool upTo = false)
		{
			List<DPoint> area = new List<DPoint>();
			for (int r = upTo ? 0 : d; r <= d; r++)
			{
				for (int x = -r; x <= r; x++)
				{
					int y = r - System.Math.Abs(x);
					area.Add(new DPoint(center.X + x, center.Y + y));
					if (y != 0)
					{
						area.Add(new DPoint(center.X + x, center.Y - y));
					}
				}
			}
			return area;
		}

		/// <summary>The offsets within radius r of (0,0).</summary>
		public static List<DPoint> getCircleArea(int r)
		{
			return getCircleArea(r, new DPoint(0, 0));
		}

		public static List<DPoint> getCircleArea(int r, DPoint center)
		{
			List<DPoint> area = new List<DPoint>();
			for (int y = -r; y <= r; y++)
			{
				for (int x = -r; x <= r; x++)
				{
					if (x * x + y * y <= r * r)
					{
						area.Add(new DPoint(center.X + x, center.Y + y));
					}
				}
			}
			return area;
		}

		public AreaInfo clone()
		{
			AreaInfo ai = new AreaInfo();
			ai._Offsets = _Offsets;
			ai._Turn = _Turn;
			return ai;
		}

		public void clean(bool clearDBInstance)
		{
			if (clearDBInstance && _Offsets != null)
			{
				_Offsets.Clear();
			}
			_Offsets = null;
			_Area.Clear();
		}

		public List<DPoint> getArea()
		{
			return _Area;
		}

		/// <summary>
		/// The cells for a position and facing. With useMapData only walkable cells of the map
		/// (mdata, else the floor's) are kept; with useAstar only those seen from the position in a
		/// straight line over walkable cells.
		/// </summary>
		public List<DPoint> getArea(DPoint _pos, AG04Lib.Dir _dir, bool useMapData, bool useAstar, int[,] mdata = null)
		{
			int[,] map = mdata ?? ExploreDataManager.mapdata;
			List<DPoint> area = new List<DPoint>();
			foreach (DPoint o in _Offsets)
			{
				DPoint p = _pos + _Turned(o, _Turn == AG04Lib.DirUnit.fix ? AG04Lib.Dir.Down : _dir);
				if (useMapData && (p.Y < 0 || p.X < 0 || p.Y >= map.GetLength(0) || p.X >= map.GetLength(1) || (map[p.Y, p.X] & 0x01) == 0))
				{
					continue;
				}
				if (useAstar && !AG04Lib.isReachable(_pos, p, map, null, 1))
				{
					continue;
				}
				area.Add(p);
			}
			return area;
		}

		public void setArea(DPoint _pos, AG04Lib.Dir _dir, bool useMapData, bool useAstar, int[,] mdata = null)
		{
			_Area = getArea(_pos, _dir, useMapData, useAstar, mdata);
		}

		// Down is the facing the offsets are written for; the others turn them as the model turns.
		private static DPoint _Turned(DPoint o, AG04Lib.Dir dir)
		{
			switch (dir)
			{
				case AG04Lib.Dir.Right: return new DPoint(o.Y, -o.X);
				case AG04Lib.Dir.Up: return new DPoint(-o.X, -o.Y);
				case AG04Lib.Dir.Left: return new DPoint(-o.Y, o.X);
				default: return new DPoint(o.X, o.Y);
			}
		}
	}
}
