/*
 * Holds one character's stats, equipment, status conditions, AI memory and per-action movement
 * hooks, and converts it to and from the Hash sections of scenario data. read builds a template
 * from basic, resource, equip, skill, drop, aiparam and temp sections. readInstance either clones
 * that template from the scenario's chrDB or reuses a passed character, then overlays a temp
 * section. Derived *_current values are cached by setCurrentValues from base stats plus equipment;
 * the getters rebuild the cache lazily when they see its sentinel (-1, int.MinValue or null),
 * which levelUP sets. getSnapshotString writes basic, resource and temp sections back as indented
 * tagged text, using the key names and separators that the read methods parse.
 */
using System.Diagnostics;
using System;
using System.Globalization;
using System.Collections.Generic;

using OBTANEX.Lib;


namespace OBTANEX.Explore
{
/// <summary>
/// A character extending DisplayObject. A template read once from definitions is shared through
/// clone by every instance spawned from it.
/// </summary>
public class Chr : DisplayObject
{
	private const string LABEL = "Chr";


	// attributes
	//------------------------
	public string cid;


	// basic stats
	//------------------------
	public int atk;
	public int def;
	public AG04Lib.Attr atk_attr;
	/// <summary>
	/// Base resistance per attribute, keyed by the attribute's ToString() name and read from the
	/// "name:value" list in the basic section. It is shared by reference with clones, so
	/// setCurrentValues copies it instead of changing it.
	/// </summary>
	public Dictionary<string,int> resist;

	public int accuracy;
	public int flee;

	/// <summary>
	/// Equipped item per slot. read always sets it, to an empty map when there is no equip section.
	/// clone gives each copy its own item clones, and changeEquip keeps at most one item per slot.
	/// </summary>
	public Dictionary<AG04Lib.Equip,Item> equip;
	public List<DropDefine> drop;		//!< list of drop items

	public AI.ChrAIParameter ai_param;



	// progress stats
	//------------------------
	public int lv = 1;
	/// <summary>
	/// Experience granted for defeating this character. levelUP raises it each level by the
	/// defeat_exp_grow formula.
	/// </summary>
	public int defeat_exp;
	public int exp;
	/// <summary>
	/// Each array is {percent of current value, flat amount, random bound}. levelUP adds
	/// value*[0]/100 + [1] + DRandom.Range(0,[2]). The arrays are shared with clones, and
	/// readBasicSection overwrites elements only on the fresh instance made by read.
	/// </summary>
	public int[] grow_atk = new int[]{ 0, 1, 0 };
	public int[] grow_def = new int[]{ 0, 1, 0 };
	public int[] grow_mhp = new int[]{ 0, 1, 0 };
	/// <summary>
	/// {percent, flat}: each level adds defeat_exp*[0]/100 + [1], so with the default {10,5} a
	/// defeat_exp of 40 becomes 40 + 4 + 5 = 49.
	/// </summary>
	public int[] defeat_exp_grow = new int[]{ 10, 5 };

	
	// body stats
	//------------------------
	public float height = 180.0f;
	public float weight = 60.0f;

	// sense stats
	//------------------------
	public int sense_sight = 100;
	public int sense_smell = 100;
	public int sense_sound = 100;

	public int capacity = 10;
	/// <summary>
	/// Status conditions by name with an int value. addStatus only raises a stored value, and
	/// getStatus returns int.MinValue for an absent key, so callers can tell "absent" apart from 0.
	/// </summary>
	public Dictionary<string,int> scond = new Dictionary<string, int>();


	// AI status
	//------------------------
	public string aistate_currentkey = "default";
	/// <summary>
	/// AI memory that getTempSection writes as comma-separated key:value pairs and readTempSection
	/// parses back. clone gives each copy fresh empty ones.
	/// </summary>
	public Dictionary<string,int> aistate_int = new Dictionary<string, int>();
	public Dictionary<string,string> aistate_str = new Dictionary<string, string>();
	public List<string> aistate_findobj = new List<string>();
	/// <summary>
	/// Null point until set; snapshots write it only when it is not null.
	/// </summary>
	public DPoint aistate_oldPos = DPoint.getNull();


	// current status
	//------------------------
	public bool isFixedLevelOnly = false;

	// current basic stats
	public int atk_current = -1;
	public AG04Lib.Attr atk_attr_current = AG04Lib.Attr.strike;
	public int def_current = -1;
	/// <summary>
	/// int.MinValue marks it stale for getSpdVal. setCurrentValues starts it at 0 and adds each
	/// item's speed.
	/// </summary>
	public int spd_current = int.MinValue;		// spd_act加算用のもの
	/// <summary>
	/// A null value means stale. When built, this holds resist plus each item's def_attr and
	/// resist-enchant values, summed per attribute name.
	/// </summary>
	public Dictionary<string,int> resist_current;
	/// <summary>
	/// Null means stale. When built, it holds summed trboost enchant values per attribute name,
	/// which getTrBoost offsets by 100.
	/// </summary>
	public Dictionary<string,int> trboost_current;

	// current HOOK
	public string hook_fixedAnim = null;
	public Skill.MoveType hook_efxType = Skill.MoveType.walk;
	public bool hook_thruUnit = false;
	public bool hook_thruTrap = false;
	public bool hook_thruWall = false;

	/// <summary>
	/// clone gives each copy its own empty list because resetHookStatus clears this list in place.
	/// </summary>
	public List<DPoint> hook_route = new List<DPoint>();
	public DPoint hook_apos = DPoint.getNull();
	public bool hook_abortSkill = false;

    public Chr()
    {
    }

    /// <summary>
    /// When clearDBInstance is false, resistances, drops and AI parameters are only detached, because
    /// clones share them with the template and cleaning them would break other characters.
    /// </summary>
    public void clean(bool clearDBInstance = false)
	{
		// Scond, AI state, the current-value caches and hook_route belong to this instance alone,
		// since clone makes fresh ones, so they are cleared whatever clearDBInstance says.
		base.clean(clearDBInstance);

		cid = null;
		if( resist != null && clearDBInstance ) resist.Clear();
		resist = null;

		// Items are cleaned on every call because clone gives each copy its own item clones, not
		// the template's.
		if( equip != null )
		{
			foreach( Item e in equip.Values )
				e.clean();
			equip.Clear();
		}
		equip = null;

		grow_atk = null;
		grow_def = null;
		grow_mhp = null;

		if( scond != null )
		{
			scond.Clear();
			scond = null;
		}
		if( drop != null )
		{
			if( clearDBInstance )
			{
				foreach( DropDefine d in drop )
					d.clean();
				drop.Clear();
			}
			drop = null;
		}

		if( ai_param != null )
		{
			if( clearDBInstance )
				ai_param.clean();
			ai_param = null;
		}
		// These three have no null check; field initializers and clone always set them before
		// clean can run.
		aistate_int.Clear();
		aistate_int = null;

		aistate_str.Clear();
		aistate_str = null;

		aistate_findobj.Clear();
		aistate_findobj = null;

		defeat_exp_grow = null;
		
		if( resist_current != null )
		{
			resist_current.Clear();
			resist_current = null;
		}
		if( trboost_current != null )
		{
			trboost_current.Clear();
			trboost_current = null;
		}

		if( hook_route != null )
		{
			hook_route.Clear();
			hook_route = null;
		}
	}


