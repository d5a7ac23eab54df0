/*
 * Each frame, in the editor as well as in play, holds the named Animation clip at normalized Time
 * (0 to 1) and samples that pose.
 */
using UnityEngine;
using IxriVo;

namespace GunStrider {
	[ExecuteInEditMode]
	public class AnimTime : MonoBehaviour {
		[Range(0f, 1f)]
		public float Time;
		public string Name;

		void Update() {
			var anim = GetComponent<Animation>();

			if(Name.IsValid() && anim != null) {
				var state = anim[Name];
				if(state != null) {
					state.enabled = true;
					state.weight = 1f;
					state.normalizedSpeed = 0;
					state.normalizedTime = Time;

					anim.Sample();
				}
			}
		}
	}
}
