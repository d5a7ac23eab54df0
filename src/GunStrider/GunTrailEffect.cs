/*
 * Builds a swept trail mesh from a history of point snapshots, taken either from a GunMuffler's
 * points or from the Sources transforms with their offsets. Each Update adds a snapshot at the
 * front of mControls if it moved enough, shrinks the trail length over time, and trims snapshots
 * beyond that length. RegenerateMesh then resamples the history into TrailCount evenly spaced rows
 * by interpolating between neighbouring snapshots. Interpolate queues extra rotated snapshots for
 * the next frame, so a large turn leaves a curved trail instead of a straight jump.
 */
using IxriVo;
using IxriVo.Unity;
using System.Collections.Generic;
using UnityEngine;

namespace GunStrider
{
    public class GunTrailEffect : MonoBehaviour
    {
        private const float InterpolateAngle = 10f;
        public Transform[] Sources;
        public Vector3[] SourceOffsets;
        public GunMuffler Muffler;

        MeshFilter mFilter;
        LRRMesh mMesh;
        private int mSeg;

        /// <summary>
        /// Newest snapshot first; each entry's MaxDist is the largest point distance to the entry
        /// after it. OnEnable and Clear leave exactly one entry.
        /// </summary>
        private List<Control> mControls = new List<Control>();
        /// <summary>
        /// The current trail length: the sum of added distances minus decay, capped at MaxDist.
        /// </summary>
        private float mTotalDist = 0;

        public float FollowSpeed = 10f;
        public float MaxDist = 2f;
        public int TrailCount = 30;

        private bool mNeedInterpolate;
        private float mInterpolateFromRot;
        private float mInterpolateDestRot;
        private Material mMaterial;
        private float mTimeRate = 1f;

        private void Awake()
        {
            // With a Muffler set, Sources are ignored and each snapshot has 30 points.
            mSeg = Muffler != null ? GunMuffler.MufflerLength : this.Sources.Length;
            mFilter = GetComponent<MeshFilter>();
            var rend = GetComponent<MeshRenderer>();
            mMaterial = rend.material;
            InitMesh();
        }

        private void OnEnable()
        {
            this.mControls.Clear();
            this.mTotalDist = 0;
            // The first snapshot gives AddControl something to measure the next one against.
            mControls.Add(GetCurrentControl());
        }

        private void OnDisable()
        {
            this.mFilter.mesh = null;
        }

        private void Update()
        {
            UpdateControl();
            RegenerateMesh();
        }

        void UpdateControl()
        {
            // The new snapshot is added before decay and trimming, so its distance counts this
            // frame.
            AddNewControl();
            UpdateFollowing();
            RemoveOldControl();
        }

        void AddNewControl()
        {
            if (mNeedInterpolate)
            {
                AddInterpolatedControls();
                this.mNeedInterpolate = false;
            }
            else
            {
                AddControl(GetCurrentControl());
            }
        }

        void AddControl(Control ctrl)
        {
            var newest = this.mControls[0];
            ctrl.MaxDist = GetMaxDistance(newest, ctrl);
            // Snapshots less than 0.01 from the newest are dropped, so a still source doesn't grow
            // the history.
            if (ctrl.MaxDist > 0.01f)
            {
                this.mControls.Insert(0, ctrl);
                this.mTotalDist += ctrl.MaxDist;
            }
        }

        public void SetTimeRate(float timeRate)
        {
            this.mTimeRate = timeRate;
        }

        void UpdateFollowing()
        {
            // Decay is proportional to length: length 1 with FollowSpeed 10 at 60 fps loses about
            // 0.167 per frame. The floor of 1 still clears short trails, so length 0.05 loses
            // about 0.0167 per frame.
            var speed = LMath.Max(this.mTotalDist * FollowSpeed, 1);
            var reduce = Time.deltaTime * mTimeRate * speed;
            if (reduce < this.mTotalDist)
            {
                mTotalDist -= reduce;
            }
            else
            {
                this.mTotalDist = 0;
            }

            // The cap applies after decay, so any added distance beyond MaxDist is lost.
            if (this.mTotalDist > MaxDist)
            {
                this.mTotalDist = MaxDist;
            }
        }

        void RemoveOldControl()
        {
            var dist = 0f;
            for (var i = 0; i < mControls.Count; i++)
            {
                dist += mControls[i].MaxDist;
                if (dist > mTotalDist)
                {
                    // Two snapshots past the one that crosses the length are kept, so
                    // RegenerateMesh has neighbours to step into; for example, 10 entries crossing
                    // at index 4 keep indices 0 to 6.
                    var rem = mControls.Count - i - 3;
                    if (rem > 0)
                    {
                        mControls.RemoveRange(i + 3, mControls.Count - i - 3);
                    }
                    break;
                }
            }
        }

        private Control GetCurrentControl()
        {
            Vector3[] src = null;
            if (this.Muffler != null)
            {
                src = Muffler.GetPositions();
            }
            else
            {
                src = new Vector3[mSeg];
                for (var i = 0; i < mSeg; i++)
                {
                    // Missing offsets count as zero, so SourceOffsets may be shorter than Sources.
                    var off = i >= this.SourceOffsets.Length ? Vector3.zero : SourceOffsets[i];
                    src[i] = Sources[i].TransformPoint(off);
                }
            }
            return new Control { Points = src };
        }

