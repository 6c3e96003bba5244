/*
 * ActionTask is a reusable record of one queued action: a Type tag plus shared fields whose
 * meaning depends on that tag. Each setter method overwrites the tag and only the fields it needs,
 * leaving the rest as they were, so clean() is how an instance drops its references and lists
 * before reuse. useSkill and reuseSkill also call the skill's prepare with the stored actor,
 * position and direction. A useSkill task can be written to a comma-separated string and rebuilt
 * from one by looking up the actor and skill in the data manager. INDEPENDENT_TASK lists the types
 * that are not synchronized on a message box closing.
 */
using System.Collections.Generic;
using OBTANEX.Lib;

namespace OBTANEX.Explore
{
    public class ActionTask
    {
        public enum Type
        {
            empty,      //  ・・・空の処理
            prepare,    //  ・・・準備
            wait,       //  ・・・待機
            move,       //  ・・・移動
            moveForce,  //  ・・・強制移動
            attack,     //  ・・・攻撃
            useSkill,   //  ・・・スキル
            reuseSkill, //  ・・・スキル（連鎖）
            putTrap,    //  ・・・罠をセット
            useItem,    //  ・・・アイテム
            passiveTrap,//  ・・・パッシブ罠
            addObject,  //  ・・・オブジェクト追加
            removeObject,//  ・・・オブジェクト削除
            activeTrap, //  ・・・アクティブ罠
            endPhase,   //  ・・・フェイズ終端（次ターンへの移行）
            dispDialog, //  ・・・ダイアログによるメッセージ表示
            dispMsg,    //  ・・・メッセージ表示

        }

        /// <summary>
        /// Shared by all instances and left null until the first ActionTask is constructed, so
        /// reading it before any instance exists gives null.
        /// </summary>
        public static List<Type> INDEPENDENT_TASK = null;

        public Type type;
        public DisplayObject actor;
        public DisplayObject target;
        public DPoint pos;
        public AG04Lib.Dir dir;
        public Skill skl;

        public string valstr;              //  各タスクに応じた汎用文字列
        public int val;                    //  各タスクに応じた汎用数値
        public bool valflag;                //  各タスクに応じた汎用論理値
        public List<TrapQueue> valtq;       //  罠キューリスト用
        public List<DPoint> posList;        //  移動用リスト
        /// <summary>
        /// For moveForce and reuseSkill this holds exactly three entries, in the order thruUnit,
        /// thruTrap, thruWall.
        /// </summary>
        public List<bool> valflags;        //  各タスクに応じた汎用論理値、複数
        public Skill.MoveType moveType;

        public List<DisplayObject> thruTargs = null;        //  素通りターゲット (Reuse用)

        public ActionTask()
        {
            // Checked on every construction, but the list is filled only once, with five types.
            if( INDEPENDENT_TASK == null)

            {
                INDEPENDENT_TASK = new List<Type>();

                //  自立して実行できるタスク一覧
                //  メッセージボックスの表示終了などによるタスク終端の同期をしないもの

                INDEPENDENT_TASK.Add(Type.empty);
                INDEPENDENT_TASK.Add(Type.addObject);
                INDEPENDENT_TASK.Add(Type.removeObject);
                INDEPENDENT_TASK.Add(Type.dispMsg);
                INDEPENDENT_TASK.Add(Type.endPhase);
            }
        }

        /// <summary>
        /// Only references and lists are reset; type, pos, dir, val, valflag and moveType keep
        /// their old values. Because putTrap and reuseSkill store the caller's lists directly,
        /// Clear here also empties those caller-owned lists.
        /// </summary>
        public void clean()
        {
            actor = null;
            target = null;
            skl = null;
            valstr = null;
            if(valtq != null)
            {
                valtq.Clear();
                valtq = null;
            }
            if(posList != null)
            {
                posList.Clear();
                posList = null;
            }

            if(valflags != null)
            {
                valflags.Clear();
                valflags = null;
            }

            if (thruTargs != null)
            {
                thruTargs.Clear();
                thruTargs = null;
            }
        }

        public void empty(DisplayObject _actor)
        {
            type = Type.empty;
            actor = _actor;
        }

        public void endPhase(DisplayObject _actor)
        {
            type = Type.endPhase;
            actor = _actor;
        }

        public void prepare(DisplayObject _actor)
        {
            type = Type.prepare;
            actor = _actor;
        }

        public void wait(DisplayObject _actor)
        {
            type = Type.wait;
            actor = _actor;
        }

        public void move(DisplayObject _actor, DPoint pos)
        {
            type = Type.move;
            actor = _actor;
            this.pos = pos;
        }

        public void moveForce(DisplayObject _actor, List<DPoint> _posList, bool thruUnit, bool thruTrap, bool thruWall, Skill.MoveType _moveType, string fixedAnim)
        {
            type = Type.moveForce;
            actor = _actor;
            // The route is copied, so later changes to the caller's list do not change this task.
            // valstr holds the fixed animation name.
            posList = new List<DPoint>(_posList);
            valflags = new List<bool>();
            valflags.Add(thruUnit);
            valflags.Add(thruTrap);
            valflags.Add(thruWall);
            moveType = _moveType;
            valstr = fixedAnim;
        }

