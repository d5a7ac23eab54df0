/*
 * Simulates a hanging strip of 30 points pinned at an offset on BaseBone and draws it as a ribbon
 * mesh. Each Update rebuilds the bone-based frame and the collision spheres, then advances a
 * Verlet step in substeps of at most 0.02 seconds. After each substep a constraint pass limits
 * segment length, keeps points above the object's height and outside the spheres, and allows at
 * most 40 degrees of bend per joint. The same pass updates a side vector per point, which
 * RegenerateMesh smooths and uses to widen each point into three vertices. GetPositions hands the
 * points to other components such as the trail effect.
 */
using System;
using IxriVo;
using IxriVo.Unity;
using UnityEngine;
namespace GunStrider
{
    public class GunMuffler : MonoBehaviour
    {
        public const int MufflerLength = 30;
        private const float SimulationStep = 0.02f;
        private const float ConeAngle = 40;

        public Transform BaseBone;
        public Vector3 Offset;

        public float Length = 1.3f;
        public float Width = 0.1f;
        /// <summary>
        /// Read from lossyScale.x in Awake and again each Update; it scales segment length, width
        /// and sphere radii.
        /// </summary>
        private float mScale = 1f;

        public Vector3 Bias;
        public float Damping = 0.5f;
        public float Gravity = 2f;
        public GameObject NeckPart;
        public GameObject HidePart;

        private Transform mTm;

        private MeshFilter mFilter;
        private LRRMesh mMesh;

        private float mGround;
        /// <summary>
        /// mPos holds current positions and mOld the positions before the last substep; their
        /// difference is the Verlet velocity.
        /// </summary>
        private LVector3[] mPos;

        private LVector3[] mOld;
        /// <summary>
        /// Half-width vectors per point, pointing toward the right edge of the ribbon.
        /// </summary>
        private LVector3[] mSide;

        private LSphereBounds mCollision;
        private Collision[] mCollisionCache;

        private float mConeCos;
        private float mConeSin;
        private LVector3 mPivot;
        private LVector3 mForward;
        private LVector3 mRight;

        private float mShake;
        private float mShakeTarget;
        private LVector3 mShakeForce;

        /// <summary>
        /// Nullable so the very first SetEnable call always applies, whichever value it passes.
        /// </summary>
        private bool? mEnabled;
        private float mTimeRate = 1f;

        public void SetEnable(bool value)
        {
            if (mEnabled == value)
            {
                return;
            }
            this.mEnabled = value;

            gameObject.SetActive(value);
            if (NeckPart != null)
            {
                this.NeckPart.SetActive(value);
            }
            if (HidePart != null)
            {
                // HidePart is shown exactly while the strip is hidden.
                this.HidePart.SetActive(!value);
            }
        }

        void Awake()
        {
            this.mTm = transform;
            this.mScale = mTm.lossyScale.x;

            this.mCollision = GetComponent<LSphereBounds>();
            if (mCollision != null)
            {
                // One cache entry per sphere, refilled on every Simulate; it stays null without
                // LSphereBounds, and then the sphere tests are skipped.
                this.mCollisionCache = new Collision[mCollision.Spheres.Length];
            }

            this.mFilter = GetComponent<MeshFilter>();
            var rend = GetComponent<MeshRenderer>();
            var mat = rend.material;

            var angle = LMath.DegToRad(ConeAngle);
            // 40 degrees gives a cosine of about 0.766 and a sine of about 0.643; the cone clamp
            // in DoConstraints uses both.
            this.mConeCos = LMath.Cos(angle);
            this.mConeSin = LMath.Sin(angle);

            InitPoints();
            InitMesh();
        }

        void InitPoints()
        {
            mPos = new LVector3[MufflerLength];
            mOld = new LVector3[MufflerLength];
            mSide = new LVector3[MufflerLength];

            GetFrameAxis();

            var seg = Length / MufflerLength;
            for (var i = 0; i < MufflerLength; i++)
            {
                // The points start in a straight line along mForward, spaced Length/30 apart, for
                // example 1.3/30 ≈ 0.043.
                mPos[i] = mPivot + mForward * i * seg;
            }

            // Copying positions into mOld gives zero initial velocity; Simulate(0.5) then lets the
            // strip settle under gravity over about 25 substeps before the first frame.
            Array.Copy(mPos, mOld, MufflerLength);
            Simulate(0.5f);
        }

