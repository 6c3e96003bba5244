using System;
using System.Collections.Generic;
using System.Text;
using OBTANEX.Lib;

namespace OBTANEX.Explore.Maze
{
	/// <summary>
	/// A floor of rooms and corridors: MapData [y, x] with bit 0x01 walkable and 0x80 down stairs,
	/// rooms 1..RoomCount with their rects, and ActiveGrid, the cells the player has seen.
	/// Saved inside the snapshot's map element as: "stair=X,Y" (left out when the floor has none);
	/// element grid, one line per row of comma-separated cell values; element active, one line
	/// per row of 0/1; element room, one line per rect "id,x,y,width,height", main rect first.
	/// </summary>
	public class MazeElement
	{
		private const int WALKABLE = 0x01;
		private const int STAIRS = 0x80;
		private const int PLACE_TRIES = 100;

		public int[,] MapData;
		public bool[,] ActiveGrid;
		public DPoint StairPos;
		public int RoomCount;
		public Dictionary<int, List<MazeRoomRect>> RoomDB = new Dictionary<int, List<MazeRoomRect>>();
		public int Width { get { return MapData.GetLength(1); } }
		public int Height { get { return MapData.GetLength(0); } }

		// Room id of each cell [y, x], 0 outside rooms.
		private int[,] _RoomGrid;

		/// <summary>
		/// Builds a new floor from DRandom. Each room is 3 to roomWUse by 3 to roomHUse cells, inside
		/// a one-cell border and a wall apart from the others; a room that finds no place is left
		/// out. roomW and roomH are not used. The last floor (floor >= maxFloor) has no stairs.
		/// </summary>
		public void Refresh(int rooms, int mapW, int mapH, int roomW, int roomH, int roomWUse, int roomHUse, int maxFloor, int floor)
		{
			MapData = new int[mapH, mapW];
			ActiveGrid = new bool[mapH, mapW];
			_RoomGrid = new int[mapH, mapW];
			RoomDB.Clear();
			RoomCount = 0;

			for (int i = 0; i < rooms; i++)
			{
				int w = Math.Min(DRandom.Range(3, roomWUse + 1), mapW - 2);
				int h = Math.Min(DRandom.Range(3, roomHUse + 1), mapH - 2);
				for (int t = 0; t < PLACE_TRIES; t++)
				{
					int x = DRandom.Range(1, mapW - w);
					int y = DRandom.Range(1, mapH - h);
					if (_IsFree(x - 1, y - 1, w + 2, h + 2))
					{
						RoomCount++;
						_AddRect(RoomCount, new MazeRoomRect(x, y, w, h));
						for (int yy = y; yy < y + h; yy++)
						{
							for (int xx = x; xx < x + w; xx++)
							{
								MapData[yy, xx] |= WALKABLE;
							}
						}
						break;
					}
				}
			}

			// Each room is joined to the nearest room made before it, so all rooms are connected.
			for (int id = 2; id <= RoomCount; id++)
			{
				MazeRoomRect a = RoomDB[id][0];
				MazeRoomRect near = null;
				int best = int.MaxValue;
				for (int j = 1; j < id; j++)
				{
					MazeRoomRect b = RoomDB[j][0];
					int d = Math.Abs((a.x + a.width / 2) - (b.x + b.width / 2)) + Math.Abs((a.y + a.height / 2) - (b.y + b.height / 2));
					if (d < best)
					{
						best = d;
						near = b;
					}
				}
				int x0 = a.x + DRandom.Range(0, a.width);
				int y0 = a.y + DRandom.Range(0, a.height);
				int x1 = near.x + DRandom.Range(0, near.width);
				int y1 = near.y + DRandom.Range(0, near.height);
				_Dig(x0, y0, x1, y1, DRandom.Range(0, 2) == 0);
			}

			StairPos = DPoint.getNull();
			if (floor < maxFloor && RoomCount > 0)
			{
				MazeRoomRect r = RoomDB[DRandom.Range(1, RoomCount + 1)][0];
				StairPos = new DPoint(r.x + DRandom.Range(0, r.width), r.y + DRandom.Range(0, r.height));
				MapData[StairPos.Y, StairPos.X] |= STAIRS;
			}
		}

		public void ReadHash(Hash map)
		{
			string[] grid = map["grid"] as string[];
			int h = grid.Length;
			int w = grid[0].Split(',').Length;
			MapData = new int[h, w];
			for (int y = 0; y < h; y++)
			{
				string[] cells = grid[y].Split(',');
				for (int x = 0; x < w; x++)
				{
					MapData[y, x] = int.Parse(cells[x]);
				}
			}

			ActiveGrid = new bool[h, w];
			string[] active = map["active"] as string[];
			if (active != null)
			{
				for (int y = 0; y < h; y++)
				{
					for (int x = 0; x < w; x++)
					{
						ActiveGrid[y, x] = active[y][x] == '1';
					}
				}
			}

			_RoomGrid = new int[h, w];
			RoomDB.Clear();
			string[] rooms = map["room"] as string[];
			if (rooms != null)
			{
				foreach (string line in rooms)
				{
					string[] v = line.Split(',');
					_AddRect(int.Parse(v[0]), new MazeRoomRect(int.Parse(v[1]), int.Parse(v[2]), int.Parse(v[3]), int.Parse(v[4])));
				}
			}
			RoomCount = RoomDB.Count;

			StairPos = DPoint.getNull();
			if (map.ContainsKey("stair"))
			{
				string[] s = (map["stair"] as string).Split(',');
				StairPos = new DPoint(int.Parse(s[0]), int.Parse(s[1]));
			}
		}

