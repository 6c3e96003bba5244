/*
 * Loads every scenario named in a data file, works out the level from an experience table, and
 * keeps the list of scenarios the player may choose. Refresh rebuilds that list: it collects the
 * ids of completed scenarios, keeps those whose level is within Lv and whose prerequisite ids are
 * all complete, and sorts them into file order. The index-based Get and SetSelected use this
 * filtered list, while the string overloads reach any loaded scenario, so indices can change after
 * each Refresh.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using OBTANEX.Explore;
using OBTANEX.Lib;

namespace OBTANEX {
namespace Data {

public class ScenarioController
{
	/// <summary>
	/// Every loaded scenario, keyed by sceid; a duplicate sceid makes loading throw.
	/// </summary>
	private Dictionary<string,Scenario>	_SceDatas;
	private Scenario						_CurrentScenario;
	private List<Scenario>					_SceList;
	private ScenarioComparer				_ScenarioComparer;

	/// <summary>
	/// Maps each level to the experience needed to reach it.
	/// </summary>
	private Dictionary<int,int> _SceLvList;
	
	public int Exp;
	public int Lv;
	
	public ScenarioController(string path)
	{
		_ScenarioComparer = new ScenarioComparer();

		// シナリオデータ格納場所を初期化し、データを移す。
		_SceDatas = new Dictionary<string, Scenario>();
		_SceLvList = new Dictionary<int, int>();
		// リフレッシュで表示物を並べ替えたり、削除したりするので宣言を分ける。
		_SceList = new List<Scenario>();
		Hash hash = Hash.loadHashResource( path, true, "data", true );
			_SetData( hash["scenario"] as string[] );

		// Lv and Exp are still 0 here, so the table's entry for 0 exp sets the starting level.
		_SetExp( hash["lv"] as string[] );

		// クリアしたシナリオの配列
		_ClearDB = new Dictionary<string, bool>();
		
		// 表示物を読み込む
		Refresh();
	} // func
	
	/// <summary>
	/// _ClearDB must exist before this runs, which is why the constructor creates it before the
	/// first call.
	/// </summary>
	public void Refresh()
	{
		_SceList.Clear();
		
		_ClearDB.Clear();
		foreach( string key in _SceDatas.Keys )
		{
			Scenario sce = _SceDatas[key];
			if( sce.is_complete ){
				if( !_ClearDB.ContainsKey( sce.sceid ) ) {
					_ClearDB.Add ( sce.sceid, true );
				}
			}
		}

		// Prerequisites are checked against the completion set built in the first pass, so a
		// scenario unlocks even when its prerequisite comes later in the dictionary.
		foreach( string key in _SceDatas.Keys )
		{
			Scenario sce = _SceDatas[key];

			// Lvが足りない
			if( sce.lv > Lv ) { continue; }

			bool flg = true;
			if( sce.clear_sce != null ) {
				foreach( string id in sce.clear_sce ) {
					if( !_ClearDB.ContainsKey( id ) ) {
						flg = false;
						break;
					}
				}
			}
			
			if( flg ) {
				_SceList.Add( sce );
			}
		}

		// sortIndex is the position in the file's scenario list, so the menu keeps file order.
		_SceList.Sort( _ScenarioComparer );
	} // func

	/// <summary>
	/// Each line is "level,exp"; a repeated level throws. Example: lines "1,0" and "2,100" with Exp
	/// 0 raise Lv from 0 to 1, then stop because 100 is more than 0.
	/// </summary>
	private void _SetExp( string[] lines )
	{
		foreach( string line in lines ) {
			string[] data = line.Split(",".ToCharArray());
			_SceLvList.Add( int.Parse (data[0]), int.Parse (data[1]) );
		}

		while( _SceLvList.ContainsKey(Lv+1) )
		{
			if( _SceLvList[Lv+1] <= Exp )
			{
				Lv += 1;
			}else{
				break;
			}
		}
	} // func

	/// <summary>
	/// An empty array counts as all cleared; an id missing from _ClearDB fails at once.
	/// </summary>
	public bool IsClear(string[] clear_sce)
	{
		for( int i=0; i<clear_sce.Length; i++ )
		{
			string sce_id = clear_sce[i];
			if( !_ClearDB.ContainsKey( sce_id ) ) { return false; }
			if( !_ClearDB[sce_id] ) { return false; }
		}
		return true;
	} // func
	
	public int GetCurrentExp()
	{
		return _SceLvList[Lv];
	} // func
	
	/// <summary>
	/// At the last level in the table there is no next threshold, so the CounterStop.sce_exp cap is
	/// returned.
	/// </summary>
	public int GetNextExp()
	{
		if( !_SceLvList.ContainsKey(Lv+1) ) {
			return CounterStop.sce_exp;
		}

		return _SceLvList[Lv+1];
	} // func

	private void _SetData( string[] lines )
	{
		for( int i=0; i<lines.Length; i++ )
		{
			string line = lines[i];	
			Hash hash = Hash.loadHashResource( line, true, "data", true );
			Scenario sce = new Scenario();
			sce.read( hash );
			// Records the file position that ScenarioComparer later sorts on.
			sce.sortIndex = i;
			_SceDatas.Add( sce.sceid, sce );
		}
	} // func

	public Scenario Get( int index )
	{
		return _SceList[index];
	} // func
	
	public Scenario Get( string id )
	{
		return _SceDatas[id];
	} // func
	
	public int Count
	{
		get{
			return	_SceList.Count;
		}
	} // get
	
	/// <summary>
	/// The index refers to the current filtered list, not to the file order.
	/// </summary>
	public void SetSelected( int index )
	{
		_CurrentScenario = Get (index);
	} // func
	
	public void SetSelected( string id )
	{
		_CurrentScenario = _SceDatas[id];
	} // func
	
	public void SetSelected( Scenario sce )
	{
		_CurrentScenario = sce;
	} // func
	
	public Scenario GetSelected()
	{
		return _CurrentScenario;
	} // func

	private Dictionary<string,bool> _ClearDB;

	public void Dispose()
	{
		foreach( string key in _SceDatas.Keys )
		{
			Scenario sce = _SceDatas[key];
			sce.clean();
		}

		_SceDatas.Clear();
		_SceList.Clear();
		_SceLvList.Clear();
		_ClearDB.Clear();

		_SceDatas = null;
		_CurrentScenario = null;
		_SceList = null;
		_ScenarioComparer = null;
		_SceLvList = null;
		_ClearDB = null;
	} // func

} // class

class ScenarioComparer : IComparer<Scenario>
{
	public ScenarioComparer()
	{
	} // func
	
	public int Compare (Scenario x, Scenario y)
	{
		return (x.sortIndex - y.sortIndex);
	} // func
} // class

} // Data
} // OBTANEX
