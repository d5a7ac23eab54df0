/*
 * Scalar math helpers on float and int: clamping and interpolation, angle wrapping, float wrappers
 * over System.Math, bit counting through a 16-bit lookup table, and prime tests. Static fields are
 * built once in declaration order. That order matters because building the approximate prime table
 * calls IsPrimeNumber, which reads the small-prime sieve declared just before it.
 */
using System;
using System.Collections.Generic;

namespace IxriVo
{
    public static class LMath
    {
        public static float Abs(float x)
        {
            return x < 0.0f ? -x : x;
        }

        public static int Abs(int x)
        {
            // For int.MinValue the negation overflows and, in an unchecked context, returns
            // int.MinValue.
            return x >= 0 ? x : -x;
        }

        public static int Min(int a, int b)
        {
            return a <= b ? a : b;
        }

        public static float Min(this float a, float b)
        {
            return a > b ? b : a;
        }

        public static int Max(int a, int b)
        {
            return a >= b ? a : b;
        }

        public static float Max(float a, float b)
        {
            return a < b ? b : a;
        }

        public static int Sign(int x)
        {
            return x > 0 ? 1 : (x < 0 ? -1 : 0);
        }

        public static int Sign(float x)
        {
            return x > 0.0f ? 1 : (x < 0.0f ? -1 : 0);
        }

        public static float Clamp(this float x, float min, float max)
        {
            // Assumes min <= max; Clamp(5, 0, 3) gives 3 and Clamp(-1, 0, 3) gives 0.
            return x < min ? min : (max < x ? max : x);
        }

        public static int Clamp(int x, int min, int max)
        {
            return x < min ? min : (max < x ? max : x);
        }

        public static float Saturate(this float x)
        {
            return Clamp(x, 0, 1);
        }

        public static float Lerp(this float a, float b, float x)
        {
            // Not clamped, so x outside [0, 1] extrapolates; Lerp(2, 6, 0.25) gives 3.
            return a + (b - a) * x;
        }

        public static float Ratio(this float x, float min, float max)
        {
            // Maps x into [0, 1] across [min, max], clamped: Ratio(5, 0, 10) is 0.5. When min
            // equals max it becomes a step, giving 0 below max and 1 at or above it.
            return min == max ? (x < max ? 0.0f : 1.0f) : Saturate((x - min) / (max - min));
        }

        public static float RatioToValue(float x, float minX, float maxX, float minVal, float maxVal)
        {
            // Example: x = 5 over [0, 10] mapped to [100, 200] gives 150.
            return Lerp(minVal, maxVal, Ratio(x, minX, maxX));
        }

        public static float CosLerp(float v1, float v2, float a)
        {
            // a = 0 gives v1, 0.5 gives the midpoint and 1 gives v2, with the cosine curve slowing
            // the change near both ends; a is not clamped.
            return Lerp(v1, v2, (Cos(PI * (1.0f - a)) + 1.0f) * 0.5f);
        }

        public static int Align(int value, int align)
        {
            // Rounds up to a multiple of align, which must be a power of two for the mask to work:
            // Align(13, 8) is 20 & ~7 = 16, and Align(16, 8) stays 16.
            return (value + align - 1) & (~(align - 1));
        }

        public const float EPSILON = 0.00001f;

        public static bool IsEqual(float a, float b)
        {
            float c = a - b;
            return -EPSILON < c && c < EPSILON;
        }

        public static bool IsSmall(float a)
        {
            return -EPSILON < a && a < EPSILON;
        }


        public static float MoveTowards(float curr, float dest, float remainTime, float deltaTime)
        {
            // Covers the fraction deltaTime / remainTime of the remaining distance, snapping to
            // dest once less time remains than this step: from 0 toward 10 with 2 s left and a 0.5
            // s step gives 2.5.
            if (remainTime < deltaTime)
            {
                return dest;
            }

            float distancePerTime = (dest - curr) / remainTime;
            return curr + distancePerTime * deltaTime;
        }

        public static float MoveTowards(float curr, float dest, float maxDelta)
        {
            // Steps by at most maxDelta and snaps to dest when closer than that: 0 toward 10 with
            // maxDelta 3 gives 3, and 9 toward 10 gives 10.
            float udiff = dest - curr;
            if (udiff < 0.0f)
            {
                return -udiff < maxDelta ? dest : curr - maxDelta;
            }
            else if (udiff > 0.0f)
            {
                return udiff < maxDelta ? dest : curr + maxDelta;
            }
            return dest;
        }

