/*
 * Wraps a RenderTexture with a start/finish state machine for drawing into it. StartRender on a
 * texture without a parent binds it, clears colour and depth to the clear colour and sets the
 * viewport, and FinishRender discards depth and unbinds. A texture with a parent instead counts
 * itself into the parent's active children, and the parent refuses to finish while that count is
 * above zero. Starting twice, or finishing without a start, throws.
 */
using UnityEngine;

namespace IxriVo.Unity
{
    public class LRenderTexture
    {
        //Be aware that backend image is alwasy diretX style, it need to be flipped in opengl
        RenderTexture mTexture;

        //Controlled by Viewport, currently does not support scaling
        LRenderTexture mParent;
        Rect mViewport;

        //State machine
        bool mRenderingStarted;
        /// <summary>
        /// Number of children started but not yet finished; reset to 0 whenever this texture starts
        /// as a root.
        /// </summary>
        int mActiveChildren;

        Color mClearColor;
        bool mDepth;

        bool UseParentSubregion { get { return mParent != null; } }

        static public LRenderTexture Create(int width, int height, bool depth,
            RenderTextureFormat format, Color clearColor)
        {
            // Uses a 24-bit depth buffer when depth is requested and none otherwise; the viewport
            // covers the whole texture.
            var renderTexture = new RenderTexture(width, height, depth ? 24 : 0, format);
            renderTexture.Create();

            var result = new LRenderTexture();
            result.mTexture = renderTexture;
            result.mViewport = new Rect(0, 0, width, height);
            result.mClearColor = clearColor;
            result.mDepth = depth;

            return result;
        }

        /// <summary>
        /// Wraps an existing texture without calling Create on it; depth counts as present when its
        /// depth bits are above 0.
        /// </summary>
        static public LRenderTexture From(RenderTexture rtt, Color clearColor)
        {
            int width = rtt.width;
            int height = rtt.height;
            bool depth = rtt.depth > 0;

            var result = new LRenderTexture();
            result.mTexture = rtt;
            result.mViewport = new Rect(0, 0, width, height);
            result.mClearColor = clearColor;
            result.mDepth = depth;

            return result;
        }

        public LRenderTexture SubRegion(int x, int y, int width, int height)
        {
            return null;
        }

        public void StartRender()
        {
            if (mRenderingStarted)
                throw new System.InvalidOperationException();
            mRenderingStarted = true;

            if (UseParentSubregion)
                mParent.IncrementChildRendering();
            else
            {
                Graphics.SetRenderTarget(mTexture);
                GL.Clear(true, true, mClearColor);
                GL.Viewport(mViewport);

                mActiveChildren = 0;
            }
        }

        public void FinishRender()
        {
            if (!mRenderingStarted)
                throw new System.InvalidOperationException();
            mRenderingStarted = false;

            if (UseParentSubregion)
                mParent.DecrementChildRendering();
            else
            {
                if (mActiveChildren > 0)
                    throw new System.Exception("There are active children in rendering. Finish them first.");

                // Only depth is discarded (the second argument), so the colour result stays
                // available for reading.
                mTexture.DiscardContents(false, true);
                Graphics.SetRenderTarget(null);
            }
        }

        void IncrementChildRendering()
        {
            if (!mRenderingStarted)
                throw new System.Exception("Parent are not in active. Call StartRender on parent first");

            mActiveChildren += 1;
        }

        void DecrementChildRendering()
        {
            if (!mRenderingStarted || mActiveChildren <= 0)
                throw new System.Exception();
            mActiveChildren -= 1;
        }
    }
}
