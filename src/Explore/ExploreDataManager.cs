/*
 * Holds the state of one exploration floor: a grid of tile bit flags in the static mapdata, every
 * placed object keyed by UID in chrs, and per-tile lookups (unitMap and trapMap) keyed by
 * DPoint.ToString(). initFloor either restores a saved floor through readInstance or builds a new
 * one: initMap fills mapdata, an AStar is made over chrs and mapdata, difficulty grows, and then
 * the player, enemies and items are placed through locateUnits, tryLocateUnit and the isPutable
 * checks. addDisplayObject and removeDisplayObject keep chrs and unitMap in step.
 * getSnapshotString writes the state that readInstance reads back. read and readAdvData must run
 * before initFloor, because it dereferences sce and player.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using OBTANEX.Lib;
using OBTANEX.Screens;
using OBTANEX.Data;

using OBTANEX.Explore;
using OBTANEX.Explore.Maze;
using System.Diagnostics;

namespace OBTANEX.Explore
{
	/// <summary>
	/// getName and getDescription pick between the JP and EN fields below using AG04Lib.langJP.
	/// </summary>
	public class ExploreDataManager : IMultiLangMessage
	{
		#region [constant values]
		private const string LABEL = "ExploreDataManager";
		#endregion
		#region [MultiLangMessage(temporary)]
		public string nameJP = string.Empty;
		public string nameEN = string.Empty;
		public string descJP = string.Empty;
		public string descEN = string.Empty;
		#endregion
		#region [public variables]
		/// <summary>
		/// Only getUID changes this counter, and it only ever increments it; it gives the numeric
		/// part of every generated UID.
		/// </summary>
		private int uidCounter = 0;
		/// <summary>
		/// Set from rndObj in the constructor and overwritten by readAdvData when the advdata
		/// resource has a "seed" entry; that value is then passed to DRandom.RandomSeed.
		/// </summary>
		private static float seed = 0.0f;
		
		private GameManager gm;
		/// <summary>
		/// Created in the constructor, rebuilt by initMap through Refresh or restored by
		/// readInstance through ReadHash, and disposed and nulled by cleanScenario.
		/// </summary>
		public MazeElement maze = null;
		public Chr player;
		public Scenario sce;
		/// <summary>
		/// Keys carry a one-letter kind prefix from getUID ("c", "t", "i" or "u"), which
		/// readInstance uses to choose how to rebuild each saved entry.
		/// </summary>
		public Dictionary<string, DisplayObject> chrs = new Dictionary<string, DisplayObject>();//list of all objects

		public int fnum = 1;//current floor number
		public int difficulty = 100;//current difficulty

		private string maptex;
		/// <summary>
		/// Indexed as [y, x]: GetLength(0) is the height and GetLength(1) the width. Bit 0x01 must
		/// be set for any unit to stand on a tile, and bit 0x80 blocks every unit type except None.
		/// </summary>
		public static int[,] mapdata;
		public static Rect maprect;
		
		/// <summary>
		/// A tile's list stays in the dictionary even after it becomes empty, so callers check
		/// Count as well as ContainsKey.
		/// </summary>
		public Dictionary<string, List<DisplayObject>> unitMap = new Dictionary<string, List<DisplayObject>>();//internal unit data(don't use on script const data)
		/// <summary>
		/// A trap is listed under every tile of its getArea() result, not only under its own pos.
		/// </summary>
		public Dictionary<string, List<Trap>> trapMap = new Dictionary<string, List<Trap>>();//internal trap area data(don't use on script const data)
		
		/// <summary>
		/// getTimeString reads this as a count of seconds.
		/// </summary>
		public int turn = 0;//current times of attempts

		public bool IsTargetFound = false;//flag(for Boss PC)
		/// <summary>
		/// These three counters map an id to a count. getSnapshotString writes each as "id:count"
		/// pairs, and readInstance parses them back; collectItems is stored under the key
		/// "correct".
		/// </summary>
		public Dictionary<string, int> defeatChrs = new Dictionary<string, int>();
		public Dictionary<string, int> captureChrs = new Dictionary<string, int>();
		public Dictionary<string, int> collectItems = new Dictionary<string, int>();

		/// <summary>
		/// In this class it only draws the initial seed in the constructor; rnd draws through
		/// DRandom instead.
		/// </summary>
		public static System.Random rndObj;
		#endregion


		/// <summary>
		/// The maze is created here, but mapdata stays unset until initFloor or readInstance fills
		/// it, so contains and isPutable cannot run before then.
		/// </summary>
		public ExploreDataManager(GameManager _gm)
		{
			this.gm = _gm;
			maze = new MazeElement();
			rndObj = new System.Random();
			seed = (float)rndObj.NextDouble();
		}

		#region[public const data]
		/// <summary>
		/// The four kind prefixes getUID puts before the ten-digit number, e.g. "t0000000012" for a
		/// trap.
		/// </summary>
		private static string UIDHEAD_CHR = "c";
		private static string UIDHEAD_TRAP = "t";
		private static string UIDHEAD_ITEM = "i";
		private static string UIDHEAD_OBJ = "u";
		#endregion

		#region[debug methods]
		/// <summary>
		/// Calls to a Conditional method are compiled only when one of the named symbols is
		/// defined; on other builds the calls and their argument expressions are dropped.
		/// </summary>
		[Conditional("UNITY_EDITOR"), Conditional("UNITY_STANDALONE_WIN")]
		private static void error(string msg)
		{
		}

		private static string _tracemsg = string.Empty;
		[Conditional("UNITY_STANDALONE_WIN"), Conditional("UNITY_EDITOR")]
		private static void trace(string msg, bool addLine = true, bool dispConsole = false)
		{
			_tracemsg += msg;
			if (addLine) { _tracemsg += "\n"; }
			_tracemsg = string.Empty;
		}
		#endregion

		#region[seed based random methods]
		/// <summary>
		/// Every random choice in this class goes through this method, so all of them share the
		/// DRandom state that readAdvData seeds. Callers use the result as an index, e.g.
		/// rnd(list.Count).
		/// </summary>
		public int rnd(int val)
		{
			return DRandom.Range(0, val);
		}
		#endregion
		
		#region[Ctrl]
		/// <summary>
		/// Tears down the current floor but keeps the player object: each other Chr, Trap and Item
		/// gets its own clean(), the GameScreen's GMCall drops every object, and both lookup maps
		/// and the A* data are cleared. initFloor later adds the player to chrs again.
		/// </summary>
		public void clean(GameScreen gs)
		{
			foreach (DisplayObject dobj in chrs.Values)
			{
				//unbind from GM
				if (gs.GMCall != null) { gs.GMCall.RemoveDisplayObject(dobj); }
				
				//Chr
				if (dobj is Chr)
				{
					// Each Chr may have two grid overlays, one under its uid and one under uid +
					// "_m"; both are hidden.
					if (gs.GMCall != null)
					{
						gs.GMCall.HideGrid(dobj.uid);
						gs.GMCall.HideGrid(dobj.uid + "_m");
					}
					
					// The player is skipped so it can carry over to the next floor.
					if (dobj != player)
					{
						(dobj as Chr).clean();
					}
				}
				//traps
				else if (dobj is Trap)
				{
					dobj.clean();
				}
				//items
				else if (dobj is Item)
				{
					(dobj as Item).clean();
				}
			}

			// The collections are cleared only after the loop, because removing entries from chrs
			// while enumerating its Values would break the foreach.
			chrs.Clear();
			unitMap.Clear();
			trapMap.Clear();

			if (AG04Lib.astar != null) { AG04Lib.astar.clean(); }
		}
		/// <summary>
		/// Resets the manager at the end of a scenario. Afterwards maze, sce, gm, player, chrs,
		/// unitMap, trapMap and the three counters are all null, so none of the floor or lookup
		/// methods here can run on this instance until those are set up again.
		/// </summary>
		public void cleanScenario()
		{
			fnum = 1;
			// turn restarts at 1 here, while a new instance starts it at 0.
			turn = 1;
			difficulty = 100;
			sce = null;
			if (maze != null)
			{
				maze.Dispose();
			}
			maze = null;
			IsTargetFound = false;
			AG04Lib.astar = null;
			gm = null;
			player = null;
			if (chrs != null) { chrs.Clear(); } chrs = null;
			this.maptex = null;
			mapdata = null;
			if (unitMap != null)
			{
				unitMap.Clear();
			}
			unitMap = null;
			if (trapMap != null)
			{
				trapMap.Clear();
			}
			trapMap = null;
			defeatChrs.Clear();
			defeatChrs = null;
			captureChrs.Clear();
			captureChrs = null;
			collectItems.Clear();
			collectItems = null;

			rndObj = null;
		}

		#region[time methods]
		public void elapseTime()
		{
			//---turn++ if player completed action---
			turn++;
		}
		public string getTimeString(bool isLeftTime = false)
		{
			int tim = turn;

			if (isLeftTime)
			{
				// Any negative sceTimeLimit is shown as the placeholder instead of a remaining
				// time.
				if (sce.sceTimeLimit < 0)
				{
					return "--:--:--";
				}
				else
				{
					tim = sce.sceTimeLimit - turn;
				}
			}
			// Splits the tick count into hh:mm:ss, so 3725 gives "01:02:05". When a time limit is
			// set and turn has passed it, tim is negative and each non-zero part carries a minus
			// sign.
			return (tim / 3600).ToString("00") + ":" + (tim / 60 % 60).ToString("00") + ":" + (tim % 60).ToString("00");
		}
		#endregion

		//---scenario target methods---
		public bool isScenarioSatisfied(bool isMain)
		{
			// Picks the main or the sub target list from the scenario. An empty list returns true.
			List<ScenarioTarget> st; if (isMain) { st = sce.sceTarget; } else { st = sce.sceTarget_sub; }
			bool targetFinished = true;
			// Every target is checked with no early exit, so each target that is met gets its flag
			// set even when the overall result is false. For example, with three targets where
			// only the second is unmet, the method returns false but the first and third are
			// flagged.
			foreach (ScenarioTarget t in st)
			{
				if (!t.checkSatisfied(this))
				{
					targetFinished = false;//not finished yet
				}
				else
				{
					// The flag is only ever set to true here, so a target stays marked once it has
					// been met.
					t.satisfied = true; //indicating maintain target
				}
			}
			return targetFinished;
		}
		#endregion
		//===============================================================




		//------id getter------
		public string getUID(DisplayObject dobj = null)
		{
			// The counter is bumped before formatting, so the first UID number is 0000000001. The
			// loop skips numbers already used by a key in chrs, with any kind's prefix, such as
			// those of units loaded from a save.
			uidCounter++;
			// Example: the counter goes from 4 to 5; if chrs already holds "i0000000005", the loop
			// moves on to 6 and the result is "c0000000006" for a Chr.
			string uidnum = uidCounter.ToString("D10");
			while (chrs.ContainsKey(UIDHEAD_CHR + uidnum) || chrs.ContainsKey(UIDHEAD_TRAP + uidnum) || chrs.ContainsKey(UIDHEAD_ITEM + uidnum) || chrs.ContainsKey(UIDHEAD_OBJ + uidnum))
			{
				uidCounter++;
				uidnum = uidCounter.ToString("D10");
			}
			// A null argument gets the Chr prefix; readAdvData and addDisplayObject use this form
			// for the player and for objects that have no UID yet.
			if (dobj == null || dobj is Chr)
			{
				return UIDHEAD_CHR + uidnum;
			}
			else if (dobj is Trap)
			{
				return UIDHEAD_TRAP + uidnum;
			}
			else if (dobj is Item)
			{
				return UIDHEAD_ITEM + uidnum;
			}
			else
			{
				return UIDHEAD_OBJ + uidnum;
			}
		}
		//==============================================================



		#region[data check methods]
		public static bool contains(DPoint dp)
		{
			// X is checked against the width and Y against the height. On a 40x30 grid, (39, 29)
			// is inside and (40, 0) is outside.
			if (dp.X < 0 || dp.Y < 0 || dp.X >= mapdata.GetLength(1) || dp.Y >= mapdata.GetLength(0))
			{
				return false;
			}
			return true;
		}
		public static bool contains(int _x, int _y)
		{
			if (_x < 0 || _y < 0 || _x >= mapdata.GetLength(1) || _y >= mapdata.GetLength(0))
			{
				return false;
			}
			return true;
		}
		#endregion
		
		#region[scenario methods]
		public void initFloor(int fnum, Hash savedata, GameManager _gm) //Ctrl
		{
			// A save skips the whole build, including difficulty growth and all unit placement;
			// readInstance restores those values as they were saved.
			if (savedata != null)
			{
				readInstance(_gm, savedata);
				return;
			}

			//---dungeon build---
			string fstr = "f" + fnum;
			string maptex = null;
			string diff = null;
			string start = null;
			string sproom = null;
			string spr_density = null;
			Hash fhs = null;

			if (sce.floorDB.ContainsKey(fstr))
			{
				fhs = (Hash)sce.floorDB.get(fstr);

				if (fhs.ContainsKey("maptex"))
				{
					maptex = fhs.get("maptex") as string;
				}
				if (fhs.ContainsKey("difficulty"))
				{
					diff = fhs.get("difficulty") as string;
				}
				if (fhs.ContainsKey("start"))
				{
					start = fhs.get("start") as string;
				}
				if (fhs.ContainsKey("sproom"))
				{
					sproom = fhs.get("sproom") as string;
				}
				if (fhs.ContainsKey("spr_density"))
				{
					spr_density = fhs.get("spr_density") as string;
				}
			}

			//---maptex---
			if (maptex == null)
			{
				this.maptex = sce.maptex_default;
			}
			else
			{
				this.maptex = maptex;
			}

			//---build map data(wall)---
			initMap(fhs, fstr);

			//---setup astar---
			if (AG04Lib.astar != null) { AG04Lib.astar.clean(); }
			// The pathfinder is rebuilt after initMap because it takes the new mapdata grid.
			AG04Lib.astar = new AStar(this.chrs, ExploreDataManager.mapdata);

			//---setup difficulty---
			if (diff != null) { this.difficulty = int.Parse(diff); }
			else if (fnum == 1) { this.difficulty = this.sce.difficulty_default; }
			// A floor "difficulty" value replaces the current difficulty; otherwise floor 1 takes
			// difficulty_default and later floors start from the previous floor's value. On any
			// floor above 1 the growth is then added. Example: with 200 and difficulty_grow [10,
			// 5, 3], the result is 200 + 200*10/100 + 5 + rnd(3), i.e. 225 plus the random part.
			if (fnum > 1)
			{
				this.difficulty =
					this.difficulty +
					(this.difficulty * sce.difficulty_grow[0] / 100) + //add [difficulty_grow_percent]%
					(sce.difficulty_grow[1]) +                         //add [difficulty_grow]
					this.rnd(sce.difficulty_grow[2])                   //add [0~difficulty_grow_rnd]
					;
			}

			//---locate units - player---
			DPoint dp = DPoint.getNull();

			// A floor "start" value of "x,y" is moved to the nearest putable tile within
			// getPutablePos's three rings. A malformed value leaves dp null, and the player is
			// then placed at random in room 1.
			if (start != null)
			{
				string[] pstr = start.Split(",".ToCharArray());
				if (pstr.Length == 2)
				{
					dp = this.getPutablePos(new DPoint(int.Parse(pstr[0]), int.Parse(pstr[1])), AG04Lib.UnitType.Chr);
				}
			}

			// This list holds two kinds of keys: "ROOM<id>" entries, which getRandomPutablePos
			// honours only when forcePlace is set, and DPoint strings for tiles, which
			// tryLocateUnit refuses outright.
			var ignorePos = new List<string>();

			if (dp.isNull()) { dp = this.getRandomPutablePos(AG04Lib.UnitType.Chr, ignorePos, 1, true); }
			// The player is placed without setUID, so it keeps the uid that readAdvData gave it.
			this.player.direction = AG04Lib.Dir.Up;
			this.addDisplayObject(dp, this.player);
			
			this.player.isAlive = true;
			this.player.setCurrentValues();

			if (!this.chrs.ContainsKey(this.player.uid))
			{
				this.chrs.Add(this.player.uid, this.player);
			}

			//---locate units - ignore 3-step from Player---
			ignorePos.Add("ROOM" + this.maze.GetRoomID(this.player.pos.X, this.player.pos.Y));

			// Besides the player's whole room, the tiles at distances 0 to 3 around the player are
			// blocked, so random placement keeps enemies and items off them even outside that
			// room.
			for (int i = 0; i < 4; i++)
			{
				var posList = AreaInfo.getDistArea(i, this.player.pos, false);
				foreach (DPoint p in posList)
				{
					var key = p.ToString();
					if (!ignorePos.Contains(key))
					{
						ignorePos.Add(key);
					}
				}
			}

			//---locate units - fixed pos unit---
			this.locateUnits(fhs, this.difficulty, true, true, ignorePos, -1);
			this.locateUnits(fhs, this.difficulty, false, true, ignorePos, -1);

			//---locate units - random pos unit---
			this.locateUnits(fhs, this.difficulty, true, false, ignorePos, -1);
			// The trailing -1 is the ignoreRoom argument.
			this.locateUnits(fhs, this.difficulty, false, false, ignorePos, -1);

			//---locate units - special rooms---
			int[] sprRate = this.sce.spRoom_rate;
			// A floor "sproom" value "a,b" gives two percent chances, the first for an enemy room
			// and the second for an item room; if it does not parse into two numbers, the scenario
			// rate is used.
			if (sproom != null)
			{
				sprRate = AG04Lib.parseCSV(sproom, ",", 2);
				if (sprRate == null)
				{
					sprRate = this.sce.spRoom_rate;
				}
			}

			// The player's room starts in the exclusion list, so special rooms never use it, and
			// each chosen room is added so the two rolls cannot pick the same room.
			var enableRoom = new List<int>();
			enableRoom.Add(this.maze.GetRoomID(this.player.pos.X, this.player.pos.Y));
			int sprDensity = this.sce.spr_density;
			if (spr_density != null)
			{
				sprDensity = int.Parse(spr_density);
			}
			for (int i = 0; i < 2; i++)
			{
				// Example: with sprRate[0] = 30, a roll from 0 to 29 creates the enemy room and 30
				// to 99 skips it.
				int spRoll = this.rnd(100);
				if (spRoll >= sprRate[i]) { continue; }

				int roomID = this.getSPCreatableRoomID(enableRoom);
				if (roomID < 0) { continue; }
				enableRoom.Add(roomID);

				var sprPosList = new List<DPoint>();
				var sprRoom = this.maze.RoomDB[roomID];
				// Only the first rectangle of the room's MazeRoomRect list is filled.
				var mr = sprRoom[0];
				for (int h = 0; h < mr.height; h++)
				{
					for (int w = 0; w < mr.width; w++)
					{
						// Each cell of that rectangle is kept with sprDensity percent chance. At
						// 25 on a 4x5 rectangle, about 5 of the 20 cells get a unit.
						if (this.rnd(100) >= sprDensity) { continue; }
						var dpos = new DPoint(w + mr.x, h + mr.y);
						sprPosList.Add(dpos);
					}
				}
				if (sprPosList.Count > 0)
				{
					// i == 0 places enemies and i == 1 places items, one randomly chosen unit for
					// each kept cell.
					this.locateUnits(fhs, this.difficulty, (i == 0), false, ignorePos, -1, sprPosList);
				}
			}
		}
		/// <summary>
		/// Returns a room id from 1 to RoomCount that is not in ignoreRoom, or -1 when none is
		/// left. A forceSetRoomID above 1 is returned only if it is within range and not ignored.
		/// </summary>
		private int getSPCreatableRoomID(List<int> ignoreRoom, int forceSetRoomID = 0)
		{
			int roomID = -1;

			if (forceSetRoomID > 1)
			{
				if (forceSetRoomID > this.maze.RoomCount) { return -1; }
				if (ignoreRoom.Contains(forceSetRoomID)) { return -1; }

				roomID = forceSetRoomID;
			}
			else
			{
				// Room ids run from 1 to RoomCount, so index i maps to id i + 1.
				var enableRoom = new List<int>();
				for (int i = 0; i < this.maze.RoomCount; i++)
				{
					int roomID2 = i + 1;
					if (ignoreRoom.Contains(roomID2)) { continue; }
					if (enableRoom.Contains(roomID2)) { continue; }
					enableRoom.Add(roomID2);
				}
				if (enableRoom.Count < 1) { return -1; }
				roomID = enableRoom[this.rnd(enableRoom.Count)];
			}

			return roomID;
		}
		/// <summary>
		/// Places the enemies (isUnit) or items for one pass, in one of three modes: fixed
		/// positions, the tiles listed in sprPosList, or random tiles until a rolled capacity is
		/// used up. The unit list comes from the floor Hash, or from the scenario defaults for a
		/// random pass.
		/// </summary>
		private void locateUnits(Hash src, int difficulty, bool isUnit, bool isFixedLocate, List<string> ignorePos, int ignoreRoom, List<DPoint> sprPosList = null)
		{
			string locate = null;
			if (src != null)
			{
				// The key is "enemy" or "item", with "_fix" added for fixed passes; for example,
				// fixed items are read from "item_fix". Its value is a comma-separated list of
				// entries for LocateDefine.init.
				string key = "enemy";
				if (!isUnit) { key = "item"; }
				if (isFixedLocate) { key += "_fix"; }

				if (src.ContainsKey(key))
				{
					locate = (string)src.get(key);
				}
			}

			//[!]□locateユニット配置要求整形受け取り(source)
			var targetUnits = new List<LocateDefine>();

			// Entries that LocateDefine.init rejects are dropped one by one without stopping the
			// rest of the list.
			if (locate != null)
			{
				//---selector defined---
				var units = locate.Split(",".ToCharArray());
				foreach (string strParam in units)
				{
					var p = LocateDefine.init(strParam);
					if (p == null) { continue; }
					targetUnits.Add(p);
				}
			}
			else
			{
				//---not defined---
				if (isFixedLocate) { return; }//[_fix]───────>pass

				//---use [default]---
				if (isUnit)
				{
					// The scenario default list is used as it is; the loop below only reads from
					// it.
					targetUnits = sce.enemy_default;
				}
				else
				{
					targetUnits = sce.item_default;
				}
			}

			//[!]v□locateユニット配置要求整形(check,duplicate)
			var target = new List<LocateDefine>();
			// Entries with no id, or with an id that is missing from sce.chrDB (enemies) or
			// AG04Lib.itemDB (items), are dropped here.
			foreach (LocateDefine ld in targetUnits)
			{
				if (ld == null) { continue; }

				//---invalid id check---
				if (ld.id == null || ld.id.Length == 0) { continue; }
				if (isUnit)
				{
					if (!sce.chrDB.ContainsKey(ld.id))
					{
						continue;
					}
				}
				else
				{
					if (!AG04Lib.itemDB.ContainsKey(ld.id))
					{
						continue;
					}
				}

				//---define count---
				if (isFixedLocate)
				{
					// A fixed entry is placed once, whatever its records value.
					target.Add(ld);
				}
				else
				{
					//---random placement(register as many as instances)---
					for (int i = 0; i < ld.records; i++)
					{
						// Adding an entry once per record weights the random picks below. With
						// records 3 and 1, the first entry is chosen for about 3 of every 4 draws.
						target.Add(ld);
					}
				}
			}

			//[!]v□locateユニット配置要求整形(registration,random pos and create unit)
			if (target.Count == 0) { return; }
			int count = 0; //already exist;
			// A fixed position is moved to the first putable tile within distance 10 of (x, y). If
			// (x, y) is off the grid or nothing nearby fits, the unit goes to a random tile
			// instead.
			if (isFixedLocate)
			{
				foreach (LocateDefine ld in target)
				{
					//---place position determine---
					var dp = new DPoint(ld.x, ld.y);
					var unitType = AG04Lib.UnitType.Chr;
					if (!isUnit)
					{
						unitType = AG04Lib.UnitType.Item;
					}

					if (!contains(dp))
					{
						dp = DPoint.getNull(); //error(invalid dpoint);
					}
					else
					{
						var distPoints = AreaInfo.getDistArea(10, dp, true);
						dp = DPoint.getNull();
						foreach (DPoint _dp in distPoints)
						{
							if(this.isPutable(unitType, _dp, false))
							{
								dp = _dp;
								break;
							}
						}
					}

					//---(random placement)---
					if (dp.isNull())
					{
						// isFixedLocate is true here, so the forced full-grid search in
						// getRandomPutablePos applies.
						dp = this.getRandomPutablePos(unitType, ignorePos, -1, isFixedLocate);
					}

					//---can not place-------
					if (dp.isNull()) { continue; }

					//---create---
					if (tryLocateUnit(ld, isUnit, difficulty, dp, ignorePos, isFixedLocate) > 0)
					{
						count++;
					}
				}
			}
			else if (sprPosList != null)
			{
				// Special-room mode makes one attempt per listed tile and does not track capacity.
				foreach (DPoint dp in sprPosList)
				{
					int rndI = this.rnd(target.Count);
					var ld = target[rndI];
					tryLocateUnit(ld, isUnit, difficulty, dp, ignorePos, isFixedLocate);
				}
			}
			else
			{
				//[!]v【random pos and create unit】
				int capacity = parseCapacity(src, isUnit);

				//---locate units---
				DPoint dp = DPoint.getNull();
				// The loop ends when the rolled capacity reaches zero or after 255 failed
				// attempts. A null dp makes tryLocateUnit pick a random tile for each attempt.
				for (int breakSafe = 0; breakSafe < 255;)
				{
					//---time to break---
					if (capacity <= 0) { break; }

					//---chose unit---
					int rndI = this.rnd(target.Count);
					var ld = target[rndI];

					//---try to locate selected unit---
					int result = this.tryLocateUnit(ld, isUnit, difficulty, dp, ignorePos, isFixedLocate);

					//---check capacity and try count---
					if (result < 0) { breakSafe++; continue; }
					else
					{
						count++;
						capacity -= result;
					}
				}
			}
		}
		/// <summary>
		/// Returns -1 when the tile is in ignorePos or the unit cannot be created. When the unit is
		/// placed, it returns the enemy's capacity or 1 for an item; otherwise it returns 10.
		/// </summary>
		private int tryLocateUnit(LocateDefine ld, bool isUnit, int difficulty, DPoint targetPos, List<string> ignorePos, bool forcePlace)
		{
			DisplayObject targ_disp;
			DPoint dp;
			if (targetPos.isNull())
			{
				if (isUnit)
				{
					dp = this.getRandomPutablePos(AG04Lib.UnitType.Chr, ignorePos, -1, forcePlace);
				}
				else
				{
					dp = this.getRandomPutablePos(AG04Lib.UnitType.Item, ignorePos, -1, forcePlace);
				}
			}
			else
			{
				dp = targetPos;
			}
			// A null targetPos is first replaced with a random putable tile, and the chosen tile
			// is then checked against the string keys in ignorePos.
			if (ignorePos.Contains(dp.ToString())) { return -1; }

			// Example: difficulty 300 gives lvMod 2, so an enemy entry with value 2 gets addLevel
			// 4. Integer division means 100 to 199 all give 0.
			int lvMod = difficulty / 100 - 1;
			var unitType = AG04Lib.UnitType.Chr;

			//---unit&item create
			if (isUnit)
			{
				Chr ec = createEnemy(ld.id, lvMod + ld.value, ld.valrnd);
				if (ec == null) { return -1; }

				targ_disp = ec;
				unitType = AG04Lib.UnitType.Chr;
			}
			else
			{
				// Items receive ld.value and the raw difficulty directly, not lvMod.
				Item it = AG04Lib.createItem(ld.id, ld.value, ld.valrnd, difficulty);
				if (it == null) { return -1; }

				targ_disp = it;
				unitType = AG04Lib.UnitType.Item;
			}

			//---locate---
			if (!dp.isNull())
			{
				//---position determined---
				var dp2 = new DPoint(dp);
				var dirs = new AG04Lib.Dir[] { AG04Lib.Dir.Up, AG04Lib.Dir.Down, AG04Lib.Dir.Left, AG04Lib.Dir.Right };
				targ_disp.direction = dirs[this.rnd(dirs.Length)];

				// The tile is checked again here, because tiles from sprPosList and fixed
				// positions that reach this method have not yet been checked for this unit type.
				if (isPutable(unitType, dp2))
				{
					this.addDisplayObject(dp2, targ_disp, true);
					// The capacity is read before setCurrentValues runs, and that value is what
					// locateUnits subtracts.
					if (isUnit) { int ret = (targ_disp as Chr).capacity; (targ_disp as Chr).setCurrentValues(); return ret; }
					else { return 1; }
				}
			}

			return 10; //must specify capacity per unit, when unregistered unit
		}
		/// <summary>
		/// Rolls the number of capacity points for the random pass. A floor "capa_unit" or
		/// "capa_item" value in the form "base+range" (e.g. "20+5") gives 20 + rnd(5); otherwise
		/// the scenario default pair is used.
		/// </summary>
		private int parseCapacity(Hash src, bool isUnit)
		{
			int backnum;
			int rndnum;

			//---capacity setting(with master file)---
			string searchKey = "capa_unit";
			if (isUnit)
			{
				backnum = this.sce.capa_default[0];
				rndnum = this.sce.capa_default[1];
				searchKey = "capa_unit";
			}
			else
			{
				backnum = this.sce.capa_item_default[0];
				rndnum = this.sce.capa_item_default[1];
				searchKey = "capa_item";
			}

			if (src != null && src.ContainsKey(searchKey))
			{
				int[] val = AG04Lib.parseCSV((string)src.get(searchKey), "+", 2);
				if(val != null)
				{
					backnum = val[0];
					rndnum = val[1];
				}
			}
			return backnum + this.rnd(rndnum);
		}

		/// <summary>
		/// Returns null for an unknown key. Otherwise it clones the chrDB template, so the template
		/// itself is not changed, and marks the clone as an enemy.
		/// </summary>
		public Chr createEnemy(string key, int addLevel, int addLevel_rnd) //Ope
		{
			if (!this.sce.chrDB.ContainsKey(key))
			{
				return null;
			}

			Chr c = (this.sce.chrDB[key] as Chr).clone();
			c.force = AG04Lib.Force.enemy;

			// Fixed-level enemies keep their level when it is above addLevel and just get full hp.
			// Otherwise they are raised to addLevel, e.g. lv 5 with addLevel 8 gives levelUP(3).
			if (c.isFixedLevelOnly)
			{
				if (c.lv > addLevel)
				{
					c.hp = c.mhp;
				}
				else
				{
					int diff_lv = addLevel - c.lv;
					c.levelUP(diff_lv, true);
				}
			}
			else
			{
				// Other enemies gain addLevel plus a random bonus drawn with rnd(addLevel_rnd +
				// 1). If the total is below 1, they are returned at their template level with full
				// hp.
				int all_lv = addLevel + this.rnd(addLevel_rnd + 1);
				if (all_lv < 1)
				{
					c.hp = c.mhp;
					return c;
				}
				c.levelUP(all_lv, true);//[true]==ignore skillslot add at levelup
			}
			return c;
		}

		/// <summary>
		/// A null src is replaced with an empty Hash, so every ContainsKey below falls through to
		/// the scenario defaults.
		/// </summary>
		private void initMap(Hash src, string fid)
		{
			if (src == null)
			{
				src = new Hash();
			}
			// A stored grid is used only when the floor has a "mapbin" key and sce.mapDB has an
			// entry for the floor id; otherwise the maze generator builds one.
			if (src.ContainsKey("mapbin") && this.sce.mapDB.ContainsKey(fid))
			{
				mapdata = this.sce.mapDB[fid];
				maprect = new Rect(0, 0, mapdata.GetLength(1), mapdata.GetLength(0));
			}
			else
			{
				//---map xy length---
				int mapw = this.sce.mapsize[0];
				int maph = this.sce.mapsize[1];
				if (src.ContainsKey("mapsize"))
				{
					var ms = src.get("mapsize") as string;
					var mss = ms.Split(",".ToCharArray());
					if (mss.Length == 2)
					{
						mapw = int.Parse(mss[0]);
						maph = int.Parse(mss[1]);
					}
				}

				//---room number---
				int roomn = sce.room_n_default[0];
				int roomn_rnd = sce.room_n_default[1];
				if (src.ContainsKey("room_n"))
				{
					var rs = src.get("room_n") as string;
					var rss = rs.Split(",".ToCharArray());
					if (rss.Length == 2)
					{
						roomn = int.Parse(rss[0]);
						roomn_rnd = int.Parse(rss[1]);
					}
				}
				// The rolled room count is raised to 1 when it comes out lower.
				int myr = roomn + this.rnd(roomn_rnd);
				if (myr < 1) { myr = 1; }//No errorOccur

				//---room width(px)---
				int roomw = sce.room_w_default[0];
				int roomw_rnd = sce.room_w_default[1];
				if (src.ContainsKey("room_w"))
				{
					var rw = src.get("room_w") as string;
					var rws = rw.Split(",".ToCharArray());
					if (rws.Length == 2)
					{
						roomw = int.Parse(rws[0]);
						roomw_rnd = int.Parse(rws[1]);
					}
				}
				// The rolled width is clamped to 3 first and then to mapw - 2, so the upper bound
				// wins on a small map. For example, mapw 4 gives myw 2, and mapw 40 with a roll of
				// 50 gives 38.
				int myw = roomw + this.rnd(roomw_rnd);
				if (myw < 3) { myw = 3; }//if under, 'segmentation fault'
				if (myw > mapw - 2) { myw = mapw - 2; }//if over, 'infinitibuildroutine'

				//---room height(px)---
				int rmh = sce.room_h_default[0];
				int rmh_rnd = sce.room_h_default[1];
				if (src.ContainsKey("room_h"))
				{
					var mh = src.get("room_h") as string;
					var mhs = mh.Split(",".ToCharArray());
					if (mhs.Length == 2)
					{
						rmh = int.Parse(mhs[0]);
						rmh_rnd = int.Parse(mhs[1]);
					}
				}
				int myh = rmh + this.rnd(rmh_rnd);
				if (myh < 3) { myh = 3; }//if under, division by zero
				if (myh > maph - 2) { myh = maph - 2; }//if over, 'infinitibuildroutine'

				// Refresh receives both the base room sizes and the rolled, clamped ones, and it
				// reads the field this.fnum rather than initFloor's fnum parameter.
				this.maze.Refresh(myr, mapw, maph, roomw, rmh, myw, myh, sce.maxFloor, this.fnum);
				mapdata = this.maze.MapData;
				maprect = new Rect(0, 0, mapdata.GetLength(1), mapdata.GetLength(0));
			}
		}

		//Ctrl
		public bool addDisplayObject(DPoint pos, DisplayObject targ, bool setUID = false)
		{
			// Returns true only when targ is newly added to the tile's list, and only that path
			// calls setScenarioTarget. Nothing here removes targ from the list at its old pos, so
			// once pos is overwritten, removeDisplayObject can reach only the new tile's list.
			List<DisplayObject> lst; //included units or items
			string key = pos.ToString();
			if (this.unitMap.ContainsKey(key))
			{
				lst = this.unitMap[key];
			}
			else
			{
				lst = new List<DisplayObject>();
				this.unitMap.Add(key, lst);
			}
			// When targ is already on this tile, the call only repairs its registration: an
			// undefined uid is replaced with a fresh "c" UID, and targ is added to chrs if it is
			// missing.
			if (lst.Contains(targ))
			{
				if (targ.uid == AG04Lib.UNDEFINED_UID)
				{
					if (this.chrs.ContainsKey(AG04Lib.UNDEFINED_UID))
					{
						this.chrs.Remove(AG04Lib.UNDEFINED_UID);
					}

					targ.uid = getUID();
				}
				if (!this.chrs.ContainsKey(targ.uid))
				{
					this.chrs.Add(targ.uid, targ);
				}

				targ.pos = pos;
				return false;
			}

			lst.Add(targ);
			targ.pos = pos;
			// With setUID, the object becomes alive and gets a new UID whose prefix matches its
			// kind; without it, the existing uid is used as the chrs key.
			if (setUID)
			{
				targ.isAlive = true;
				targ.uid = getUID(targ);
			}
			if (!this.chrs.ContainsKey(targ.uid))
			{
				this.chrs.Add(targ.uid, targ);
			}

			// Each newly placed object is passed to sce.setScenarioTarget.
			this.sce.setScenarioTarget(targ);

			return true;
		}

		/// <summary>
		/// Traps with a null action are not registered. Each other trap is added once to the list
		/// of every tile in its area.
		/// </summary>
		public void addTrapMap(Trap trap)
		{
			if (trap.action == null) { return; }

			var posList = trap.getArea();
			foreach (DPoint dp in posList)
			{
				string key = dp.ToString();
				List<Trap> lst;
				if (this.trapMap.ContainsKey(key))
				{
					lst = this.trapMap[key];
				}
				else
				{
					lst = new List<Trap>();
					this.trapMap.Add(key, lst);
				}
				if (!lst.Contains(trap))
				{
					lst.Add(trap);
				}
			}
		}
		public void removeTrapMap(Trap trap)
		{
			if (trap.action == null) { return; }

			var posList = trap.getArea();
			foreach (DPoint dp in posList)
			{
				string key = dp.ToString();
				// A tile with no list gets a throwaway empty list, so nothing is removed from it.
				// Emptied lists stay in trapMap.
				var lst = (this.trapMap.ContainsKey(key) ? this.trapMap[key] : new List<Trap>());
				if (lst.Contains(trap))
				{
					lst.Remove(trap);
				}
			}
		}

		public bool removeDisplayObject(DisplayObject targ)
		{
			// targ.pos must be a tile key present in unitMap, because the Dictionary indexer
			// throws otherwise. The method returns true in every case that gets past this line.
			List<DisplayObject> lst = this.unitMap[targ.pos.ToString()];
			lst.Remove(targ);
			this.chrs.Remove(targ.uid);

			// A trap is also removed from trapMap, and a trap marked recycled is passed to
			// gm.recycleTrap.
			if(targ is Trap)
			{ //trapmap
				Trap tw = targ as Trap;

				//trap map removing
				this.removeTrapMap(tw);

				//Trap recycling
				if (tw.recycled)
				{
					gm.recycleTrap(tw);
				}
			}

			return true;
		}
		/// <summary>
		/// Makes up to 30 random tries in rooms and then, only with forcePlace, scans the whole
		/// grid. It returns a null DPoint when everything fails, and it can add keys to the
		/// caller's ignorePos.
		/// </summary>
		public DPoint getRandomPutablePos(AG04Lib.UnitType unitType, List<string> ignorePos, int roomID = -1, bool forcePlace = false)
		{
			//---enableRoomIDList creation---
			List<int> enableRoom = new List<int>();
			// "ROOM<id>" entries in ignorePos only exclude rooms when forcePlace is set.
			for (int i = 1; i <= this.maze.RoomCount; i++)
			{
				if (ignorePos.Contains("ROOM" + i.ToString()) && forcePlace)
				{
					continue;
				}
				enableRoom.Add(i);
			}

			//---collect within the range---
			bool anyRoom = roomID <= 0 || roomID > this.maze.RoomCount;
			// A roomID outside 1 to RoomCount means that any enabled room may be used.
			for (int breakSafe = 0; breakSafe < 30; breakSafe++)
			{
				List<MazeRoomRect> tgtRoom = null;
				// Without a caller-supplied roomID each try picks its room anew; a given roomID
				// is never changed.
				if (anyRoom)
				{
					if (enableRoom.Count == 0) { break; }
					roomID = enableRoom[this.rnd(enableRoom.Count)];
				}

				if (forcePlace && ignorePos.Contains("ROOM" + roomID.ToString()))
				{
					continue;
				}

				if (this.maze.RoomDB.ContainsKey(roomID))
				{
					tgtRoom = this.maze.RoomDB[roomID];
				}

				// Each try picks one rectangle of the room, a random cell inside it, and then the
				// nearest putable tile within two rings of that cell.
				MazeRoomRect mr = tgtRoom[this.rnd(tgtRoom.Count)];

				//---room area and put position determine---
				int rndX = this.rnd(mr.width) + mr.x;
				int rndY = this.rnd(mr.height) + mr.y;
				var dp = this.getPutablePos(new DPoint(rndX, rndY), unitType);
				string key = dp.ToString();

				if (ignorePos.Contains(key)) { continue; }
				if (dp.isNull()) { continue; }

				
				// Tiles with bit 0x80 are added to ignorePos, so later tries in this call, and
				// later calls with the same list, skip them.
				if ((ExploreDataManager.mapdata[dp.Y, dp.X] & 128) != 0)
				{
					//---blind-place position(it doesn't set)---
					if (!ignorePos.Contains(dp.ToString()))
					{
						ignorePos.Add(dp.ToString());
					}
				}
				else if (!dp.isNull())
				{
					return dp;
				}
			}

			// The first scan returns the first putable tile that is not ignored, going row by row
			// from (0, 0).
			if (forcePlace)
			{
				//---full-search---
				for (int h = 0; h < ExploreDataManager.mapdata.GetLength(0); h++)
				{
					for (int w = 0; w < ExploreDataManager.mapdata.GetLength(1); w++)
					{
						var dp = new DPoint(w, h);
						if (ignorePos.Contains(dp.ToString())) { continue; }
						if(this.isPutable(unitType, dp))
						{
							return dp;
						}
					}
				}
				//---full-search at all state---
				for (int h = 0; h < ExploreDataManager.mapdata.GetLength(0); h++)
				{
					for (int w = 0; w < ExploreDataManager.mapdata.GetLength(1); w++)
					{
						var dp = new DPoint(w, h);
						// The last fallback returns the first tile with bit 0x01 set and bit 0x80
						// clear, regardless of occupancy or ignorePos.
						if ((ExploreDataManager.mapdata[h, w] & 0x01) == 0) { continue; }
						if ((ExploreDataManager.mapdata[h, w] & 0x80) != 0) { continue; }
						return dp;
					}
				}
			}

			return DPoint.getNull();//dummy
		}
		/// <summary>
		/// Looks through rings 0, 1 and 2 around orgPos, in the order AreaInfo.getDistArea lists
		/// them, and returns the first putable tile. A null DPoint means none was found.
		/// </summary>
		public DPoint getPutablePos(DPoint orgPos, AG04Lib.UnitType unitType)
		{
			{
				for (int j = 0; j < 3; j++) //trial 3 level
				{
					List<DPoint> posList = AreaInfo.getDistArea(j, orgPos);
					foreach (DPoint dp in posList)
					{
						if (isPutable(unitType, dp))
						{
							return dp;
						}
					}
				}
			}
			return DPoint.getNull(); //check null
		}

		//---internal methods---
		public bool isPutable(AG04Lib.UnitType unitType, DPoint pos, bool ignoreUnit = false)
		{
			//---mapdata check---
			if (!ExploreDataManager.contains(pos))
			{
				return false;
			}
			// Only UnitType.None can stand on a tile with bit 0x80. Every type needs bit 0x01,
			// which is checked next.
			if(unitType != AG04Lib.UnitType.None)
			{
				//---wall check---
				if ((ExploreDataManager.mapdata[pos.Y, pos.X] & 0x80) != 0)
				{
					return false;
				}
			}

			//---mapdata room, route---
			if ((ExploreDataManager.mapdata[pos.Y, pos.X] & 0x01) == 0)
			{
				return false;
			}

			string key = pos.ToString();
			// A tile with no list in unitMap has nothing on it, so it is free for every type.
			if (!this.unitMap.ContainsKey(key))
			{
				return true;
			}

			//---takes unit state(Chr,Trap(stack),Trap(normal),Item)---
			var units = this.getExistUnit(pos);

			//---state check(!unit&&!trap)---
			if(unitType == AG04Lib.UnitType.None)
			{
				// ignoreUnit only matters for None: with it set, only a normal trap blocks the
				// tile. Example: a tile holding an item and a stackable trap accepts Chr and Item
				// but rejects Trap and TrapStackable.
				if (ignoreUnit) { return !units[2]; }
				return !(units[0] || units[2]);
			}
			else if (unitType == AG04Lib.UnitType.Chr) { return !(units[0] || units[2]); } //Chr && Trap(normal)               use on enemy placement
			else if (unitType == AG04Lib.UnitType.Trap) { return !(units[0] || units[1] || units[2] || units[3]); } // Chr || Trap && Item   use on trap           placement
			else if (unitType == AG04Lib.UnitType.TrapStackable) { return !(units[0] || units[1] || units[2]); } // Chr || Trap || Item   use on trap(stacked) placement
			else if (unitType == AG04Lib.UnitType.Item) { return !units[2]; } // Trap(normal)          use on item           placement
			else return !(units[0] || units[2]);
		}
		/// <summary>
		/// Chooses the unit type from the object: a stackable trap uses TrapStackable, and anything
		/// that is neither a Chr nor a Trap is checked as an Item.
		/// </summary>
		public bool isPutable(DisplayObject obj, DPoint pos, bool ignoreUnit = false)
		{
			if (obj is Chr) { return this.isPutable(AG04Lib.UnitType.Chr, pos, ignoreUnit); }
			else if (obj is Trap)
			{
				if ((obj as Trap).isStackable) { return this.isPutable(AG04Lib.UnitType.TrapStackable, pos, ignoreUnit); }
				else { return this.isPutable(AG04Lib.UnitType.Trap, pos, ignoreUnit); }
			}
			else { return this.isPutable(AG04Lib.UnitType.Item, pos, ignoreUnit); }
		}

		public List<Trap> getTrapList(DisplayObject actor, DPoint _pos)
		{
			string key = _pos.ToString();
			if (!this.trapMap.ContainsKey(key)) { return null; }

			List<Trap> trlist = this.trapMap[key];
			if (trlist.Count == 0) { return null; }

			// This is the live list from trapMap, not a copy, so changing it changes the map. An
			// empty list is returned as null.
			return trlist;
		}
		//[!]trap is special: no interact for _stack
		public bool[] getExistUnit(DPoint _pos) //Ctrl
		{
			//[0]:Chr
			//[1]:Trap(Stackable)
			//[2]:Trap(FixedLocate)
			//[3]:Item
			var existunit = new bool[4] { false, false, false, false };

			string key = _pos.ToString();
			if (!this.unitMap.ContainsKey(key))
			{ return existunit; }

			// The tile's list is copied before scanning. Several objects on a tile can set several
			// flags.
			List<DisplayObject> dobjs = new List<DisplayObject>(this.unitMap[key]);//copy
			if (dobjs.Count == 0) { return existunit; }

			try
			{
				foreach (DisplayObject d in dobjs)
				{
					//---include item determine---
					if (d is Chr)
					{
						existunit[0] = true;
					}
					else if (d is Trap)
					{
						if ((d as Trap).isStackable)
						{ existunit[1] = true; }
						else
						{ existunit[2] = true; }
					}
					else if (d is Item)
					{
						existunit[3] = true;
					}
				}
			} catch(Exception) {
			}

			return existunit;
		}
		/// <summary>
		/// Returns the first Chr or non-stackable trap in the tile's list order. Items and
		/// stackable traps never block.
		/// </summary>
		public DisplayObject getCollisionUnit(DPoint _pos)
		{
			string key = _pos.ToString();
			if (!this.unitMap.ContainsKey(key))
			{ return null; }

			var dobjs = new List<DisplayObject>(this.unitMap[key]);//copy
			if (dobjs.Count == 0) { return null; }

			foreach (DisplayObject d in dobjs)
			{
				//---include Chr---
				if (d is Chr) { return d; }
				//---include Trap(single)---
				else if (d is Trap)
				{
					if (!(d as Trap).isStackable)
					{
						return d;
					}
				}
				//---include Item---
				else if (d is Item) { continue; }
			}

			return null;
		}
		/// <summary>
		/// Collects units from every given tile, keeping each object once even if it is listed on
		/// several tiles, and filters them by isAlly against actor. An unknown target value acts
		/// like both.
		/// </summary>
		public List<DisplayObject> getUnitList(List<DPoint> slist, DisplayObject actor, AG04Lib.Target target)
		{
			var units = new List<DisplayObject>();

			foreach (DPoint dp in slist)
			{
				string key = dp.ToString();
				if (!this.unitMap.ContainsKey(key)) { continue; }
				List<DisplayObject> unitsTmp = this.unitMap[key];

				foreach (DisplayObject dc in unitsTmp)
				{
					if (units.Contains(dc)) { continue; }
					switch (target)
					{
						case AG04Lib.Target.both:
						default:
							units.Add(dc);
							break;
						case AG04Lib.Target.enemy:
							if (!this.isAlly(actor, dc)) { units.Add(dc); }
							break;
						case AG04Lib.Target.ally:
							if (this.isAlly(actor, dc)) { units.Add(dc); }
							break;
					}
				}
			}
			// An empty result comes back as null, not as an empty list.
			if (units.Count == 0) { return null; }

			return units;
		}
		public List<DisplayObject> getItemList(DisplayObject actor)
		{
			var units = new List<DisplayObject>();

			string key = actor.pos.ToString();
			// The actor's tile must already be a key in unitMap, because the indexer throws
			// otherwise. Only Item objects are returned, or null when there are none.
			var unitsTmp = this.unitMap[key];

			foreach (DisplayObject dc in unitsTmp)
			{
				if (units.Contains(dc)) { continue; }
				if (!(dc is Item)) { continue; }
				units.Add(dc);
			}
			if (units.Count == 0) { return null; }

			return units;
		}

		//---for trap---
		public bool isAlly(DisplayObject actor, DisplayObject targ)
		{
			// An object is always its own ally.
			if (actor == targ) { return true; } //self

			// A trap is allied with its master and with any trap that has the same non-null
			// master.
			if (actor is Trap)
			{
				var trap = (Trap)actor;
				if (trap.master == targ) { return true; } // is trap->master ? ally
				if (targ is Trap && trap.master != null && trap.master == ((Trap)targ).master) { return true; } // is trap.same_master ? ally
			}
			else if (actor is Chr)
			{
				if (targ is Trap)
				{
					if (actor == ((Trap)targ).master) { return true; } //actor is trap->master ? ally
				}
				else if (targ is Chr)
				{
					// Any two characters that are both not the player count as allies, so two
					// enemies are allies while an enemy and the player are not. A Chr actor is
					// never allied with an Item.
					if (actor != this.player && targ != this.player) { return true; } //actor,targ no player ? ally
				}
			}
			else { return targ is Item; }

			return false; //actor is disguise chr for others
		}
		//for [Explore]                ↓buff type skill - ff for bind
		public bool isValidTarget(DisplayObject actor, DisplayObject targ, SkillElement.Type seType, int selfMode, bool ffMode, bool[] affects)
		{
			//---skill/itemAffects---
			if (targ is Chr) { if (!(affects[0])) { return false; } }
			else if (targ is Trap) { if (!(affects[1])) { return false; } }
			else if (targ is Item) { if (!(affects[2])) { return false; } }

			// The affects array is indexed as [0] Chr, [1] Trap, [2] Item. selfMode 1 allows only
			// the actor itself and 2 excludes it; any other value applies no self rule.
			switch (selfMode)
			{
				case 0: //|||normal|||
				default:
					break;
				case 1: //|||only self|||
					return actor == targ;
				case 2: //|||others|||
					if (actor == targ) { return false; }
					break;
			}

			bool ally = this.isAlly(actor, targ);

			// Attack skills hit non-allies, or any target when ffMode is set. def and etc skills
			// accept every target that got this far. Example: an enemy using an attack on another
			// enemy without ffMode returns false, since isAlly is true.
			SkillElement.TypeCat cate = SkillElement.ElementType[seType];
			if (cate == SkillElement.TypeCat.atk) //enemy(ff), self, (nontarget are ignoreed pre-step)
			{
				if (ffMode) { return true; }
				return !ally;
			}
			else if (cate == SkillElement.TypeCat.def || cate == SkillElement.TypeCat.etc) //player, enemy
			{
				return true;
			}
			else if (cate == SkillElement.TypeCat.ctr)
			{
				return false;//none impliment yet
			}

			return false;
		}
		public bool isValidTarget_legacy(DisplayObject actor, DisplayObject targ, SkillElement.Type seType, bool ffAllow, bool selfOnly, bool[] affects)
		{
			//---skill/itemAffects---
			if (targ is Chr) { if (!(affects[0])) { return false; } }
			else if (targ is Trap) { if (!(affects[1])) { return false; } }
			else if (targ is Item) { if (!(affects[2])) { return false; } }

			//---selfcheck---
			if (selfOnly)
			{
				// In this older check, a self-only effect also needs ffAllow.
				return actor == targ && ffAllow;
			}
			
			SkillElement.TypeCat cate = SkillElement.ElementType[seType];
			bool ally = this.isAlly(actor, targ);
			if (cate == SkillElement.TypeCat.atk) //enemy(ff), self, (nontarget are ignoreed pre-step)
			{
				return !ally || ffAllow;
			}
			else if (cate == SkillElement.TypeCat.def) //player, enemy
			{
				// Unlike isValidTarget, def skills here only reach allies.
				return ally;
			}
			else if (cate == SkillElement.TypeCat.etc)
			{
				return true;
			}
			else if (cate == SkillElement.TypeCat.ctr)
			{
				return false;//none impliment yet
			}

			return false;
		}
		/// <summary>
		/// Any targType other than ally or both is treated as enemy.
		/// </summary>
		public bool isValidTarget_Trap(DisplayObject actor, DisplayObject targ, AG04Lib.Target targType)
		{
			bool ally = this.isAlly(actor, targ);
			switch (targType)
			{
				case AG04Lib.Target.enemy:
				default:
					return !ally;
				case AG04Lib.Target.ally:
					return ally;
				case AG04Lib.Target.both:
					return true;
			}
		}
		#endregion

		#region[data access,convert methods]
		//--Data methods
		public void read(Scenario _sce)//Ctrl
		{
			// A null scenario makes the method load the default scenario file. sce is assigned
			// before sce.init(this), so init can reach this manager through sce.
			this.sce = _sce;
			if (this.sce == null) //no param => debug method
			{
				this.sce = new Scenario();
				this.sce.read(AG04Lib.DEFAULT_SCENARIO_PATH);
			}
			this.sce.init(this);
		}

		public void readAdvData()
		{
			//---trancate read---
			if (this.player != null) { return; }

			// Returns early when a player is already set, so the advdata resource is read only
			// once per instance.
			Hash hs = Hash.loadHashResource("sys/advdata/advdata");
			
			Hash wkhs = hs.get("info") as Hash;
			
			if (wkhs.ContainsKey("seed"))
			{
				// The seed is parsed with the invariant culture, so a value like "0.5" reads the
				// same in any locale.
				seed = float.Parse(wkhs.get("seed") as string, CultureInfo.InvariantCulture);
			}
			int callnum = 0;
			if (wkhs.ContainsKey("callnum"))
			{
				callnum = int.Parse(wkhs.get("callnum") as string);
			}
			// The seed and callnum go to DRandom before any floor is built.
			DRandom.RandomSeed(seed, callnum);

			if (wkhs.ContainsKey("floor"))
			{
				this.fnum = int.Parse(wkhs.get("floor") as string);
			}

			// The player comes from DataManager.PlayerData when one exists; otherwise it is read
			// from the resource file named by "player".
			this.player = DataManager.PlayerData.Player;
			if (this.player == null)
			{	
				string fname = wkhs.get("player") as string;
				Hash phs = Hash.loadHashResource(fname);
				this.player = Chr.read(phs);
			}
			// The player gets a fresh "c" UID, and getUID skips every key already in chrs, so the
			// Add below does not collide.
			this.player.uid = getUID();
			this.player.cid = "player";
			this.player.force = AG04Lib.Force.player;
			this.chrs.Add(this.player.uid, this.player);
			this.player.setCurrentValues();
		}
		
		/// <summary>
		/// Builds the save text in the tag layout that readInstance reads: turn, floor, difficulty
		/// and counters under scenario, then unit, map and target_found.
		/// </summary>
		public string getSnapshotString()
		{
			string res = string.Empty;

			//---polish oderd---
			res += "\t<scenario>\n";
			res += "\t\tturn=" + this.turn + "\n";
			res += "\t\tfnum=" + this.fnum + "\n";
			res += "\t\tdifficulty=" + this.difficulty + "\n";
			string wks = string.Empty;
			// Each counter is written as comma-separated "id:count" pairs, with the trailing comma
			// trimmed off; an empty counter gives an empty value.
			foreach (string key in defeatChrs.Keys)
			{
				wks += key + ":" + defeatChrs[key] + ",";
			}
			wks = wks.TrimEnd(",".ToCharArray());
			res += "\t\tdefeat=" + wks + "\n";

			wks = string.Empty;
			foreach (string key in captureChrs.Keys)
			{
				wks += key + ":" + captureChrs[key] + ",";
			}
			wks = wks.TrimEnd(",".ToCharArray());
			res += "\t\tcapture=" + wks + "\n";

			wks = string.Empty;
			foreach (string key in collectItems.Keys)
			{
				wks += key + ":" + collectItems[key] + ",";
			}
			wks = wks.TrimEnd(",".ToCharArray());
			res += "\t\tcorrect=" + wks + "\n";

			res += "\t</scenario>\n";

			wks = string.Empty;
			res += "\t<unit>\n";
			foreach (string key in this.chrs.Keys)
			{
				DisplayObject dsp = this.chrs[key];
				// The player is left out of the unit section because readInstance adds this.player
				// itself. Objects that are not a Chr, Trap or Item are not written either.
				if (dsp == player) { continue; }//player
				if (dsp is Chr)
				{
					wks += (dsp as Chr).getSnapshotString(false, 1);//normal object
				}
				else if (dsp is Trap)
				{
					wks += (dsp as Trap).getSnapshotString(1);//trap object
				}
				else if (dsp is Item)
				{
					wks += (dsp as Item).getSnapshotString(true, 1);//item object
				}
			}
			res += wks + "\t</unit>\n";

			res += "\t<map>\n";
			// The map section is written by the maze, and readInstance reads it back with
			// maze.ReadHash.
			res += this.maze.ToHashString();
			res += "\n</map>\n";

			res += "\t<target_found>\n";
			res += "\t\tflag\t=\t" + this.IsTargetFound.ToString() + "\n";
			res += "\t</target_found>\n";

			res = "<data>\n" + res + "\n</data>\n";

			return res;
		}
		/// <summary>
		/// Returns without changes when "scenario" or "target_found" is missing. Otherwise it
		/// replaces chrs, unitMap and trapMap with new dictionaries, so nothing from the previous
		/// floor is kept in them.
		/// </summary>
		public void readInstance(GameManager gm, Hash src)
		{
			//---unenough data---
			if (!src.ContainsKey("scenario")) { return; }

			if (!src.ContainsKey("target_found")) { return; }
			Hash targetfound = src.get("target_found") as Hash;
			this.IsTargetFound = bool.Parse(targetfound["flag"].ToString());

			this.chrs = new Dictionary<string, DisplayObject>();
			this.unitMap = new Dictionary<string, List<DisplayObject>>();
			this.trapMap = new Dictionary<string, List<Trap>>();

			var wkhs = src.get("scenario") as Hash;//reuse object

			this.turn = int.Parse(wkhs.get("turn") as string);
			this.fnum = int.Parse(wkhs.get("fnum") as string);
			this.difficulty = int.Parse(wkhs.get("difficulty") as string);
			string wks;
			string[] wksary;

			// The three counters are cleared and refilled in the same order as their save keys.
			// Pairs that do not split into exactly two parts are skipped, and int.Parse throws on
			// a non-numeric count.
			var dcList = new Dictionary<string, int>[] { defeatChrs, captureChrs, collectItems };
			string[] keyList = new string[] { "defeat", "capture", "correct" };
			for (int i = 0; i < keyList.Length; i++)
			{
				dcList[i].Clear();
				if (wkhs.ContainsKey(keyList[i]))
				{
					wks = wkhs.get(keyList[i]) as string;
					wksary = wks.Split(",".ToCharArray());
					foreach (string commandVal in wksary)
					{
						string[] query = commandVal.Split(":".ToCharArray());
						if (query.Length != 2) { continue; }
						dcList[i].Add(query[0], int.Parse(query[1]));
					}
				}
			}

			//---map read---
			var whs = src.get("map") as Hash;
			// mapdata and maprect are taken from the restored maze before the pathfinder and
			// placement checks use them.
			maze.ReadHash(whs);

			mapdata = maze.MapData;
			maprect = new Rect(0, 0, mapdata.GetLength(1), mapdata.GetLength(0));

			//---setup astar---
			AG04Lib.astar = new AStar(this.chrs, ExploreDataManager.mapdata);

			// this.player must already hold its uid and pos. It goes into chrs first, and
			// addDisplayObject then only puts it on its tile.
			this.player.setCurrentValues();

			//---Ctrl add player---
			this.chrs.Add(this.player.uid, this.player);

			this.addDisplayObject(this.player.pos, this.player);

			if (src.ContainsKey("unit"))
			{
				wkhs = src.get("unit") as Hash;
				foreach (string key in wkhs.Keys)
				{
					// Each saved unit is read inside its own try block, so an entry that throws is
					// skipped and the rest still load.
					try
					{
						var whs2 = wkhs.get(key) as Hash;

						//---UID mode---
						if (key.IndexOf(UIDHEAD_CHR) == 0)
						{
							Chr c = Chr.readInstance(key, whs2, this.sce);
							if (c != null)
							{
								this.addDisplayObject(c.pos, c);
							}
						}
						else if (key.IndexOf(UIDHEAD_TRAP) == 0)
						{
							Trap tw = Trap.readInstance(key, whs2);
							if (tw != null)
							{
								if (whs2.ContainsKey("master"))
								{
									string mst = whs2.get("master") as string;
									// A trap's master is only linked if that master was read
									// earlier in the Hash's enumeration order. Otherwise the trap
									// loads with no master.
									if (chrs.ContainsKey(mst))
									{
										tw.master = chrs[mst];
										if (tw.master == this.player) { tw.force = AG04Lib.Force.player; }
									}
								}

								// The trap's area is rebuilt from its saved pos and direction
								// before it is added to trapMap.
								tw.setArea(tw.pos, tw.direction, true, true, null);

								// A trap goes into trapMap only when addDisplayObject actually
								// added it to its tile.
								if (this.addDisplayObject(tw.pos, tw))
								{
									this.addTrapMap(tw);
								}
							}
						}
						else if (key.IndexOf(UIDHEAD_ITEM) == 0)
						{
							Item it = Item.readInstance(key, whs2);
							if (it != null)
							{
								this.addDisplayObject(it.pos, it);
							}
						}
					}
					catch (System.Exception) { }
				}
			}
		}
		#endregion

		#region [name,description getter methods]
		public string getName()
		{
			if (AG04Lib.langJP)
			{
				return this.nameJP;
			}
			else
			{
				return this.nameEN;
			}
		}
		/// <summary>
		/// The "!scename!" marker is replaced with the name, wrapped as &lt;&lt;name&gt;&gt; in JP
		/// and [[name]] in EN; for example, EN name "Cave" becomes "[[Cave]]".
		/// </summary>
		public string getDescription()
		{
			string rtn;
			if (AG04Lib.langJP)
			{
				rtn = this.descJP.Replace("!scename!", "<<" + this.getName() + ">>");
			}
			else
			{
				rtn = this.descEN.Replace("!scename!", "[[" + this.getName() + "]]");
			}

			return rtn;
		}
		public void setName(string strJP, string strEN)
		{
			this.nameJP = strJP;
			this.nameEN = strEN;
		}
		public void setDescription(string strJP, string strEN)
		{
			this.descJP = strJP;
			this.descEN = strEN;
		}

		private string dumpMapdata()
		{
			// The header gives the height first and then the width. In the rows, '.' marks a tile
			// with bit 0x01 and '*' marks any other tile.
			string acc = "[mapsize=" + mapdata.GetLength(0) + "," + mapdata.GetLength(1) + "]\n";
			for (int h = 0; h < mapdata.GetLength(0); h++)
			{
				for (int w = 0; w < mapdata.GetLength(1); w++)
				{
					if ((ExploreDataManager.mapdata[h, w] & 0x01) > 0)
					{
						acc += ".";
					}
					else
					{
						acc += "*";
					}
				}
				acc += "\n";
			}
			return acc;
		}
		#endregion
	}
}
