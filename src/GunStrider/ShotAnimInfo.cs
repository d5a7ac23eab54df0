using UnityEngine;

namespace GunStrider
{
	public class ShotAnimInfo
	{
		public ShotAnimType Type;			// 애니메이션 종류
		public Vector3 TargetPos;			// 발사 대상 위치
		public string AnimName;				// 애니메이션 entry 명
		public float FaceRot;				// [테스트에서만 사용] 바라보는 각도 강제 조정값
	}
}
