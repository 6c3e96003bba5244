/*
 * Holds two lookup tables of trail settings, one for motions and one for weapons, each keyed by a
 * string; both start empty.
 */
using UnityEngine;
using System.Collections.Generic;
using OBTANEX;
using OBTANEX.Lib;
using OBTANEX.Explore;

namespace OBTANEX {
namespace Data {
public class TrailDB {
	public Dictionary<string, TrailMotionInfo> Motion;
	public Dictionary<string, TrailWeaponInfo> Weapon;

	public TrailDB()
	{
		Motion				= new Dictionary<string, TrailMotionInfo>();
		Weapon				= new Dictionary<string, TrailWeaponInfo>();
	} // func

} // class

} // Data
} // OBTANEX
