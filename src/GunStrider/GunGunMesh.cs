/*
 * A gun model, hung on a player or shown in the lobby, that plays a muzzle flash and ejects a
 * shell after a queued delay. EnqueMuzzleEffect arms the delay, and Update counts it down scaled
 * by mTimeRate. When the delay runs out, Update fires the flash and the shell, and both take
 * pooled objects and release them when done. SetTimeRate sets the countdown and shell speed, and
 * separately the particle playback speed.
 */
using UnityEngine;
using IxriVo;

namespace GunStrider
{
	public class GunGunMesh : MonoBehaviour
	{
		private GunPlayer mOwner;
		private Transform mTm;
		public GunAudioAsset ShotSound;
		public Texture2D Icon;
		public GameObject MuzzleEffect;
		public Vector3 MuzzleOffset;
		private float mMuzzleDelay;
		private GameObject mPrevMuzzleObj;
		private GunMeshHelper mMeshes;
		private float mTimeRate = 1f;
		private float mMuzzleRate = 1f;

		/// <summary>
		/// The prefab is loaded from the "Gun/" folder and must carry a GunGunMesh; owner may be
		/// null, for example in the lobby.
		/// </summary>
		public static GunGunMesh Create(string assetName, GunPlayer owner = null)
		{
			var gun = LUtil.Instantiate("Gun/" + assetName);
			var comp = gun.GetComponent<GunGunMesh>();
			comp.mTm = gun.transform;
			comp.mOwner = owner;
			return comp;
		}

		public void InitForLobby(Transform parentTm, Vector3 pos)
		{
			this.mTm = this.transform;
			this.mTm.SetParent(parentTm, false);
			this.mTm.localPosition = pos;
			this.mTm.localScale = new Vector3(200, 200, 200);
			this.mTm.localRotation = Quaternion.Euler(-90, 180, 0);
			GunUIUtil.SetLobbyLayer(this.gameObject);
		}

		private void GetMuzzleTransform(Transform destTm)
		{
			destTm.rotation = this.mTm.rotation * Quaternion.Euler(0, 0, -90);
			destTm.position = this.mTm.TransformPoint(this.MuzzleOffset);
		}

		public void EnqueMuzzleEffect(float delayTime, bool hidePreviousMuzzle = false)
		{
			if (this.MuzzleEffect == null)
			{
				return;
			}
			// A delay of zero or less becomes 0.001, because Update only counts down positive
			// delays and would otherwise never fire.
			this.mMuzzleDelay = delayTime;
			if (this.mMuzzleDelay <= 0f)
			{
				this.mMuzzleDelay = 0.001f;
			}
			// Optionally hides the flash still showing from an earlier shot.
			if (hidePreviousMuzzle && this.mPrevMuzzleObj != null)
			{
				this.mPrevMuzzleObj.SetActive(false);
				this.mPrevMuzzleObj = null;
			}
		}

		private void PlayMuzzleEffect()
		{
			var muzzleObj = Gun.ObjectPool.AcquireFromPrefab(this.MuzzleEffect);
            muzzleObj.SetTransient();
			var layer = this.gameObject.layer;
			muzzleObj.SetLayerRecusively(layer);
			this.GetMuzzleTransform(muzzleObj.transform);
			var particle = muzzleObj.GetComponent<ParticleSystem>();
			particle.ForceStart();
			particle.SetPlaybackSpeed(this.mMuzzleRate);
			this.mPrevMuzzleObj = muzzleObj;
			var mb = muzzleObj.GetOrAddComponent<EmptyBehaviour>();
			// After 0.5 seconds the flash is stopped and returned to the pool. mPrevMuzzleObj is
			// cleared only if no newer flash has replaced it.
			mb.DelayedCall(0.5f, () =>
				{
					particle.Stop(true);
					Gun.ObjectPool.Release(muzzleObj);
					if (muzzleObj == this.mPrevMuzzleObj)
					{
						this.mPrevMuzzleObj = null;
					}
				});
		}

		private void Update()
		{
			if (this.mMuzzleDelay > 0f)
			{
				// The countdown is scaled by the time rate, so a 0.2 delay at rate 0.5 takes 0.4
				// seconds.
				this.mMuzzleDelay -= Time.deltaTime * this.mTimeRate;
				if (this.mMuzzleDelay <= 0f)
				{
					this.PlayMuzzleEffect();
					this.PlayBulletShell();
				}
			}
		}

		public void Delete()
		{
			if (this.mMeshes != null)
			{
				this.mMeshes.Clear();
			}
			LExtenstion.Destroy(this.gameObject);
		}

		/// <summary>
		/// Created on first access; Delete clears it before destroying the gun.
		/// </summary>
		public GunMeshHelper MeshHelper
		{
			get
			{
				if (this.mMeshes == null)
				{
					this.mMeshes = new GunMeshHelper(this.gameObject);
				}
				return this.mMeshes;
			}
		}

		private void PlayBulletShell()
		{
			var shellObj = Gun.ObjectPool.Acquire(GunObjectPool.Type.BulletShell);
			var shellTm = shellObj.transform;
            shellTm.SetTransient();
			var layer = this.gameObject.layer;
			shellObj.SetLayerRecusively(layer);
			shellTm.rotation = this.mTm.rotation;
			shellTm.position = this.mTm.position;

			var baseAxis = shellTm.right;
			// The shell flies horizontally at right angles to the gun's right axis, to a random
			// side, with a small push along that axis.
			var dir = Vector3.Cross(baseAxis, Vector3.up).normalized * (LRandom.Test(0.5f) ? 1f : -1f);
			dir += baseAxis * LRandom.RandFloat(0.1f, 0.3f);
			var dist = LRandom.RandFloat(0.5f, 0.7f);
			var startPos = shellTm.position;
			var heightCurve = Gun.Assets.PartDestoryHeight;
			// The ground is the owner's position height, or 1 unit below the gun when there is no
			// owner.
			var groundHeight = mOwner != null ? mOwner.Position.y : startPos.y - 1f;
			var height = startPos.y - groundHeight;
			var material = shellObj.GetComponent<MeshRenderer>().sharedMaterial;
			var mb = shellObj.GetOrAddComponent<EmptyBehaviour>();
			// The last argument supplies the current time rate, so the shell's 0.4-second flight
			// slows with the gun.
			mb.FloatLerp(0, 1, 0.4f,
				f =>
				{
					// Alpha 1 − f⁵ keeps the shell nearly opaque until the very end of its flight.
					GunMeshHelper.SetAlpha(material, 1 - LMath.Pow(f, 5));
					var pos = startPos + (dir * (f * dist));
					pos.y = groundHeight + height * heightCurve.Evaluate(f);
					shellTm.position = pos;
				},
				() => Gun.ObjectPool.Release(shellObj),
				() => this.mTimeRate);
		}

		public void SetTimeRate(float timeRate, float muzzleRate)
		{
			this.mTimeRate = timeRate;
			this.mMuzzleRate = muzzleRate;
		}

	}
}
