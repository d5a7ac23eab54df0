using UnityEngine;

namespace IxriVo
{
    public static class LUtil
    {
        /// <summary>
        /// A copy of the prefab at the Resources path; null when there is none.
        /// </summary>
        public static GameObject Instantiate(string resourcePath)
        {
            var prefab = Resources.Load<GameObject>(resourcePath);
            return prefab == null ? null : Object.Instantiate(prefab);
        }

        /// <summary>
        /// "#RRGGBB" as an opaque colour.
        /// </summary>
        public static Color Color(string hex)
        {
            int rgb = System.Convert.ToInt32(hex.TrimStart('#'), 16);
            return new Color(((rgb >> 16) & 0xff) / 255f, ((rgb >> 8) & 0xff) / 255f, (rgb & 0xff) / 255f, 1f);
        }

        /// <summary>
        /// FNV-1a of the bytes, made non-negative; the same in every run.
        /// </summary>
        public static int Hash(byte[] bytes)
        {
            uint hash = 2166136261;
            foreach (byte b in bytes)
                hash = (hash ^ b) * 16777619;
            return (int)(hash & 0x7fffffff);
        }

        public static int Hash(string s)
        {
            return Hash(System.Text.Encoding.UTF8.GetBytes(s));
        }
    }
}
