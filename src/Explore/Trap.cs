/*
 * Models a trap on the exploration map. read builds a catalogue entry from a parsed Hash, section
 * by section, and returns null if any required section is missing or fails. readInstance rebuilds
 * a placed trap by cloning the catalogue entry in AG04Lib.trapDB that matches the saved cid, then
 * applies the saved hp, mhp, position, direction and used materials. getSnapshotString writes
 * those same keys. clone gives each instance its own area objects and per-turn state containers,
 * but shares the action list and the material, rec_rate and rec_gain arrays with the catalogue
 * entry.
 */
using UnityEngine;
using System.Collections.Generic;
using OBTANEX.Lib;

namespace OBTANEX.Explore
{
	/// <summary>
	/// A pending placement: the cell, the facing and the trap id to place there.
	/// </summary>
	public struct TrapQueue
	{
		public DPoint pos;		//placed position
		public AG04Lib.Dir dir;	//placed direction
		public string type;		//queued trap id

		public TrapQueue (DPoint _pos, AG04Lib.Dir _dir, string _type)
		{
			pos = new DPoint (_pos.X, _pos.Y);
			dir = _dir;
			type = _type;
		}
	}

	public class Trap : DisplayObject, IAreaInfo , IMultiLangMessage{
		private const string LABEL = "Trap";
		/// <summary>
		/// Set from the "remain" key; a name that matches no value falls back to exec.
		/// </summary>
		public enum RemainType{
			exec,
			time,
			last,
		}

		public bool isActive = false;
		public AG04Lib.Target target = AG04Lib.Target.enemy;
		public string cid;
		public int lv;

		/// <summary>
		/// Default placement reach; replaced when the info section has a "put_range" key.
		/// </summary>
		public int put_range = 3;
		public bool put_wall = false;
		public RemainType remainType = RemainType.exec;
		public bool isStackable = false;
		public AreaInfo areaInfo;
		public AreaInfo execArea;
		public AG04Lib.DirUnit turn;
		public List<SkillElement> action;

		public DisplayObject master;
		public bool hook = false;
		/// <summary>
		/// Zeroed by resetTurnState and by clone; actlimit is its configured ceiling from
		/// "actlimit".
		/// </summary>
		public int actcounter = 0;
		public int actlimit = 1;
		public int targnum = 1;
		public bool recycled = false;
		/// <summary>
		/// The four-slot layout matches the count of 4 that readInfoSec passes to parseCSV.
		/// </summary>
		public int[] material = new int[4];
		public int[] rec_rate = new int[4];
		public int[] rec_gain = new int[4];
		/// <summary>
		/// Null on a catalogue entry. clone gives each instance a zeroed array of four, and
		/// readInstance replaces it with saved values.
		/// </summary>
		public int[] usedMat;
		public int act = 1;
		public int sortIndex = -1;

		public bool isRotate = true;

		private static string _tracemsg = string.Empty;

		public Trap(string key)
		{
			cid = key;
		}

		//Data
		public void clean(bool clearDBInstance){
			base.clean (clearDBInstance);
			cid = null;
			if (areaInfo != null) {
				areaInfo.clean (clearDBInstance);
				areaInfo = null;
			}
			if (execArea != null) {
				execArea.clean (clearDBInstance);
			}
			// A clone shares its action list with the catalogue entry, so only clearDBInstance
			// empties it.
			if (action != null && clearDBInstance) {
				foreach (var ae in action)
					ae.clean ();
				action.Clear ();
			}
			master = null;
			// On a clone these arrays belong to the catalogue entry, so only this instance's
			// reference is dropped.
			material = null;
			rec_rate = null;
			rec_gain = null;
			usedMat = null;

		}

