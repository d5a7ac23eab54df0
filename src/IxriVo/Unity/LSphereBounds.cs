/*
 * Approximates a shape with spheres fixed to bones, plus a pivot bone, and answers bound-box and
 * ray queries. Each sphere's centre is its offset transformed by its bone at call time, so results
 * follow the bones' current pose.
 */
using UnityEngine;

namespace IxriVo.Unity
{
    public class LSphereBounds : MonoBehaviour
    {
        [System.Serializable]
        public struct Sphere
        {
            public Transform Bone;
            public Vector3 Offset;
            public float Radius;
        };

        public Sphere[] Spheres;
        public Transform PivotBone;

        public LVector3 GetPivotPos()
        {
            return PivotBone.position;
        }

        /// <summary>
        /// Transforms each centre into the given frame, then adds the points centre minus and
        /// centre plus the radius on every axis. Scale(1.1f) is applied before returning. With no
        /// spheres, the box starts from LBoundBox.Empty() and gets no points.
        /// </summary>
        public LBoundBox GetBounds(Matrix4x4 worldToFrame)
        {
            var ret = LBoundBox.Empty();

            for (int i = 0; i < Spheres.Length; ++i)
            {
                LVector3 pos = Spheres[i].Bone.TransformPoint(Spheres[i].Offset);
                pos = worldToFrame.MultiplyPoint3x4(pos);
                LVector3 rad = new LVector3(Spheres[i].Radius);
                ret.Add(pos - rad);
                ret.Add(pos + rad);
            }
            ret.Scale(1.1f);
            return ret;
        }

        /// <summary>
        /// Builds the same box in world space, without any frame transform.
        /// </summary>
        public LBoundBox GetBounds()
        {
            var ret = LBoundBox.Empty();

            for(int i = 0; i < Spheres.Length; ++i)
            {
                LVector3 pos = Spheres[i].Bone.TransformPoint(Spheres[i].Offset);
                LVector3 rad = new LVector3(Spheres[i].Radius);
                ret.Add(pos - rad);
                ret.Add(pos + rad);
            }

            ret.Scale(1.1f);
            return ret;
        }

        /// <summary>
        /// Returns true on the first sphere hit and skips spheres whose centre lies behind the
        /// origin (t0 &lt; 0). Example: a ray from the origin along (0,0,1) and a sphere at (1,0,5)
        /// with radius 2 give t0 = 5 and a squared distance of 1 &lt; 4, so it hits.
        /// </summary>
        public bool Intersect(Ray ray)
        {
            for(int i=0; i < Spheres.Length; ++i)
            {
                var s = Spheres[i];
                Vector3 sphere_pos = s.Bone.TransformPoint(s.Offset);
                Vector3 diff = sphere_pos - ray.origin;
                float t0 = Vector3.Dot(ray.direction, diff);
                // Squared distance from the sphere centre to the line through the ray, compared with
                // the squared radius so no square root is needed.
                if(t0 >= 0 && (diff - t0 * ray.direction).sqrMagnitude < s.Radius * s.Radius)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
