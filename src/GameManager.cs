using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using OBTANEX;
using OBTANEX.Data;
using OBTANEX.DSound;
using OBTANEX.Explore;
using OBTANEX.Lib;
using OBTANEX.Screens;

/// <summary>
/// The turn engine of a dungeon floor. Each round the player acts (input, or a held walk), then
/// every other character through ChrAIController, then active traps and statuses take effect and
/// the scenario is checked. Every visible step goes to the screen as an EfxQueue through
/// GMCallHelper; the next step waits until the screen reports the awaited queues complete (or
/// the wait time runs out), and a dialog waits for its answer.
/// </summary>
public class GameManager : MonoBehaviour
{
	private const int DEFAULT_QUEUE_WAIT_TIME = 3000;	// ms
	private const int LOAD_PROGRESS_MAX = 3;
	private const int THROW_RANGE = 5;
	private const int DIALOG_ID = 2000;

	private enum State { Stop, Input, Run, ChangeFloor, Finish }
	private enum Phase { Player, Enemy, RoundEnd, NextRound, Input }

	private static int _QueueWaitTime = DEFAULT_QUEUE_WAIT_TIME;

	public ExploreDataManager dm;
	public bool isAvailableInput;
	public int load_progress_max = LOAD_PROGRESS_MAX;
	public int load_progress_count;

	private GameScreen _GS;
	private State _State = State.Stop;
	private Phase _Phase;
	private AG04Lib.Dir _HoldDir = AG04Lib.Dir.None;
	private List<ActionTask> _Tasks = new List<ActionTask>();
	private List<EfxQueue> _Pending = new List<EfxQueue>();
	private int _DialogID = -1;
	private float _WaitTimer;
	private List<Chr> _Actors = new List<Chr>();
	// The unit whose turn it is: the *(…, false) calls of ChrAIController act for it.
	private DisplayObject _Actor;

	/// <summary>Not busy with a turn: waiting for input, a dialog's answer or to be resumed.</summary>
	public bool isWaiting { get { return _State != State.Run || _DialogID >= 0; } }

	/// <summary>Sets the longest wait for the screen's effects in ms; -1 restores the default.</summary>
	public static void setQueueWaitTime(int t)
	{
		_QueueWaitTime = t < 0 ? DEFAULT_QUEUE_WAIT_TIME : t;
	}

	/// <summary>Reads the scenario and builds the first floor, new or from a save's gm_data.</summary>
	public void init(GameScreen gs, Scenario sce, Hash continueData)
	{
		_GS = gs;
		dm = new ExploreDataManager(this);
		dm.read(sce);
		dm.readAdvData();
		dm.initFloor(dm.fnum, continueData, this);
		foreach (DisplayObject d in dm.chrs.Values)
		{
			// Units read from a save are on the floor, so alive.
			d.isAlive = true;
			Chr c = d as Chr;
			if (c != null && c.targetInfo_src != null)
			{
				c.targetInfo = ActionTask.readInstance_useSkill(c.targetInfo_src, dm);
			}
		}
		_ShowFloor();
	}

	/// <summary>
	/// Resumes the loop when stopped: the next frame starts the player's turn, or ends a request
	/// met on arrival once the caller has set up the screen.
	/// </summary>
	public void notify()
	{
		if (_State == State.Stop)
		{
			_State = State.Run;
			_Phase = Phase.NextRound;
		}
	}

	public void notifyEffect(EfxQueue q)
	{
		_Pending.Remove(q);
	}

	public void notifyDialog(int id, OBTANEX.DGUI.MessageBox.Buttons button)
	{
		if (id == _DialogID)
		{
			_DialogID = -1;
		}
	}

	public void setPlayerMove(DPoint to, bool byPlayer)
	{
		_AddTask(byPlayer, t => t.move(t.actor, to));
	}

	public void setAttack(DisplayObject target, bool byPlayer)
	{
		_AddTask(byPlayer, t => t.attack(t.actor, target));
	}

