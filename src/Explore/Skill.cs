using System;
using System.Collections.Generic;
using OBTANEX.Lib;

namespace OBTANEX.Explore
{
	/// <summary>
	/// An ability of a character, read from its "skldata": type (attack or support), targ (self,
	/// grid or dir), range (cells), efx1..efx3 (SkillElement lines) and motion (an animation key).
	/// </summary>
	public class Skill
	{
		public enum TypeAndAttr { attack, support }
		public enum TargetType { self, grid, dir }
		public enum MoveType { walk, blow }

		public string id;
		public TypeAndAttr type;
		public TargetType targ;
		public int targ_range = 1;
		public List<SkillElement> elements;
		public string motion;

		// Bound by prepare just before the skill is carried out.
		public DisplayObject actor;
		public DPoint pos;
		public AG04Lib.Dir dir;

		/// <summary>Null when a field is missing or wrong.</summary>
		public static Skill read(string key, Hash h)
		{
			if (key == null || h == null || !h.ContainsKey("type") || !h.ContainsKey("targ"))
			{
				return null;
			}
			Skill s = new Skill();
			s.id = key;
			if (!Enum.TryParse(h["type"] as string, out s.type) || !Enum.TryParse(h["targ"] as string, out s.targ))
			{
				return null;
			}
			if (h.ContainsKey("range") && !int.TryParse(h["range"] as string, out s.targ_range))
			{
				return null;
			}
			s.motion = h["motion"] as string;
			s.elements = new List<SkillElement>();
			foreach (string k in new string[] { "efx1", "efx2", "efx3" })
			{
				if (!h.ContainsKey(k))
				{
					continue;
				}
				SkillElement? e = SkillElement.readElement(h[k] as string, false);
				if (e == null)
				{
					return null;
				}
				s.elements.Add((SkillElement)e);
			}
			return s;
		}

		public void prepare(DisplayObject actor, DPoint pos, AG04Lib.Dir dir)
		{
			this.actor = actor;
			this.pos = pos;
			this.dir = dir;
		}

		public void clean(bool clearDBInstance)
		{
			actor = null;
			pos = null;
			if (clearDBInstance && elements != null)
			{
				elements.Clear();
			}
		}
	}
}
