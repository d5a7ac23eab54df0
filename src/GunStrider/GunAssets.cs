/*
 * Holds the assets and tuning curves assigned in the Unity inspector, and preloads the listed
 * sounds when the component starts. Gun.Init reads this component from the context object, so it
 * is reached through Gun.Assets.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using IxriVo;
using IxriVo.Unity;

namespace GunStrider
{
    public class GunAssets : MonoBehaviour
    {
        [Header("Materials")]
        public Material OpaqueMeshMat;
        public Material TransparentMeshMat;

        [Header("Misc")]
        public UnityEngine.Audio.AudioMixer AudioMixer;
        public TextAsset FobbidenWords;

        [Header("Sound")]
        public GunAudioAsset UISound1;
        public GunAudioAsset UISound2;
        public GunAudioAsset BuzzSound;
        public GunAudioAsset StageStart;

        [Header("Curves")]
        public AnimationCurve FinishSlowTime = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        public AnimationCurve DespawnAlpha = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        public AnimationCurve PartDestoryBack = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        public AnimationCurve PartDestoryHeight = AnimationCurve.Linear(0, 0, 1, 1);
        public AnimationCurve StageViewScroll = AnimationCurve.Linear(0, 0, 1, 1);
        public AnimationCurve BulletNoticeSlide = AnimationCurve.Linear(0, 0, 1, 1);
        public AnimationCurve BulletShotRhythm = AnimationCurve.Linear(0, 1, 1, 2);
                
        /// <summary>
        /// Preloads only the four sounds gathered here. Any other GunAudioAsset must be preloaded
        /// elsewhere. A slot left empty in the inspector would throw on Preload.
        /// </summary>
        private void Start()
        {
            GunAudioAsset[] audios = new[]
            {
                UISound1, UISound2, 
                BuzzSound,
                StageStart,
            };
            foreach (var audio in audios)
            {
                audio.Preload();
            }
        }
    }
}
