/*
 * Configures the shared LGameObjectPool for the game. The base receives the two root transforms
 * that CreatePool builds, and the constructor then registers a Resources path for each pooled Type
 * with a trailing 0 or 1. The three UI entries and the two hit effects pass 1, and every other
 * entry passes 0. None and Effect_SkillMuzzle are never registered.
 */
using System;

using UnityEngine;

using IxriVo;
using IxriVo.Unity;

namespace GunStrider
{
	public class GunObjectPool : LGameObjectPool
	{
		public GunObjectPool()
			: base(CreatePool())
		{
			SetPrefab(Type.UI_HpGauge, "NGUI/HpGauge", 1);
			SetPrefab(Type.UI_HpGaugeUnit, "NGUI/HpGaugeUnit", 1);
			SetPrefab(Type.UI_ShootTimer, "NGUI/ShootTimer", 1);
			
			SetPrefab(Type.Enemy_Speed, "Enemy/Enemy_Speed", 0);
			SetPrefab(Type.Enemy_Balance, "Enemy/Enemy_Balance", 0);
			SetPrefab(Type.Enemy_Tanker, "Enemy/Enemy_Tanker", 0);
			SetPrefab(Type.Enemy_DestroyedPart, "Enemy/DestroyedPart", 0);
			
			SetPrefab(Type.Civilian_Easy, "Civilian/NPC_Male", 0);
			SetPrefab(Type.Civilian_Normal, "Civilian/NPC_Female", 0);
			SetPrefab(Type.Civilian_Hard, "Civilian/NPC_Child", 0);

			SetPrefab(Type.Effect_Muzzle, "Effect/FXMuzzle", 0);
			SetPrefab(Type.Effect_SkillBullet1, "Effect/FXMuzzle_SkillBullet1", 0);
			SetPrefab(Type.Effect_SkillBullet2, "Effect/FXMuzzle_SkillBullet2", 0);
			SetPrefab(Type.Effect_SkillBullet3, "Effect/FXMuzzle_SkillBullet3", 0);
			SetPrefab(Type.Effect_SkillBullet4, "Effect/FXMuzzle_SkillBullet4", 0);
			
			SetPrefab(Type.Effect_Cover, "Effect/FXCover", 0);
			SetPrefab(Type.Effect_HitEffect, "Effect/FXHitEffect", 1);
			SetPrefab(Type.Effect_HitEffectByEnemy, "Effect/FXHitEffect_Enemy", 1);
			
			SetPrefab(Type.BulletShell, "Gun/BulletShell", 0);
		}

		/// <summary>
		/// Builds two roots: a scene-level GameObjectPool and a UIObjectPool nested under the
		/// object named NGUI. They are returned in that order.
		/// </summary>
		private static Transform[] CreatePool()
		{
			var scenePool = new GameObject("GameObjectPool").transform;
			var uiPool = new GameObject("UIObjectPool").transform;
			// GameObject.Find returns null when no object named NGUI exists, and GetComponent on
			// that null would then throw.
			var uiParent = GameObject.Find("NGUI").GetComponent<Transform>();
			// worldPositionStays is false, so the UI pool takes its transform relative to NGUI.
			uiPool.SetParent(uiParent, false);
			return new [] { scenePool, uiPool };
		}
		
		/// <summary>
		/// The values are implicit, starting with None at 0, so inserting a member renumbers every
		/// member after it.
		/// </summary>
		public enum Type
		{
			None,
			UI_HpGauge,
			UI_HpGaugeUnit,
			UI_ShootTimer,
			Enemy_Speed,
			Enemy_Balance,
			Enemy_Tanker,
			Enemy_DestroyedPart,
			Civilian_Easy,
			Civilian_Normal,
			Civilian_Hard,
			Effect_Muzzle,					// Gun
			Effect_SkillMuzzle,				// Gun
			Effect_SkillBullet1,			// Gun
			Effect_SkillBullet2,			// Gun
			Effect_SkillBullet3,			// Gun
			Effect_SkillBullet4,			// Gun
			Effect_Cover,
			Effect_HitEffect,				// Bullet
			Effect_HitEffectByEnemy,		// Bullet
			BulletShell,					// Gun
		}
	}
}
