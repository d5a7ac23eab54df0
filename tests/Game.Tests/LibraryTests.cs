/*
 * Tests the helper library one area per test: the byte cipher and object encoding, CSV read and
 * write, the server-synced clock and time formats, XOR-masked values, angle, prime, bit and ratio
 * math, vectors, bounding boxes, and interpolators and tweens. LDateTime is the only shared state
 * touched; its server offset is put back in finally.
 */
using System;
using System.Collections.Generic;
using IxriVo;
using Xunit;

namespace Game.Tests
{
    // The maker's helper library: cipher, CSV, time, masked values, math and tweens.
    public class LibraryTests
    {
        /// <summary>
        /// The 200-character Name makes the compressed and uncompressed sizes fall on either side
        /// of 200 bytes.
        /// </summary>
        public class Sample
        {
            public string Name;
            public List<int> Values;
        }

        [Fact]
        public void CipherInvertsItselfAndCarriesObjects()
        {
            // A 4-byte key serves data whose lengths are not multiples of it.
            var key = new byte[] { 0x11, 0x5a, 0xc3, 0x7e };
            // 12 bytes: whole triples only; 13 and 14: a tail of 1 and 2 bytes.
            foreach (int length in new[] { 12, 13, 14 })
            {
                var plain = new byte[length];
                for (int i = 0; i < length; i++) plain[i] = (byte)(i * 7 + 1);
                // The clone keeps plain intact for the comparisons, whatever Encrypt does to its
                // argument.
                var crypted = LCipher.Encrypt((byte[])plain.Clone(), key);
                Assert.NotEqual(plain, crypted);
                Assert.Equal(plain, LCipher.Decrypt(crypted, key));
            }

            var sample = new Sample { Name = new string('x', 200), Values = new List<int> { 1, 2, 3 } };
            var newKey = LCipher.GenerateNewKey();
            foreach (bool compress in new[] { false, true })
            {
                // Uncompressed, the 200-character name alone keeps the output at 200 bytes or
                // more; compressed, it falls below 200. Decode must be given the same compress
                // flag.
                var bin = LCipher.EncodeObject(sample, newKey, compress);
                Assert.Equal(compress, bin.Length < 200);
                var back = LCipher.DecodeObject<Sample>(bin, newKey, compress);
                Assert.Equal(sample.Name, back.Name);
                Assert.Equal(sample.Values, back.Values);
            }
        }

        [Fact]
        public void CsvReadsQuotedFieldsAndReadsBackWhatIsWritten()
        {
            // The header shows spaces around an unquoted field are trimmed. The rows show a quoted
            // comma, doubled quotes and a quoted newline, and the trailing comma gives an empty
            // last field.
            var text = "id, name ,note\r\n1,\"a, b\",\"say \"\"hi\"\"\"\r\n2,\"two\nlines\",\r\n";
            var lines = new List<string[]>(LCsvReader.Parse(text).Lines);
            Assert.Equal(3, lines.Count);
            Assert.Equal(new[] { "id", "name", "note" }, lines[0]);
            Assert.Equal(new[] { "1", "a, b", "say \"hi\"" }, lines[1]);
            Assert.Equal(new[] { "2", "two\nlines", "" }, lines[2]);

            // The second row holds fields that only survive if the writer quotes them: a CRLF,
            // whitespace only, an empty string, padding with a tab, and a lone CR.
            var rows = new[]
            {
                new[] { "plain", "with,comma", "quote\"inside" },
                new[] { "multi\r\nline", "   ", "", " padded\t", "cr\r" },
            };
            var writer = new LCsvWriter();
            foreach (var row in rows) writer.AddLine(row);
            var reader = LCsvReader.Parse(writer.ToString());
            Assert.Equal(rows[0], reader.GetLine());
            Assert.Equal(rows[1], reader.GetLine());
            Assert.Null(reader.GetLine());
        }

