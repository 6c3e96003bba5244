/*
 * Two plain value structs: a trail's width and offset, and its two timings.
 */
using UnityEngine;

namespace OBTANEX.Data
{
	public struct TrailWeaponInfo
	{
		public float Width;
		public float Offset;
	}

	public struct TrailMotionInfo
	{
		public float Time; // 出現するまでの時間
		public float Delay; // 消えるまでの時間
	}
}
