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
}
