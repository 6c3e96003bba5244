using System;
using System.Collections.Generic;
using OBTANEX.Explore;

namespace OBTANEX.Lib
{
	/// <summary>
	/// The game's rules and master data: the item, trap and equipment-display tables (init), the
	/// shared enums, grid helpers, the experience curve and the seeded rnd.
	/// </summary>
	public static class AG04Lib
	{
		public enum Equip { none = 0, NONE = none, weapon, shield, head, body, arm, leg, back, ring1, ring2, amulet, handL, handR, armL, armR }
		public enum Attr { none = 0, slash, strike, stab, fire, ice, shock, earth, pal, poison, sleep, sound, flash, smell }
		/// <summary>Facing: Down is +Y (0 degrees), Right +X, Up -Y, Left -X.</summary>
		public enum Dir { Up, Down, Left, Right, None }
		/// <summary>How a trap's area turns: with its facing, or not at all.</summary>
		public enum DirUnit { dir, fix }
		public enum UnitType { None, Chr, Item, Trap, TrapStackable }
		public enum Target { enemy, ally, both }
		[Flags]
		public enum EffectType { SpeedFast = 1, SpeedNormal = 2, SpeedSlow = 4, SizeSmall = 8, SizeNormal = 16, SizeBig = 32 }
		public enum Force { etc, player, enemy }

		public const string UNDEFINED_UID = "undefined";
		public const int MAPSIZE_MIN = 10;
		public const string DEFAULT_SCENARIO_PATH = "sys/scenario/s01";
		private const int TIPS_NUM = 6;

		public static bool langJP = true;
		public static string[] ItemMaterialKeyList = new string[] { "mat1", "mat2", "mat3", "mat4" };
		public static List<string> GOODSTATUS = new List<string> { "atkup", "defup", "spdup", "rage" };
		public static List<string> BADSTATUS = new List<string> { "atkdn", "defdn", "spddn", "bind", "poison", "pal", "sleep" };

		public static Dictionary<string, Item> itemDB;
		public static Dictionary<string, Trap> trapDB;
		public static Dictionary<string, List<EquipDefine>> eqdDB;
		public static Dictionary<string, float> itemPriceRateDB;
		public static AStar astar;

		private static Random _TipsRandom = new Random();

		/// <summary>
		/// Reads sys/data/item (category, then item id; "shop=on" lists it in the shop, "sort=n"
		/// orders it), sys/data/trap (trap id, with "sort=n" in its info) and sys/data/eqd
		/// (append key, then lines of EquipDefine).
		/// </summary>
		public static void init()
		{
			itemDB = new Dictionary<string, Item>();
			trapDB = new Dictionary<string, Trap>();
			eqdDB = new Dictionary<string, List<EquipDefine>>();
			itemPriceRateDB = new Dictionary<string, float>();

			Hash items = Hash.loadHashResource("sys/data/item");
			foreach (string cat in items.Keys)
			{
				Hash group = items[cat] as Hash;
				foreach (string id in group.Keys)
				{
					Hash src = group[id] as Hash;
					Item it = Item.read(cat, id, src);
					if (it == null)
					{
						continue;
					}
					it.is_show_shop = "on".Equals(src["shop"]);
					if (src.ContainsKey("sort"))
					{
						it.sortIndex = int.Parse(src["sort"] as string);
					}
					itemDB.Add(id, it);
				}
			}

			Hash traps = Hash.loadHashResource("sys/data/trap");
			foreach (string id in traps.Keys)
			{
				Hash src = traps[id] as Hash;
				Trap t = Trap.read(id, src);
				if (t == null)
				{
					continue;
				}
				Hash info = src["info"] as Hash;
				if (info.ContainsKey("sort"))
				{
					t.sortIndex = int.Parse(info["sort"] as string);
				}
				trapDB.Add(id, t);
			}

			Hash eqd = Hash.loadHashResource("sys/data/eqd");
			foreach (string key in eqd.Keys)
			{
				List<EquipDefine> list = new List<EquipDefine>();
				foreach (string line in eqd[key] as string[])
				{
					EquipDefine d = EquipDefine.read(line);
					if (d.modelkey != null)
					{
						list.Add(d);
					}
				}
				eqdDB.Add(key, list);
			}
		}

		/// <summary>0 to n-1 from the game's seeded sequence; 0 when n is 0.</summary>
		public static int rnd(int n)
		{
			return DRandom.Range(0, n);
		}