	public void setUseSkill(Skill s, DPoint pos, AG04Lib.Dir dir, DisplayObject target, bool byPlayer)
	{
		_AddTask(byPlayer, t => t.useSkill(t.actor, s, pos, dir, target));
	}

	/// <summary>Uses the item (Dir.None) or throws it that way.</summary>
	public void setUseItem(Item item, AG04Lib.Dir dir)
	{
		_AddTask(true, t => t.useItem(t.actor, item, dir));
	}

	public void setTrap(List<TrapQueue> tq)
	{
		_AddTask(true, t => t.putTrap(t.actor, new List<TrapQueue>(tq)));
	}

	public void setPlayerWait()
	{
		_AddTask(true, t => t.wait(t.actor));
	}

	/// <summary>Keeps walking that way at each turn while the cell ahead is free; None stops.</summary>
	public void setHold(AG04Lib.Dir dir)
	{
		_HoldDir = dir;
	}

	/// <summary>Picks up the items underfoot; the turn passes either way.</summary>
	public bool pickUpItem()
	{
		if (_State != State.Input)
		{
			return false;
		}
		bool picked = false;
		List<DisplayObject> items = dm.getItemList(dm.player);
		if (items != null)
		{
			foreach (DisplayObject d in items)
			{
				Item item = d as Item;
				if (!DataManager.PlayerData.CheckAddItem(item))
				{
					addLog(MsgLib.get("log/full"), DPoint.getNull(), DPoint.getNull(), true);
					break;
				}
				_GS.GMCall.AddItem(item);
				dm.collectItems[item.id] = (dm.collectItems.ContainsKey(item.id) ? dm.collectItems[item.id] : 0) + item.stackNum;
				dm.removeDisplayObject(item);
				_GS.GMCall.RemoveDisplayObject(item);
				addLog(MsgLib.get("log/pickup", item.getPlainName()), DPoint.getNull(), DPoint.getNull(), true);
				picked = true;
			}
		}
		setPlayerWait();
		return picked;
	}

	/// <summary>The unit that stands in the way at the cell (a character or a trap that does not stack).</summary>
	public DisplayObject getDisplayObject(DPoint pos)
	{
		DisplayObject d = dm.getCollisionUnit(pos);
		return d == dm.player ? null : d;
	}

	/// <summary>Free to walk on (the stairs too, where nothing may be placed).</summary>
	public bool isMovable(DPoint pos)
	{
		return dm.isPutable(AG04Lib.UnitType.None, pos) && !dm.player.hasStatus("bind");
	}

	public void addLog(string msg, DPoint p1, DPoint p2, bool force)
	{
		_GS.GMCall.DispMsg(msg);
	}

	/// <summary>Builds the next floor over the next frames; load_progress_count reaches load_progress_max.</summary>
	public void changeFloor()
	{
		_State = State.ChangeFloor;
		_HoldDir = AG04Lib.Dir.None;
		load_progress_count = 0;
	}

	public string getSnapShotString()
	{
		return dm.getSnapshotString();
	}

	public void clean()
	{
		_State = State.Finish;
		_Tasks.Clear();
		_Pending.Clear();
		if (dm != null)
		{
			dm.clean(_GS);
			dm.cleanScenario();
		}
		dm = null;
		_GS = null;
	}

	/// <summary>Gives back the materials of a trap taken off the floor, by its recovery rates.</summary>
	public void recycleTrap(Trap t)
	{
		int[] gain = dm.player.getMtRate(true);
		for (int i = 0; i < AG04Lib.ItemMaterialKeyList.Length; i++)
		{
			int n = t.usedMat[i] * t.rec_rate[i] / 100 + t.rec_gain[i] * gain[i] / 100;
			if (n <= 0)
			{
				continue;
			}
			Item mat = AG04Lib.itemDB[AG04Lib.ItemMaterialKeyList[i]].clone(true);
			mat.stackNum = n;
			DataManager.PlayerData.AddItem(mat);
		}
	}

