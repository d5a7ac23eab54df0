/*
 * Runs a pooled enemy from spawn to despawn. Acquire picks a pool by enemy type and stores the
 * data; Init, or InitReplay for a frozen replay copy, sets HP, attack interval, pose, materials,
 * breakable parts and an HP gauge. Tick counts the shot timer down at the current time rate and
 * fires at zero, while OnDamage lowers HP, drives part breakage and starts the despawn on death.
 * StartDespawn fades the meshes out and finally calls Release, which returns the gauge and the
 * enemy to their pools.
 */
using UnityEngine;
using System.Collections.Generic;
using IxriVo;
using IxriVo.Unity;

namespace GunStrider
{
	public class GunEnemy : GunNpcBase
	{
		private enum DespawnType
		{
			Pre,
			Post,
			No,
		}
		
		public GameObject[] NormalParts;
		public GameObject[] HardParts;
		
		public GunAudioAsset ShotSound;
		public GunAudioAsset FinishShotSound;
		public GunAudioAsset AppearSound;
		public GunAudioAsset HitSound;
		public GunAudioAsset DeathSound;
		
		public Transform MuzzleBase;
		public Vector3 MuzzleOffset;
		public Vector3 MuzzleRotation;
		
		GunEnemyDestroyedPart.PartsList mParts;
		GunEnemyAnimPos mAnimPos;
		
		GunMeshHelper mMeshes;
		
		GunGameData.EnemyDataT mEnemyData;

		GunHudUI.AttachedUI mHpGaugeUI;
		GunHpGauge mHpGauge;
		
		LSphereBounds mSphereBounds;

		float mTimeToShoot; // count down from mAdjustedAtkSpeed
		float mTimeRate;
		float mAdjustedAtkSpeed;
		int mCurrentHp;
		Vector3 mInitialPos;
		
		List<float> mPartDestoryHp;
		
		Transform mTm;
		BoxCollider mTouchBox;
		
		bool mFinished;
		
		public GunEnemyAnimPos AnimPos { get { return mAnimPos; } }
		public GunGameData.EnemyDataT Data { get { return mEnemyData; } }
		public float TimeRate { get { return mTimeRate; } }
		public float TotalAtackTime { get { return mAdjustedAtkSpeed; } }
		public bool Finished { get { return mFinished; } }
		public override Vector3 Position { get { return mTm.position; } }
		public Vector3 InitialPosition { get { return mInitialPos; } }
		
		public static GunEnemy Acquire(GunGameData.EnemyDataT enemyData)
		{
			var enemyObj = Gun.ObjectPool.Acquire(GetEnemyPoolType(enemyData.type));
			var enemy = enemyObj.GetComponent<GunEnemy>();
			enemy.mEnemyData = enemyData;
			return enemy;
		}

		static GunObjectPool.Type GetEnemyPoolType(EnemyType enemyType)
		{
			switch (enemyType) // enemy type
			{
				case EnemyType.Speed:
					return GunObjectPool.Type.Enemy_Speed;
				case EnemyType.Balance:
					return GunObjectPool.Type.Enemy_Balance;
				case EnemyType.Tanker:
					return GunObjectPool.Type.Enemy_Tanker;
			}
			// Any other enemy type has no pool and throws.
			throw new System.Exception();
		}
		
		public void Clear() /* override */
		{
			// Release does not touch the animation helper, so Clear clears it separately.
			Release();
			if (mAnimPos != null)
			{
				mAnimPos.Clear();
			}
		}
		
		public void Init(float atkSpeedAdd)
		{
			mCurrentHp = mEnemyData.hp;
			// The interval never drops below 0.1: atkSpeed 1.5 with an add of -2 gives 0.1 instead
			// of -0.5.
			mAdjustedAtkSpeed = LMath.Max(0.1f, mEnemyData.atkSpeed + atkSpeedAdd);
			mTimeToShoot = mAdjustedAtkSpeed;
			mTimeRate = 1.0f;
			mFinished = false;
			
			var obj = gameObject;
			mTm = obj.transform;
			mTouchBox = obj.GetComponentInChildren<BoxCollider>();
			mSphereBounds = obj.GetComponentInChildren<LSphereBounds>();
			InitAnimAndPos(GunSceneData.SpawnPoint[SpawnIndex], false);
			InitColor(true);
			InitParts();
			InitHpGauge();
			UpdateUIPos();

			if (this.AppearSound != null)
			{
				AppearSound.PlayAt(mTm, 1);
			}
		}
		
		public void InitReplay(Vector3 pos)
		{
			mCurrentHp = mEnemyData.hp;
			mAdjustedAtkSpeed = 1;
			// Replay copies are frozen and marked finished, so Tick does nothing and no HP gauge
			// is created.
			mTimeRate = 0;
			mFinished = true;
			var obj = gameObject;
            mTm = obj.transform;
			InitAnimAndPos(pos, true);
			InitColor(false);
			InitParts();
		}
		
