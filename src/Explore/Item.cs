using UnityEngine;
using System;
using System.Globalization;
using System.Collections.Generic;
using OBTANEX.Lib;

namespace OBTANEX.Explore
{
	public class Item : DisplayObject, IMultiLangMessage
	{
		private const string DEFAULT_MODEL = "res/model/item/i001";
		private const string DEFAULT_TEXTURE = "res/texture/item/i003";
		private const string DEFAULT_MODEL_EQUIP = "res/model/item/i002";
		private const string DEFAULT_TEXTURE_EQUIP = "res/texture/item/i004";
		private const string DEFAULT_MODEL_USABLE = "res/model/item/i001";
		private const string DEFAULT_TEXTURE_USABLE = "res/texture/item/i002";
#if UNITY_EDITOR
		private static string _tracemsg = string.Empty;
#endif

		public const string DEFAULT_EFX_TRY = "atk_phy";
		public const string DEFAULT_EFX_HIT = "dmg_strike";
		public const string DEFAULT_SOUND_TRY = "atk_strike1";
		public const string DEFAULT_SOUND_HIT = "hit_strike1";

		// Item type
		public enum ItemType{
			general,
			usable,
			equip,
		}

		// owner label
		private const string LABEL = "Item";

		// ------------------------------
		// item database

		// item id
		public string id;
		// item type
		public ItemType type;

		// equip type
		public AG04Lib.Equip eq_type;
		// display key
		public string eq_dispkey;
		public string eq_disp_efxkey;
		// 2handed weapon
		public bool twohand;
		// modify availability
		public bool modable;

		// pp (old as atk)
		public int atk;
		// pp attribute
		public AG04Lib.Attr atk_attr;
		// ap (old as def)
		public int def;
		// ap attribute and value
		public Dictionary<AG04Lib.Attr, int> def_attr;

		// try attack effect
		public string aefx_try;
		// hit effect
		public string aefx_hit;
		// sound try
		public string sound_try;
		// sound hit
		public string sound_hit;

		// item effect
		public List<SkillElement> efxElements;

		// type of equipment enchant string
		public string enchant_fix;

		// disable attribute enchant
		public bool disableAttrEnchant;

		// price
		public int price = 1;
		public int value = 1;

		// ------------------------------
		// item instance data

		// stack number
		public int stackNum = 1;
		// equipment modify value
		public int modVal;

		// ------------------------------
		// equipment instance data

		// equipment prefix
		public string prefix;
		// enchant data
		public List<ItemEnchant> enchant;


		// ------------------------------
		// equipment cached data

		// equipment item attack cache
		public int currentAtk = int.MinValue;
		// equipment item difence cache
		public int currentDef = int.MinValue;
		// equipment item speed cache
		public int currentSpd = int.MinValue;


		// unity transport values
		// sorting
		public int sortIndex = -1;
		public bool isEquiped;
		public bool is_show_shop;
		public string[] clear_sce;
		public bool important;

		// rank culculate cache
		public string enc_value;
		public bool disableDiffcultyQuality;

		// ------------------------------
		public Item(string _itemtype, string _id){
			id = _id;
			if(Enum.IsDefined(typeof(ItemType), _itemtype)){
				type = (ItemType)Enum.Parse(typeof(ItemType), _itemtype);
			}else{
				type = ItemType.general;
			}
			switch(type){
			case ItemType.general:
				modelKey = DEFAULT_MODEL;
				textureKey = DEFAULT_TEXTURE;
				break;
			case ItemType.equip:
				modelKey = DEFAULT_MODEL_EQUIP;
				textureKey = DEFAULT_TEXTURE_EQUIP;
				break;
			case ItemType.usable:
				modelKey = DEFAULT_MODEL_USABLE;
				textureKey = DEFAULT_TEXTURE_USABLE;
				break;
			}
		}


