/*
 * Drives a full-screen slow-motion post effect: after Open its wave ring grows over 0.8 seconds,
 * and after Close it shrinks over 0.8 seconds, at which point the component disables itself.
 * Update animates the wave radius and a decaying flash, and OnRenderImage passes those and the
 * inspector sliders to a private copy of the material. Each rendered frame is also copied into a
 * smaller texture that the next frame's pass reads back, giving the shader a feedback image of the
 * previous frame.
 */
using IxriVo;
using IxriVo.Unity;
using UnityEngine;

namespace GunStrider
{
    public class GunBulletTimePP : MonoBehaviour
    {
        private const float MaxRadius = 0.8f;
        private const float OpenDuration = 0.8f;

        public Material Effect;

        [Range(0, 1)]
        public float BlurAmount = 0.8f;

        [Range(0, 1)]
        public float NoiseAmount = 0.5f;
        [Range(0, 1)]
        public float NoiseSize = 0.5f;

        [ColorUsage(false, true, 0f, 8f, 0.1f, 3f)]
        public Color ColorTint = new Color(1, 1, 1.1f);

        [Range(0, 1)]
        public float FlowAmount = 0.5f;

        [Range(0, 1)]
        public float WaveThickness = 0.6f;

        private Material mEffectInst;

        [Range(0, 1)]
        public float WaveRadius;
        private float mWaveSpeed;
        private bool mWaveOn;

        private RenderTexture mPrevScene;

        private float mFlashTint;

        void Awake()
        {
            // The shared Effect material is copied so keywords and parameters set every frame
            // leave the asset untouched; OnDestroy releases this copy and the feedback texture.
            this.mEffectInst = new Material(Effect);
            // The feedback texture is about two thirds of the screen size, for example about 1280
            // for a 1920-wide screen, passed through LMath.Align with 4.
            var w = LMath.Align(LMath.Round(Screen.width * 0.6667f), 4);
            var h = LMath.Align(LMath.Round(Screen.height * 0.6667f), 4);
            this.mPrevScene = new RenderTexture(w, h, 0, RenderTextureFormat.ARGB32);
        }

        void OnDestroy()
        {
            Destroy(this.mPrevScene);
            Destroy(this.mEffectInst);
        }

        public void Open()
        {
            this.WaveRadius = 0;
            // A speed of 1/0.8 = 1.25 per second takes the clamped radius from 0 to 1 in 0.8
            // seconds.
            this.mWaveSpeed = 1f / OpenDuration;
            this.enabled = true;
        }

        public void Close()
        {
            // Close restarts from full radius and counts on Update to disable the component once
            // the radius clamps to 0, so the component has to be enabled for the shrink to run.
            this.WaveRadius = 1;
            this.mWaveSpeed = -1f / OpenDuration;
        }

        public void CloseImmediately()
        {
            this.WaveRadius = 0;
            // With Update no longer running, the BULLET_WAVE keyword keeps its last state until
            // the next Open.
            this.enabled = false;
        }

        public void Flash()
        {
            mFlashTint = 1;
        }

        void Update()
        {
            WaveRadius += Time.deltaTime * mWaveSpeed;
            WaveRadius = LMath.Saturate(WaveRadius);

            // BULLET_WAVE is on while the radius is below 1, so it is active while growing and
            // shrinking and off once fully open; the keyword is only touched when this state
            // changes.
            var waveOn = WaveRadius < 1;
            if (this.mWaveOn != waveOn)
            {
                this.mWaveOn = waveOn;
                if (this.mWaveOn)
                {
                    mEffectInst.EnableKeyword("BULLET_WAVE");
                }
                else
                {
                    mEffectInst.DisableKeyword("BULLET_WAVE");
                }
            }

            if (WaveRadius == 0 && mWaveSpeed < 0)
            {
                this.enabled = false;
            }

            if (mFlashTint > 0)
            {
                // A flash falls from 1 to 0 in about a third of a second.
                this.mFlashTint -= Time.deltaTime * 3f;
                if (mFlashTint < 0)
                {
                    this.mFlashTint = 0;
                }
            }
        }

        private void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            var rt = dest;
            // When rendering straight to the screen, dest is null, so a temporary texture with the
            // source's size and format takes the output and is copied to dest and released at the
            // end.
            if (dest == null)
            {
                rt = RenderTexture.GetTemporary(src.width, src.height, 0, src.format);
            }
            // With the defaults: x is radius times 0.8, y is 0.1 for blur 0.8, z is 5.5 for noise
            // size 0.5, and w is 0.25 for noise amount 0.5.
            mEffectInst.SetVector(LUnityConst.Property_Param, new Vector4(WaveRadius * MaxRadius, LMath.Lerp(0.5f, 0f, BlurAmount), LMath.Lerp(10f, 1f, NoiseSize), LMath.Lerp(0f, 0.5f, NoiseAmount)));
            // Two fresh random values are sent every frame; z is 0.003 for flow 0.5, and w is
            // 1/0.244, about 4.1, for thickness 0.6, so a thicker wave gives a smaller reciprocal.
            mEffectInst.SetVector(LUnityConst.Property_Param2, new Vector4(LRandom.RandFloat(), LRandom.RandFloat(), LMath.Lerp(0.001f, 0.005f, FlowAmount), 1 / LMath.Lerp(0.01f, 0.4f, WaveThickness)));

            // A flash pushes the tint toward HDR white 8 and alpha toward 1.5, and both fall back
            // as the flash decays.
            var ccTint = Color.LerpUnclamped(ColorTint, new Color(8, 8, 8), this.mFlashTint);
            ccTint.a = this.mFlashTint * 1.5f;
            mEffectInst.SetColor(LUnityConst.Property_ColorTint, ccTint);

            mEffectInst.SetTexture(LUnityConst.Property_PrevTexture, mPrevScene);

            Graphics.Blit(src, rt, mEffectInst);
            // The output is copied into the feedback texture after the effect pass, so the next
            // frame reads this frame's result; DiscardContents lets Unity skip keeping old
            // contents that are about to be overwritten.
            mPrevScene.DiscardContents(true, true);
            Graphics.Blit(rt, mPrevScene);

            if (rt != dest)
            {
                Graphics.Blit(rt, dest);
                RenderTexture.ReleaseTemporary(rt);
            }
        }
    }
}
