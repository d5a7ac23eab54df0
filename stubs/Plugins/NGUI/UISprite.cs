// Stand-in for NGUI's sprites: UIBasicSprite, UISprite, UITexture, and the atlas UISprite draws from.
using System.Collections.Generic;
using UnityEngine;

public class UIBasicSprite : UIWidget
{
    float mFillAmount = 1f;

    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = value < 0f ? 0f : value > 1f ? 1f : value; }
    }
}

public class UISprite : UIBasicSprite
{
    UIAtlas mAtlas;
    string mSpriteName;

    // No atlas art ships, so a sprite given none draws from a blank shared atlas.
    public UIAtlas atlas
    {
        get
        {
            if (mAtlas == null) mAtlas = UIAtlas.Blank;
            return mAtlas;
        }
        set { mAtlas = value; }
    }

    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UITexture : UIBasicSprite
{
    Texture mTexture;

    public override Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}

public class UISpriteData
{
    public string name;
}

// An atlas knows the sprites of its spriteList.
public class UIAtlas : MonoBehaviour
{
    static UIAtlas mBlank;

    public List<UISpriteData> spriteList = new List<UISpriteData>();

    public UISpriteData GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        foreach (UISpriteData sd in spriteList)
        {
            if (sd != null && sd.name == name) return sd;
        }
        return null;
    }

    // The shared atlas of sprites that were given none, kept on an inactive object.
    internal static UIAtlas Blank
    {
        get
        {
            if (mBlank == null)
            {
                GameObject go = new GameObject("Blank Atlas");
                go.SetActive(false);
                mBlank = go.AddComponent<UIAtlas>();
            }
            return mBlank;
        }
    }
}
