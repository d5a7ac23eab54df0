/*
 * Splits one RenderTexture into numbered regions that are drawn into in turn and sampled later.
 * StartRendering binds and clears the whole texture, SetActiveRegion points the viewport at one
 * region in between, and FinishRendering discards depth and unbinds. Each region keeps its pixel
 * viewport and a UV scale and offset, which materials receive along with the atlas texture.
 */
using UnityEngine;
using System.Collections.Generic;

namespace IxriVo.Unity
{
    public class LRenderTextureAtlas
    {
        RenderTexture mTexture;
        bool mRenderingStarted;
        Dictionary<int, Region> mRegions = new Dictionary<int, Region>();

        public LRenderTextureAtlas(int width, int height, bool depth = true, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            mTexture = new RenderTexture(width, height, depth ? 24 : 0, format);
            mTexture.Create();
        }

        public LRenderTextureAtlas(RenderTexture existingTexture)
        {
            mTexture = existingTexture;
        }

        /// <summary>
        /// The margin is removed from every side. Example on a 1024x1024 texture: position (0,0),
        /// size 256 and margin 2 give viewport (2,2,252,252) and UV transform (0.246, 0.246,
        /// 0.00195, 0.00195), with scale in xy and offset in zw. Reusing an id replaces its region.
        /// </summary>
        public void SetRegion(int regionId, int posX, int posY, int sizeX, int sizeY, int margin)
        {
            var region = new Region();
            
            posX += margin;
            posY += margin;
            sizeX -= margin * 2;
            sizeY -= margin * 2;
            region.ViewportRect = new Rect(posX, posY, sizeX, sizeY);

            var w = mTexture.width;
            var h = mTexture.height;
            region.UVTransform = new Vector4((float)sizeX / w, (float)sizeY / h , (float)posX / w, (float)posY / h);
            mRegions[regionId] = region;
        }

        public void ResetRegions()
        {
            mRegions.Clear();
        }

        public void StartRendering(Color clearColor)
        {
            if (mRenderingStarted)
                throw new System.InvalidOperationException();

            mRenderingStarted = true;
            
            Graphics.SetRenderTarget(mTexture);
            GL.Clear(true, true, clearColor);
        }

        public void FinishRendering()
        {
            if (!mRenderingStarted)
                throw new System.InvalidOperationException();

            mRenderingStarted = false;
            
            mTexture.DiscardContents(false, true);
            Graphics.SetRenderTarget(null);
        }

        public Texture GetAtlasTexture()
        {
            return mTexture;
        }

        /// <summary>
        /// Throws unless rendering has started and the id is known.
        /// </summary>
        public void SetActiveRegion(int regionId)
        {
            if (!mRenderingStarted || !mRegions.ContainsKey(regionId))
                throw new System.InvalidOperationException();

            var region = mRegions[regionId];
            GL.Viewport(region.ViewportRect);
        }

        public Vector4 GetRegionUVTransform(int regionId)
        {
            if(!mRegions.ContainsKey(regionId))
                throw new System.InvalidOperationException();

            return mRegions[regionId].UVTransform;
        }

        public void SetRegionTextureToMaterial(int regionId, Material material, string textureName, string textureUVName)
        {
            material.SetTexture(textureName, mTexture);
            material.SetVector(textureUVName, GetRegionUVTransform(regionId));
        }


        private class Region
        {
            public Rect ViewportRect;
            public Vector4 UVTransform;
        }
    }
}
