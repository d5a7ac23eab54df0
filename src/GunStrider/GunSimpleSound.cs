/*
 * Plays Clip once on a newly added AudioSource after Delay seconds, with a random pitch between
 * 0.9 and 1.1, and does nothing when Clip is null.
 */
using System.Collections;
using UnityEngine;
using IxriVo;

namespace GunStrider {

//------------------------------------------------
// 아주 간단한 오디오 클립 플레이어
//------------------------------------------------
public class GunSimpleSound : MonoBehaviour {
	public AudioClip Clip;
	public float Delay;

	IEnumerator Start() {
		if (Clip == null)
			yield break;

		yield return new WaitForSeconds(Delay);
		
		var comp = gameObject.AddComponent<AudioSource>();
		comp.bypassEffects = true;
		comp.clip = Clip;
		comp.playOnAwake = false;
		comp.pitch = LRandom.RandFloat(0.9f, 1.1f);
		comp.Play();
	}
}

} // namespace GunStrider
