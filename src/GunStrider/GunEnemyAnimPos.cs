/*
 * Drives an enemy's animation clip and world position from the time left before it shoots. Update
 * turns the remaining time into elapsed time since the attack countdown began, then asks the
 * current AnimBase entry for a successor, a clip name, a clip rate and a position. A fresh enemy
 * first slides in from its outside spawn point and then hands over to a per-type entry. Replay,
 * Shot and Death instead install a SimpleAnim that holds one clip and a fixed position. Play
 * restarts a clip only when its name changes, so ResetAnim is needed to force a restart of the
 * same clip.
 */
using UnityEngine;
using IxriVo;
using IxriVo.Unity;

namespace GunStrider
{
	public class GunEnemyAnimPos
	{
		private GunEnemy mEnemy;
		private Transform mTm;
		private float mTotalTime;
		private Animation mAnim;
		private AnimationState mState;
		private string mName;
		private Vector3 mInitPos;
		private AnimBase mAnimEntry;

		/// <summary>
		/// With replay the enemy is placed at initPos at once; otherwise it starts the slide from
		/// its spawn point.
		/// </summary>
		public GunEnemyAnimPos(GunEnemy enemy, bool replay, Vector3 initPos)
		{
			this.mEnemy = enemy;
			this.mTm = enemy.transform;
			this.mTotalTime = enemy.TotalAtackTime;
			this.mAnim = enemy.GetComponentInChildren<Animation>();
			this.mAnim.enabled = true;
			this.mInitPos = initPos;
			var tanker = enemy.Data.type == EnemyType.Tanker;
			if (replay)
			{
				this.mTm.position = this.mInitPos;
				this.mAnimEntry = new SimpleAnim(this, tanker ? "start" : "ready_1");
			}
			else
			{
				this.mAnimEntry = new SlidingAnim(this);
				// Elapsed is zero here, so the enemy is put at the slide start point and the
				// "start" clip begins before the first frame.
				this.Update(this.mTotalTime);
			}
		}

		public void Update(float timeToShoot)
		{
			if (this.mAnimEntry == null)
			{
				return;
			}
			// For example, a total of 3 with 1 second left to shoot gives an elapsed time of 2.
			var elapsed = this.mTotalTime - timeToShoot;

			// The old entry is cleared before being replaced, which lets a tanker entry switch its
			// trail off.
			var nextEntry = this.mAnimEntry.GetNextAnimEntry(elapsed);
			if (nextEntry != null)
			{
				this.mAnimEntry.Clear();
				this.mAnimEntry = nextEntry;
			}

			// GetAnimName runs before GetAnimRate because TankerAnim computes its rate inside
			// GetAnimName.
			var animName = this.mAnimEntry.GetAnimName(elapsed);
			if (animName.IsValid())
			{
				this.Play(animName, this.mAnimEntry.GetAnimRate());
			}

			this.mTm.position = this.mAnimEntry.GetPos(elapsed);
		}

		private void Play(string name, float animRate)
		{
			// Repeated calls with the same name leave the running state untouched, so calling Play
			// every Update does not rewind the clip.
			if (name != mName)
			{
				this.mName = name;

				this.mState = mAnim[name];
				this.mState.speed = mEnemy.TimeRate * animRate;
				// A negative speed plays the clip backwards, so it has to start from its end.
				this.mState.normalizedTime = this.mState.speed >= 0f ? 0f : 1f;
				this.mState.weight = 1f;
				this.mState.enabled = true;
				this.mAnim.Play(this.mState.name);
			}
		}

		/// <summary>
		/// Shot replaces whatever entry is running, including a slide that has not finished.
		/// </summary>
		public void Shot()
		{
			if (this.mAnimEntry != null)
				this.mAnimEntry.Clear();
			this.mAnimEntry = new SimpleAnim(this, "shot");
		}

		public void Death()
		{
			if (this.mAnimEntry != null)
				this.mAnimEntry.Clear();
			this.mAnimEntry = new SimpleAnim(this, "dead");
		}