        [Fact]
        public void DateTimeFollowsServerAndFormats()
        {
            try
            {
                // Syncing to 100 seconds ahead makes Now lead LocalNow by that much; the range 99
                // to 100 allows a second to tick between the two reads.
                LDateTime.SyncTo(LDateTime.LocalNow + 100);
                Assert.InRange(LDateTime.Now - LDateTime.LocalNow, 99, 100);
                // Converting Now back to a DateTime lands within two seconds of real UTC, so the
                // conversion takes the server offset into account.
                Assert.InRange((LDateTime.ToUniversalTime(LDateTime.Now) - DateTime.UtcNow).TotalSeconds, -2, 2);
            }
            finally
            {
                // Syncing to LocalNow sets the offset back to zero for the other tests.
                LDateTime.SyncTo(LDateTime.LocalNow);
            }

            // 1 day, 1 hour, 1 minute, 1 second.
            Assert.Equal("1501:01", LDateTime.TimeStr(90061));
            // 90061 seconds is 86400 + 3600 + 60 + 1. The default format gives total minutes and
            // seconds, "1501:01". D, HH, MM and SS split into units with padding; TH and TM are
            // totals; H, M and S are unpadded.
            Assert.Equal("1d 01:01:01 25h 1501m 1/1/1",
                LDateTime.TimeStr(90061, "{D}d {HH}:{MM}:{SS} {TH}h {TM}m {H}/{M}/{S}"));

            var now = DateTime.UtcNow;
            // DateNum is the UTC date as yyyymmdd.
            Assert.Equal(now.Year * 10000 + now.Month * 100 + now.Day, LDateTime.DateNum);
        }

        [Fact]
        public void XorDataGivesBackWhatWasSet()
        {
            // The increment works on the masked value itself. Each masked type then returns
            // exactly what was stored, from long.MinValue + 7 to a Korean string, and a default
            // Bool reads false.
            LXorData.Int i = 12345;
            i++;
            Assert.Equal(12346, (int)i);
            LXorData.Float f = -3.25f;
            Assert.Equal(-3.25f, (float)f);
            LXorData.Int64 l = long.MinValue + 7;
            Assert.Equal(long.MinValue + 7, (long)l);
            LXorData.Double d = Math.PI;
            Assert.Equal(Math.PI, (double)d);
            LXorData.Bool b = true;
            Assert.True(b);
            b = false;
            Assert.False(b);
            Assert.False(new LXorData.Bool());
            var s = new LXorData.String();
            s.Set("비밀 key 1");
            Assert.Equal("비밀 key 1", s.Decrypt());
        }

        [Fact]
        public void MathWindingPrimesBitsAndRatios()
        {
            // Radians fold into the range from -π to π: -1.5π becomes 0.5π and 3.5π becomes -0.5π.
            // Degrees fold the same way: -190 becomes 170, and 540 becomes 180, not -180.
            Assert.Equal(LMath.PI * 0.5f, LMath.NormalizeWinding(-LMath.PI * 1.5f), 4);
            Assert.Equal(-LMath.PI * 0.5f, LMath.NormalizeWinding(LMath.PI * 3.5f), 4);
            Assert.Equal(170f, LMath.NormalizeWindingDegree(-190f));
            Assert.Equal(180f, LMath.NormalizeWindingDegree(540f));
            // DeltaAngle(a, b) is a minus b, folded: 10 - 350 = -340 becomes 20. A half turn gives
            // 180.
            Assert.Equal(20f, LMath.DeltaAngle(10f, 350f));
            Assert.Equal(-20f, LMath.DeltaAngle(350f, 10f));
            Assert.Equal(180f, LMath.DeltaAngle(180f, 0f));

            // 1 is not prime, 4093 is, and 4099 is the next prime above it.
            Assert.False(LMath.IsPrimeNumber(1));
            Assert.True(LMath.IsPrimeNumber(4093));
            Assert.False(LMath.IsPrimeNumber(4097)); // 17 * 241
            Assert.True(LMath.IsPrimeNumber(1000003));
            Assert.Equal(4099u, LMath.GetNextPrime(4093));
            // The approximate search returns its input when that is prime (17), else a prime above
            // it (18 gives 19); for 100000 the result must be prime and below 102100.
            Assert.Equal(17u, LMath.GetNextPrimeApproximate(17));
            Assert.Equal(19u, LMath.GetNextPrimeApproximate(18));
            uint approx = LMath.GetNextPrimeApproximate(100000);
            Assert.True(approx >= 100000 && approx < 102100 && LMath.IsPrimeNumber(approx));

            // CountBits counts the set bits within the argument's own type width, so -1 gives 8,
            // 16, 32 or 64.
            Assert.Equal(8, LMath.CountBits((sbyte)-1));
            Assert.Equal(16, LMath.CountBits((short)-1));
            Assert.Equal(2, LMath.CountBits((ushort)0x8001));
            Assert.Equal(16, LMath.CountBits(0xF0F0F0F0u));
            Assert.Equal(32, LMath.CountBits(-1));
            Assert.Equal(64, LMath.CountBits(-1L));

            // Ratio clamps to 0..1. With the empty range 3..3, values below 3 give 0 and 3 itself
            // gives 1.
            Assert.Equal(0.5f, LMath.Ratio(5f, 0f, 10f));
            Assert.Equal(0f, LMath.Ratio(-1f, 0f, 10f));
            Assert.Equal(1f, LMath.Ratio(20f, 0f, 10f));
            Assert.Equal(0f, LMath.Ratio(2f, 3f, 3f));
            Assert.Equal(1f, LMath.Ratio(3f, 3f, 3f));
            // RatioToValue maps the clamped ratio onto the target range: 5 is 0.5, giving 150, and
            // 50 clamps to 1, giving 200.
            Assert.Equal(150f, LMath.RatioToValue(5f, 0f, 10f, 100f, 200f));
            Assert.Equal(200f, LMath.RatioToValue(50f, 0f, 10f, 100f, 200f));
        }