		void InitAnimAndPos(Vector3 pos, bool replay)
		{
			mInitialPos = pos;
			/* looks at player */
			mTm.rotation = Quaternion.LookRotation(GunSceneData.PlayerPos - pos, Vector3.up);
			mTm.SetParent(GunSceneData.NpcContainer, false);
			
			mAnimPos = new GunEnemyAnimPos(this, replay, pos);
		}
		
		void InitColor(bool fadeIn)
		{
			if (mMeshes == null)
			{
				mMeshes = new GunMeshHelper(gameObject);
			}
			
			mMeshes.UseOriginalMaterials();
		}
		
		void InitParts()
		{
			switch (mEnemyData.difficulty)
			{
				// Easy hides both part sets and builds no parts list, so damage breaks nothing;
				// Normal hides the hard parts and tracks the normal ones; Hard tracks the hard
				// parts without hiding the normal ones.
				case StageDifficulty.Easy:
					GunEnemyDestroyedPart.PartsList.Hide(NormalParts);
					GunEnemyDestroyedPart.PartsList.Hide(HardParts);
					break;
				case StageDifficulty.Normal:
					GunEnemyDestroyedPart.PartsList.Hide(HardParts);
					mParts = new GunEnemyDestroyedPart.PartsList(this, NormalParts);
					break;
				case StageDifficulty.Hard:
					mParts = new GunEnemyDestroyedPart.PartsList(this, HardParts);
					break;
			}
		}
		
		void InitHpGauge()
		{	
			var hpGaugeObj = Gun.ObjectPool.Acquire(GunObjectPool.Type.UI_HpGauge);
			var hpGaugeTm = hpGaugeObj.transform;
			
			mHpGaugeUI = Gun.Stage.Hud.AddAttachedUI(hpGaugeTm, mTm, new Vector3(0, 0, 0));
			
			mHpGauge = hpGaugeObj.GetComponent<GunHpGauge>();
			mHpGauge.SetMaxHp(mEnemyData.hp, (int)Gun.PlayerStat.atk);
		}
		
		public override bool CheckTouch(Ray ray, bool exact)
		{
			if (exact)
			{
                if (mSphereBounds != null)
                {
                    return mSphereBounds.Intersect(ray);
                }
			}
			else // aabb
			{
				// StartDespawn nulls the touch box, so after death only the exact sphere test can
				// still hit.
				if (mTouchBox != null)
				{
					RaycastHit hit;
					return mTouchBox.Raycast(ray, out hit, 1000);
				}
			}
			return false;
		}
		
		public override void Release()
		{
			ClearAttachedUI();
			mHpGauge = null;
			
			mEnemyData = null;
			mTimeToShoot = 0;
			mAdjustedAtkSpeed = 0;
			mTimeRate = 1.0f;
			mCurrentHp = 0;
			mPartDestoryHp = null;
			mParts = null;
			
			mTm = null;
			mFinished = false;
			
			Gun.ObjectPool.Release(gameObject);
		}
		
		public override void Tick(float deltaTime)
		{
			if (mFinished)
			{
				return;
			}

			// The timer runs in scaled time: at time rate 0.5 a 2 second interval takes 4 real
			// seconds, and rate 0 stops it.
			mTimeToShoot -= deltaTime * mTimeRate;
			
			if (mTimeToShoot <= 0) // attack
			{
				// The timer is left at or below zero until ResetShootTimer restores the full
				// interval, and the pose and gauge are not updated on the firing frame.
				OnFire();
				// time to shoot is assigned in next frame (for present adjusted time)
				return;
			}
			else
			{
				if (mTimeToShoot > mAdjustedAtkSpeed)
				{
					// Caps the countdown at the interval in case it was set higher.
					mTimeToShoot = mAdjustedAtkSpeed;
				}
			}

			mAnimPos.Update(mTimeToShoot);

			UpdateUIPos();
		}
		
		void UpdateUIPos()
		{
			if (mHpGaugeUI != null)
			{
				mHpGaugeUI.UpdatePos();
			}
		}
		
		public override void SetTimeRate(float timeRate)
		{
			mTimeRate = timeRate;
			mAnimPos.UpdateTimeRate();
		}
		
		public override void SetPause(bool paused)
		{
			mAnimPos.SetEnable(!paused);
		}
		
		public override void SetActive(bool active)
		{
			gameObject.SetActive(active);
			
			if (mHpGaugeUI != null)
			{
				mHpGaugeUI.gameObject.SetActive(active);
			}
			
			mAnimPos.SetEnable(active);
		}

		public void ResetShootTimer()
		{
			mTimeToShoot = mAdjustedAtkSpeed;
			
			mAnimPos.ResetAnim();
		}
		
		void OnFire()
		{
			var se = this.ShotSound;

			mAnimPos.Shot();
			PlayMuzzleEffect();
			
			// Stage.OnEnemyFire decides the outcome: true keeps the enemy, drops its gauge and
			// plays the finish sound; false makes it fade away at once without blinking.
			var damaged = Gun.Stage.OnEnemyFire(this);
			if (damaged)
			{
				ClearAttachedUI();
				se = this.FinishShotSound;
			}
			else
			{	
				StartDespawn(false);
			}

			if (se != null)
			{
				se.PlayAt(mTm, 1);
			}
		}
		