		/// <summary>
		/// Produces a fresh instance from a catalogue entry. It calls clone on both areaInfo and
		/// execArea, so both must be set; readTargetSec sets both whenever read succeeds.
		/// </summary>
		public Trap clone(){
			Trap rv = new Trap (this.cid);
			//chars
			rv.isActive = this.isActive;
			rv.target = this.target;
			rv.remainType = this.remainType;
			rv.isStackable = this.isStackable;
			rv.areaInfo = this.areaInfo.clone ();
			rv.execArea = this.execArea.clone ();
			rv.turn = this.turn;
			// Shared by reference, which is why clean empties it only when clearDBInstance is
			// true.
			rv.action = this.action;
			rv.hook = this.hook;
			rv.actlimit = this.actlimit;
			rv.targnum = this.targnum;
			rv.ap_sight = this.ap_sight;
			rv.ap_smell = this.ap_smell;
			rv.ap_sound = this.ap_sound;
			rv.material = this.material;
			rv.rec_gain = this.rec_gain;
			rv.rec_rate = this.rec_rate;
			rv.act = this.act;
			rv.put_range = this.put_range;
			rv.put_wall = this.put_wall;
			rv.nameEN = this.nameEN;
			rv.nameJP = this.nameJP;
			rv.descEN = this.descEN;
			rv.descJP = this.descJP;
			rv.mhp = this.mhp;
			// A clone always starts at full health; readInstance then applies the saved "hp" if
			// present.
			rv.hp = this.mhp;
			rv.lv = this.lv;

			rv.iconKey = this.iconKey;
			rv.modelKey = this.modelKey;
			rv.textureKey = this.textureKey;
			rv.scale = this.scale;
			rv.appendKey = this.appendKey;
			rv.motionKey = this.motionKey;

			rv.force = this.force;
			rv.spd = this.spd;
			rv.cnt_spd = 0;
			rv.int_act = this.int_act;
			rv.cnt_int = 0;

			// New containers per instance, so resetTurnState on one trap never clears another
			// trap's state.
			rv.pst_v = new Dictionary<string, int> ();
			rv.pst_s = new Dictionary<string, string> ();
			rv.pst_f = new List<string> ();
			rv.pst_vl = new Dictionary<string, List<int>> ();
			rv.pst_sl = new Dictionary<string, List<string>> ();

			rv.usedMat = new int[4];

			rv.sortIndex = sortIndex;
			rv.isRotate = isRotate;
			return rv;
		}

		public void resetTurnState(){
			actcounter = 0;
			pst_v.Clear ();
			pst_s.Clear ();
			pst_f.Clear ();
			pst_vl.Clear ();
			pst_sl.Clear ();
		}

		/// <summary>
		/// Stores the position and facing on the trap itself and passes them, with the map options,
		/// to areaInfo.
		/// </summary>
		public void setArea(DPoint _pos, AG04Lib.Dir _dir, bool useMapData, bool useLandform, int[,] mdata = null){
			pos = new DPoint (_pos.X, _pos.Y);
			direction = _dir;
			areaInfo.setArea (pos, direction, useMapData, useLandform, mdata);
		}

		public List<DPoint> getArea(){
			return areaInfo.getArea ();
		}

		/// <summary>
		/// Uses the given position and facing instead of the trap's stored pos and direction, so a
		/// candidate spot can be tested.
		/// </summary>
		public List<DPoint> getArea(DPoint _pos, AG04Lib.Dir _dir, bool useMapData, bool useLandform, int[,] mdata = null){
			return areaInfo.getArea (_pos, _dir, useMapData, useLandform, mdata);
		}

		public List<DPoint> getExecArea(){
			return execArea.getArea ();
		}

		public List<DPoint> getExecArea(DPoint _pos, AG04Lib.Dir _dir, bool useMapData, bool useLandform, int[,] mdata = null){
			return execArea.getArea (_pos, _dir, useMapData, useLandform, mdata);
		}
		/// <summary>
		/// A trap has no attack of its own: it reports its master's attack, or 0 when it has no
		/// master.
		/// </summary>
		public int getAtk(){
			if (master == null) return 0;
			else {
				var chr = master as Chr;
				return chr.getAtk ();
			}
		}

		public int getDef(){
			return 0;
		}

		//static method
		public static Trap read(string key, Hash src){
			if ((key == null) || (src == null))
				return null;

			var rv = new Trap (key);
			if (!src.ContainsKey ("info") || !readInfoSec (rv, src["info"] as Hash))
				return null;
			if (!src.ContainsKey ("target") || !readTargetSec (rv, src["target"] as Hash))
				return null;
			if (!src.ContainsKey ("resource") || !readResourceSection (rv, src["resource"] as Hash))
				return null;

			if (src.ContainsKey ("action")) {
				if (!readActionSec (rv, src ["action"] as string[]))
					return null;
			} else {
				rv.action = null;
			}

			return rv;
		}

