using System;
using System.Collections.Generic;
using OBTANEX.Lib;

namespace OBTANEX.Explore
{
	/// <summary>
	/// One effect of a skill, a usable item or a trap, written "type:values[:attr[:flags]]":
	/// values are comma separated numbers (power, or turns for a status), attr an AG04Lib.Attr
	/// name or "-", flags letters s (self only), o (others only), f (hits allies too) and the
	/// kinds it affects, c (characters, the default), t (traps), i (items).
	/// For example "dmg:12:fire", "heal:30", "poison:3,5".
	/// </summary>
	public struct SkillElement
	{
		public enum Type { dmg, heal, tp, poison, bind, pal, sleep, atkdn, defdn, spddn, atkup, defup, spdup }
		public enum TypeCat { atk, def, etc, ctr }

		/// <summary>What each type is: harm, help or other.</summary>
		public static Dictionary<Type, TypeCat> ElementType = new Dictionary<Type, TypeCat>
		{
			{ Type.dmg, TypeCat.atk }, { Type.heal, TypeCat.def }, { Type.tp, TypeCat.etc },
			{ Type.poison, TypeCat.atk }, { Type.bind, TypeCat.atk }, { Type.pal, TypeCat.atk }, { Type.sleep, TypeCat.atk },
			{ Type.atkdn, TypeCat.atk }, { Type.defdn, TypeCat.atk }, { Type.spddn, TypeCat.atk },
			{ Type.atkup, TypeCat.def }, { Type.defup, TypeCat.def }, { Type.spdup, TypeCat.def },
		};

		public Type type;
		public int[] values;
		public AG04Lib.Attr attr;
		/// <summary>0 anyone, 1 the actor only, 2 anyone but the actor.</summary>
		public int selfMode;
		public bool ffMode;
		/// <summary>Characters, traps, items.</summary>
		public bool[] affects;

		/// <summary>Null when the text is not a valid element.</summary>
		public static SkillElement? readElement(string src, bool isTrap)
		{
			if (src == null)
			{
				return null;
			}
			string[] f = src.Trim().Split(':');
			SkillElement e = new SkillElement();
			if (!Enum.IsDefined(typeof(Type), f[0]) || f.Length < 2)
			{
				return null;
			}
			e.type = (Type)Enum.Parse(typeof(Type), f[0]);
			e.values = AG04Lib.parseCSV(f[1], ",", f[1].Split(',').Length);
			if (e.values == null)
			{
				return null;
			}
			e.attr = AG04Lib.Attr.none;
			if (f.Length >= 3 && Enum.IsDefined(typeof(AG04Lib.Attr), f[2]))
			{
				e.attr = (AG04Lib.Attr)Enum.Parse(typeof(AG04Lib.Attr), f[2]);
			}
			string flags = f.Length >= 4 ? f[3] : string.Empty;
			e.selfMode = flags.Contains("s") ? 1 : (flags.Contains("o") ? 2 : 0);
			e.ffMode = flags.Contains("f");
			bool any = flags.Contains("c") || flags.Contains("t") || flags.Contains("i");
			e.affects = new bool[] { !any || flags.Contains("c"), flags.Contains("t"), flags.Contains("i") };
			return e;
		}

		/// <summary>Every line as an element; null when any line is not valid.</summary>
		public static List<SkillElement> read(string[] src, bool isTrap)
		{
			if (src == null)
			{
				return null;
			}
			List<SkillElement> list = new List<SkillElement>();
			foreach (string s in src)
			{
				SkillElement? e = readElement(s, isTrap);
				if (e == null)
				{
					return null;
				}
				list.Add((SkillElement)e);
			}
			return list;
		}

		/// <summary>Leaves the element itself as it is: callers clean copies in foreach.</summary>
		public void clean()
		{
		}

		public string getDebugStr()
		{
			return type + ":" + string.Join(",", values) + ":" + attr + " self=" + selfMode + " ff=" + ffMode;
		}
	}
}
