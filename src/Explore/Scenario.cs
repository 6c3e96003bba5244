using UnityEngine;
using System.Collections.Generic;
using System;

using OBTANEX.Lib;


namespace OBTANEX.Explore
{
	public class Scenario : IMultiLangMessage
	{
		const string LABEL = "Scenario";
		Hash sceConf;
		bool initialized = false;
		
		public string sceid;
		public int lv = 0;
		public int exp = 0;
		public string[] clear_sce;
		public string[] reward_first;
		public string[] reward_clear;
		string nameJP = string.Empty;
		string nameEN = string.Empty;
		string startJP = string.Empty;
		string startEN = string.Empty;
		string startJP_clear = string.Empty;
		string startEN_clear = string.Empty;
		string aimJP= string.Empty;
		string aimEN = string.Empty;
		string aimJP_clear = string.Empty;
		string aimEN_clear = string.Empty;
		string rewardJP = string.Empty;
		string rewardEN = string.Empty;
		string rewardJP_clear = string.Empty;
		string rewardEN_clear = string.Empty;
		string memoJP = string.Empty;
		string memoEN = string.Empty;
		string memoJP_clear = string.Empty;
		string memoEN_clear = string.Empty;
		
		public int maxFloor = 10;
		public int[] mapsize = new int[2] {20,20};
		public string maptex_default;
		
		public List<ScenarioTarget> sceTarget = new List<ScenarioTarget>();
		public List<ScenarioTarget> sceTarget_sub = new List<ScenarioTarget>();
		public int sceTimeLimit = -1;
		
		public int sortIndex = -1;
		
		public Hash floorDB;
		public Dictionary<string, int[,]> mapDB = new Dictionary<string, int[,]>();
		public Dictionary<string, DisplayObject> chrDB = new Dictionary<string, DisplayObject>();
		public int difficulty_view;
		public int difficulty_default = 100;
		public int [] difficulty_grow = new int[3] {10,10,10};
		public int [] room_n_default = new int[2] {3,0};
		public int [] room_w_default = new int[2] {3,0};
		public int [] room_h_default = new int[2] {3,0};
		public int [] capa_default = new int[2] {100,0};
		public int [] capa_item_default = new int[2] {100,0};
		
		public List<LocateDefine> enemy_default;
		public List<LocateDefine> item_default;
		
		public int[] spRoom_rate = new int[2] {1,1};
		public int spr_density = 50;
		
		public bool is_complete = false;
		
		
		public Scenario() {}
		
		static string _tracemsg = string.Empty;
		
		/* GCを促進するためのメソッド */
		public void clean()
		{
			sceConf.Clear();
			
			nameEN = null;
			nameJP = null;
			
			startEN = null;
			startEN_clear = null;
			startJP = null;
			startJP_clear = null;
			
			rewardEN = null;
			rewardEN_clear = null;
			rewardJP = null;
			rewardJP_clear = null;
			
			memoEN = null;
			memoEN_clear = null;
			memoJP = null;
			memoJP_clear = null;
			
			sceid = null;
			clear_sce = null;
			reward_first = null;
			reward_clear = null;
			
			mapsize = null;

			if (sceTarget != null) {
				foreach(ScenarioTarget node in sceTarget) {
					node.clean();
				}
				sceTarget.Clear();
				sceTarget = null;
			}
			if (sceTarget_sub != null) {
				foreach(ScenarioTarget node in sceTarget_sub) {
					node.clean();
				}
				sceTarget_sub.Clear();
				sceTarget_sub = null;
			}
			if (floorDB != null) {
				foreach(Hash fd in floorDB.Values) {
					fd.Clear();
				}
				floorDB.Clear();
			}
			floorDB = null;
			mapDB.Clear();
			mapDB = null;
			
			foreach (DisplayObject dispObj in chrDB.Values) {
				if (dispObj == null) {
				} else if (dispObj is Chr) {
					(dispObj as Chr).clean(clearDBInstance:true);
				} else if (dispObj is Trap) {
					(dispObj as Trap).clean(clearDBInstance:true);
				} else if (dispObj is Item) {
					(dispObj as Item).clean(clearDBInstance:true);
				}
			}
			
			difficulty_grow = null;
			room_n_default = null;
			room_w_default = null;
			room_h_default = null;
			capa_default = null;
			capa_item_default = null;
			
			if (enemy_default != null) {
				enemy_default.Clear();
			}
			if (item_default != null) {
				item_default.Clear();
			}
			
			spRoom_rate = null;
		}
		
		
		public void resetClearStatus()
		{
			foreach(ScenarioTarget target in sceTarget) {
				target.satisfied = false;
			}
			foreach(ScenarioTarget target in sceTarget_sub) {
				target.satisfied = false;
			}
		}
		
