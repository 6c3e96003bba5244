using System.Collections.Generic;
using OBTANEX.Lib;

namespace OBTANEX.Explore.Maze
{
	public class MazeElement
	{
		public int[,] MapData;
		public bool[,] ActiveGrid;
		public DPoint StairPos;
		public int RoomCount;
		public Dictionary<int, List<MazeRoomRect>> RoomDB = new Dictionary<int, List<MazeRoomRect>>();
		public int Width { get { return MapData.GetLength(1); } }
		public int Height { get { return MapData.GetLength(0); } }
		public void Refresh(int rooms, int mapW, int mapH, int roomW, int roomH, int roomWUse, int roomHUse, int maxFloor, int floor) { throw new System.NotImplementedException(); }
		public void ReadHash(Hash map) { throw new System.NotImplementedException(); }
		public string ToHashString() { throw new System.NotImplementedException(); }
		public void Dispose() { }
		public int GetRoomID(int x, int y) { throw new System.NotImplementedException(); }
		public bool GetPassagesGrid(int x, int y) { throw new System.NotImplementedException(); }
		public bool GetMoveGridFlag(int x, int y) { throw new System.NotImplementedException(); }
		public bool GetPoleGridFlag(int x, int y) { throw new System.NotImplementedException(); }
	}
}