	private void Update()
	{
		if (_State == State.ChangeFloor)
		{
			_StepChangeFloor();
			return;
		}
		// The screen raises the wait time while it plays the target scene and drops what it is
		// sent then; the loop sends nothing until the scene restores it.
		if (_State != State.Run || _QueueWaitTime != DEFAULT_QUEUE_WAIT_TIME)
		{
			return;
		}
		if (_Pending.Count > 0 || _DialogID >= 0)
		{
			_WaitTimer += Time.deltaTime * 1000;
			if (_DialogID >= 0 || _WaitTimer < _QueueWaitTime)
			{
				return;
			}
			_Pending.Clear();
		}
		_WaitTimer = 0;
		if (_Tasks.Count > 0)
		{
			ActionTask task = _Tasks[0];
			_Tasks.RemoveAt(0);
			_Exec(task);
			return;
		}
		_Advance();
	}

	// ---------------------------------------------------------------- flow

	private void _ShowFloor()
	{
		foreach (DisplayObject d in dm.chrs.Values)
		{
			_GS.GMCall.CreateDisplayObject(d);
		}
		_GS.GMCall.InitComplete();
	}

	private void _StepChangeFloor()
	{
		switch (load_progress_count)
		{
			case 0:
				dm.clean(_GS);
				break;
			case 1:
				dm.fnum++;
				dm.initFloor(dm.fnum, null, this);
				break;
			case 2:
				_State = State.Stop;
				_ShowFloor();
				break;
		}
		load_progress_count++;
	}

	private void _StartPlayerPhase()
	{
		if (_CheckEnd())
		{
			return;
		}
		_Phase = Phase.Player;
		if (dm.player.hasStatus("sleep") || dm.player.hasStatus("pal"))
		{
			// The player cannot act: the turn passes.
			_State = State.Input;
			setPlayerWait();
			return;
		}
		// Input opens once the screen has taken the turn's start (it holds it back while a scene plays).
		_State = State.Run;
		_Phase = Phase.Input;
		EfxQueue q = new EfxQueue(EfxQueue.Types.StartInput);
		q.target = dm.player;
		_Send(q);
	}

	private void _StartInput()
	{
		_State = State.Input;
		isAvailableInput = true;
		_GS.GMCall.ChangeAvailableInput(true);
		if (_HoldDir != AG04Lib.Dir.None)
		{
			DPoint next = dm.player.pos + _Step(_HoldDir);
			if (isMovable(next))
			{
				setPlayerMove(next, true);
			}
			else
			{
				_HoldDir = AG04Lib.Dir.None;
			}
		}
	}

	/// <summary>
	/// Queues a task for the player (accepted only while waiting for input, and it ends the input)
	/// or for the unit being processed.
	/// </summary>
	private void _AddTask(bool byPlayer, System.Action<ActionTask> build)
	{
		ActionTask task = new ActionTask();
		if (byPlayer)
		{
			if (_State != State.Input)
			{
				return;
			}
			isAvailableInput = false;
			_GS.GMCall.ChangeAvailableInput(false);
			_State = State.Run;
			_Phase = Phase.Player;
			task.actor = dm.player;
		}
		else
		{
			task.actor = _Actor;
		}
		build(task);
		_Tasks.Add(task);
	}

	private void _Advance()
	{
		switch (_Phase)
		{
			case Phase.Player:
				_Actors = dm.chrs.Values.OfType<Chr>().Where(c => c != dm.player).ToList();
				_Phase = Phase.Enemy;
				break;
			case Phase.Enemy:
				if (_Actors.Count == 0 || !dm.player.isAlive)
				{
					_Phase = Phase.RoundEnd;
					break;
				}
				Chr chr = _Actors[0];
				_Actors.RemoveAt(0);
				if (!chr.isAlive || !dm.chrs.ContainsKey(chr.uid) || chr.hasStatus("sleep") || chr.hasStatus("pal"))
				{
					break;
				}
				chr.cnt_int++;
				if (chr.cnt_int < chr.getIntSpd())
				{
					break;
				}
				chr.cnt_int = 0;
				_Actor = chr;
				for (int i = 0; i < chr.getActSpd(); i++)
				{
					GameScreen.Singleton.ChrAI.Calc(dm, chr, this);
				}
				break;
			case Phase.RoundEnd:
				_EndRound();
				break;
			case Phase.NextRound:
				_StartPlayerPhase();
				break;
			case Phase.Input:
				_StartInput();
				break;
		}
	}