		public bool isSatisfied(bool isMain)
		{
			List<ScenarioTarget> targetList;
			if(isMain) {
				targetList = sceTarget;
			} else {
				targetList = sceTarget_sub;
			}
			
			bool clear = true;
			foreach(ScenarioTarget target in targetList) {
				if(!target.satisfied) {
					clear = false;
					break;
				}
			}
			return clear;
		}
		
		
		public int[] getScore(bool isMain)
		{
			int[] points = new int[2];
			List<ScenarioTarget> targetList;
			if(isMain) {
				targetList = sceTarget;
			} else {
				targetList = sceTarget_sub;
			}
			
			foreach(ScenarioTarget target in targetList) {
				points[1] += target.score;
				if(target.satisfied) {
					points[0] += target.score;
				}
			}
			return points;
		}
		
		
		public void setScenarioTarget(DisplayObject dobj)
		{
			string id = string.Empty;
			if (dobj is Chr) {
				id = (dobj as Chr).cid;
			} 
			if (dobj is Trap) {
				id = (dobj as Trap).cid;
			} 
			if (dobj is Item) {
				id = (dobj as Item).id;
			}
			
			List<ScenarioTarget> targetList;
			targetList = sceTarget;
			foreach(ScenarioTarget target in targetList) {
				if(target.type == ScenarioTarget.Type.arrive) continue;
				if(id.Equals(target.id)) {
					dobj.isSceTarget_main = true;
				}
			}
			
			targetList = sceTarget_sub;
			foreach(ScenarioTarget target in targetList) {
				if(target.type == ScenarioTarget.Type.arrive) continue;
				if(id.Equals(target.id)) {
					dobj.isSceTarget_sub = true;
				}
			}
		}
		
		
		
		public void read(string path)
		{
			Hash src = Hash.loadHashResource(path, ignoreCase: true, delim:"data", cache:true);
			read(src:src); 
		}
		
		
		public void read(Hash src)
		{
			sceConf = src;
			readInfoSec(sceConf.get("info") as Hash);
			
			readMsgSec(sceConf.get("msg") as Hash);
		}
		
		
		public void init(ExploreDataManager edm)
		{
			if(initialized) {
				resetClearStatus();
				return;
			}
			
			readResourceSec(sceConf.get("resource") as Hash, edm:edm);
			
			floorDB = sceConf.get("floor") as Hash;
			readFloorSec(floorDB);
			sceConf.Clear();
			initialized = true;
		}
		
		
		
		bool readFloorSec(Hash src)
		{
			foreach(string s in src.Keys) {
				Hash floorConf = (Hash)src.get(s);
				if (floorConf.ContainsKey("mapbin")) {
					Hash mapbin = Hash.loadHashResource(floorConf.get("mapbin") as string, ignoreCase: true, delim:"data", cache:false);
					if(mapbin == null) return false;
					int[,] mapdata = readFloorBinData(mapbin.get("data") as string[]);
					if(mapdata != null) {
						mapDB.Add(s, mapdata);
					}
					
				}
			}
			return true;
		}
		
		static int[,] readFloorBinData(string[] lines)
		{
			if (lines == null) {
				return null;
			}
			
			string[] cells = lines[0].Split(",".ToCharArray());
			int height = lines.Length;
			int width  = cells.Length;
			if(width  < AG04Lib.MAPSIZE_MIN) width  = AG04Lib.MAPSIZE_MIN;
			if(height < AG04Lib.MAPSIZE_MIN) height = AG04Lib.MAPSIZE_MIN;
			
			int[,] floordata = new int[height,width];
			
			for(int i=0; i<height; i++) {
				if(i >= lines.Length) continue;
				cells = lines[i].Split(",".ToCharArray());
				for(int j=0; j<width; j++) {
					if(j >= cells.Length) continue;
					floordata[i,j] = int.Parse(cells[j]);
				}
			}
			return floordata;
		}

