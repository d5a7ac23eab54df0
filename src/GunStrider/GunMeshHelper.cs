/*
 * Keeps two material arrays for every renderer under one game object and swaps between them as a
 * group: the renderer's own materials, and transparent copies built from a shared template. The
 * constructor collects the renderers once. UpdateRendererList can be called again after children
 * change, and it reuses the pairs it already has. A shared mode flag decides which array is on the
 * renderers and which one SetAlpha edits. Clear destroys every material the pairs hold.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using IxriVo;
using IxriVo.Unity;

namespace GunStrider
{
	public class GunMeshHelper
	{
		/// <summary>
		/// 불투명/반투명 한 쌍의 material
		/// </summary>
		private class MaterialPair
		{
			public Renderer Renderer;			// 대상 렌더러
			public Material[] Original;			// 원래의 material
			public Material[] Transparent;    	// 반투명했을 때의 material
		}

		/// <summary>
		/// True while the renderers show their Transparent arrays; new pairs added by
		/// UpdateRendererList follow it as well.
		/// </summary>
		private bool mUseTransparent;
		private GameObject mGameObject;
		private List<MaterialPair> mMaterialPairs = new List<MaterialPair>();
		/// <summary>
		/// Last value passed to SetVisible; it starts true, so an early SetVisible(true) does
		/// nothing.
		/// </summary>
		private bool mVisible = true;

		public GunMeshHelper(GameObject go)
		{
			mGameObject = go;
			UpdateRendererList();
		}

		/// <summary>
		/// 차일드 오브젝트의 mesh renderer 정보를 갱신합니다.
		/// </summary>
		public void UpdateRendererList()
		{
			// Existing pairs are indexed by renderer, so a renderer found again keeps its
			// materials and gets no fresh copies; the list is then rebuilt from the current
			// children only.
			var givenPairs = mMaterialPairs.ToDictionary(x => x.Renderer);
			mMaterialPairs.Clear();

			var renderers = mGameObject.GetComponentsInChildren<Renderer>();
			foreach (var renderer in renderers)
			{
				// muffler와 트레일, 파티클 effect는 제외합니다
				if (renderer.GetComponent<GunMuffler>() != null)
					continue;
				if (renderer.GetComponent<GunTrailEffect>() != null)
					continue;
				if (renderer.gameObject.GetComponent<ParticleSystem>() != null)
					continue;

				MaterialPair pair;
				// Only renderers not seen before get a new pair; Unity's materials getter hands
				// back this renderer's own instances, and the transparent array is built from
				// those.
				if(!givenPairs.TryGetValue(renderer, out pair))
				{
					pair = new MaterialPair();
					pair.Renderer = renderer;
					pair.Original = renderer.materials;
					pair.Transparent = ConvertToTransparent(pair.Original);

					// A renderer added while in transparent mode is switched at once, so the group
					// stays in one mode.
					if (mUseTransparent)
					{
						pair.Renderer.materials = pair.Transparent;
					}
				}

				mMaterialPairs.Add(pair);
			}

			// The pairs of destroyed renderers take their material copies with them.
			foreach (var pair in givenPairs.Values.Where(x => x.Renderer == null))
			{
				for (int i = 0; i < pair.Original.Length; ++i)
					GameObject.Destroy(pair.Original[i]);
				for (int i = 0; i < pair.Transparent.Length; ++i)
					GameObject.Destroy(pair.Transparent[i]);
			}
		}

		/// <summary>
		/// Builds one new material per original from the transparent template. The color is copied
		/// when the source has that property, and the main texture is always copied. An empty input
		/// gives an empty array.
		/// </summary>
		private Material[] ConvertToTransparent(Material[] original)
		{
			var ret = new Material[original.Length];

			for (int i = 0; i < original.Length; ++i)
			{
				var mat = original[i];
				var newMat = new Material(Gun.Assets.TransparentMeshMat);

				if (mat.HasProperty(LUnityConst.Property_Color))
				{
					newMat.SetColor(LUnityConst.Property_Color, mat.GetColor(LUnityConst.Property_Color));
				}
				newMat.SetTexture(LUnityConst.Property_MainTex, mat.GetTexture(LUnityConst.Property_MainTex));

				ret[i] = newMat;
			}

			return ret;
		}

		public void Clear()
		{
			foreach (var pair in mMaterialPairs)
			{
				// Renderers are emptied before their materials are destroyed, so none is left
				// pointing at a destroyed material.
				pair.Renderer.materials = new Material[0];
				for (int i = 0; i < pair.Original.Length; ++i)
				{
					GameObject.Destroy(pair.Original[i]);
				}
				for (int i = 0; i < pair.Transparent.Length; ++i)
				{
					GameObject.Destroy(pair.Transparent[i]);
				}
			}
		}

		public void UseOriginalMaterials()
		{
			// Guarded by the mode flag, so repeated calls don't reassign the arrays.
			if (!mUseTransparent)
				return;

			foreach(var pair in mMaterialPairs)
			{
				pair.Renderer.materials = pair.Original;
			}
			mUseTransparent = false;
		}

		public void UseTransparentMaterials()
		{
			if (mUseTransparent)
				return;

			foreach(var pair in mMaterialPairs)
			{
				pair.Renderer.materials = pair.Transparent;
			}
			mUseTransparent = true;
		}
	
		public void SetAlpha(float alpha)
		{
			foreach(var pair in mMaterialPairs)
			{
				// Only the set currently on screen is changed; the other set keeps its old alpha
				// until it is set again after a switch.
				var materials = mUseTransparent ? pair.Transparent : pair.Original;

				foreach (var mat in materials)
				{
					mat.SetFloat(LUnityConst.Property_Alpha, alpha);
				}
			}
		}

		public static void SetAlpha(Material mat, float alpha)
		{
			mat.SetFloat(LUnityConst.Property_Alpha, alpha);
		}

		public void SetVisible(bool visible)
		{
			if (mVisible == visible)
				return;

			mVisible = visible;
			foreach(var pair in mMaterialPairs)
			{
				pair.Renderer.enabled = mVisible;
			}
		}

		public void SetAlphaAndVisible(float alpha)
		{
			// 아주 약간의 오차 허용
			if (alpha > 0.0001f)
			{
				SetVisible(true);
				SetAlpha(alpha);
			}
			else
			{
				SetVisible(false);
			}
		}

		public void SetColor(Color color)
		{
			// Both sets get the color, so it survives a switch between modes.
			foreach(var pair in mMaterialPairs)
			{
				for (int i = 0; i < pair.Original.Length; ++i)
				{
					pair.Original[i].SetColor(LUnityConst.Property_Color, color);
				}
				for (int i = 0; i < pair.Transparent.Length; ++i)
				{
					pair.Transparent[i].SetColor(LUnityConst.Property_Color, color);
				}	
			}
		}

		/// <summary>
		/// Only the transparent copies change; the originals keep their own queue.
		/// </summary>
		public void SetTransparentRenderQueue(int renderQueue)
		{
			foreach(var pair in mMaterialPairs)
			{
				foreach (var mat in pair.Transparent)
				{
					mat.renderQueue = renderQueue;
				}
			}
		}
	}
}
