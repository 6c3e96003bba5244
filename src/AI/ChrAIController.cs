/*
 * Runs one turn of a character's scripted AI. Calc walks the ChrAIElement rows of the actor's
 * current pattern. For each row, checkTerm tests the condition, and execTerm runs the action
 * through setMove, setUseSkill, a value update or a pattern change; jump rows go to setJump
 * instead. Find terms fill fTargList through searchObject, and later move and skill rows read that
 * list. Per-character memory (current key, int values, remembered uids, previous position) lives
 * on the Chr. currentIdx and currentPattern are fields shared by Calc and setJump during a call,
 * and all randomness comes from dm.rnd.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using OBTANEX.Explore;
using OBTANEX.Lib;

namespace OBTANEX.AI
{
    public class ChrAIController
    {
        private const string LABEL = "ChrAIController";
        /// <summary>
        /// Set only by the find terms in checkTerm: searchObject's result, sorted by foundPt
        /// highest first, or null when nothing was found. Calc never resets it, so a move or skill
        /// row can still use targets from an earlier find row or an earlier call.
        /// </summary>
        private List<DisplayObject> fTargList = null;		//ターゲットになるものリスト
        /// <summary>
        /// Index of the row Calc is evaluating. Calc resets it at each pattern pass, and setJump
        /// overwrites it when a jump lands on a label.
        /// </summary>
        private int currentIdx = 0;
        /// <summary>
        /// Pattern key whose rows are being walked. After each pass it is compared with
        /// actor.aistate_currentkey to see whether a change row switched patterns.
        /// </summary>
        private string currentPattern;
        private Chr actor;

        /// <summary>
        /// Static, so one buffer is shared by every controller instance.
        /// </summary>
        private static string _tracemsg = string.Empty;

        #region ■Public

        public ChrAIController()
        {
        }

        public void Init(ExploreDataManager exploreDataManager)
        {
        }

        public void Add(DisplayObject dobj)
        {
        }
        public void Remove(DisplayObject dobj)
        {
        }

        /// <summary>
        /// Leaves fTargList non-null but empty. Move and skill rows then find no target and return
        /// false, the same outcome as with null.
        /// </summary>
        public void clean()
        {
            if (fTargList != null)
            {
                fTargList.Clear();
            }
        }

        /// <summary>
        /// Ends when an end row is reached, the rows run out, a jump label is missing, or an action
        /// ends the turn. A successful change instead starts a new pass over the new pattern's
        /// rows.
        /// </summary>
        public void Calc(ExploreDataManager dm, DisplayObject actor_dobj, GameManager gm)
        {
            actor = actor_dobj as Chr;
            ChrAIParameter ai_param = actor.ai_param;

            List<ChrAIElement> cur_idx_ary = null;
            currentPattern = actor.aistate_currentkey;
            if(false == ai_param.param.ContainsKey(currentPattern))
            {
                actor.aistate_currentkey = "default";
                currentPattern = "default";
            }
            cur_idx_ary = ai_param.param[currentPattern];

            // These two caps bound the work per call to 10 passes of at most 100 steps each, so
            // jumps between labels or repeated changes cannot loop forever.
            int pat_change_cnt = 10;    //パターン変更回数
            int idx_cnt = 100;   //1パターン内の最大実行数
            for (int k = 0; k < pat_change_cnt; k++)
            {
                // Every pass, including one after a change, starts again at the first row.
                currentIdx = 0;
                bool mainbreak = false;
                for (int j = 0; j < idx_cnt; j++)
                {
                    // Running past the last row ends the turn the same way an end row does.
                    if (currentIdx >= cur_idx_ary.Count)
                    {
                        mainbreak = true;
                        break;    //データ内のインデックス参照エラーになったら見つからないはず
                    }

                    ChrAIElement t = cur_idx_ary[currentIdx];
                    if (t.tType == ChrAIElement.TermType.end)
                    {
                        mainbreak = true;
                        break;
                    }
                    // A label row only marks a jump target. The increment at the bottom of the
                    // loop steps past it.
                    if (t.tType == ChrAIElement.TermType.label)
                    {
                        //このターンは何も実行しない
                    }
                    else
                    {
                        // The rate roll inside checkTerm applies to every row type here. A jump
                        // row uses the result to choose between its two labels, while any other
                        // row runs its action only when the result is true.
                        bool sel = checkTerm(actor, t, dm);
                        if (t.eType == ChrAIElement.ExecType.jump)
                        {
                            // setJump has already moved currentIdx, so continue skips the
                            // increment at the loop bottom. A label that cannot be found ends the
                            // whole turn.
                            bool jumpbol = setJump(actor, t, sel);
                            if (jumpbol)
                            {
                                continue;
                            }
                            mainbreak = true;
                            break;
                        }
                        else if (false == sel)
                        {
                            if (currentIdx >= cur_idx_ary.Count)
                            {
                                mainbreak = true;
                                break;    //データ内のインデックス参照エラーになったら見つからないはず
                            }
                            // A failed condition simply moves on to the next row.
                            currentIdx++;
                            continue;
                        }
                        else
                        {
                            bool exec_end_bol;
                            // Any action that returns true ends the turn, except a change, which
                            // restarts in the new pattern; setvalue and a failed change return
                            // false, so evaluation falls through to the next line.
                            exec_end_bol = execTerm(actor, t, dm, gm);
                            if (exec_end_bol)
                            {
                                // Example: row 0 of "default" is a none term at rate 100 with a
                                // change to a key that exists. execTerm returns true, mainbreak
                                // stays false, and the outer loop reloads that key's rows and
                                // restarts at index 0.
                                mainbreak = (t.eType != ChrAIElement.ExecType.change);
                                break;
                            }
                        }
                    }
                    if (currentIdx >= cur_idx_ary.Count)
                    {
                        mainbreak = true;
                        break;    //データ内のインデックス参照エラーになったら見つからないはず
                    }
                    // Reached after a label row, or after an action that returned false (setvalue,
                    // a failed change, a move with no target, a skill that found nothing).
                    currentIdx++;
                }
                if (mainbreak)
                {
                    break;
                }

                //検索パターンの変更が行われてなかったら無限ループには入るので
                if (false == actor.aistate_currentkey.Equals(currentPattern))
                {
                    // execTerm only stores keys that exist in param, so this lookup succeeds.
                    currentPattern = actor.aistate_currentkey;
                    cur_idx_ary = ai_param.param[currentPattern];
                }
                else
                {
                    // The key is unchanged, meaning the 100 steps were used up without a change;
                    // the turn ends rather than replaying the same rows.
                    break;
                }
            }
        }

        /// <summary>
        /// Returns whether the turn is over. wait and any unlisted type fall through to the final
        /// return true, so a wait row whose condition passes ends the turn. Jump rows never reach
        /// this method because Calc handles them.
        /// </summary>
        private bool execTerm(Chr actor, ChrAIElement cae, ExploreDataManager dm, GameManager gm)
        {
            switch (cae.eType)
            {
                case ChrAIElement.ExecType.wait:
                default:
                    break;
                case ChrAIElement.ExecType.setvalue:
                    {
                        // ChrAIElement.read rejects setvalue rows with fewer than three options,
                        // so indexes 0 to 2 exist. eParam[2] is the third option parsed as an int,
                        // and 0 if it is not numeric. Example: options "cnt:add:2" raise cnt by 2.
                        string valKey = cae.eParamStr[0];
                        string setType = cae.eParamStr[1];
                        int setVal = cae.eParam[2];

                        // "rep" and unknown modes overwrite the value. A missing key counts as 0,
                        // so "dec" on a new key gives -setVal.
                        switch (setType)
                        {
                            case "rep":
                            default:
                                if (actor.aistate_int.ContainsKey(valKey))
                                {
                                    actor.aistate_int[valKey] = setVal;
                                }
                                else
                                {
                                    actor.aistate_int.Add(valKey, setVal);
                                }
                                break;
                            case "add":
                                if (actor.aistate_int.ContainsKey(valKey))
                                {
                                    actor.aistate_int[valKey] += setVal;
                                }
                                else
                                {
                                    actor.aistate_int.Add(valKey, setVal);
                                }
                                break;
                            case "dec":
                                if (actor.aistate_int.ContainsKey(valKey))
                                {
                                    actor.aistate_int[valKey] -= setVal;
                                }
                                else
                                {
                                    actor.aistate_int.Add(valKey, -setVal);
                                }
                                break;
                        }
                    }
                    return false;
                case ChrAIElement.ExecType.change:
                    // Only a key that exists in param is stored, which is what lets Calc index
                    // param with it afterwards.
                    if (actor.ai_param.param.ContainsKey(cae.eParamStr[0]))
                    {
                        actor.aistate_currentkey = cae.eParamStr[0];
                        return true; //順序を飛ばして最初から仕切り直し
                    }
                    else
                    {
                        //存在しないパターンにチェンジできない
                        return false;
                    }
                case ChrAIElement.ExecType.move:
                    return setMove(actor, cae, dm, gm);
                case ChrAIElement.ExecType.skill:
                    return setUseSkill(actor, cae, dm, gm);
            }
            return true;    //実行した
        }

        /// <summary>
        /// A true condition selects the first option as the label and a false one selects the
        /// second, so a jump row needs both. "next" just advances one row. Any other name is looked
        /// up linearly, and currentIdx lands on the first label row with that name. Calc then steps
        /// past the label on the following iteration. Returns false when no label matches.
        /// </summary>
        private bool setJump(Chr actor, ChrAIElement cae, bool termBol)
        {
            List<ChrAIElement> cur_idx_ary = actor.ai_param.param[currentPattern];
            string labelName;
            if (termBol)
            {
                labelName = cae.eParamStr[0];
            }
            else
            {
                labelName = cae.eParamStr[1];
            }

            if (labelName.Equals("next"))
            {
                this.currentIdx++;
                return true;
            }

            bool bol = false;
            for (int i = 0; i < cur_idx_ary.Count; i++)
            {
                ChrAIElement t = cur_idx_ary[i];
                if (t.tType == ChrAIElement.TermType.label)
                {
                    if (t.tParamStr[0].Equals(labelName))
                    {
                        currentIdx = i;
                        bol = true;
                        break;
                    }
                }
            }
            return bol;
        }

        /// <summary>
        /// Scores the four orthogonal neighbours starting at 100, then tries them from highest
        /// score down, moving to the first one where rnd(100) &lt; score. Returns true, so the turn
        /// ends even if no move happens, except that "targ" with no visible target returns false.
        /// </summary>
        private bool setMove(Chr actor, ChrAIElement cae, ExploreDataManager dm, GameManager gm)
        {
            // Candidates in order (X,Y-1), (X+1,Y), (X,Y+1), (X-1,Y). Each starts at 100, so with
            // no adjustments the first open square is usually chosen.
            List<DPelem> dp_l = new List<DPelem>();

            dp_l.Add(new DPelem(actor.pos.X, (actor.pos.Y - 1), 100));
            dp_l.Add(new DPelem((actor.pos.X + 1), actor.pos.Y, 100));
            dp_l.Add(new DPelem(actor.pos.X, (actor.pos.Y + 1), 100));
            dp_l.Add(new DPelem((actor.pos.X - 1), actor.pos.Y, 100));

            Dictionary<string, DPelem> dp_d = new Dictionary<string, DPelem>();

            for (int i = 0; i < dp_l.Count; i++)
            {
                DPelem ld = dp_l[i];
                DPoint ltp = ld.pos;
                if (false == dm.isPutable(AG04Lib.UnitType.Chr, ltp, false))
                {
                    // No later bonus in this method lifts -100 to 0: the largest sum is 39 from
                    // near_l plus 29 from the route step, giving -32. The final loop therefore
                    // skips blocked squares.
                    ld.pt = -100;
                }
                string ltkey = ltp.ToString();
                // DPelem is a class, so dp_d holds the same objects as dp_l, and a score changed
                // through either one shows in both.
                dp_d.Add(ltkey, ld);
            }

            // "targ" steers relative to the first target in fTargList that passes canFind. The
            // second option decides direction: "near" and "near_l" approach, and any other value
            // retreats.
            if (cae.eParamStr[0].Equals("targ"))
            {
                DPoint tagp = DPoint.getNull();
                if (null == fTargList)
                {
                }
                else
                {
                    foreach (DisplayObject ltg in fTargList)
                    {
                        // canFind rolls again here, so a target found by the earlier find row can
                        // still be missed. The list is in foundPt order, so stronger targets are
                        // tried first.
                        if (canFind(actor, ltg, dm))
                        {
                            tagp.X = ltg.pos.X;
                            tagp.Y = ltg.pos.Y;
                            break;
                        }
                    }
                }
                if (tagp.isNull())
                {
                    // Returning false lets Calc go on to the next row instead of ending the turn.
                    return false;
                }

                if (!tagp.isNull())
                {
                    List<DPoint> r = AG04Lib.astar.GetRoutePath(actor.pos, tagp, actor.force, true, true, false, 20);
                    // "near_l" favours closing the smaller axis gap: when xd < yd it judges X,
                    // otherwise Y. Each neighbour gets ±(25..39). Example: actor (0,0), target
                    // (1,5): the square (1,0) has lXd 0 < 1, so it gains.
                    if (cae.eParamStr[1].Equals("near_l"))
                    {
                        //ターゲットのX/Y軸であったらプラスする
                        int xd = Mathf.Abs(actor.pos.X - tagp.X);
                        int yd = Mathf.Abs(actor.pos.Y - tagp.Y);

                        foreach (DPelem l in dp_l)
                        {
                            int lXd = Mathf.Abs(l.pos.X - tagp.X);
                            int lYd = Mathf.Abs(l.pos.Y - tagp.Y);
                            int dik = 0;
                            if (xd < yd)
                            {
                                if (lXd < xd)
                                {
                                    dik = 1;
                                }
                                else if (lXd > xd)
                                {
                                    dik = -1;
                                }
                            }
                            else
                            {

                                if (lYd < yd)
                                {
                                    dik = 1;
                                }
                                else if (lYd > yd)
                                {
                                    dik = -1;
                                }
                            }
                            switch (dik)
                            {
                                default:
                                    break;
                                case 1:
                                    l.pt += 25 + dm.rnd(15);
                                    break;
                                case -1:
                                    l.pt -= 25 + dm.rnd(15);
                                    break;
                            }
                        }
                    }

                    //マスを評価していく
                    if (null != r && r.Count > 0)
                    {
                        //1.ターゲットへのルートの最寄マスポイントを上げる
                        string nextGrid = r[0].ToString();
                        // r[0] is treated as the next square of the route. It gets 20 to 29 added
                        // when approaching or subtracted when retreating, but only if it is one of
                        // the four neighbours.
                        if (dp_d.ContainsKey(nextGrid))
                        {
                            DPelem i = dp_d[nextGrid];
                            if (cae.eParamStr[1].Equals("near") || cae.eParamStr[1].Equals("near_l"))
                            {
                                //ターゲットへ
                                i.pt += 20 + dm.rnd(10);
                            }
                            else
                            {
                                //ターゲットから
                                i.pt -= 20 + dm.rnd(10);
                            }
                        }

                        //2.ターゲットへ近づく他のマスを評価する
                        int bf_len = DPoint.GridLength(actor.pos, tagp);
                        for (int i = 0; i < dp_l.Count; i++)
                        {
                            DPelem l = dp_l[i];
                            DPoint ltp = l.pos;
                            // Blocked squares keep their negative score untouched.
                            if (l.pt < 0)
                            {
                                continue;	//ルート検索不可能
                            }
                            int ltlen = DPoint.GridLength(ltp, tagp);
                            if (cae.eParamStr[1].Equals("near") || cae.eParamStr[1].Equals("near_l"))
                            {
                                if (bf_len > ltlen)
                                {
                                    //ターゲットへ
                                    l.pt += 5 + dm.rnd(5);
                                }
                                else
                                {
                                    //ターゲットから
                                    l.pt -= 5 + dm.rnd(5);
                                }
                            }
                            else
                            {
                                if (bf_len > ltlen)
                                {
                                    //ターゲットへ
                                    l.pt -= 5 + dm.rnd(5);
                                }
                                else
                                {
                                    //ターゲットから
                                    l.pt += 5 + dm.rnd(5);
                                }
                            }
                        }
                    }
                    else
                    {
                        //ターゲットまでのルートがない
                    }
                }
            }
            else if (cae.eParamStr[0].Equals("path"))
            {
                //小部屋は通路を移動する
                bool isp = dm.maze.GetPassagesGrid(actor.pos.X, actor.pos.Y);
                // When GetPassagesGrid is true at the actor's square, neighbours where it is also
                // true gain 5 to 9. With IsMovePassage they gain another 5 to 9. Otherwise, if the
                // actor's room ID is nonzero, those with a different room ID lose 20 to 39.
                if (isp)
                {
                    for (int i = 0; i < dp_l.Count; i++)
                    {
                        DPelem l = dp_l[i];
                        if (dm.maze.GetPassagesGrid(l.pos.X, l.pos.Y))
                        {
                            l.pt += 5 + dm.rnd(5);
                            if (actor.ai_param.IsMovePassage)
                            {
                                l.pt += 5 + dm.rnd(5);
                            }
                            else
                            {
                                int minrm = dm.maze.GetRoomID(actor.pos.X, actor.pos.Y);
                                if (minrm != 0)
                                {
                                    int athrm = dm.maze.GetRoomID(l.pos.X, l.pos.Y);
                                    if (athrm != minrm)
                                    {
                                        l.pt -= 20 + dm.rnd(20);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    //中部屋～大部屋は自由移動
                    DPoint tagp = DPoint.getNull();
                    {
                        int lp;
                        List<DPoint> candList = new List<DPoint>();

                        // Collects squares at distance 3, then 2, then 1, shuffling each ring by
                        // repeatedly removing a random element. The first putable square with
                        // GetPassagesGrid true therefore comes from the farthest ring that has
                        // one.
                        for (int i = 3; i >= 1; i--)
                        {
                            List<DPoint> val = new List<DPoint>(AreaInfo.getDistArea(i, actor.pos, false));
                            List<DPoint> valmix = new List<DPoint>();

                            while (val.Count > 0)
                            {
                                lp = dm.rnd(val.Count);
                                valmix.Add(val[lp]);
                                val.RemoveAt(lp);
                            }
                            candList.AddRange(valmix);
                        }

                        foreach (DPoint ltp in candList)
                        {
                            int athx = ltp.X;
                            int athz = ltp.Y;
                            if (!dm.isPutable(AG04Lib.UnitType.Chr, ltp, false))
                            {
                                continue;
                            }
                            if (dm.maze.GetPassagesGrid(athx, athz))
                            {
                                tagp = new DPoint(athx, athz);
                                break;
                            }
                        }
                    }

                    //tagp (検索目標地点) が見つかったら残りのマスを強化する
                    if (!tagp.isNull())
                    {
                        List<DPoint> r = AG04Lib.astar.GetRoutePath(actor.pos, tagp, actor.force, true, true, false, 20);
                        if (null != r && r.Count > 0)
                        {
                            //1.目的地までの最短ルートを上げる
                            string nextGrid = r[0].ToString();
                            if (dp_d.ContainsKey(nextGrid))
                            {
                                DPelem i = dp_d[nextGrid];
                                i.pt += 20 + dm.rnd(10);
                            }
                        }
                        //2.目的地そのものも上げる
                        {
                            // The destination matches a neighbour only when it came from the
                            // distance-1 ring.
                            string nextGrid = tagp.ToString();
                            if (dp_d.ContainsKey(nextGrid))
                            {
                                DPelem i = dp_d[nextGrid];
                                i.pt += 20 + dm.rnd(10);
                            }
                        }
                    }
                }
            }
            else
            {
                //path,targ以外はランダム
                for (int i = 0; i < dp_l.Count; i++)
                {
                    DPelem l = dp_l[i];
                    l.pt += dm.rnd(20);
                }
            }

            // Applied in every mode. The square the actor last left loses 5 to 9, and each trap on
            // a square loses 5 to 9 if its uid is in aistate_findobj.
            for (int i = 0; i < dp_l.Count; i++)
            {
                DPelem l = dp_l[i];

                //過去に居た部屋を強化しない
                if (l.pos.Equals(actor.aistate_oldPos))
                {
                    l.pt -= 5 + dm.rnd(5);
                }
                List<Trap> trapList = dm.getTrapList(actor, l.pos);
                if (null != trapList)
                {
                    foreach (Trap j in trapList)
                    {
                        //記録に残っていたら回避する
                        if (actor.aistate_findobj.Contains(j.uid))
                        {
                            l.pt -= 5 + dm.rnd(5);
                        }
                    }
                }

            }

            // Sorts dp_l itself in place, highest score first. compPt never returns 0, so ties end
            // in an order the sort does not fix.
            dp_l.Sort(compPt);

            // Tries squares from best to worst, taking the first one whose score beats a fresh
            // dm.rnd(100) roll. Example: scores 110, 60, 30, -100. The first is taken whenever the
            // roll is below 110; otherwise 60 and then 30 are tried, and -100 is skipped.
            for (int i = 0; i < dp_l.Count; i++)
            {
                DPelem d = dp_l[i];
                if (d.pt < 0)
                {
                    continue;
                }
                int rnd = dm.rnd(100);
                if (rnd < d.pt)
                {
                    // Records the square being left, which the penalty step above reads on later
                    // turns.
                    actor.aistate_oldPos = new DPoint(actor.pos);
                    gm.setPlayerMove(d.pos, false);
                    return true;
                }
            }
            //お金とかこの辺に引っかかるけど、基本的にあんまり致命的な不具合にはならない
            return true;
        }

        /// <summary>
        /// Returns true once an attack or skill is issued and false otherwise, so Calc tries the
        /// next row. With "atk" as the second option, it attacks the first listed object of another
        /// force within grid distance under 2 that passes canFind. Otherwise, options from the
        /// second onward name skills in priority order, and the first one present in sklDB is used.
        /// </summary>
        private bool setUseSkill(Chr actor, ChrAIElement cae, ExploreDataManager dm, GameManager gm)
        {
            if (cae.eParamStr[1].Equals("atk"))
            {
                if (null == fTargList)
                {
                    return false;
                }
                foreach (DisplayObject j in fTargList)
                {
                    if (actor.getForce() == j.force)
                    {
                        continue;
                    }

                    // Example: a target two squares away in a straight line has GridLength of at
                    // least 2, so it is skipped.
                    int gr = DPoint.GridLength(actor.pos, j.pos);
                    if (gr >= 2)
                    {
                        continue;
                    }

                    if (canFind(actor, j, dm))
                    {
                        gm.setAttack(j, false);
                        return true;
                    }
                }
            }
            else
            {
                string k = null;
                if (null == actor.sklDB)
                {
                    return false;
                }
                for (int i = 1; i < cae.eParamStr.Count; i++)
                {
                    string j = cae.eParamStr[i];
                    if (actor.sklDB.ContainsKey(j))
                    {
                        k = j;
                        break;
                    }
                }
                if (k == null)
                {
                    return false;
                }
                Skill ab = actor.sklDB[k];

                // "self" as the first option uses the skill at the actor's own position without
                // needing a target.
                if (cae.eParamStr[0].Equals("self"))
                {
                    gm.setUseSkill(ab, actor.pos, actor.direction, actor, false);
                    return true;
                }
                else
                {
                    if (null == fTargList)
                    {
                        return false;
                    }
                    foreach (DisplayObject j in fTargList)
                    {
                        // Attack-type skills look for another force, and every other type looks
                        // for the actor's own force.
                        if (ab.type == Skill.TypeAndAttr.attack)
                        {
                            if (actor.getForce() == j.force)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (actor.getForce() != j.force)
                            {
                                continue;
                            }
                        }

                        switch (ab.targ)
                        {
                            // A self-targeted skill is cast on the actor, but only once some
                            // listed object of the right force passes canFind.
                            case Skill.TargetType.self:
                                if (canFind(actor, j, dm))
                                {
                                    gm.setUseSkill(ab, actor.pos, actor.direction, actor, false);
                                    return true;
                                }
                                break;
                            case Skill.TargetType.grid:
                                // Targets beyond targ_range are skipped, and the loop moves on to
                                // the next object.
                                if (DPoint.GridLength(actor.pos, j.pos) > ab.targ_range)
                                {
                                    break;
                                }
                                if (canFind(actor, j, dm))
                                {
                                    gm.setUseSkill(ab, j.pos, actor.direction, j, false);
                                    return true;
                                }
                                break;
                            case Skill.TargetType.dir:
                                if (DPoint.GridLength(actor.pos, j.pos) > ab.targ_range)
                                {
                                    break;
                                }
                                if (canFind(actor, j, dm))
                                {
                                    // The skill is aimed along the direction from the actor toward
                                    // the target.
                                    AG04Lib.Dir dir = AG04Lib.getDirection(actor.pos, j.pos);
                                    gm.setUseSkill(ab, j.pos, dir, j, false);
                                    return true;
                                }
                                break;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Passes when dm.rnd(50) is below the object's foundPt, as set by searchObject. Higher
        /// scores pass more often: a foundPt of 10 passes only on rolls below 10. The actor itself
        /// never passes.
        /// </summary>
        private bool canFind(Chr actor, DisplayObject dobj, ExploreDataManager dm)
        {
            int rnd = dm.rnd(50);

            if (rnd < dobj.foundPt)
            {
                if (dobj != actor)  //自分を対象のトリガにしない
                {
                    return true;
                }
            }
            return false;
        }


        #endregion

        #region ■Private

        /// <summary>
        /// The rate roll comes first: a row with rate 80 fails whenever dm.rnd(100) gives 80 or
        /// more, and a rate of 0 fails on any roll of 0 or more.
        /// </summary>
        private bool checkTerm(Chr actor, ChrAIElement cae, ExploreDataManager dm)
        {
            int rnd = dm.rnd(100);
            if (rnd >= cae.rate)
            {
                return false;
            }
            bool sel = false;
            switch (cae.tType)
            {
                case ChrAIElement.TermType.none:
                    sel = true;
                    break;
                case ChrAIElement.TermType.find_e:
                case ChrAIElement.TermType.find_t:
                    if (null != fTargList)
                    {
                        // A find term always replaces the previous target list, even when the new
                        // search finds nothing.
                        fTargList.Clear();
                    }
                    fTargList = searchObject(actor, cae, dm);
                    sel = (null != fTargList);
                    break;
                case ChrAIElement.TermType.hp:
                    {
                        // Integer percent of max hp. Example: hp 30 and mhp 120 give 25. Options
                        // "20:50" test 20 ≤ 25 ≤ 50, which is true; a single option "30" tests 25
                        // ≤ 30, which is also true.
                        int pt = actor.hp * 100 / actor.mhp;
                        //下限%
                        if (cae.tParam.Count >= 2)
                        {
                            sel = ((pt >= cae.tParam[0]) && (pt <= cae.tParam[1]));
                        }
                        else
                        {
                            sel = (pt <= cae.tParam[0]);
                        }
                    }
                    break;
                case ChrAIElement.TermType.status:
                    {
                        string key = cae.tParamStr[0];
                        // "b" and "g" test hasStatusType with true and false. Any other string is
                        // passed to hasStatus as a status key.
                        if (key.Equals("b"))
                        {
                            sel = actor.hasStatusType(true);
                        }
                        else if (key.Equals("g"))
                        {
                            sel = actor.hasStatusType(false);
                        }
                        else
                        {
                            sel = actor.hasStatus(key);
                        }
                    }
                    break;
                case ChrAIElement.TermType.value:
                    {
                        string key = cae.tParamStr[0];
                        string cmpType = cae.tParamStr[1];
                        // "e" tests equality, "s" tests at most, and any other string tests at
                        // least. A key the actor has never set always fails.
                        int val = cae.tParam[2];
                        if (!actor.aistate_int.ContainsKey(key))
                        {
                            sel = false;
                        }
                        else
                        {
                            int chrval = actor.aistate_int[key];
                            if (cmpType.Equals("e"))
                            {
                                sel = (chrval == val);
                            }
                            else if (cmpType.Equals("s"))
                            {
                                sel = (chrval <= val);
                            }
                            else
                            {
                                sel = (chrval >= val);
                            }
                        }
                    }
                    break;
            }

            return sel;
        }

        /// <summary>
        /// Scores every object of another force, either Chr or Trap depending on the term, and
        /// stores the score in each object's foundPt. It returns those scoring above 0, highest
        /// first, or null when none do. Along the way it also updates the actor's remembered uids.
        /// </summary>
        private List<DisplayObject> searchObject(Chr actor, ChrAIElement cae, ExploreDataManager dm)
        {
            string type = cae.tParamStr[0];
            DPoint nowpos = new DPoint(actor.pos);
            int minrm = dm.maze.GetRoomID(nowpos.X, nowpos.Y);  //自分がいる部屋
            bool findTrap = (cae.tType == ChrAIElement.TermType.find_t);	//罠の検索なら罠のリストから探す

            // Iterates backwards so removals do not shift entries still to be visited. Uids whose
            // object is gone from dm.chrs, null, or not alive are forgotten.
            for (int i = (actor.aistate_findobj.Count - 1); i >= 0; i--)
            {
                string findobjUID = actor.aistate_findobj[i];
                if (dm.chrs.ContainsKey(findobjUID))
                {
                    DisplayObject ld = dm.chrs[findobjUID];
                    if (null == ld || !ld.isAlive)
                    {
                        actor.aistate_findobj.Remove(findobjUID);
                    }
                }
                else
                {
                    actor.aistate_findobj.Remove(findobjUID);
                }
            }

            bool line = false;  //直線条件
            int cond_min = 0;
            int cond_max = 100;

            // Options select the distance filter. "x:5" allows 0 to 5. "x:2:6" allows 2 to 6.
            // "x:5:line" allows 0 to 5 on a shared row or column with AG04Lib.isReachable true.
            // One option keeps 0 to 100.
            if (2 == cae.tParam.Count)
            {
                //ターゲットにしたい境界を直接距離で指定
                cond_max = cae.tParam[1];
            }
            else if (3 == cae.tParam.Count)
            {
                //条件種別
                if (cae.tParamStr[2] == "line")
                {
                    line = true;
                    cond_max = cae.tParam[1];
                }
                else
                {
                    cond_min = cae.tParam[1];
                    cond_max = cae.tParam[2];
                }
            }
            int searchBase = actor.ai_param.search_dist;
            // Clamped to at least 1; a low sense percent can still make a distance of 0 below.
            if (searchBase <= 0)
            {
                searchBase = 1;
            }
            // Example: search_dist 8 and sense_sight 50 give dist_sight 4, via integer division.
            int dist_sight = searchBase * actor.sense_sight / 100;
            int dist_smell = searchBase * actor.sense_smell / 100;
            int dist_listen = searchBase * actor.sense_sound / 100;
            List<DPoint> area1 = AreaInfo.getCircleArea(dist_sight, actor.pos);

            List<DisplayObject> obj = new List<DisplayObject>();
            foreach (DisplayObject j in dm.chrs.Values)
            {
                if (findTrap && false == (j is Trap))
                {
                    continue;	//マップオブジェクトを探したいのにマップオブジェクトじゃなかったら検索外
                }
                if (!findTrap && false == (j is Chr))
                {
                    continue;	//キャラを探したいのにキャラじゃなかったら検索外
                }
                if (actor.getForce() == j.getForce())
                {
                    continue;	//同じ陣営のキャラや罠は何もしなくて良い
                }
                int comrm = dm.maze.GetRoomID(j.pos.X, j.pos.Y);		//比較対象が居る部屋
                int dt = 1;
                int s1 = 0;
                int s2 = 0;
                int s3 = 0;
                int gridLen = DPoint.GridLength(actor.pos, j.pos);
                if (line)
                {
                    //1.xまたはzが一致していること
                    //2.地形で遮蔽物がないこと
                    if (!((actor.pos.X == j.pos.X) || (actor.pos.Y == j.pos.Y)))
                    {
                        continue;
                    }
                    if (!AG04Lib.isReachable(actor.pos, j.pos, ExploreDataManager.mapdata, null, 1))
                    {
                        continue;
                    }
                }

                // Options of -1 and -1 drop the distance limits and instead require the object to
                // share the actor's room ID, which must not be -1.
                if (cond_min == -1 && cond_max == -1)
                {
                    if (minrm == -1 || minrm != comrm)	//-1は異常
                    {
                        continue;
                    }
                }
                else
                {
                    if ((gridLen < cond_min) || (gridLen > cond_max))
                    {
                        continue;
                    }
                    // Distance 0 is excluded only in the ranged branch; the same-room branch does
                    // not check it.
                    if (gridLen == 0)
                    {
                        continue;	//自分と同じ場所では他キャラを発見しない
                    }
                }

                // dt divides the final score. It is 1 when both share a nonzero room ID, and that
                // object's uid is then remembered. Otherwise it is 2 for a remembered uid and 10
                // for an unknown one.
                if (minrm != 0)
                {
                    //自分は部屋にいる
                    if (comrm == minrm)
                    {
                        dt = 1;
                        if (!actor.aistate_findobj.Contains(j.uid))
                        {
                            actor.aistate_findobj.Add(j.uid);
                        }
                    }
                    else
                    {
                        //相手は部屋にいない
                        dt = (actor.aistate_findobj.Contains(j.uid)) ? 2 : 10;
                    }
                }
                else
                {
                    //自分は部屋にいない
                    dt = (actor.aistate_findobj.Contains(j.uid)) ? 2 : 10;
                }
                if (AG04Lib.isReachable(actor.pos, j.pos, ExploreDataManager.mapdata, area1, 1))
                {
                    // Each sense falls off linearly with distance, and sight also requires
                    // reachability within area1. Example: ap_sight 60, dist_sight 4 and gridLen 1
                    // give 60*3/4 = 45. Beyond a sense's range the value turns negative and is
                    // clamped to 0 below.
                    s1 = (dist_sight > 0) ? j.ap_sight * (dist_sight - gridLen) / dist_sight : 0;
                }
                else
                {
                    s1 = 0;
                }
                // A sense whose distance is 0 (sense percent times searchBase under 100) scores 0.
                s2 = (dist_smell > 0) ? j.ap_smell * (dist_smell - gridLen) / dist_smell : 0;
                s3 = (dist_listen > 0) ? j.ap_sound * (dist_listen - gridLen) / dist_listen : 0;
                // The named sense doubles and the other two halve. "all" and unknown names leave
                // all three as they are.
                switch (type)
                {
                    case "all":
                    default:
                        break;
                    case "sight":
                        s1 *= 2;
                        s2 /= 2;
                        s3 /= 2;
                        break;
                    case "smell":
                        s1 /= 2;
                        s2 *= 2;
                        s3 /= 2;
                        break;
                    case "sound":
                        s1 /= 2;
                        s2 /= 2;
                        s3 *= 2;
                        break;
                }
                if (s1 < 0)
                {
                    s1 = 0;
                }
                if (s2 < 0)
                {
                    s2 = 0;
                }
                if (s3 < 0)
                {
                    s3 = 0;
                }

                // Example: s1 90, s2 0, s3 0 in the same room (dt 1) give foundPt 90. Objects
                // skipped earlier keep whatever foundPt they had before.
                j.foundPt = (s1 + s2 + s3) / dt;
                if ((j.foundPt > 0) && (j != actor))
                {
                    obj.Add(j);
                }
            }
            obj.Sort(compFoundPt);

            if (0 == obj.Count)
            {
                obj = null;	//離散処理時に回答を求めるので
            }
            return obj;
        }
        #endregion

        /// <summary>
        /// ConditionalAttribute removes calls to this method unless UNITY_EDITOR is defined.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        static void error(string msg)
        {
            MainBehaviour.Trace("[ChrAIController]error:" + msg);
        }

        [Conditional("UNITY_EDITOR")]
        private static void trace(string msg, bool addLine = true, bool dispConsole = true)
        {
            _tracemsg += msg;
            if (addLine)
            {
                _tracemsg += "\n";
            }
            _tracemsg = string.Empty;
        }

        #region ■コンパレータ
       /// <summary>
       /// One candidate square and its score for setMove, shared between dp_l and dp_d.
       /// </summary>
       class DPelem
        {
            public DPoint pos;
            public int pt;		//ランク
            public DPelem(int _x, int _y, int _pt)
            {
                pos = new DPoint(_x, _y);
                pt = _pt;
            }
        }

        /// <summary>
        /// Orders by pt descending: whichever has the larger pt comes first.
        /// </summary>
        private static int compPt(DPelem d1, DPelem d2)
        {
            if (d1.pt > d2.pt)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Orders by foundPt descending for searchObject. Like compPt, it never returns 0.
        /// </summary>
        private static int compFoundPt(DisplayObject d1, DisplayObject d2)
        {
            if (d1.foundPt > d2.foundPt)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }

        #endregion
    }
}