		public void clean(bool clearDBInstance = false){
			base.clean(clearDBInstance);

			id = null;

			eq_dispkey = null;
			eq_disp_efxkey = null;
			if(def_attr!=null){
				if(clearDBInstance){
					def_attr.Clear();
				}
				def_attr = null;
			}

			aefx_try = null;
			aefx_hit = null;
			sound_try = null;
			sound_hit = null;

			if(efxElements!=null){
				if(clearDBInstance){
					foreach(SkillElement e in efxElements){
						e.clean();
					}
					efxElements.Clear();
				}
				efxElements = null;
			}

			enchant_fix	=	null;

			if(enchant!=null){
				foreach(ItemEnchant e in enchant){
					e.clean();
				}
				enchant.Clear();
			}

			clear_sce = null;
		}


		// ------------------------
		// ItemクラスをItemインスタンスとして複製
		// cloneEnchantはenchantも含めるかどうか
		public Item clone(
			bool resetStack = false,
			bool cloneEnchant = false
		){
			Item it = new Item(this.type.ToString(), this.id);

			it.eq_type = this.eq_type;
			it.eq_dispkey = this.eq_dispkey;
			it.eq_disp_efxkey = this.eq_disp_efxkey;

			it.efxkey = this.efxkey;

			it.twohand = this.twohand;
			it.modable = this.modable;
			it.atk = this.atk;
			it.atk_attr = this.atk_attr;

			it.def = this.def;
			it.def_attr = this.def_attr;

			it.efxElements = this.efxElements;

			it.enchant_fix = this.enchant_fix;
			it.disableAttrEnchant = this.disableAttrEnchant;
			it.sortIndex = this.sortIndex;
			it.is_show_shop = is_show_shop;

			if(!cloneEnchant){
				if(this.enchant != null){
					it.enchant = new List<ItemEnchant>(this.enchant);
				}else if(
					it.enchant_fix!=null
				){
					it.enchant = new List<ItemEnchant>();
					string[] encFixArray = it.enchant_fix.Split(",".ToCharArray());
					foreach(string s in encFixArray){
						ItemEnchant e = ItemEnchant.read(s);
						if(e != null){
							it.enchant.Add(e);
						}
					}
					if(it.enchant.Count == 0){
						it.enchant = null;
					}
				}
			}else{
				if(this.enchant != null){
					it.enchant = new List<ItemEnchant>();
					foreach(ItemEnchant e in this.enchant){
						it.enchant.Add(e.clone());
					}
				}
			}

			it.nameEN = this.nameEN;
			it.nameJP = this.nameJP;
			it.descEN = this.descEN;
			it.descJP = this.descJP;
			it.modelKey = this.modelKey;
			it.textureKey = this.textureKey;
			it.scale = this.scale;
			it.appendKey = this.appendKey;
			it.motionKey = this.motionKey;
			it.modVal = this.modVal;
			it.price = this.price;
			it.value = this.value;

			it.aefx_try = this.aefx_try;
			it.aefx_hit = this.aefx_hit;
			it.sound_try = this.sound_try;
			it.sound_hit = this.sound_hit;
			it.clear_sce = this.clear_sce;

			it.important = this.important;
			it.disableDiffcultyQuality = this.disableDiffcultyQuality;

			it.isEquiped = false;
			if(!resetStack){
				it.stackNum = this.stackNum;
			}

			it.enc_value = null;

			return it;
		}


		//Itemデータにデータに差違があるか(stacknum)を無視
		public bool Equals(Item it)
		{
			if(it.id != id){
				return false;
			}
			if( type == ItemType.equip ){
				return false;
			}
			return true;
		}


		// -----------------------------
		// equip only attack effective getting
		public int getAtk(){
			if(currentAtk != int.MinValue){
				return currentAtk;
			}
			int modFix = 0;
			if(modVal > 6){
				modFix = 15+(modVal-6)*5;
			}else if(modVal > 3){
				modFix = 6+(modVal-3)*3;
			}else{
				modFix = modVal * 2;
			}
			int enchantFix = 0;
			if(enchant != null){
				foreach(ItemEnchant e in enchant){
					if(e.type == ItemEnchant.Type.atkup){
						enchantFix += e.value[0];
					}
				}
			}

			currentAtk = atk + modFix + enchantFix;
			return currentAtk;
		}