	private void _EndRound()
	{
		foreach (Trap trap in dm.chrs.Values.OfType<Trap>().Where(t => t.isActive).ToList())
		{
			if (_TrapTargets(trap) != null)
			{
				_FireTrap(trap);
			}
		}
		foreach (Chr c in dm.chrs.Values.OfType<Chr>().ToList())
		{
			_TickStatus(c);
		}
		dm.elapseTime();
		EfxQueue q = new EfxQueue(EfxQueue.Types.TurnEnd);
		q.target = dm.player;
		_Send(q);
		// The next turn (or the end of the request) comes once the screen has shown the round end.
		_Phase = Phase.NextRound;
	}

	/// <summary>Ends the request when its targets are met, the player is dead or the time is over.</summary>
	private bool _CheckEnd()
	{
		dm.isScenarioSatisfied(false);
		bool satisfied = dm.isScenarioSatisfied(true);
		bool timeOver = dm.sce.sceTimeLimit >= 0 && dm.turn >= dm.sce.sceTimeLimit;
		if (!satisfied && dm.player.isAlive && !timeOver)
		{
			return false;
		}
		_State = State.Finish;
		_GS.GMCall.ScenarioComplete();
		return true;
	}

	// ---------------------------------------------------------------- tasks

	private void _Exec(ActionTask t)
	{
		switch (t.type)
		{
			case ActionTask.Type.move:
				_DoMove(t.actor, t.pos);
				break;
			case ActionTask.Type.attack:
				_DoAttack(t.actor, t.target);
				break;
			case ActionTask.Type.useSkill:
				_DoSkill(t.actor, t.skl, t.pos, t.dir, t.target);
				break;
			case ActionTask.Type.useItem:
				_DoUseItem(t.target as Item, t.dir);
				break;
			case ActionTask.Type.putTrap:
				_DoPutTrap(t.valtq);
				break;
			case ActionTask.Type.passiveTrap:
			case ActionTask.Type.activeTrap:
				if (dm.chrs.ContainsKey(t.actor.uid))
				{
					_FireTrap(t.actor as Trap);
				}
				break;
			case ActionTask.Type.dispDialog:
				_DialogID = DIALOG_ID;
				_GS.GMCall.MessageBox(_DialogID, t.valstr, OBTANEX.DGUI.MessageBox.Buttons.OK, OBTANEX.DGUI.MessageBox.TextAlign.Center | OBTANEX.DGUI.MessageBox.TextAlign.Middle);
				break;
		}
	}

	private void _DoMove(DisplayObject actor, DPoint to)
	{
		if (actor == null || !actor.isAlive || !dm.isPutable(AG04Lib.UnitType.None, to) || (actor is Chr && (actor as Chr).hasStatus("bind")))
		{
			return;
		}
		DPoint from = actor.pos;
		dm.unitMap[from.ToString()].Remove(actor);
		dm.addDisplayObject(to, actor);
		actor.direction = AG04Lib.getDirection(from, to);
		EfxQueue q = new EfxQueue(EfxQueue.Types.MovePos);
		q.target = actor;
		q.pos = to;
		q.direction = actor.direction;
		q.key = OBTANEX.DGraphics.AnimationType.Walk_F;
		_Send(q);
		List<Trap> traps = dm.getTrapList(actor, to);
		if (traps == null)
		{
			return;
		}
		foreach (Trap trap in traps.ToList())
		{
			if (!trap.isActive && dm.isValidTarget_Trap(trap, actor, trap.target))
			{
				ActionTask task = new ActionTask();
				task.passiveTrap(trap);
				_Tasks.Insert(0, task);
			}
		}
	}

