/*
 * Compresses and decompresses byte arrays through the native zipw library, putting an 8-byte tag
 * in front of compressed output so that decompression can tell it apart from raw data. Each method
 * pins the managed array, passes its address to native code, copies the native result into a new
 * array, and then gives the native buffer back through releaseBuffer.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
 
namespace LZip
{
    public class lzip
    {
        /// <summary>
        /// Tag value that starts compressed output; it is written and read with BitConverter, so
        /// machine byte order applies.
        /// </summary>
        const ulong COMPRESSED_TAG = 3295957830074584089UL;
        [DllImport("zipw", EntryPoint = "releaseBuffer")]
        internal static extern void releaseBuffer(IntPtr buffer);
 
        [DllImport("zipw", EntryPoint = "zipCompressBuffer")]
        internal static extern IntPtr zipCompressBuffer(IntPtr source, int sourceLen, int levelOfCompression, ref int v);
 
        [DllImport("zipw", EntryPoint = "zipDecompressBuffer")]
        internal static extern IntPtr zipDecompressBuffer(IntPtr source, int sourceLen, ref int v);
 
        // Compresses data buffer
        public static byte[] compressBuffer(byte[] source, int levelOfCompression = 9)
        {
            // Clamps the level to 0..10, so 15 becomes 10.
            if (levelOfCompression < 0)
            {
                levelOfCompression = 0;
            }
            if (levelOfCompression > 10)
            {
                levelOfCompression = 10;
            }
 
            GCHandle sourceHandle = GCHandle.Alloc(source, GCHandleType.Pinned);
            int vlen = 0;
            IntPtr buffer = zipCompressBuffer(sourceHandle.AddrOfPinnedObject(), source.Length, levelOfCompression, ref vlen);
            byte[] ret = null;
            // If the native call fails, ret stays null.
            if (vlen > 0 && buffer != System.IntPtr.Zero)
            {
                // Output that is not smaller is discarded and the untagged source returned, e.g.
                // 100 bytes compressing to 120.
                if (vlen < source.Length)
                {
                    ret = new byte[vlen + 8];
                    Buffer.BlockCopy(BitConverter.GetBytes(COMPRESSED_TAG), 0, ret, 0, 8);
                    Marshal.Copy(buffer, ret, 8, vlen);
                }
                else
                {
                    ret = source;
                }
            }
            sourceHandle.Free();
            releaseBuffer(buffer);
            return ret;
        }
 
        // Decompresses data buffer
        public static byte[] decompressBuffer(byte[] source)
        {
            // Untagged or too-short input is returned unchanged, matching compressBuffer's
            // uncompressed path.
            if (source.Length < 8 || BitConverter.ToUInt64(source, 0) != COMPRESSED_TAG)
            {
                return source;
            }
            GCHandle sourceHandle = GCHandle.Alloc(source, GCHandleType.Pinned);
            // Skips the tag so that native code sees only compressed bytes.
            IntPtr ptrSource = new System.IntPtr(sourceHandle.AddrOfPinnedObject().ToInt64() + 8);
            int vlen = 0;
            IntPtr buffer = zipDecompressBuffer(ptrSource, source.Length - 8, ref vlen);
            byte[] ret = null;
            if (vlen > 0 && buffer != System.IntPtr.Zero)
            {
                ret = new byte[vlen];
                Marshal.Copy(buffer, ret, 0, vlen);
            }
            sourceHandle.Free();
            releaseBuffer(buffer);
            return ret;
        }
    }
}