	/// <summary>
	/// Shared data (resist, grow arrays, defeat_exp_grow, drop, ai_param, sklDB, slotDB) is copied
	/// by reference, each equipped item is cloned, and slot gets its own list so reordering it
	/// leaves the template alone. Speed counters, pst_* scratch maps and AI state start empty;
	/// scond and the caches come from field initializers.
	/// </summary>
	public Chr clone()
	{
		Chr ret = new Chr();

		ret.cid = this.cid;
		ret.pos = this.pos;

		ret.lv		= this.lv;
		ret.hp		= this.hp;
		ret.mhp		= this.mhp;
		ret.atk		= this.atk;
		ret.def		= this.def;
		ret.atk_attr = this.atk_attr;
		ret.resist	= this.resist;
		if( this.equip != null )
		{
			ret.equip = new Dictionary<AG04Lib.Equip, Item>();
			foreach( AG04Lib.Equip eq in this.equip.Keys )
				ret.equip.Add( eq, this.equip[eq].clone(false,false) );
		}

		ret.capacity = this.capacity;

		ret.grow_atk = this.grow_atk;
		ret.grow_def = this.grow_def;
		ret.grow_mhp = this.grow_mhp;

		ret.sklDB	= this.sklDB;
		ret.slotDB	= this.slotDB;
		if( this.slot != null )
			ret.slot = new List<Skill>( this.slot );

		ret.nameEN	= this.nameEN;
		ret.nameJP	= this.nameJP;
		ret.descEN	= this.descEN;
		ret.descJP	= this.descJP;

		ret.modelKey	= this.modelKey;
		ret.textureKey	= this.textureKey;
		ret.scale		= this.scale;
		ret.appendKey	= this.appendKey;
		ret.motionKey	= this.motionKey;
		ret.efxkey		= this.efxkey;

		ret.force = this.force;

		ret.defeat_exp = this.defeat_exp;
		ret.defeat_exp_grow = this.defeat_exp_grow;
		ret.exp = this.exp;

		ret.isFixedLevelOnly = this.isFixedLevelOnly;

		ret.spd		= this.spd;
		ret.spd_act	= this.spd_act;
		// Both counters are set to 0 rather than copied from the template.
		ret.cnt_spd	= 0;
		ret.int_act	= this.int_act;
		ret.cnt_int	= 0;
		
		ret.weight	= this.weight;
		ret.height	= this.height;

		ret.sense_sight = this.sense_sight;
		ret.sense_smell = this.sense_smell;
		ret.sense_sound = this.sense_sound;
		ret.ap_sight = this.ap_sight;
		ret.ap_smell = this.ap_smell;
		ret.ap_sound = this.ap_sound;
		ret.pst_v = new Dictionary<string, int>();
		ret.pst_s = new Dictionary<string, string>();
		ret.pst_f = new List<string>();
		ret.pst_vl = new Dictionary<string, List<int>>();
		ret.pst_sl = new Dictionary<string, List<string>>();

		ret.drop = this.drop;

		ret.aistate_int = new Dictionary<string, int>();
		ret.aistate_str = new Dictionary<string, string>();
		ret.aistate_findobj = new List<string>();
		ret.aistate_oldPos = DPoint.getNull();

		ret.ai_param = this.ai_param;

		ret.hook_route = new List<DPoint>();

		return ret;
	}



	/// <summary>
	/// Debug label of the form name/cid/uid HP:hp/mhp.
	/// </summary>
	public string getFQN()
	{
		return getName() + "/" + cid + "/" + uid + " HP:" + hp + "/" + mhp;
	}

	/// <summary>
	/// Sums the four values of each mtdec enchant (mtgain when isGain) across all equipped items
	/// and adds 100 to each sum. With no such enchant the result is {100,100,100,100}; one enchant
	/// of {-20,0,0,10} gives {80,100,100,110}. equip must be non-null here.
	/// </summary>
	public int[] getMtRate( bool isGain = false )
	{
		int[] ret = new int[4];
		ItemEnchant.Type t = ItemEnchant.Type.mtdec;
		if( isGain )
			t = ItemEnchant.Type.mtgain;

		foreach( Item item in equip.Values )
		{
			if( item.enchant == null || item.enchant.Count == 0 )	continue;
			foreach( ItemEnchant e in item.enchant )
			{
				if( e.type != t )	continue;
				ret[0] += e.value[0];
				ret[1] += e.value[1];
				ret[2] += e.value[2];
				ret[3] += e.value[3];
			}
		}
		return new int[]{ ret[0]+100, ret[1]+100, ret[2]+100, ret[3]+100 };
	}



	/// <summary>
	/// Clears the route in place and restores every hook default, so the next action starts with no
	/// movement override.
	/// </summary>
	public void resetHookStatus()
	{
		hook_route.Clear();
		hook_fixedAnim = null;
		hook_efxType = Skill.MoveType.walk;
		hook_thruUnit = false;
		hook_thruTrap = false;
		hook_thruWall = false;
		hook_apos = DPoint.getNull();
		hook_abortSkill = false;
	}

	/// <summary>
	/// Drops the queued skill and its wait count, the pair that the temp section stores as
	/// skill=id,wait.
	/// </summary>
	public void resetNextStatus()
	{
		nextID = null;
		waitCounter = 0;
		targetInfo = null;
	}

	/// <summary>
	/// Clears per-turn data (hooks and the pst_* scratch maps) but keeps status conditions, HP and
	/// any queued skill.
	/// </summary>
	public void resetTurnState()
	{
		resetHookStatus();
		pst_v.Clear();
		pst_s.Clear();
		pst_f.Clear();
		pst_vl.Clear();
		pst_sl.Clear();
	}
	
	/// <summary>
	/// Full reset: turn, hook and queued-action state, all status conditions, HP back to mhp, and a
	/// rebuilt current-value cache so the current equipment is reflected.
	/// </summary>
	public void resetTemporaryStatus()
	{
		resetTurnState();
		resetNextStatus();
		resetHookStatus();
		scond.Clear();
		hp = mhp;
		setCurrentValues();
	}

