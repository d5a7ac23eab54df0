/*
 * Holds the three gun models hung on a player's left-hand, right-hand and skill bones. Attach
 * builds all three from asset names and does nothing when the hand asset is unchanged. Clear
 * deletes them and forgets the asset. The remaining methods toggle renderers, return single guns
 * and pass time rates on to every gun present.
 */
using UnityEngine;
using IxriVo;

namespace GunStrider
{
	public class GunPlayerGun
	{
		private GunPlayer mPlayer;
		private GunGunMesh[] mGuns;
		private string mAsset;

		public GunPlayerGun(GunPlayer player)
		{
			this.mPlayer = player;
			this.mGuns = new GunGunMesh[GunCount];
		}

		const int LeftGun = 0;
		const int RightGun = 1;
		const int SkillGun = 2;
		const int GunCount = 3;

		public string Asset { get { return this.mAsset; } }

		/// <summary>
		/// A repeat call with the same hand asset returns early, even when skillGun or showHandGun
		/// differ. The skill gun starts hidden.
		/// </summary>
		public void Attach(string asset, string skillGun = null, bool showHandGun = true)
		{
			if (skillGun == null)
			{
				skillGun = "Weapon_Default_Shotgun";
			}
			if (asset == this.mAsset)
			{
				return;
			}
			this.Clear();

			this.Attach(LeftGun, asset, this.mPlayer.LeftGunBone);
			this.Attach(RightGun, asset, this.mPlayer.RightGunBone);
			this.Attach(SkillGun, skillGun, this.mPlayer.SkillGunBone);
			this.SetVisible(showHandGun, false);

			this.mAsset = asset;
		}

		/// <summary>
		/// Null data removes all guns.
		/// </summary>
		public void Attach(GunGameData.GunDataT gunData)
		{
			if (gunData != null)
			{
				this.Attach(gunData.asset);
			}
			else
			{
				this.Clear();
			}
		}

		public void AttachGunId(string gunId)
		{
			GunGameData.GunDataT data;
			// An unknown id leaves data null, so the guns are cleared.
			Gun.GameData.GunData.TryGetValue(gunId, out data);
			this.Attach(data);
		}

		private void Attach(int index, string asset, Transform parent)
		{
			if (asset == null)
			{
				this.mGuns[index] = null;
				return;
			}
			var inst = GunGunMesh.Create(asset, this.mPlayer);
			inst.transform.SetParent(parent, false);
			var layer = this.mPlayer.gameObject.layer;
			// On layer 0 the prefab keeps its own layers.
			if (layer != 0)
			{
				inst.gameObject.SetLayerRecusively(layer);
			}
			this.mGuns[index] = inst;
		}

		public void Clear()
		{
			for (var i = 0; i < GunCount; ++i)
			{
				var gun = this.mGuns[i];
				if (gun != null)
				{
					gun.Delete();
				}
				this.mGuns[i] = null;
			}
			this.mAsset = null;
		}

		public void SetVisible(bool handGun, bool skillGun)
		{
			this.SetRendererEnable(this.mGuns[LeftGun], handGun);
			this.SetRendererEnable(this.mGuns[RightGun], handGun);
			this.SetRendererEnable(this.mGuns[SkillGun], skillGun);
		}

		private void SetRendererEnable(GunGunMesh gun, bool enable)
		{
			if (gun == null)
			{
				return;
			}
			foreach (var renderer in gun.gameObject.GetComponentsInChildren<Renderer>())
			{
				renderer.enabled = enable;
			}
		}

		public GunGunMesh GetLeftGun()
		{
			return this.mGuns[LeftGun];
		}

		public GunGunMesh GetRightGun()
		{
			return this.mGuns[RightGun];
		}

		public GunGunMesh GetSkillGun()
		{
			return this.mGuns[SkillGun];
		}

		public void SetTimeRate(float f, float muzzleRate = -1f)
		{
			// The −1 default means the muzzle plays at the same rate as the gun.
			if (muzzleRate == -1f)
			{
				muzzleRate = f;
			}
			for (var i = 0; i < GunCount; ++i)
			{
				if (this.mGuns[i] != null)
				{
					this.mGuns[i].SetTimeRate(f, muzzleRate);
				}
			}
		}

	}
}