		bool readResourceSec(Hash src, ExploreDataManager edm)
		{

			if (!src.ContainsKey("chr")) {
				throw new Exception("scenario resource parse failed: chrsect not found" + Hash.hashToXMLString(src));
			}
			string[] chrData = src.get("chr") as string[];
			foreach (string s in chrData) {
				Hash chrConf = Hash.loadHashResource(s, ignoreCase: true, delim:"data", cache:true);
				Chr chr = Chr.read(chrConf);
				if(chr == null) {
					throw new Exception("chrdata parse failed: " + Hash.hashToXMLString(chrConf));
				}
				if (chrDB.ContainsKey(chr.cid)) {
					Chr oldChr = chrDB[chr.cid] as Chr;
					oldChr.clean(clearDBInstance:true);
					chrDB.Remove(chr.cid);
				}
				chrDB.Add(chr.cid, chr);
				chrConf.Clear();
			}
			return true;
		}
		
		
		bool readMsgSec(Hash src)
		{
			Hash firstHash = src["first"] as Hash;
			startJP  = string.Join("\n", firstHash["startJP"] as string[]).Replace("!scename!", nameJP);
			startEN  = string.Join("\n", firstHash["startEN"] as string[]).Replace("!scename!", nameEN);
			
			Hash descHash = firstHash["desc"] as Hash;
			aimJP	 = descHash["aimJP"].ToString();
			aimEN	 = descHash["aimEN"].ToString();
			rewardJP = descHash["rewardJP"].ToString();
			rewardEN = descHash["rewardEN"].ToString();
	
			memoJP   = string.Join("\n", firstHash["memoJP"] as string[]);
			memoEN   = string.Join("\n", firstHash["memoEN"] as string[]);
			
			startEN = startEN.Replace("，", ",");
			aimEN = aimEN.Replace("，", ",");
			rewardEN = rewardEN.Replace("，", ",");
			memoEN = memoEN.Replace("，", ",");
			
			Hash clearHash = src["clear"] as Hash;
			startJP_clear  = string.Join("\n", clearHash["startJP"] as string[]).Replace("!scename!", nameJP);
			startEN_clear  = string.Join("\n", clearHash["startEN"] as string[]).Replace("!scename!", nameEN);
			Hash descHash_c = clearHash["desc"] as Hash;
			aimJP_clear	 = descHash_c["aimJP"].ToString();
			aimEN_clear	 = descHash_c["aimEN"].ToString();
			rewardJP_clear = descHash_c["rewardJP"].ToString();
			rewardEN_clear = descHash_c["rewardEN"].ToString();
	
			memoJP_clear   = string.Join("\n", clearHash["memoJP"] as string[]);
			memoEN_clear   = string.Join("\n", clearHash["memoEN"] as string[]);
			
			startEN_clear = startEN_clear.Replace("，", ",");
			aimEN_clear = aimEN_clear.Replace("，", ",");
			rewardEN_clear = rewardEN_clear.Replace("，", ",");
			memoEN_clear = memoEN_clear.Replace("，", ",");
			
	
			return true;
		}
		
		
		bool readInfoSec(Hash src)
		{
			sceid = src.get("sceid").ToString();
			lv = int.Parse(src.get("lv").ToString());
			exp = int.Parse(src.get("exp").ToString());
			if(src.ContainsKey("clear_sce")) {
				clear_sce = src.get("clear_sce").ToString().Split(new char[] {','});
			} 
			if(src.ContainsKey("reward_first")) {
				reward_first = src.get("reward_first").ToString().Split(new char[] {','});
			} 
			if(src.ContainsKey("reward_clear")) {
				reward_clear = src.get("reward_clear").ToString().Split(new char[] {','});
			}
			
			nameJP = src.get("nameJP") as string;
			nameEN = src.get("nameEN") as string;
			
			if(src.ContainsKey("maxfloor")) {
				maxFloor = int.Parse(src.get("maxfloor") as string);
			}
			if(src.ContainsKey("sce_diff")) {
				difficulty_view = int.Parse(src.get("sce_diff") as string);
			}
			
			maptex_default = src.get("maptex") as string;
			
			if(src.ContainsKey("mapsize")) {
				int[] size = AG04Lib.parseCSV(src.get("mapsize") as string, ",", 2);
				if(size != null) mapsize = size;
				
				if(mapsize[0] < AG04Lib.MAPSIZE_MIN) mapsize[0] = AG04Lib.MAPSIZE_MIN;
				if(mapsize[1] < AG04Lib.MAPSIZE_MIN) mapsize[1] = AG04Lib.MAPSIZE_MIN;
			}
			
			if(src.ContainsKey("sce_target")) {
				string[] imposeList = (src.get("sce_target") as string).Split(",".ToCharArray());
				
				foreach(string imposeLine in imposeList) {
					ScenarioTarget imposeData = ScenarioTarget.read(imposeLine, ":");
					if(imposeData != null) sceTarget.Add(imposeData);
				}
			}
			if (sceTarget.Count == 0) {
				sceTarget.Add(ScenarioTarget.getDefaultObject());
			}
			
			if(src.ContainsKey("sce_target_sub")) {
				string[] imposeList = (src.get("sce_target_sub") as string).Split(",".ToCharArray());
				
				foreach(string imposeLine in imposeList) {
					ScenarioTarget imposeData = ScenarioTarget.read(imposeLine, ":");
					if(imposeData != null) sceTarget_sub.Add(imposeData);
				}
			}
			
			
			if(src.ContainsKey("sce_limit")) {
				sceTimeLimit = int.Parse(src.get("sce_limit") as string);
				if(sceTimeLimit < 0) sceTimeLimit = -1;
			}
			
			
			
			
			if (src.ContainsKey("difficulty")) {
				difficulty_default = int.Parse(src.get("difficulty") as string);
			}
			if (src.ContainsKey("diff_grow")) {
				int[] diff = AG04Lib.parseCSV(src.get("diff_grow") as string, ",", 3);
				if (diff != null) difficulty_grow = diff;
			}
			if (src.ContainsKey("room_n")) {
				int[] room_n = AG04Lib.parseCSV(src.get("room_n") as string, "+", 2);
				if(room_n != null) room_n_default = room_n;
			}
			if (src.ContainsKey("room_w")) {
				int[] room_w = AG04Lib.parseCSV(src.get("room_w") as string, "+", 2);
				if(room_w != null) room_w_default = room_w;
			}
			if (src.ContainsKey("room_h")) {
				int[] room_h = AG04Lib.parseCSV(src.get("room_h") as string, "+", 2);
				if(room_h != null) room_h_default = room_h;
			}
			if (src.ContainsKey("capa_unit")) {
				int[] capa = AG04Lib.parseCSV(src.get("capa_unit") as string, "+", 2);
				if (capa != null) capa_default = capa;
			}
			if (src.ContainsKey("capa_item")) {
				int[] capa = AG04Lib.parseCSV(src.get("capa_item") as string, "+", 2);
				if (capa != null) capa_item_default = capa;
			}
			
			enemy_default = new List<LocateDefine>();
			if (src.ContainsKey("enemy")) {
				string enemyString = src.get("enemy") as string;
				string[] enemyList = enemyString.Split(",".ToCharArray());
				foreach (string set in enemyList) {
					LocateDefine define = LocateDefine.init(set);
					if(define != null) enemy_default.Add(define);
				}
			}
			
			item_default = new List<LocateDefine>();
			if (src.ContainsKey("item")) {
				string itemString = src.get("item") as string;
				string[] itemList = itemString.Split(",".ToCharArray());
				foreach (string set in itemList) {
					LocateDefine define = LocateDefine.init(set);
					if(define != null) item_default.Add(define);
				}
			}
			
			if (src.ContainsKey("sproom")) {
				int[] rate = AG04Lib.parseCSV(src.get("sproom") as string, ",", 2);
				if(rate != null) spRoom_rate = rate;
			}
			if (src.ContainsKey("spr_density")) {
				spr_density = int.Parse(src.get("spr_density") as string);
			}
			
			return true;
		}
		
		
		public string getName()
		{
			if (AG04Lib.langJP) {
				return nameJP;
			} else {
				return nameEN;
			}
		}
		
		
		public string getDescription()
		{
			return null;
		}
		