        float GetMaxDistance(Control a, Control b)
        {
            var max = 0f;
            for (var i = 0; i < mSeg; i++)
            {
                // Squared distances are compared, with a single square root taken at the end.
                var dist = (a.Points[i] - b.Points[i]).sqrMagnitude;
                if (max < dist)
                {
                    max = dist;
                }
            }
            return LMath.Sqrt(max);
        }

        void InitMesh()
        {
            var uvs = new Vector2[mSeg * TrailCount];
            var idx = 0;
            for (var i = 0; i < TrailCount; i++)
            {
                for (var j = 0; j < mSeg; j++)
                {
                    // u runs across the points, and v runs from 1 at the newest row to 0 at the
                    // oldest.
                    uvs[idx++] = new Vector2((float)j / (mSeg - 1), 1f - (float)i / (TrailCount - 1));
                }
            }

            // (TrailCount-1)·(mSeg-1) quads, each made of two triangles with three indices.
            var tris = new int[(TrailCount - 1) * (mSeg - 1) * 6];
            idx = 0;
            for (var j = 1; j < TrailCount; j++)
            {
                for (var i = 1; i < mSeg; i++)
                {
                    var idx2 = j * mSeg + i;
                    var idx2_1 = idx2 - 1;
                    var idx1 = idx2 - mSeg;
                    var idx1_1 = idx2_1 - mSeg;
                    tris[idx++] = idx1_1;
                    tris[idx++] = idx1;
                    tris[idx++] = idx2;
                    tris[idx++] = idx2;

                    tris[idx++] = idx2_1;
                    tris[idx++] = idx1_1;
                }
            }

            this.mMesh = new LRRMesh(2, mSeg * TrailCount);
            for (var i = 0; i < 2; i++)
            {
                Vector3[] verts;
                var mesh = mMesh.Get(out verts);
                mesh.vertices = verts;
                mesh.uv = uvs;
                mesh.triangles = tris;
                mesh.bounds = new Bounds(new Vector3(0, 1, 0), new Vector3(0.5f, 1, 0.5f));
            }
        }

        void RegenerateMesh()
        {
            // The trail is hidden while there is no second snapshot or its length is nearly zero.
            if (mControls.Count < 2 || mTotalDist < 0.01f)
            {
                mFilter.mesh = null;
                return;
            }
            Vector3[] verts;
            var mesh = mMesh.Get(out verts);

            // Rows are spaced evenly from the newest snapshot; for example, length 1.5 with 30
            // rows puts them 0.05 apart.
            var seg = mTotalDist / TrailCount;
            var idx = 0;
            var dist = 0f;
            var control = mControls[0];
            var segDist = control.MaxDist;
            var i = 0;
            var prevPoints = mControls[0].Points;
            var currPoints = mControls[1].Points;

            for (var j = 0; j < TrailCount; j++)
            {
                // The ratio places the row between snapshots i and i+1, whose gap is
                // mControls[i].MaxDist.
                var ratio = LMath.Saturate(dist / segDist);
                for (var k = 0; k < mSeg; k++)
                {
                    verts[idx++] = Vector3.Lerp(prevPoints[k], currPoints[k], ratio);
                }
                dist += seg;
                // Overshooting a gap moves on to the next pair and carries the leftover distance;
                // near the end, currPoints is clamped to the last snapshot.
                while (dist > segDist)
                {
                    dist -= segDist;
                    i++;
                    control = mControls[i];
                    segDist = control.MaxDist;
                    prevPoints = currPoints;
                    currPoints = mControls[LMath.Min(i + 1, mControls.Count - 1)].Points;
                }
            }
            mesh.vertices = verts;

            this.mFilter.mesh = mesh;
            // Alpha is LMath.Ratio of the length over 0 to 0.2, squared, so short trails fade out.
            this.mMaterial.SetFloat(LUnityConst.Property_Alpha, LMath.Pow(LMath.Ratio(mTotalDist, 0, 0.2f), 2));
        }

        public void Clear()
        {
            this.mControls.Clear();
            this.mTotalDist = 0;
            mControls.Add(GetCurrentControl());
        }

        public void Interpolate(float currRot, float destRot)
        {
            // Turns under 10 degrees are ignored; the flag is consumed by the next AddNewControl.
            if (LMath.Abs(currRot - destRot) < InterpolateAngle)
            {
                return;
            }
            this.mNeedInterpolate = true;
            this.mInterpolateFromRot = currRot;
            this.mInterpolateDestRot = destRot;
        }

        private void AddInterpolatedControls()
        {
            var curr = GetCurrentControl();
            var deltaRot = LMath.DeltaAngle(mInterpolateFromRot, mInterpolateDestRot);
            // For example, turning from 0 to 35 gives a delta of 35, a count of 3 and a step of
            // 10, so copies rotated by 30, 20 and 10 are added, then the current snapshot. Each is
            // inserted at the front, so the current snapshot ends up newest.
            var deltaRotCount = LMath.Floor(LMath.Abs(deltaRot) / InterpolateAngle);
            var deltaRotSign = LMath.Sign(deltaRot) * InterpolateAngle;
            for (var i = deltaRotCount; i >= 1; i--)
            {
                // Rotates the world-space points about the vertical axis through the world origin.
                var rot = Quaternion.AngleAxis(deltaRotSign * i, Vector3.up);
                var rotated = new Control();
                rotated.Points = new Vector3[mSeg];
                for (var j = 0; j < mSeg; j++)
                {
                    rotated.Points[j] = rot * curr.Points[j];
                }
                AddControl(rotated);
            }

            AddControl(curr);
        }

        private struct Control
        {
            public Vector3[] Points;
            public float MaxDist;
        }
    }
}
