// Stand-in for LeanLoader (LeanLoader, LLOptions): an image load that hands onLoad a blank texture.
using System;
using Plugins;
using UnityEngine;

public class LLOptions
{
    internal bool mUseCache;
    internal int mCacheLife;
    internal Action<Texture2D> mOnLoad;

    public LLOptions setUseCache(bool b)
    {
        mUseCache = b;
        return this;
    }

    public LLOptions setCacheLife(int sec)
    {
        mCacheLife = sec;
        return this;
    }

    public LLOptions setOnLoad(Action<Texture2D> a)
    {
        mOnLoad = a;
        return this;
    }
}

public class LeanLoader
{
    public static void load(string url, LLOptions options)
    {
        // The url and cache options are ignored; LeanLoader downloads the image.
        StandInRunner.Later(0, () =>
        {
            if (options.mOnLoad != null)
                options.mOnLoad(new Texture2D(1, 1, TextureFormat.ARGB32, false));
        });
    }
}
