/*
 * Owns the stage's background. Init checks the background id and creates a "Background" container
 * under the stage. Load then builds the prefab for a sub-index inside that container, and falls
 * back to the snow set if the prefab is not found. The loaded GunBgBase and its optional
 * GunLightProjection both receive player spawns, NPC spawns and bullet-time changes through
 * forwarding methods that skip whichever one is missing. Hiding props and showing the bullet
 * cylinder share mHiddenProps, so props hidden while the cylinder is up can be restored
 * afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using IxriVo;

namespace GunStrider
{
    public class GunBackground : MonoBehaviour
    {
        GunStage mStage;
        Transform mContainer;
        string mBackgroundId;

        //인스턴스된 배경
        GunBgBase mBgInst;
        /// <summary>
        /// Set from the loaded instance in Load and reset in Clear; it stays null when the
        /// background supplies no projection.
        /// </summary>
        GunLightProjection mLightProjection;

        //hide 된 대상들
        List<GameObject> mHiddenProps = new List<GameObject>();

        //뷸렛타임 상태
        BulletStep mBulletStep;
        /// <summary>
        /// Set by ShowBulletCylinder(true) and parented to the container like the background
        /// itself.
        /// </summary>
        GameObject mBulletCylinder;


        public GunBgBase Instance { get { return mBgInst; } }
        public GunLightProjection LightProjection { get { return mLightProjection; } }


        public void Init(GunStage stage, string bgId)
        {
            // An unknown id is swapped for the game data's default before it is stored, so Load
            // always builds its paths from a listed id.
            if (false == Gun.GameData.BackgroundList.IsValidBackground(bgId))
                bgId = Gun.GameData.BackgroundList.GetDefaultBackground();

            this.mStage = stage;
            mContainer = new GameObject("Background").transform;
            // Passing worldPositionStays false puts the container at the stage's local origin.
            mContainer.SetParent(stage.transform, worldPositionStays: false);
            this.mBackgroundId = bgId;
        }

        public void Load(int subIndex)
        {
            Clear();

            // The path joins the id and the sub-index; for example, subIndex 2 gives
            // Background/{id}_2.
            var genOrginal = LUtil.Instantiate($"Background/{mBackgroundId}_{subIndex}");

            //배경을 찾지 못했을때 1스테이지 백그라운드로
            if (genOrginal == null)
            {
                genOrginal = LUtil.Instantiate($"Background/BG_Snow_{subIndex}");
                // If the fallback fails too, the stage has no background at all, because Clear has
                // already run.
                if (genOrginal == null)
                    return;
            }

            var genInst = genOrginal.transform;
            genInst.SetParent(mContainer, worldPositionStays: false);
            genInst.localPosition = Vector3.zero;

            // The prefab root must carry a GunBgBase. Its back-reference is set before Init so
            // that overrides can reach this object.
            mBgInst = genInst.GetComponent<GunBgBase>();
            mBgInst.SetBackground(this);
            mBgInst.Init();


            // The projection is fetched after Init so a subclass can prepare it there; by default
            // it is the GunLightProjection component on the prefab root.
            mLightProjection = mBgInst.GetLightProjection();
            if (mLightProjection != null)
            {
                mLightProjection.Init();
            }

            //플레이어를 가지고 있다면 업데이트
            SetPlayer(mStage.Player);
        }

        /// <summary>
        /// Closes and destroys the background object, then closes the projection. The container and
        /// id are kept so that Load can run again.
        /// </summary>
        public void Clear()
        {
            if(mBgInst != null)
            {
                mBgInst.Close();
                LExtenstion.Destroy(mBgInst.gameObject);
                mBgInst = null;
            }

            if(mLightProjection != null)
            {
                mLightProjection.Close();
                mLightProjection = null;
            }
        }

        public void SetPlayer(GunPlayer player)
        {
            if (mBgInst != null)
            {
                mBgInst.OnPlayerSpawn(player);
            }
            if(mLightProjection != null)
            {
                // The projection works with GameObjects, so a null player is passed on as null.
                mLightProjection.SetPlayer(player != null ? player.gameObject : null);
            }
        }

        public void OnNpcSpawn(int index, GunNpcBase npc)
        {
            if(mBgInst != null)
            {
                mBgInst.OnNpcSpawn(index, npc);
            }
            if (mLightProjection != null)
            {
                mLightProjection.SetNpc(index, npc != null ? npc.gameObject : null);
            }
        }

        public void OnBulletTime(BulletStep bulletStep)
        {
            //상태 바뀌었을 때에만
            if (mBulletStep == bulletStep)
                return;
            // mBulletStep starts at the enum's zero value, so a first call that passes that value
            // returns early.
            mBulletStep = bulletStep;

            if (mBgInst != null)
            {
                mBgInst.OnBulletTime(bulletStep);
            }
            if(mLightProjection != null)
            {
                // The projection stays visible for every step except Replay.
                mLightProjection.SetAllVisible(mBulletStep != BulletStep.Replay);
            }
        }

        public void SetPropVisible(bool visible)
        {
            // Hiding rebuilds the list from the current children and skips those marked with
            // GunBgNoHide. Showing reactivates only what the last hide recorded.
            if(!visible)
            {
                mHiddenProps.Clear();
                //hide
                if(mBgInst != null)
                {
                    foreach(var child in mBgInst.gameObject.Children())
                    {
                        if (child.GetComponent<GunBgNoHide>() != null)
                            continue;

                        mHiddenProps.Add(child);
                        child.SetActive(false);
                    }
                }
            }
            else
            {
                //show
                foreach(var child in mHiddenProps)
                {
                    child.SetActive(true);
                }
            }
        }

        public void ShowBulletCylinder(bool visible)
        {
            if(visible)
            {
                // Each call with visible true creates a new cylinder from the prefab.
                mBulletCylinder = LUtil.Instantiate("Background/BulletBgCylinder");
                var inst = mBulletCylinder.transform;
                inst.SetParent(mContainer, false);
            }
            else if(mBulletCylinder != null)
            {
                LExtenstion.Destroy(mBulletCylinder);
            }

            //원통을 보여줄 떄     => 내부 =>숨겨야..
            SetPropVisible(!visible);
        }
    }
}