		public string getStart()
		{
			string start;
			if (AG04Lib.langJP) {
				if(!is_complete) {
					start = startJP.Replace("!scename!", "<<" + getName() + ">>");
				} else {
					start = startJP_clear.Replace("!scename!", "<<" + getName() + ">>");
				}
			} else {
				if(!is_complete) {
					start = startEN.Replace("!scename!", "[[" + getName() + "]]");
				} else {
					start = startEN_clear.Replace("!scename!", "[[" + getName() + "]]");
				}
			}
			return start;
		}
		
		public string getAim()
		{
			if (AG04Lib.langJP) {
				if(!is_complete) {
					return aimJP;
				} else {
					return aimJP_clear; 
				}
			} else {
				if(!is_complete) {
					return aimEN; 
				} else {
					return aimEN_clear; 
				}
			}
		}
		public string getReward()
		{
			if (AG04Lib.langJP) {
				if(!is_complete) {
					return rewardJP;
				} else {
					return rewardJP_clear;
				}
			} else {
				if(!is_complete) {
					return rewardEN;
				} else {
					return rewardEN_clear;
				}
			}
		}
		
		
		
		public string getMemo()
		{
			if (AG04Lib.langJP) {
				if(!is_complete) {
					return memoJP;
				} else {
					return memoJP_clear;
				}
			} else {
				if(!is_complete) {
					return memoEN;
				} else {
					return memoEN_clear;
				}
			}
		}
		
