/*
 * Holds process-wide constants: shader property IDs, looked up once by name when the class
 * initialises, and a flag for whether UV rows start at the top.
 */
using UnityEngine;

namespace IxriVo.Unity
{
    public class LUnityConst
    {
        public static readonly bool UVStartAtTop = IsUVStartAtTop();
        //Property Names
        public static readonly int Property_MainTex = Shader.PropertyToID("_MainTex");
        /// <summary>
        /// Integer IDs from Shader.PropertyToID let material calls skip a lookup by name each time.
        /// </summary>
        public static readonly int Property_Alpha = Shader.PropertyToID("_Alpha");
        public static readonly int Property_Color = Shader.PropertyToID("_Color");
        public static readonly int Property_TimeRate = Shader.PropertyToID("TimeRate");
        public static readonly int Property_Param = Shader.PropertyToID("Param");
        public static readonly int Property_Param2 = Shader.PropertyToID("Param2");
        public static readonly int Property_ColorTint = Shader.PropertyToID("ColorTint");
        public static readonly int Property_PrevTexture = Shader.PropertyToID("PrevTexture");
        public static readonly int Property_PivotUV = Shader.PropertyToID("PivotUV");
        public static readonly int Property_ProjectionMatrix = Shader.PropertyToID("ProjectionMatrix");
        public static readonly int Property_ProjectionColor = Shader.PropertyToID("ProjectionColor");

        public static void Touch()
        {
        }

        /// <summary>
        /// Returns false as shown, so every UVStartAtTop branch takes the bottom-origin path.
        /// </summary>
        static bool IsUVStartAtTop()
        {
            return false;
        }
    }
}