	/// <summary>
	/// Checks the BADSTATUS or GOODSTATUS key list and returns on the first key found in scond.
	/// </summary>
	public bool hasStatusType( bool isBadStatus )
	{
		List<string> tglist = (isBadStatus ? AG04Lib.BADSTATUS : AG04Lib.GOODSTATUS);
		foreach( string key in tglist )
		{
			if( hasStatus(key) )
				return true;
		}
		return false;
	}

	public bool hasStatus( string key )
	{
		return scond.ContainsKey(key);
	}

	public int getStatus( string key )
	{
		if( scond.ContainsKey(key) )
			return scond[key];
		return int.MinValue;
	}

	/// <summary>
	/// An absent key counts as 0, so a new key with val 0 or below is never stored. With 3 stored,
	/// val 5 stores 5; with 5 stored, val 3 leaves 5.
	/// </summary>
	public void addStatus( string key, int val )
	{
		int v = 0;
		if( scond.ContainsKey(key) )
			v = scond[key];
		if( v < val )
			scond[key] = val;
	}
	
	public void removeStatus( string key )
	{
		if( scond.ContainsKey(key) )
			scond.Remove(key);
	}


	/// <summary>
	/// Status percentages add together: atkup +50, atkdn -50, rage +50. So atkup with rage gives
	/// 200%, and atkup with atkdn gives 100%. With atk_current 30 and atkup only, the result is
	/// 30*150/100 = 45; integer division truncates.
	/// </summary>
	public int getAtk()
	{
		int rate = 100;
		// 攻撃力UP/DOWN処理
		if( hasStatus("atkup") )
			rate += 50;
		if( hasStatus("atkdn") )
			rate -= 50;
		if( hasStatus("rage") )
			rate += 50;

		if( atk_current < 0 )
			setCurrentValues();
		return atk_current * rate / 100;
	}
	/// <summary>
	/// Unlike attack, rage lowers defense by 50, so defdn with rage gives 0%. A def_current of 25
	/// with defdn alone gives 25*50/100 = 12.
	/// </summary>
	public int getDef()
	{
		int rate = 100;

		// 防御力UP/DOWN処理
		if( hasStatus("defup") )
			rate += 50;
		if( hasStatus("defdn") )
			rate -= 50;
		if( hasStatus("rage") )
			rate -= 50;

		if( def_current < 0 )
			setCurrentValues();

		return def_current * rate / 100;
	}
	
	/// <summary>
	/// Adds getSpdVal to spd_act as hundredths. With spd_act 3 and spdup (val 100): (300+100)/100 =
	/// 4. With spddn (val -50): 250/100 = 2. The result is clamped to at least 1.
	/// </summary>
	public int getActSpd()
	{
		int val = getSpdVal();

		int ret = (spd_act * 100 + val)/100;
		if( ret < 1 )	ret = 1;
		return ret;
	}
	
	/// <summary>
	/// int_act goes up by 1 only when getSpdVal is below -30; spddn with spd_current 0 gives -50,
	/// so 1 is added. The result is at least 1.
	/// </summary>
	public int getIntSpd()
	{
		int val = getSpdVal();
		
		int asst = 0;
		if( val < -30 )		asst = 1;
		int ret = int_act + asst;
		if( ret < 1 )		ret = 1;
		return ret;
	}
	
	/// <summary>
	/// spdup adds 100 and spddn subtracts 50 to the equipment speed sum, rebuilding the cache first
	/// if it is stale.
	/// </summary>
	private int getSpdVal()
	{
		int rate = 0;
		// 行動速度UP/DOWN処理
		if( hasStatus("spdup") )
			rate += 100;
		if( hasStatus("spddn") )
			rate -= 50;
		
		if( spd_current == int.MinValue )
			setCurrentValues();
		
		return rate + spd_current;
	}
	

	/// <summary>
	/// Looks up the attribute by its ToString() name; a missing entry means 0 resistance.
	/// </summary>
	public int getResist( AG04Lib.Attr attr )
	{
		int resistval = 0;
		if( resist_current == null )
			setCurrentValues();
		if( resist_current.ContainsKey(attr.ToString()) )
			resistval += resist_current[attr.ToString()];
		return resistval;
	}

	/// <summary>
	/// Returns 100 plus the summed trboost enchants for attr, floored at 0. An enchant of -30 gives
	/// 70; one of -150 gives 0.
	/// </summary>
	public int getTrBoost( AG04Lib.Attr attr )
	{
		int ret = 0;
		if( trboost_current == null )
			setCurrentValues();
		if( trboost_current.ContainsKey(attr.ToString()) )
			ret += trboost_current[attr.ToString()];
		ret += 100;
		if( ret < 0 )	ret = 0;
		return ret;
	}
	
	/// <summary>
	/// Reads enchants directly rather than from a cache. Each tpup enchant's first value is summed,
	/// then 100 is added and the result is floored at 0; with no equipment the result is 100.
	/// </summary>
	public int getTpBoost()
	{
		int retval = 0;

		if( equip != null )
		{
			foreach( Item item in equip.Values )
			{
				if( item.enchant == null )	continue;
				foreach( ItemEnchant e in item.enchant )
				{
					if( e.type != ItemEnchant.Type.tpup )	continue;

					retval += e.value[0];
				}
			}
		}

		retval += 100;
		if( retval < 0 )	retval = 0;
		return retval;
	}


	/// <summary>
	/// Rebuilds all caches from the base values, then adds each equipped item's atk, def, spd,
	/// def_attr resistances, and resist and trboost enchants per attribute name. resist must be
	/// non-null because it is copied. Example: resist fire:20, an item def_attr fire 10 and a
	/// resist enchant fire 5 give fire 35.
	/// </summary>
	public void setCurrentValues()
	{
		// The base attack attribute stays in effect unless an item typed as weapon replaces it in
		// the loop below.
		atk_attr_current = atk_attr;
		atk_current = atk;
		def_current = def;
		spd_current = 0;
		resist_current = new Dictionary<string, int>( resist );
		trboost_current = new Dictionary<string, int>();

		if( equip != null )
		{
			foreach( Item item in equip.Values )
			{
				atk_current += item.getAtk();
				def_current += item.getDef();
				spd_current += item.getSpd();
				if( item.def_attr != null )
				{
					foreach( AG04Lib.Attr attr in item.def_attr.Keys )
					{
						int resistval = 0;
						string atstr = attr.ToString();
						
						// The first contribution to an attribute is stored as is; later ones are
						// added to the running sum.
						if( !resist_current.ContainsKey(atstr) )
						{
							resistval = item.def_attr[attr];
							resist_current[atstr] = resistval;
						}
						else
						{
							resistval += resist_current[atstr];
							resistval += item.def_attr[attr];
							resist_current[atstr] = resistval;
						}
					}
				}

				if( item.enchant != null )
				{
					foreach( ItemEnchant e in item.enchant )
					{
						if( e.type == ItemEnchant.Type.resist )
						{
							string atstr = e.val_attr.ToString();
							int resistval = 0;
							if( !resist_current.ContainsKey(atstr) )
							{
								resistval = e.value[0];
								resist_current[atstr] = resistval;
							}
							else
							{
								resistval = resist_current[atstr];
								resistval += e.value[0];
								resist_current[atstr] = resistval;
							}
						}
						else if( e.type == ItemEnchant.Type.trboost )
						{
							string atstr = e.val_attr.ToString();
							int value = 0;
							if( !trboost_current.ContainsKey(atstr) )
							{
								value = e.value[0];
								trboost_current[atstr] = value;
							}
							else
							{
								value = trboost_current[atstr];
								value += e.value[0];
								trboost_current[atstr] = value;
							}
						}
					}
				}

				// 武器の属性を設定
				if( item.eq_type == AG04Lib.Equip.weapon )
				{
					atk_attr_current = item.atk_attr;
				}
			}
		}
	}

