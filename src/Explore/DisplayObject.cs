/*
 * Holds the state of one exploration object: render resource keys, stats, speed counters, skill
 * tables and five keyed "phase state" stores (flags, ints, strings, int lists, string lists) that
 * callers add, read and remove by key. readResourceSection fills the resource keys from a parsed
 * Hash, clone copies resource and speed settings into a fresh object, and clean drops references
 * and nulls the phase-state stores, so calling phase-state methods on a cleaned instance throws
 * NullReferenceException. DropDefine parses one comma-separated drop entry, and EfxQueue describes
 * a queued display or effect request aimed at a DisplayObject.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

using OBTANEX.DGraphics;
using OBTANEX.Lib;

namespace OBTANEX.Explore
{
	public class DisplayObject : IMultiLangMessage
	{


		/// <summary>
		/// Static buffer shared by every instance; trace appends to it and empties it when
		/// dispConsole is true.
		/// </summary>
		private static string _tracemsg = string.Empty;


		public GraphicObject graphic;

		public float scale = 1.0f;
		public string modelKey;
		public string textureKey;
		public string motionKey;
		public string appendKey = "none";
		public string iconKey;
		public string efxkey;

		public string uid = AG04Lib.UNDEFINED_UID;
		public AG04Lib.Force force = AG04Lib.Force.etc;

		public int hp = 1;
		public int mhp = 1;

		public int ap_sight = 100;
		public int ap_smell = 100;
		public int ap_sound = 100;

		public int spd = 100;
		public int spd_act = 1;
		public int int_act = 1;
		public int cnt_spd;
		public int cnt_int;
		public int waitCounter;

		public DPoint pos;
		public AG04Lib.Dir direction;

		public bool isAlive;

		public Dictionary<string, int>			pst_v	= new Dictionary<string, int>();
		public Dictionary<string, List<int>>	pst_vl	= new Dictionary<string, List<int>>();
		public Dictionary<string, string>		pst_s	= new Dictionary<string, string>();
		public Dictionary<string, List<string>>	pst_sl	= new Dictionary<string, List<string>>();
		public List<string>						pst_f	= new List<string>();

		public Dictionary<string, Skill>		sklDB;
		public Dictionary<string, List<Skill>>	slotDB;
		public List<Skill>						slot;
		public string							nextID;
		public ActionTask						targetInfo;
		public string							targetInfo_src;
		public bool								isSceTarget_main;
		public bool								isSceTarget_sub;
		public int								foundPt;

		public string	nameJP = "名称未定";
		public string	nameEN = "unknown";
		public string	descJP = "詳細未定";
		public string	descEN = "no description";

		public DisplayObject() {
		}

		/// <summary>
		/// Conditional removes calls outside UNITY_EDITOR builds, so their msg arguments are not
		/// even evaluated there.
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		private static void trace(string msg, bool addLine = true, bool dispConsole = false) {
			_tracemsg += msg;
			if (true == addLine) {
				_tracemsg += "\n";
			}

			if (true == dispConsole) {
				_tracemsg = string.Empty;
			}
		}

		[Conditional("UNITY_EDITOR")]
		private static void error(string msg) {
		}

		/// <summary>
		/// With clearDBInstance false, sklDB and slotDB are only dereferenced and their contents
		/// stay intact for any other holder; with true, each Skill is cleaned and the containers
		/// are emptied first. slot is emptied but stays non-null.
		/// </summary>
		public void clean(bool clearDBInstance = false) {
			// This chained assignment nulls appendKey too, not its "none" default, and resets uid
			// away from UNDEFINED_UID.
			modelKey =
			textureKey =
			motionKey =
			appendKey =
			iconKey =
			efxkey =
			uid = null;
			if (null != sklDB) {
				if (clearDBInstance) {
					foreach (Skill wkSkl in sklDB.Values) {
						wkSkl.clean(clearDBInstance);
					}
					sklDB.Clear();
				}
				sklDB = null;
			}
			if (null != slotDB) {
				if (clearDBInstance) {
					foreach (List<Skill> wkSt in slotDB.Values) {
						wkSt.Clear();
					}
					slotDB.Clear();
				}
				slotDB = null;
			}
			if (null != slot) {
				slot.Clear();
			}
			nextID = null;
			if (null != targetInfo) {
				targetInfo.clean();
			}
			targetInfo = null;
			targetInfo_src = null;
			if (null != pst_v) {
				pst_v.Clear();
				pst_v = null;
			}
			if (null != pst_s) {
				pst_s.Clear();
				pst_s = null;
			}
			if (null != pst_f) {
				pst_f.Clear();
				pst_f = null;
			}
			if (null != pst_vl) {
				foreach (List<int> wkVl in pst_vl.Values) {
					wkVl.Clear();
				}
				pst_vl.Clear();
				pst_vl = null;
			}
			if (null != pst_sl) {
				foreach (List<string> wkSl in pst_sl.Values) {
					wkSl.Clear();
				}
				pst_sl.Clear();
				pst_sl = null;
			}
		}

		/// <summary>
		/// Only resource keys, scale, force and speed settings are copied and both counters start
		/// at 0; hp, uid, pos, names, skills and phase state keep the new object's defaults (hp 1,
		/// UNDEFINED_UID, empty stores).
		/// </summary>
		public DisplayObject clone() {
			DisplayObject rtn = new DisplayObject();
			rtn.modelKey = modelKey;
			rtn.textureKey = textureKey;
			rtn.scale = this.scale;
			rtn.appendKey = this.appendKey;
			rtn.motionKey = this.motionKey;
			rtn.iconKey = this.iconKey;
			rtn.force = this.force;
			rtn.spd = this.spd;
			rtn.spd_act = this.spd_act;
			rtn.cnt_spd = 0;
			rtn.int_act = this.int_act;
			rtn.cnt_int = 0;
			rtn.efxkey = this.efxkey;
			return rtn;
		}

		public AG04Lib.Force getForce() {
			return force;
		}

		/// <summary>
		/// Removing before adding keeps one entry per key and moves it to the end of pst_f.
		/// </summary>
		public void addPhaseState(string key) {
			if (true == pst_f.Contains(key)) {
				pst_f.Remove(key);
			}
			pst_f.Add(key);
		}

		/// <summary>
		/// With isList the value is appended to the key's list, created if absent, so adding 3
		/// twice gives [3, 3]; otherwise the single value is replaced. Scalar and list stores are
		/// separate, so one key can exist in both.
		/// </summary>
		public void addPhaseState(string key, int value, bool isList = false) {
			if (true == isList) {
				List<int> wkList;
				if (true == pst_vl.ContainsKey(key)) {
					wkList = pst_vl[key];
				}
				else {
					wkList = new List<int>();
					pst_vl.Add(key, wkList);
				}
				wkList.Add(value);
				return;
			}
			if (true == pst_v.ContainsKey(key)) {
				pst_v.Remove(key);
			}
			pst_v.Add(key, value);
		}

		public void addPhaseState(string key, string value, bool isList = false) {
			if (true == isList) {
				List<string> wkList;
				if (true == pst_sl.ContainsKey(key)) {
					wkList = pst_sl[key];
				}
				else {
					wkList = new List<string>();
					pst_sl.Add(key, wkList);
				}
				wkList.Add(value);
				return;
			}
			if (true == pst_s.ContainsKey(key)) {
				pst_s.Remove(key);
			}
			pst_s.Add(key, value);
		}

		/// <summary>
		/// Clears the key from all five stores, whatever kind it was added as.
		/// </summary>
		public void removePhaseState(string key) {
			if (true == pst_f.Contains(key)) {
				pst_f.Remove(key);
			}
			if (true == pst_s.ContainsKey(key)) {
				pst_s.Remove(key);
			}
			if (true == pst_v.ContainsKey(key)) {
				pst_v.Remove(key);
			}
			if (true == pst_vl.ContainsKey(key)) {
				pst_vl.Remove(key);
			}
			if (true == pst_sl.ContainsKey(key)) {
				pst_sl.Remove(key);
			}
		}

		public bool getPhaseState_flag(string key) {
			return pst_f.Contains(key);
		}

		/// <summary>
		/// A missing key is inserted as int.MinValue and that value is returned, so reading alone
		/// makes hasPhaseState report the key afterwards.
		/// </summary>
		public int getPhaseState_val(string key) {
			if (false == pst_v.ContainsKey(key)) {
				pst_v.Add(key, int.MinValue);
			}
			return pst_v[key];
		}

		/// <summary>
		/// Like the int getter, a missing key is stored as string.Empty, which then counts for
		/// hasPhaseState.
		/// </summary>
		public string getPhaseState_str(string key) {
			if (false == pst_s.ContainsKey(key)) {
				pst_s.Add(key, string.Empty);
			}
			return pst_s[key];
		}

		/// <summary>
		/// Returns the stored list itself, so changes the caller makes are kept; an empty list
		/// created here does not count for hasPhaseState.
		/// </summary>
		public List<int> getPhaseState_vlist(string key) {
			List<int> wkList;
			if (false == pst_vl.ContainsKey(key)) {
				wkList = new List<int>();
				pst_vl.Add(key, wkList);
			}
			else {
				wkList = pst_vl[key];
			}
			return wkList;
		}

		public List<string> getPhaseState_slist(string key) {
			List<string> wkList;
			if (false == pst_sl.ContainsKey(key)) {
				wkList = new List<string>();
				pst_sl.Add(key, wkList);
			}
			else {
				wkList = pst_sl[key];
			}
			return wkList;
		}

		/// <summary>
		/// Scalar entries count even when they only hold a sentinel inserted by a getter, while
		/// list entries count only when non-empty.
		/// </summary>
		public bool hasPhaseState(string key) {
			if (true == pst_f.Contains(key)) { return true; }
			if (true == pst_s.ContainsKey(key)) { return true; }
			if (true == pst_v.ContainsKey(key)) { return true; }
			if (true == pst_vl.ContainsKey(key)) {
				if (0 < pst_vl[key].Count) {
					return true;
				}
			}
			if (true == pst_sl.ContainsKey(key)) {
				if (0 < pst_sl[key].Count) {
					return true;
				}
			}
			return false;
		}

		// 表示オブジェクトを特定するための文字列表項を返す
		public string getFQN() {
			// The result ends with a space; once clean has nulled uid, that part concatenates as
			// empty.
			return getName() + " " + uid + " ";
		}

		/// <summary>
		/// Returns false without touching dObj when "model" or "scale" is missing. Absent texture
		/// or motion resets those keys to null and appendKey goes back to "none", but absent
		/// iconkey or efxkey leaves the old values.
		/// </summary>
		public static bool readResourceSection(DisplayObject dObj, Hash src) {
			string[] kyList = new string[]{
				"model",
				"scale"
				};
			foreach (string ky in kyList) {
				if (false == src.ContainsKey(ky)) {
					return false;
				}
			}

			dObj.modelKey = src.get("model") as string;
			if (true == src.ContainsKey("texture")) {
				dObj.textureKey = src.get("texture") as string;
			}
			else {
				dObj.textureKey = null;
			}

			if (true == src.ContainsKey("motion")) {
				dObj.motionKey = src.get("motion") as string;
			}
			else {
				dObj.motionKey = null;
			}

			// Invariant culture parses "1.5" the same under any locale; a non-numeric value throws
			// FormatException, and a non-string value becomes null through as and throws
			// ArgumentNullException.
			dObj.scale = float.Parse(src.get("scale") as string, CultureInfo.InvariantCulture);

			dObj.appendKey = "none";
			if (true == src.ContainsKey("append")) {
				dObj.appendKey = src.get("append") as string;
			}

			if (true == src.ContainsKey("iconkey")) {
				dObj.iconKey = src.get("iconkey") as string;
			}

			if (true == src.ContainsKey("efxkey")) {
				dObj.efxkey = src.get("efxkey") as string;
			}

			return true;
		}

		public string getName() {
			// gender stays empty, so the result is just the name for the active language.
			string gender = string.Empty;
			if (true == AG04Lib.langJP) {
				return nameJP + gender;
			}
			return nameEN + gender;
		}

		public string getDescription() {
			if (true == AG04Lib.langJP) {
				return descJP;
			}
			return descEN;
		}

		public void setName(string strJP, string strEN) {
			nameJP = strJP;
			nameEN = strEN;
		}

		public void setDescription(string strJP, string strEN) {
			descJP = strJP;
			descEN = strEN;
		}

	}

	public struct DropDefine
	{
		public int rate;
		public int value;
		public int valrnd;
		public List<string> list;
		/// <summary>
		/// Expects rate,value,valrnd then one or more list items; "50,10,5,a,b" gives rate 50,
		/// value 10, valrnd 5 and list [a, b]. Fewer than four fields or any unparsable number sets
		/// rate -1 and list null.
		/// </summary>
		public DropDefine(string src) {
			string[] workList = src.Split(",".ToCharArray());
			if (workList.Length < 4) {
				rate = -1;
				value = 0;
				valrnd = 0;
				list = null;
				return;
			}
			try {
				rate = int.Parse(workList[0]);
				value = int.Parse(workList[1]);
				valrnd = int.Parse(workList[2]);
				list = new List<string>();
				for (int idx = 3;idx < workList.Length;idx ++) {
					list.Add(workList[idx]);
				}
			}
			catch {
				rate = -1;
				value = 0;
				valrnd = 0;
				list = null;
			}
		}
		/// <summary>
		/// A rate of 0 also counts as invalid, as does the -1 set on parse failure.
		/// </summary>
		public bool isValid() {
			return (0 < rate);
		}
		/// <summary>
		/// Copies of this struct share the same list object, so Clear empties it for every copy,
		/// while the null assignment affects only this copy.
		/// </summary>
		public void clean() {
			if ( null != list) {
				list.Clear();
			}
			list = null;
		}
	}

	public class EfxQueue
	{
		public enum Types
		{
			None = 0,
			DispShow,
			DispHide,
			SetAnimation,
			MovePos,
			Text,
			Effect,
			Effect_ON,
			Effect_OFF,
			Camera,
			StartInput,
			SoundEffPlay,
			TurnEnd
		}

		public Types type;
		public DisplayObject target;
		public string text;
		public Color color;
		public AG04Lib.Dir direction = AG04Lib.Dir.None;
		public DPoint pos;
		public float scale = 1.0f;
		public string key;
		public AG04Lib.EffectType EffectType;
		public float value;
		public bool needCheckQueue = true;

		public EfxQueue(Types type) {
			this.type = type;
		}

		/// <summary>
		/// Only the object and text references are dropped; type, position, key and the other
		/// values stay as they were.
		/// </summary>
		public void clean() {
			target = null;
			text = null;
		}
	}
}