		/// <summary>
		/// Reapplies the enemy's time rate to the running clip, using rate 1 when no entry is set.
		/// </summary>
		public void UpdateTimeRate()
		{
			if (this.mState != null)
			{
				this.mState.speed = mEnemy.TimeRate * (this.mAnimEntry == null ? 1f : this.mAnimEntry.GetAnimRate());
			}
		}

		public void SetEnable(bool enable)
		{
			if (this.mState != null)
			{
				this.mState.weight = 1f;
				this.mState.enabled = enable;
			}
		}

		/// <summary>
		/// Forgetting the name makes the next Play restart the clip even when the name is the same.
		/// </summary>
		public void ResetAnim()
		{
			this.mName = null;
		}

        public bool IsSliding
        {
            get
            {
                return this.mAnimEntry != null && this.mAnimEntry is SlidingAnim;
            }
        }

		/// <summary>
		/// After Clear, Update returns immediately until a new entry is installed by Shot or Death.
		/// </summary>
		public void Clear()
		{
			if (this.mAnimEntry != null)
			{
				this.mAnimEntry.Clear();
				this.mAnimEntry = null;
			}
			this.mAnim.enabled = false;
		}

		/// <summary>
		/// The defaults are no clip, standing at mInitPos, rate 1 and no successor, so this entry
		/// never ends by itself.
		/// </summary>
		private class AnimBase
		{
			public GunEnemyAnimPos mParent;

			public AnimBase(GunEnemyAnimPos parent)
			{
				this.mParent = parent;
			}

			public virtual string GetAnimName(float elapsed)
			{
				return null;
			}

			public virtual Vector3 GetPos(float elapsed)
			{
				return this.mParent.mInitPos;
			}

			public virtual float GetAnimRate()
			{
				return 1f;
			}

			public virtual AnimBase GetNextAnimEntry(float elapsed)
			{
				return null;
			}

			public virtual void Clear()
			{
			}
		}

		/// <summary>
		/// Keeps the enemy at the position it had when the entry was created and plays one clip for
		/// as long as the entry stays installed.
		/// </summary>
		private class SimpleAnim : AnimBase
		{
			private string mAnimName;
			private Vector3 mPos;

			public SimpleAnim(GunEnemyAnimPos parent, string animName) : base(parent)
			{
				this.mAnimName = animName;
				this.mPos = parent.mEnemy.Position;
				// The clip starts immediately, so Shot and Death take effect without waiting for
				// the next Update.
				parent.Play(animName, this.GetAnimRate());
			}

			public override string GetAnimName(float elapsed)
			{
				return this.mAnimName;
			}

			public override Vector3 GetPos(float elapsed)
			{
				return this.mPos;
			}
		}

		/// <summary>
		/// Moves the enemy from its spawn outside point to mInitPos at 12 units per second; for
		/// example, a distance of 24 takes 2 seconds.
		/// </summary>
		private class SlidingAnim : AnimBase
		{
			private const float SlidingSpeed = 12f;

			private Vector3 mStartPos;
			private float mDuration;

			public SlidingAnim(GunEnemyAnimPos parent) : base(parent)
			{
				this.mStartPos = GunSceneData.OutsidePoint[parent.mEnemy.SpawnIndex];
				this.mDuration = Vector3.Distance(this.mStartPos, parent.mInitPos) / SlidingSpeed;
			}

			public override string GetAnimName(float elapsed)
			{
				return "start";
			}

			public override Vector3 GetPos(float elapsed)
			{
				var rate = LMath.Saturate(elapsed / this.mDuration);
				return Vector3.Lerp(this.mStartPos, this.mParent.mInitPos, rate);
			}

