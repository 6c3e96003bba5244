/*
 * Holds one character's AI script: param maps pattern keys to ordered rows, and Calc falls back to
 * "default". search_dist is the base distance for searchObject's senses, and IsMovePassage adjusts
 * setMove's passage scoring.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OBTANEX.AI {
public class ChrAIParameter {
    public Dictionary<string, List<ChrAIElement>> param = new Dictionary<string, List<ChrAIElement>> ();

    public bool IsMovePassage = true;

    public int search_dist = 8;

    public int SpRate = 80;

    /// <summary>
    /// Clears each row's lists before emptying the row lists and the map.
    /// </summary>
    public void clean () {
        if (null != param) {
            foreach (List<ChrAIElement> cael in param.Values) {
                foreach (ChrAIElement other in cael) {
                    other.clean ();
                }
                cael.Clear ();
            }
            param.Clear ();
        }
    }

    public string getDebugStr () {
        string ret = string.Empty;
        foreach (string key in param.Keys) {
            ret += "[" + key + "]\n";
            List<ChrAIElement> ary = param [key];
            foreach (ChrAIElement cae in ary) {
                ret += "\t\t" + cae.getSnapshotString () + "\n";
            }
        }
        return ret;
    }
}
}