	private void _DoAttack(DisplayObject actor, DisplayObject target)
	{
		if (actor == null || !actor.isAlive || target == null || !dm.chrs.ContainsKey(target.uid))
		{
			return;
		}
		Chr chr = actor as Chr;
		string[] efx = chr.getAtkEffect();
		_Animate(actor, AG04Lib.getDirection(actor.pos, target.pos), OBTANEX.DGraphics.AnimationType.Atk1);
		_Sound(efx[2]);
		_Effect(efx[1], target);
		_Sound(efx[3]);
		int damage = chr.getAtk() - _Def(target) / 2 + dm.rnd(chr.getAtk() / 4 + 1);
		_Damage(actor, target, damage, chr.atk_attr_current, efx[4]);
	}

	private void _DoSkill(DisplayObject actor, Skill skl, DPoint pos, AG04Lib.Dir dir, DisplayObject target)
	{
		if (actor == null || !actor.isAlive)
		{
			return;
		}
		_Animate(actor, dir == AG04Lib.Dir.None ? actor.direction : dir, skl.motion ?? OBTANEX.DGraphics.AnimationType.Atk1);
		List<DisplayObject> targets = new List<DisplayObject>();
		switch (skl.targ)
		{
			case Skill.TargetType.self:
				targets.Add(actor);
				break;
			case Skill.TargetType.grid:
				targets.AddRange(dm.getUnitList(new List<DPoint> { pos }, actor, AG04Lib.Target.both) ?? new List<DisplayObject>());
				break;
			case Skill.TargetType.dir:
				DisplayObject hit = _FirstUnit(actor.pos, dir, skl.targ_range);
				if (hit != null)
				{
					targets.Add(hit);
				}
				break;
		}
		foreach (DisplayObject t in targets)
		{
			foreach (SkillElement e in skl.elements)
			{
				if (dm.isValidTarget(actor, t, e.type, e.selfMode, e.ffMode, e.affects))
				{
					_Apply(actor, t, e);
				}
			}
		}
	}

	private void _DoUseItem(Item item, AG04Lib.Dir dir)
	{
		Chr player = dm.player;
		if (item == null || !DataManager.PlayerData.Items.Contains(item))
		{
			return;
		}
		_GS.GMCall.UsedItem(item);
		if (dir == AG04Lib.Dir.None)
		{
			addLog(MsgLib.get("log/use", item.getPlainName()), DPoint.getNull(), DPoint.getNull(), true);
			_Animate(player, player.direction, OBTANEX.DGraphics.AnimationType.Action1);
			if (item.efxElements != null)
			{
				foreach (SkillElement e in item.efxElements)
				{
					_Apply(player, player, e);
				}
			}
			return;
		}
		addLog(MsgLib.get("log/throw", item.getPlainName()), DPoint.getNull(), DPoint.getNull(), true);
		_Animate(player, dir, OBTANEX.DGraphics.AnimationType.Atk1);
		DisplayObject hit = _FirstUnit(player.pos, dir, THROW_RANGE);
		if (hit != null)
		{
			if (item.efxElements != null && item.efxElements.Count > 0)
			{
				foreach (SkillElement e in item.efxElements)
				{
					_Apply(player, hit, e);
				}
			}
			else
			{
				_Damage(player, hit, 1 + item.getAtk(), item.atk_attr, OBTANEX.DGraphics.AnimationType.Dmg1);
			}
			return;
		}
		// Nothing in the way: the item lands on the last free cell.
		DPoint land = player.pos;
		for (int i = 0; i < THROW_RANGE; i++)
		{
			DPoint next = land + _Step(dir);
			if (!dm.isPutable(AG04Lib.UnitType.Item, next))
			{
				break;
			}
			land = next;
		}
		if (land != player.pos)
		{
			Item thrown = item.clone(true, true);
			dm.addDisplayObject(land, thrown, true);
			_GS.GMCall.CreateDisplayObject(thrown);
		}
	}