		// -----------------------
		// equip only defense effective getting
		public int getDef(){
			if(currentDef != int.MinValue){
				return currentDef;
			}
			int modFix = 0;
			if(modVal > 6){
				modFix = 15+(modVal-6)*5;
			}else if(modVal > 3){
				modFix = 6+(modVal-3)*3;
			}else{
				modFix = modVal * 2;
			}
			int enchantFix = 0;
			if(enchant != null){
				foreach(ItemEnchant e in enchant){
					if(e.type == ItemEnchant.Type.defup){
						enchantFix += e.value[0];
					}
				}
			}

			currentDef = def + modFix + enchantFix;
			return currentDef;
		}


		// -----------------------
		// equip only speed effective getting
		public int getSpd(){
			if(currentSpd != int.MinValue){
				return currentSpd;
			}
			int enchantFix = 0;
			if(enchant != null){
				foreach(ItemEnchant e in enchant){
					if(e.type == ItemEnchant.Type.spdup){
						enchantFix += e.value[0];
					}
				}
			}

			currentSpd = enchantFix;
			return currentSpd;
		}


		public int getPrice(){
			float priceRate = 0;
			if(type == ItemType.equip){
				priceRate += getPriceRate();
			}
			float priceDB = 0;
			if( AG04Lib.itemPriceRateDB.ContainsKey(id) ){
				priceDB = AG04Lib.itemPriceRateDB[id];
			}else{
				priceDB = getDefaultRate();
				AG04Lib.itemPriceRateDB.Add(id, priceDB);
			}
			priceRate += 1 - priceDB;
			if(priceRate <= 0.01f){
				priceRate = 0.01f;
			}

			return (int)(price*priceRate);
		}
		public int getSellPrice(){
			int sp = (int)(Mathf.Floor(getPrice() * 0.25f));
			if(sp <= 0){
				sp = 1;
			}
			return sp;
		}
		public float getDefaultRate(){
			if(id == null || id.Length == 0){
				return 0;
			}
			if( !AG04Lib.itemDB.ContainsKey(id) ){
				return 0;
			}
			return AG04Lib.itemDB[id].clone(true).getPriceRate();
		}
		public float getPriceRate(){
			float rate = 0;
			if(enchant != null){
				foreach(ItemEnchant e in enchant){
					rate += e.rank;
				}
			}
			return rate;
		}


		// snapshot string for save data and map instances
		public string getSnapshotString(bool isMapInstance = false, int indent = 0){
			string str = string.Empty;
			if(isMapInstance){
				string indentStr = string.Empty;
				string indentStr2	=	string.Empty;
				for(int i=0;i<indent;i++){
					indentStr	+=	"\t";
				}
				indentStr2	+=	indentStr + "\t";
				str += indentStr2 + "id=" + id +  "\n";
				str += indentStr2 + "modval=" + modVal +  "\n";
				if(prefix != null && !prefix.Equals("none")){
					str += indentStr2 + "prefix=" + prefix +  "\n";
				}
				if(enchant != null){
					string encStr = string.Empty;
					for(int i=0;i<enchant.Count;i++){
						encStr += enchant[i].getSnapShotString();
						if(i != enchant.Count-1){
							encStr += ",";
						}
					}
					str += indentStr2 + "enchant=" + encStr + "\n";
				}

				str += indentStr2 + "pos=" + pos.X + "," + pos.Y + "\n";
				str += indentStr2 + "dir=" + direction.ToString() + "\n";
				str = indentStr + "<" + uid + ">\n" + str + indentStr + "</" + uid + ">\n";
			}else{
				str = id + ",";
				if(isEquiped){
					str += "on,";
				}else{
					str += "off,";
				}
				str += modVal + ",";
				if(prefix == null) {
					str += "none";
				}else{
					str += prefix;
				}
				if(enchant != null){
					foreach(ItemEnchant e in enchant){
						// List<ItemEnchant>をカンマ区切りの単一文字列に変換
						str += "," + e.getSnapShotString();
					}
				}
			}
			return str;
		}


