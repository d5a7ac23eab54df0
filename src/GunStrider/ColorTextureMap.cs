/*
 * Copies a material's main texture into a point-filtered, clamped ARGB32 texture and puts the copy
 * on the material, so single texels can be recolored at runtime; GunPlayerMaterial writes the eye
 * color into texel (2, 0) through such a map when one is set.
 */
using UnityEngine;
using IxriVo;

namespace GunStrider
{
	public class GunPlayerMaterial
	{
		ColorTextureMap mColorMap;
		
		public GunPlayerMaterial(GunPlayer player)
		{
			SkinnedMeshRenderer skinnedMesh = player.FindChild("Mesh").GetComponentInChildren<SkinnedMeshRenderer>();
			if (skinnedMesh != null)
			{
			}
		}
		
		public void SetEyeColor(Color color)
		{
			if (mColorMap != null)
			{
				mColorMap.SetPixel(2, 0, color);
			}
		}
	}
	
	public class ColorTextureMap
	{
		Texture2D mTexture;
		
		public ColorTextureMap(Material material)
		{
			var source = (Texture2D)material.mainTexture;
			Color32[] pixels = source.GetPixels32();
			
			mTexture = new Texture2D(source.width, source.height, TextureFormat.ARGB32, false);
			mTexture.filterMode = FilterMode.Point;
			mTexture.wrapMode = TextureWrapMode.Clamp;
			
			mTexture.SetPixels32(pixels);
			mTexture.Apply();
			
			material.mainTexture = mTexture;
		}
		
		public Texture2D Texture { get { return mTexture; } }
		
		public void SetPixel(int x, int y, Color color)
		{
			/* flip vertical when calling SetPixel */
			mTexture.SetPixel(x, mTexture.height - y - 1, color);
			// Apply uploads the whole texture after every single write, so each call costs one
			// full upload.
			mTexture.Apply();
		}
	}
}
