/*
 * Drives the main camera during a bullet-time replay. Prepare picks a random camera style and
 * plays its clips on the camera's own Animation, Return plays them backwards or cross-fades out,
 * and Clear snaps the camera back to the scene's view pose. PlayZoom drives a separate guide rig
 * instead: it plays a guide clip named from the player shape and shot animation, then puts a
 * CameraLerper on the guide object. The lerper eases the real camera toward the guide's animated
 * child and restores the gun's time rate when it is done. ShakeCamera uses the same guide object
 * to host a CameraShaker, and both helpers write the camera in LateUpdate.
 */
using System;
using UnityEngine;
using IxriVo;
using Random = UnityEngine.Random;

namespace GunStrider
{
    public class GunBulletTimeCamera
    {
        /// <summary>
        /// Length in seconds of each zoom's camera lerp; PlayZoom divides the zoom's replay-time
        /// duration by it to get the replay speed.
        /// </summary>
        const float ZoomCameraDuration = 3f;

        Camera mCamera;
        Transform mCamTm;
        Animation mAnim; // need component
        /// <summary>
        /// Style picked in Prepare and read again in Return, so Return must follow a Prepare.
        /// </summary>
        int mCameraType;

        GameObject mCameraGuide;
        Animation mGuideAnim;
        /// <summary>
        /// Animated child of the guide rig that the CameraLerper pulls the camera toward.
        /// </summary>
        Transform mFollowGuideTm;

        public GunBulletTimeCamera()
        {
            mCamera = Camera.main;
            mCamTm = mCamera.transform;
            mAnim = mCamTm.GetComponent<Animation>();

            mCameraGuide = GameObject.Find("CameraGuide");
            mGuideAnim = mCameraGuide.FindChild<Animation>("Guide");
            mFollowGuideTm = mGuideAnim.FindChild<Transform>("Camera001");
        }

        /// <summary>
        /// For a positive speed the first clip restarts from its start, and for a negative speed
        /// from its end, so it plays backwards. The other clips are queued behind it with the same
        /// speed and start point. A null or empty clip list does nothing.
        /// </summary>
        void PlayCameraAnim(Animation animComp, float speed, params string[] anim)
        {
            if ( anim == null || anim.Length == 0 )
                return;

            var mainClip = anim[0];
            // Stopping first makes a clip that is already playing restart from the reset time.
            if (animComp.IsPlaying(mainClip))
                animComp.Stop(mainClip);
            var animState = animComp[mainClip];
            animState.speed = speed;
            animState.normalizedTime = speed > 0 ? 0f : 1f;
            animComp.Play(mainClip);

            for ( int i = 1; i < anim.Length; ++i )
            {
                var queuedState = animComp.PlayQueued(anim[i]);
                queuedState.speed = speed;
                queuedState.normalizedTime = speed > 0 ? 0f : 1f;
            }
        }

        public void Prepare()
        {
            mAnim.enabled = true;
            // Styles 1 and 2 are single clips whose names carry the number; style 3 is a start
            // clip with a looping clip queued after it.
            mCameraType = LRandom.RandInt(1, 4);

            if ( mCameraType <= 2 )
            {
                PlayCameraAnim(mAnim, 1.5f, "BulletView_0" + mCameraType);
            }
            else if ( mCameraType == 3 )
            {
                PlayCameraAnim(mAnim, 0.4f, "BulletView_03_start", "BulletView_03_loop");
            }
        }

        public void Return()
        {
            if (mCameraType <= 2)
            {
                // Plays the same clip as Prepare at the negated speed, so the camera runs back to
                // where the clip began.
                PlayCameraAnim(mAnim, -1.5f, "BulletView_0" + mCameraType);
            }
            else if ( mCameraType == 3 )
            {
                mAnim.CrossFade("NormalView", 1f);
            }

            // The camera Animation is switched off one second later, which gives the reverse play
            // or cross-fade that long to act before the camera stays where it stopped.
            Gun.Stage.DelayedCall(1f, () => mAnim.enabled = false);
        }

        public void Tick(float deltaTime)
        {
        }

