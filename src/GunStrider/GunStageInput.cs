/*
 * Polls Unity touches each frame while the stage is shootable and keeps per-finger state in fixed
 * slots. Each new touch goes to the user guide, to a pause button hit test, to an attack on a
 * touched spawn, or to a hold on the player. Each frame, player holds feed bullet time and skill
 * shot until the finger lifts. When the stage stops being shootable, a flag is set so that every
 * slot is released once before input processing resumes.
 */
using UnityEngine;

namespace GunStrider
{
    public class GunStageInput : MonoBehaviour
    {
        private const int MaxFingerId = 4;
        private const int MaxConcurrentTouch = 2;
        const int PlayerIndex = 100;

        public class TouchInfo
        {
            public int FingerId;
            public Vector2 CurrPos;

            public bool Down;
            public Vector2 DownPos;
            public float DownTime;

            public bool HoldPlayer;           
        }

        /// <summary>
        /// Slots are indexed directly by touch fingerId. Ids of MaxFingerId or higher are ignored
        /// in ProcessTouch.
        /// </summary>
        TouchInfo[] mTouchInfo = new TouchInfo[MaxFingerId];
        /// <summary>
        /// This counts slots marked Down, including touches beyond MaxConcurrentTouch, so their
        /// releases balance the count.
        /// </summary>
        int mDownCount;

        GunSpawnList mSpawnList;
        Camera mCamera;
        Camera mUICamera;
        BoxCollider mPauseButton;

        bool mNeedStateClearing;

        void Awake()
        {
            for (int i = 0; i < MaxFingerId; ++i)
            {
                mTouchInfo[i] = new TouchInfo() { FingerId = i };
            }

            mSpawnList = Gun.Stage.SpawnList;
            mCamera = Camera.main;
            mUICamera = Gun.UIManager.UICamera;
            mPauseButton = Gun.Stage.Hud.GetPauseButton();
        }

        void Update()
        {            
            if (Gun.Stage == null || Gun.Stage.NotShootable)
            {
                // 입력 처리 취소.
                mNeedStateClearing = true;
                return;
            }

            // ClearStates releases every held slot, which sends release calls to bullet time and
            // skill shot for any player hold cut off by the pause.
            if (mNeedStateClearing)
            {
                ClearStates();
                mNeedStateClearing = false;
            }

            ProcessTouch();
            ProcessPlayerHold();
        }

        void ProcessTouch()
        {
            if (Input.touchCount == 0)
                return;

            for (int i = 0; i < Input.touchCount; ++i)
            {
                Touch touch = Input.GetTouch(i);

                if (touch.fingerId >= MaxFingerId)
                    continue;

                TouchInfo touchInfo = mTouchInfo[touch.fingerId];
                // Moved and Stationary phases only refresh CurrPos, which the hold handlers later
                // read through the same TouchInfo.
                touchInfo.CurrPos = touch.position;

                if (touch.phase == TouchPhase.Began)
                {
                    OnTouchDown(touchInfo);
                }
                else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    OnTouchUp(touchInfo);
                }
            }
        }

        void OnTouchDown(TouchInfo touchInfo)
        {
            // A touch consumed by the guide is never marked Down, so its later touch-up does
            // nothing.
            if (Gun.UserGuide.OnTouchDown(touchInfo))
                return;

            // UI는 애초에 Raycast로 가능하다
            Ray pauseRay = mUICamera.ViewportPointToRay(
                mCamera.ScreenToViewportPoint(touchInfo.CurrPos));
            RaycastHit hitInfo;
            // The screen position is converted to a viewport point with the main camera, then cast
            // as a ray from the UI camera. A pause hit only logs and leaves the touch unmarked.
            if (mPauseButton.Raycast(pauseRay, out hitInfo, 1000f))
            {
                Debug.Log("Pause");
                return;
            }

            //-----------------------------------------------------------
            touchInfo.Down = true;
            touchInfo.DownPos = touchInfo.CurrPos;
            touchInfo.DownTime = Time.time;

            mDownCount++;
            // Example: with two fingers down, a third raises the count to 3 and stops here. It is
            // still Down, so lifting it lowers the count back to 2.
            if (mDownCount > MaxConcurrentTouch)
                return;

            // ! Spawn 개체에 대한 처리와 플레이어에 대한 처리
            int nSelectedIndex = GetTouchSpawnIndex(touchInfo.CurrPos);
            // Every index other than PlayerIndex reaches NormalAttack, including -1 when nothing
            // was hit.
            if (PlayerIndex != nSelectedIndex)
            {
                // ! 스폰 개체에 대한 개별 처리
                Gun.Stage.NormalAttack(nSelectedIndex, touchInfo.CurrPos);
            }
            else
            {
                touchInfo.HoldPlayer = true;
            }
        }

        void OnTouchUp(TouchInfo touchInfo)
        {
            // Only Down slots act here, so calling this for idle slots from ClearStates has no
            // effect.
            if (touchInfo.Down)
            {
                touchInfo.Down = false;
                if (touchInfo.HoldPlayer)
                {
                    touchInfo.HoldPlayer = false;
                    Gun.Stage.BulletTime.OnTouchRelease();
                    Gun.Stage.SkillShot.OnTouchRelease();
                }

                mDownCount--;
            }
        }

        // ! 터치한 좌표에 몹이나 주인공이 있는지 체크한다.
        int GetTouchSpawnIndex(Vector2 pos)
        {
            // All head hits are checked before any body hit. A head overlapping another spawn's
            // body therefore selects the head's owner. The player is tested only when no spawn
            // matched.
            Ray ray = mCamera.ScreenPointToRay(pos);

            // 1단계 : Header에 대한 판정
            for (int i = 0; i < GunSpawnList.MaxCount; ++i)
            {
                GunNpcBase npcBase = mSpawnList.GetSpawnedNpc(i);
                if (npcBase != null && npcBase.CheckTouch(ray, true))
                {
                    return i;
                }
            }

            //2단계 몸체에 대한 판정
            for (int i = 0; i < GunSpawnList.MaxCount; ++i)
            {
                GunNpcBase npcBase = mSpawnList.GetSpawnedNpc(i);
                if (npcBase != null && npcBase.CheckTouch(ray, false))
                {
                    return i;
                }
            }

            //3단계 플레이어 판정
            if (Gun.Player.CheckTouch(ray))
                return PlayerIndex;

            return -1; // nothing
        }

        void ProcessPlayerHold()
        {
            for (int i = 0; i < MaxFingerId; ++i)
            {
                TouchInfo touchInfo = mTouchInfo[i];
                if (touchInfo.Down && touchInfo.HoldPlayer)
                {
                    Gun.Stage.BulletTime.OnTouchHold(touchInfo);
                    Gun.Stage.SkillShot.OnTouchHold(touchInfo);

                    // The hold handlers may clear HoldPlayer. In that case the release calls are
                    // sent right away even though the finger is still down, and the later touch-up
                    // skips them.
                    if (!touchInfo.HoldPlayer)
                    {
                        Gun.Stage.BulletTime.OnTouchRelease();
                        Gun.Stage.SkillShot.OnTouchRelease();
                    }
                }
            }
        }

        public void ClearStates()
        {
            for (int i = 0; i < MaxFingerId; ++i)
                OnTouchUp(mTouchInfo[i]);
            // The count is forced to zero after releasing every slot, so the slot states and the
            // count agree afterwards.
            mDownCount = 0;
        }
    }
}