        public const float PI = 3.1415927f;
        public const float PI0_5 = PI * 0.5f;
        public static float DegToRad(float degree)
        {
            return degree * (PI / 180.0f);
        }

        public static float RadToDeg(float radian)
        {
            return radian * (180.0f / PI);
        }


        // Trigonometric functions

        public static float Cos(float radian)
        {
            return (float)Math.Cos(radian);
        }

        public static float Sin(float radian)
        {
            return (float)Math.Sin(radian);
        }

        public static float Tan(float radian)
        {
            return (float)Math.Tan(radian);
        }

        public static float Atan(float value)
        {
            return (float)Math.Atan(value);
        }

        public static float Atan2(float y, float x)
        {
            return (float)Math.Atan2(y, x);
        }

        public static float Acos(float value)
        {
            return (float)Math.Acos(value);
        }

        public static float Asin(float value)
        {
            return (float)Math.Asin(value);
        }

        public static int Ceiling(float x)
        {
            return (int)Math.Ceiling(x);
        }

        public static int Floor(float x)
        {
            return (int)Math.Floor(x);
        }

        public static int Round(this float x)
        {
            return (int)Math.Round(x);
        }

        public static float Fract(float x)
        {
            return x - Floor(x);
        }

        public static int Truncate(float x)
        {
            return (int)Math.Truncate(x);
        }

        public static float Sqrt(float x)
        {
            return (float)Math.Sqrt(x);
        }

        public static float Pow(this float baseVal, float power)
        {
            return (float)Math.Pow(baseVal, power);
        }

        public static float NormalizeWinding(float r)
        {
            // Brings r into [-PI, PI] one full turn at a time, so the number of passes grows with
            // the input's size; 4 becomes about -2.283.
            if (r > LMath.PI)
            {
                do
                {
                    r -= LMath.PI * 2.0f;
                }
                while (r > LMath.PI);
            }
            else if (r < -LMath.PI)
            {
                do
                {
                    r += LMath.PI * 2.0f;
                }
                while (r < -LMath.PI);
            }

            return r;
        }

        public static float NormalizeWindingDegree(float degree)
        {
            // Wraps into [0, 360) with Floor, then folds the top half down, giving (-180, 180]:
            // 370 gives 10, -190 gives 170, and 540 gives 180.
            degree -= LMath.Floor(degree / 360.0f) * 360.0f;
            if (degree > 180.0f)
            {
                degree -= 360.0f;
            }
            return degree;
        }

        public static float DeltaAngle(float toDegree, float fromDegree)
        {
            float diff = toDegree - fromDegree;
            // Signed shortest turn from fromDegree to toDegree, in (-180, 180]: from 350 to 10,
            // diff -340 wraps to 20.
            diff -= LMath.Floor(diff / 360.0f) * 360.0f;
            if (diff > 180.0f)
            {
                diff -= 360.0f;
            }
            return diff;
        }

        /// <summary>
        /// One byte per 16-bit value holding its set-bit count, built at type initialization.
        /// </summary>
        private static byte[] mBitCountTable = InitBitCountTable();

        public static int CountBits(byte bits)
        {
            return mBitCountTable[bits];
        }

        public static int CountBits(sbyte bits)
        {
            // The cast keeps the two's-complement bits, so -1 counts as 8.
            return mBitCountTable[(byte)bits];
        }

        public static int CountBits(ushort bits)
        {
            return mBitCountTable[bits];
        }

        public static int CountBits(short bits)
        {
            return mBitCountTable[(ushort)bits];
        }

        public static int CountBits(uint bits)
        {
            // Wider values are split into 16-bit pieces and their table counts summed; 0xF0F0F0F0
            // gives 8 + 8 = 16.
            return LMath.CountBits((ushort)(bits & 0x0000ffff)) +
                   LMath.CountBits((ushort)(bits >> 16));
        }

        public static int CountBits(int bits)
        {
            return LMath.CountBits((uint)bits);
        }

