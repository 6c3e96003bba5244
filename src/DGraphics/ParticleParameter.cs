/*
 * Holds named presets of legacy ParticleAnimator settings. Init must run first to fill the static
 * presets through _Create; before that every preset is the zeroed struct default. Get returns a
 * copy of the preset for a Types value. Set writes the animator fields onto a ParticleAnimator,
 * while velocity and velocityRnd stay in the struct.
 */
using System;
using UnityEngine;

namespace OBTANEX.DGraphics
{
	public struct ParticleParameter
	{
		/// <summary>
		/// Every value except None has a preset; None reaches Get's default case and throws.
		/// </summary>
		public enum Types
		{
			None,
			Default,
			Upper,
			Upper2,
			Upper3,
			Expand,
			Dust,
			MissileDust,
			MissileShock,
			MissileEarth,
			MissileEarth2,
			Spark,
			SparkUpper,
			SparkUpper2,
			Aura,
			Weapon,
			Mat1,
			Mat3,
			Mat4,
			Mineral,
		}

		/// <summary>
		/// Filled only by Init. Every preset passes a null colorAnimation, false doesAnimateColor
		/// and a damping of 1.0, which leaves particle speed unchanged each frame.
		/// </summary>
		private static ParticleParameter Default;
		private static ParticleParameter Upper;
		private static ParticleParameter Upper2;
		private static ParticleParameter Upper3;
		private static ParticleParameter Expand;
		private static ParticleParameter Dust;		// ダスト
		private static ParticleParameter MissileDust;		// ミサイルダスト
		private static ParticleParameter MissileShock;		// ミサイル衝撃波
		private static ParticleParameter MissileEarth;		// ミサイル噴石
		private static ParticleParameter MissileEarth2;		// ミサイル噴石２
		private static ParticleParameter Spark;		// 火花
		private static ParticleParameter SparkUpper;		// 火花上
		private static ParticleParameter SparkUpper2;		// 火花上強
		private static ParticleParameter Aura;		// オーラ
		private static ParticleParameter Weapon;		// ウェポン
		private static ParticleParameter Mat1;		// 素材1
		private static ParticleParameter Mat3;		// 素材3
		private static ParticleParameter Mat4;		// 素材4
		private static ParticleParameter Mineral;		// 鉱物

		/// <summary>
		/// These fields share their names with the ParticleAnimator properties that Set copies one
		/// to one.
		/// </summary>
		public Vector3 worldRotationAxis;
		public Vector3 rndForce;
		public float sizeGrow;
		public Color[] colorAnimation;
		public Vector3 force;
		public Vector3 localRotationAxis;
		public float damping;
		public bool doesAnimateColor;

		/// <summary>
		/// Set does not copy these two; only _Create writes them.
		/// </summary>
		public Vector3 velocity;
		public Vector3 velocityRnd;

