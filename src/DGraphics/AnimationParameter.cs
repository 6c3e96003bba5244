/*
 * Holds named animation entries, each a key with a Fade value, in a lookup table filled once by
 * the static constructor, plus a default and an empty entry.
 */
using UnityEngine;
using System.Collections.Generic;

namespace OBTANEX.DGraphics
{
    // アニメーション情報
    public struct AnimationParameter
    {
        public static Dictionary<string,AnimationParameter> DB ;
        public static AnimationParameter DefaultAnimation;
        public static AnimationParameter EmptyAnimation;
        /// <summary>
        /// Runs once before the type is first used; Dictionary.Add throws on a repeated key, which
        /// would make the type fail to initialize. The table gets 18 entries.
        /// </summary>
        static AnimationParameter()
        {
            Dictionary<string,AnimationParameter> db = new Dictionary<string,AnimationParameter>();
            db.Add("idle1",new AnimationParameter("idle1",0.2f));
            db.Add("walk_f",new AnimationParameter("walk_f",0.1f));
            db.Add("run_f",new AnimationParameter("run_f",0.05f));
            db.Add("atk1",new AnimationParameter("atk1",0.0f));
            db.Add("dmg1",new AnimationParameter("dmg1",0.0f));
            db.Add("ded",new AnimationParameter("ded",0.1f));
            db.Add("sp1",new AnimationParameter("sp1",0.0f));
            db.Add("blow1",new AnimationParameter("blow1",0.1f));
            db.Add("blow2",new AnimationParameter("blow2",0.1f));
            db.Add("stand_up",new AnimationParameter("stand_up",0.0f));
            db.Add("action1",new AnimationParameter("action1",0.0f));
            db.Add("action2",new AnimationParameter("action2",0.0f));
            db.Add("action3",new AnimationParameter("action3",0.0f));
            db.Add("action4",new AnimationParameter("action4",0.0f));
            db.Add("action5",new AnimationParameter("action5",0.0f));
            db.Add("pickup",new AnimationParameter("pickup",0.0f));
            db.Add("set_trap",new AnimationParameter("set_trap",0.0f));
            db.Add("born1",new AnimationParameter("born1",0.0f));
            DB = db;
            // DefaultAnimation is a copy of the idle1 entry; EmptyAnimation has a null Key and
            // Fade 0.
            DefaultAnimation = DB["idle1"];
            EmptyAnimation = new AnimationParameter(null,0.0f);
        }
        /// <summary>
        /// Readonly, so an entry cannot change after construction, though DB itself is a public
        /// static field that can be replaced or edited.
        /// </summary>
        public readonly string Key;
        public readonly float Fade;
        public AnimationParameter(string key,float fade)
        {
            this.Key = key;
            this.Fade = fade;
        }
    }
}
