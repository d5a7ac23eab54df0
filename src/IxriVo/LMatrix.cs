/*
 * Converts LMatrix to Unity's Matrix4x4 by overlaying both in an explicit-layout union at offset
 * zero.
 */
using System.Runtime.InteropServices;

namespace IxriVo
{
    // only for conversion.
    public struct LMatrix
    {
        public static implicit operator UnityEngine.Matrix4x4(LMatrix m)
        {
            Union u;
            // Zeroing Mat4x4 first leaves any bytes that LMatrix does not cover at zero.
            u.Mat4x4 = new UnityEngine.Matrix4x4();
            u.LMatrix = m;
            return u.Mat4x4;
        }

        [StructLayout(LayoutKind.Explicit)]
        private struct Union
        {
            [FieldOffset(0)]
            public LMatrix LMatrix;

            [FieldOffset(0)]
            public UnityEngine.Matrix4x4 Mat4x4;
        }
    }
}
