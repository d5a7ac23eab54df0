// Stand-in for UnityEngine's colliders: Collider, BoxCollider (ray test against the box in world space) and RaycastHit.
using System;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public class Collider : Component
    {
        public bool enabled = true;

        public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = new Vector3(0, 0, 0);
        public Vector3 size = new Vector3(1, 1, 1);

        // Slab test in the box's local space; the ray's parameter is the same in both spaces, as the
        // transform is affine, so the hit distance is measured along the world ray.
        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!enabled || !gameObject.activeInHierarchy)
                return false;
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            float tMin = 0, tMax = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z;
                float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float ci = i == 0 ? center.x : i == 1 ? center.y : center.z;
                float hi = 0.5f * Math.Abs(i == 0 ? size.x : i == 1 ? size.y : size.z);
                if (di == 0)
                {
                    if (oi < ci - hi || oi > ci + hi)
                        return false;
                    continue;
                }
                float t1 = (ci - hi - oi) / di, t2 = (ci + hi - oi) / di;
                if (t1 > t2)
                {
                    float t = t1; t1 = t2; t2 = t;
                }
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                    return false;
            }
            hitInfo.distance = tMin;
            hitInfo.point = ray.origin + ray.direction * tMin;
            hitInfo.collider = this;
            return true;
        }
    }
}
