/*
 * Represents one item enchantment: a typed effect aimed at self or at a target, with integer
 * values, an attribute and a derived rank. Enchantments come either from text through read, whose
 * colon-separated format getSnapShotString writes back, or from createEnchant. createEnchant rolls
 * a type from a weighted table and scales its values by quality. It then returns the roll or folds
 * it into an existing entry of the same kind. Every path that sets or merges values ends with
 * calcRank, so rank stays in step with value. The static tables are built lazily on the first roll
 * and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using OBTANEX.Lib;

namespace OBTANEX.Explore {
	public class ItemEnchant {
		public ItemEnchant() {}
		
		public enum Target {
			self,
			target
		}
		
		public enum Type {
			atk_attr,
			atkup,
			defup,
			spdup,
			cancel,
			bind,
			poison,
			pal,
			sleep,
			resist,
			dmg,
			heal,
			tpup,
			mtdec,
			mtgain,
			trboost
		}
		
		private const string LABEL = "ItemEnchant";
		private static List<Type> typeDB;
		private static List<AG04Lib.Attr> attrList;
		private static string _tracemsg = string.Empty;
		
		public Type type;
		public Target target;
		/// <summary>
		/// Numeric parameters in the order the text format lists them. There is one for atkup,
		/// defup, spdup, cancel, tpup, resist and trboost, two for bind, poison, pal, sleep, dmg
		/// and heal, four for mtdec and mtgain, and none for atk_attr.
		/// </summary>
		public List<int> value;
		public List<string> valstr;
		public AG04Lib.Attr val_attr;
		/// <summary>
		/// Derived by calcRank from type, target and value; the text format never carries it.
		/// </summary>
		public float rank;
		
		/// <summary>
		/// Clears and drops both lists. calcRank reads value[0] for most types, so value must be
		/// set again before rank is recomputed.
		/// </summary>
		public void clean() {
			if (value != null) {
				value.Clear();
				value = null;
			}
			if (valstr != null) {
				valstr.Clear();
				valstr = null;
			}
		}
		
		public ItemEnchant clone() {
			var dest = new ItemEnchant();
			dest.type = type;
			dest.target = target;
			if (value != null) {
				dest.value = new List<int>();
				foreach (int val in value) {
					dest.value.Add(val);
				}
			}
			if (valstr != null) {
				dest.valstr = new List<string>();
				foreach (string val in valstr) {
					dest.valstr.Add(val);
				}
			}
			dest.val_attr = val_attr;
			// Rank is recomputed rather than copied; calcRank depends only on the copied fields,
			// so the result matches.
			dest.calcRank();
			return dest;
		}
		
		/// <summary>
		/// Parses 'target:type:args'. A first field of 's' means self and any other text means
		/// target, and the type must match an enum member name exactly. Too few fields, or an
		/// unknown type or attribute name, returns null. A non-numeric value makes int.Parse throw,
		/// and nothing here catches it. Example: 't:poison:12:3' gives target, poison, value [12,
		/// 3].
		/// </summary>
		public static ItemEnchant read(string src) {
			string[] s = src.Split(":".ToCharArray());
			if (s.Length < 2) {
				return null;
			}
			var new_efx = new ItemEnchant();
			if (s[0].Equals("s")) {
				new_efx.target = Target.self;
			} else {
				new_efx.target = Target.target;
			}
			var typevar = s[1];
			if (Enum.IsDefined(typeof(Type), typevar)) {
				new_efx.type = (Type)Enum.Parse(typeof(Type), typevar);
			} else {
				return null;
			}
			new_efx.valstr = new List<string>();
			new_efx.value = new List<int>();
			switch (new_efx.type) {
				case Type.atk_attr:
					{
						// s:atk_attr:{attrtype}
						if (s.Length < 3) {
							return null;
						}
						var attrvar1 = s[2];
						if (Enum.IsDefined(typeof(AG04Lib.Attr), attrvar1)) {
							new_efx.val_attr = (AG04Lib.Attr)Enum.Parse(typeof(AG04Lib.Attr), attrvar1);
						} else {
							return null;
						}
						break;
					}
				case Type.atkup: // s:atkup:{value}
				case Type.defup: // s:defup:{value}
				case Type.spdup: // s:spdup:{value}
				case Type.cancel: // s:cancel:{value}
				case Type.tpup:  // s:tpup:{value}
					if (s.Length < 3) {
						return null;
					}
					new_efx.value.Add(int.Parse(s[2]));
					break;
				case Type.bind: // s:bind:{value}:{rate}
				case Type.poison: // t:poison:{value}:{rate}
				case Type.pal: // s:pal:{value}:{rate}
				case Type.sleep: // s:sleep:{value}:{rate}
				case Type.dmg: // s:dmg:{value}:{rate}
				case Type.heal: // s:heal:{value}:{rate}
					if (s.Length < 4) {
						return null;
					}
					new_efx.value.Add(int.Parse(s[2]));
					new_efx.value.Add(int.Parse(s[3]));
					break;
				case Type.mtdec: // s:mtdec:{max}:{min}:{decvalue}:{maxvalue}
				case Type.mtgain: // s:mtgain:{max}:{min}:{decvalue}:{maxvalue}
					if (s.Length < 6) {
						return null;
					}
					new_efx.value.Add(int.Parse(s[2]));
					new_efx.value.Add(int.Parse(s[3]));
					new_efx.value.Add(int.Parse(s[4]));
					new_efx.value.Add(int.Parse(s[5]));
					break;
				case Type.resist: // s:resist:{attrtype}:{value}
					if (s.Length < 4) {
						return null;
					}
					var attrvar = s[2];
					new_efx.value.Add(int.Parse(s[3]));
					if (Enum.IsDefined(typeof(AG04Lib.Attr), attrvar)) {
						new_efx.val_attr = (AG04Lib.Attr)Enum.Parse(typeof(AG04Lib.Attr), attrvar);
					} else {
						return null;
					}
					break;
				case Type.trboost: // s:trboost:{attrtype}:{value}
					if (s.Length < 4) {
						return null;
					}
					new_efx.value.Add(int.Parse(s[3]));
					var attrvar2 = s[2];
					if (Enum.IsDefined(typeof(AG04Lib.Attr), attrvar2)) {
						new_efx.val_attr = (AG04Lib.Attr)Enum.Parse(typeof(AG04Lib.Attr), attrvar2);
					} else {
						return null;
					}
					break;
			}
			new_efx.calcRank();
			return new_efx;
		}
		
		/// <summary>
		/// Fills both tables once and leaves them alone on later calls.
		/// </summary>
		private static void createDB() {
			if (typeDB == null) {
				// Repeated entries act as weights. Of 22 entries, atkup and defup have 4 each,
				// atk_attr 3, cancel and spdup 2, and the other seven 1. tpup, mtdec, mtgain and
				// trboost are not listed, so createEnchant never rolls them.
				typeDB = new List<Type>();
				typeDB.Add(Type.atk_attr);
				typeDB.Add(Type.atk_attr);
				typeDB.Add(Type.atk_attr);
				typeDB.Add(Type.atkup);
				typeDB.Add(Type.atkup);
				typeDB.Add(Type.atkup);
				typeDB.Add(Type.atkup);
				typeDB.Add(Type.defup);
				typeDB.Add(Type.defup);
				typeDB.Add(Type.defup);
				typeDB.Add(Type.defup);
				typeDB.Add(Type.cancel);
				typeDB.Add(Type.cancel);
				typeDB.Add(Type.spdup);
				typeDB.Add(Type.spdup);
				typeDB.Add(Type.bind);
				typeDB.Add(Type.poison);
				typeDB.Add(Type.pal);
				typeDB.Add(Type.sleep);
				typeDB.Add(Type.resist);
				typeDB.Add(Type.dmg);
				typeDB.Add(Type.heal);
			}
			if (attrList == null) {
				// Attribute weights over 13 entries: slash, strike and stab 3 each; fire, ice,
				// shock and earth 1 each.
				attrList = new List<AG04Lib.Attr>();
				attrList.Add(AG04Lib.Attr.slash);
				attrList.Add(AG04Lib.Attr.slash);
				attrList.Add(AG04Lib.Attr.slash);
				attrList.Add(AG04Lib.Attr.strike);
				attrList.Add(AG04Lib.Attr.strike);
				attrList.Add(AG04Lib.Attr.strike);
				attrList.Add(AG04Lib.Attr.stab);
				attrList.Add(AG04Lib.Attr.stab);
				attrList.Add(AG04Lib.Attr.stab);
				attrList.Add(AG04Lib.Attr.fire);
				attrList.Add(AG04Lib.Attr.ice);
				attrList.Add(AG04Lib.Attr.shock);
				attrList.Add(AG04Lib.Attr.earth);
			}
		}
		
		/// <summary>
		/// Human-readable dump; unlike getSnapShotString it prints the attribute only for atk_attr
		/// and resist.
		/// </summary>
		public string getDebugStr() {
			string ret = "type["+ type.ToString() +"] targ["+ target.ToString() +"]";
			switch (type) {
				case Type.atk_attr:
				case Type.resist:
					ret += " attr["+ val_attr.ToString() +"]";
					break;
			}
			if (value != null) {
				ret += " value[";
				foreach (int val in value) {
					ret += val +" ";
				}
				ret += "]";
			}
			return ret;
		}
		
		/// <summary>
		/// Writes the format read parses: target letter, type name, the attribute for atk_attr,
		/// resist and trboost, then each value. Example: self, resist, fire, [-4] gives
		/// 's:resist:fire:-4'.
		/// </summary>
		public string getSnapShotString() {
			string ret = string.Empty;
			if (target == Target.self) {
				ret += "s:";
			} else {
				ret += "t:";
			}
			ret += type.ToString();
			if ((type == Type.atk_attr) || (type == Type.resist) || (type == Type.trboost)) {
				ret += ":"+val_attr.ToString();
			}
			if (value != null) {
				foreach (int val in value) {
					ret += ":"+val;
				}
			}
			return ret;
		}
		
		/// <summary>
		/// Rolls one random enchantment for an item. Quality is clamped to 0..100. Returns null
		/// when the rolled enchantment was merged into a matching entry of enchants, so the caller
		/// adds only a non-null result.
		/// </summary>
		public static ItemEnchant createEnchant(int quality, List<ItemEnchant> enchants, Item target) {
			if (typeDB == null) {
				createDB();
			}
			if (quality > 100) {
				quality = 100;
			}
			if (quality < 0) {
				quality = 0;
			}
			var new_efx = new ItemEnchant();
			new_efx.type = typeDB[AG04Lib.rnd(typeDB.Count)];
			
			// Keeps atk_attr to one per item. If the item disables attribute enchants or already
			// holds one, atk_attr rolls are redrawn until another type comes up.
			var inhibit = false;
			if (target.disableAttrEnchant) {
				inhibit = true;
			} else {
				foreach (var vars in enchants) {
					if (vars.type == Type.atk_attr) {
						inhibit = true;
						break;
					}
				}
			}
			if (inhibit) {
				while (new_efx.type == Type.atk_attr) {
					new_efx.type = typeDB[AG04Lib.rnd(typeDB.Count)];
				}
			}
			new_efx.valstr = new List<string>();
			new_efx.value = new List<int>();
			int f;
			int fRnd;
			int fPowUpRnd;
			switch(new_efx.type) {
				case Type.atk_attr: // s:atk_attr:{attrtype}
					new_efx.target = Target.self;
					while (true) {
						// Redraws until the attribute differs from the item's own atk_attr.
						new_efx.val_attr = attrList[AG04Lib.rnd(attrList.Count)];
						if (new_efx.val_attr != target.atk_attr) {
							break;
						}
					}
					break;
				case Type.atkup:
					new_efx.target = Target.self;
					// Value is a base plus two draws, and quality widens the second one. Example:
					// quality 100 gives fPowUpRnd (int)(100*0.06) = 6. A sum of zero becomes 1,
					// and a 10% roll flips the sign.
					f = -4;
					fRnd = 6;
					fPowUpRnd = (int)(quality * 0.06);
					f = f + AG04Lib.rnd(fRnd) + AG04Lib.rnd(fPowUpRnd);
					if (f == 0) {
						f = 1;
					}
					if (AG04Lib.rnd(100) < 10) {
						f = f*-1;
					}
					new_efx.value.Add(f);
					break;
				case Type.defup:
					new_efx.target = Target.self;
					f = -2;
					fRnd = 4;
					fPowUpRnd = (int)(quality * 0.04);
					f = f + AG04Lib.rnd(fRnd) + AG04Lib.rnd(fPowUpRnd);
					if (f == 0) {
						f = 1;
					}
					if (AG04Lib.rnd(100) < 10) {
						f = f*-1;
					}
					new_efx.value.Add(f);
					break;
				case Type.spdup:
					new_efx.target = Target.self;
					// Same scheme over a wider range: base -12, with quality 100 widening the
					// second draw to 12.
					f = -12;
					fRnd = 12;
					fPowUpRnd = (int)(quality * 0.12);
					f = f + AG04Lib.rnd(fRnd) + AG04Lib.rnd(fPowUpRnd);
					if (f == 0) {
						f = 1;
					}
					if (AG04Lib.rnd(100) < 10) {
						f = f*-1;
					}
					new_efx.value.Add(f);
					break;
				// cancel has no sign flip; a zero sum still becomes 1.
				case Type.cancel:
					new_efx.target = Target.target;
					f = 0;
					fRnd = 25;
					fPowUpRnd = (int)(quality * 0.25);
					f = f + AG04Lib.rnd(fRnd) + AG04Lib.rnd(fPowUpRnd);
					if (f == 0) {
						f = 1;
					}
					new_efx.value.Add(f);
					break;
				// The 25-wide draws give the first value and the 5-wide draws the second, matching
				// the {value}:{rate} pair of the text format.
				case Type.poison:
					new_efx.target = Target.target;
					f = 0;
					fRnd = 25;
					fPowUpRnd = (int)(quality * 0.25);
					f = f + AG04Lib.rnd(fRnd) + AG04Lib.rnd(fPowUpRnd);
					if (f == 0) {
						f = 1;
					}
					new_efx.value.Add(f);
					
					f = 0;
					fRnd = 5;
					fPowUpRnd = (int)(quality * 0.05);
					f = f + AG04Lib.rnd(fRnd) + AG04Lib.rnd(fPowUpRnd);
					if (f == 0) {
						f = 1;
					}
					new_efx.value.Add(f);
					break;
				case Type.bind:
				case Type.pal:
				case Type.sleep:
					// These default to the target, and a 10% roll moves them onto self, which
					// calcRank scores negatively.
					new_efx.target = Target.target;
					if (AG04Lib.rnd(100) < 10) {
						new_efx.target = Target.self;
					}
					f = 0;
					fRnd = 5;
					fPowUpRnd = (int)(quality * 0.05);
					f = f + AG04Lib.rnd(fRnd) + AG04Lib.rnd(fPowUpRnd);
					if (f == 0) {
						f = 1;
					}
					new_efx.value.Add(f);
					
					f = 0;
					fRnd = 3;
					// The quality term here is 0.02, so quality 100 adds a draw range of 2 beside
					// the base range of 3.
					fPowUpRnd = (int)(quality * 0.02);
					f = f + AG04Lib.rnd(fRnd) + AG04Lib.rnd(fPowUpRnd);
					if (f == 0) {
						f = 1;
					}
					new_efx.value.Add(f);
					break;
				case Type.resist:
					// s:resist:{attrtype}:{value}
					new_efx.target = Target.self;
					new_efx.val_attr = attrList[AG04Lib.rnd(attrList.Count)];
					f = -10;
					fRnd = 10;
					fPowUpRnd = (int)(quality * 0.1);
					f = f + AG04Lib.rnd(fRnd) + AG04Lib.rnd(fPowUpRnd);
					if (f == 0) {
						f = 1;
					}
					// The value is negated, so it mostly comes out between 1 and 10 less the
					// quality term. Only the 10% roll brings back the sign.
					f = f * -1;
					if (AG04Lib.rnd(100) < 10) {
						f = f*-1;
					}
					new_efx.value.Add(f);
					break;
				case Type.dmg:
				case Type.heal:
					// heal defaults to self and dmg to the target. Each has a 10% roll onto the
					// other side, which calcRank halves and negates.
					if (new_efx.type == Type.heal) {
						new_efx.target = Target.self;
						if (AG04Lib.rnd(100) < 10) {
							new_efx.target = Target.target;
						}
					} else {
						new_efx.target = Target.target;
						if (AG04Lib.rnd(100) < 10) {
							new_efx.target = Target.self;
						}
					}
					// power
					f = 0;
					fRnd = 10;
					fPowUpRnd = (int)(quality * 0.1);
					f = f + AG04Lib.rnd(fRnd) + AG04Lib.rnd(fPowUpRnd);
					if (f == 0) {
						f = 1;
					}
					new_efx.value.Add(f);
					// Second value, the rate, comes from a 15-wide draw plus up to
					// (int)(quality*0.15).
					f = 0;
					fRnd = 15;
					fPowUpRnd = (int)(quality * 0.15);
					f = f + AG04Lib.rnd(fRnd) + AG04Lib.rnd(fPowUpRnd);
					if (f == 0) {
						f = 1;
					}
					new_efx.value.Add(f);
					break;
				// Reached only by types absent from typeDB.
				default:
					return null;
			}
			// Folds the roll into a matching existing enchant instead of adding a duplicate,
			// recalculates that entry's rank and returns null. atk_attr has no case here, so it is
			// always returned as a new entry.
			switch(new_efx.type) {
				case Type.atkup:
				case Type.defup:
				case Type.spdup:
				case Type.cancel:
				case Type.tpup:
				case Type.mtdec:
				case Type.mtgain:
					// Matches on type alone. Values are summed index by index, and any sum landing
					// on zero becomes 1. Example: existing atkup [3] plus a roll of -3 gives [1].
					foreach(var vars in enchants) {
						if (vars.type == new_efx.type) {
							vars.value[0] += new_efx.value[0];
							if (vars.value[0] == 0) {
								vars.value[0] = 1;
							}
							if (new_efx.value.Count >= 2) {
								vars.value[1] += new_efx.value[1];
								if (vars.value[1] == 0) {
									vars.value[1] = 1;
								}
							}
							if (vars.value.Count >= 4) {
								vars.value[2] += new_efx.value[2];
								vars.value[3] += new_efx.value[3];
								if (vars.value[2] == 0) {
									vars.value[2] = 1;
								}
								if (vars.value[3] == 0) {
									vars.value[3] = 1;
								}
							}
							vars.calcRank();
							return null;
						}
					}
					break;
				case Type.bind:
				case Type.poison:
				case Type.pal:
				case Type.sleep:
					// The target must match as well. The first value is summed and the second
					// keeps the larger. Example: existing bind [5, 2] plus [3, 4] gives [8, 4].
					foreach(var vars in enchants) {
						if ((vars.type == new_efx.type) && (vars.target == new_efx.target)) {
							vars.value[0] += new_efx.value[0];
							if (vars.value[0] == 0) {
								vars.value[0] = 1;
							}
							if (new_efx.value[1] > vars.value[1]) {
								vars.value[1] = new_efx.value[1];
							}
							vars.calcRank();
							return null;
						}
					}
					break;
				case Type.dmg:
				case Type.heal:
					// Both values are summed, and a zero sum again becomes 1.
					foreach(var vars in enchants) {
						if ((vars.type == new_efx.type) && (vars.target == new_efx.target)) {
							vars.value[0] += new_efx.value[0];
							if (vars.value[0] == 0) {
								vars.value[0] = 1;
							}
							vars.value[1] += new_efx.value[1];
							if (vars.value[1] == 0) {
								vars.value[1] = 1;
							}
							vars.calcRank();
							return null;
						}
					}
					break;
				case Type.resist:
				case Type.trboost:
					// The attribute must match too, so resists against different attributes stay
					// separate entries.
					foreach(var vars in enchants) {
						if ((vars.type == new_efx.type) && (vars.target == new_efx.target) && (vars.val_attr == new_efx.val_attr)) {
							vars.value[0] += new_efx.value[0];
							if (vars.value[0] == 0) {
								vars.value[0] = 1;
							}
							vars.calcRank();
							return null;
						}
					}
					break;
			}
			new_efx.calcRank();
			return new_efx;
		}
		
		/// <summary>
		/// Scores the enchant from type and value. bind, pal, sleep, poison or dmg on self, or heal
		/// on the target, are halved and negated. Example: bind [10, 3] on the target gives
		/// 10*0.01*3/5 = 0.06, or -0.03 on self. resist [-5] gives 0.2, and dmg [10, 20] gives 0.2.
		/// tpup, mtdec, mtgain and trboost have no case and score 0.
		/// </summary>
		public void calcRank() {
			float p = 0;
			switch(type) {
				case Type.atk_attr:
					p = 0.1f;
					break;
				case Type.atkup:
					p = this.value[0] * 0.05f;
					break;
				case Type.defup:
					p = this.value[0] * 0.05f;
					break;
				case Type.spdup:
					p = this.value[0] * 0.005f;
					break;
				case Type.cancel:
					p = this.value[0] * 0.01f;
					break;
				case Type.bind:
				case Type.pal:
				case Type.sleep:
					p = this.value[0] * 0.01f * this.value[1] / 5f;
					if (target == Target.self) {
						p *= -0.5f;
					}
					break;
				case Type.poison:
					p = this.value[0] * 0.005f * this.value[1] /10f;
					if (target == Target.self) {
						p *= -0.5f;
					}
					break;
				case Type.dmg:
					p = this.value[0] / 20f * this.value[1] * 0.02f;
					if (target == Target.self) {
						p *= -0.5f;
					}
					break;
				case Type.heal:
					p = this.value[0] / 20f * this.value[1] * 0.02f;
					if (target == Target.target) {
						p *= -0.5f;
					}
					break;
				case Type.resist:
					p = this.value[0] * -0.04f;
					break;
			}
			this.rank = p;
		}
		
		/// <summary>
		/// Calls to both helpers compile away unless UNITY_EDITOR is defined.
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		private static void error(string msg) {
		}
		
		[Conditional("UNITY_EDITOR")]
		private static void trace(string msg, bool addLine = true, bool dispConsole = true) {
			_tracemsg += msg;
			if (addLine) {
				_tracemsg += "\n";
			}
			_tracemsg = string.Empty;
		}
	}
}
