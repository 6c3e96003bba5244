using System.Collections.Generic;
using UnityEngine;
using OBTANEX.Lib;
using OBTANEX.Explore;

namespace OBTANEX.DGraphics
{
	public struct GraphicObject
	{
		public bool IsDestroyed;
		public GameObject GameObject;
		public GameObject Model;
		public bool HasModelRoot; // MQOファイルを読み込んだときに、Modelの親Nodeの下にさらにNodeを作るかどうか
		public float RotationY;
		public Color Color;
		public Dictionary<AG04Lib.Equip, AppendInfo> Appends;
		public string motionKey;
		public AnimationParameter DefaultAnimation;
		public List<GameObject> Bones;
		public bool IsVisible;
		public ToolBag ToolBag; // 使用している道具(スクリプトで取得するため、またここに格納することによって、道具破棄時にすぐに削除できるようにする)
	}


	/// <summary>
	/// String constants are used instead of an enum so values pass through public methods as clip
	/// names; None is null for no animation.
	/// </summary>
	public struct AnimationType // publicなメソッドに渡すときに困るので、enum使用はやめる
	{
		/// <summary> アニメーションなし </summary>
		public const string None = null;
		/// <summary> idle1 </summary>
		public const string Idle1 = "idle1";
		/// <summary> walk_f </summary>
		public const string Walk_F = "walk_f";
		/// <summary> run_f </summary>
		public const string Run_F = "run_f";
		/// <summary> atk1 </summary>
		public const string Atk1 = "atk1";
		/// <summary> dmg1 </summary>
		public const string Dmg1 = "dmg1";
		/// <summary> ded </summary>
		public const string Ded = "ded";
		/// <summary> blow1 </summary>
		public const string Blow1 = "blow1";
		/// <summary> blow2 </summary>
		public const string Blow2 = "blow2";
		/// <summary> stand_up </summary>
		public const string StandUp = "stand_up";
		/// <summary> action1 </summary>
		public const string Action1 = "action1";
		/// <summary> action2 </summary>
		public const string Action2 = "action2";
		/// <summary> action3 </summary>
		public const string Action3 = "action3";
		/// <summary> action4 </summary>
		public const string Action4 = "action4";
		/// <summary> action5 </summary>
		public const string Action5 = "action5";

		/// <summary> pickup </summary>
		public const string PickUp = "pickup";
		/// <summary> set_trap </summary>
		public const string SetTrap = "set_trap";
		/// <summary> モンスター出現時 </summary>
		public const string Born1 = "born1";
	}

	// publicなメソッドに渡すときに困るので、enum使用はやめる
	public struct EffectType
	{
		// エフェクト名は、Mqoファイル名
		#region エフェクト用定数

		/// <summary> 斬属性ダメージ時のエフェクト </summary>
		public const string DmgSlash = "dmg_slash";
		/// <summary> 打属性ダメージ時のエフェクト </summary>
		public const string DmgStrike = "dmg_strike";
		/// <summary> 突属性ダメージ時のエフェクト </summary>
		public const string DmgStab = "dmg_stab";
		/// <summary> 火属性ダメージ時のエフェクト </summary>
		public const string DmgFire = "dmg_fire";
		/// <summary> 氷属性ダメージ時のエフェクト </summary>
		public const string DmgIce = "dmg_ice";
		/// <summary> 雷属性ダメージ時のエフェクト </summary>
		public const string DmgShock = "dmg_shock";
		/// <summary> 地属性ダメージ時のエフェクト </summary>
		public const string DmgEarth = "dmg_earth";
		/// <summary> 拘束時のエフェクト </summary>
		public const string DmgBind = "dmg_bind";
		/// <summary> 麻痺時のエフェクト </summary>
		public const string DmgPal = "dmg_pal";
		/// <summary> 睡眠時のエフェクト </summary>
		public const string DmgSleep = "dmg_sleep";
		/// <summary> 毒属性ダメージ時のエフェクト </summary>
		public const string DmgPoison = "dmg_poison";
		/// <summary> charge </summary>
		public const string Charge = "charge";

		/// <summary> missile_fire</summary>
		public const string MissileFire = "missile_fire";
		/// <summary> missile_ice</summary>
		public const string MissileIce = "missile_ice";
		/// <summary> missile_shock </summary>
		public const string MissileShock = "missile_shock";
		/// <summary> missile_earth </summary>
		public const string MissileEarth = "missile_earth";
		/// <summary> missile_kamaitaci </summary>
		public const string MissileKamaitaci = "missile_kamaitaci";

		/// <summary> ターゲットサイトの表示 </summary>
		public const string SceTarget = "sce_target";
		/// <summary> 物理攻撃時の初期エフェクトディスプレイオブジェクト </summary>
		public const string AtkPhy = "atk_phy";
		/// <summary> 闇属性の死亡時にでるエフェクト </summary>
		public const string Ded_Dark = "ded_dark";

		/// <summary> 鉄球の落下 </summary>
		public const string IronBall = "iron_ball";

		/// <summary> 毒ガスルーム </summary>
		public const string PoisonFog = "poison_fog";
		/// <summary> 睡眠ガスルーム </summary>
		public const string SleepFog = "sleep_fog";
		/// <summary> 魔炎ルーム </summary>
		public const string BlackFog = "black_fog";

		/// <summary>
		/// 矢1
		/// </summary>
		public const string Arrow1 = "arrow1";
		/// <summary>
		/// 矢2
		/// </summary>
		public const string Arrow2 = "arrow2";
		/// <summary>
		/// 矢3
		/// </summary>
		public const string Arrow3 = "arrow3";
		/// <summary>
		/// 矢4
		/// </summary>
		public const string Arrow4 = "arrow4";

		/// <summary>
		/// 突き上げる棘
		/// </summary>
		public const string FloorNeedle = "floor_needle";

		//基礎ステイタス強化対応のサイン
		public const string AuraRed = "aura_red";
		public const string AuraBlue = "aura_blue";
		public const string AuraGreen = "aura_green";
		public const string AuraYellow = "aura_yellow";
		public const string AuraWhite = "aura_white";
		public const string AuraBlack = "aura_black";

		public const string WeaponRed = "weapon_red";
		public const string WeaponBlue = "weapon_blue";
		public const string WeaponYellow = "weapon_yellow";
		public const string WeaponGreen = "weapon_green";
		public const string WeaponPurple = "weapon_purple";
		public const string WeaponWhite = "weapon_white";
		public const string WeaponBlack = "weapon_black";
		public const string WeaponGold = "weapon_gold";

		public const string Mat1 = "mat1";
		public const string Mat2 = "mat2";
		public const string Mat3 = "mat3";
		public const string Mat4 = "mat4";

		//宝箱
		public const string Mineral = "mineral";

		// 重要アイテム取得時
		public const string ImportantGet = "important_get";

		#endregion

		/// <summary>
		/// Kind of effect placement, stored as an enum separately from the string effect names.
		/// </summary>
		public enum Types
		{
			None = 0,
			Move = 1,
			Line = 2,
			Point = 3,
			DisplayObject = 4
		}
	}
}