		private static bool readInfoSec(Trap t, Hash src){
			if ((t == null) ||(src == null))
				return false;

			//validate
			string[] validKeys = new string[] {
				"nameJP",
				"nameEN",
				"mhp",
				"lv",
			};
			foreach (string k in validKeys) {
				if (!src.ContainsKey (k))
					return false;
			}

			t.nameJP = src ["nameJP"] as string;
			t.nameEN = src ["nameEN"] as string;

			// Turns the two-character sequence backslash-n into a real line break.
			if (src.ContainsKey ("descJP"))
				t.descJP = src ["descJP"].ToString ().Replace ("\\n", "\n");
			if (src.ContainsKey ("descEN"))
				t.descEN = src ["descEN"].ToString ().Replace ("\\n", "\n");

			// Only the exact string "on" enables the flag; any other value keeps the default
			// false.
			if (src.ContainsKey ("active") && (src ["active"] as string).Equals ("on"))
				t.isActive = true;

			t.mhp = int.Parse (src ["mhp"] as string);
			t.lv = int.Parse (src ["lv"] as string);

			if(src.ContainsKey("ap_sight"))
				t.ap_sight = int.Parse(src["ap_sight"] as string);
			if(src.ContainsKey("ap_smell"))
				t.ap_smell = int.Parse(src["ap_smell"] as string);
			if(src.ContainsKey("ap_sound"))
				t.ap_sound = int.Parse(src["ap_sound"] as string);

			if(src.ContainsKey("act"))
				t.act = int.Parse(src["act"] as string);
			if (src.ContainsKey ("material")) {
				// If parsing does not yield an array, the default zeroed array of four is kept.
				var ary = AG04Lib.parseCSV (src ["material"] as string, ",", 4);
				if (ary != null)
					t.material = ary;
			}
			if (src.ContainsKey ("rec_rate")) {
				var ary = AG04Lib.parseCSV (src ["rec_rate"] as string, ",", 4);
				if (ary != null)
					t.rec_rate = ary;
			}
			if (src.ContainsKey ("rec_gain")) {
				var ary = AG04Lib.parseCSV (src ["rec_gain"] as string, ",", 4);
				if (ary != null)
					t.rec_gain = ary;
			}

			if (src.ContainsKey ("target")) {
				string tmp = src ["target"] as string;
				// Needs an exact enum name such as "enemy"; anything else falls back to enemy.
				if (System.Enum.IsDefined (typeof(AG04Lib.Target), tmp))
					t.target = (AG04Lib.Target)System.Enum.Parse (typeof(AG04Lib.Target), tmp);
				else
					t.target = AG04Lib.Target.enemy;
			}

			if (src.ContainsKey ("remain")) {
				string tmp = src ["remain"] as string;
				if (System.Enum.IsDefined (typeof(RemainType), tmp))
					t.remainType = (RemainType)System.Enum.Parse (typeof(RemainType), tmp);
				else
					t.remainType = RemainType.exec;
			}

			if (src.ContainsKey ("stack") && (src ["stack"] as string).Equals ("on"))
				t.isStackable = true;

			if (src.ContainsKey ("hook") && (src ["hook"] as string).Equals ("on"))
				t.hook = true;
			if(src.ContainsKey("actlimit"))
				t.actlimit = int.Parse(src["actlimit"] as string);
			if (src.ContainsKey ("targnum"))
				t.targnum = int.Parse (src ["targnum"] as string);

			if (src.ContainsKey ("put_range"))
				t.put_range = int.Parse (src ["put_range"] as string);
			// Unlike active, stack and hook, this assigns the comparison directly, so any value
			// other than "on" sets it to false.
			if (src.ContainsKey ("put_wall"))
				t.put_wall = (src ["put_wall"] as string).Equals ("on");

			// Uses ToString rather than a string cast; isRotate stays true when the key is absent.
			if (src.ContainsKey ("rotate"))
				t.isRotate = (src ["rotate"].ToString () == "on");

			return true;
		}

