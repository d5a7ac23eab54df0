/*
 * Static pool of render textures keyed by size and shared by all callers. Get hands out a free
 * texture of that size or creates one, and Release marks it free again. Entries are only ever
 * added, never removed.
 */
using UnityEngine;
namespace IxriVo.Unity
{
    public class LRenderTexturePool
    {
        class Item
        {
            public bool InUse;
            public RenderTexture Texture;
        };

        static LSortedList<int, Item> mItems = new LSortedList<int, Item>();
        
        static int Hash(RenderTexture rtt)
        {
            return Hash(rtt.width, rtt.height);
        }

        /// <summary>
        /// Packs width into the upper bits and height into the low 16: 256x128 gives 256 &lt;&lt;
        /// 16 | 128 = 16777344.
        /// </summary>
        static int Hash(int width, int height)
        {
            return width << 16 | height;
        }
        
        /// <summary>
        /// InUse is true while a texture is handed out. Returning one twice throws, and a
        /// texture not from the pool is ignored.
        /// </summary>
        public static void Release(RenderTexture rtt)
        {
            int key = Hash(rtt);
            foreach(var item in mItems.EqualRange(key))
            {
                if(item.Texture == rtt)
                {
                    if (!item.InUse)
                        throw new System.Exception("Not active texture returned");

                    item.InUse = false;
                    break;
                }
            }
        }

        public static RenderTexture Get(int width, int height)
        {
            int key = Hash(width, height);
            // Takes the first free entry under the key and discards its contents before handing it
            // out; if none is free, a new texture is created with a 24-bit depth buffer.
            foreach(var item in mItems.EqualRange(key))
            {
                if (item.InUse == false)
                {
                    item.InUse = true;
                    item.Texture.DiscardContents();
                    return item.Texture;
                }
            }

            var newItem = new Item();
            newItem.InUse = true;
            newItem.Texture = new RenderTexture(width, height, 24);
            newItem.Texture.Create();

            mItems.Add(key, newItem);
            return newItem.Texture;
        }
    }
}
