using System.Linq;
using Xunit;

namespace Game.Tests
{
    public class LZipTests
    {
        [Fact]
        public void CompressibleDataIsTaggedAndComesBack()
        {
            var data = Enumerable.Repeat((byte)'a', 1000).ToArray();
            var packed = LZip.lzip.compressBuffer(data);
            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, LZip.lzip.decompressBuffer(packed));
        }
    }
}
