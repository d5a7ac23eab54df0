/*
 * Keeps ints, longs, floats, doubles, bools and strings in memory XOR-masked with keys drawn at
 * random once, when LXorData is first used, so the stored field never holds the plain value. Each
 * wrapper unmasks on read and masks on write, and implicit conversions let the wrappers stand in
 * for the plain types.
 */
using System.Runtime.InteropServices;

namespace IxriVo
{
	public static class LXorData
	{
		/// <summary>
		/// Overlapping fields at offset 0 reinterpret the float's bits as an int rather than
		/// converting the number, so masking works on the raw bit pattern.
		/// </summary>
		[StructLayoutAttribute(LayoutKind.Explicit)]
		struct FloatAsInt
		{
			[FieldOffsetAttribute(0)] public int IntValue;
			[FieldOffsetAttribute(0)] public float FloatValue;
		}

		[StructLayoutAttribute(LayoutKind.Explicit)]
		struct DoubleAsLong
		{
			[FieldOffsetAttribute(0)] public long LongValue;
			[FieldOffsetAttribute(0)] public double DoubleValue;
		}

		private static int XorKey;
		private static long XorKey64;
		private static char XorChar;

		static LXorData()
		{
			// Keys differ per run, so a masked field is only meaningful inside the process that
			// wrote it.
			XorKey = LRandom.RandInt();
			XorKey64 = (long)LRandom.RandUInt64();
			XorChar = (char)(LRandom.RandInt() & 0xffff);
		}

		public struct Int
		{
			private int mValue;

			public Int(int v)
			{
				// A default(Int) skips this constructor and holds 0, which reads back as XorKey,
				// so assign a value before reading.
				mValue = v ^ XorKey;
			}

			public int Value
			{
				get
				{
					return mValue ^ XorKey;
				}
				set
				{
					mValue = value ^ XorKey;
				}
			}

			public static implicit operator Int(int p)
			{
				return new Int(p);
			}

			public static implicit operator int(Int x)
			{
				return x.Value;
			}

			public static Int operator ++(Int x)
			{
				// Unmasks, steps by one and re-masks into a new value.
				return new Int(x.Value + 1);
			}

			public static Int operator --(Int x)
			{
				return new Int(x.Value - 1);
			}
		}

		public struct Float
		{
			private int mValue;

			public float Value
			{
				get
				{
					var converter = new FloatAsInt();
					converter.IntValue = mValue ^ XorKey;
					return converter.FloatValue;
				}
				set
				{
					var converter = new FloatAsInt();
					converter.FloatValue = value;
					mValue = converter.IntValue ^ XorKey;
				}
			}

			public static implicit operator Float(float p)
			{
				return new Float { Value = p };
			}

			public static implicit operator float(Float x)
			{
				return x.Value;
			}
		}

		public struct Int64
		{
			private long mValue;
			public long Value
			{
				get
				{
					return mValue ^ XorKey64;
				}
				set
				{
					mValue = value ^ XorKey64;
				}
			}

			public static implicit operator Int64(long p)
			{
				return new Int64 { Value = p };
			}

			public static implicit operator long(Int64 x)
			{
				return x.Value;
			}
		}

		public struct Bool
		{
			private int mValue;

			public bool Value
			{
				get
				{
					// Any stored value other than the true constant, including the 0 of a default
					// Bool, reads as false.
					return mValue == 0xdead;
				}
				set
				{
					mValue = value ? 0xdead : 0xbeef;
				}

			}

			public static implicit operator Bool(bool p)
			{
				return new Bool() { Value = p };
			}

			public static implicit operator bool(Bool x)
			{
				return x.Value;
			}
		}

		public struct String
		{
			private char[] mValue;

			public void Set(string value)
			{
				// A null value throws here. Calling Decrypt before any Set also throws, because
				// mValue is still null. Each char is masked with the same 16-bit XorChar.
				mValue = value.ToCharArray();
				for (var i = 0; i < mValue.Length; i++)
				{
					mValue[i] ^= XorChar;
				}
			}

			public string Decrypt()
			{
				var result = new char[mValue.Length];
				for (var i = 0; i < mValue.Length; i++)
				{
					result[i] = (char)(mValue[i] ^ XorChar);
				}
				return new string(result);
			}
		}

		public struct Double
		{
			private long mValue;

			public double Value
			{
				get
				{
					var converter = new DoubleAsLong();
					converter.LongValue = mValue ^ XorKey64;
					return converter.DoubleValue;
				}
				set
				{
					var converter = new DoubleAsLong();
					converter.DoubleValue = value;
					mValue = converter.LongValue ^ XorKey64;
				}
			}

			public static implicit operator Double(double p)
			{
				return new Double { Value = p };
			}

			public static implicit operator double(Double x)
			{
				return x.Value;
			}
		}
	}
}