		private static bool readTargetSec(Trap t, Hash src){
			if ((t == null) ||(src == null))
				return false;

			//AreaInfo
			t.areaInfo = AreaInfo.read (src, true, false);
			if (t.areaInfo == null)
				return false;

			//ExecArea
			if (src.ContainsKey ("earea")) {
				// The same Hash is read again, with the last flag set for the execution area.
				t.execArea = AreaInfo.read (src, true, true);
			}
			// If "earea" is absent or unreadable, the execution area copies the placement area, so
			// execArea is never null after success.
			if (t.execArea == null)
				t.execArea = t.areaInfo.clone ();

			//TurnDir
			if (src.ContainsKey ("turn")) {
				t.turn = AreaInfo.readTurnDir(src ["turn"] as string, true);
			}

			return true;
		}

		private static bool readActionSec(Trap t, string[] src){
			t.action = SkillElement.read (src, true);
			if (t.action == null)
				return false;
			return true;
		}

		/// <summary>
		/// With indent 1, the output is a tab and "&lt;uid&gt;", then lines like two tabs and
		/// "cid=...", then a tab and "&lt;/uid&gt;". readInstance reads back the cid, hp, pos, dir
		/// and usedmat lines.
		/// </summary>
		public string getSnapshotString(int indent){
			string tabs = string.Empty, tab = string.Empty;
			int i;
			for (i = 0; i < indent; i++)
				tabs += "\t";
			tab = tabs + "\t";
			string content = string.Empty;
			content += tab + "cid=" + this.cid + "\n";
			content += tab + "hp=" + this.hp + "\n";
			content += tab + "pos=" + this.pos.X + "," + this.pos.Y + "\n";
			content += tab + "dir=" + this.direction.ToString () + "\n";
			if (this.master != null) {
				content += tab + "master=" + this.master.uid + "\n";
			}
			if (this.usedMat != null) {
				content += tab + "usedmat=" + this.usedMat [0] + "," + this.usedMat [1] + "," + this.usedMat [2] + "," + this.usedMat [3] + "\n";
			}
			return tabs + "<" + this.uid + ">\n" + content + tabs + "</" + this.uid + ">\n";
		}

		/// <summary>
		/// Needs "cid" and "pos", and the cid must name a trapDB entry; otherwise it returns null.
		/// For example, pos "3,5" becomes DPoint(3,5).
		/// </summary>
		public static Trap readInstance(string _uid, Hash src){
			if (!src.ContainsKey ("cid"))
				return null;
			if (!src.ContainsKey ("pos"))
				return null;
			string _cid = src ["cid"] as string;
			if (!AG04Lib.trapDB.ContainsKey (_cid))
				return null;
			Trap rv = AG04Lib.trapDB [_cid].clone ();
			rv.uid = _uid;
			if(src.ContainsKey("hp"))
				rv.hp = int.Parse(src["hp"] as string);
			if(src.ContainsKey("mhp"))
				rv.mhp = int.Parse(src["mhp"] as string);
			if (src.ContainsKey ("pos")) {
				string[] ary = (src ["pos"] as string).Split (",".ToCharArray ());
				rv.pos = new DPoint (int.Parse (ary [0]), int.Parse (ary [1]));
			}
			// Up is the facing whenever "dir" is absent or is not a Dir name.
			rv.direction = AG04Lib.Dir.Up;
			if (src.ContainsKey ("dir")) {
				string tmp = src ["dir"] as string;
				if (System.Enum.IsDefined (typeof(AG04Lib.Dir), tmp)) {
					rv.direction = (AG04Lib.Dir)System.Enum.Parse (typeof(AG04Lib.Dir), tmp);
				}
			}
			if (src.ContainsKey ("usedmat")) {
				string tmp = src ["usedmat"] as string;
				// The array is created zeroed and filled only when at least four parts exist, so
				// "1,0,2" leaves all four at 0.
				rv.usedMat = new int[4];
				string[] ary = tmp.Split (",".ToCharArray ());
				if (ary.Length >= 4) {
					rv.usedMat [0] = int.Parse (ary [0]);
					rv.usedMat [1] = int.Parse (ary [1]);
					rv.usedMat [2] = int.Parse (ary [2]);
					rv.usedMat [3] = int.Parse (ary [3]);
				}
			}
			return rv;
		}

		/// <summary>
		/// Calls to error and trace are compiled only when UNITY_EDITOR is defined.
		/// </summary>
		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		private static void error(string msg){
		}

		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		private static void trace(string msg, bool addLine = true, bool dispConsole = false){
			_tracemsg += msg;
			if (addLine) {
				_tracemsg += "\n";
			}
			_tracemsg = string.Empty;
		}
	}
}
