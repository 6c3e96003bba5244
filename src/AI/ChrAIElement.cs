/*
 * Describes one row of an AI pattern: a condition type with options and a percent rate, and an
 * action type with options. read parses a comma line "term,termopts,rate,exec,execopts" whose
 * options are colon-separated, keeping each option both as a string and as an int (0 when not
 * numeric). It returns null for rows missing required options. getSnapshotString writes the same
 * layout back out. Label and end rows carry only a name or nothing.
 */
using System;
using System.Collections.Generic;

namespace OBTANEX.AI {
    public class ChrAIElement {
        public enum TermType {
            none,
            find_e,
            find_t,
            hp,
            status,
            value,
            label,
            end
        };

        public TermType tType = TermType.none;
        public List<int> tParam;          //: tType の引数情報
        public List<string> tParamStr;    //: tType の引数情報(文字列)
        /// <summary>
        /// Percent chance that checkTerm lets the condition be tested; 100 passes on any roll from
        /// dm.rnd(100) below 100.
        /// </summary>
        public int rate = 100;  //: 発生率


        public enum ExecType {
            wait,
            move,
            skill,
            setvalue,
            change,
            jump
        };
        public ExecType eType = ExecType.wait;
        public List<int> eParam;          //: eType の引数情報
        public List<string> eParamStr;    //: eType の引数情報(文字列)

        public ChrAIElement () {
        }


        public void clean () {
            if (null != tParam) {
                tParam.Clear ();
                tParam = null;
            }
            if (null != tParamStr) {
                tParamStr.Clear ();
                tParamStr = null;
            }

            if (null != eParam) {
                eParam.Clear ();
                eParam = null;
            }
            if (null != eParamStr) {
                eParamStr.Clear ();
                eParamStr = null;
            }
        }

        /// <summary>
        /// Example: "hp,20:50,80,skill,self:s1" gives tType hp, tParam [20,50], rate 80, eType
        /// skill and eParamStr ["self","s1"].
        /// </summary>
        public static ChrAIElement read (string src) {
            string[] cmma_ary = src.Split (",".ToCharArray ());

            // Label and end lines skip the five-field check, since they carry no action part.
            if ((cmma_ary.Length != 5) && (!cmma_ary [0].Equals ("label")) && (!cmma_ary [0].Equals ("end"))) {
                return null;
            }

            ChrAIElement ret = new ChrAIElement ();
            ret.tParam = new List<int> ();
            ret.tParamStr = new List<string> ();
            ret.eParam = new List<int> ();
            ret.eParamStr = new List<string> ();

            //label 行なら他のエントリがない
            if (cmma_ary [0].Equals ("label")) {
                ret.tType = TermType.label;
                if (cmma_ary.Length < 2) {
                    return null;
                }
                ret.tParamStr.Add (cmma_ary [1]);
                return ret;
            }

            //end行なら他のエントリがない
            if (cmma_ary [0].Equals ("end")) {
                ret.tType = TermType.end;
                return ret;
            }

            string enama = cmma_ary [0];
            // Enum names match case-sensitively, and an unknown term becomes none, which checkTerm
            // always accepts once the rate roll passes.
            if (Enum.IsDefined (typeof (TermType), enama)) {
                ret.tType = (TermType)Enum.Parse (typeof (TermType), enama);
            } else {
                ret.tType = TermType.none;
            }
            string[] termopt = cmma_ary [1].Split (":".ToCharArray ());
            foreach (string i in termopt) {
                ret.tParamStr.Add (i);
                int v;
                // TryParse leaves v at 0 on failure, so text options such as "sight" become 0 in
                // tParam.
                int.TryParse (i, out v);
                ret.tParam.Add (v);
            }

            switch (ret.tType) {
                case ChrAIElement.TermType.value:
                    {
                        if (ret.tParamStr.Count < 3) {
                            return null;
                        }
                    }
                    break;
                default:
                    break;
            }



            int pr;
            // A non-numeric rate parses to 0, which fails checkTerm's roll for any roll of 0 or
            // more.
            int.TryParse (cmma_ary [2], out pr);
            ret.rate = pr;

            string fnama = cmma_ary [3];
            // An unknown action becomes wait, which ends the turn whenever its condition passes.
            if (Enum.IsDefined (typeof (ExecType), fnama)) {
                ret.eType = (ExecType)Enum.Parse (typeof (ExecType), fnama);
            } else {
                ret.eType = ExecType.wait;
            }
            string[] execopt = cmma_ary [4].Split (":".ToCharArray ());
            foreach (string i in execopt) {
                ret.eParamStr.Add (i);
                int v;
                int.TryParse (i, out v);
                ret.eParam.Add (v);
            }

            // These minimum counts match the indexes read later: setvalue uses options 0 to 2,
            // while move and skill use options 0 and 1.
            switch (ret.eType) {
                case ChrAIElement.ExecType.setvalue:
                    {
                        if (ret.eParamStr.Count < 3) {
                            return null;
                        }
                    }
                    break;
                case ChrAIElement.ExecType.move:
                case ChrAIElement.ExecType.skill:
                    {
                        if (ret.eParamStr.Count < 2) {
                            return null;
                        }
                    }
                    break;
                default:
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Builds a comma- and colon-separated line matching the layout read accepts.
        /// </summary>
        public string getSnapshotString () {
            string ret = string.Empty;
            ret += tType.ToString () + ",";
            for (int i = 0; i < tParamStr.Count; i++) {
                ret += tParamStr [i];
                if (i != (tParamStr.Count - 1)) {
                    ret += ":";
                }
            }
            ret += "," + rate + "," + eType.ToString () + ",";
            for (int i = 0; i < eParamStr.Count; i++) {
                ret += eParamStr [i];
                if (i != (eParamStr.Count - 1)) {
                    ret += ":";
                }
            }
            return ret;
        }
    }
}
