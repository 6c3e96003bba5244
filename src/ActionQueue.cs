/*
 * Holds one queued action: a kind code from the constants below, the acting object, an optional
 * target, and one grid point or a list of points.
 */
using UnityEngine;

using System.Collections.Generic;

using OBTANEX.Lib;

namespace OBTANEX {
namespace Explore {
public class ActionQueue
{
	public const int WAIT	= 0;
	public const int MOVE	= 1;
	public const int SKILL	= 2;
	public const int TRAP	= 3;

	public int				type;
	public DisplayObject	actor;
	public DisplayObject	target;
	public DPoint			pos;
	public List<DPoint>		pos_list;

	public ActionQueue( DisplayObject _actor, int _type ) {
		actor = _actor;
		type = _type;
	}

	/// <summary>
	/// Clearing pos_list before dropping it also empties the list for anything else still holding
	/// it.
	/// </summary>
	public void clean()
	{
		actor = null;
		target = null;
		if( pos_list != null )
		{
			pos_list.Clear();
			pos_list = null;
		}
	} // func
} // class

} // Explore
} // OBTANEX
