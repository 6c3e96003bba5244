using System.Collections.Generic;
using UnityEngine;
using OBTANEX;
using OBTANEX.Explore;
using OBTANEX.Lib;
using OBTANEX.Screens;

public class GameManager : MonoBehaviour
{
	public ExploreDataManager dm;
	public bool isAvailableInput;
	public bool isWaiting { get { return _IsWaiting; } }
	public int load_progress_max;
	public int load_progress_count;
	private bool _IsWaiting;

	public void init(GameScreen gs, Scenario sce, Hash continueData) { throw new System.NotImplementedException(); }
	public void notify() { }
	public void notifyEffect(EfxQueue q) { }
	public void notifyDialog(int id, OBTANEX.DGUI.MessageBox.Buttons button) { }
	public void setPlayerMove(DPoint to, bool byPlayer) { }
	public void setAttack(DisplayObject target, bool byPlayer) { }
	public void setUseSkill(Skill s, DPoint pos, AG04Lib.Dir dir, DisplayObject target, bool byPlayer) { }
	public void setUseItem(Item item, AG04Lib.Dir dir) { }
	public void setTrap(List<TrapQueue> tq) { }
	public void setPlayerWait() { }
	public void setHold(AG04Lib.Dir dir) { }
	public bool pickUpItem() { return false; }
	public DisplayObject getDisplayObject(DPoint pos) { return null; }
	public bool isMovable(DPoint pos) { return false; }
	public void addLog(string msg, DPoint p1, DPoint p2, bool force) { }
	public void changeFloor() { }
	public string getSnapShotString() { return null; }
	public void clean() { }
	public void recycleTrap(Trap t) { }
	public static void setQueueWaitTime(int t) { }
}