		/// <summary>
		/// Each _Create call takes worldRotationAxis, rndForce, sizeGrow, colorAnimation, force,
		/// localRotationAxis, damping, doesAnimateColor, velocity and velocityRnd in that order.
		/// For example, Upper has random force (0, 8, 0), size growth 0.6, a steady upward force
		/// (0, 6, 0) and zero start velocity. Calling Init again rebuilds the same values.
		/// </summary>
		public static void Init()
		{
			// Gravity
			Default = _Create(
				new Vector3(2.4f, 5f, 0.7f),
				new Vector3(0.12f, 0.15f, 0.27f),
				-0.1f,
				null,
				Vector3.zero,
				Vector3.zero,
				1.0f,
				false,
				
				new Vector3(0, 0, 0),
				new Vector3(0, 0, 0)
				);

			// 上昇
			Upper = _Create(
				new Vector3(0.1f, 0.1f, 0.1f),
				new Vector3(0, 8f, 0),
				0.6f,
				null,
				new Vector3(0, 6, 0),
				Vector3.zero,
				1.0f,
				false,
				new Vector3(0, 0, 0),
				new Vector3(0, 0, 0)
			);

			// Starts moving up at 4 and falls back under force (0, -8, 0), jittered by a random
			// force of 2 per axis and shrinking with sizeGrow -0.9.
			Upper2 = _Create(
				new Vector3(0, 0, 0),
				new Vector3(2, 2, 2),
				-0.9f,
				null,
				new Vector3(0, -8, 0),
				Vector3.zero,
				1.0f,
				false,
				new Vector3(0, 4, 0),
				new Vector3(0, 0, 0)
			);

			// Same as Upper2 except for a stronger downward force of -9 and a random start
			// velocity of up to 0.5 on X and Z.
			Upper3 = _Create(
				new Vector3(0, 0, 0),
				new Vector3(2, 2, 2),
				-0.9f,
				null,
				new Vector3(0, -9, 0),
				Vector3.zero,
				1.0f,
				false,
				new Vector3(0, 4, 0),
				new Vector3(0.5f, 0, 0.5f)
			);

			// 広がる
			Expand = _Create(
				new Vector3(0, 0, 0),
				new Vector3(20f, 0, 20),
				5.0f,
				null,
				new Vector3(0, -1f, 0),
				Vector3.zero,
				1.0f,
				false,
				new Vector3(0, 0, 0),
				new Vector3(0, 0, 0)
			);

			// 塵
			Dust = _Create(
				new Vector3(0.01f, 0.01f, 0.05f),
				new Vector3(1f, 1f, 1f),
				2f,
				null,
				new Vector3(0, 1f, 0),
				Vector3.zero,
				1.0f,
				false,
				new Vector3(0, 0, 0),
				new Vector3(0, 0, 0)
			);

			// ミサイルのダスト
			MissileDust = _Create(
				new Vector3(0.01f, 0.01f, 0.05f),
				new Vector3(1f, 1f, 1f),
				-0.9f,
				null,
				new Vector3(0, 1f, 0),
				Vector3.zero,
				1.0f,
				false,
				new Vector3(0, 0, 0),
				new Vector3(0, 0, 0)
			);

			// ミサイルの衝撃波
			MissileShock = _Create(
				new Vector3(0, 0, 0),
				new Vector3(0, 0, 0),
				0f,
				null,
				new Vector3(0, 0, 0),
				Vector3.zero,
				1.0f,
				false,
				new Vector3(0, 0, 0),
				new Vector3(0, 0, 0)
			);

			// ミサイルの噴石
			MissileEarth = _Create(
				new Vector3(0, 0, 0),
				new Vector3(5, 5, 5),
				-0.5f,
				null,
				new Vector3(0, -10, 0),
				Vector3.zero,
				1.0f,
				false,
				new Vector3(0, 3, 0),
				new Vector3(0, 0, 0)
			);

			// ミサイルの噴石２
			MissileEarth2 = _Create(
				new Vector3(0, 0, 0),
				new Vector3(5, 10, 5),
				-0.5f,
				null,
				new Vector3(0, -10, 0),
				Vector3.zero,
				1.0f,
				false,
				new Vector3(0, 4, 0),
				new Vector3(0, 0, 0)
			);

			// 火花
			Spark = _Create(
				new Vector3(0, 0, 0),
				new Vector3(0, 0, 0),
				-0.9f,
				null,
				new Vector3(0, -15, 0),
				Vector3.zero,
				1.0f,
				false,
				new Vector3(0, 3, 0),
				new Vector3(10, 0, 10)
			);

			// 火花上
			SparkUpper = _Create(
				new Vector3(0, 0, 0),
				new Vector3(0, 0, 0),
				-0.9f,
				null,
				new Vector3(0, -20, 0),
				Vector3.zero,
				1.0f,
				false,
				new Vector3(0, 5, 0),
				new Vector3(3, 0, 3)
			);

			// 火花上強
			SparkUpper2 = _Create(
				new Vector3(0, 0, 0),
				new Vector3(0, 0, 0),
				-0.9f,
				null,
				new Vector3(0, -20, 0),
				Vector3.zero,
				1.0f,
				false,
				new Vector3(0, 6, 0),
				new Vector3(1, 0, 1)
			);

			// オーラ
			Aura = _Create(
				new Vector3(0, 4, 0),
				new Vector3(10, 0.3f, 10),
				-0.8f,
				null,
				new Vector3(0, 0, 0),
				Vector3.zero,
				1.0f,
				false,
				new Vector3(0, 0.1f, 0),
				new Vector3(0.2f, 0, 0.2f)
			);

			// ウェポン
			Weapon = _Create(
				new Vector3(0, 4, -4.5f),
				new Vector3(0, 0, 0),
				-0.95f,
				null,
				new Vector3(0, 1f, 0),
				Vector3.zero,
				1.0f,
				false,
				new Vector3(0, 0.1f, 0),
				new Vector3(0.1f, 0, 0.1f)
			);

			// 素材1
			Mat1 = _Create(
				new Vector3(1, 2, 1),
				new Vector3(2, 4, 2),
				-0.95f,
				null,
				new Vector3(0, 0, 0),
				new Vector3(-1, 3, -1),
				1.0f,
				false,
				new Vector3(0, 0, 0),
				new Vector3(0.3f, 0.3f, 0.3f)
			);

			// 素材3
			Mat3 = _Create(
				new Vector3(0, 0, 0),
				new Vector3(0, 0, 0),
				-0.95f,
				null,
				new Vector3(0, 0, 0),
				new Vector3(0, 0, 0),
				1.0f,
				false,
				new Vector3(0, 1, 0),
				new Vector3(0, 0, 0)
			);

			// 素材4
			Mat4 = _Create(
				new Vector3(0, 0, 0),
				new Vector3(0, 20, 0),
				-0.95f,
				null,
				new Vector3(0, -3, 0),
				new Vector3(0, 0, 0),
				1.0f,
				false,
				new Vector3(0, 0, 0),
				new Vector3(0.1f, 0.3f, 0.1f)
			);

			// 鉱物
			Mineral = _Create(
				new Vector3(0, 0, 0),
				new Vector3(0, 0, 0),
				-0.95f,
				null,
				new Vector3(0, 0, 0),
				new Vector3(0, 0, 0),
				1.0f,
				false,
				new Vector3(0, 0, 0),
				new Vector3(0, 0, 0)
			);
		}

