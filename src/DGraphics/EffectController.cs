using System.Collections.Generic;

using OBTANEX.Explore;
using OBTANEX.DGraphics.Queue.Effect;

namespace OBTANEX.DGraphics
{
	public static class EffectController
	{
		public static void Init() { }
		public static bool Register() { return false; }
		public static List<EffectQueue> GetQueues(EfxQueue queue) { return new List<EffectQueue>(); }
		public static void Dispose() { }
	}
}