		// for load and shop item data
		public static Item readInstance(string _uid, Hash src){
			// itemtype,id load
			if(!src.ContainsKey("id")){
				return null;
			}
			if(!src.ContainsKey("pos")){
				return null;
			}
			string cur_id = src.get("id") as string;
			if( cur_id == null || cur_id.Length == 0 ){
				return null;
			}

			if( !AG04Lib.itemDB.ContainsKey(cur_id) ){
				return null;
			}


			Item it = AG04Lib.itemDB[cur_id].clone(true);
			it.uid = _uid;

			if(src.ContainsKey("hp")){
				it.hp = int.Parse(src.get("hp") as string);
			}

			if(src.ContainsKey("mhp")){
				it.mhp = int.Parse(src.get("mhp") as string);
			}

			if(src.ContainsKey("pos")){
				string[] curPoss = (src.get("pos") as string).Split(",".ToCharArray());
				it.pos = new DPoint(int.Parse(curPoss[0]),int.Parse(curPoss[1]));
			}

			it.direction = AG04Lib.Dir.Up;
			if(src.ContainsKey("dir")){
				string curDir = src.get("dir") as string;
				if(Enum.IsDefined(typeof(AG04Lib.Dir), curDir)){
					it.direction = (AG04Lib.Dir)Enum.Parse(typeof(AG04Lib.Dir), curDir);
				}
			}

			if(src.ContainsKey("modval")){
				it.modVal = int.Parse(src.get("modval") as string);
			}

			// enchant (comma separated)
			if(src.Contains("enchant")){
				string encStr = src.get("enchant") as string;
				string[] encArray = encStr.Split(",".ToCharArray());
				it.enchant = new List<ItemEnchant>();
				foreach(string s in encArray){
					ItemEnchant e = ItemEnchant.read(s);
					if(e != null){
						it.enchant.Add(e);
					}
				}
				if(it.enchant.Count == 0){
					it.enchant = null;
				}
			}
			return it;
		}//end of readInstance


		// セーブデータの装備武器やアイテムの文字列からでユニーク値を生の読込時の読込処理
		public static Item readInstanceString(string src){
			string[] fields = src.Split(",".ToCharArray());
			if(fields[0] == null || fields[0].Length == 0){
				return null;
			}
			Item it;
			if(AG04Lib.itemDB.ContainsKey(fields[0])){
				it = AG04Lib.itemDB[fields[0]].clone(true);
			}else{
				return null;
			}
			if(fields.Length >= 2){
				it.isEquiped = fields[1].Equals("on");
			}
			if(fields.Length >= 3){
				it.modVal = int.Parse(fields[2]);
			}
			if(fields.Length >= 4){
				it.prefix = fields[3];
			}
			if(fields.Length >= 5){
				it.enchant = new List<ItemEnchant>();
				for(int i=4;i<fields.Length;i++){
					ItemEnchant e = ItemEnchant.read(fields[i]);
					if(e != null){
						it.enchant.Add(e);
					}
				}
				if(it.enchant.Count == 0){
					it.enchant = null;
				}
			}
			return it;
		}


		// for initialize
		public static Item read(string catkey, string key, Hash src){
			if(key==null||src==null||key.Equals(string.Empty)){
				return null;
			}

			Item it = new Item(catkey, key);
			it.nameJP = src.get("nameJP") as string;
			it.nameEN = src.get("nameEN") as string;
			if(src.ContainsKey("descJP")){
				it.descJP = src.get("descJP").ToString().Replace("\\n", "\n");
			}
			if(src.ContainsKey("descEN")){
				it.descEN = src.get("descEN").ToString().Replace("\\n", "\n");
			}
			if(src.ContainsKey("model")){
				it.modelKey = src.get("model") as string;
			}
			if(src.ContainsKey("texture")){
				it.textureKey = src.get("texture") as string;
			}
			if(src.ContainsKey("scale")){
				it.scale = float.Parse(src.get("scale") as string, CultureInfo.InvariantCulture);
			}

			if(src.ContainsKey("disp")){
				it.eq_dispkey = src.get("disp") as string;
				if(it.eq_dispkey.Equals("none")){
					it.eq_dispkey = null;
				}
			}
			if(src.ContainsKey("efxkey")){
				it.efxkey = src.get("efxkey") as string;
			}
			if(src.ContainsKey("no_attrenc")){
				string attrenc = src.get("no_attrenc") as string;
				it.disableAttrEnchant = attrenc.Equals("on");
			}
			if(src.ContainsKey("disp_efxkey")){
				it.eq_disp_efxkey = src.get("disp_efxkey") as string;
				if(it.eq_disp_efxkey.Equals("none")){
					it.eq_disp_efxkey = null;
				}
			}
			if(src.ContainsKey("price")){
				it.price = int.Parse(src.get("price").ToString());
			}
			if(src.ContainsKey("clear_sce")){
				it.clear_sce = src.get("clear_sce").ToString().Split(new char[]{','});
			}
			if(src.ContainsKey("no_diff")){
				string value = src.get("no_diff") as string;
				it.disableDiffcultyQuality = value.Equals("on");
			}


			
			switch(it.type){
			case ItemType.equip:
				return readAsEquip(it, src);
			case ItemType.usable:
				return readAsUsable(it, src);
			default:
				if(src.ContainsKey("important")){
					it.important = src.get("important").ToString().Equals("on");
				}
				return it;
			}
		}//end of read