        void InitMesh()
        {
            var uvs = new Vector2[MufflerLength * 3];
            var idx = 0;
            for (var j = 0; j < MufflerLength; j++)
            {
                for (var i = 0; i < 3; i++)
                {
                    // Three columns per point: u is 0, 0.5 and 1 for left, center and right, and v
                    // runs from 0 at the root to 1 at the tip.
                    uvs[idx++] = new Vector2(i / 2f, j / (MufflerLength - 1f));
                }
            }

            // 29 row gaps × 2 column gaps × 2 triangles × 3 indices = 348 entries.
            var tris = new int[(MufflerLength - 1) * 2 * 3 * 2];
            idx = 0;
            for (var j = 1; j < MufflerLength; j++)
            {
                for (var i = 1; i < 3; i++)
                {
                    var idx2 = j * 3 + i;
                    var idx2_1 = idx2 - 1;
                    var idx1 = idx2 - 3;
                    var idx1_1 = idx2_1 - 3;
                    // For j=1, i=1 this gives idx2=4, idx2_1=3, idx1=1 and idx1_1=0, which
                    // produces triangles 0-1-4 and 4-3-0.
                    tris[idx++] = idx1_1;
                    tris[idx++] = idx1;
                    tris[idx++] = idx2;
                    tris[idx++] = idx2;
                    tris[idx++] = idx2_1;
                    tris[idx++] = idx1_1;
                }
            }

            this.mMesh = new LRRMesh(2, MufflerLength * 3);
            for (var i = 0; i < 2; i++)
            {
                Vector3[] verts;
                // Get is called once for each of the two buffers requested from LRRMesh, so every
                // mesh it hands out has uvs, triangles and a fixed bounds box; RegenerateMesh
                // later replaces only the vertices.
                var mesh = mMesh.Get(out verts);
                mesh.vertices = verts;
                mesh.uv = uvs;
                mesh.triangles = tris;
                mesh.bounds = new Bounds(new Vector3(0, 1, 0), new Vector3(1, 2, 1));
            }
        }

        void GetCollisionSpheres()
        {
            if (mCollision != null)
            {
                var cs = mCollision.Spheres;
                for (var i = 0; i < cs.Length; i++)
                {
                    mCollisionCache[i].Center = cs[i].Bone.TransformPoint(cs[i].Offset);
                    mCollisionCache[i].Radius = cs[i].Radius * mScale;
                }
            }
        }

        void Update()
        {
            this.mScale = mTm.lossyScale.x;
            Simulate(Time.deltaTime);
            RegenerateMesh();
        }

        void GetFrameAxis()
        {
            this.mPivot = BaseBone.TransformPoint(Offset);
            // mRight follows the bone's forward axis, and mForward is the horizontal direction
            // perpendicular to it, from the cross product with world up.
            this.mRight = BaseBone.forward;
            this.mForward = mRight.Cross(Vector3.up).Normal;
        }

        public void SetTimeRate(float timeRate)
        {
            this.mTimeRate = timeRate;
        }

        void Simulate(float dt)
        {
            GetFrameAxis();
            GetCollisionSpheres();
            // The ground plane is the object's own height, not a physics query.
            mGround = mTm.position.y;

            // The root is re-pinned on every call; physics and constraints only move points from
            // index 1 on.
            mPos[0] = mPivot;

            mShake = Mathf.MoveTowards(mShake, mShakeTarget, dt * 3f);
            // The shake force is a sideways sway of sin(13t) along mRight plus a forward push of
            // (1+sin 7t)/2, which ranges from 0 to 1; both are scaled by mShake, which eases
            // toward its target at 3 per second.
            mShakeForce = mShake * (mRight * LMath.Sin(Time.time * 13f) + mForward * (1f + LMath.Sin(Time.time * 7f)) * 0.5f);

            float subDt;
            // For example, dt 0.05 runs substeps of 0.02, 0.02 and 0.01; any leftover below 0.001
            // is dropped.
            while (dt > 0.001f)
            {
                subDt = LMath.Min(dt, SimulationStep);
                ApplyPhysics(subDt);
                DoConstraints();
                dt -= subDt;
            }

            HandleVibration();
        }

        void ApplyPhysics(float dt)
        {
            var grav = new LVector3(0, -Gravity, 0);

            // The points that make up the rope at the current and old positions
            for (var i = 1; i < MufflerLength; i++)
            {
                // The movement since the previous substep acts as velocity; with Damping 0.5, half
                // of it is kept. Gravity is scaled by mTimeRate, but the shake force is not.
                var velocity = mPos[i] - mOld[i];
                mOld[i] = mPos[i];
                mPos[i] += Damping * velocity + grav * dt * mTimeRate + mShakeForce * dt;
            }
        }

