/*
 * Handles touch input on a lobby model: dragging spins the current target, a quick release keeps
 * it spinning with decaying speed, and a click makes a player shoot, a gun flash its muzzle or
 * another asset tick. SetPlayer, SetGun or SetEtcAsset pick the target, and mTm is always the
 * transform that rotates. Two touchpads can be linked so clicks and drag rotation on one are
 * mirrored on the other.
 */
using IxriVo;
using UnityEngine;

namespace GunStrider
{
    // The modelViewer always keeps this component.
    public class GunModelTouchpad : MonoBehaviour
    {
        // Constants
        const float ReturnToIdleTime = 3.0f;

        // Options
        public bool DragToRotate { get; set; }
        public bool ClickToShot { get; set; }
        public float AutoRotate { get; set; }
        public bool ReturnToIdle { get; set; }

        // Data Members
        GunPlayer mPlayer;
        GunGunMesh mGun;
        Transform mEtcAsset;
        Transform mTm;

        float mDragSpeed;
        bool mDragging;
        float mDragTime;

        float mIdleTime;    

        GunModelTouchpad mLinkedTouchPad; // Sometimes two GunTouchpad are linked.

        public GunModelTouchpad()
        {
            DragToRotate = true;
            ClickToShot = true;
            ReturnToIdle = true;
        }

        public void SetMode(bool dragToRotate = true, bool clickToShot = true, float autoRotate = 0.0f)
        {
            DragToRotate = dragToRotate;
            ClickToShot = clickToShot;
            AutoRotate = autoRotate;
        }

        public void SetPlayer(GunPlayer player)
        {
            mPlayer = player;
            mGun = null;
            mTm = player.transform;
        }

        public void SetGun(GunGunMesh gun)
        {
            mPlayer = null;
            mGun = gun;
            mTm = gun.transform;
        }

        public void SetEtcAsset(Transform asset)
        {
            mPlayer = null;
            mGun = null;
            mEtcAsset = asset;
            mTm = asset;
        }

        void ClickAction()
        {
            // mEtcAsset is not cleared by SetPlayer or SetGun; testing player, then gun, then
            // asset keeps the most recently set target in charge.
            if (mPlayer != null)
            {
                // The angle runs from -1.5π to -0.5π, so the shot sweeps the half of the ground
                // plane with z ≤ 0: -π gives (0, 0, -1) and the ends give (1, 0, 0) and (-1, 0,
                // 0).
                float dir = LRandom.RandFloat(-LMath.PI * 1.5f, -LMath.PI0_5);
                var bulletDir = new Vector3(LMath.Sin(dir), 0, LMath.Cos(dir));
                mPlayer.Anim.Shoot(bulletDir);

                // Update counts this down and puts the player back to idle three seconds after the
                // last shot.
                if (ReturnToIdle)
                    mIdleTime = ReturnToIdleTime;
            }
            else if (mGun != null)
            {
                mGun.EnqueMuzzleEffect(0f);
            }
            else if (mEtcAsset != null)
            {
                var tickScaler = mEtcAsset.GetComponent<GunTickScaler>();
                if (tickScaler != null)
                    tickScaler.Tick();
            }
        }
        void OnClick()
        {
            if (ClickToShot)
                ClickAction();

            // 링크된 다른 뷰의 이펙트도 재생
            if (mLinkedTouchPad != null)
                mLinkedTouchPad.OnLinkedClick();
        }

        /// <summary>
        /// Linked handlers do not forward again, which keeps the two touchpads from calling each
        /// other endlessly.
        /// </summary>
        void OnLinkedClick()
        {
            if (ClickToShot)
                ClickAction();
        }

        void OnDragStart()
        {
            mDragging = true;
        }

        void OnDrag(Vector2 delta)
        {
            if (DragToRotate)
            {
                // A drag across the full screen width turns 360°, e.g. 54 px on a 1080 px screen
                // turns 18°; any drag also stops automatic rotation.
                float rotX = 360f * delta.x / Screen.width;
                var rot = mTm.localRotation.eulerAngles;
                rot.y -= rotX;
                mTm.localRotation = Quaternion.Euler(rot);
                mDragSpeed = delta.x / Time.deltaTime;
                mDragTime = Time.time;
                AutoRotate = 0;

                // Sync other
                if (mLinkedTouchPad != null)
                    mLinkedTouchPad.OnLinkedDrag(rot);
            }
        }

        // DragTouchpad에 대한 응답
        void OnLinkedDrag(Vector3 rot)
        {
            // Copies the absolute rotation rather than the delta, so both models end at the same
            // angle.
            if (DragToRotate)
            {
                AutoRotate = 0;
                mTm.localRotation = Quaternion.Euler(rot); //동기화
            }
        }
    
        void OnDragEnd()
        {
            mDragging = false;
            // A pause longer than 0.1 s before release cancels the fling.
            if (Time.time - mDragTime > 0.1f)      //딜레이 체크
                mDragSpeed = 0;
        }

        void Update()
        {
            if (!mDragging && LMath.Abs(mDragSpeed) > 1)
            {
                // Inertia replays OnDrag with the remaining speed, which also keeps a linked
                // touchpad in sync; damping by 0.9 per frame brings 3375 px/s under 1 in about 77
                // frames.
                OnDrag(new Vector2(mDragSpeed * Time.deltaTime, 0));
                mDragSpeed *= 0.9f;
            }

            if (AutoRotate != 0)
            {
                var rot = mTm.localRotation.eulerAngles;
                // A positive value lowers the yaw by that many degrees per second; the -30 set by
                // the model viewer raises it by 30° per second.
                rot.y -= AutoRotate * Time.deltaTime;
                mTm.localRotation = Quaternion.Euler(rot);
            }

            if (mPlayer != null && mIdleTime > 0)
            {
                mIdleTime -= Time.deltaTime;
                if (mIdleTime <= 0)
                    mPlayer.Anim.ReturnToIdle();
            }
        }

        // 예) 다른  GunTouchpad 가 클릭되면 현재 Touch Component에 OnLinkedClick() 호출
        public void Link(GunModelTouchpad otherTouchpad)
        {
            mLinkedTouchPad = otherTouchpad;
            // Linking is mutual; passing null only clears this side.
            if (otherTouchpad != null)
                otherTouchpad.mLinkedTouchPad = this;
        }
    }
}