        public void attack(DisplayObject _actor, DisplayObject _target)
        {
            type = Type.attack;
            actor = _actor;
            target = _target;
        }

        public void useSkill(DisplayObject _actor, Skill _skl, DPoint _pos, AG04Lib.Dir _dir, DisplayObject _targ)
        {
            type = Type.useSkill;
            actor = _actor;
            skl = _skl;
            pos = _pos;
            dir = _dir;
            target = _targ;
            // The skill is prepared when the task is built, using the pos and dir just stored; skl
            // must not be null here.
            skl.prepare(_actor, pos, dir);
        }

        public void reuseSkill(DisplayObject _actor, Skill _skl, DPoint _pos, AG04Lib.Dir _dir, DisplayObject _targ, List<DisplayObject> _thruTargs, List<DPoint> _posList, bool thruUnit, bool thruTrap, bool thruWall)
        {
            type = Type.reuseSkill;
            actor = _actor;
            skl = _skl;
            // The position is copied, but thruTargs and posList keep the caller's list objects.
            pos = new DPoint(_pos);
            dir = _dir;
            target = _targ;
            thruTargs = _thruTargs;
            posList = _posList;
            valflags = new List<bool>();
            valflags.Add(thruUnit);
            valflags.Add(thruTrap);
            valflags.Add(thruWall);

            skl.prepare(_actor, pos, dir);
        }

        //例文字列生成( for geiGMTaskText )
        public string getSnapshotString_useSkill()
        {
            // Example: actor uid a1, skill id s2, pos (3,4), dir Up and no target give
            // "a1,s2,3,4,Up". actor and skl must be set.
            string ret = string.Empty;
            //  <actor>,<skill>,<pos.X>,<pos.Y>,<dir>,<target>
            //  <target>は必須ではない

            ret = ret + actor.uid + "," + skl.id + "," + pos.X + "," + pos.Y + "," + dir.ToString();

            if( target != null)
            {
                ret = ret + "," + target.uid;
            }

            return ret;
        }

        //例文字列より復元(for sendGMText)
        public static ActionTask readInstance_useSkill(string src, ExploreDataManager dm)
        {
            //  <actor>,<skill>,<pos.X>,<pos.Y>,<dir>,<target>
            //  <target>は必須ではない

            string[] split = src.Split(",".ToCharArray());
            // A string with too few fields returns null; non-integer coordinates make int.Parse
            // throw instead.
            if (split.Length < 5)   return null;

            ActionTask at = new ActionTask();
            at.type = Type.useSkill;

            //actor
            if (!dm.chrs.ContainsKey(split[0])) return null;
            at.actor = dm.chrs[split[0]];

            //skill
            if( !at.actor.sklDB.ContainsKey(split[1])) return null;
            // The skill id is looked up in the actor's own sklDB, so it must be one of that
            // actor's skills.
            at.skl =  at.actor.sklDB[split[1]];

            //pos
            at.pos = new DPoint(int.Parse(split[2]), int.Parse(split[3]));

            //dir
            string strdir = split[4];
            // The direction must match an enum name exactly; anything else, including a numeric
            // string, falls back to Up.
            if( System.Enum.IsDefined( typeof( AG04Lib.Dir), strdir))
            {
                at.dir = (AG04Lib.Dir)System.Enum.Parse(typeof(AG04Lib.Dir), strdir);
            }
            else
            {
                at.dir = AG04Lib.Dir.Up;
            }

            //target
            //たまたま split[5]が別のstring要素だった場合は、target=nullになる。回避策として特に何も処理しない
            if ( split.Length >= 6 && dm.chrs.ContainsKey(split[5]))
            {
                at.target = dm.chrs[ split[5]];
            }

            // Unlike useSkill(), this path does not call skl.prepare on the rebuilt task.
            return at;
        }



        public void putTrap(DisplayObject _actor, List<TrapQueue> _tq)
        {
            type = Type.putTrap;
            actor = _actor;
            // The trap queue list is kept by reference, not copied.
            valtq = _tq;
        }

        public void useItem(DisplayObject _actor, DisplayObject _it, AG04Lib.Dir _dir)
        {
            type = Type.useItem;
            actor = _actor;
            target = _it;
            dir = _dir;
        }

        public void passiveTrap(Trap tr)
        {
            type = Type.passiveTrap;
            // The trap itself is stored as the actor.
            actor = tr;
        }

        public void activeTrap(Trap tr)
        {
            type = Type.activeTrap;
            actor = tr;
        }

        public void addObject(DisplayObject dobj, DPoint pos, bool setUID)
        {
            type = Type.addObject;
            // The added object goes in target, not actor; valflag carries setUID.
            target = dobj;
            valflag = setUID;
            this.pos = pos;
        }

        public void removeObject(DisplayObject dobj, bool sendGMCall)
        {
            type = Type.removeObject;
            target = dobj;
            // valflag is reused here to carry sendGMCall.
            valflag = sendGMCall;
        }

        public void dispMsg(string msg)
        {
            type = Type.dispMsg;
            // dispMsg is in INDEPENDENT_TASK, but dispDialog, which also uses valstr, is not.
            valstr = msg;
        }

        public void dispDialog(string msg)
        {
            type = Type.dispDialog;
            valstr = msg;
        }
    }
}
