/*
 * Builds and shows the 3D models on a lobby panel: either one player, gun or other asset that
 * slides and fades out when replaced, or, after InitPlayerList, a row of all players on a slider
 * that moves the chosen one to the centre. Each change retargets the panel's touchpad, rewrites
 * the name plate and resets the model base scale, fixed for guns and assets and camera-dependent
 * for players. Arrow buttons only report a direction and neighbouring shape id to the owner's
 * callback. SlideScaler shrinks, lifts, darkens and finally hides list players as they move away
 * from the screen centre.
 */
using System;
using System.Collections.Generic;
using IxriVo;
using UnityEngine;

namespace GunStrider
{
    public class GunModelViewer
    {
        // Types
        public enum ChangeEffect
        {
            Instant,
            SlideSide,
            FadeOut,
        }

        // Constants
        public float GunHeight = 80.0f;

        // Data Members
        readonly GameObject mBase;
        readonly Action<int, string> mOnChangeModel;
        bool mNameClickEnabled;
        // For Single Player Mode (shop)
        string mShapeId;
        GunPlayer mPlayer;

        // For PlayerList Mode (main)
        Transform mSlider;
        EmptyBehaviour mSliderComp;
        List<GunPlayer> mPlayerList;
        int mCurrentPlayerIndex;
        bool mFirstPlayerList = true;

        // For Gun
        string mGunId;
        GunGunMesh mGun;

        // For Etc Asset
        EmptyBehaviour mEtcAsset;

        GunModelTouchpad mTouchPad;
        readonly GunUIItemList mArrows;
        Transform mModelBaseTm;
        string mAccountName;
        float mPlayerWidth;
        string mAssetNameId;
        bool mAssetIsGun;

        public GunModelViewer(GameObject modelBase, Action<int, string> onChangeModel = null)
        {
            mBase = modelBase;
            mOnChangeModel = onChangeModel;
            mArrows = new GunUIItemList(modelBase, "Button_Arrow_L", "Button_Arrow_R");
            GunUIBase.ButtonAction(modelBase, "Button_Arrow_L", () => OnArrowButton(-1));
            GunUIBase.ButtonAction(modelBase, "Button_Arrow_R", () => OnArrowButton(1));

            // Add Touch
            var touchpadGo = modelBase.FindChild("Touchpad");
            // Without a Touchpad child the viewer has no touch input, and every touchpad call in
            // this class is skipped.
            if (touchpadGo != null)
                mTouchPad = touchpadGo.AddComponent<GunModelTouchpad>();

            // Character
            mModelBaseTm = modelBase.FindChild<Transform>("ModelBase");
            mAccountName = Gun.Account.UserInfo.Name;
        }

        public GunPlayer CurrentPlayer
        {
            get
            {
                // List mode takes priority: once InitPlayerList has run, the single player field
                // is not used here.
                if (mPlayerList != null) return mPlayerList[mCurrentPlayerIndex];
                else return mPlayer;
            }
        }
        public List<GunPlayer> PlayerList { get { return mPlayerList; } }
        public int CurrentPlayerIndex { get { return mCurrentPlayerIndex; } }

        public GunGunMesh CurrentGun { get { return mGun; } }
        public GunModelTouchpad TouchPad { get { return mTouchPad; } }
        public Transform ModelBase { get { return mModelBaseTm; } }

        public void Clear()
        {
            // Destroys the models, slider and touchpad the viewer holds; list players go with the
            // slider they are parented to.
            if (mGun != null) mGun.Delete();
            if (mPlayer != null) mPlayer.Destroy();
            if (mTouchPad != null) UnityEngine.Object.Destroy(mTouchPad);
            if (mSlider != null) mSlider.gameObject.Destroy();
            if (mEtcAsset != null) mEtcAsset.gameObject.Destroy();
        }

        // 캐릭터 창에 사용 (선택하기 위하여 움직임이 가능해야 함)
        public void InitPlayerList()
        {
            mPlayerList = new List<GunPlayer>();
            mSlider = new GameObject("Slider").transform;
            mSlider.SetParent(mModelBaseTm, false);
            mSlider.localPosition = Vector3.zero;
            mSliderComp = mSlider.gameObject.AddComponent<EmptyBehaviour>();

            // Spacing is divided by CharacterScale because AdjustScaleToAspectRatio scales the
            // model base by that amount, so neighbours end up 200 units apart outside it; e.g. a
            // scale of 1.25 gives 160 local units.
            mPlayerWidth = 200f / CameraFovUtil.CharacterScale;
            float x = 0;
            foreach (var kv in Gun.GameData.PlayerData)
            {
                var player = GunPlayer.Create(kv.Key);
                // Players sit at x = 0, w, 2w and so on in the order PlayerData enumerates them,
                // and that order defines the list indices.
                player.InitForLobby(mSlider, new Vector3(x, 0, 0), false);
                x += mPlayerWidth;
                player.gameObject.AddComponent<SlideScaler>();
                mPlayerList.Add(player);
            }
        }

