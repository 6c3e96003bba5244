using System.Collections.Generic;
using OBTANEX.Explore;

namespace OBTANEX.Lib
{
	/// <summary>
	/// Shortest routes over the walkable cells (bit 0x01 of the map, [y, x]) of a floor, around
	/// the units of the floor as they stand when asked.
	/// </summary>
	public class AStar
	{
		private const int WALKABLE = 0x01;

		private Dictionary<string, DisplayObject> _Chrs;
		private int[,] _Map;

		public AStar(Dictionary<string, DisplayObject> chrs, int[,] mapdata)
		{
			_Chrs = chrs;
			_Map = mapdata;
		}

		public void clean()
		{
			_Chrs = null;
			_Map = null;
		}

		/// <summary>
		/// The steps from one cell to another, the start left out, or null when there is no route
		/// of at most maxLen steps. Walls block unless thruWall; characters other than at the goal
		/// block unless thruUnit; traps of another force block unless thruTrap.
		/// </summary>
		public List<DPoint> GetRoutePath(DPoint from, DPoint to, AG04Lib.Force force, bool thruUnit, bool thruTrap, bool thruWall, int maxLen)
		{
			HashSet<string> blocked = new HashSet<string>();
			foreach (DisplayObject d in _Chrs.Values)
			{
				if (d.pos == null || d.pos == to)
				{
					continue;
				}
				if ((d is Chr && !thruUnit) || (d is Trap && !thruTrap && d.force != force))
				{
					blocked.Add(d.pos.ToString());
				}
			}

			Dictionary<string, DPoint> cameFrom = new Dictionary<string, DPoint>();
			Dictionary<string, int> cost = new Dictionary<string, int>();
			List<DPoint> open = new List<DPoint>();
			cost[from.ToString()] = 0;
			open.Add(from);
			while (open.Count > 0)
			{
				// The open cell with the least cost plus remaining distance.
				int best = 0;
				for (int i = 1; i < open.Count; i++)
				{
					if (cost[open[i].ToString()] + DPoint.GridLength(open[i], to) < cost[open[best].ToString()] + DPoint.GridLength(open[best], to))
					{
						best = i;
					}
				}
				DPoint cur = open[best];
				open.RemoveAt(best);
				if (cur == to)
				{
					List<DPoint> route = new List<DPoint>();
					for (DPoint p = cur; p != from; p = cameFrom[p.ToString()])
					{
						route.Insert(0, p);
					}
					return route;
				}
				int c = cost[cur.ToString()] + 1;
				if (c > maxLen)
				{
					continue;
				}
				foreach (DPoint step in new DPoint[] { DPoint.Back, DPoint.Right, DPoint.Forward, DPoint.Left })
				{
					DPoint next = cur + step;
					string key = next.ToString();
					if (!_IsPassable(next, thruWall) || blocked.Contains(key))
					{
						continue;
					}
					if (cost.ContainsKey(key) && cost[key] <= c)
					{
						continue;
					}
					cost[key] = c;
					cameFrom[key] = cur;
					open.Add(next);
				}
			}
			return null;
		}

		private bool _IsPassable(DPoint p, bool thruWall)
		{
			if (p.Y < 0 || p.X < 0 || p.Y >= _Map.GetLength(0) || p.X >= _Map.GetLength(1))
			{
				return false;
			}
			return thruWall || (_Map[p.Y, p.X] & WALKABLE) != 0;
		}
	}
}
