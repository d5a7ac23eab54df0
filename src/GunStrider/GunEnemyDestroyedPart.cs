/*
 * Breaks pieces off an enemy as its HP falls and animates each lost piece flying away. PartsList
 * splits the part objects into groups at null entries. OnDamage removes every group whose HP
 * threshold has been crossed and passes each of its objects to Play. Play takes a pooled object
 * and bakes the source skinned mesh into it. It then moves that copy back and arcs it through a
 * height curve while it spins and fades, and releases it to the pool after 0.5 seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IxriVo;
using IxriVo.Unity;

namespace GunStrider
{
	internal class GunEnemyDestroyedPart : MonoBehaviour
	{
		public class PartsList
		{
			GunEnemy mParent;
			int mTotalUnit;
			List<List<GameObject>> mParts = new List<List<GameObject>>();

			/// <summary>
			/// Null entries separate groups, so [a, b, null, c] gives {a, b} and {c}. mTotalUnit
			/// counts one more than the groups, leaving a share for the body that never breaks off.
			/// </summary>
			public PartsList(GunEnemy parent, GameObject[] parts)
			{
				this.mParent = parent;
				var group = new List<GameObject>();
				for (var i = 0; i < parts.Length; ++i)
				{
					if (parts[i] == null)
					{
						if (group.Count > 0)
						{
							this.mParts.Add(group);
							group = new List<GameObject>();
						}
						continue;
					}
					parts[i].SetActive(true);
					group.Add(parts[i]);
				}
				if (group.Count > 0)
				{
					this.mParts.Add(group);
				}
				this.mTotalUnit = this.mParts.Count + 1;
			}

			public static void Hide(GameObject[] parts)
			{
				for (var i = 0; i < parts.Length; ++i)
				{
					if (parts[i] != null)
					{
						parts[i].SetActive(false);
					}
				}
			}

			public void OnDamage(float hpRatio)
			{
				if (this.mParts.Count == 0)
				{
					return;
				}
				var brokenParts = new List<GameObject>();
				for (var i = this.mParts.Count - 1; i >= 0; --i)
				{
					// With two groups and three units, group 1 breaks below about 0.677 and group
					// 0 below about 0.343. Walking backwards keeps RemoveAt from shifting indices
					// that are still to be checked.
					var threshold = 0.01f + (float)(i + 1) / this.mTotalUnit;
					if (hpRatio < threshold)
					{
						brokenParts.AddRange(this.mParts[i]);
						this.mParts.RemoveAt(i);
					}
				}
				for (var j = 0; j < brokenParts.Count; ++j)
				{
					// The flying copy is spawned from the source before the source is hidden.
					GunEnemyDestroyedPart.Play(this.mParent, brokenParts[j]);
					brokenParts[j].SetActive(false);
				}
			}
		}

		private const float Duration = 0.5f;
		private const float Dist = 1f;
		private const float DistVar = 0.2f;

		private Transform mTm;
		private Transform mMeshTm;
		private Material mMat;
		private Mesh mBakedMesh;

		public static void Play(GunEnemy enemy, GameObject source)
		{
			var part = Gun.ObjectPool.Acquire(GunObjectPool.Type.Enemy_DestroyedPart);
            part.SetTransient();
			var comp = part.GetOrAddComponent<GunEnemyDestroyedPart>();
			// A missing mTm marks a pooled object that has never been set up. FirstInit creates
			// the baked Mesh once, and later uses refill that same Mesh.
			if (comp.mTm == null)
			{
				comp.FirstInit();
			}
			comp.Setup(enemy, source);
		}

		private void FirstInit()
		{
			this.mTm = transform;
			this.mMeshTm = this.FindChild<Transform>("Mesh");
			this.mBakedMesh = new Mesh();
			this.mMeshTm.GetComponent<MeshFilter>().sharedMesh = this.mBakedMesh;
			this.mMat = this.mMeshTm.GetComponent<MeshRenderer>().material;
		}

		private void Setup(GunEnemy enemy, GameObject source)
		{
			var sourceMesh = source.GetComponent<SkinnedMeshRenderer>();
			var sourceTm = sourceMesh.transform;
			sourceMesh.BakeMesh(this.mBakedMesh);
			this.mMat.mainTexture = sourceMesh.sharedMaterial.mainTexture;
			var localMeshCenter = this.mBakedMesh.bounds.center;
			// The mesh child copies the source part's local pose, and the root copies the enemy's
			// world pose, so the copy starts where the part was.
			this.mMeshTm.localPosition = sourceTm.localPosition;
			this.mMeshTm.localRotation = sourceTm.localRotation;
			this.mTm.position = enemy.Position;
			this.mTm.rotation = enemy.transform.rotation;
			// The root moves to the mesh's world center while the mesh is put back in place, so
			// the spin turns about the piece's center.
			var startPos = this.mMeshTm.TransformPoint(localMeshCenter);
			var backupMeshPos = this.mMeshTm.position;
			this.mTm.position = startPos;
			this.mMeshTm.position = backupMeshPos;
			// The piece flies forward or backward at random and stays horizontal, because height
			// is driven separately by the height curve.
			var dir = this.mTm.forward * (LRandom.Test(0.5f) ? 1f : -1f);
			dir.y = 0;
			var height = startPos.y;
			var backCurve = Gun.Assets.PartDestoryBack;
			var heightCurve = Gun.Assets.PartDestoryHeight;
			var alphaCurve = Gun.Assets.DespawnAlpha;
			var rot = this.mTm.localEulerAngles;
			var dist = LRandom.RandFloat(Dist - DistVar, Dist + DistVar);
			this.FloatLerp(0f, 1f, Duration, f =>
			{
				var backFactor = backCurve.Evaluate(f) * dist;
				var newPos = startPos - dir * backFactor;
				newPos.y = height * heightCurve.Evaluate(f);
				this.mTm.position = newPos;
				// Rotation follows f to the power 0.2, so most of the two full turns happen early
				// in the flight.
				rot.x = -720f * LMath.Pow(f, 0.2f);
				this.mTm.localEulerAngles = rot;
				this.mMat.SetFloat(LUnityConst.Property_Alpha, alphaCurve.Evaluate(f));
			},
			() => Gun.ObjectPool.Release(this.gameObject));
		}
	}
}
