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
		/// <summary>
		/// Time is how long until it appears, Delay how long until it disappears.
		/// </summary>
		public float Time; /// <summary> 出現するまでの時間 </summary>
		public float Delay; /// <summary> 消えるまでの時間 </summary>
	}
}