        /// <summary>
        /// Returns the rate the replay clock should run at while the zoom plays, which is the
        /// zoom's replay-time Duration divided by the three-second lerp. Duration 0.6 gives 0.2, so
        /// those 0.6 replay seconds take 3 real seconds. The caller resets the rate in onFinish.
        /// </summary>
        public float PlayZoom(BulletZoomCameraAction data, GunPlayer player, Vector3 targetPos, Action onFinish)
        {
            var duration = data.Duration;

            mGuideAnim.enabled = true;

            var animName = player.Anim.PlayBulletReplayZoom(data.AnimInfo);

            var guideTm = mCameraGuide.transform;
            guideTm.rotation = player.transform.rotation;
            var gun = player.AttachedGun;
            gun.SetTimeRate(1f, 0.1f);

            var cameraAnimName = string.Format("Bullet_{0}_{1}", player.ShapeId, animName);
            // One guide clip name gets a 90 degree field of view; every other clip zooms to 60.
            var fov = cameraAnimName == "Bullet_PC_Male_slow_01" ? 90 : 60;
            PlayCameraAnim(mGuideAnim, 1f, cameraAnimName);

            var lerper = mCameraGuide.GetOrAddComponent<CameraLerper>();
            // The gun's time rate set above is put back to 1, 1 only when the lerp finishes, just
            // before onFinish runs.
            lerper.LerpToGuide(mCamTm, mFollowGuideTm, ZoomCameraDuration, fov, 0.3f, () =>
            {
                gun.SetTimeRate(1f, 1f);
                onFinish();
            });

            return duration / ZoomCameraDuration;
        }

        public void Clear()
        {
            mAnim.enabled = false;

            mGuideAnim.enabled = false;
            var lerper = mCameraGuide.GetComponent<CameraLerper>();
            if (lerper != null)
                lerper.enabled = false;

            // For FOV and near plane these are the same values the CameraLerper writes at ratio 0;
            // the pose is the scene's stored view.
            mCamTm.position = GunSceneData.ViewCameraPos;
            mCamTm.rotation = GunSceneData.ViewCameraRot;
            mCamera.fieldOfView = CameraFovUtil.VertFov;
            mCamera.nearClipPlane = 1f;
        }

        public void ShakeCamera()
        {
            // The shaker starts after 0.6 seconds and moves the camera for 0.3 seconds with
            // strength 0.3.
            var shaker = mCameraGuide.GetOrAddComponent<CameraShaker>();
            shaker.Shake(mCamTm, 0.3f, 0.3f, 0.6f);
        }
    }

    /// <summary>
    /// Eases a camera onto a moving target transform for a fixed time, then hands control back and
    /// calls its finish callback once.
    /// </summary>
    class CameraLerper :MonoBehaviour
    {
        const float NearDist = 0.05f;
        Transform mCameraTm;
        Transform mDestTm;
        Camera mCamera;
        Action mOnFinish;
        float mDuration;
        float mFade;
        float mElapsed;
        float mDestFov;

        public CameraLerper()
        {
        }

        /// <summary>
        /// Re-enables the component and restarts elapsed time at zero, so the one lerper that
        /// GetOrAddComponent returns can be reused for each zoom.
        /// </summary>
        public void LerpToGuide(Transform cameraTm, Transform guideTm, float duration, float fov, float fade, Action onFinish)
        {
            enabled = true;
            mCameraTm = cameraTm;
            mDestTm = guideTm;
            mDuration = duration;
            mFade = fade;
            mElapsed = 0;
            mDestFov = fov;
            mCamera = cameraTm.GetComponent<Camera>();
            mOnFinish = onFinish;
        }

