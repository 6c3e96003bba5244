using System.Collections.Generic;
using UnityEngine;

using OBTANEX.Explore;
using OBTANEX.Data;
using OBTANEX.Lib;
using OBTANEX.DGraphics.Queue.Effect;

namespace OBTANEX.DGraphics
{
	/// <summary>
	/// The effects by key (EfxQueue.key): each key names one or two queue kinds with their
	/// parameters, built anew for every request with the request's EfxQueue, so their completion
	/// reaches the game. An effect stands at the target's model (or at EfxQueue.pos without one);
	/// a moving one goes from the target to EfxQueue.pos.
	/// </summary>
	public static class EffectController
	{
		private enum Kinds
		{
			Flash,		// ColorEffectQueue: the target's colour from Color back to its own
			Particle,	// ParticleQueue with a ParticleParameter preset
			Board,		// BillboardQueue flying to EfxQueue.pos, so it needs one
			Mesh,		// PolygonMeshQueue with a model prefab, on the target's model
			Trail,		// TrailEffectQueue along the weapon, from DataManager.TrailDB
		}

		private class Def
		{
			public Kinds Kind;
			public float Time;
			public string Path;
			public Color Color;
			public ParticleParameter.Types Param;
			public float Scale;
			public bool IsMove;	// a particle that goes from the target to EfxQueue.pos
		}

		private const string TEX_BALL = "res/texture/g_ball";
		private const string TEX_ARROW = "res/texture/arrow";
		private const string TEX_TRAIL = "res/texture/weapon_trail";
		private const string MODEL_PLANE = "res/model/plane";
		private const string MODEL_TARGET = "res/model/efx/sce_target";
		private const string SHADER = "Transparent/Additive";
		private const float FLASH_TIME = 0.3f;
		private const float HIT_TIME = 0.1f;
		// Particles: spread around the point, height above the floor, size and lifetime.
		private static readonly Vector3 P_SPREAD = new Vector3(0.2f, 0.2f, 0.2f);
		private static readonly Vector3 P_OFFSET = new Vector3(0, 0.5f, 0);
		private const float P_SIZE = 0.2f;
		private const float P_ENERGY = 0.3f;

		private static Dictionary<string, Def[]> _Table;
		private static List<string> _Preload;
		private static int _PreloadIndex;