		/// <summary>count integers split by delim, or null when the count or a field is wrong.</summary>
		public static int[] parseCSV(string src, string delim, int count)
		{
			if (src == null)
			{
				return null;
			}
			string[] fields = src.Split(new string[] { delim }, StringSplitOptions.None);
			if (fields.Length != count)
			{
				return null;
			}
			int[] result = new int[count];
			for (int i = 0; i < count; i++)
			{
				if (!int.TryParse(fields[i].Trim(), out result[i]))
				{
					return null;
				}
			}
			return result;
		}

		/// <summary>The experience needed to go from lv to lv+1.</summary>
		public static int getNextExp(int lv)
		{
			return lv * lv * 10 + 10;
		}

		public static string getExpStr(int lv, int exp)
		{
			return exp + "/" + getNextExp(lv);
		}

		/// <summary>The attack effects with the hit effect of the attribute.</summary>
		public static string[] getAttrEffects(Attr at, string[] cur)
		{
			string[] result = (string[])cur.Clone();
			switch (at)
			{
				case Attr.slash:
				case Attr.strike:
				case Attr.stab:
				case Attr.fire:
				case Attr.ice:
				case Attr.shock:
				case Attr.earth:
				case Attr.pal:
				case Attr.poison:
				case Attr.sleep:
					result[1] = "dmg_" + at.ToString();
					break;
			}
			return result;
		}

		/// <summary>
		/// A new item for a floor: a stack of value+rnd(valrnd+1), or equipment with that modifier
		/// and enchantments whose quality grows with the difficulty.
		/// </summary>
		public static Item createItem(string id, int value, int valrnd, int difficulty)
		{
			if (id == null || !itemDB.ContainsKey(id))
			{
				return null;
			}
			Item it = itemDB[id].clone(true);
			int v = Math.Max(0, value + rnd(valrnd + 1));
			if (it.type != Item.ItemType.equip)
			{
				it.stackNum = Math.Max(1, v);
				return it;
			}
			it.modVal = v;
			int quality = it.disableDiffcultyQuality ? 0 : difficulty / 4;
			int num = rnd(3);
			for (int i = 0; i < num; i++)
			{
				if (it.enchant == null)
				{
					it.enchant = new List<ItemEnchant>();
				}
				ItemEnchant e = ItemEnchant.createEnchant(quality, it.enchant, it);
				if (e != null)
				{
					it.enchant.Add(e);
				}
			}
			return it;
		}

		/// <summary>One of the loading tips of the message table, at random.</summary>
		public static string GetTips()
		{
			return MsgLib.get("tips/" + (_TipsRandom.Next(TIPS_NUM) + 1));
		}

		public static float Dir2Deg(Dir d)
		{
			switch (d)
			{
				case Dir.Right: return 90f;
				case Dir.Up: return 180f;
				case Dir.Left: return 270f;
				default: return 0f;
			}
		}

		/// <summary>The facing of a unit step.</summary>
		public static Dir DPointToDir(DPoint unit)
		{
			return getDirection(new DPoint(0, 0), unit);
		}

		/// <summary>The facing from one cell toward another, along the longer axis.</summary>
		public static Dir getDirection(DPoint from, DPoint to)
		{
			int dx = to.X - from.X;
			int dy = to.Y - from.Y;
			if (dx == 0 && dy == 0)
			{
				return Dir.None;
			}
			if (Math.Abs(dx) >= Math.Abs(dy))
			{
				return dx > 0 ? Dir.Right : Dir.Left;
			}
			return dy > 0 ? Dir.Down : Dir.Up;
		}

		/// <summary>
		/// True when every cell on the straight line between the two has the flag bits in map
		/// ([y, x]) and, with an area, lies inside it.
		/// </summary>
		public static bool isReachable(DPoint from, DPoint to, int[,] map, List<DPoint> area, int flag)
		{
			int dx = Math.Abs(to.X - from.X), dy = Math.Abs(to.Y - from.Y);
			int sx = from.X < to.X ? 1 : -1, sy = from.Y < to.Y ? 1 : -1;
			int err = dx - dy;
			int x = from.X, y = from.Y;
			while (true)
			{
				if (y < 0 || x < 0 || y >= map.GetLength(0) || x >= map.GetLength(1) || (map[y, x] & flag) == 0)
				{
					return false;
				}
				if (area != null && !area.Contains(new DPoint(x, y)))
				{
					return false;
				}
				if (x == to.X && y == to.Y)
				{
					return true;
				}
				int e2 = err * 2;
				if (e2 > -dy)
				{
					err -= dy;
					x += sx;
				}
				if (e2 < dx)
				{
					err += dx;
					y += sy;
				}
			}
		}
	}
}
