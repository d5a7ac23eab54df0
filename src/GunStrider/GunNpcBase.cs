using UnityEngine;

namespace GunStrider
{
	/// <summary>
	/// Common surface that spawners drive for each NPC: per-frame ticking, time rate, pause,
	/// activation and release.
	/// </summary>
	public abstract class GunNpcBase : MonoBehaviour
    {
		/// <summary>
		/// spawn된 순서 (index)
		/// [주의] 스포너 별로 다를 수 있다
		/// </summary>
		public int SpawnIndex;

        /// <summary>
        /// 현재 위치
        /// </summary>
        public abstract Vector3 Position { get; }

        /// <summary>
        /// 마우스(터치)가 자신을 가리켰는지 판별. 주변 약간의 틈새도 가리킨 것으로 판별할 것인가.
        /// </summary>
        public abstract bool CheckTouch(Ray ray, bool exact);

		/// <summary>
		/// 한 프레임마다 호출됨
		/// </summary>
		public abstract void Tick(float deltaTime);

		/// <summary>
		/// 오브젝트 파괴전 리소스 해제
		/// </summary>
		public abstract void Release();

		/// <summary>
		/// 게임 시간의 배속을 조정할 때 호출됨
		/// </summary>
		public abstract void SetTimeRate(float rate);

		/// <summary>
		/// 게임이 정지/활성화 될 때 호출됨
		/// </summary>
		public abstract void SetPause(bool paused);

		/// <summary>
		/// 소환/진입/필드에 나타남 처리. 더이상 호출되지 않을 경우 배속 등에서 제외되어 둔감화됨
		/// </summary>
		public abstract void SetActive(bool active);
	}
}
