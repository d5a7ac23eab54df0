/*
 * Base class for background prefabs. GunBackground sets its back-reference, calls Init, reads its
 * light projection and forwards spawn and bullet-time events to these virtual hooks, which do
 * nothing unless overridden.
 */
using UnityEngine;

namespace GunStrider
{
    public class GunBgBase : MonoBehaviour
    {
        public Vector3 EnterPoint;
        public Vector3 ExitPoint;

        protected GunBackground mBackground;
        public float BulletCylinderRadius = 5f;

        public void SetBackground(GunBackground bg)
        {
            this.mBackground = bg;
        }

        public virtual void Init() { }
        public virtual void Close() { }
        public virtual GunLightProjection GetLightProjection() { return GetComponent<GunLightProjection>(); }
        public virtual void OnPlayerSpawn(GunPlayer player) { }
        public virtual void OnNpcSpawn(int index, GunNpcBase npc) { }
        public virtual void OnBulletTime(BulletStep step) { }
    }
}
