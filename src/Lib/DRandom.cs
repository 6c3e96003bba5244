using System;

namespace OBTANEX.Lib
{
	/// <summary>
	/// The game's seeded random sequence: a seed and the number of draws made bring it back.
	/// </summary>
	public static class DRandom
	{
		private static Random _Random = new Random(0);

		/// <summary>min to max-1; min when the range is empty.</summary>
		public static int Range(int min, int max)
		{
			int v = _Random.Next();
			if (max <= min)
			{
				return min;
			}
			return min + v % (max - min);
		}

		/// <summary>Starts the sequence of the seed again and draws callnum times.</summary>
		public static void RandomSeed(float seed, int callnum)
		{
			_Random = new Random(BitConverter.SingleToInt32Bits(seed));
			for (int i = 0; i < callnum; i++)
			{
				Range(0, 1);
			}
		}
	}
}
