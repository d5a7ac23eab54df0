/*
 * Scene test harness: on start it caps the frame rate, finds the GunPlayer, builds its animation
 * driver from the player's muzzle data text and loads a gunshot sound; each left click then shoots
 * toward LRandom.RandVector() and plays that sound.
 */
using UnityEngine;
using IxriVo;

namespace GunStrider {
    public class GunSceneTest :MonoBehaviour {
        private GunPlayer player;
        private GunPlayerAnim playerAnim;
        private GunAudioAsset sound;

        private void Awake() {
            Debug.Log("SceneTest Started");
            Application.targetFrameRate = 60;

            this.player = FindObjectOfType<GunPlayer>();
            this.playerAnim = new GunPlayerAnim(this.player, this.player.GunMuzzleData.text);
            Gun.LocalData = new GunLocalData();
            this.sound = GunAudioAsset.Load("GunShot/Sound_GunShot_Glock");
        }

        private void Update() {
            if (Input.GetMouseButtonDown(0)) {
                this.playerAnim.Shoot(LRandom.RandVector());
                this.sound.Play(1f);
            }
        }
    }
}