        [Fact]
        public void VectorOps()
        {
            var x = new LVector3(1f, 0f, 0f);
            var y = new LVector3(0f, 1f, 0f);
            // x cross y is z, and the dot product is 3 + 2 + 6 = 11.
            Assert.Equal(new LVector3(0f, 0f, 1f), x.Cross(y));
            Assert.Equal(11f, new LVector3(1f, 2f, 3f).Dot(new LVector3(3f, 1f, 2f)));
            var v = new LVector3(3f, 0f, 4f);
            // Normalize returns the old length, 5, and scales the vector in place to (0.6, 0,
            // 0.8).
            Assert.Equal(5f, v.Normalize());
            Assert.Equal(new LVector3(0.6f, 0f, 0.8f), v);
            Assert.Equal(new LVector3(3f, 0f, 0f), new LVector3(3f, 4f, 5f).Project(new LVector3(2f, 0f, 0f)));
            Assert.Equal(new LVector3(1f, 2f, 1f), new LVector3(2f, 4f, 2f).DivideByZ());
            // Projection onto the x axis keeps the x part, 3. Lerp with t = 2 extrapolates past
            // the end to 4, and * multiplies component by component.
            Assert.Equal(new LVector3(4f, 0f, 0f), LVector3.Lerp(LVector3.Zero, new LVector3(2f, 0f, 0f), 2f));
            Assert.Equal(new LVector3(2f, 6f, 12f), new LVector3(1f, 2f, 3f) * new LVector3(2f, 3f, 4f));
            Assert.Equal(new LVector2(1f, 0f), new LVector2(0f, 1f).Right);
            // hi is a copy of the struct lo, so TakeMin and TakeMax change each in place without
            // affecting the other.
            var lo = new LVector2(1f, 5f);
            var hi = lo;
            lo.TakeMin(new LVector2(3f, 2f));
            hi.TakeMax(new LVector2(3f, 2f));
            Assert.Equal(new LVector2(1f, 2f), lo);
            Assert.Equal(new LVector2(3f, 5f), hi);
            Assert.Equal(new LVector4(1f, 2f, 3f, 1f), new LVector4(2f, 4f, 6f, 2f).DivideByW());
            // The constructor lays out (1, 2, 3, 4), and ZWXY reorders it to (3, 4, 1, 2).
            Assert.Equal(new LVector4(3f, 4f, 1f, 2f), new LVector4(new LVector2(1f, 2f), new LVector2(3f, 4f)).ZWXY);

            // The library vector converts to the Unity vector and back unchanged.
            UnityEngine.Vector3 unity = new LVector3(1f, 2f, 3f);
            Assert.Equal(new LVector3(1f, 2f, 3f), (LVector3)unity);
        }

