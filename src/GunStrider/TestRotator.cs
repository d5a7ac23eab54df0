/*
 * A MonoBehaviour component whose only member is an empty constructor.
 */
using UnityEngine;

namespace GunStrider {
	public class TestRotator : MonoBehaviour {
		public TestRotator() {
		}
	}
}
