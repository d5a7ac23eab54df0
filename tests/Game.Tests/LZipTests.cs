/*
 * Covers the compression helpers. Highly repetitive data shrinks, carries a fixed 8-byte tag at
 * the start and decompresses back. Data that does not shrink or is too short passes through as the
 * very same array.
 */
using System;
using System.Linq;
using IxriVo;
using Xunit;

namespace Game.Tests
{
    public class LZipTests
    {
        [Fact]
        public void CompressibleDataIsTaggedAndComesBack()
        {
            var data = Enumerable.Repeat((byte)'a', 1000).ToArray();
            // 1000 copies of one byte compress to fewer bytes.
            var packed = LCompressor.Compress(data);
            Assert.True(packed.Length < data.Length);
            // The first eight bytes of packed data hold the fixed tag checked here.
            Assert.Equal(3295957830074584089UL, BitConverter.ToUInt64(packed, 0));
            Assert.Equal(data, LCompressor.Decompress(packed));
        }

        [Fact]
        public void DataThatIsNotPackedPassesThroughUnchanged()
        {
            // Random bytes don't shrink: the same array comes back, untagged.
            var noise = new byte[256];
            new Random(1).NextBytes(noise);
            // Assert.Same checks the same array instance, not equal contents.
            Assert.Same(noise, LZip.lzip.compressBuffer(noise));
            Assert.Same(noise, LZip.lzip.decompressBuffer(noise));

            // Five bytes cannot hold the eight-byte tag, and come back as the same array.
            var shortData = new byte[] { 1, 2, 3, 4, 5 };
            Assert.Same(shortData, LZip.lzip.decompressBuffer(shortData));
        }
    }
}