        void SlideOutPrevMesh(int dir)
        {
            // Old meshes slide away and are destroyed when their fade ends; clearing the ids makes
            // the next SetPlayer or SetGun with the same id rebuild the model.
            if (mGun != null) SlideMesh(true, dir, mGun, mGun.MeshHelper);
            mGun = null;
            mGunId = null;

            if (mPlayer != null) SlideMesh(true, dir, mPlayer, mPlayer.MeshHelper);
            mPlayer = null;
            mShapeId = null;

            if (mEtcAsset != null) SlideMesh(true, dir, mEtcAsset);
        }

        public GunPlayer SetPlayer(string shapeId, int dir, GunGameData.GunDataT gunData = null, bool forceReplace = false)
        {
            // In list mode dir and forceReplace are ignored and the slider moves to the existing
            // player instead.
            if (mPlayerList != null)
            {
                return SetPlayerOnList(shapeId, gunData);
            }
            else
            {
                if (shapeId == mShapeId && forceReplace == false) return CurrentPlayer;

                SlideOutPrevMesh(dir);

                mShapeId = shapeId;
                SetAssetName(false, shapeId);
                mPlayer = GunPlayer.Create(shapeId);
                mPlayer.InitForLobby(mModelBaseTm, Vector3.zero, false);
                if (gunData != null) mPlayer.AttachedGun.Attach(gunData);
                SlideMesh(false, dir, mPlayer, mPlayer.MeshHelper);

                if (mTouchPad != null)
                {
                    mTouchPad.SetPlayer(mPlayer);
                    mTouchPad.AutoRotate = 0;
                }
                AdjustScaleToAspectRatio(fixedScale: false);

                return CurrentPlayer;
            }
        }

        public GunPlayer SetPlayerOnList(string shapeId, GunGameData.GunDataT gunData)
        {
            int findIndex = -1;
            for (int i = 0; i < mPlayerList.Count; i++)
            {
                if (mPlayerList[i].ShapeId == shapeId)
                {
                    findIndex = i;
                    break;
                }
            }

            // An unknown shape leaves the current selection untouched and returns null.
            if (findIndex == -1) return null;

            var prevPlayer = CurrentPlayer;

            mCurrentPlayerIndex = findIndex;
            // The slider moves opposite to the index so the chosen player lands at the origin,
            // e.g. index 2 with width 160 gives -320.
            var destPos = -mPlayerWidth * mCurrentPlayerIndex;
            var currPos = mSlider.localPosition.x;
            if (destPos != currPos)
            {
                // The first selection, or one made while the slider is hidden, jumps straight
                // there; later ones glide over 0.3 s.
                if (mSlider.gameObject.activeInHierarchy == false || mFirstPlayerList)
                {
                    mSlider.localPosition = new Vector3(destPos, 0, 0);
                }
                else
                {
                    mSliderComp.enabled = false;
                    mSliderComp.enabled = true;
                    mSliderComp.FloatLerp(0.0f, 1.0f, 0.3f, (f) =>
                    {
                        var x = LMath.Lerp(currPos, destPos, f);
                        mSlider.localPosition = new Vector3(x, 0, 0);
                    });
                }
            }
            mFirstPlayerList = false;

            var player = mPlayerList[mCurrentPlayerIndex];
            if (mTouchPad != null)
            {
                mTouchPad.SetPlayer(player);
                mTouchPad.AutoRotate = 0;
            }

            // The previous player is reset before the new one is set up, so choosing the same
            // player again clears it and then gives the gun and muffler back.
            if (prevPlayer != null)
            {
                prevPlayer.Anim.Idle();
                prevPlayer.AttachedGun.Clear();
                prevPlayer.EnableMuffler(false);
            }

            if (player != null)
            {
                player.Anim.Idle();
                player.AttachedGun.Attach(gunData);
                player.EnableMuffler(Gun.Account.HaveMuffler());
            }

            SetAssetName(false, shapeId);

            AdjustScaleToAspectRatio(fixedScale: false);

            return player;
        }