	public float getWeight()
	{
		return weight;
	}
	public float getHeight()
	{
		return height;
	}
	
	/// <summary>
	/// value -1 means one level; 0 or other negatives apply none. The caches are marked stale
	/// first, so the next getter reads the new base stats. Each level subtracts getNextExp of the
	/// level being left from exp (floored at 0). Percent growth uses that level's starting value,
	/// so it compounds: ignoring the roll, mhp 100 with {10,2} becomes 112, then 112+11+2 = 125.
	/// </summary>
	public void levelUP( int value = -1, bool recoverHP = false )
	{
		if( value == -1 ) value = 1;

		atk_current = -1;
		def_current = -1;
		resist_current = null;
		trboost_current = null;

		for( int i=0; i<value; i++ )
		{
			// レベルアップによる諸々の変化
			exp -= AG04Lib.getNextExp(lv);
			if( exp < 0 )	exp = 0;
			lv++;

			int hpinc = mhp * grow_mhp[0] / 100;
			int atkinc = atk * grow_atk[0] / 100;
			int definc = def * grow_def[0] / 100;

			int ramhp = DRandom.Range( 0, grow_mhp[2] );
			int raatk = DRandom.Range( 0, grow_atk[2] );
			int radef = DRandom.Range( 0, grow_def[2] );

			mhp += hpinc + grow_mhp[1] + ramhp;
			atk += atkinc + grow_atk[1] + raatk;
			def += definc + grow_def[1] + radef;

			int expinc = defeat_exp * defeat_exp_grow[0] / 100 + defeat_exp_grow[1];
			defeat_exp += expinc;
		}

		// Without recoverHP, hp keeps its old value while mhp grows.
		if( recoverHP )
			hp = mhp;
	}


	public void initTurnState()
	{
	}

	// 装備武器のエフェクトを取得する
	public string[] getAtkEffect()
	{
		// Defaults for attack effect, hit effect, try sound, hit sound, plus a fifth entry not
		// replaced here. Weapon fields replace the first four. The attribute comes from the
		// weapon's first atk_attr enchant, or from the base atk_attr when there is no weapon. Any
		// attribute other than none lets getAttrEffects rework the whole array.
		string[] result = new string[]{ "atk_phy", "dmg_strike", "atk_strike1", "hit_strike1", "dmg1" };
		AG04Lib.Attr at = AG04Lib.Attr.none;
		Item weapon = null;

		if( this.equip == null || !this.equip.ContainsKey( AG04Lib.Equip.weapon ) )
		{
			at = this.atk_attr;
		}
		else
		{
			// 武器エフェクトの指定
			weapon = this.equip[AG04Lib.Equip.weapon];
			if( weapon.aefx_try != null )	result[0] = weapon.aefx_try;
			if( weapon.aefx_hit != null )	result[1] = weapon.aefx_hit;
			if( weapon.sound_try != null )	result[2] = weapon.sound_try;
			if( weapon.sound_hit != null )	result[3] = weapon.sound_hit;

			if( weapon.enchant != null )
			{
				foreach( ItemEnchant e in weapon.enchant )
				{
					if( e.type == ItemEnchant.Type.atk_attr )
					{
						at = e.val_attr;
						break;
					}
				}
			}
		}

		if( at != AG04Lib.Attr.none )
		{
			// 武器属性に応じたエフェクトに変更
			result = AG04Lib.getAttrEffects( at, result );
		}

		return result;
	}


	/// <summary>
	/// With it null, whatever is in target is removed and returned, or null if the slot was empty.
	/// Otherwise it is returned untouched when it is not an equip item or its eq_type is not
	/// weapon, body, arm or amulet. In the remaining case it is swapped in and the previous item,
	/// or null, is returned, so callers detect rejection by comparing the result with it.
	/// </summary>
	public Item changeEquip( Item it, AG04Lib.Equip target )
	{
		Item ret = null;
		if( it == null )
		{
			// 外す
			if( equip.ContainsKey(target) )
			{
				ret = equip[target];
				ret.isEquiped = false;
				equip.Remove(target);
			}
		}
		else
		{
			// 装備
			if( it.type != Item.ItemType.equip )	return it;
			if( it.eq_type != AG04Lib.Equip.weapon
				&& it.eq_type != AG04Lib.Equip.body
				&& it.eq_type != AG04Lib.Equip.arm
				&& it.eq_type != AG04Lib.Equip.amulet )		return it;

			// 装備しているアイテムを外す
			if( equip.ContainsKey(target) )
			{
				ret = equip[target];
				ret.isEquiped = false;
				equip.Remove(target);
			}

			equip.Add( target, it );
			it.isEquiped = true;
		}
		
		return ret;
	}


// インスタンス生成メソッド
//========================================

