/*
 * Builds a player character from a prefab and runs it either in a stage or in the lobby. Create
 * instantiates the prefab and records the shape id. Init then places it in a stage, wraps the
 * stat, publishes both through Gun, and builds the touch box, helpers and HUD icons; InitForLobby
 * sets up only the visual helpers. A hit first spends a heart and kills only when none are left,
 * while shots spend exemptions through HaveExemptionForShot. Destroy tears everything down and
 * clears the Gun references.
 */
using UnityEngine;
using IxriVo;
using IxriVo.Unity;

namespace GunStrider
{
	public class GunPlayer : MonoBehaviour
	{
		private string mShapeId;
		public string ShapeId
		{
			get
			{
				return mShapeId;
			}
		}

		private Transform mTm;

		private BoxCollider mTouchBox;

		private GunMeshHelper mMeshes;

		private PlayerStatXor mStat;
		public PlayerStatXor Stat
		{
			get
			{
				return mStat;
			}
		}
		/// <summary>
		/// Reset to false by both Init methods and set to true only by OnHit.
		/// </summary>
		private bool mDead;
		public bool IsDead
		{
			get
			{
				return mDead;
			}
		}

		public Vector3 Position
		{
			get
			{
				return mTm.position;
			}
		}

		private GunPlayerAnim mAnim;
		public GunPlayerAnim Anim
		{
			get
			{
				return mAnim;
			}
		}

		private GameObject mHeartUI;			// 하트 UI 항목. SetLobbyLayer()로 레이어 변할 일이 없기때문에, 여기에 캐싱
		private GunUIItemList mHeartItems;

		/// <summary>
		/// One icon per exemption counted at Init, laid out by InitUI and shown or hidden by
		/// UpdateExemptionUI.
		/// </summary>
		private GameObject[] mExemptionUI;

		public GunAudioAsset DeathSound;		// 사망시 재생
		public GunAudioAsset HitSound;			// 공격당했을 때 재생

		private GunPlayerMaterial mMaterial;
		public GunPlayerMaterial Material
		{
			get
			{
				return mMaterial;
			}
		}

		private GunPlayerGun mGun;
		public GunPlayerGun AttachedGun
		{
			get
			{
				return mGun;
			}
		}

		public Transform LeftGunBone;
		public Transform RightGunBone;
		public Transform SkillGunBone;
		public Transform EyeBaseBone;
		public Vector3[] EyeOffset;

		public Color EyeOpen = Color.white;
		public Color EyeClose = Color.black;

		/// <summary>
		/// Created on the first EnableEyeGlow(true) and reused after that.
		/// </summary>
		private GameObject[] mEyeGlowEffect;

		public TextAsset GunMuzzleData;

		/// <summary>
		/// The shape id also picks the prefab path, so "abc" loads "Player/abc"; one of the Init
		/// methods must follow before use.
		/// </summary>
		public static GunPlayer Create(string shapeId)
		{
			var go = LUtil.Instantiate("Player/" + shapeId);
			var ply = go.GetComponent<GunPlayer>();
			ply.mShapeId = shapeId;

			return ply;
		}

		public void Destroy()
		{
			// The mesh helper exists only if MeshHelper was read, so its materials are released
			// only in that case.
			if (mMeshes != null)
			{
				mMeshes.Clear();
			}

			mAnim.ClearEffect();

			IxriVo.LExtenstion.Destroy(gameObject);
			Gun.Player = null;
			Gun.PlayerStat = null;

			if (mExemptionUI != null)
			{
				for (int i = 0; i < mExemptionUI.Length; ++i)
				{
					IxriVo.LExtenstion.Destroy(mExemptionUI[i]);
				}
			}
		}

		/// <summary>
		/// 인게임 상의 플레이어 서브 오브젝트들 초기화
		/// </summary>
		public void Init(GunStage stage, PlayerStat stat, bool enableMuffler = false)
		{
			mTm = transform;
			mTm.SetParent(stage.transform, false);
			mTm.position = GunSceneData.PlayerPos;

			// The stat must be set before InitUI, which sizes the exemption icons and the heart UI
			// from it.
			mStat = new PlayerStatXor(stat);
			Gun.Player = this;
			Gun.PlayerStat = mStat;

			mDead = false;

			mAnim = new GunPlayerAnim(this, GunMuzzleData == null ? "" : GunMuzzleData.text);
			mGun = new GunPlayerGun(this);
			mMaterial = new GunPlayerMaterial(this);

			// InitUI has to run before the two Update calls, which index the arrays it fills.
			InitTouchBox(stage.transform);
			InitUI(stage.Hud);
			UpdateExemptionUI();
			UpdateHeartUI();

			EnableMuffler(enableMuffler);
		}