        // 무기창에 사용 (선택하기 위하여 움직임이 가능해야 함)
        public void SetGun(string gunKey, int level, int dir)
        {
            // Gun key and level are merged into one id, so the same gun at another level counts as
            // a different model.
            var id = GunGameData.MergeKeyLevel(gunKey, level);
            if (id == mGunId) return;

            SlideOutPrevMesh(dir);

            mGunId = id;
            SetAssetName(true, id);
            var data = Gun.GameData.GunData.GetGunData(gunKey, level);
            mGun = GunGunMesh.Create(data.asset);
            mGun.InitForLobby(mModelBaseTm, new Vector3(0, GunHeight * CameraFovUtil.LengthScale, 0));
            SlideMesh(false, dir, mGun, mGun.MeshHelper);

            if (mTouchPad != null)
            {
                mTouchPad.SetGun(mGun);
                // Guns and other assets spin on their own at 30° per second until dragged.
                mTouchPad.AutoRotate = -30;
            }
            AdjustScaleToAspectRatio(fixedScale: true);
        }

        // 보너스 캐릭터 창에 사용 (선택하기 위하여 움직임이 가능해야 함)
        public void SetEtcAsset(string prefabPath, int dir)
        {
            // Every call builds a new asset, with no same-id check, and the name plates are left
            // as they were.
            SlideOutPrevMesh(dir);

            var go = LUtil.Instantiate(prefabPath);
            var tm = go.transform;
            mEtcAsset = go.GetOrAddComponent<EmptyBehaviour>();
            tm.SetParent(mModelBaseTm, false);
            tm.localPosition = new Vector3(0, 40 * CameraFovUtil.LengthScale, 0);
            SlideMesh(false, dir, mEtcAsset);

            if (mTouchPad != null)
            {
                mTouchPad.SetEtcAsset(tm);
                mTouchPad.AutoRotate = -30;
            }
            AdjustScaleToAspectRatio(fixedScale: true);
        }

        void SetAssetName(bool isGun, string id)
        {
            // Stored so UpdateNamePlates can rebuild the text after a language change or a new
            // account name.
            mAssetIsGun = isGun;
            mAssetNameId = id;
            UpdateNamePlates();
        }

        public void SetAccountName(string name)
        {
            mAccountName = name;
            UpdateNamePlates();
        }

        public void UpdateNamePlates()
        {
            // For a gun the main label shows the gun name under a fixed caption; for a player it
            // shows the account name with the shape name under it.
            if (mAssetIsGun)
            {
                GunUIBase.SetLabel(mBase, "Background_ID/Label", Gun.String.GunName(mAssetNameId));
                GunUIBase.SetLabel(mBase, "Background_ID/Character_ID", Gun.String.Get("Upgrade_Weapon_Text"));
            }
            else
            {
                GunUIBase.SetLabel(mBase, "Background_ID/Label", mAccountName);
                GunUIBase.SetLabel(mBase, "Background_ID/Character_ID", Gun.String.ShapeName(mAssetNameId));
            }
            // The click action is registered on every refresh; OnNameClick itself decides whether
            // it does anything.
            GunClickable.SetAction(mBase, "Background_ID", OnNameClick, false);
        }

        void SlideMesh(bool fadeOut, int dir, MonoBehaviour comp, GunMeshHelper meshHelper = null)
        {
            float distance = 200.0f;
            // dir picks the side: with dir 1 a new mesh moves from x -200 to 0 while the old one
            // moves from 0 to 200; dir 0 only fades in place.
            float startX = !fadeOut ? -distance * dir : 0;
            float endX = startX + (distance * dir);
            var tm = comp.GetComponent<Transform>();
            var pos = tm.localPosition;

            if (meshHelper != null)
            {
                meshHelper.UseTransparentMaterials();
                // Meshes switch to transparent materials in a late render queue so their alpha can
                // fade over 0.2 s; incoming meshes get their original materials back when the
                // slide ends.
                meshHelper.SetTransparentRenderQueue(4000);
            }

            comp.FloatLerp(0, 1, 0.2f,
                (f) =>
                {
                    pos.x = LMath.Lerp(startX, endX, f);
                    tm.localPosition = pos;
                    if (meshHelper != null)
                        meshHelper.SetAlpha(!fadeOut ? f : 1-f);
                }, 
                () =>
                {
                    if (fadeOut)
                        comp.gameObject.Destroy();
                    else if (meshHelper != null)
                        meshHelper.UseOriginalMaterials();
                });
        }