	/// <summary>Places the traps of the list, or takes off the trap at a cell for an entry without id.</summary>
	private void _DoPutTrap(List<TrapQueue> queue)
	{
		Chr player = dm.player;
		_Animate(player, player.direction, OBTANEX.DGraphics.AnimationType.SetTrap);
		foreach (TrapQueue tq in queue)
		{
			if (tq.type == null)
			{
				Trap old = dm.unitMap.ContainsKey(tq.pos.ToString()) ? dm.unitMap[tq.pos.ToString()].OfType<Trap>().FirstOrDefault() : null;
				if (old != null)
				{
					old.recycled = true;
					dm.removeDisplayObject(old);
					_GS.GMCall.RemoveDisplayObject(old);
					addLog(MsgLib.get("log/trap_remove", old.getName()), DPoint.getNull(), DPoint.getNull(), true);
				}
				continue;
			}
			Trap t = AG04Lib.trapDB[tq.type].clone();
			t.master = player;
			t.force = player.force;
			t.usedMat = OBTANEX.Screens.TrapScreen.ChangeTrapMatRateValue(t.material);
			t.setArea(tq.pos, tq.dir, true, true, null);
			if (dm.addDisplayObject(t.pos, t, true))
			{
				dm.addTrapMap(t);
			}
			_GS.GMCall.CreateDisplayObject(t);
			addLog(MsgLib.get("log/trap_set", t.getName()), DPoint.getNull(), DPoint.getNull(), true);
		}
	}

	// ---------------------------------------------------------------- rules

	/// <summary>The units in the cells where the trap acts that it may act on, or null.</summary>
	private List<DisplayObject> _TrapTargets(Trap trap)
	{
		List<DisplayObject> units = dm.getUnitList(trap.getExecArea(trap.pos, trap.direction, true, true, null), trap, trap.target);
		if (units == null)
		{
			return null;
		}
		units = units.Where(u => u != trap && dm.isValidTarget_Trap(trap, u, trap.target)).Take(trap.targnum).ToList();
		return units.Count == 0 ? null : units;
	}

	private void _FireTrap(Trap trap)
	{
		List<DisplayObject> units = _TrapTargets(trap);
		if (units == null || trap.action == null)
		{
			return;
		}
		addLog(MsgLib.get("log/trap", trap.getName()), DPoint.getNull(), DPoint.getNull(), true);
		_Animate(trap, trap.direction, OBTANEX.DGraphics.AnimationType.Action1);
		if (trap.efxkey != null)
		{
			_Effect(trap.efxkey, trap);
		}
		foreach (DisplayObject u in units)
		{
			foreach (SkillElement e in trap.action)
			{
				if (u.isAlive && dm.isValidTarget(trap, u, e.type, e.selfMode, e.ffMode, e.affects))
				{
					_Apply(trap, u, e);
				}
			}
		}
		trap.actcounter++;
		if (trap.remainType == Trap.RemainType.exec && trap.actcounter >= trap.actlimit && dm.chrs.ContainsKey(trap.uid))
		{
			dm.removeDisplayObject(trap);
			_GS.GMCall.RemoveDisplayObject(trap);
		}
	}