	public static Chr readInstance( string _uid, Hash src, Scenario sce, Chr c = null )
	{
		// Requires either a cid in src or a passed character, and always a pos. A passed
		// character, such as a player unit, is reused in place; otherwise the chrDB template for
		// cid is cloned, and an unknown cid returns null.
		if( !src.ContainsKey("cid") && c == null )	return null;
		if( !src.ContainsKey("pos") )		return null;

		if( c == null )
		{
			// プレイヤーユニットが渡されている場合は、それを使うので以下のチェックは不要
			string cid = src["cid"] as string;
			if( !sce.chrDB.ContainsKey( cid ) )	return null;

			c = (sce.chrDB[cid] as Chr).clone();
		}
		// Set before the temp section is read, so a uid key in src can still replace it.
		c.uid	= _uid;

		readTempSection( c, src );
		// The caller's Hash is empty after this call.
		src.Clear();

		return c;
	}
	// 一時使用のキャラクタ情報セクションを読み込む
	private static bool readTempSection( Chr c, Hash src )
	{
		// A null or empty section means nothing to apply, and every path returns true. Malformed
		// numbers in most keys throw from int.Parse.
		if( src == null )	return true;
		if( src.Count == 0 )	return true;
		
		if( src.ContainsKey("uid") )	c.uid = src["uid"] as string;

		if( src.ContainsKey("lv") )		c.lv = int.Parse( src["lv"] as string );
		if( src.ContainsKey("exp") )	c.exp = int.Parse( src["exp"] as string );
		if( src.ContainsKey("hp") )		c.hp = int.Parse( src["hp"] as string );
		if( src.ContainsKey("mhp") )	c.mhp = int.Parse( src["mhp"] as string );
		if( src.ContainsKey("atk") )	c.atk = int.Parse( src["atk"] as string );
		if( src.ContainsKey("def") )	c.def = int.Parse( src["def"] as string );

		if( src.ContainsKey("pos") )
		{
			string s = src["pos"] as string;
			// Expects "x,y" as integers.
			string[] p = s.Split(",".ToCharArray());
			c.pos = new DPoint( int.Parse(p[0]), int.Parse(p[1]) );
		}

		if( src.ContainsKey("dir") )
		{
			string s = src["dir"] as string;
			// An unknown direction name falls back to Up instead of failing.
			if( Enum.IsDefined( typeof(AG04Lib.Dir), s ) )
				c.direction = (AG04Lib.Dir)Enum.Parse( typeof(AG04Lib.Dir), s );
			else
				c.direction = AG04Lib.Dir.Up;
		}

		if( src.ContainsKey("skill") )
		{
			// "skillId,wait" restores the queued skill and its wait counter.
			string s = src["skill"] as string;
			string[] ss = s.Split(",".ToCharArray());
			c.nextID = ss[0];
			c.waitCounter = int.Parse( ss[1] );
		}
		
		if( src.ContainsKey("cnt_spd") )	c.cnt_spd = int.Parse( src["cnt_spd"] as string );
		if( src.ContainsKey("cnt_int") )	c.cnt_int = int.Parse( src["cnt_int"] as string );

		// ステータス異常
		if( src.ContainsKey("status") )
		{
			// Comma-separated name:value pairs; entries without exactly two parts are skipped. A
			// bad number or duplicate name stops the loop, keeps the pairs added so far, and the
			// exception is swallowed.
			string key = src["status"] as string;
			string[] keys = key.Split(",".ToCharArray());
			try
			{
				foreach(string item in keys)
				{
					string[] vv = item.Split(":".ToCharArray());
					if( vv.Length != 2 )	continue;
					c.scond.Add( vv[0], int.Parse( vv[1] ) );
				}
			}
			catch( Exception )
			{
			}
		}

		// 対象者情報
		if( src.ContainsKey("targetinfo") )
		{
			// Kept as raw text; it is not parsed here.
			c.targetInfo_src = src["targetinfo"] as string;
		}



		// AI情報
		if( src.ContainsKey("aistate_currentkey") )
		{
			c.aistate_currentkey = src["aistate_currentkey"] as string;
		}
		if( src.ContainsKey("aistate_int") )
		{
			// Unlike status, there is no try here, so a bad number or duplicate key throws out of
			// the method.
			string[] vv = (src["aistate_int"] as string).Split(",".ToCharArray());
			foreach( string key in vv )
			{
				string[] kk = key.Split(":".ToCharArray());
				if( kk.Length != 2 )	continue;
				c.aistate_int.Add( kk[0], int.Parse(kk[1]) );
			}
		}
		if( src.ContainsKey("aistate_str") )
		{
			string[] vv = (src["aistate_str"] as string).Split(",".ToCharArray());
			foreach( string key in vv )
			{
				string[] kk = key.Split(":".ToCharArray());
				if( kk.Length != 2 )	continue;
				c.aistate_str.Add( kk[0], kk[1] );
			}
		}
		if( src.ContainsKey("aistate_findobj") )
		{
			string[] vv = (src["aistate_findobj"] as string).Split(",".ToCharArray());
			foreach( string key in vv )
			{
				c.aistate_findobj.Add( key );
			}
		}
		// "x,y" as integers, the format getTempSection writes.
		if( src.ContainsKey("aistate_oldPos") )
		{
			string[] aa = (src["aistate_oldPos"] as string).Split(",".ToCharArray());
			c.aistate_oldPos = new DPoint( int.Parse(aa[0]), int.Parse(aa[1]) );
		}

		return true;
	}
	
	/// <summary>
	/// Builds a template. basic and resource are required, and any required or failing section
	/// makes the result null. equip defaults to an empty map, while skill and drop are optional.
	/// ai_param is always created, filled from aiparam or the default list. temp is applied last,
	/// and src is cleared afterwards.
	/// </summary>
	public static Chr read( Hash src )
	{
		Chr c = new Chr();

		if( !src.ContainsKey("basic") )		return null;
		if( !readBasicSection( c, src["basic"] as Hash ) )		return null;

		if( !src.ContainsKey("resource") )	return null;
		if( !DisplayObject.readResourceSection( c, src["resource"] as Hash ) )		return null;

		// 装備
		if( src.ContainsKey("equip") )
		{
			if( !readEquipSection( c, src["equip"] as Hash ) )		return null;
		}
		else
			c.equip = new Dictionary<AG04Lib.Equip, Item>();

		// スキル
		if( src.ContainsKey("skill") )
		{
			if( !readSkillSection( c, src["skill"] as Hash ) )		return null;
		}

		// ドロップ
		if( src.ContainsKey("drop") )
		{
			if( !readDropSection( c, src["drop"] as string[] ) )	return null;
		}

		// AIパラメータ
		c.ai_param = new AI.ChrAIParameter();
		if( src.ContainsKey("aiparam") )
		{
			readAISection( c, src["aiparam"] as Hash );
		}
		else
		{
			createDefaultAI(c);
		}

		if( src.ContainsKey("temp") )
			readTempSection( c, src["temp"] as Hash );

		src.Clear();

		return c;
	}

	// デフォルトのAI指定セットを作る
	private static void createDefaultAI(Chr c)
	{
		// Registers three ChrAIElement lines under "default", the list name aistate_currentkey
		// starts with. ChrAIElement.read parses the lines.
		List<OBTANEX.AI.ChrAIElement> default_list = new List<OBTANEX.AI.ChrAIElement>();
		default_list.Add( OBTANEX.AI.ChrAIElement.read( "find_e,all:1,100,skill,targ:atk") );
		default_list.Add( OBTANEX.AI.ChrAIElement.read( "find_e,all,75,move,targ:near") );
		default_list.Add( OBTANEX.AI.ChrAIElement.read( "none,none,90,move,rand:near") );
		c.ai_param.param.Add("default", default_list);
	}