		public void InitForLobby(
				Transform parentTm, Vector3 pos, bool enableMuffler = false)
		{
			mTm = transform;
			mTm.SetParent(parentTm, false);
			mTm.localPosition = pos;
			// Lobby instances are scaled a hundredfold on top of the prefab scale and given zero
			// rotation. No stat, touch box or HUD is made here, so the hit and touch methods
			// depend on Init.
			mTm.localScale = mTm.localScale * 100;
			mTm.localRotation = Quaternion.Euler(0, 0, 0);

			mDead = false;

			mAnim = new GunPlayerAnim(
					this,
					GunMuzzleData == null ? "" : GunMuzzleData.text);
			mAnim.SetTrailEnable(false);
			mAnim.Idle();
			mGun = new GunPlayerGun(this);
			mMaterial = new GunPlayerMaterial(this);

			EnableMuffler(enableMuffler);

			// 로비의 캐릭터 레이어로 변경
			GunUIUtil.SetLobbyLayer(gameObject);
		}

		private void InitTouchBox(Transform stageTm)
		{
			var touchBoxGo = LUtil.Instantiate("Player/PlayerTouchBox");
			var tr = touchBoxGo.transform;
			tr.SetParent(stageTm, false);
			tr.localPosition = Vector3.zero;

			mTouchBox = tr.GetComponent<BoxCollider>();
		}

		private void InitUI(GunHudUI hud)
		{
			var parentGo = hud.FindChild("Top_Info/MissShotCover");
			var exemptionRef = parentGo.FindChild("Icon_Template");
			exemptionRef.SetActive(false);

			// 면역 카운트 UI
			int exemptionCount = (int)mStat.exemption;
			// Icons are spaced 20 apart and centered on zero: with 3 exemptions startX is -20,
			// giving -20, 0 and 20; with 1 it is 0.
			float startX = (exemptionCount - 1) * -10;
			mExemptionUI = new GameObject[exemptionCount];
			for (int i = 0; i < exemptionCount; ++i)
			{
				var go = GameObject.Instantiate(exemptionRef);
				go.SetActive(true);

				go.transform.SetParent(parentGo.transform, false);
				go.transform.localPosition = new Vector3(startX + i * 20, 0, 0);

				mExemptionUI[i] = go;
			}

			// 하트 UI
			mHeartUI = hud.FindChild("Character_Life");
			// Only two heart items exist, which is why UpdateHeartUI loops over two.
			mHeartItems = new GunUIItemList(mHeartUI, new string[] { "Life 1", "Life 2" });

			// 하트 갯수로 활성화 여부를 결정
			mHeartUI.SetActive((int)mStat.heart > 0);
		}

		/// <summary>
		/// 터치 가능 여부
		/// </summary>
		public bool CheckTouch(Ray ray)
		{
			RaycastHit info;
			// Only the separate touch box is tested, not the character mesh, up to a distance of
			// 1000.
			return mTouchBox.Raycast(ray, out info, 1000);
		}

		/// <summary>
		/// 피격됨
		/// 살아있으면 false, 사망이면 true 리턴
		/// </summary>
		public bool OnHit(GunEnemy shooter)
		{
			// 무적 개발자 명령
			if (GunDevCommand.Invincible)
			{
				// The hearts are refilled before the check, so with this command on, the branch
				// below always runs and the player never dies.
				mStat.heart = 2;		// 하트 2개로 초기화
			}

			// 하트가 남으면 깎임
			if ((int)mStat.heart > 0)
			{
				// Each hit that finds a heart costs one and returns false; only a hit with no
				// heart left reaches the death path.
				--mStat.heart;
				UpdateHeartUI();

				GunAudioAsset.Play("UI/Sound_UI_ETC_HeartBreak", 1);
				if (HitSound != null)
				{
					HitSound.PlayAt(mTm);
				}
				return false;	// 살았음
			}

			// 사망 처리
			mDead = true;
			// Death closes the eyes and plays the death animation toward the shooter's position.
			mMaterial.SetEyeColor(EyeClose);
			mAnim.Death(shooter.Position);
			if (DeathSound != null)
			{
				DeathSound.PlayAt(mTm);
			}
			return true;		// 죽었음
		}