        public static int CountBits(ulong bits)
        {
            return LMath.CountBits((ushort)(bits & 0x000000000000ffff)) +
                   LMath.CountBits((ushort)((bits & 0x00000000ffff0000) >> 16)) +
                   LMath.CountBits((ushort)((bits & 0x0000ffff00000000) >> 32)) +
                   LMath.CountBits((ushort)((bits & 0xffff000000000000) >> 48));
        }

        public static int CountBits(long bits)
        {
            return LMath.CountBits((ulong)bits);
        }

        static byte[] InitBitCountTable()
        {
            byte[] table = new byte[65536]; // it's a fixed number, should do not be changed.

            for (int i = 0; i < 65536; ++i)
            {
                int accum = 0;
                for (int bits = 0; bits < 16; ++bits)
                {
                    if ((i & (1 << bits)) != 0) ++accum;
                }
                table[i] = (byte)accum;
            }
            return table;
        }

        const int KEY_PRIMES = 4096;
        static System.Collections.BitArray mKeyPrimes = InitKeyPrimeTable();
        static System.Collections.Generic.List<uint> mApproxPrimes = InitApproxPrimeTable();

        static System.Collections.BitArray InitKeyPrimeTable()
        {
            System.Collections.BitArray ba = new System.Collections.BitArray(KEY_PRIMES, true);

            // not prime: 0, 1
            ba.Set(0, false);
            ba.Set(1, false);

            // number that mulitple N (stepping N) is not prime number. except N itself.
            for (int i = 2; i < KEY_PRIMES; ++i)
            {
                // Clears every multiple 2i, 3i and so on of each i, so only primes below
                // KEY_PRIMES stay set.
                int j = i + i;
                while (j < KEY_PRIMES)
                {
                    ba.Set(j, false);
                    j += i;
                }
            }
            return ba;
        }

        /// <summary>
        /// The algorithms that checking the prime numbers.
        /// </summary>
        public static bool IsPrimeNumber(uint p)
        {
            if (p < KEY_PRIMES)
            {
                return mKeyPrimes.Get((int)p);
            }

            // If a number is greater than 2 and an even number, and NOT a prime.
            // because mutiple of 2 will be a even number in any case.

            if ((p & 1) == 0)
            {
                return false;
            }

            // Trial division by the candidates up to sqrt(p).

            uint maxProbe = (uint)(1 + (int)(Math.Sqrt(p)));

            // Above the sieve range, an odd p is divided by candidates from 3 up to 1 +
            // floor(sqrt(p)). Only sieve primes are used below KEY_PRIMES, and every integer from
            // there on. Example: 4097 is odd, its limit is 65, and 17 divides it, so it is not
            // prime.
            for (uint i = 3; i <= maxProbe; ++i)
            {
                if (KEY_PRIMES <= i || mKeyPrimes.Get((int)i) == true)
                {
                    if (p % i == 0) return false;
                }
            }

            return true;
        }

        public static uint GetNextPrime(uint p)
        {
            while (true)
            {
                // Returns the smallest prime above p, or uint.MaxValue once the search reaches it;
                // GetNextPrime(13) is 17.
                ++p;
                if (p == uint.MaxValue)
                {
                    break;
                }

                if (LMath.IsPrimeNumber(p))
                {
                    return p;
                }
            }
            return uint.MaxValue; // no next prime number.
        }

        private static List<uint> InitApproxPrimeTable()
        {
            List<uint> primes = new System.Collections.Generic.List<uint>();

            uint prime = 17;

            while (prime != uint.MaxValue)
            {
                primes.Add(prime);

                // Each next entry is the first prime above floor(prime * 1.02), so entries grow by
                // roughly 2%: 17 gives 17.34, floored to 17, so 19 follows, then 23. Building
                // stops when that product reaches uint.MaxValue or no further prime is found.
                ulong next = (ulong)(prime * 1.02);
                if (next >= uint.MaxValue)
                {
                    break;
                }

                prime = LMath.GetNextPrime((uint)next);
            }

            return primes;
        }

        public static uint GetNextPrimeApproximate(uint p)
        {
            // LowerBound on the ascending table picks the index whose prime is returned.
            int index = mApproxPrimes.LowerBound(p);
            return mApproxPrimes[index];
        }
    }
}