		/// <summary>The lines that go inside the snapshot's map element, read back by ReadHash.</summary>
		public string ToHashString()
		{
			StringBuilder sb = new StringBuilder();
			if (!StairPos.isNull())
			{
				sb.Append("\t\tstair=" + StairPos.ToString() + "\n");
			}
			sb.Append("\t\t<grid>\n");
			for (int y = 0; y < Height; y++)
			{
				sb.Append("\t\t\t");
				for (int x = 0; x < Width; x++)
				{
					if (x > 0)
					{
						sb.Append(',');
					}
					sb.Append(MapData[y, x]);
				}
				sb.Append('\n');
			}
			sb.Append("\t\t</grid>\n");
			sb.Append("\t\t<active>\n");
			for (int y = 0; y < Height; y++)
			{
				sb.Append("\t\t\t");
				for (int x = 0; x < Width; x++)
				{
					sb.Append(ActiveGrid[y, x] ? '1' : '0');
				}
				sb.Append('\n');
			}
			sb.Append("\t\t</active>\n");
			sb.Append("\t\t<room>\n");
			for (int id = 1; id <= RoomCount; id++)
			{
				foreach (MazeRoomRect r in RoomDB[id])
				{
					sb.Append("\t\t\t" + id + "," + r.x + "," + r.y + "," + r.width + "," + r.height + "\n");
				}
			}
			sb.Append("\t\t</room>\n");
			return sb.ToString();
		}

		public void Dispose()
		{
			MapData = null;
			ActiveGrid = null;
			_RoomGrid = null;
			RoomDB.Clear();
			RoomCount = 0;
		}

		public int GetRoomID(int x, int y)
		{
			if (x < 0 || y < 0 || x >= Width || y >= Height)
			{
				return 0;
			}
			return _RoomGrid[y, x];
		}

		/// <summary>A walkable cell outside every room.</summary>
		public bool GetPassagesGrid(int x, int y)
		{
			return GetMoveGridFlag(x, y) && GetRoomID(x, y) == 0;
		}

		public bool GetMoveGridFlag(int x, int y)
		{
			if (x < 0 || y < 0 || x >= Width || y >= Height)
			{
				return false;
			}
			return (MapData[y, x] & WALKABLE) != 0;
		}

		/// <summary>
		/// A walkable cell whose only walls beside it are pillars: wall cells with no wall beside
		/// them, which meet other walls only at their corners (an X). A wall trap has nothing to
		/// hang on there.
		/// </summary>
		public bool GetPoleGridFlag(int x, int y)
		{
			if (!GetMoveGridFlag(x, y))
			{
				return false;
			}
			bool pole = false;
			int[] dx = { 1, -1, 0, 0 };
			int[] dy = { 0, 0, 1, -1 };
			for (int i = 0; i < 4; i++)
			{
				int nx = x + dx[i];
				int ny = y + dy[i];
				if (GetMoveGridFlag(nx, ny))
				{
					continue;
				}
				if (nx < 0 || ny < 0 || nx >= Width || ny >= Height)
				{
					return false;
				}
				for (int j = 0; j < 4; j++)
				{
					if (!GetMoveGridFlag(nx + dx[j], ny + dy[j]))
					{
						return false;
					}
				}
				pole = true;
			}
			return pole;
		}

		private bool _IsFree(int x, int y, int w, int h)
		{
			for (int yy = y; yy < y + h; yy++)
			{
				for (int xx = x; xx < x + w; xx++)
				{
					if (_RoomGrid[yy, xx] != 0)
					{
						return false;
					}
				}
			}
			return true;
		}

		private void _AddRect(int id, MazeRoomRect r)
		{
			if (!RoomDB.ContainsKey(id))
			{
				RoomDB.Add(id, new List<MazeRoomRect>());
			}
			RoomDB[id].Add(r);
			for (int y = r.y; y < r.y + r.height; y++)
			{
				for (int x = r.x; x < r.x + r.width; x++)
				{
					_RoomGrid[y, x] = id;
				}
			}
		}

		// An L-shaped corridor, along x first or along y first.
		private void _Dig(int x0, int y0, int x1, int y1, bool xFirst)
		{
			int x = x0;
			int y = y0;
			MapData[y, x] |= WALKABLE;
			while (xFirst && x != x1)
			{
				x += Math.Sign(x1 - x);
				MapData[y, x] |= WALKABLE;
			}
			while (y != y1)
			{
				y += Math.Sign(y1 - y);
				MapData[y, x] |= WALKABLE;
			}
			while (x != x1)
			{
				x += Math.Sign(x1 - x);
				MapData[y, x] |= WALKABLE;
			}
		}
	}
}