		private static Item readAsUsable(Item it, Hash src){
			it.efxElements = new List<SkillElement>();
			string[] efxKey = new string[]{ "efx1", "efx2", "efx3" };
			foreach( string key in efxKey ){
				if( !src.ContainsKey(key) ){
					continue;
				}
				SkillElement? elm = SkillElement.readElement((string)src.get(key), false);

				if(elm != null){
					it.efxElements.Add((SkillElement)elm);
				}
			}
			return it;
		}

		private static Item readAsEquip(Item it, Hash src){
			string cureqType = src.get("eq_type") as string;
			if(!Enum.IsDefined(typeof(AG04Lib.Equip), cureqType)){
				return null;
			}
			it.eq_type = (AG04Lib.Equip)Enum.Parse(typeof(AG04Lib.Equip), cureqType);
			if(
				src.ContainsKey("twohand")
				&&
				(src.get("twohand") as string).Equals("true")
			){
				it.twohand = true;
			}

			if(src.ContainsKey("atk")){
				it.atk = int.Parse(src.get("atk") as string);
			}else{
				it.atk = 0;
			}
			if(src.ContainsKey("atk_attr")){
				cureqType = src.get("atk_attr") as string;
				if(Enum.IsDefined(typeof(AG04Lib.Attr), cureqType)){
					it.atk_attr = (AG04Lib.Attr)Enum.Parse(typeof(AG04Lib.Attr), cureqType);
				}else{
					it.atk_attr = AG04Lib.Attr.none;
				}
			}else{
				it.atk_attr = AG04Lib.Attr.none;
			}
			if(src.ContainsKey("def")){
				it.def = int.Parse(src.get("def") as string);
			}else{
				it.def = 0;
			}
			it.def_attr = new Dictionary<AG04Lib.Attr, int>();
			if(src.ContainsKey("def_attr")){
				string curdefattr = src.get("def_attr") as string;
				string[] curattrArr = curdefattr.Split(",".ToCharArray());
				foreach(string s in curattrArr){
					string[] curattrSub = s.Split(":".ToCharArray());
					if(curattrSub.Length != 2){
						continue;
					}
					cureqType = curattrSub[0];
					if(Enum.IsDefined(typeof(AG04Lib.Attr), cureqType)){
						it.def_attr.Add(
							(AG04Lib.Attr)Enum.Parse(typeof(AG04Lib.Attr), cureqType),
							int.Parse(curattrSub[1])
						);
					}
				}

			}
			if(src.ContainsKey("enc_fix")){
				it.enchant_fix = src.get("enc_fix") as string;
			}
			if(it.type == ItemType.equip && it.eq_type==AG04Lib.Equip.weapon){
				if(src.ContainsKey("aefx_try")){
					it.aefx_try	=	src.get("aefx_try") as string;
				}
				if(src.ContainsKey("aefx_hit")){
					it.aefx_hit = src.get("aefx_hit") as string;
				}
				if(src.ContainsKey("sound_hit")){
					it.sound_hit = src.get("sound_hit") as string;
				}
				if(src.ContainsKey("sound_try")){
					it.sound_try = src.get("sound_try") as string;
				}
			}

			return it;
		}//end of readAsEquip

