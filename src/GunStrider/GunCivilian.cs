/*
 * Runs a pooled civilian. Acquire takes an instance from the pool matching its data id and stores
 * the data, then Init places it at its spawn point and plays the spawn sound and idle clip. Tick
 * counts the data's despawn time down and hands the civilian to the spawner when it runs out; any
 * damage instead starts a death coroutine that ends in Release and removal from the spawn list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using IxriVo;
using IxriVo.Unity;

namespace GunStrider
{
	public class GunCivilian : GunNpcBase
	{
		public GunAudioAsset SpawnSound;
		public GunAudioAsset DeathSound;
		
		public GunGameData.NpcDataT Data { get { return mCivilianData; } }
		public override Vector3 Position { get { return mTm.position; } }
		
		GunGameData.NpcDataT mCivilianData;
		Animation mAnim;
		AnimationState mAnimState;
		Transform mTm;
		LSphereBounds mSphereBounds;
		BoxCollider mTouchBox;
		
		float mTimeRate;
		float mDespawnTime;
		bool mFinished;
		
		public static GunCivilian Acquire(GunGameData.NpcDataT civilianData)
		{
			var civilianObj = Gun.ObjectPool.Acquire(GetCivilianPoolType(civilianData));
			var civilian = civilianObj.GetComponent<GunCivilian>();
			civilian.mCivilianData = civilianData;
			return civilian;
		}

		static GunObjectPool.Type GetCivilianPoolType(GunGameData.NpcDataT civilianData)
		{
			switch (civilianData.id)
			{
			case "NPC_Man":
				return GunObjectPool.Type.Civilian_Easy;
				
			case "NPC_Girl":
				return GunObjectPool.Type.Civilian_Normal;
				
			case "NPC_Child":
				return GunObjectPool.Type.Civilian_Hard;
			}
			// Ids other than the three listed fall back to the Civilian_Easy pool.
			return GunObjectPool.Type.Civilian_Easy;
		}
		
		public void Init()
		{
			mDespawnTime = mCivilianData.despawnTime;
			mTm = transform;
			mTouchBox = gameObject.GetComponentInChildren<BoxCollider>();
			mSphereBounds = gameObject.GetComponentInChildren<LSphereBounds>();
			mAnim = gameObject.GetComponentInChildren<Animation>();

			mTimeRate = 1.0f;
			// SpawnIndex must be set before Init, since it indexes the scene's spawn points.
			InitTransform(SpawnIndex);
			if (this.SpawnSound != null)
			{
				SpawnSound.PlayAt(mTm, 1);
			}
			PlayAnim("idle");
		}
		
		void InitTransform(int spawnIndex)
		{
			mTm.SetParent(GunSceneData.NpcContainer, false);
			
			var pos = GunSceneData.SpawnPoint[spawnIndex];
			
			/* always looks at backward (beacause of missing axis) */
			mTm.rotation = Quaternion.Euler(0,-180,0);
			
			mTm.position = pos;
		}
		
		void PlayAnim(string animName)
		{
			AnimationState anim = mAnim[animName];
			if (anim != null)
			{
				mAnimState = anim;
				mAnimState.weight = 1;
				// The stored time rate is applied to every newly played clip, so a rate set
				// earlier still holds after a clip change.
				mAnimState.speed = mTimeRate;
				
				mAnim.Play(mAnimState.name);
			}
		}

		public override bool CheckTouch(Ray ray, bool exact)
		{
			if (mFinished)
			{
				return false;
			}

			// Exact tests use the sphere bounds, otherwise the box collider is raycast up to 1000
			// units; a missing component means no touch.
			if (exact)
			{
                if (mSphereBounds != null)
                {
                    return mSphereBounds.Intersect(ray);
                }
			}
			else
			{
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
			mTm = null;
			mFinished = false;
			mTouchBox = null;
			mAnim = null;
			mAnimState = null;
			mTimeRate = 1.0f;
			
			Gun.ObjectPool.Release(gameObject);
		}
		
		public override void Tick(float deltaTime)
		{
			if (mFinished)
			{
				return;
			}

			mDespawnTime -= deltaTime;

			if (mDespawnTime <= 0)
			{
				OnSaved(false);
				return;
			}
		}
		
		public override void SetTimeRate(float timeRate)
		{
			mTimeRate = timeRate;
			if (mAnimState != null)
			{
				mAnimState.speed = timeRate;
			}
		}
		
		public override void SetPause(bool paused)
		{
			if (mAnimState != null)
			{
				mAnimState.weight = 1;
				mAnimState.enabled = !paused;
			}
		}
		
		public override void SetActive(bool active)
		{
			gameObject.SetActive(active);
		}
		
		public bool OnDamage(int atk, bool exemptibleShot)
		{
			if (mFinished)
			{
				return false;
			}
			
			// Any positive attack kills; zero or a negative value is ignored and returns false.
			bool killed = atk > 0;
			if (killed)
			{
				StartCoroutine(Death(exemptibleShot));
			}
			return killed;
		}

		IEnumerator Death(bool exemptibleShot)
		{
			// Death waits one frame before marking the civilian finished, so Tick and CheckTouch
			// still treat it as alive during that frame.
			yield return null;
			
			mFinished = true;
			
			// The corpse turns to face the player position before the dead clip plays.
			mTm.rotation = Quaternion.LookRotation(GunSceneData.PlayerPos - mTm.position, Vector3.up);

			float fadeOut = 3.0f;
			if (!exemptibleShot)
			{
				DeathSound.PlayAt(mTm, 1);	
			}
			PlayAnim("dead");
			GunAudioAsset.Play("UI/Sound_UI_ETC_NPCKillWarning");

			yield return new WaitForSeconds(fadeOut);
			
			// After the 3 second wait the instance goes back to the pool, and only then is it
			// removed from the stage's spawn list.
			Release();
			Gun.Stage.SpawnList.SetDespawn(this);
		}

		public void OnSaved(bool byBulletTime)
		{
			Gun.Stage.Spawner.Despawn(this);
		}
	}
}
