namespace OBTANEX.Explore.Maze
{
	/// <summary>A rectangle of floor cells of a room.</summary>
	public class MazeRoomRect
	{
		public int x;
		public int y;
		public int width;
		public int height;

		public MazeRoomRect(int x, int y, int width, int height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}
}