		public string getPlainName(){
			if(AG04Lib.langJP){
				return nameJP;
			}else{
				return nameEN;
			}
		}
		public string getName(){
			if(id == null || id.Length == 0){
				if(AG04Lib.langJP){
					return nameJP;
				}else{
					return nameEN;
				}
			}
			string modValStr = string.Empty;
			if(modVal>0){
				modValStr = "+" + modVal;
			}
			string enccatStr = string.Empty;
			string encplusStr = string.Empty;
			string encminStr = string.Empty;
			bool hasEnc = false;

			if(type==ItemType.equip){
				if(enc_value == null && enchant!=null){
					Item enc_instance = AG04Lib.itemDB[id].clone(true);
					List<ItemEnchant> parentenchant = enc_instance.enchant;
					//違いを計算
					if(parentenchant != null){
						foreach(ItemEnchant enc in enchant){

							ItemEnchant parentenc = null;
							foreach(ItemEnchant peenc in parentenchant){
								if(
									peenc.type == enc.type 
									&& 
									peenc.target == enc.target
									&&
									enc.val_attr == peenc.val_attr
								){
									parentenc = peenc;
									break;
								}
							}
							if(parentenc == null){
								//親データに存在しない場合
								if(enc.rank > 0){
									encplusStr += "+";
									hasEnc = true;	
								}else{
									encminStr += "-";
									hasEnc = true;
								}
							}else{
								// 親データに存在するもの
								if(enc.rank > parentenc.rank){
									encplusStr += "+";
									hasEnc = true;
									
								}else if(enc.rank < parentenc.rank){
									encminStr += "-";
									hasEnc = true;
								}else{
									// 差異がない
								}
							}
						}
					}else{
						foreach(ItemEnchant enc in enchant){
							if(enc.rank > 0){
								encplusStr += "+";
								hasEnc = true;
							}else{
								encminStr += "-";
								hasEnc = true;
							}
						}
					}

					if(hasEnc){
						enccatStr = "[" + encplusStr + encminStr + "]";
					}
					enc_value = enccatStr;
				}else{
					enccatStr = enc_value;
				}
			}


			string szName = string.Empty;
			if(AG04Lib.langJP){
				szName = nameJP + modValStr + enccatStr;
				
			}else{
				szName = nameEN + modValStr + enccatStr;
			}
			if(type == ItemType.equip){
				float nr = getPriceRate();
				float ndr = getDefaultRate();
				if(nr > ndr){
					szName = "{green}" + szName + "{/green}";
				}else if(nr < ndr){
					szName = "{orange}" + szName + "{/orange}";
				}else if(hasEnc){
					szName = "{cyan}" + szName + "{/cyan}";
				}
			}else if(important){
				szName = "{red}" + szName + "{/red}";
			}
			return szName;
		}