        [Fact]
        public void BoxCornersAndInflate()
        {
            // Center (1, 2, 3) and size 2 give min (0, 1, 2) and max (2, 3, 4). Bit 0 of the
            // corner index picks max x, bit 1 max y and bit 2 max z, so corner 5 is (2, 1, 4) and
            // corner 6 is (0, 3, 4).
            var box = LBoundBox.FromCenterSize(new LVector3(1f, 2f, 3f), 2f);
            Assert.Equal(new LVector3(0f, 1f, 2f), box.Corner(0));
            Assert.Equal(new LVector3(2f, 1f, 4f), box.Corner(5));
            Assert.Equal(new LVector3(0f, 3f, 4f), box.Corner(6));
            Assert.Equal(new LVector3(2f, 3f, 4f), box.Corner(7));
            // Inflate by 1 pushes each face out by 1, so size goes from 2 to 4 with the center
            // unchanged; Scale by 0.5 then halves it to 2.
            box.Inflate(1f);
            Assert.Equal(new LVector3(4f), box.Size);
            Assert.Equal(new LVector3(1f, 2f, 3f), box.Center);
            box.Scale(0.5f);
            Assert.Equal(new LVector3(2f), box.Size);

            // An empty box takes the bounds of the points added: per axis, the least and greatest
            // values.
            var grown = LBoundBox.Empty();
            grown.Add(new LVector3(1f, -1f, 0f));
            grown.Add(new LVector3(-2f, 3f, 0.5f));
            Assert.Equal(new LVector3(-2f, -1f, 0f), grown.Min);
            Assert.Equal(new LVector3(1f, 3f, 0.5f), grown.Max);
        }

        [Fact]
        public void InterpolatorsReachTheirDestination()
        {
            // Moving to 10 over 2 seconds gives 2.5 after 0.5 seconds.
            var ip = new LFloatInterpolator(0f);
            ip.SetDest(10f, 2f);
            Assert.Equal(2.5f, ip.Tick(0.5f));
            Assert.False(ip.Arrived);
            // The new target starts from the current 2.5: after 0.5 of 1 second the value is 1.25.
            // A further second overshoots, the value stops at 0, and Arrived turns true.
            ip.SetDest(0f, 1f); // retargets from 2.5
            Assert.Equal(1.25f, ip.Tick(0.5f));
            Assert.Equal(0f, ip.Tick(1f));
            Assert.True(ip.Arrived);

            // The callback gets 1 at a quarter of the way and 4 at the end. The third tick reports
            // nothing more, and onFinish runs only once.
            var lerp = new LFloatLerp();
            var seen = new List<float>();
            int finished = 0;
            lerp.Do(0f, 4f, 1f, seen.Add, () => finished++);
            lerp.Tick(0.25f);
            lerp.Tick(1f);
            lerp.Tick(1f);
            Assert.Equal(new[] { 1f, 4f }, seen);
            Assert.True(lerp.Finished);
            Assert.Equal(1, finished);
            // A tween started from onFinish runs on.
            lerp.Do(4f, 0f, 1f, seen.Add, () => lerp.Do(0f, 2f, 1f, seen.Add));
            lerp.Tick(1f);
            lerp.Tick(0.5f);
            Assert.Equal(new[] { 1f, 4f, 0f, 1f }, seen);

            // Tick returns false mid-way with the value at the midpoint, and true on the tick that
            // reaches the end.
            var vl = new LVectorLerp(LVector3.Zero, new LVector3(2f, 4f, 6f), 1f, (p, t) => { });
            Assert.False(vl.Tick(0.5f));
            Assert.Equal(new LVector3(1f, 2f, 3f), vl.Value);
            Assert.True(vl.Tick(0.5f));
            Assert.True(vl.Finished);
            Assert.Equal(new LVector3(2f, 4f, 6f), vl.Value);
        }
    }
}