        void DoConstraints()
        {
            // oldDir starts as mForward, so the first segment's bend is measured against the bone
            // frame.
            var oldDir = this.mForward;
            var segLength = Length / MufflerLength * mScale;
            this.mSide[0] = this.mRight * Width / 2 * mScale;

            for (var i = 1; i < MufflerLength; i++)
            {
                var prev = mPos[i - 1];
                var curr = mPos[i];
                var diff = curr - prev;
                var currDist = diff.Length;
                var currDir = diff / currDist;

                // Segments are only shortened to segLength; shorter segments are not stretched
                // back out.
                if (currDist > segLength)
                {
                    currDist = segLength;
                    curr = prev + currDir * currDist;
                }

                var collided = false;
                if (curr.Y < mGround)
                {
                    curr.Y = mGround;
                    collided = true;
                }

                if (mCollisionCache != null)
                {
                    for (var j = 0; j < mCollisionCache.Length; j++)
                    {
                        var center = mCollisionCache[j].Center;
                        var radius = mCollisionCache[j].Radius;

                        var radiusDiff = curr - center;
                        var radiusDist = radiusDiff.Length;
                        if (radiusDist < radius)
                        {
                            // A point inside a sphere is pushed out along the line from the center
                            // to radius + 0.01.
                            curr = center + radiusDiff * (radius + 0.01f) / radiusDist;
                            collided = true;
                        }
                    }
                }

                // The cone limit is skipped for collided points so it doesn't undo the push-out.
                if (!collided)
                {
                    var dot = oldDir.Dot(currDir);
                    if (dot < mConeCos)
                    {
                        var axis1 = oldDir;
                        var axis2 = axis1.Cross(currDir);
                        // axis3 is the unit part of currDir perpendicular to oldDir, so the
                        // rebuilt direction stays in the same plane, exactly 40 degrees from
                        // oldDir, and keeps the segment's length.
                        var axis3 = axis2.Cross(axis1).Normal;
                        currDir = axis1 * mConeCos + axis3 * mConeSin;
                        curr = prev + currDir * currDist;
                    }
                }

                // The cross product of two unit directions has a length equal to the sine of the
                // bend angle; it is flipped to agree with the previous side so the ribbon doesn't
                // twist over.
                var currSide = oldDir.Cross(currDir);
                if (currSide.Dot(mSide[i - 1]) < 0)
                {
                    currSide = -currSide;
                }
                var lenSide = currSide.Length;
                // Only bends sharper than 30 degrees (sine 0.5) replace the side vector; gentler
                // bends keep the value stored earlier.
                if (lenSide > 0.5f)
                {
                    this.mSide[i] = currSide * (Width / 2 * mScale / lenSide);
                }

                oldDir = currDir;
                this.mPos[i] = curr;
            }
        }

        void HandleVibration()
        {
            for (var i = 1; i < MufflerLength; i++)
            {
                // Points that moved less than 0.01 over the last substep are pulled halfway back
                // toward their previous position, which damps small jitter while the strip is at
                // rest.
                var diff = mPos[i] - mOld[i];
                if (diff.Length < 0.01f)
                {
                    this.mPos[i] = (this.mPos[i] + this.mOld[i]) * 0.5f;
                }
            }
        }

        public void Interpolate(float currRot, float destRot)
        {

        }

        void RegenerateMesh()
        {
            // calc vertices
            Vector3[] verts;
            var mesh = mMesh.Get(out verts);
            var idx = 0;

            // The outer vertices are shifted back by Width·scale/8 against mForward, which gives
            // the ribbon a shallow fold along its center line.
            var sideOffset = (Vector3)(-mForward * Width * mScale / 8f);
            for (var i = 1; i < MufflerLength; i++)
            {
                // Each side vector is blended 20% toward the one before it, from the root down;
                // the result is stored, so the smoothing builds up across frames.
                mSide[i] = LVector3.Lerp(mSide[i], mSide[i - 1], 0.2f);
            }
            for (var i = 0; i < MufflerLength; i++)
            {
                var pos = (Vector3)mPos[i];
                var side = (Vector3)mSide[i];
                verts[idx++] = pos - side + sideOffset;
                verts[idx++] = pos;
                verts[idx++] = pos + side + sideOffset;
            }
            mesh.vertices = verts;

            this.mFilter.mesh = mesh;
        }

        public Vector3[] GetPositions()
        {
            // Returns a new array on every call, since callers such as the trail effect keep the
            // result.
            var ret = new Vector3[MufflerLength];
            for (var i = 0; i < MufflerLength; i++)
            {
                ret[i] = mPos[i];
            }
            return ret;
        }

        public void SetShakeAmount(float shake)
        {
            this.mShakeTarget = shake;
        }

        private struct Collision
        {
            public LVector3 Center;
            public float Radius;
        }
    }
}