		public static void Init()
		{
			ParticleParameter.Init();
			_Table = new Dictionary<string, Def[]>();

			// Hits: the struck target flashes and sparks fly.
			_Table["dmg_slash"] = new Def[] { _Flash(Color.white), _Particle(ParticleParameter.Types.Spark, Color.white, HIT_TIME) };
			_Table["dmg_strike"] = new Def[] { _Flash(Color.white), _Particle(ParticleParameter.Types.Expand, Color.white, HIT_TIME) };
			_Table["dmg_stab"] = new Def[] { _Flash(Color.white), _Particle(ParticleParameter.Types.SparkUpper, Color.white, HIT_TIME) };
			_Table["dmg_fire"] = new Def[] { _Flash(Color.red), _Particle(ParticleParameter.Types.Upper, new Color(1, 0.5f, 0.1f, 1), 0.3f) };
			_Table["dmg_ice"] = new Def[] { _Flash(Color.cyan), _Particle(ParticleParameter.Types.Dust, new Color(0.6f, 0.9f, 1, 1), 0.3f) };
			_Table["dmg_shock"] = new Def[] { _Flash(Color.yellow), _Particle(ParticleParameter.Types.SparkUpper2, Color.yellow, 0.2f) };
			_Table["dmg_earth"] = new Def[] { _Flash(new Color(0.6f, 0.4f, 0.2f, 1)), _Particle(ParticleParameter.Types.MissileEarth, new Color(0.6f, 0.4f, 0.2f, 1), 0.2f) };
			_Table["dmg_poison"] = new Def[] { _Flash(new Color(0.6f, 0.2f, 0.8f, 1)), _Particle(ParticleParameter.Types.Upper2, new Color(0.6f, 0.2f, 0.8f, 1), 0.3f) };
			_Table["dmg_bind"] = new Def[] { _Flash(Color.gray) };
			_Table["dmg_pal"] = new Def[] { _Flash(Color.yellow) };
			_Table["dmg_sleep"] = new Def[] { _Flash(Color.blue) };
			_Table["charge"] = new Def[] { _Particle(ParticleParameter.Types.Upper3, Color.white, 0.5f) };
			_Table["ded_dark"] = new Def[] { _Particle(ParticleParameter.Types.Upper, Color.black, 0.8f) };

			// Shots fly from the user to EfxQueue.pos.
			_Table["missile_fire"] = _Missile(new Color(1, 0.5f, 0.1f, 1));
			_Table["missile_ice"] = _Missile(new Color(0.6f, 0.9f, 1, 1));
			_Table["missile_shock"] = _Missile(Color.yellow);
			_Table["missile_earth"] = _Missile(new Color(0.6f, 0.4f, 0.2f, 1));
			_Table["missile_kamaitaci"] = _Missile(Color.white);
			for (int i = 1; i <= 4; i++)
			{
				_Table["arrow" + i] = new Def[] { _Board(TEX_ARROW, Color.white, 0.3f) };
			}

			// Traps and rooms.
			_Table["iron_ball"] = new Def[] { _Particle(ParticleParameter.Types.MissileEarth2, Color.gray, 0.3f) };
			_Table["floor_needle"] = new Def[] { _Particle(ParticleParameter.Types.SparkUpper2, Color.white, 0.3f) };
			_Table["poison_fog"] = new Def[] { _Particle(ParticleParameter.Types.Dust, new Color(0.6f, 0.2f, 0.8f, 0.5f), 1) };
			_Table["sleep_fog"] = new Def[] { _Particle(ParticleParameter.Types.Dust, new Color(0.4f, 0.4f, 1, 0.5f), 1) };
			_Table["black_fog"] = new Def[] { _Particle(ParticleParameter.Types.Dust, new Color(0.1f, 0, 0.1f, 0.5f), 1) };

			// Persistent ones (Effect_ON): the quest target's mark, auras, weapon glows, materials.
			_Table["sce_target"] = new Def[] { _Mesh(MODEL_TARGET, Color.red, 1) };
			string[] names = { "red", "blue", "green", "yellow", "white", "black", "purple", "gold" };
			Color[] colors = { Color.red, Color.blue, Color.green, Color.yellow, Color.white, Color.black, new Color(0.6f, 0.2f, 0.8f, 1), new Color(1, 0.85f, 0, 1) };
			for (int i = 0; i < names.Length; i++)
			{
				// Auras come in the first six colours only.
				if (i < 6) _Table["aura_" + names[i]] = new Def[] { _Particle(ParticleParameter.Types.Aura, colors[i], 1) };
				_Table["weapon_" + names[i]] = new Def[] { _Particle(ParticleParameter.Types.Weapon, colors[i], 1) };
			}
			_Table["mat1"] = new Def[] { _Particle(ParticleParameter.Types.Mat1, Color.white, 1) };
			_Table["mat2"] = new Def[] { _Particle(ParticleParameter.Types.Mat1, Color.cyan, 1) };
			_Table["mat3"] = new Def[] { _Particle(ParticleParameter.Types.Mat3, Color.white, 1) };
			_Table["mat4"] = new Def[] { _Particle(ParticleParameter.Types.Mat4, Color.white, 1) };
			_Table["mineral"] = new Def[] { _Particle(ParticleParameter.Types.Mineral, Color.white, 1) };

			// The attacker's weapon trail, and the glow on picking up an important item.
			_Table["atk_phy"] = new Def[] { new Def { Kind = Kinds.Trail } };
			_Table["important_get"] = new Def[] { _Flash(new Color(1, 0.85f, 0, 1)), _Particle(ParticleParameter.Types.Upper, new Color(1, 0.85f, 0, 1), 0.8f) };

			// The assets the table names, loaded one a step by Register.
			_Preload = new List<string>();
			_Preload.Add(MODEL_PLANE);
			_Preload.Add(TEX_TRAIL);
			foreach (Def[] defs in _Table.Values)
			{
				for (int i = 0; i < defs.Length; i++)
				{
					if (defs[i].Path != null && !_Preload.Contains(defs[i].Path)) _Preload.Add(defs[i].Path);
				}
			}
			_PreloadIndex = 0;
		}

		public static bool Register()
		{
			if (_Preload == null || _PreloadIndex >= _Preload.Count) return false;
			Resources.Load(_Preload[_PreloadIndex]);
			_PreloadIndex++;
			return _PreloadIndex < _Preload.Count;
		}