		/// <summary>
		/// 탁함 (면역을 사용할 수 있거나 면역을 사용했을 때 true 리턴)
		/// </summary>
		public bool HaveExemptionForShot()
		{
			// Each true result consumes one exemption and hides its icon.
			if ((int)mStat.exemption > 0)
			{
				--mStat.exemption;
				UpdateExemptionUI();
				return true;
			}
			return false;
		}

		private void UpdateExemptionUI()
		{
			int count = (int)mStat.exemption;
			for (int i = 0; i < mExemptionUI.Length; ++i)
			{
				// Icons with an index below the count stay visible, so a count of 1 out of 3 shows
				// only the first.
				mExemptionUI[i].SetActive(i < count);
			}
		}

		private void UpdateHeartUI()
		{
			int count = (int)mStat.heart;
			// With a count of 1 the first item shows and the second hides; at zero the whole heart
			// UI is hidden instead of its items.
			if (count > 0)
			{
				for (int i = 0; i < 2; ++i)
				{
					mHeartItems[i].SetActive(i < count);
				}
			}
			else
			{
				mHeartUI.SetActive(false);
			}
		}

		public GunMeshHelper MeshHelper
		{
			get
			{
				if (mMeshes == null)
				{
					// Made on first access, so the renderer list reflects the object's children at
					// that time.
					mMeshes = new GunMeshHelper(gameObject);
				}
				return mMeshes;
			}
		}

		/// <summary>
		/// muffler on/off
		/// </summary>
		public void EnableMuffler(bool value)
		{
			// Inactive children are searched too, so a disabled muffler can be found and turned
			// on.
			var muffler = gameObject.GetComponentInChildren<GunMuffler>(true);
			if (muffler != null)
			{
				muffler.SetEnable(value);
			}
		}

		public void EnableEyeGlow(bool value)
		{
			if (EyeBaseBone == null || EyeOffset.Length == 0)
				return;

			// 생성하져
			if (value && mEyeGlowEffect == null)
			{
				mEyeGlowEffect = new GameObject[EyeOffset.Length];

				for (int i = 0; i < mEyeGlowEffect.Length; ++i)
				{
					mEyeGlowEffect[i] = LUtil.Instantiate("Effect/FXEye");
					var etm = mEyeGlowEffect[i].transform;
					etm.SetParent(EyeBaseBone, false);
					etm.localPosition = EyeOffset[i];
					// Odd indices are turned 180 degrees about y, so with two offsets the second
					// effect is flipped relative to the first.
					etm.localRotation = Quaternion.Euler(
							0,	// x
							((i % 2) == 0 ? 0 : 180),	// y
							0	// z
							);
				}
			}

			// After creation, later calls only toggle the effects; passing false before any
			// creation does nothing.
			if (mEyeGlowEffect != null)
			{
				for (int i = 0; i < mEyeGlowEffect.Length; ++i)
				{
					mEyeGlowEffect[i].SetActive(value);
				}
			}
		}

		/// <summary>
		/// 눈높이 차이 얻기 (일반 카메라 높이(1.7f)를 기준으로 함)
		/// </summary>
		public float GetEyeHeightDifference()
		{
			// mTm is filled here too, so the method works before either Init has run.
			if (mTm == null)
			{
				mTm = transform;
			}

			// 눈의 높이 측정
			float playerHeight;
			if (EyeBaseBone != null)
			{
				// Height is the eye bone's world y above the player root, so 1.9 gives a
				// difference of 0.2; without a bone the result is 0.
				playerHeight = EyeBaseBone.position.y - mTm.position.y;
			}
			else
			{
				playerHeight = 1.7f;
			}

			// 일반 카메라 높이(1.7f)와의 차이
			return playerHeight - 1.7f;
		}
	}
}