		/// <summary>
		/// Overwrites the animator's settings with this preset. A null colorAnimation leaves the
		/// animator's existing color array in place.
		/// </summary>
		public void Set(ParticleAnimator pa)
		{
			pa.worldRotationAxis = worldRotationAxis;
			pa.rndForce = rndForce;
			pa.sizeGrow = sizeGrow;
			if ( colorAnimation != null ) {
				pa.colorAnimation = colorAnimation;
			}
			pa.force = force;
			pa.localRotationAxis = localRotationAxis;
			pa.damping = damping;
			pa.doesAnimateColor = doesAnimateColor;
		}

		/// <summary>
		/// Builds a preset field by field. A new struct starts zeroed, so a null colorAnimation
		/// leaves that field null.
		/// </summary>
		public static ParticleParameter _Create(Vector3 worldRotationAxis, Vector3 rndForce, float sizeGrow, Color[] colorAnimation, Vector3 force, Vector3 localRotationAxis, float damping, bool doesAnimateColor, Vector3 velocity, Vector3 velocityRnd)
		{
			ParticleParameter pa = new ParticleParameter();

			pa.worldRotationAxis = worldRotationAxis;
			pa.rndForce = rndForce;
			pa.sizeGrow = sizeGrow;
			if ( colorAnimation != null ) {
				pa.colorAnimation = colorAnimation;
			}
			pa.force = force;
			pa.localRotationAxis = localRotationAxis;
			pa.damping = damping;
			pa.doesAnimateColor = doesAnimateColor;

			pa.velocity = velocity;
			pa.velocityRnd = velocityRnd;

			return pa;
		}

		// 取得
		public static ParticleParameter Get(Types p_type)
		{
			// ParticleParameter is a struct, so this returns a copy, and changing the result's
			// value fields does not touch the stored preset.
			switch( p_type )
			{
				case Types.Default:  return Default;
				case Types.Upper:  return Upper;
				case Types.Upper2:  return Upper2;
				case Types.Upper3:  return Upper3;
				case Types.Expand:  return Expand;
				case Types.Dust:  return Dust;

				case Types.Spark:  return Spark;
				case Types.SparkUpper:  return SparkUpper;
				case Types.SparkUpper2:  return SparkUpper2;

				case Types.MissileDust:  return MissileDust;
				case Types.MissileShock:  return MissileShock;
				case Types.MissileEarth:  return MissileEarth;
				case Types.MissileEarth2:  return MissileEarth2;

				case Types.Aura:  return Aura;
				case Types.Weapon:  return Weapon;
				case Types.Mat1:  return Mat1;
				case Types.Mat3:  return Mat3;
				case Types.Mat4:  return Mat4;
				case Types.Mineral:  return Mineral;

				// Reached by Types.None and by any int cast to Types outside the listed values.
				default: throw new Exception("ParticleParameter = " + p_type + " unknown.");
			}
		}
	}
}
