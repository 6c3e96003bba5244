/*
 * Keeps the player's character, carried items, stored items and a backup copy of character and
 * items, plus a sorter for item lists. Items holds every carried entry while _Items indexes one
 * entry per id, and AddItem, SubItem and MoveStoreItem keep the two in step, merging stacks by
 * Item.Equals and clipping counts at the CounterStop limits. The Check methods test those limits
 * without changing anything. FlushBackUpData takes a snapshot, RestoreBackUpData rebuilds from it
 * through AddItem, and Dispose cleans every item and drops all references.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using OBTANEX;
using OBTANEX.Lib;
using OBTANEX.Explore;

namespace OBTANEX {
namespace Data {

public class PlayerData
{
	public int TrapGaugeMax = 100;
	public int TrapGauge;
	public List<Item> Items;
	/// <summary>
	/// Several entries in Items can share an id when they do not stack (Equals is false), but only
	/// one of them is indexed here.
	/// </summary>
	private Dictionary<string,Item>	_Items;
	public Chr Player;
	public List<Item> StoreItems;
	public Chr BackUp_Player;
	public List<Item> BackUp_Items;

	private ItemComparer _ItemComparer;

	public PlayerData()
	{
		_Items 			= new Dictionary<string, Item>();
		Items 			= new List<Item>();
		Player 			= Chr.read(Hash.loadHashResource("sys/advdata/player", true, "data", true));
		StoreItems 		= new List<Item>();

		// ソート用比較クラスの生成
		_ItemComparer = new ItemComparer( );
	} // func

	/// <summary>
	/// アイテムを追加する。無ければ新しく作り、あれば足す
	/// </summary>
	/// <param name='item'>
	/// Item.
	/// </param>
	public void AddItem( Item item )
	{
		// A known id first tries to merge into an equal stack; if none matches, the item becomes a
		// second entry with that id, and _Items keeps pointing at the earlier one.
		if( _Items.ContainsKey(item.id) ) {
			Item item2 = _GetStackItem( item );
			if( item2 == null )
			{
				Items.Add (item);
			}
			else
			{
				// The incoming item's count is absorbed into the existing stack, and the item
				// object itself is not stored.
				item2.stackNum += item.stackNum;
			}
		}else{
			_Items.Add( item.id, item );
			Items.Add (item);
		}

		// The limit is applied to the entry _Items indexes for this id. Materials and gold have
		// their own caps and everything else uses item_num; any count above the cap is dropped,
		// not kept elsewhere.
		if( item.id == "mat1" || item.id == "mat2"
			|| item.id == "mat3" || item.id == "mat4" )
		{
			if( _Items[item.id].stackNum > CounterStop.mat )
			{
				_Items[item.id].stackNum = CounterStop.mat;
			}
		}
		else
		if( item.id == "gold" )
		{
			if( _Items[item.id].stackNum > CounterStop.gold )
			{
				_Items["gold"].stackNum = CounterStop.gold;
			}
		}
		else
		{
			if( _Items[item.id].stackNum > CounterStop.item_num )
			{
				_Items[item.id].stackNum = CounterStop.item_num;
			}
		}
	} // func

	public Item GetItem(string id)
	{
		if( !_Items.ContainsKey (id) )
		{
			return null;
		}
		return _Items[id];
	} // func

	public int GetGold()
	{
		if( _Items.ContainsKey("gold") )
		{
			return _Items["gold"].stackNum;
		}
		return 0;
	} // func

	public bool CheckHaveItem()
	{
		// Returns false only once the number of entries is already above item_type, so a list
		// holding exactly item_type entries still passes.
		if( Items.Count > CounterStop.item_type ) { return false; }
		else { return true; }
	} // func

	public bool CheckAddItem( Item item )
	{
		// Runs the same stacking search as AddItem, so the answer matches what AddItem would do
		// with this item.
		Item item2 = _GetStackItem( item );
		// もしスタック出来ない、スタックすべき対象が無い、このアイテムを追加すると一覧の数を超えてしまう
		if( item2 == null && Items.Count + 1 > CounterStop.item_type ) {
			return false;
		}

		// Gold and materials skip the per-stack test, because AddItem clips them to their own caps
		// instead of refusing them.
		if( item.id == "gold" || item.id == "mat1" || item.id == "mat2"
			|| item.id == "mat3" || item.id == "mat4" ) {
			// ゴールドと素材はMAXを揺らさない
		}else
		if( item2 != null )
		{
			if( item2.stackNum + item.stackNum > CounterStop.item_num ) { return false; }
		}
		else
		if( item.stackNum > CounterStop.item_num ) { return false; }
		
		return true;
	} // func

	public bool CheckMoveStoreItem( Item item )
	{
		Item item2 = _GetStackStoreItem( item );
		// Mirrors CheckAddItem for the store: a new entry must fit under item_store, and a merged
		// or new stack must stay within item_num.
		if( item2 == null && StoreItems.Count + 1 > CounterStop.item_store )
		{
			return false;
		}

		if( item.id == "gold" || item.id == "mat1" || item.id == "mat2"
			|| item.id == "mat3" || item.id == "mat4" ) {
			// ゴールドと素材はMAXを揺らさない
		}else
		if( item2 != null )
		{
			if( item2.stackNum + item.stackNum > CounterStop.item_num ) { return false; }
		}
		else
		if( item.stackNum > CounterStop.item_num ) { return false; }
		
		return true;
	} // func

	public void AddGold( int value )
	{
		// Clips at CounterStop.gold; with no gold entry yet, a fresh gold item is cloned from the
		// item database and goes through AddItem, which applies the same cap.
		if( _Items.ContainsKey("gold") )
		{
			_Items["gold"].stackNum += value;
			
			if( _Items["gold"].stackNum > CounterStop.gold )
			{
				_Items["gold"].stackNum = CounterStop.gold;
			}
		}else{
			Item item = AG04Lib.itemDB["gold"].clone(false, false);
			item.stackNum = value;
			AddItem( item );
		}
	} // func

	public bool ContainsItem(string id)
	{
		return _Items.ContainsKey (id);
	} // func
	
	/// <summary>
	/// When the entry is used up, _Items points at another entry with the same id, if one is left.
	/// </summary>
	public void SubItem( Item item, int num = 1 )
	{
		// num is not compared with the stack size; any result at or below zero removes the entry.
		item.stackNum -= num;
		if( item.stackNum <= 0 )
		{
			_Items.Remove (item.id);
			Items.Remove (item);
			Item other = Items.Find( target => target.id == item.id );
			if( other != null ) { _Items.Add( other.id, other ); }
		}
	} // func

	/// <summary>
	/// Linear scan that returns the first carried entry Equals reports as stackable with item, or
	/// null if none.
	/// </summary>
	private Item _GetStackItem( Item item )
	{
		for( int i=0; i<Items.Count; i++ )
		{
			Item target = Items[i];
			if( item.Equals(target) ) { return target; }
		}
		return null;
	} // func

	/// <summary>
	/// is_pull_out moves from store to inventory, otherwise the reverse. Moving a whole stack hands
	/// over the same object; a partial move lowers the source count and sends a clone holding num.
	/// No capacity limits are tested here; the Check methods report them.
	/// </summary>
	public void MoveStoreItem( Item item, bool is_pull_out, int num )
	{
		if( is_pull_out )
		{
			if( item.stackNum == num )
			{
				// AddItem may merge this object into an existing carried stack, after which it is
				// removed from the store either way.
				AddItem( item );
				StoreItems.Remove (item);
			}
			else
			{
				item.stackNum -= num;
				Item new_item = item.clone(false, false);
				new_item.stackNum = num;
				AddItem( new_item );
			}
		}else{
			if( item.stackNum == num )
			{
				// _Items then points at another entry with that id, if one stays in Items.
				_Items.Remove(item.id);
				Items.Remove (item);
				Item other = Items.Find( target => target.id == item.id );
				if( other != null ) { _Items.Add( other.id, other ); }
				AddStoreItem( item, true );
			}
			else
			{
				item.stackNum -= num;
				Item new_item = item.clone(false, false);
				new_item.stackNum = num;
				AddStoreItem( new_item, true );
			}
		}
	} // func

	/// <summary>
	/// Without is_check the item is appended even if an equal stack already exists.
	/// </summary>
	public void AddStoreItem( Item item, bool is_check = false )
	{
		if( is_check )
		{
			Item target = _GetStackStoreItem( item );
			if( target != null )
			{
				target.stackNum += item.stackNum;
				return;
			}
		}

		StoreItems.Add (item);
	} // func

	private Item _GetStackStoreItem( Item item )
	{
		for( int i=0; i<StoreItems.Count; i++ )
		{
			Item target = StoreItems[i];
			if( target.Equals(item) ) { return target; }
		}
		return null;
	} // func

	/// <summary>
	/// Each item is cloned and its isEquiped flag copied onto the clone, so RestoreBackUpData can
	/// re-equip the same pieces.
	/// </summary>
	public void FlushBackUpData()
	{
		BackUp_Player = Player.clone();
		BackUp_Items = new List<Item>();
		for( int i=0; i<Items.Count; i++ )
		{
			Item item = Items[i];
			Item backup_item = item.clone(false, true);
			backup_item.isEquiped = item.isEquiped;
			BackUp_Items.Add( backup_item );
		}
	} // func

	/// <summary>
	/// Rebuilding through AddItem re-creates the _Items index, stacking and caps. Both backup
	/// fields are cleared afterwards, so each snapshot can be restored once.
	/// </summary>
	public void RestoreBackUpData()
	{
		Player = BackUp_Player;
		BackUp_Player = null;
		Items.Clear();
		_Items.Clear();
		for( int i=0; i<BackUp_Items.Count; i++ )
		{
			Item item = BackUp_Items[i];
			AddItem( item );
			if( item.isEquiped ) {
				Player.changeEquip( item, item.eq_type );
			}
		}
		BackUp_Items = null;
	} // func

	public void ResetItems()
	{
		Items.Clear();
		_Items.Clear();
	} // func
	/// <summary>
	/// アイテムのリストを比較クラスを使ってソートする。
	/// </summary>
	/// <param name='item_list'>
	/// リストに入れてあるアイテム
	/// </param>
	public void SortItemList( List<Item> item_list )
	{
		item_list.Sort (_ItemComparer);
	} // func

	/// <summary>
	/// Items, StoreItems and the backup items are each cleaned before the lists are emptied and all
	/// fields are set to null, so the object cannot be used afterwards.
	/// </summary>
	public void Dispose()
	{
		foreach( Item item in Items )
		{
			item.clean( false );
		}

		foreach( Item item in StoreItems )
		{
			item.clean( false );
		}
		
		if( BackUp_Items != null )
		{
			foreach( Item item in BackUp_Items )
			{
				item.clean( false );
			}
			BackUp_Items.Clear();
		}

		Items.Clear();
		_Items.Clear();
		
		Player.clean( false );
		StoreItems.Clear();
		if( BackUp_Player != null )
		{
			BackUp_Player.clean( false );
		}
		
		Items = null;
		_Items = null;
		Player = null;

		StoreItems = null;
		BackUp_Player = null;
		BackUp_Items = null;

		_ItemComparer = null;
	} // func

} // class

/// <summary>
/// Orders items: same id by ascending price; otherwise a non-negative sortIndex comes before a
/// negative one and sorts by index; two negative indices sort by id.
/// </summary>
public class ItemComparer : IComparer<Item>
{
	public ItemComparer()
	{
	} // func
	
	public int Compare (Item x, Item y)
	{
		if( x.id == y.id )
		{
			return (x.getPrice() - y.getPrice());
		}

		if( x.sortIndex < 0 && y.sortIndex < 0 )
		{
			// Compares ids character by character, and a shorter id that is a prefix of the other
			// goes first; "ab" against "abc" returns -1.
			for( int i=0; ; i++ )
			{
				if( x.id.Length <= i ) { return (-1); }
				if( y.id.Length <= i ) { return   1;  }
				if( x.id[i] != y.id[i] ) {
					return (x.id[i] - y.id[i]);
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
