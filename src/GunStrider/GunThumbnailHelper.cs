/*
 * Loads a texture from a URL through LeanLoader with a cache and shows it on a UITexture, hiding a
 * placeholder object once it arrives.
 */
using UnityEngine;
using IxriVo;

namespace GunStrider
{
	public class GunThumbnailHelper
	{
		const int CacheLifeSec = 604800; // = 7 days

		public static void Load(string url, UITexture dest, GameObject hideObj)
		{
			// A null target or an empty url does nothing.
			if (dest == null || url.IsEmpty()) return;
			LeanLoader.load(url, new LLOptions().setUseCache(true).setCacheLife(CacheLifeSec).setOnLoad(delegate(Texture2D texture) {
				if (hideObj != null) hideObj.SetActive(false);
				dest.gameObject.SetActive(true); // Result画面などで非表示にしてある
				dest.mainTexture = texture;
			}));
		}
	}
}
