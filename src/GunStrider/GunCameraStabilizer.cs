/*
 * Each LateUpdate rebuilds the rotation from the current forward direction with world up, removing
 * roll but keeping the view direction.
 */
using UnityEngine;

namespace GunStrider
{
	public class GunCameraStabilizer : MonoBehaviour
	{
		Transform mTm;
		
		void Awake()
		{
			mTm = transform;
		}
		
		void LateUpdate()
		{
			Vector3 look = mTm.forward;
			
			/* control only tilt angle */
			mTm.rotation = Quaternion.LookRotation(look, Vector3.up);
		}
	}
}