	/// <summary>
	/// src must hold an info Hash: move_passage is true only for "1", and sp_rate and search_dist
	/// are ints. Every key except info and skill names a list of element strings. Elements that
	/// fail to read are traced and skipped, and a list left empty is not registered.
	/// </summary>
	private static bool readAISection( Chr c, Hash src )
	{
		if( src == null )	return true;
		
		Hash hh = src["info"] as Hash;
		if( hh.ContainsKey("move_passage") )
		{
			c.ai_param.IsMovePassage = (hh["move_passage"] as string).Equals("1");
		}
		if( hh.ContainsKey("sp_rate") )
		{
			c.ai_param.SpRate = int.Parse( hh["sp_rate"] as string );
		}
		if( hh.ContainsKey("search_dist") )
		{
			c.ai_param.search_dist = int.Parse( hh["search_dist"] as string );
		}

		foreach( string key in src.Keys )
		{
			if( key.Equals("info") || key.Equals("skill") )	continue;

			string[] vv = src[key] as string[];
			List<OBTANEX.AI.ChrAIElement> list = new List<OBTANEX.AI.ChrAIElement>();
			foreach( string v in vv )
			{
				OBTANEX.AI.ChrAIElement el = OBTANEX.AI.ChrAIElement.read(v);
				if( el == null )
				{
					trace( "読み込み失敗した AI指定があります： " + v );
					continue;
				}
				list.Add( el );
			}
			if( list.Count == 0 )	continue;
			c.ai_param.param.Add( key, list );
		}

		return true;
	}

	/// <summary>
	/// Keeps only drops whose DropDefine is valid, and leaves drop null instead of empty when none
	/// remain.
	/// </summary>
	private static bool readDropSection( Chr c, string[] src )
	{
		if( src == null )	return true;
		c.drop = new List<DropDefine>();
		foreach( string s in src )
		{
			DropDefine it = new DropDefine(s);
			if( it.isValid() )
				c.drop.Add(it);
		}
		if( c.drop.Count == 0 )	c.drop = null;
		return true;
	}
	
	/// <summary>
	/// Builds sklDB from skldata, skipping skills Skill.read rejects, then turns each
	/// comma-separated slot line into a list, dropping unknown ids and empty lists. Without a slot
	/// section, a default slot line, or a surviving default list, all three skill fields become
	/// null, so a character gets a full skill setup or none. Every path returns true.
	/// </summary>
	private static bool readSkillSection( Chr c, Hash src )
	{
		// スキルデータ
		if( !src.ContainsKey("skldata") )	return true;

		Hash hh;

		hh = src["skldata"] as Hash;
		c.sklDB = new Dictionary<string, Skill>();
		foreach( string key in hh.Keys )
		{
			Hash h = (Hash)hh[key];
			Skill s = Skill.read( key, h );
			if( s == null )
			{
				trace( "skill '" + key + "' is invalid." );
				continue;
			}
			c.sklDB.Add( key, s );
		}
		
		// スキルスロット
		if( !src.ContainsKey("slot") )
		{
			c.sklDB  = null;
			c.slotDB = null;
			c.slot   = null;
			return true;
		}

		c.slotDB = new Dictionary<string, List<Skill>>();
		hh = src["slot"] as Hash;
		if( !hh.ContainsKey("default") )
		{
			c.sklDB  = null;
			c.slotDB = null;
			c.slot   = null;
			return true;
		}

		foreach( string key in hh.Keys )
		{
			string line = (string)hh[key];
			string[] slist = line.Split(",".ToCharArray());
			List<Skill> sl = new List<Skill>();
			foreach(string s in slist)
			{
				if( !c.sklDB.ContainsKey(s) )
				{
					trace( "Skill list '" + key + "' has undefined skill '" + s + "'." );
					continue;
				}
				sl.Add( c.sklDB[s] );
			}
			if( sl.Count == 0 )	continue;
			c.slotDB.Add( key, sl );
		}

		if( c.slotDB.Count == 0 || !c.slotDB.ContainsKey("default") )
		{
			c.sklDB  = null;
			c.slotDB = null;
			c.slot   = null;
			return true;
		}

		// デフォルトスキルスロットのコピー
		// アクセスすると直接書き換えてしまうので、アクセスしないコピーを行う。
		c.slot = new List<Skill>( c.slotDB["default"] );

		return true;
	}

	/// <summary>
	/// For each Equip enum name found in src, the line is "itemId[,modVal[,prefix[,enchant...]]]".
	/// Items are cloned from AG04Lib.itemDB, and an empty or unknown id skips the slot. Enchants
	/// ItemEnchant.read rejects are dropped, and an empty enchant list becomes null.
	/// </summary>
	private static bool readEquipSection( Chr c, Hash src )
	{
		c.equip = new Dictionary<AG04Lib.Equip, Item>();
		foreach( AG04Lib.Equip eq in Enum.GetValues(typeof(AG04Lib.Equip)) )
		{
			string s = eq.ToString();
			if( src.ContainsKey(s) )
			{
				string line = (string)src[s];
				string[] cl = line.Split(",".ToCharArray());
				if( cl[0] == null || cl[0].Length == 0 )	continue;
				
				Item it;
				if( AG04Lib.itemDB.ContainsKey(cl[0]) )
				{
					it = AG04Lib.itemDB[ cl[0] ].clone();
				}
				else
				{
					continue;
				}

				if( cl.Length >= 2 )	it.modVal = int.Parse( cl[1] );
				if( cl.Length >= 3 )	it.prefix = cl[2];
				if( cl.Length >= 4 )
				{
					it.enchant = new List<ItemEnchant>();
					for( int i=3; i<cl.Length; i++ )
					{
						ItemEnchant e = ItemEnchant.read( cl[i] );
						if( e != null )
							it.enchant.Add( e );
					}
					if( it.enchant.Count == 0 )	it.enchant = null;
				}

				c.equip.Add( eq, it );
			}
		}
		
		return true;
	}