        /// <summary>
        /// Paused frames return before elapsed time accumulates, so a pause freezes the lerp.
        /// </summary>
        void LateUpdate()
        {
            if (Gun.Stage.IsPaused)
                return;

            mElapsed += Time.deltaTime;
            // The blend weight rises from 0 to 1 over the first fade seconds, stays at 1, falls
            // back over the last fade seconds, and is 0 once elapsed reaches the duration. With
            // duration 3 and fade 0.3, both elapsed 0.15 and elapsed 2.85 give 0.5.
            var ratio = 1f;
            if (mFade > 0f)
            {
                if (mElapsed < mFade)
                {
                    ratio = (mElapsed / mFade).Saturate();
                }
                else if (mDuration - mElapsed < mFade)
                {
                    ratio = ((mDuration - mElapsed) / mFade).Saturate();
                }
            }
            if (mElapsed >= mDuration)
            {
                ratio = 0f;
            }

            var destPos = mDestTm.position;
            // Lerping from the camera's current position each frame makes it chase the guide
            // rather than follow a fixed path; at ratio 0 it stays put.
            var destPosition = Vector3.Lerp(mCameraTm.position, destPos, ratio);
            // Rotation blends from looking at the fixed point (0, 0.7, 0) to the guide's rotation
            // turned 180 degrees about Y. The weight is ratio to the fourth power, which keeps the
            // look-at view until ratio is near 1: ratio 0.5 weights the guide only 0.0625. FOV
            // uses the same weight.
            var destLookRotation = Quaternion.LookRotation(new Vector3(0f, 0.7f, 0f) - destPosition);
            var destAnimRotation = mDestTm.rotation * Quaternion.Euler(0f, 180f, 0f);
            var destRotation = Quaternion.Slerp(destLookRotation, destAnimRotation, ratio.Pow(4f));
            var destFov = LMath.Lerp(CameraFovUtil.VertFov, mDestFov, ratio.Pow(4f));
            mCameraTm.position = destPosition;
            mCameraTm.rotation = destRotation;
            mCamera.fieldOfView = destFov;
            // The near clip plane follows the plain ratio, from 1 at ratio 0 to 0.05 at ratio 1.
            mCamera.nearClipPlane = LMath.Lerp(1f, NearDist, ratio);

            if (mElapsed >= mDuration)
            {
                // The callback runs before the component disables itself, on the same frame the
                // final ratio-0 pose is written.
                if (mOnFinish != null) 
                    mOnFinish();
                enabled = false;
            }
        }
    }

    /// <summary>
    /// Jitters a camera about the position it had when Shake was called, after a delay, and then
    /// puts it back there.
    /// </summary>
    class CameraShaker : MonoBehaviour
    {
        Transform mCameraTm;
        Vector3 mOrgPos;
        Vector3 mRightward;
        Vector3 mUpward;
        float mDuration;
        float mElapsed;
        float mPower;
        float mDelay;

        public void Shake(Transform cameraTm, float power, float duration, float delay)
        {
            enabled = true;
            mCameraTm = cameraTm;
            mDuration = duration;
            mElapsed = 0f;
            mPower = power;
            // Position and the right and up axes are captured once. The shake therefore moves
            // along fixed axes and overrides any other movement of the camera until it ends.
            mOrgPos = cameraTm.position;
            mUpward = cameraTm.up;
            mRightward = cameraTm.right;
            mDelay = delay;
        }

        void LateUpdate()
        {
            mDelay -= Time.deltaTime;
            if (mDelay > 0f)
                return;

            mElapsed += Time.deltaTime;
            // Cosine and sine terms at different frequencies give irregular offsets along the
            // captured right and up axes. The amplitude falls with the square of the remaining
            // fraction, so halfway through it is a quarter of the power.
            var y = LMath.Cos(mElapsed * 20 * 2.5f + 13) + LMath.Sin(mElapsed * 20 * 4.7f - 4) * 0.5f;
            var z = LMath.Cos(mElapsed * 20 * 3.0f + 19) + LMath.Sin(mElapsed * 20 * 5.1f + 9) * 0.5f;
            var shakeOffset = mPower * (1f - mElapsed / mDuration).Pow(2f) * (mRightward * y + mUpward * z);
            
            var pos = mOrgPos + shakeOffset;
            mCameraTm.position = pos;

            if (mElapsed >= mDuration)
            {
                // Restores the exact captured position rather than relying on the last offset
                // being zero.
                mCameraTm.position = mOrgPos;
                enabled = false;
            }
        }
    }
}
