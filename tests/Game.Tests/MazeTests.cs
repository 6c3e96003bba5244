/*
 * Generates seeded maze floors and checks three things: that every room is connected, that a floor
 * reads back equal after being saved, and that the map reveals a whole room. _NewFloor seeds
 * DRandom before Refresh, so each layout follows from its seed and floor number. Each test builds
 * its own floor.
 */
using System.Collections.Generic;
using System.Xml;
using OBTANEX;
using OBTANEX.DGraphics;
using OBTANEX.Explore.Maze;
using OBTANEX.Lib;
using Xunit;

namespace Game.Tests
{
	public class MazeTests
	{
		// A floor as ExploreDataManager.initMap asks for it: 20x20, rooms up to 5x4.
		static MazeElement _NewFloor(int seed, int floor)
		{
			// Seeding comes first so that Refresh starts building from a known random state.
			DRandom.RandomSeed(seed, 0);
			MazeElement maze = new MazeElement();
			maze.Refresh(5, 20, 20, 3, 3, 5, 4, 3, floor);
			return maze;
		}

		[Fact]
		public void EveryRoomIsReachableAndStairsAreWalkable()
		{
			for (int seed = 1; seed <= 20; seed++)
			{
				MazeElement maze = _NewFloor(seed, 1);
				// Room IDs start at 1, and RoomDB[id][0] holds the room's rectangle; the flood
				// starts at its top-left cell.
				MazeRoomRect start = maze.RoomDB[1][0];

				// Walk the walkable cells from the start room.
				bool[,] seen = new bool[maze.Height, maze.Width];
				Queue<DPoint> open = new Queue<DPoint>();
				open.Enqueue(new DPoint(start.x, start.y));
				seen[start.y, start.x] = true;
				// Breadth-first flood over the cells GetMoveGridFlag marks walkable; seen keeps
				// each cell from being queued twice.
				while (open.Count > 0)
				{
					DPoint p = open.Dequeue();
					foreach (DPoint d in new[] { DPoint.Left, DPoint.Right, DPoint.Forward, DPoint.Back })
					{
						DPoint n = p + d;
						if (maze.GetMoveGridFlag(n.X, n.Y) && !seen[n.Y, n.X])
						{
							seen[n.Y, n.X] = true;
							open.Enqueue(n);
						}
					}
				}

				// Every cell of every room must have been reached and must report its own room ID.
				Assert.True(maze.RoomCount >= 2);
				for (int id = 1; id <= maze.RoomCount; id++)
				{
					MazeRoomRect r = maze.RoomDB[id][0];
					for (int y = r.y; y < r.y + r.height; y++)
					{
						for (int x = r.x; x < r.x + r.width; x++)
						{
							Assert.True(seen[y, x]);
							Assert.Equal(id, maze.GetRoomID(x, y));
						}
					}
				}
				Assert.True(maze.GetMoveGridFlag(maze.StairPos.X, maze.StairPos.Y));
				// The stair cell must also have bit 0x80 set in MapData.
				Assert.Equal(0x80, maze.MapData[maze.StairPos.Y, maze.StairPos.X] & 0x80);
			}
		}

		[Fact]
		public void SavedFloorReadsBackEqual()
		{
			MazeElement maze = _NewFloor(7, 2);
			// Two marked cells give ActiveGrid something to carry through the save.
			maze.ActiveGrid[3, 4] = true;
			maze.ActiveGrid[10, 12] = true;

			// As ExploreDataManager.getSnapshotString writes it and GameScreen reads it back.
			XmlDocument doc = new XmlDocument();
			// ToHashString yields the inner XML of the map element, so it is wrapped in data and
			// map before Hash parsing.
			doc.LoadXml("<data>\n\t<map>\n" + maze.ToHashString() + "\n</map>\n</data>\n");
			Hash data = Hash.xmlToHash(doc)["data"] as Hash;
			MazeElement loaded = new MazeElement();
			loaded.ReadHash(data["map"] as Hash);

			Assert.Equal(maze.MapData, loaded.MapData);
			Assert.Equal(maze.ActiveGrid, loaded.ActiveGrid);
			Assert.Equal(maze.StairPos, loaded.StairPos);
			Assert.Equal(maze.RoomCount, loaded.RoomCount);
			for (int id = 1; id <= maze.RoomCount; id++)
			{
				MazeRoomRect a = maze.RoomDB[id][0];
				MazeRoomRect b = loaded.RoomDB[id][0];
				// The room count and each room's first rectangle are compared.
				Assert.Equal(maze.RoomDB[id].Count, loaded.RoomDB[id].Count);
				Assert.Equal(new[] { a.x, a.y, a.width, a.height }, new[] { b.x, b.y, b.width, b.height });
			}
		}

		[Fact]
		public void ShowRevealsTheWholeRoom()
		{
			UnityEngine.Host.Reset();
			MazeElement maze = _NewFloor(3, 1);
			MapController map = new MapController();
			map.Init(maze, "1");

			MazeRoomRect r = maze.RoomDB[2][0];
			// Showing from the centre cell of room 2 must list every cell of that room's
			// rectangle.
			List<DPoint> shown = map.Show(r.x + r.width / 2, r.y + r.height / 2);
			for (int y = r.y; y < r.y + r.height; y++)
			{
				for (int x = r.x; x < r.x + r.width; x++)
				{
					Assert.Contains(new DPoint(x, y), shown);
				}
			}
			// Reset releases the controller so later tests start from a clean map.
			map.Reset();
		}
	}
}