	/// <summary>
	/// Fails with a trace if any of the six listed keys is missing; cid is not among them and may
	/// be null. hp starts at mhp, and an unknown atk_attr falls back to strike. A growth list is
	/// applied only with exactly three values, otherwise the defaults stay. Floats parse with the
	/// invariant culture, so "1.5" reads the same under any locale.
	/// </summary>
	private static bool readBasicSection( Chr c, Hash src )
	{
		string[] comp = new string[]
		{
			"nameJP", "nameEN", "mhp", "atk", "def", "atk_attr"
		};
		foreach( string s in comp )
		{
			if( !src.ContainsKey( s ) )
			{
				trace( "[readBasicSection] <<" + s + ">> does not exist." );
				return false;
			}
		}

		string key = string.Empty;
		c.cid	= src["cid"] as string;
		c.nameJP	= src["nameJP"] as string;
		c.nameEN	= src["nameEN"] as string;
		c.mhp	= int.Parse( src["mhp"] as string );
		c.hp	= c.mhp;
		c.atk	= int.Parse( src["atk"] as string );
		c.def	= int.Parse( src["def"] as string );

		key = src["atk_attr"] as string;
		if( Enum.IsDefined( typeof(AG04Lib.Attr), key ) )
			c.atk_attr = (AG04Lib.Attr)Enum.Parse( typeof(AG04Lib.Attr), key );
		else
			c.atk_attr  = AG04Lib.Attr.strike;

		c.resist = new Dictionary<string, int>();
		if( src.ContainsKey("resist") )
		{
			string[] sl = (src["resist"] as string).Split(",".ToCharArray());
			foreach( string ss in sl )
			{
				string[] kk = ss.Split(":".ToCharArray());
				if( kk.Length == 2 )
					c.resist.Add( kk[0], int.Parse( kk[1] ) );
			}
		}


		if( src.ContainsKey("fix_level") )
		{
			if( (src["fix_level"] as string).Equals("true") )
			{
				c.isFixedLevelOnly = true;
			}
		}
		else
			c.isFixedLevelOnly = false;

		if( src.ContainsKey("height") )		c.height = float.Parse( src["height"] as string, CultureInfo.InvariantCulture );
		if( src.ContainsKey("weight") )		c.weight = float.Parse( src["weight"] as string, CultureInfo.InvariantCulture );


		if( src.ContainsKey("spd") )		c.spd = int.Parse( src["spd"] as string );
		if( src.ContainsKey("spd_act") )	c.spd_act = int.Parse( src["spd_act"] as string );
		if( src.ContainsKey("int_act") )	c.int_act = int.Parse( src["int_act"] as string );

		if( src.ContainsKey("capacity") )	c.capacity = int.Parse( src["capacity"] as string );

		if( src.ContainsKey("grow_mhp") )
		{
			string[] tv = (src["grow_mhp"] as string).Split(",".ToCharArray());
			if( tv.Length == 3 )
			{
				c.grow_mhp[0] = int.Parse( tv[0] );
				c.grow_mhp[1] = int.Parse( tv[1] );
				c.grow_mhp[2] = int.Parse( tv[2] );
			}
		}
		if( src.ContainsKey("grow_def") )
		{
			string[] tv = (src["grow_def"] as string).Split(",".ToCharArray());
			if( tv.Length == 3 )
			{
				c.grow_def[0] = int.Parse( tv[0] );
				c.grow_def[1] = int.Parse( tv[1] );
				c.grow_def[2] = int.Parse( tv[2] );
			}
		}
		if( src.ContainsKey("grow_atk") )
		{
			string[] tv = (src["grow_atk"] as string).Split(",".ToCharArray());
			if( tv.Length == 3 )
			{
				c.grow_atk[0] = int.Parse( tv[0] );
				c.grow_atk[1] = int.Parse( tv[1] );
				c.grow_atk[2] = int.Parse( tv[2] );
			}
		}

		if( src.ContainsKey("defeat_exp") )	c.defeat_exp = int.Parse( src["defeat_exp"] as string );
		if( src.ContainsKey("defeat_exp_grow") )
		{
			// Replaces the default only when at least two values come back.
			int[] tv = AG04Lib.parseCSV( src["defeat_exp_grow"] as string, ",", 2 );
			if( tv != null && tv.Length >= 2 )
				c.defeat_exp_grow = tv;
		}

		if( src.ContainsKey("sense_sight") )		c.sense_sight = int.Parse( src["sense_sight"] as string );
		if( src.ContainsKey("sense_smell") )		c.sense_smell = int.Parse( src["sense_smell"] as string );
		if( src.ContainsKey("sense_sound") )		c.sense_sound = int.Parse( src["sense_sound"] as string );

		if( src.ContainsKey("ap_sight") )		c.ap_sight = int.Parse( src["ap_sight"] as string );
		if( src.ContainsKey("ap_smell") )		c.ap_smell = int.Parse( src["ap_smell"] as string );
		if( src.ContainsKey("ap_sound") )		c.ap_sound = int.Parse( src["ap_sound"] as string );

		return true;
	}


	/// <summary>
	/// Returns null for a character without a uid. Player data gets basic, resource and equip
	/// sections followed by a &lt;temp&gt; block. Other characters get a single block tagged with
	/// their uid that also carries cid, which readInstance needs when no character is passed.
	/// </summary>
	public string getSnapshotString( bool isPlayerData, int indent = 0 )
	{
		if( uid == null )	return null;
		
		string ret = string.Empty;
		if( isPlayerData )
		{
			ret += this.getBasicSection(indent);
			ret += this.getResourceSection(indent);
			ret += this.getEquipSection(indent);
		}
		ret += this.getTempSection(indent,!isPlayerData);
		return ret;
	}

	/// <summary>
	/// Writes key=value lines one tab deeper than the surrounding tags; indent 1 gives
	/// "\t&lt;basic&gt;" and "\t\tcid=...". The level is written as def_level, and the current mhp,
	/// atk and def are written as base values.
	/// </summary>
	private string getBasicSection( int indent )
	{
		string ind = string.Empty;
		string _ind = string.Empty;
		for( int i=0; i<indent; i++ )	ind += "\t";
		_ind = ind + "\t";

		string sect = string.Empty;
		sect += _ind + "cid=" + cid + "\n";
		sect += _ind + "nameJP=" + nameJP + "\n";
		sect += _ind + "nameEN=" + nameEN + "\n";

		sect += _ind + "def_level=" + lv + "\n";

		// 複雑な計算をしているのでスナップショットで再現が難しい
		sect += _ind + "fix_level=true\n";

		sect += _ind + "mhp=" + mhp + "\n";
		sect += _ind + "atk=" + atk + "\n";
		sect += _ind + "def=" + def + "\n";

		sect += _ind + "atk_attr=" + atk_attr.ToString() + "\n";
		if( this.resist != null )
		{
			string cont = string.Empty;
			foreach( string s in resist.Keys )
				cont += s + ":" + resist[s] + ",";
			// Removes the trailing comma left by the loop, giving "fire:20,ice:-10".
			cont = cont.TrimEnd(",".ToCharArray());
			sect += _ind + "resist=" + cont + "\n";
		}

		// Invariant culture matches the parse in readBasicSection.
		sect += _ind + "height=" + height.ToString(CultureInfo.InvariantCulture) + "\n";
		sect += _ind + "weight=" + weight.ToString(CultureInfo.InvariantCulture) + "\n";

		sect += _ind + "capacity=" + capacity + "\n";

		sect += _ind + "sense_sight=" + sense_sight + "\n";
		sect += _ind + "sense_smell=" + sense_smell + "\n";
		sect += _ind + "sense_sound=" + sense_sound + "\n";
		sect += _ind + "ap_sight=" + ap_sight + "\n";
		sect += _ind + "ap_smell=" + ap_smell + "\n";
		sect += _ind + "ap_sound=" + ap_sound + "\n";
		sect += _ind + "spd=" + spd + "\n";
		sect += _ind + "spd_act=" + spd_act + "\n";
		sect += _ind + "int_act=" + int_act + "\n";
		
		sect += _ind + "grow_mhp=" + grow_mhp[0] + "," + grow_mhp[1] + "," + grow_mhp[2] + "\n";
		sect += _ind + "grow_atk=" + grow_atk[0] + "," + grow_atk[1] + "," + grow_atk[2] + "\n";
		sect += _ind + "grow_def=" + grow_def[0] + "," + grow_def[1] + "," + grow_def[2] + "\n";
		sect += _ind + "defeat_exp=" + defeat_exp + "\n";
		sect += _ind + "defeat_exp_grow=" + defeat_exp_grow[0] + "," + defeat_exp_grow[1] + "\n";


		sect += _ind + "rseed=" + defeat_exp + "\n";

		sect = ind + "<basic>\n" + sect + ind + "</basic>\n";
		return sect;
	}

