/*
 * Checks three library helpers on small hand-built inputs: CSV parsing into ints, A* routing on a
 * grid, and how a trap's relative area turns with facing and is cut by the map. Each test builds
 * its own map array, indexed [y, x], where 1 is floor and 0 is wall.
 */
using System.Collections.Generic;
using OBTANEX;
using OBTANEX.Explore;
using OBTANEX.Lib;
using Xunit;

public class LibTests
{
	[Fact]
	public void ParseCSVRejectsABadFieldOrCount()
	{
		// The separator is a parameter, so "+" splits just like ",".
		Assert.Equal(new[] { 1, 0, 2, 0 }, AG04Lib.parseCSV("1,0,2,0", ",", 4));
		Assert.Equal(new[] { 3, 2 }, AG04Lib.parseCSV("3+2", "+", 2));
		// One non-numeric field nulls the whole result rather than being skipped.
		Assert.Null(AG04Lib.parseCSV("1,x,2,0", ",", 4));
		// Three fields where four are asked for also give null.
		Assert.Null(AG04Lib.parseCSV("1,0,2", ",", 4));
	}

	[Fact]
	public void AStarRoutesAroundAWall()
	{
		// A 5x5 floor with a wall across x=2 except at y=4.
		int[,] map = new int[5, 5];
		for (int y = 0; y < 5; y++)
			for (int x = 0; x < 5; x++)
				map[y, x] = (x == 2 && y < 4) ? 0 : 1;
		// No display objects are passed, so only the map grid shapes the route.
		AStar astar = new AStar(new Dictionary<string, DisplayObject>(), map);

		List<DPoint> route = astar.GetRoutePath(new DPoint(0, 0), new DPoint(4, 0), AG04Lib.Force.enemy, true, true, false, 20);

		// The detour is 2 right and 4 down to the gap at (2,4), then 2 right and 4 up, which is 12
		// moves; 12 cells with the goal last means the start cell is not in the list.
		Assert.Equal(12, route.Count);
		Assert.Equal(new DPoint(4, 0), route[route.Count - 1]);
		Assert.Contains(new DPoint(2, 4), route);
		Assert.DoesNotContain(route, p => map[p.Y, p.X] == 0);
		// The 12-step detour is allowed with a last argument of 20, but 5 gives no route at all.
		Assert.Null(astar.GetRoutePath(new DPoint(0, 0), new DPoint(4, 0), AG04Lib.Force.enemy, true, true, false, 5));
	}

	[Fact]
	public void ATrapAreaTurnsWithItsDirection()
	{
		Hash target = new Hash();
		target["area"] = "0,1 0,2";
		// Offsets are "x,y" pairs separated by spaces, with y pointing the way the trap faces.
		AreaInfo area = AreaInfo.read(target, true, false);
		int[,] map = new int[9, 9];
		for (int y = 0; y < 9; y++)
			for (int x = 0; x < 9; x++)
				map[y, x] = 1;
		DPoint at = new DPoint(4, 4);

		Assert.Equal(new[] { new DPoint(4, 5), new DPoint(4, 6) }, area.getArea(at, AG04Lib.Dir.Down, true, true, map));
		Assert.Equal(new[] { new DPoint(4, 3), new DPoint(4, 2) }, area.getArea(at, AG04Lib.Dir.Up, true, true, map));
		Assert.Equal(new[] { new DPoint(5, 4), new DPoint(6, 4) }, area.getArea(at, AG04Lib.Dir.Right, true, true, map));
		Assert.Equal(new[] { new DPoint(3, 4), new DPoint(2, 4) }, area.getArea(at, AG04Lib.Dir.Left, true, true, map));

		// A wall in front cuts the area with the map data.
		map[5, 4] = 0;
		// Blocking (4,5) empties the whole area, so (4,6) behind the wall is dropped as well.
		Assert.Empty(area.getArea(at, AG04Lib.Dir.Down, true, true, map));
	}
}
