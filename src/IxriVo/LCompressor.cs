/*
 * Wraps buffer compression and decompression in two static calls, which LCipher uses when its
 * compress flag is set.
 */
namespace IxriVo
{
    public static class LCompressor
    {
        public static byte[] Compress(byte[] bytes)
        {
            return LZip.lzip.compressBuffer(bytes, 9);
        }

        public static byte[] Decompress(byte[] bytes)
        {
            return LZip.lzip.decompressBuffer(bytes);
        }
    }
}
