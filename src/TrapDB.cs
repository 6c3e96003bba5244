using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using OBTANEX.Explore;
using OBTANEX.Lib;

namespace OBTANEX {
namespace Data {

public class TrapDB
{
	public List<Trap> List;
	public List<Trap> ActiveList;

	private TrapComparer _TrapComparer;

	public int Exp;
	public int Lv;

	public TrapDB()
	{
		List = new List<Trap>();
		ActiveList = new List<Trap>();

		_TrapComparer = new TrapComparer();

		Refresh();
	} // func
	
	/// <summary>
	/// 罠データベースをリフレッシュする
	/// </summary>
	public List<Trap> Refresh()
	{
		List<Trap> new_trap_list = new List<Trap>();
		
		// 罠一覧を作成する
		Dictionary<Trap,bool> old_trap_db = new Dictionary<Trap, bool>();
		for( int i=0; i<List.Count; i++ )
		{
			// Membership is by trap reference, so traps from the same database entries match
			// across refreshes.
			old_trap_db.Add (List[i], true);
		}

		List.Clear();

		foreach (string key in AG04Lib.trapDB.Keys)
		{
			Trap trap = AG04Lib.trapDB[key];
			if( DataManager.Scenario.Lv >= trap.lv ) {
				List.Add( trap );
				if( !old_trap_db.ContainsKey(trap) ) {
					new_trap_list.Add( trap );
				}
			}
		}	// map

		List.Sort( _TrapComparer );

		return new_trap_list;
	} // func

	/// <summary>
	/// 罠ステージの罠一覧を並び替える
	/// </summary>
	public void SortActiveList()
	{
		ActiveList.Sort( _TrapComparer );
	} // func

	public void Dispose()
	{
		List.Clear();
		ActiveList.Clear();

		List = null;
		ActiveList = null;
		_TrapComparer = null;
	} // func

} // class

class TrapComparer : IComparer<Trap>
{
	public TrapComparer()
	{
	} // func
	
	/// <summary>
	/// Traps with sortIndex ≥ 0 come first by that index; negative ones follow, ordered by cid
	/// character by character, with a shorter prefix first; equal cids compare as 0.
	/// </summary>
	public int Compare (Trap x, Trap y)
	{
		if( x.sortIndex < 0 && y.sortIndex < 0 )
		{
			for( int i=0; ; i++ )
			{
				if( x.cid.Length <= i ) { return (y.cid.Length <= i) ? 0 : (-1); }
				if( y.cid.Length <= i ) { return   1;  }
				if( x.cid[i] != y.cid[i] ) {
					return (x.cid[i] - y.cid[i]);
				}
			}
		}

		if( x.sortIndex < 0 ) { return (1);  }
		if( y.sortIndex < 0 ) { return (-1); }

		return (x.sortIndex - y.sortIndex);
	} // func
} // class

} // Data
} // OBTANEX
