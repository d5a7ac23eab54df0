/*
 * Defines 2-, 3- and 4-component float vector structs that mirror one another. Each offers an
 * indexer, swizzle properties that build new vectors from reordered or repeated components, dot
 * products, lengths, normalization, component-wise min and max, arithmetic operators, and implicit
 * conversion to and from the matching UnityEngine vector. Every operator and swizzle returns a
 * fresh value, while Normalize, TakeMin, TakeMax and the indexer setter change the struct they are
 * called on. Lengths go through LMath.Sqrt and maxima through LMath.Max. Equality compares the raw
 * floats exactly, with no tolerance.
 */
using System;

namespace IxriVo
{
	public struct LVector2
	{
		// Public Fields
		public float X;
		public float Y;

		// Constructors
		public LVector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public LVector2(float f): this(f, f)
		{
		}

		// Public Indexer
		public float this[int index]
		{
			get
			{
				// Index 0 is X and 1 is Y; any other index, including a negative one, throws
				// IndexOutOfRangeException.
				switch (index)
				{
					case 0: return X;
					case 1: return Y;
					default: throw new IndexOutOfRangeException();
				}
			}
			set
			{
				switch (index)
				{
					case 0: X = value; break;
					case 1: Y = value; break;
					default: throw new IndexOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// Swizzles copy the named components in order into a new vector, so YX of (1, 2) is (2,
		/// 1); a digit in the name is that literal component value.
		/// </summary>
		public LVector2 XX { get { return new LVector2(X, X); } }
		public LVector2 YY { get { return new LVector2(Y, Y); } }
		public LVector2 YX { get { return new LVector2(Y, X); } }

		public LVector3 XXX { get { return new LVector3(X, X, X); } }
		public LVector3 YYY { get { return new LVector3(Y, Y, Y); } }

		public LVector3 XY0 { get { return new LVector3(X, Y, 0.0f); } }
		public LVector3 XY1 { get { return new LVector3(X, Y, 1.0f); } }

		public LVector4 XXXX { get { return new LVector4(X, X, X, X); } }
		public LVector4 YYYY { get { return new LVector4(Y, Y, Y, Y); } }

		public LVector4 XXYY { get { return new LVector4(X, X, Y, Y); } }
		public LVector4 YYXX { get { return new LVector4(Y, Y, X, X); } }
		public LVector4 XYXY { get { return new LVector4(X, Y, X, Y); } }

		public override bool Equals(object obj)
		{
			// A null or any boxed type other than LVector2 is unequal; otherwise this defers to
			// operator ==, so the comparison is exact per component.
			if (!(obj is LVector2))
			{
				return false;
			}
			return this == (LVector2)obj;
		}

		public override int GetHashCode()
		{
			// XOR of the component hashes is symmetric, so (1, 2) and (2, 1) hash alike and any
			// vector with X equal to Y hashes to 0; such collisions cost dictionary speed, not
			// correctness.
			return X.GetHashCode() ^ Y.GetHashCode();
		}

		public override string ToString()
		{
			// F2 rounds each component to two decimals, so (1.234, 5) prints as (1.23, 5.00);
			// String.Format without a provider uses the current culture's decimal separator.
			return String.Format("({0:F2}, {1:F2})", X, Y);
		}

		public float Dot(LVector2 arg)
		{
			return X * arg.X + Y * arg.Y;
		}


		public LVector2 Right
		{
			// Rotates a quarter turn clockwise when Y points up: (0, 1) becomes (1, 0) and (1, 0)
			// becomes (0, -1), with length unchanged.
			get { return new LVector2(Y, -X); }
		}
		
		
		public float Length
		{
			get
			{
				return LMath.Sqrt(X * X + Y * Y);
			}
		}

		public float LengthSq
		{
			get
			{
				// Skips the square root, so it suits comparing distances: LengthSq of (3, 4) is
				// 25, where Length is 5.
				return X * X + Y * Y;
			}
		}

		public LVector2 Normal
		{
			get
			{
				// Returns a unit-length copy and leaves this vector as it is, unlike Normalize.
				return this / Length;
			}
		}

		public float Normalize()
		{
			float length = Length;
			// Multiplying by one reciprocal replaces two divisions. If Length is zero, the
			// reciprocal is infinity under float rules and each zero component becomes NaN.
			float invLength = 1 / length;
			X *= invLength;
			Y *= invLength;
			// Returning the old length lets a caller get direction and magnitude from one square
			// root.
			return length;
		}

		public LVector2 Project(LVector2 onto)
		{
			// Scales onto by dot / |onto|², so (3, 4) projected onto (2, 0) gives 6 / 4 = 1.5
			// times (2, 0), which is (3, 0); onto need not be unit length but must not be zero.
			return onto * (Dot(onto) / onto.LengthSq);
		}


		public void TakeMin(LVector2 m)
		{
			// Changes this struct in place, keeping each smaller component, as when tracking a
			// bounding box's minimum corner; called on a copy, such as a property result, the
			// change is lost.
			if (m.X < X) { X = m.X; }
			if (m.Y < Y) { Y = m.Y; }
		}

		public void TakeMax(LVector2 m)
		{
			if (m.X > X) { X = m.X; }
			if (m.Y > Y) { Y = m.Y; }
		}

		public float MaxComponent()
		{
			return LMath.Max(X, Y);
		}

		
		public static LVector2 operator +(LVector2 a, LVector2 b)
		{
			return new LVector2(a.X + b.X, a.Y + b.Y);
		}

		public static LVector2 operator -(LVector2 a, LVector2 b)
		{
			return new LVector2(a.X - b.X, a.Y - b.Y);
		}

		public static LVector2 operator -(LVector2 a)
		{
			return new LVector2(-a.X, -a.Y);
		}

		public static LVector2 operator /(LVector2 v, float d)
		{
			// Uses one division and then multiplies by the reciprocal, so results may differ from
			// v.X / d in the last bit.
			float id = 1.0f / d;
			return new LVector2(v.X * id, v.Y * id);
		}

		public static LVector2 operator *(LVector2 v, float m)
		{
			return new LVector2(v.X * m, v.Y * m);
		}

		public static LVector2 operator *(float m, LVector2 v)
		{
			return new LVector2(v.X * m, v.Y * m);
		}

		/// <summary>
		/// This is a component-wise product, not a dot product: (1, 2) * (3, 4) is (3, 8).
		/// </summary>
		public static LVector2 operator *(LVector2 a, LVector2 b)
		{
			return new LVector2(a.X * b.X, a.Y * b.Y);
		}

		public static bool operator ==(LVector2 a, LVector2 b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(LVector2 a, LVector2 b)
		{
			return a.X != b.X || a.Y != b.Y;
		}

		/// <summary>
		/// With conversions in both directions, LVector2 and UnityEngine.Vector2 each pass where
		/// the other is expected without a cast.
		/// </summary>
		public static implicit operator UnityEngine.Vector2(LVector2 v)
		{
			return new UnityEngine.Vector2(v.X, v.Y);
		}

		public static implicit operator LVector2(UnityEngine.Vector2 v)
		{
			return new LVector2(v.x, v.y);
		}
	}

	public struct LVector3
	{
		// Public Fields
		public float X;
		public float Y;
		public float Z;

		// Static Fields
		public static readonly LVector3 Zero = new LVector3(0.0f);

		// Constructors
		public LVector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public LVector3(float f): this(f, f, f)
		{
		}

		/// <summary>
		/// Extends a 2D vector with a Z value, so xy (1, 2) with z 3 gives (1, 2, 3).
		/// </summary>
		public LVector3(LVector2 xy, float z): this(xy.X, xy.Y, z)
		{
		}

		// Public Indexer
		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return X;
					case 1: return Y;
					case 2: return Z;
					default: throw new IndexOutOfRangeException();
				}
			}
			set
			{
				switch (index)
				{
					case 0: X = value; break;
					case 1: Y = value; break;
					case 2: Z = value; break;
					default: throw new IndexOutOfRangeException();
				}
			}
		}

		public LVector2 XX { get { return new LVector2(X, X); } }
		public LVector2 YY { get { return new LVector2(Y, Y); } }
		public LVector2 ZZ { get { return new LVector2(Z, Z); } }

		public LVector2 XY { get { return new LVector2(X, Y); } }

		public LVector3 XXX { get { return new LVector3(X, X, X); } }
		public LVector3 YYY { get { return new LVector3(Y, Y, Y); } }
		public LVector3 ZZZ { get { return new LVector3(Z, Z, Z); } }

		public LVector3 XY0 { get { return new LVector3(X, Y, 0.0f); } }
		public LVector3 XY1 { get { return new LVector3(X, Y, 1.0f); } }

		public LVector3 XZY { get { return new LVector3(X, Z, Y); } }
		public LVector3 YZX { get { return new LVector3(Y, Z, X); } }
		public LVector3 YXZ { get { return new LVector3(Y, X, Z); } }
		public LVector3 ZXY { get { return new LVector3(Z, X, Y); } }
		public LVector3 ZYX { get { return new LVector3(Z, Y, X); } }

		/// <summary>
		/// A W of 1 marks a point that a 4x4 transform will translate; a W of 0 marks a direction
		/// that it will not.
		/// </summary>
		public LVector4 XYZ0 { get { return new LVector4(X, Y, Z, 0.0f); } }
		public LVector4 XYZ1 { get { return new LVector4(X, Y, Z, 1.0f); } }

		// Public Methods
		public override bool Equals(object obj)
		{
			if (!(obj is LVector3))
			{
				return false;
			}
			return this == (LVector3)obj;
		}

		public override int GetHashCode()
		{
			// Uses the same symmetric XOR as LVector2, so any permutation of the same three values
			// hashes alike.
			return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
		}

		public override string ToString()
		{
			return String.Format("({0:F2}, {1:F2}, {2:F2})", X, Y, Z);
		}

		public float Dot(LVector3 arg)
		{
			return X * arg.X + Y * arg.Y + Z * arg.Z;
		}

		public LVector3 Cross(LVector3 arg)
		{
			// Right-handed cross product: (1, 0, 0) cross (0, 1, 0) gives (0, 0, 1). Swapping the
			// operands negates the result, and parallel inputs give zero.
			return new LVector3(
				Y * arg.Z - Z * arg.Y,
				Z * arg.X - X * arg.Z,
				X * arg.Y - Y * arg.X);
		}

		public float Length
		{
			get
			{
				return LMath.Sqrt(X * X + Y * Y + Z * Z);
			}
		}

		public float LengthSq
		{
			get
			{
				return X * X + Y * Y + Z * Z;
			}
		}

		public LVector3 Normal
		{
			get
			{
				return this / Length;
			}
		}

		public float Normalize()
		{
			float length = Length;
			// The same zero-length rule as LVector2.Normalize applies: components become NaN if
			// Length is zero.
			float invLength = 1 / length;
			X *= invLength;
			Y *= invLength;
			Z *= invLength;
			return length;
		}

		public LVector3 Project(LVector3 onto)
		{
			return onto * (Dot(onto) / onto.LengthSq);
		}

		public LVector3 DivideByZ( float scale = 1.0f ) {
			// Divides every component by Z and multiplies by scale, so the result's Z equals
			// scale: (2, 4, 2) with scale 1 gives (1, 2, 1). A Z of zero gives infinities or NaN.
			return this * (scale / Z);
		}

		public void TakeMin(LVector3 m)
		{
			if (m.X < X) { X = m.X; }
			if (m.Y < Y) { Y = m.Y; }
			if (m.Z < Z) { Z = m.Z; }
		}

		public void TakeMax(LVector3 m)
		{
			if (m.X > X) { X = m.X; }
			if (m.Y > Y) { Y = m.Y; }
			if (m.Z > Z) { Z = m.Z; }
		}

		public float MaxComponent()
		{
			return LMath.Max(X,LMath.Max(Y,Z));
		}
		
		public static LVector3 Lerp(LVector3 a, LVector3 b, float x)
		{
			// Not clamped: x of 0 gives a and 1 gives b. For example, 0.25 between (0, 0, 0) and
			// (4, 8, 0) gives (1, 2, 0), and values outside 0 to 1 extrapolate.
			return a + (b - a) * x;
		}

		// Static Operators
		public static LVector3 operator +(LVector3 a, LVector3 b)
		{
			return new LVector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static LVector3 operator -(LVector3 a, LVector3 b)
		{
			return new LVector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static LVector3 operator -(LVector3 a)
		{
			return new LVector3(-a.X, -a.Y, -a.Z);
		}

		public static LVector3 operator /(LVector3 v, float d)
		{
			var id = 1.0f / d;
			return new LVector3(v.X * id, v.Y * id, v.Z * id);
		}

		public static LVector3 operator *(LVector3 v, float m)
		{
			return new LVector3(v.X * m, v.Y * m, v.Z * m);
		}

		public static LVector3 operator *(float m, LVector3 v)
		{
			return new LVector3(v.X * m, v.Y * m, v.Z * m);
		}

		public static LVector3 operator *(LVector3 a, LVector3 b)
		{
			return new LVector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
		}

		public static bool operator ==(LVector3 a, LVector3 b)
		{
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		}

		public static bool operator !=(LVector3 a, LVector3 b)
		{
			return a.X != b.X || a.Y != b.Y || a.Z != b.Z;
		}

		public static implicit operator UnityEngine.Vector3(LVector3 v)
		{
			return new UnityEngine.Vector3(v.X, v.Y, v.Z);
		}

		public static implicit operator LVector3(UnityEngine.Vector3 v)
		{
			return new LVector3(v.x, v.y, v.z);
		}
	}

	public struct LVector4
	{
		// Public Fields
		public float X;
		public float Y;
		public float Z;
		public float W;

		// Constructors
		public LVector4(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public LVector4(float f) : this(f, f, f, f)
		{
		}
		
		public LVector4(LVector3 xyz, float w): this(xyz.X, xyz.Y, xyz.Z, w)
		{
		}

		/// <summary>
		/// Packs two 2D vectors, so (1, 2) and (3, 4) become (1, 2, 3, 4).
		/// </summary>
		public LVector4(LVector2 xy, LVector2 zw) : this(xy.X, xy.Y, zw.X, zw.Y)
		{
		}

		// Public Indexer
		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return X;
					case 1: return Y;
					case 2: return Z;
					case 3: return W;
					default: throw new IndexOutOfRangeException();
				}
			}
			set
			{
				switch (index)
				{
					case 0: X = value; break;
					case 1: Y = value; break;
					case 2: Z = value; break;
					case 3: W = value; break;
					default: throw new IndexOutOfRangeException();
				}
			}
		}

		// Public Swizzle Properties
		public LVector2 XX { get { return new LVector2(X, X); } }
		public LVector2 YY { get { return new LVector2(Y, Y); } }
		public LVector2 ZZ { get { return new LVector2(Z, Z); } }
		public LVector2 XY { get { return new LVector2(X, Y); } }
		public LVector2 ZW { get { return new LVector2(Z, W); } }
		public LVector3 XXX { get { return new LVector3(X, X, X); } }
		public LVector3 YYY { get { return new LVector3(Y, Y, Y); } }
		public LVector3 ZZZ { get { return new LVector3(Z, Z, Z); } }
		public LVector3 XYZ { get { return new LVector3(X, Y, Z); } }
		public LVector3 XZY { get { return new LVector3(X, Z, Y); } }
		public LVector3 YZX { get { return new LVector3(Y, Z, X); } }
		public LVector3 YXZ { get { return new LVector3(Y, X, Z); } }
		public LVector3 ZXY { get { return new LVector3(Z, X, Y); } }
		public LVector3 ZYX { get { return new LVector3(Z, Y, X); } }
		public LVector4 WZYX { get { return new LVector4(W, Z, Y, X); } }
		public LVector4 YZWX { get { return new LVector4(Y, Z, W, X); } }
		public LVector4 ZWXY { get { return new LVector4(Z, W, X, Y); } }
		public LVector4 WXYZ { get { return new LVector4(W, X, Y, Z); } }

		public LVector4 XYZ0 { get { return new LVector4(X, Y, Z, 0.0f); } }
		public LVector4 XYZ1 { get { return new LVector4(X, Y, Z, 1.0f); } }

		// Public Methods
		public override bool Equals(object obj)
		{
			if (!(obj is LVector4))
			{
				return false;
			}
			return this == (LVector4)obj;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode() ^ W.GetHashCode();
		}

		public override string ToString()
		{
			return String.Format("({0:F2}, {1:F2}, {2:F2}, {3:F2})", X, Y, Z, W);
		}

		public float Dot(LVector4 arg)
		{
			return X * arg.X + Y * arg.Y + Z * arg.Z + W * arg.W;
		}

		public float Length
		{
			get
			{
				return LMath.Sqrt(X * X + Y * Y + Z * Z + W * W);
			}
		}

		public float LengthSq
		{
			get
			{
				return X * X + Y * Y + Z * Z + W * W;
			}
		}

		public LVector4 Normal
		{
			get
			{
				return this / Length;
			}
		}

		public float Normalize()
		{
			float length = Length;
			float invLength = 1 / length;
			X *= invLength;
			Y *= invLength;
			Z *= invLength;
			W *= invLength;
			return length;
		}

		public LVector4 DivideByW()
		{
			// Performs a perspective divide: the result's W becomes 1, so (2, 4, 6, 2) gives (1,
			// 2, 3, 1). A W of zero gives infinities or NaN.
			return this / W;
		}

		public void TakeMin(LVector4 m)
		{
			if (m.X < X) { X = m.X; }
			if (m.Y < Y) { Y = m.Y; }
			if (m.Z < Z) { Z = m.Z; }
			if (m.W < W) { W = m.W; }
		}

		public void TakeMax(LVector4 m)
		{
			if (m.X > X) { X = m.X; }
			if (m.Y > Y) { Y = m.Y; }
			if (m.Z > Z) { Z = m.Z; }
			if (m.W > W) { W = m.W; }
		}

		public float MaxComponent()
		{
			return LMath.Max(X, LMath.Max(Y, LMath.Max(Z, W)));
		}

		// Operators
		public static LVector4 operator +(LVector4 a, LVector4 b)
		{
			return new LVector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
		}

		public static LVector4 operator -(LVector4 a, LVector4 b)
		{
			return new LVector4(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
		}

		public static LVector4 operator -(LVector4 a)
		{
			return new LVector4(-a.X, -a.Y, -a.Z, -a.W);
		}

		public static LVector4 operator /(LVector4 v, float d)
		{
			var id = 1.0f / d;
			return new LVector4(v.X * id, v.Y * id, v.Z * id, v.W * id);
		}

		public static LVector4 operator *(LVector4 v, float m)
		{
			return new LVector4(v.X * m, v.Y * m, v.Z * m, v.W * m);
		}

		public static LVector4 operator *(float m, LVector4 v)
		{
			return new LVector4(v.X * m, v.Y * m, v.Z * m, v.W * m);
		}

		public static LVector4 operator *(LVector4 a, LVector4 b)
		{
			return new LVector4(a.X * b.X, a.Y * b.Y, a.Z * b.Z, a.W * b.W);
		}

		public static bool operator ==(LVector4 a, LVector4 b)
		{
			// Exact float comparison means a NaN component makes a vector unequal even to itself.
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
		}

		public static bool operator !=(LVector4 a, LVector4 b)
		{
			return a.X != b.X || a.Y != b.Y || a.Z != b.Z || a.W != b.W;
		}

		public static implicit operator UnityEngine.Vector4(LVector4 v)
		{
			return new UnityEngine.Vector4(v.X, v.Y, v.Z, v.W);
		}

		public static implicit operator LVector4(UnityEngine.Vector4 v)
		{
			return new LVector4(v.x, v.y, v.z, v.w);
		}
	}
}