	private void _Apply(DisplayObject actor, DisplayObject target, SkillElement e)
	{
		int v = e.values[0];
		Chr chr = target as Chr;
		switch (e.type)
		{
			case SkillElement.Type.dmg:
				int atk = actor is Chr ? (actor as Chr).getAtk() : (actor is Trap ? (actor as Trap).getAtk() : 0);
				Chr master = actor is Trap ? (actor as Trap).master as Chr : null;
				int damage = v + atk / 2 - _Def(target) / 2;
				if (master != null)
				{
					damage = damage * master.getTrBoost(e.attr) / 100;
				}
				_Damage(actor, target, damage, e.attr, OBTANEX.DGraphics.AnimationType.Dmg1);
				break;
			case SkillElement.Type.heal:
				target.hp = System.Math.Min(target.mhp, target.hp + v);
				_Text(target, "+" + v, Color.green);
				addLog(MsgLib.get("log/heal", target.getName(), v.ToString()), DPoint.getNull(), DPoint.getNull(), true);
				_GS.GMCall.ChangeStatus(target);
				break;
			case SkillElement.Type.tp:
				if (target == dm.player)
				{
					DataManager.PlayerData.TrapGauge = System.Math.Min(DataManager.PlayerData.TrapGaugeMax, DataManager.PlayerData.TrapGauge + v);
				}
				break;
			default:
				if (chr != null)
				{
					chr.addStatus(e.type.ToString(), v);
					chr.setCurrentValues();
					addLog(MsgLib.get("log/status", chr.getName(), MsgLib.get("status_" + e.type)), DPoint.getNull(), DPoint.getNull(), true);
					_GS.GMCall.ChangeStatus(chr);
				}
				break;
		}
	}

	private int _Def(DisplayObject target)
	{
		return target is Chr ? (target as Chr).getDef() : 0;
	}

	/// <summary>Takes hp off the target (at least 1, less its resistance to the attribute).</summary>
	private void _Damage(DisplayObject actor, DisplayObject target, int damage, AG04Lib.Attr attr, string anim)
	{
		if (target is Chr)
		{
			damage = damage * (100 - (target as Chr).getResist(attr)) / 100;
		}
		if (damage < 1)
		{
			damage = 1;
		}
		target.hp = System.Math.Max(0, target.hp - damage);
		_Text(target, damage.ToString(), target == dm.player ? Color.red : Color.white);
		string name = actor == null ? string.Empty : actor.getName();
		addLog(MsgLib.get("log/attack", name, target.getName(), damage.ToString()), DPoint.getNull(), DPoint.getNull(), true);
		_GS.GMCall.ChangeStatus(target);
		if (target.hp > 0)
		{
			if (anim != null && target is Chr)
			{
				_Animate(target, target.direction, anim);
			}
			return;
		}
		_Kill(actor, target);
	}

	private void _Kill(DisplayObject actor, DisplayObject target)
	{
		target.isAlive = false;
		addLog(MsgLib.get("log/defeat", target.getName()), DPoint.getNull(), DPoint.getNull(), true);
		if (target == dm.player)
		{
			_Animate(target, target.direction, OBTANEX.DGraphics.AnimationType.Ded);
			return;
		}
		if (!(target is Chr))
		{
			dm.removeDisplayObject(target);
			_GS.GMCall.RemoveDisplayObject(target);
			return;
		}
		Chr chr = target as Chr;
		_Sound("efx_ko");
		// The screen removes the model when the "ded" clip ends; the data goes now.
		_Animate(chr, chr.direction, OBTANEX.DGraphics.AnimationType.Ded);
		dm.removeDisplayObject(chr);
		dm.defeatChrs[chr.cid] = (dm.defeatChrs.ContainsKey(chr.cid) ? dm.defeatChrs[chr.cid] : 0) + 1;
		_Drop(chr);
		bool byPlayer = actor == dm.player || (actor is Trap && (actor as Trap).master == dm.player);
		if (byPlayer)
		{
			_GainExp(chr.defeat_exp);
		}
	}

	private void _GainExp(int exp)
	{
		Chr player = dm.player;
		player.exp += exp;
		_Text(player, "EXP +" + exp, Color.yellow);
		while (player.exp >= AG04Lib.getNextExp(player.lv) && player.lv < CounterStop.chr_lv)
		{
			player.levelUP(1, false);
			player.setCurrentValues();
			_Text(player, "LEVEL UP", Color.yellow);
			_Sound("jingle_scelvup");
			ActionTask t = new ActionTask();
			t.dispDialog(MsgLib.get("log/levelup", null, null, player.lv.ToString()));
			_Tasks.Insert(0, t);
		}
		_GS.GMCall.ChangeStatus(player);
	}