		public void setName(string strJP, string strEN)
		{
			nameJP = strJP;
			nameEN = strEN;
		}
		public void setDescription(string strJP, string strEN)
		{
			startJP = strJP;
			startEN = strEN;
		}
		
		
		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		static void error(string msg)
		{
#if UNITY_EDITOR
			Debug.LogError(LABEL + " : " + msg);
#endif
		}
		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		static void trace(string msg, bool addLine = true, bool dispConsole = false)
		{
			_tracemsg += msg;
			if (addLine) {
				_tracemsg += "\n";
			}
			_tracemsg = string.Empty;
		}
	}


	public class ScenarioTarget
	{
		public enum Type : int {
			defeat = 0,
			capture = 1,
			collect = 2,
			arrive = 3,
		}
		
		
		public bool satisfied = false;
		public Type type = Type.arrive;
		public string id;
		public int value;
		public int score = 1;
		
		public ScenarioTarget() { }
		
		
		public void clean()
		{
			id = null;
		}
		
		public static ScenarioTarget getDefaultObject()
		{
			return new ScenarioTarget{type = Type.arrive, value = 10};
		}
		
		public static ScenarioTarget read(string src, string delim)
		{
			string[] part = src.Split(delim.ToCharArray());
			ScenarioTarget target = new ScenarioTarget();
			string typestr = part[0];
			if(Enum.IsDefined(typeof(Type),typestr)) {
				target.type = (Type)Enum.Parse(typeof(Type), typestr);
			} else {
				return null;
			}
			
			switch(target.type) {
			case Type.defeat:
			case Type.capture:
			case Type.collect:
			default:
				if(part.Length < 3) return null;
				target.id = part[1];
				target.value = int.Parse(part[2]);
				if(part.Length >= 4) target.score = int.Parse(part[3]);
				break;
			case Type.arrive:
				if(part.Length < 2) return null;
				target.id = null;
				target.value = int.Parse(part[1]);
				if(part.Length >= 3) target.score = int.Parse(part[2]);
				break;
			}
			if(target.score <= 1) target.score = 1;
			return target;
		}



		public bool checkSatisfied(ExploreDataManager dm)
		{
			if(satisfied) return true;
			if(type == Type.arrive) {
				satisfied = dm.fnum >= value;
			} else {
				Dictionary<string, int> tallyDict = null;
				switch(type) {
				case Type.defeat:
					tallyDict = dm.defeatChrs;
					break;
				case Type.capture:
					tallyDict = dm.captureChrs;
					break;
				case Type.collect:
					tallyDict = dm.collectItems;
					break;
				default:
					return false;
				}
				
				if(tallyDict.ContainsKey(id)) {
					int tally = tallyDict[id];
					if(tally >= value) {
						satisfied = true;
					}
				}
			}
			return satisfied;
		}
	
		
		
		
		public string getDebugStr()
		{
			return "type:[" + type.ToString() + "] id:[" + id + "] value:[" + value + "]";
		}
	}

}