			/// <summary>
			/// Once the slide time has passed, the enemy is snapped to the end point, the guide is
			/// told it spawned, and the next entry is chosen by type. Types not listed return null,
			/// so the slide entry stays in place.
			/// </summary>
			public override AnimBase GetNextAnimEntry(float elapsed)
			{
				if (elapsed > this.mDuration)
				{
					var enemy = mParent.mEnemy;
					this.mParent.mTm.position = this.GetPos(elapsed);
					Gun.UserGuide.OnSpawn(enemy);
					switch (enemy.Data.type)
					{
					case EnemyType.Speed:
						return new SpeedAnim(this.mParent);
					case EnemyType.Tanker:
						return new TankerAnim(this.mParent);
					case EnemyType.Balance:
						return new SpeedAnim(this.mParent);
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Keeps the enemy at mInitPos and steps through three ready clips. With a total of 3,
		/// ready_2 begins after about 0.89 and ready_3 after about 1.78.
		/// </summary>
		private class SpeedAnim : AnimBase
		{
			public SpeedAnim(GunEnemyAnimPos parent) : base(parent) {}

			public override string GetAnimName(float elapsed)
			{
				if (elapsed > this.mParent.mTotalTime * 0.66f - 0.2f)
				{
					return "ready_3";
				}
				else if (elapsed > this.mParent.mTotalTime * 0.33f - 0.1f)
				{
					return "ready_2";
				}
				return "ready_1";
			}

			public override Vector3 GetPos(float elapsed)
			{
				return this.mParent.mInitPos;
			}
		}

		/// <summary>
		/// Walks the tanker toward the player for all but the last 0.5 of the countdown, then plays
		/// the shot clip with its trail shown.
		/// </summary>
		private class TankerAnim : AnimBase
		{
			private const float TankerShotPreMotion = 0.5f;
			private const float TankerApproachDist = 1f;
			private const float WalkBaseSpeed = 0.9f;

			private Vector3 mStartPos;
			private Vector3 mDestPos;
			private float mWalkDuration;
			private float mAnimRate;
			private GameObject mTrail;

			public TankerAnim(GunEnemyAnimPos parent) : base(parent)
			{
				var playerPos = GunSceneData.PlayerPos;
				this.mStartPos = parent.mInitPos;
				// The tanker stops 1 unit short of the player along the line it came in on.
				this.mDestPos = playerPos + (parent.mInitPos - playerPos).normalized * TankerApproachDist;
				this.mWalkDuration = parent.mTotalTime - TankerShotPreMotion;
				var trailComp = parent.mEnemy.GetComponentInChildren<GunTrailEffect>(true);
				this.mTrail = trailComp == null ? null : trailComp.gameObject;
				if (this.mTrail != null)
				{
					this.mTrail.SetActive(false);
				}
			}

			public override string GetAnimName(float elapsed)
			{
				if (elapsed < mWalkDuration)
				{
					// The walk clip speeds up with walking speed. For example, a 4-unit walk over
					// 2.5 gives 0.9 × 4 / 2.5 = 1.44. The 0.1 floor keeps the divisor positive.
					this.mAnimRate = WalkBaseSpeed * Vector3.Distance(this.mStartPos, this.mDestPos) / LMath.Max(this.mWalkDuration, 0.1f);
					return "ready_1";
				}
				if (this.mTrail != null)
				{
					this.mTrail.SetActive(true);
				}
				// If the whole countdown is shorter than 0.5, the shot clip is sped up to fit. A
				// total of 0.25 gives a rate of 2.
				this.mAnimRate = TankerShotPreMotion / LMath.Min(TankerShotPreMotion, this.mParent.mTotalTime);
				return "shot";
			}

			public override Vector3 GetPos(float elapsed)
			{
				// When the total is 0.5 or less the walk duration is not positive, so the tanker
				// stands at its destination.
				var rate = this.mWalkDuration > 0f ? LMath.Saturate(elapsed / this.mWalkDuration) : 1f;
				return Vector3.Lerp(this.mStartPos, this.mDestPos, rate);
			}

			public override float GetAnimRate()
			{
				return this.mAnimRate;
			}

			/// <summary>
			/// Hides the trail so it does not stay visible after a shot or death replaces this
			/// entry.
			/// </summary>
			public override void Clear()
			{
				if (this.mTrail != null)
				{
					this.mTrail.SetActive(false);
				}
			}
		}
	}
}