		// 表示説明文(Equipの場合と通常がある)
		public string getDescription(){
			if(type != ItemType.equip){
				if(AG04Lib.langJP){
					return descJP;
				}else{
					return descEN;
				}
			}else{
				string desc = string.Empty;
				if(enchant == null || enchant.Count == 0){
					return desc;
				}
				if(id == null || id.Length == 0){
					return desc;
				}
				Item enc_instance = AG04Lib.itemDB[id].clone(true);
				List<ItemEnchant> parentenchant = enc_instance.enchant;
				
				for(int i=0;i<enchant.Count;i++){
					ItemEnchant e = enchant[i];
					string encText = string.Empty;
					string descKey = "ec_" + e.type.ToString();
					string targetkey = string.Empty;
					switch(e.type){
						case ItemEnchant.Type.atkup:
						case ItemEnchant.Type.defup:
						case ItemEnchant.Type.spdup:
						case ItemEnchant.Type.tpup:
							encText += MsgLib.get(descKey, e.value[0].ToString(), null, null);
							break;

						case ItemEnchant.Type.cancel:
							encText += MsgLib.get(descKey, e.value[0].ToString(), null, null);
							break;

						case ItemEnchant.Type.atk_attr:
							encText += MsgLib.get(descKey, MsgLib.get("attr_" + e.val_attr.ToString(), null, null, null) , null , null);
							break;

						case ItemEnchant.Type.resist:
							encText += MsgLib.get(descKey, MsgLib.get("attr_" + e.val_attr.ToString(), null, null, null) , (e.value[0] * -1).ToString() , null);
							break;

						case ItemEnchant.Type.trboost:
							encText += MsgLib.get(descKey, MsgLib.get("attr_" + e.val_attr.ToString(), null, null, null) , e.value[0].ToString() , null);
							break;

						case ItemEnchant.Type.bind:
						case ItemEnchant.Type.poison:
						case ItemEnchant.Type.pal:
						case ItemEnchant.Type.sleep:
						case ItemEnchant.Type.dmg:

							if(e.target == ItemEnchant.Target.self){
								targetkey = "(" + MsgLib.get("targ_self", null, null, null) + ")";
							}
							encText += MsgLib.get(descKey , e.value[0].ToString() ,e.value[1].ToString() + targetkey , null);
							break;

						case ItemEnchant.Type.heal:
							if(e.target == ItemEnchant.Target.target){
								targetkey = "(" + MsgLib.get("targ_targ", null, null, null) + ")";
							}
							encText += MsgLib.get(descKey , e.value[0].ToString() ,e.value[1].ToString() + targetkey , null);
							break;

						case ItemEnchant.Type.mtdec:
						case ItemEnchant.Type.mtgain:
							encText += MsgLib.get(descKey , e.value[0] + "," + e.value[1] + "," + e.value[2] + "," + e.value[3] , null, null);
							break;
					}
					if(!encText.Equals(string.Empty)){
						//親データへの差分
						if(parentenchant != null){

							ItemEnchant parentenc = null;
							foreach(ItemEnchant peenc in parentenchant){
								if(
									peenc.type == e.type 
									&&
									peenc.target == e.target
									&&
									e.val_attr == peenc.val_attr
								){
									parentenc = peenc;
									break;
								}
							}
							if(parentenc == null){
								//親データに存在しない場合
								if(e.rank > 0){
									desc += "{green}" + encText  + "{/green}";
								}else if( e.rank < 0 ){
									desc += "{red}" + encText  + "{/red}";
								}else{
									desc += encText;
								}
							}else{
								// 親データに存在するもの
								if(e.rank > parentenc.rank){
									desc += "{green}" + encText  + "{/green}";
									
								}else if(e.rank < parentenc.rank){
									desc += "{red}" + encText  + "{/red}";
								}else{
									desc += encText;
								}
							}

						}else if(e.rank > 0){
							desc += "{green}" + encText  + "{/green}";
						}else if( e.rank < 0 ){
							desc += "{red}" + encText  + "{/red}";
						}else{
							desc += encText;
						}
						if(i!=(enchant.Count-1)){
							desc += "\n";
						}
					}
				}
				return desc;
			}
		}//end of getDescription

		public string getDumpStr(){
			string str = string.Empty;
			str += "ID:" + id;
			str += " name:" + nameJP +  "/" + nameEN + "\n";
			str += "model/tex/eq_disp:" + modelKey + " / " + textureKey + " / " + eq_dispkey + "\n";
			str += "type:" + type +  "\n";
			if(type == ItemType.equip){
				str += "atk/attr/def="+atk+"/"+atk_attr+"/"+def+"/2hand=" + twohand + "\n";
			}else{
				str += "atk/attr/def="+atk+"/"+atk_attr+"/"+def+ "\n";
			}
			str += "def_attr" + "\n";
			if(def_attr!=null){
				foreach(AG04Lib.Attr ak in def_attr.Keys){
					str += "    " + ak.ToString() + ":" + def_attr[ak] + "\n";
				}
			}
			if(efxElements != null){
				str += "effects:\n";
				foreach(SkillElement elm in efxElements){
					str += "\t" + elm.getDebugStr() + "\n";
				}
			}
			return str;
		}

#if UNITY_EDITOR
		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		private static void error(string msg){
		}
#endif


#if UNITY_EDITOR
		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		private static void trace(string msg, bool addLine = true, bool dispConsole=true){
			_tracemsg += msg;
			if(addLine){
				_tracemsg += "\n";
			}
			_tracemsg = string.Empty;
		}
#endif

	}
}