		public bool OnDamage(int atk)
		{
			if (mFinished)
			{
				return false; // enemy is just destroying
			}
			
			// HP is clamped at zero; at 100 max HP an attack of 30 leaves 70, and the parts
			// receive ratio 0.7.
			mCurrentHp -= atk;
			if (mCurrentHp < 0)
			{
				mCurrentHp = 0;
			}
			
			if (mHpGauge != null)
			{
				mHpGauge.SetHp(mCurrentHp, (int)Gun.PlayerStat.atk);
			}
			
			if (mParts != null)
			{
				mParts.OnDamage((float)mCurrentHp / mEnemyData.hp);
			}
			
			if (this.HitSound != null)
			{
				HitSound.PlayAt(mTm, 1);
			}
			
			bool death = mCurrentHp == 0;
			if (death)
			{
				// During bullet time the enemy fades for 0.2 s and leaves the spawn list only
				// after Release; otherwise it blinks out over 1 s and leaves the spawn list
				// immediately.
				if (Gun.Stage.BulletTime.IsBulleting)
				{
					StartDespawn(false, DespawnType.Post, 0.2f);
				}
				else // wave does not call this, only forbidden command does.
				{
					Gun.UserGuide.OnKillEnemy(this, false);
					// A time rate of 0 marks a replay copy; it is set back to 1 before the death
					// animation.
					if (mTimeRate == 0) // replay
					{
						SetTimeRate(1.0f);
					}
					
					mAnimPos.Death();
					StartDespawn(true);
				}
				if (this.DeathSound != null)
				{
					DeathSound.PlayAt(mTm, 1);
				}
			}
			
			return death;
		}
		
		public void DeathOnStageClear()
		{
			/* all enemies should disappear on stage clear, 
			 * sometimes bullet already released, to deactivate it is natural. */
			mCurrentHp = 0;
			mAnimPos.Death();
			StartDespawn(false);
		}

		public void DespawnOnBulletReplay(bool despawnAfterShot)
		{
			if (despawnAfterShot)
			{	
				// Enemies shot on replay return to the pool at once; the others play death, fade
				// for 0.2 s and never notify the spawn list.
				Release();
			}
			else
			{
				SetTimeRate(1.0f);
				mAnimPos.Death();
				StartDespawn(false, DespawnType.No, 0.2f);
			}
		}


		void StartDespawn(bool blink, DespawnType despawnType = DespawnType.Pre, float fadeOut = 1)
		{
			mFinished = true;
			mTouchBox = null;
			
			ClearAttachedUI();
			
			if (despawnType == DespawnType.Pre)
			{
				Gun.Stage.SpawnList.SetDespawn(this);
			}
			
			// Meshes switch to transparent materials so SetAlpha can fade them; blink uses the
			// DespawnAlpha curve, otherwise alpha falls linearly from 1 to 0.
			mMeshes.UseTransparentMaterials();
			IxriVo.LExtenstion.FloatLerp(this, 0, 1, fadeOut,
				(float f) =>
				{
					float alpha = blink ? Gun.Assets.DespawnAlpha.Evaluate(f) : (1-f);
					mMeshes.SetAlpha(alpha);
				},
				() =>
				{
					// Release runs before the Post spawn-list notice and the user guide call, so
					// both receive an instance whose data is already cleared.
					Release();
					
					if (despawnType == DespawnType.Post)
					{
						Gun.Stage.SpawnList.SetDespawn(this);
					}
					Gun.UserGuide.OnKillEnemy(this, true);
				});
		}
		
		void ClearAttachedUI()
		{
			if (mHpGauge != null)
			{
				mHpGauge.Release();
				// The gauge is released and pooled once; later calls find it null and do nothing.
				Gun.ObjectPool.Release(mHpGauge.gameObject);
				mHpGauge = null;
			}
		}
		
		void PlayMuzzleEffect()
		{
			Transform tm = MuzzleBase;
			if (tm == null)
			{
				return;
			}
			var muzzleObj = Gun.ObjectPool.Acquire(GunObjectPool.Type.Effect_Muzzle);
			muzzleObj.SetTransient();

			var muzzleTm = muzzleObj.transform;
			muzzleTm.rotation = tm.rotation * Quaternion.Euler(this.MuzzleRotation);
			// The muzzle effect takes MuzzleBase's rotation plus MuzzleRotation and sits at
			// MuzzleOffset in MuzzleBase's local space; it is stopped and pooled again after 0.5
			// s.
			muzzleTm.position = tm.TransformPoint(this.MuzzleOffset);

			var particle = muzzleObj.GetComponent<ParticleSystem>();
			particle.ForceStart();
			this.DelayedCall(0.5f, ()=>
			{
				particle.Stop(true);
				Gun.ObjectPool.Release(muzzleObj);
			});
		}
	}
}