	private void _Drop(Chr chr)
	{
		if (chr.drop == null)
		{
			return;
		}
		foreach (DropDefine d in chr.drop)
		{
			if (!d.isValid() || dm.rnd(100) >= d.rate)
			{
				continue;
			}
			Item item = AG04Lib.createItem(d.list[dm.rnd(d.list.Count)], d.value, d.valrnd, dm.difficulty);
			if (item != null && dm.isPutable(AG04Lib.UnitType.Item, chr.pos))
			{
				dm.addDisplayObject(chr.pos, item, true);
				_GS.GMCall.CreateDisplayObject(item);
			}
			return;
		}
	}

	/// <summary>Counts a turn off each status; poison takes a tenth of the maximum hp.</summary>
	private void _TickStatus(Chr c)
	{
		if (!c.isAlive || c.scond.Count == 0)
		{
			return;
		}
		foreach (string key in c.scond.Keys.ToList())
		{
			if (key == "poison")
			{
				_Damage(null, c, c.mhp / 10, AG04Lib.Attr.poison, null);
			}
			if (--c.scond[key] <= 0)
			{
				c.removeStatus(key);
			}
		}
		c.setCurrentValues();
		_GS.GMCall.ChangeStatus(c);
	}

	/// <summary>The first unit in a straight line from a cell, up to range cells, stopped by walls.</summary>
	private DisplayObject _FirstUnit(DPoint from, AG04Lib.Dir dir, int range)
	{
		DPoint p = from;
		for (int i = 0; i < range; i++)
		{
			p = p + _Step(dir);
			if (!ExploreDataManager.contains(p) || (ExploreDataManager.mapdata[p.Y, p.X] & 0x01) == 0)
			{
				return null;
			}
			DisplayObject d = dm.getCollisionUnit(p);
			if (d != null)
			{
				return d;
			}
		}
		return null;
	}

	private static DPoint _Step(AG04Lib.Dir dir)
	{
		switch (dir)
		{
			case AG04Lib.Dir.Up: return DPoint.Back;
			case AG04Lib.Dir.Down: return DPoint.Forward;
			case AG04Lib.Dir.Left: return DPoint.Left;
			case AG04Lib.Dir.Right: return DPoint.Right;
			default: return new DPoint(0, 0);
		}
	}

	// ---------------------------------------------------------------- display

	/// <summary>Sends a request to the screen; one that reports back is waited for.</summary>
	private void _Send(EfxQueue q)
	{
		if (q.needCheckQueue)
		{
			_Pending.Add(q);
		}
		_GS.GMCall.AddEfxQueue(q);
	}

	private void _Animate(DisplayObject target, AG04Lib.Dir dir, string key)
	{
		target.direction = dir;
		EfxQueue q = new EfxQueue(EfxQueue.Types.SetAnimation);
		q.target = target;
		q.key = key;
		q.direction = dir;
		q.pos = target.pos;
		_Send(q);
	}

	private void _Effect(string key, DisplayObject target)
	{
		EfxQueue q = new EfxQueue(EfxQueue.Types.Effect);
		q.key = key;
		q.target = target;
		q.pos = target.pos;
		q.direction = target.direction;
		_Send(q);
	}

	private void _Text(DisplayObject target, string text, Color color)
	{
		EfxQueue q = new EfxQueue(EfxQueue.Types.Text);
		q.target = target;
		q.text = text;
		q.color = color;
		q.EffectType = AG04Lib.EffectType.SpeedNormal | AG04Lib.EffectType.SizeNormal;
		q.needCheckQueue = false;
		_Send(q);
	}

	private void _Sound(string key)
	{
		_GS.GMCall.SoundPlay(SoundItem.Types.Eff, key, true, 0, 0);
	}
}
