/*
 * Adds spring-driven secondary motion to one chain of bones under BaseBone. Awake builds the chain
 * by following first children, optionally adds a Nub at the end, and records each node's rest
 * position relative to BaseBone's parent. Each LateUpdate advances every node but the root with a
 * damped Verlet step toward its rest position. It then rotates each bone from its original local
 * rotation so that the bone points at the next node.
 */
using UnityEngine;
using System.Collections.Generic;
using IxriVo;

namespace GunStrider
{
	public class GunBoneSim : MonoBehaviour
	{
		public Transform BaseBone;          // Root of bone hierarchy
        public Vector3 LastNubOffset;       // local position to calculate last node

		[Range (0.0f, 1.0f)] public float Stiffness = 0.2f;      // Higher follows parent more closely
		[Range (0.0f, 1.0f)] public float Damping;             // Applies damping to motion
        [Range (0.0f, 1.0f)] public float DampingFalloff;       // Damping falloff per level, it will be a farer bone as 0 damping

		Transform mPivotBone;                // BaseBone's parent
        List<Bone> mBones;

		float mAngleLimit = 50.0f;          // Clamps rotations to this angle
		float mTimeRate = 1.0f;

		//-----------------------------------------------------------------

		void Awake()
		{
			if (BaseBone == null)
			{
				enabled = false;
				return;
			}
			MakeBoneList();
		}

		void MakeBoneList()
		{
			mBones = new List<Bone>();

			Transform bone = BaseBone;
            mPivotBone = BaseBone.parent;

            while (true)
			{
				mBones.Add(new Bone(bone, mPivotBone));

                if (bone.childCount == 0)
				    break;
                
				bone = bone.GetChild (0);
			}

            // The nub gives the last real bone a node to aim at. Without it that bone is never
            // rotated, because RotateBone needs a following node.
            if(LastNubOffset!=Vector3.zero)
            {
                Transform nub = new GameObject("Nub").transform;
                nub.SetParent(bone, false);
                nub.localPosition = LastNubOffset;
				mBones.Add (new Bone (nub, mPivotBone));
			}
		}

		void LateUpdate()
		{
			if (BaseBone == null || mBones==null || mBones.Count==0)
			{
				enabled = false;
				return;
			}

			float dt = Time.deltaTime * mTimeRate;

            for (int i = 1, cnt = mBones.Count; i < cnt; ++i)
			{
                // Bone is a struct, so the updated copy must be written back into the list.
                mBones[i] = SimulateBone(mBones[i], dt, i);
            }

			for (int i = 0; i < mBones.Count - 1; ++i)
			{
				RotateBone(mBones[i], mBones[i + 1]);
			}
		}

		//-----------------------------------------------------------------

		struct Bone
		{
			public Transform Tm;
            public Vector3 PivotOffset;
            public Vector3 LocalOffset;
			public Quaternion OrgQuat;
			public Vector3 Pos;
			public Vector3 PrevPos;

            public Bone(Transform tm, Transform pivotTm)
            {
                Tm = tm;
                Pos = PrevPos = tm.position;
                LocalOffset = tm.localPosition;
                PivotOffset = pivotTm.InverseTransformPoint(Pos);
                OrgQuat = tm.localRotation;
            }
		}

		Bone SimulateBone(Bone bone, float dt, int depth)
		{
            Vector3 pos = mPivotBone.TransformPoint(bone.PivotOffset);

            // Beyond one unit of distance the node snaps to its target and loses its velocity, so
            // a large jump of the pivot does not fling the chain.
            if ((pos - bone.Pos).magnitude < 1.0f)  // prevent travel on first frame
            {
                Vector3 delta = pos - bone.Pos;
                // Stiffness maps linearly to a spring strength of 10 to 500; the default 0.2 gives
                // 10 + 0.2 × 490 = 108.
                Vector3 springForce = delta * LMath.Lerp(10.0f, 500.0f, Stiffness);
                // Damping drops by DampingFalloff for each level below depth 1 and is clamped to
                // 0..1; Damping 0.5 with a falloff of 0.1 gives 0.3 at depth 3.
                float damping = LMath.Saturate(Damping - DampingFalloff * (depth - 1));
                float zeroTime = LMath.Lerp(0.0f, 10.0f, damping);
                // Verlet step: the velocity (Pos - PrevPos) is scaled by 1 - zeroTime × dt. For
                // example, damping 0.5 gives zeroTime 5, and at dt 0.02 the step keeps 90% of the
                // velocity.
                Vector3 result = bone.Pos + ((bone.Pos - bone.PrevPos) * (1.0f - LMath.Saturate(zeroTime * dt))) + (springForce * (dt * dt));

                bone.PrevPos = bone.Pos;
                bone.Pos = result;
            }
            else
            {
                bone.PrevPos = bone.Pos = pos;
            }


			return bone;
		}

		void RotateBone(Bone bone, Bone next)
		{
            Vector3 fromPos = bone.Tm.InverseTransformPoint(mPivotBone.TransformPoint(next.PivotOffset));
            Vector3 toPos = bone.Tm.InverseTransformPoint(next.Pos);
            Quaternion q = FindRotation (fromPos, toPos, mAngleLimit);
			// Applied on top of OrgQuat each frame, so the rotations do not accumulate across
			// frames and any animated local rotation on these bones is replaced.
			bone.Tm.localRotation = bone.OrgQuat*q;
		}

		static Quaternion FindRotation(Vector3 from, Vector3 to, float limitAngle = 0f)
		{
			Vector3 cross = Vector3.Cross(from,to);
			float dot = Vector3.Dot(from, to);
			
			float rad = Mathf.Acos (LMath.Clamp (dot / (from.magnitude * to.magnitude), -1.0f, 1.0f));
			float deg = LMath.RadToDeg (rad);
			
			if (limitAngle > 0f && deg > limitAngle) 
			{
				deg = limitAngle;
			}
			
			return Quaternion.AngleAxis (deg, cross);
		}

		
		public void SetTimeRate(float f) { mTimeRate = f; }

	}

}