	/// <summary>
	/// model and scale are always written; texture, append, motion, iconkey and efxkey only when
	/// set. scale uses the invariant culture.
	/// </summary>
	private string getResourceSection( int indent )
	{
		string ind = string.Empty;
		string _ind = string.Empty;
		for( int i=0; i<indent; i++ )	ind += "\t";
		_ind = ind + "\t";

		string sect = string.Empty;
		
		sect += _ind + "model=" + modelKey + "\n";
		if( textureKey != null )
			sect += _ind + "texture=" + textureKey + "\n";
		sect += _ind + "scale=" + scale.ToString(CultureInfo.InvariantCulture) + "\n";
		if( appendKey != null )
			sect += _ind + "append=" + appendKey + "\n";
		if( motionKey != null )
			sect += _ind + "motion=" + motionKey + "\n";
		if( iconKey != null )
			sect += _ind + "iconkey=" + iconKey + "\n";
		if( efxkey != null )
			sect += _ind + "efxkey=" + efxkey + "\n";

		sect = ind + "<resource>\n" + sect + ind + "</resource>\n";
		return sect;
	}

	private string getEquipSection( int indent )
	{
		return string.Empty;
	}

	/// <summary>
	/// Writes the fields readTempSection reads back, with the same separators: pos and skill as
	/// comma pairs, and status and aistate maps as key:value lists. With isTmpSectOnly the block is
	/// tagged with uid and includes cid; otherwise it is wrapped in &lt;temp&gt;, the key read
	/// looks for.
	/// </summary>
	private string getTempSection( int indent, bool isTmpSectOnly )
	{
		string ind  = string.Empty;
		string _ind = string.Empty;
		for( int i=0; i<indent; i++ )	ind += "\t";
		_ind = ind + "\t";

		string sect = string.Empty;
		
		if( isTmpSectOnly )		sect += _ind + "cid=" + cid + "\n";

		sect += _ind + "lv=" + lv + "\n";
		sect += _ind + "exp=" + exp + "\n";
		sect += _ind + "hp=" + hp + "\n";
		sect += _ind + "mhp=" + mhp + "\n";
		sect += _ind + "atk=" + atk + "\n";
		sect += _ind + "def=" + def + "\n";

		sect += _ind + "pos=" + pos.X + "," + pos.Y + "\n";
		sect += _ind + "dir=" + direction.ToString() + "\n";
		if( nextID != null )
		{
			sect += _ind + "skill=" + nextID + "," + waitCounter + "\n";
		}

		if( targetInfo != null )
			sect += _ind + "targetinfo=" + targetInfo.getSnapshotString_useSkill() + "\n";
			
		sect += _ind + "cnt_spd=" + cnt_spd + "\n";
		sect += _ind + "cnt_int=" + cnt_int + "\n";
		if( this.scond != null && this.scond.Count > 0 )
		{
			string cont = string.Empty;
			// Iterates over a copy of scond instead of scond itself.
			Dictionary<string,int> tglist = new Dictionary<string, int>( this.scond );
			foreach( string s in tglist.Keys )
				cont += s + ":" + tglist[s] + ",";
			cont = cont.TrimEnd(",".ToCharArray());
			sect += _ind + "status=" + cont + "\n";
		}

		// AIの状態
		if( !aistate_currentkey.Equals("default") )
		{
			sect += "aistate_currentkey=" + aistate_currentkey + "\n";
		}
		if( aistate_int.Count > 0 )
		{
			string tmp = string.Empty;
			string[] ss = new string[aistate_int.Keys.Count];
			aistate_int.Keys.CopyTo( ss, 0 );
			for( int i=0; i<ss.Length; i++ )
			{
				tmp += ss[i] + ":" + aistate_int[ss[i]];
				if( i != ss.Length-1 )
					tmp += ",";
			}
			sect += "aistate_int=" + tmp + "\n";
		}
		if( aistate_str.Count > 0 )
		{
			string tmp = string.Empty;
			string[] ss = new string[aistate_str.Keys.Count];
			aistate_str.Keys.CopyTo( ss, 0 );
			for( int i=0; i<ss.Length; i++ )
			{
				tmp += ss[i] + ":" + aistate_str[ss[i]];
				if( i != ss.Length-1 )
					tmp += ",";
			}
			sect += "aistate_str=" + tmp + "\n";
		}
		if( aistate_findobj.Count > 0 )
		{
			string tmp = string.Empty;
			for( int i=0; i<aistate_findobj.Count; i++ )
			{
				tmp += aistate_findobj[i];
				if( i != aistate_findobj.Count-1 )
					tmp += ",";
			}
			sect += "aistate_findobj=" + tmp + "\n";
		}
		if( !aistate_oldPos.isNull() )
		{
			sect += "aistate_oldPos=" + aistate_oldPos.X + "," + aistate_oldPos.Y + "\n";
		}

		if( isTmpSectOnly )		sect = ind + "<" + uid + ">\n" + sect + ind + "</" + uid + ">\n";
		else					sect = ind + "<temp>\n" + sect + ind + "</temp>\n";
		
		return sect;
	}




// ログ表示
//========================================

	static string _tracemsg = string.Empty;
	/// <summary>
	/// The Conditional attributes remove calls unless UNITY_EDITOR or UNITY_STANDALONE_WIN is
	/// defined, so in other builds the message arguments are not even built.
	/// </summary>
	[Conditional("UNITY_EDITOR"), Conditional("UNITY_STANDALONE_WIN")]
	private static void trace( string msg, bool addLine = true, bool dispConsole = false )
	{
		_tracemsg += msg;
		if( addLine )	_tracemsg += "\n";
		_tracemsg = string.Empty;
	}
	[Conditional("UNITY_STANDALONE_WIN"), Conditional("UNITY_EDITOR")]
	private static void error( string msg )
	{
	}
}



}