        public void SetArrowEnable(bool value)
        {
            mArrows.SetActive(value);
        }

        void OnArrowButton(int dir)
        {
            // Without an onChangeModel callback the arrows do nothing.
            if (mOnChangeModel != null)
            {
                Gun.Assets.UISound1.Play();
                string id = null;
                if (mPlayerList != null)
                {
                    var index = mCurrentPlayerIndex + dir;
                    // Out of range, e.g. index 0 with dir -1, the callback still runs but with a
                    // null id.
                    if (0 <= index && index < mPlayerList.Count)
                    {
                        id = mPlayerList[index].ShapeId;
                    }
                }
                mOnChangeModel(dir, id);
            }
        }

        public void Link(GunModelViewer otherViewer)
        {
            // otherViewer must not be null; only its touchpad is linked.
            if (mTouchPad != null)
                mTouchPad.Link(otherViewer.mTouchPad);
        }

        public void SetPlayerListVisible(bool visible)
        {
            if (mSlider != null)
                mSlider.gameObject.SetActive(visible);

            if (visible)
            {
                // Showing the list slides out any single-mode model with dir 0, so it fades where
                // it stands.
                SlideOutPrevMesh(dir: 0);
            }
        }

        public void EnableNameClick()
        {
            mNameClickEnabled = true;
        }

        void OnNameClick()
        {
            // Opens the settings screen in name mode only when name clicks are enabled, a player
            // rather than a gun is shown, and the account has not changed its name yet.
            if (mNameClickEnabled)
                if (mAssetIsGun == false)
                    if (Gun.Account.HaveNameChanged() == false)
                    {
                        Gun.Assets.UISound1.Play();
                        var nameChanger = Gun.UIManager.AddLayer<GunSettingUI>("Setting");
                        nameChanger.SetNameMode();
                    }
        }

        void AdjustScaleToAspectRatio(bool fixedScale)
        {
            // Guns and assets use a fixed 2.5 scale; players follow CameraFovUtil.CharacterScale.
            float scale = fixedScale ? 2.5f : CameraFovUtil.CharacterScale;
            mModelBaseTm.localScale = new Vector3(scale, scale, scale);
        }

    }

    /// <summary>
    /// Added to each player built by InitPlayerList; it expects a GunPlayer on the same object and
    /// switches that player to transparent materials on Awake.
    /// </summary>
    class SlideScaler : MonoBehaviour
    {
        GunPlayer mPlayer;
        Transform mTm;
        Vector3 mLastPos;
        Vector3 mBaseScale;

        void Awake()
        {
            mPlayer = gameObject.GetComponent<GunPlayer>();
            mTm = transform;
            mBaseScale = mTm.localScale;
            mPlayer.MeshHelper.UseTransparentMaterials();
        }

        void Update()
        {
            var currPos = mTm.position;
            // Work is done only while the model's world position changes, such as during a slider
            // glide.
            if (currPos == mLastPos) return;
            mLastPos = currPos;

            var viewPos = Gun.UIManager.UICamera.WorldToViewportPoint(mLastPos);
            // dist is the horizontal distance from the screen centre as a fraction of viewport
            // width.
            var dist = LMath.Abs(viewPos.x - 0.5f);
            // At dist 0 the ratio is 1, giving zero lift, full scale and full brightness; as the
            // ratio falls to 0 the model rises toward 30 units, halves in size and darkens to 0.7.
            var ratio = 1 - dist.Ratio(0, 0.16f);

            var localPos = mTm.localPosition; // 모델 하부가 땅에 붙도록 보정
            localPos.y = LMath.Lerp(30, 0, ratio);
            mTm.localPosition = localPos;

            var scale = mBaseScale * LMath.Lerp(0.5f, 1.0f, ratio);
            mTm.localScale = scale;

            // 모델과 Drop Shadow 모두 배경 밝기를 어둡게 조정
            var brightness = LMath.Lerp(0.7f, 1.0f, ratio);
            mPlayer.MeshHelper.SetColor(new Color(brightness, brightness, brightness));

            // Models more than 0.23 of the viewport width from the centre have their Mesh child
            // hidden.
            bool activeMesh = (dist < 0.23f);
            mPlayer.FindChild("Mesh").SetActive(activeMesh);

        }
    }
}