		/// <summary>The queues of the effect; an unknown key, or one whose kinds need what the request lacks, gives none.</summary>
		public static List<EffectQueue> GetQueues(EfxQueue queue)
		{
			List<EffectQueue> list = new List<EffectQueue>();
			Def[] defs;
			if (_Table == null || queue.key == null || !_Table.TryGetValue(queue.key, out defs)) return list;

			DisplayObject target = queue.target;
			bool has_model = target != null && !target.graphic.IsDestroyed && target.graphic.GameObject != null;
			if (!has_model && queue.pos == null) return list;
			Vector3 from = has_model ? target.graphic.GameObject.transform.position : new Vector3(queue.pos.X, 0, queue.pos.Y);
			Vector3 to = queue.pos != null ? new Vector3(queue.pos.X, 0, queue.pos.Y) : from;

			for (int i = 0; i < defs.Length; i++)
			{
				Def d = defs[i];
				switch (d.Kind)
				{
					case Kinds.Flash:
						if (has_model) list.Add(new ColorEffectQueue(target, queue, d.Time, 0, d.Color));
						break;
					case Kinds.Particle:
						list.Add(new ParticleQueue(has_model ? target : null, from, d.IsMove ? to : from, queue, d.Time, 0,
							d.Path, P_SPREAD, d.Color, ParticleParameter.Get(d.Param), SHADER,
							new Vector2(0, 360), new Vector2(-60, 60), d.Scale, P_OFFSET, P_ENERGY));
						break;
					case Kinds.Board:
						if (queue.pos != null) list.Add(new BillboardQueue(has_model ? target : null, from, queue, d.Time, 0,
							d.Path, d.Scale, d.Scale, d.Color, d.Color, Vector3.zero,
							new Vector2(0, 360), Vector2.zero, SHADER, 0, 1));
						break;
					case Kinds.Mesh:
						if (has_model) list.Add(new PolygonMeshQueue(target, queue, d.Time, 0,
							d.Path, TEX_BALL, SHADER, null, d.Scale, d.Color, d.Color, false, PolygonMeshQueue.RotType.None));
						break;
					case Kinds.Trail:
						EffectQueue trail = _Trail(target, queue, has_model);
						if (trail != null) list.Add(trail);
						break;
				}
			}
			return list;
		}

		/// <summary>
		/// The trail of the target's weapon: TrailDB.Weapon by the weapon's model key gives width and
		/// offset, TrailDB.Motion by the target's motion key the time until it shows (Time) and its
		/// length (Delay). Nothing without both.
		/// </summary>
		private static EffectQueue _Trail(DisplayObject target, EfxQueue queue, bool has_model)
		{
			AppendInfo append;
			TrailWeaponInfo weapon;
			TrailMotionInfo motion;
			if (!has_model || DataManager.TrailDB == null || target.graphic.Appends == null || target.graphic.motionKey == null) return null;
			if (!target.graphic.Appends.TryGetValue(AG04Lib.Equip.weapon, out append) || append.ModelKey == null) return null;
			if (!DataManager.TrailDB.Weapon.TryGetValue(append.ModelKey, out weapon)) return null;
			if (!DataManager.TrailDB.Motion.TryGetValue(target.graphic.motionKey, out motion)) return null;
			return new TrailEffectQueue(target, queue, motion.Delay, motion.Time, weapon.Width, weapon.Offset, append.DisplayObject.graphic.GameObject);
		}

		private static Def _Flash(Color color)
		{
			return new Def { Kind = Kinds.Flash, Time = FLASH_TIME, Color = color };
		}

		private static Def _Particle(ParticleParameter.Types param, Color color, float time)
		{
			return new Def { Kind = Kinds.Particle, Time = time, Path = TEX_BALL, Color = color, Param = param, Scale = P_SIZE };
		}

		private static Def _Board(string texture, Color color, float time)
		{
			return new Def { Kind = Kinds.Board, Time = time, Path = texture, Color = color, Scale = 0.5f };
		}

		private static Def _Mesh(string model, Color color, float scale)
		{
			return new Def { Kind = Kinds.Mesh, Time = 1, Path = model, Color = color, Scale = scale };
		}

		// A ball and its dust flying to the point.
		private static Def[] _Missile(Color color)
		{
			Def dust = _Particle(ParticleParameter.Types.MissileDust, color, 0.4f);
			dust.IsMove = true;
			return new Def[] { _Board(TEX_BALL, color, 0.4f), dust };
		}

		public static void Dispose()
		{
			_Table = null;
			_Preload = null;
			_PreloadIndex = 0;
		}
	}
}
