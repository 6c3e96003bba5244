/*
 * Builds and tears down the Unity scene objects for field objects and runs the queued display work
 * that animates them. Add instantiates a model under a shared parent. For characters it also wraps
 * the model in a root container and gives it equipment appends, animation clips, a status UI and a
 * bone list. Two or more items on one tile are merged into a single tool bag model. Display queues
 * enter through the AddQueue overloads, which drop queues for destroyed targets and finish
 * off-screen ones at once; Update then advances them, raises QueueComplete and removes finished
 * ones. Effects are kept twice, per target and key in _EffectDB for lookup and flat in _Effects
 * for per-frame ticking, and Destroy, SetVisible and Reset keep both in step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using OBTANEX.Lib;
using OBTANEX.Explore;
using OBTANEX.Data;
using OBTANEX.Screens;
using OBTANEX.DGraphics.Queue;
using OBTANEX.DGraphics.Queue.Effect;
using OBTANEX.DGUI;

namespace OBTANEX.DGraphics
{

    /// <summary>
    /// フィールドに表示するオブジェクトを管理するクラス
    /// </summary>
    public class DisplayObjectController
    {
        /// <summary>
        /// アペンド更新タイプ
        /// </summary>
        public enum AppendRefreshType
        {
            /// <summary>
            /// AppendKey rebuilds appends from the object's own appendKey; EquipList rebuilds them
            /// from each equipped item's display key and display effect key.
            /// </summary>
            AppendKey = 0,
            EquipList = 1,
        }

        /// <summary>
        /// Raised when a queue finishes, including queues finished early because their target is
        /// off-screen, replaced by a newer queue or destroyed. In most paths handlers get the queue
        /// before it is disposed; for a target's move queue in Destroy it is disposed first.
        /// </summary>
        public delegate void QueueCompleteEventHandler(DisplayQueue queue);
        public event QueueCompleteEventHandler QueueComplete;

        // 親となるGameObject
        private GameObject _Parent;
        // ツールバッグリスト
        private List<ToolBag> _ToolBags;
        // ディスプレイキュー
        private List<DisplayQueue> _Queues;
        // 装着部位名前
        private static Dictionary<AG04Lib.Equip, string> EquipKeys = new Dictionary<AG04Lib.Equip, string>()
        {
            {AG04Lib.Equip.none, null},
            {AG04Lib.Equip.weapon, "n_buki_r"},
            {AG04Lib.Equip.shield, "n_buki_l"},
            {AG04Lib.Equip.head, null},
            {AG04Lib.Equip.body, null},
            {AG04Lib.Equip.arm, null},
            {AG04Lib.Equip.leg, null},
            {AG04Lib.Equip.back, "n_back"},
            {AG04Lib.Equip.ring1, null},
            {AG04Lib.Equip.ring2, null},
            {AG04Lib.Equip.amulet, null},
            {AG04Lib.Equip.handL, "n_buki_l"},
            {AG04Lib.Equip.handR, "n_buki_r"},
            {AG04Lib.Equip.armL, "j_arm_l"},
            {AG04Lib.Equip.armR, "j_arm_r"},
        };

        // エフェクトデータベース
        private Dictionary<DisplayObject, Dictionary<string, EffectSet>> _EffectDB;
        // 表示するエフェクトキュー
        private List<EffectQueue> _Effects;

        /// <summary>
        /// Static and public, so one effect parent is shared; each new controller replaces it and
        /// Reset destroys and nulls it.
        /// </summary>
        public static GameObject EffectRoot; //エフェクトの親

        // キャラクターステータスデータベース
        private Dictionary<DisplayObject, StatusUI> _StatusUIDB;
        // キャラクターステータスリスト
        private List<StatusUI> _StatusUIList;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DisplayObjectController()
        {
            // Field models, tool bags and character roots are all parented here, so destroying it
            // in Reset removes the whole field scene at once.
            _Parent = new GameObject("display_object");
            _ToolBags = new List<ToolBag>();
            _Queues = new List<DisplayQueue>();

            // _EffectDB maps each target to its effect sets keyed by effect key, for lookup and
            // de-duplication. _Effects holds every EffectQueue of those sets in one list, so
            // Update can tick them without walking the dictionaries.
            _EffectDB = new Dictionary<DisplayObject, Dictionary<string, EffectSet>>();
            _Effects = new List<EffectQueue>();
            EffectRoot = new GameObject("effect");

            // The dictionary finds a character's StatusUI by object; the list holds the same UIs
            // in insertion order for OnGUI and Update.
            _StatusUIDB = new Dictionary<DisplayObject, StatusUI>();
            _StatusUIList = new List<StatusUI>();
        }
        /// <summary>
        /// Parent取得
        /// </summary>
        public GameObject GetParent()
        {
            return _Parent;
        }
        // --------------------------------------------------
        // フィールドオブジェクト関連
        // --------------------------------------------------
        /// <summary>
        /// フィールドオブジェクトを追加する
        /// </summary>
        /// <param name="obj">フィールドオブジェクト</param>
        /// <param name="is_render">描画するか</param>
        public void Add(DisplayObject obj, bool is_render)
        {
            // Model info is read up front only for its shadow settings, which are used near the
            // end of the method.
            ModelDataInfo info = DataManager.GetModelInfo(obj.modelKey);

            // IsVisible starts true, so the final SetVisible(obj, is_render) only does work when
            // is_render is false and then hides the renderers just created.
            obj.graphic.IsVisible = true;
            obj.graphic.IsDestroyed = false;

            // アイテムかどうか
            if (obj is Item)
            {
                // Items on the same tile, compared by pos equality, share one ToolBag; a new bag
                // is created for the first item on a tile.
                ToolBag toolbag = null;
                for (int i = 0; i < _ToolBags.Count; i++)
                {
                    ToolBag t = _ToolBags[i];
                    if(t.Pos == obj.pos)
                    {
                        toolbag = t;
                        break;
                    }
                }
                if (toolbag == null)
                {
                    toolbag = new ToolBag(obj.pos.X, obj.pos.Y);
                    _ToolBags.Add(toolbag);
                }
                toolbag.Items.Add(obj as Item);
                obj.graphic.ToolBag = toolbag;
                // The first item on a tile falls through and gets its own model like any object.
                // When the second arrives, the bag model is built once, each bagged item's own
                // model and effects are destroyed, and the method returns. Later items on that
                // tile only join the list and get no model.
                if (toolbag.Items.Count >= 2)
                {
                    if (toolbag.GameObject == null)
                    {
                        // Scale comes from the item count at the moment the bag model is built,
                        // for example two items give 2 / 2 = 1.0; it is not changed when more
                        // items join.
                        float scale = toolbag.Items.Count / 2f;

                        toolbag.GameObject = Object.Instantiate(Resources.Load("res/model/item/i011")) as GameObject;
                        toolbag.GameObject.name = "tool_bag";
                        toolbag.GameObject.transform.position = new Vector3(toolbag.Pos.X, 0f, toolbag.Pos.Y);
                        toolbag.GameObject.transform.localScale = new Vector3(scale, scale, scale);
                        toolbag.GameObject.transform.parent = _Parent.transform;
                        // The bag faces one of eight 45-degree steps chosen by DRandom.Range(0,
                        // 8).
                        toolbag.GameObject.transform.rotation = Quaternion.AngleAxis(DRandom.Range(0, 8) * 45, Vector3.up);
                        toolbag.GameObject.renderer.material.mainTexture = Resources.Load("res/texture/item/i012") as Texture;
                        DisplayObjectController.CreateShadow(toolbag.GameObject, Vector2.one, Vector2.zero);
                        Renderer[] renderers = toolbag.GameObject.GetComponentsInChildren<Renderer>();
                        // The bag's renderers take is_render directly because this path returns
                        // before reaching SetVisible.
                        foreach(Renderer r in renderers)
                        {
                            r.enabled = is_render;
                        }
                        // Each item's effects are torn down along with its own model, since only
                        // the bag is shown now; graphic.GameObject is nulled, so SetVisible on
                        // these items falls to the bag's renderers.
                        for(int i = 0; i < toolbag.Items.Count; i++)
                        {
                            Item item = toolbag.Items[i];
                            _DestroyEffect(item);
                            Object.Destroy(item.graphic.GameObject);
                            item.graphic.GameObject = null;
                        }
                    }
                    return;
                }

            }
            // This first instance is the Model; for characters, GameObject is later swapped to a
            // wrapping root while Model keeps pointing at this instance.
            obj.graphic.GameObject = Object.Instantiate(Resources.Load(obj.modelKey)) as GameObject;
            obj.graphic.Model = obj.graphic.GameObject;
            obj.graphic.GameObject.name = obj.uid;
            obj.graphic.GameObject.transform.position = new Vector3(obj.pos.X, 0f, obj.pos.Y);
            obj.graphic.GameObject.transform.localScale = new Vector3(obj.scale, obj.scale, obj.scale);
            obj.graphic.GameObject.transform.parent = _Parent.transform;
            obj.graphic.GameObject.transform.rotation = Quaternion.AngleAxis(AG04Lib.Dir2Deg(obj.direction), Vector3.up);
            // Dir2Deg turns the direction into a Y angle, which is applied to the transform and
            // also kept in RotationY.
            obj.graphic.RotationY = AG04Lib.Dir2Deg(obj.direction);
            // The animation data key defaults to the model key and is overridden by an explicit
            // motionKey.
            obj.graphic.motionKey = obj.modelKey;
            if (obj.motionKey != null)
            {
                obj.graphic.motionKey = obj.motionKey;
            }
            // The "idle1" parameters become the default animation, played below when there is no
            // "born1" clip and cross-faded to when an off-screen move finishes.
            obj.graphic.DefaultAnimation = AnimationParameter.DB["idle1"];
            obj.graphic.Color = new Color(0.5f, 0.5f, 0.5f, 0f);

            // A texture override replaces the main texture on every renderer under the model.
            if(obj.textureKey != null)
            {
                DisplayObjectController.SetTextureAll(obj.graphic.GameObject, Resources.Load(obj.textureKey) as Texture);
            }

            if(obj is Chr)
            {
                Chr chr = obj as Chr;

                // Appends must exist before RefreshAppend below, which iterates and clears them.
                obj.graphic.Appends = new Dictionary<AG04Lib.Equip, AppendInfo>();

                // 親コンテナ
                GameObject root = new GameObject("root");
                root.name = obj.uid;
                obj.graphic.GameObject.name = "model";
                root.transform.parent = _Parent.transform;
                root.transform.position = obj.graphic.GameObject.transform.position;
                root.transform.rotation = obj.graphic.GameObject.transform.rotation;
                // Reparenting keeps the model's world position and rotation; root carries position
                // and facing at unit scale, while the model keeps obj.scale.
                obj.graphic.GameObject.transform.parent = root.transform;
                obj.graphic.GameObject = root;
                // HasModelRoot tells later code, such as the shadow step below, that GameObject is
                // the unscaled root and Model is the scaled child.
                obj.graphic.HasModelRoot = true;

                // chr.graphic.GameObject is the root by now, so every skinned mesh under the model
                // is covered.
                _SetSkin(chr.graphic.GameObject);
                DisplayObjectController.RefreshAppend(chr, AppendRefreshType.AppendKey);
                if(chr.motionKey != null)
                {
                    // Every AnimationClip in the motion resource path is added to the model's
                    // Animation component under its own clip name, which is the name Play and
                    // CrossFade look up later.
                    Object[] clips = Resources.LoadAll(chr.motionKey);
                    foreach (Object res in clips)
                    {
                        if (res is AnimationClip)
                        {
                            AnimationClip clip = res as AnimationClip;
                            chr.graphic.Model.animation.AddClip(clip, clip.name);
                        }
                    }
                }

                // Every character gets a StatusUI; Destroy and SetVisible index _StatusUIDB with
                // the object, so each Chr needs this entry.
                StatusUI ui = new StatusUI(chr);
                _StatusUIDB.Add(obj, ui);
                _StatusUIList.Add(ui);

                // Scenario targets, main or sub, get a "sce_target" effect attached as an
                // Append-type set.
                if (chr.isSceTarget_main || chr.isSceTarget_sub)
                {
                    EfxQueue efx = new EfxQueue(EfxQueue.Types.Effect_ON);
                    efx.target = chr;
                    efx.key = "sce_target";
                    AddEffect(efx, EffectSet.Types.Append);
                }

                // アバターボーン取得
                obj.graphic.Bones = new List<GameObject>();
                // Collects every descendant of the root depth-first, the model object included.
                List<GameObject> childs = new List<GameObject>();
                _GetChilds(obj.graphic.GameObject, ref childs);
                // With a skinned mesh, bones are the descendants without a renderer; without one,
                // the descendants that do have a renderer are taken as bones.
                if (chr.graphic.GameObject.GetComponentInChildren<SkinnedMeshRenderer>())
                {
                    for (int i = 0; i < childs.Count; i++)
                    {
                        GameObject child = childs[i];
                        if (child.renderer == null)
                        {
                            obj.graphic.Bones.Add(child);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < childs.Count; i++)
                    {
                        GameObject child = childs[i];
                        if (child.renderer != null)
                        {
                            obj.graphic.Bones.Add(child);
                        }
                    }
                }
            }
            // Plays "born1" if the model has such a clip, otherwise the default idle clip.
            if (obj.graphic.Model.animation != null)
            {
                if (obj.graphic.Model.animation["born1"] != null)
                {
                    obj.graphic.Model.animation.Play("born1");
                }
                else
                {
                    obj.graphic.Model.animation.Play(obj.graphic.DefaultAnimation.Key);
                }
                foreach (AnimationState s in obj.graphic.Model.animation)
                {
                    // A negative speed from GetAnimSpeed leaves the state at its current speed; a
                    // value such as 0.5 plays that clip at half speed.
                    float spd = DataManager.GetAnimSpeed(obj.graphic.motionKey, s.name);
                    if (spd >= 0)
                    {
                        s.speed = spd;
                    }

                }
            }

            // 影を作る
            if (info.IsShadow)
            {
                Vector2 scale = info.ShadowScale;
                Vector2 offset = info.ShadowOffset;
                // For characters the shadow hangs off the unscaled root, so its scale and offset
                // are multiplied by obj.scale here. For other objects it hangs off the model
                // itself and inherits the scale. Example: ShadowScale (1, 0.8) with obj.scale 1.5
                // gives (1.5, 1.2).
                if (obj.graphic.HasModelRoot)
                {
                    scale.x *= obj.scale;
                    scale.y *= obj.scale;
                    offset.x *= obj.scale;
                    offset.y *= obj.scale;
                }
                DisplayObjectController.CreateShadow(obj.graphic.GameObject, scale, offset);
            }
            // エフェクト表示
            if (obj.efxkey != null)
            {
                // Objects with their own efxkey get that effect as an Append-type set placed at
                // obj.pos.
                EfxQueue efx = new EfxQueue(EfxQueue.Types.Effect_ON);
                efx.key = obj.efxkey;
                efx.target = obj;
                efx.pos = obj.pos;
                AddEffect(efx, EffectSet.Types.Append);
            }

            // Runs after all effects are added, so their visibility follows is_render too.
            SetVisible(obj, is_render);
        }
        /// <summary>
        /// 影を作成する
        /// </summary>
        /// <param name="parent">ペアレント</param>
        /// <param name="scale">スケール</param>
        /// <param name="offset">オフセット</param>
        public static void CreateShadow(GameObject parent, Vector2 scale, Vector2 offset)
        {
            // The shadow is a textured plane child of parent, lifted 0.001 above its origin so it
            // sits just over ground at the same height.
            GameObject shadow = Object.Instantiate(Resources.Load("res/model/plane")) as GameObject;
            shadow.name = "shadow";
            shadow.renderer.material.mainTexture = Resources.Load("res/texture/shadow") as Texture;
            shadow.renderer.material.shader = Shader.Find("Transparent/Constant");
            shadow.renderer.material.color = Color.white;
            shadow.transform.parent = parent.transform;
            shadow.transform.localPosition = new Vector3(offset.x, 0.001f, offset.y);
            // The plane lies in X-Z; scale.x and scale.y size it along X and Z, with Y kept at 1.
            shadow.transform.localScale = new Vector3(scale.x, 1f, scale.y);
            shadow.transform.localRotation = Quaternion.identity;
        }
        /// <summary>
        /// 対象のゲームオブジェクトから子のゲームオブジェクトを順にリストに登録する
        /// </summary>
        /// <param name="parent">対象</param>
        /// <param name="childs">リスト</param>
        private void _GetChilds(GameObject parent, ref List<GameObject> childs)
        {
            // Pre-order: each child is listed before its own descendants, and the starting object
            // itself is not added.
            for (int i = 0; i < parent.transform.childCount; i++)
            {
                GameObject child = parent.transform.GetChild(i).gameObject;
                childs.Add(child);
                _GetChilds(child, ref childs);
            }
        }
        /// <summary>
        /// 子から名前指定でゲームオブジェクトを検索する
        /// </summary>
        /// <param name="parent">対象</param>
        /// <param name="name">名前</param>
        /// <returns>ゲームオブジェクト</returns>
        public static GameObject FindChild(GameObject parent, string name)
        {
            // Depth-first pre-order search that also checks the starting object; it returns the
            // first match, or null when nothing matches.
            if(parent.name == name)
            {
                return parent;
            }
            for(int i = 0; i < parent.transform.childCount; i++)
            {
                GameObject child = parent.transform.GetChild(i).gameObject;
                GameObject ret = FindChild(child, name);
                if (ret != null)
                {
                    return ret;
                }
            }
            return null;
        }
        /// <summary>
        /// エフェクト追加
        /// </summary>
        public void AddEffect(EfxQueue efx_queue, EffectSet.Types type)
        {
            // ターゲットの登録がなければ登録
            if (!_EffectDB.ContainsKey(efx_queue.target))
            {
                _EffectDB.Add(efx_queue.target, new Dictionary<string, EffectSet>());
            }
            // エフェクトを取得
            Dictionary<string, EffectSet> sets = _EffectDB[efx_queue.target];
            // すでに登録されていたら何もしない
            if (sets.ContainsKey(efx_queue.key))
            {
                // Effects are de-duplicated per target by key: a second AddEffect with the same
                // key is logged and ignored, whatever its type.
                Debug.LogWarning(efx_queue.target.uid + " = " + efx_queue.key + " already effect skip.");
                return;
            }

            // EffectController.GetQueues turns the request into its EffectQueues; IsEndProc is
            // cleared on each one before they go live.
            EffectSet set = new EffectSet(type, EffectController.GetQueues(efx_queue));
            for(int i = 0; i < set.Effects.Count; i++)
            {
                EffectQueue effect = set.Effects[i];
                effect.IsEndProc = false;
            }
            sets.Add(efx_queue.key, set);
            // Each effect is registered in both the per-target dictionary and the flat list that
            // Update ticks, so every removal path must take it out of both.
            _Effects.AddRange(set.Effects);
        }
        /// <summary>
        /// エフェクト削除
        /// </summary>
        public void RemoveEffect(EfxQueue efx_queue, EffectSet.Types type)
        {
            // 登録がないなら何もしない
            if(!_EffectDB.ContainsKey(efx_queue.target))
            {
                return;
            }

            // エフェクトを取得
            Dictionary<string, EffectSet> sets = _EffectDB[efx_queue.target];
            // Key "*" removes every set of the given type on the target and leaves other types; a
            // concrete key removes that set whatever its type. Example: with "a" (Append) and "b"
            // (another type), "*" with Append removes only "a".
            if (efx_queue.key == "*")
            {
                // Keys are collected first because the dictionary cannot be changed while its Keys
                // are being enumerated.
                List<string> remove_sets = new List<string>();
                foreach (string key in sets.Keys)
                {
                    EffectSet set = sets[key];
                    if(set.Type != type)
                    {
                        continue;
                    }
                    for (int i = 0; i < set.Effects.Count; i++)
                    {
                        EffectQueue effect = set.Effects[i];
                        _Effects.Remove(effect);
                        effect.Dispose();
                    }
                    set.Effects.Clear();
                    remove_sets.Add(key);
                }
                // セットの削除
                for (int i = 0; i < remove_sets.Count; i++)
                {
                    sets.Remove(remove_sets[i]);
                }
            }
            else if (sets.ContainsKey(efx_queue.key))
            {
                EffectSet set = sets[efx_queue.key];
                // キューの削除
                for (int i = 0; i < set.Effects.Count; i++)
                {
                    EffectQueue effect = set.Effects[i];
                    _Effects.Remove(effect);
                    effect.Dispose();
                }
                set.Effects.Clear();
                // セットの削除
                sets.Remove(efx_queue.key);
            }

            // セットがなくなったらターゲット辞書から削除
            if (sets.Count == 0)
            {
                // Dropping the empty entry keeps _EffectDB.ContainsKey meaning "has effects" for
                // SetVisible and _DestroyEffect.
                _EffectDB.Remove(efx_queue.target);
            }
        }
        // --------------------------------------------------
        // ディスプレイキュー関連
        // --------------------------------------------------
        /// <summary>
        /// 移動キューを追加する
        /// </summary>
        /// <param name="queue">移動キュー</param>
        public void AddQueue(MoveQueue queue)
        {
            // Queues whose target is already destroyed are dropped without raising QueueComplete.
            if (!_CheckQueue(queue))
            {
                return;
            }

            // Looks for a move queue already listed for the same target, matched by exact type.
            MoveQueue move = _GetTargetQueue(queue.Target, queue.GetType()) as MoveQueue;

            // Off-screen targets skip the animation: the queue is completed at once, the object is
            // snapped to its goal position and end rotation, and it is set back to the default
            // animation.
            if (!DCamera.IsScreen(queue.Target.graphic.GameObject.transform.position))
            {
                DisplayObject dobj = queue.Target;
                QueueComplete(queue);
                queue.Dispose();
                // An existing move for the target is removed with its chained children, which
                // lowers MoveQueue.Count by their number. With no existing move, the count is
                // lowered by one for this queue alone.
                if (move != null)
                {
                    _RemoveMoveQueue(move);
                }
                else
                {
                    MoveQueue.Count--;
                }
                if (queue.IsMove)
                {
                    // Only queues that move report the goal tile to GameScreen.MoveQueueEnd;
                    // turn-only queues just take their end rotation.
                    dobj.graphic.GameObject.transform.position = queue.GoalPos;
                    GameScreen.Singleton.MoveQueueEnd(dobj, DPoint.ToPoint(queue.GoalPos));
                }
                dobj.graphic.GameObject.transform.rotation = queue.RotEnd;
                if(dobj.graphic.Model.animation != null)
                {
                    dobj.graphic.Model.animation.CrossFade(dobj.graphic.DefaultAnimation.Key, dobj.graphic.DefaultAnimation.Fade);
                }
                // 削除フラグがオンなら削除
                // Last, once the parent move is removed and the object is placed.
                if (queue.IsCompleteAfterDeleteDisplayObject)
                {
                    Destroy(dobj);
                }
                return;
            }

            // When the target already has a move listed, a new move is chained onto it through
            // move.AddQueue instead of being listed beside it.
            if (move != null && queue.IsMove)
            {
                move.AddQueue(queue);
            }
            else
            {
                _Queues.Add(queue);
            }
        }
        /// <summary>
        /// 通常ディスプレイキューを追加する
        /// </summary>
        /// <param name="queue">ディスプレイキュー</param>
        public void AddQueue(DisplayQueue queue)
        {
            if (!_CheckQueue(queue))
            {
                return;
            }

            // Regular queues go through the off-screen check in _AddQueue.
            _AddQueue(queue);
        }        
        /// <summary>
        /// カメラ用ディスプレイキュー追加
        /// </summary>
        public void AddQueue(CameraQueue queue)
        {
            if (!_CheckQueue(queue))
            {
                return;
            }
            // Camera queues skip the off-screen check and are always listed.
            _Queues.Add(queue);
        }
        /// <summary>
        /// テキストエフェクトディスプレイキューを追加する
        /// </summary>
        /// <param name="queue">テキストエフェクトディスプレイキュー</param>
        public void AddQueue(TextEffectQueue queue)
        {
            if (!_CheckQueue(queue))
            {
                return;
            }

            // Text effects on one target are staggered: each text queue already listed for it adds
            // 0.3 s of delay, and the same count sets the vertical offset.
            int count = _GetTargetQueueCount(queue.Target, queue.GetType());

            queue.Delay = count * 0.3f;

            // Reduces count by 3 while it is above 3, so 0 stays 0 and larger counts fall into 1
            // to 3. For example, 7 becomes 4 and then 1, giving an offset of 30 * ScreenScaleY,
            // while the delay stays 2.1 s.
            for(;count > 3; count-=3)
            {
            }

            queue.OffsetY = count * 30f * DScreen.ScreenScaleY;

            // is_screen_out false keeps text effects listed even when their target is off-screen.
            _AddQueue(queue, false);
        }
        /// <summary>
        /// アニメーションキューの追加
        /// </summary>
        public void AddQueue(AnimationQueue queue)
        {
            if (!_CheckQueue(queue))
            {
                return;
            }

            // A new animation queue replaces the one listed for the same target, which is
            // completed, removed and disposed first.
            AnimationQueue aq = _GetTargetQueue(queue.Target, queue.GetType()) as AnimationQueue;
            if(aq != null)
            {
                QueueComplete(aq);

                DisplayObject dobj = aq.Target;

                _Queues.Remove(aq);
                aq.Dispose();

                // 削除フラグがオンなら削除
                if (aq.IsCompleteAfterDeleteDisplayObject)
                {
                    // If the replaced queue was set to destroy its target, the target is destroyed
                    // and the new queue is discarded.
                    Destroy(dobj);
                    return;
                }
            }

            _AddQueue(queue);
        }        
        /// <summary>
        /// ディスプレイキューを追加する
        /// </summary>
        private void _AddQueue(DisplayQueue queue, bool is_screen_out = true)
        {
            Vector3 pos;

            // カメラ関連キューはターゲットがないので自前で座標を取得する
            if (queue.Target == null)
            {
                // Targetless queues take their position from EfxQueue.pos, mapping X to world x
                // and Y to world z at ground height.
                pos = new Vector3(queue.EfxQueue.pos.X, 0, queue.EfxQueue.pos.Y);
            }
            else
            {
                pos = queue.Target.graphic.GameObject.transform.position;
            }

            // An off-screen queue completes immediately instead of being listed, and its target is
            // destroyed if the queue is set to do that.
            if (is_screen_out && !DCamera.IsScreen(pos))
            {
                DisplayObject dobj = queue.Target;
                QueueComplete(queue);
                queue.Dispose();
                // 削除フラグがオンなら削除
                if (queue.IsCompleteAfterDeleteDisplayObject)
                {
                    Destroy(dobj);
                }
                return;
            }

            _Queues.Add(queue);
        }
        /// <summary>
        /// ディスプレイキューを追加可能かチェックする
        /// </summary>
        /// <param name="queue">ディスプレイキュー</param>
        public bool _CheckQueue(DisplayQueue queue)
        {
            // True for targetless queues, such as camera ones, and for targets not yet destroyed.
            return queue.Target == null || queue.Target.graphic.IsDestroyed == false;
        }
        /// <summary>
        /// ターゲットに紐付くキューがあったらそれを返す
        /// </summary>
        private DisplayQueue _GetTargetQueue(DisplayObject target, System.Type type)
        {
            for (int i = 0; i < _Queues.Count; i++)
            {
                DisplayQueue queue = _Queues[i];
                // The type comparison is exact, so a subclass of the requested type is not
                // matched; the first match in list order is returned.
                if (type == queue.GetType() && queue.Target == target)
                {
                    return queue;
                }
            }
            return null;
        }
        /// <summary>
        /// ターゲットに紐付くキューが何個あるか返す
        /// </summary>
        private int _GetTargetQueueCount(DisplayObject target, System.Type type)
        {
            int count = 0;
            for (int i = 0; i < _Queues.Count; i++)
            {
                DisplayQueue queue = _Queues[i];
                if (type == queue.GetType() && queue.Target == target)
                {
                    count++;
                }
            }
            return count;
        }
        // --------------------------------------------------
        // 共通メソッド
        // --------------------------------------------------
        /// <summary>
        /// OnGUI
        /// </summary>
        public void OnGUI()
        {
            // ステータス描画
            for (int i = 0; i < _StatusUIList.Count; i++)
            {
                // Status UIs are drawn before the queues in each OnGUI pass.
                StatusUI ui = _StatusUIList[i];
                ui.OnGUI();
            }

            // キュー処理
            for (int i = 0; i < _Queues.Count; i++)
            {
                DisplayQueue queue = _Queues[i];
                queue.OnGUI();
            }
        }

        /// <summary>
        /// Update
        /// </summary>
        public void Update()
        {
            // キュー処理
            for (int i = 0; i < _Queues.Count; i++)
            {
                DisplayQueue queue = _Queues[i];
                // Each queue is ticked, then may raise completion; removal is decided separately
                // by IsRemove, so a completed queue can stay listed.
                queue.Update();

                // キューが完了した時
                if (queue.IsComplete())
                {
                    QueueComplete(queue);

                    // 削除フラグがオンなら削除
                    if (queue.IsCompleteAfterDeleteDisplayObject)
                    {
                        Destroy(queue.Target);
                    }
                }
                // キューが削除対象なら削除
                if (queue.IsRemove)
                {
                    _Queues.Remove(queue);
                    // i-- keeps the index on the element that slid into the removed slot.
                    i--;
                    queue.Dispose();
                }
            }
            // エフェクト処理
            for (int i = 0; i < _Effects.Count; i++)
            {
                // Effects are ticked after queues, and status UIs after effects.
                EffectQueue queue = _Effects[i];
                queue.Update();
            }
            // ステータス更新
            for (int i = 0; i < _StatusUIList.Count; i++)
            {
                StatusUI ui = _StatusUIList[i];
                ui.Update();
            }
        }
        /// <summary>
        /// すべてのスキンを設定する
        /// </summary>
        private void _SetSkin(GameObject gameObject)
        {
            Component[] skins = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (Component skin in skins)
            {
                SkinnedMeshRenderer sk = skin as SkinnedMeshRenderer;
                // Turns off shadow casting, shadow receiving and off-screen updates on every
                // skinned mesh under the object.
                sk.castShadows = false;
                sk.receiveShadows = false;
                sk.updateWhenOffscreen = false;
            }
        }
        /// <summary>
        /// テクスチャをすべて変更する
        /// </summary>
        /// <param name="gameObject">対象のゲームオブジェクト</param>
        /// <param name="tex">テクスチャ</param>
        public static void SetTextureAll(GameObject gameObject, Texture tex)
        {
            Renderer[] mrs = gameObject.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < mrs.Length; i++)
            {
                // Replaces the main texture on every renderer under the object, including the
                // object's own renderer.
                mrs[i].material.mainTexture = tex;
            }
        }
        /// <summary>
        /// エフェクトを削除する
        /// </summary>
        /// <param name="dobj">エフェクト対象</param>
        private void _DestroyEffect(DisplayObject dobj)
        {
            // Used when an item's model is folded into a tool bag, when an object is destroyed and
            // when appends are cleared. It takes each effect out of the flat _Effects list and
            // disposes it, disposes each set, then drops the target's entry.
            if (_EffectDB.ContainsKey(dobj))
            {
                Dictionary<string, EffectSet> efx_dic = _EffectDB[dobj];
                foreach (string key in efx_dic.Keys)
                {
                    EffectSet se = efx_dic[key];
                    for (int j = 0; j < se.Effects.Count; j++)
                    {
                        EffectQueue eque = se.Effects[j];
                        _Effects.Remove(eque);
                        eque.Dispose();
                    }
                    se.Dispose();
                }
                efx_dic.Clear();
                _EffectDB.Remove(dobj);
            }
        }
        /// <summary>
        /// フィールドオブジェクトを削除する
        /// </summary>
        /// <param name="dobj">フィールドオブジェクト</param>
        public void Destroy(DisplayObject dobj)
        {
            // IsDestroyed is set first, so _CheckQueue rejects any queue added for this object
            // from a QueueComplete handler below, and SetVisible ignores it.
            dobj.graphic.IsDestroyed = true;
            dobj.graphic.IsVisible = false;
            // For a character this is the root, so the model, its appends and its shadow go with
            // it.
            Object.Destroy(dobj.graphic.GameObject);
            dobj.graphic.GameObject = null;
            dobj.graphic.Bones = null;
            // The target's move queue and its chained children are removed first and only then
            // reported complete.
            MoveQueue move = _GetTargetQueue(dobj, typeof(MoveQueue)) as MoveQueue;
            if (move != null)
            {
                _RemoveMoveQueue(move);
                QueueComplete(move);
            }

            for (int i = 0; i < _Queues.Count; i++)
            {
                DisplayQueue queue = _Queues[i];
                // Only queues flagged IsWithDeleteDisplayObject are cancelled with the object;
                // other queues for the same target stay listed.
                if (!queue.IsWithDeleteDisplayObject)
                {
                    continue;
                }
                if (queue.Target == dobj)
                {
                    _Queues.Remove(queue);
                    // i-- keeps the loop on the queue that moved into the removed slot.
                    i--;
                    QueueComplete(queue);
                    queue.Dispose();
                }
            }

            // エフェクト削除
            _DestroyEffect(dobj);

            if (dobj is Chr)
            {
                // Characters also lose their status UI and every append, including the effects
                // keyed on each append's wrapper object.
                StatusUI ui = _StatusUIDB[dobj];
                _StatusUIList.Remove(ui);
                _StatusUIDB.Remove(dobj);
                ui.Dispose();

                foreach (AG04Lib.Equip key in dobj.graphic.Appends.Keys)
                {
                    AppendInfo info = dobj.graphic.Appends[key];
                    Object.Destroy(info.DisplayObject.graphic.GameObject);
                    GameScreen.Singleton.DisplayObjects._DestroyEffect(info.DisplayObject);
                }
                dobj.graphic.Appends = null;
            }
            if (dobj is Item && dobj.graphic.ToolBag != null)
            {
                // The item leaves its bag; the bag model and the bag are removed only when its
                // last item goes.
                dobj.graphic.ToolBag.Items.Remove(dobj as Item);
                if (dobj.graphic.ToolBag.Items.Count == 0)
                {
                    _ToolBags.Remove(dobj.graphic.ToolBag);
                    Object.Destroy(dobj.graphic.ToolBag.GameObject);
                    dobj.graphic.ToolBag.Dispose();
                }
                dobj.graphic.ToolBag = null;
            }
            
        }
        /// <summary>
        /// 移動キューを削除する
        /// </summary>
        private void _RemoveMoveQueue(MoveQueue move_queue)
        {
           // MoveQueue.Count counts this queue plus every queue chained onto it, so removing it
           // subtracts ChildCount + 1; a move with two chained steps lowers the count by 3.
           _Queues.Remove(move_queue);

           MoveQueue.Count -= move_queue.ChildCount + 1;
           move_queue.Dispose();
        }
        /// <summary>
        /// リセットすべてすべてを削除する
        /// </summary>
        public void Reset()
        {
            // Destroying the shared parent and the effect root removes every field model with
            // them. Every tool bag, queue, effect set, effect queue and status UI is then
            // disposed, and most collections are set to null; only the constructor creates them
            // again.
            Object.Destroy(_Parent);
            _Parent = null;
            Object.Destroy(DisplayObjectController.EffectRoot);
            DisplayObjectController.EffectRoot = null;
            foreach (ToolBag toolbag in _ToolBags)
            {
                toolbag.Dispose();
            }
            _ToolBags.Clear();
            _ToolBags = null;
            foreach (DisplayQueue q in _Queues)
            {
                q.Dispose();
            }
            _Queues.Clear();
            _Queues = null;
            foreach (DisplayObject dobj in _EffectDB.Keys)
            {
                Dictionary<string, EffectSet> efx_dic = _EffectDB[dobj];
                foreach (string key in efx_dic.Keys)
                {
                    EffectSet se = efx_dic[key];
                    se.Dispose();
                }
                efx_dic.Clear();
            }
            _EffectDB.Clear();
            foreach (EffectQueue queue in _Effects)
            {
                queue.Dispose();
            }
            _Effects.Clear();
            _Effects = null;
            foreach (StatusUI ui in _StatusUIList)
            {
                ui.Dispose();
            }
            _StatusUIList.Clear();
            _StatusUIList = null;
            _StatusUIDB.Clear();
            _StatusUIDB = null;
        }
        /// <summary>
        /// アペンドを更新する
        /// </summary>
        /// <param name="dobj">表示オブジェクト</param>
        /// <param name="refresh_type">更新タイプ</param>
        public static void RefreshAppend(DisplayObject dobj, AppendRefreshType refresh_type)
        {
            // Static, so append effects are cleared through GameScreen.Singleton.DisplayObjects;
            // every existing append model and its effects are removed before the new set is built.
            foreach (AG04Lib.Equip key in dobj.graphic.Appends.Keys)
            {
                AppendInfo info = dobj.graphic.Appends[key];
                Object.Destroy(info.DisplayObject.graphic.GameObject);
                GameScreen.Singleton.DisplayObjects._DestroyEffect(info.DisplayObject);
            }
            dobj.graphic.Appends.Clear();

            // AppendKey builds appends from dobj.appendKey alone with no effect override.
            // EquipList casts to Chr and builds appends for each equipped slot from the item's
            // eq_dispkey, passing eq_disp_efxkey as the override.
            if(refresh_type == AppendRefreshType.AppendKey)
            {
                _AddAppend(dobj, dobj.appendKey, null);
            }
            else
            {
                Chr chr = dobj as Chr;
                foreach(AG04Lib.Equip k in chr.equip.Keys)
                {
                    Item item = chr.equip[k];
                    _AddAppend(dobj, item.eq_dispkey, item.eq_disp_efxkey);
                }
            }
        }
        /// <summary>
        /// アペンドを追加する
        /// </summary>
        private static void _AddAppend(DisplayObject dobj, string append_key, string efxkey)
        {
            // A null key or one missing from eqdDB adds nothing; one key can list several
            // EquipDefine entries, and each is instantiated separately.
            if (append_key != null && AG04Lib.eqdDB.ContainsKey(append_key))
            {
                List<EquipDefine> eqdinfos = AG04Lib.eqdDB[append_key];
                foreach (EquipDefine eqd in eqdinfos)
                {
                    GameObject child = Object.Instantiate(Resources.Load(eqd.modelkey)) as GameObject;
                    Renderer[] mr = child.GetComponentsInChildren<Renderer>();
                    foreach (Renderer r in mr)
                    {
                        // Child renderers that share the root renderer's original texture are
                        // retextured before the root's own texture is replaced; done the other way
                        // round, the comparison would no longer match them.
                        if (child.renderer == r)
                        {
                            continue;
                        }
                        if (r.material.mainTexture == child.renderer.material.mainTexture)
                        {
                            r.material.mainTexture = Resources.Load(eqd.texturekey) as Texture;
                        }
                    }
                    child.renderer.material.mainTexture = Resources.Load(eqd.texturekey) as Texture;
                    // The attach slot maps to a node name through EquipKeys, and the append is
                    // parented to that node with zero local position, identity rotation and the
                    // define's scale.
                    GameObject p = DisplayObjectController.FindChild(dobj.graphic.GameObject, EquipKeys[eqd.attach]);
                    child.transform.parent = p.transform;
                    child.transform.localScale = new Vector3(eqd.scale, eqd.scale, eqd.scale);
                    child.transform.localPosition = Vector3.zero;
                    child.transform.localRotation = Quaternion.identity;
                    // A bare DisplayObject wraps the append so effects can be keyed on it in
                    // _EffectDB; Appends is keyed by attach slot, so Dictionary.Add throws if two
                    // defines use the same slot.
                    DisplayObject ado = new DisplayObject();
                    ado.graphic.GameObject = child;
                    dobj.graphic.Appends.Add(eqd.attach, new AppendInfo(ado, eqd.modelkey));

                    // An explicit efxkey wins over the define's own efxkey: efxkey null and
                    // eqd.efxkey "x" gives "x", while any non-null efxkey is used as given.
                    string efx = null;
                    if(efxkey == null && eqd.efxkey != null)
                    {
                        efx = eqd.efxkey;
                    }
                    else
                    {
                        efx = efxkey;
                    }
                    if(efx != null)
                    {
                        EfxQueue efxq = new EfxQueue(EfxQueue.Types.Effect_ON);
                        efxq.key = efx;
                        efxq.target = ado;
                        GameScreen.Singleton.DisplayObjects.AddEffect(efxq, EffectSet.Types.Append);
                    }
                }
            }
        }
        // --------------------------------------------------
        // CHRデータ変更
        // --------------------------------------------------
        /// <summary>
        /// ステータスを変更する(HPMP）
        /// </summary>
        public void ChangeStatus(DisplayObject target)
        {
            // Only characters with a registered StatusUI are refreshed; anything else is ignored.
            if (!(target is Chr))
            {
                return;
            }
            if (_StatusUIDB.ContainsKey(target))
            {
                StatusUI ui = _StatusUIDB[target];
                ui.ChangeStatus();
            }
        }
        /// <summary>
        /// 表示するか設定する
        /// </summary>
        public void SetVisible(DisplayObject target, bool flag)
        {
            // Destroyed objects and unchanged flags return early; because Add starts objects as
            // visible, SetVisible(obj, true) does nothing there.
            if(target.graphic.IsDestroyed)
            {
                return;
            }
            if (target.graphic.IsVisible == flag)
            {
                return;
            }
            target.graphic.IsVisible = flag;
            if (_EffectDB.ContainsKey(target))
            {
                Dictionary<string, EffectSet> efx_dic = _EffectDB[target];
                foreach (string key in efx_dic.Keys)
                {
                    EffectSet se = efx_dic[key];
                    for (int j = 0; j < se.Effects.Count; j++)
                    {
                        EffectQueue eque = se.Effects[j];
                        eque.SetVisible(target.graphic.IsVisible);
                    }
                }
            }

            // An item folded into a bag shows or hides the whole bag model, so toggling any one
            // item affects every item on that tile.
            if (target is Item && target.graphic.ToolBag != null && target.graphic.ToolBag.GameObject != null)
            {
                Renderer[] mr = target.graphic.ToolBag.GameObject.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in mr)
                {
                    r.enabled = flag;
                }
            }
            else
            {
                // Otherwise every renderer under the object's GameObject is toggled; for a
                // character that is the root, covering the model, appends and shadow.
                Renderer[] mr = target.graphic.GameObject.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in mr)
                {
                    r.enabled = flag;
                }

            }
            if(target is Chr)
            {
                Chr chr = target as Chr;

                StatusUI ui = _StatusUIDB[target];
                ui.IsVisible = target.graphic.IsVisible;

                if (target.graphic.IsVisible)
                {
                    // Becoming visible reports a scenario target to GameScreen.TargetFound again.
                    if (chr.isSceTarget_main || chr.isSceTarget_sub)
                    {
                        GameScreen.Singleton.TargetFound(chr, false);
                    }
                }
                // Effects on append wrappers are stored under their own keys in _EffectDB, so they
                // are toggled here separately from the character's own effects.
                foreach (AG04Lib.Equip key in chr.graphic.Appends.Keys)
                {
                    AppendInfo info = chr.graphic.Appends[key];
                    if (!_EffectDB.ContainsKey(info.DisplayObject))
                    {
                        continue;
                    }
                    Dictionary<string, EffectSet> efx_dic = _EffectDB[info.DisplayObject];
                    foreach (string k in efx_dic.Keys)
                    {
                        EffectSet se = efx_dic[k];
                        for (int j = 0; j < se.Effects.Count; j++)
                        {
                            EffectQueue eque = se.Effects[j];
                            eque.SetVisible(target.graphic.IsVisible);
                        }
                    }
                }
            }
        }
    }
}
