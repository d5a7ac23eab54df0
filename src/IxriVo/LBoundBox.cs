/*
 * Represents an axis-aligned box by its lowest and highest corners, with ways to build it, read
 * its center, size and eight corners, and grow it in place. Because it is a struct, Add, Inflate
 * and Scale change only the variable they are called on. Calling them on a copy, such as one taken
 * from a collection, leaves the original unchanged.
 */
namespace IxriVo
{
    using System;

    public struct LBoundBox
    {
        public LVector3 Min;
        public LVector3 Max;
        public LBoundBox(LVector3 p)
        {
            this.Min = p;
            this.Max = p;
        }

        public LBoundBox(LVector3 min, LVector3 max)
        {
            this.Min = min;
            this.Max = max;
        }

        /// <summary>
        /// Min starts at the largest float and Max at the lowest, so Size is negative on every axis
        /// until points are added.
        /// </summary>
        public static LBoundBox Empty()
        {
            return new LBoundBox(new LVector3(float.MaxValue), new LVector3(float.MinValue));
        }

        /// <summary>
        /// Size is the full edge length on each axis, and half of it goes to each side of the
        /// center.
        /// </summary>
        public static LBoundBox FromCenterSize(LVector3 center, LVector3 size)
        {
            LVector3 v = size * 0.5f;
            return new LBoundBox(center - v, center + v);
        }

        public static LBoundBox FromCenterSize(LVector3 center, float size)
        {
            return FromCenterSize(center, new LVector3(size));
        }

        public LVector3 Center
        {
            get
            {
                return (this.Min + this.Max) * 0.5f;
            }
        }
        public LVector3 Size
        {
            get
            {
                return this.Max - this.Min;
            }
        }

        /// <summary>
        /// Bit 0 of index selects Max.X, bit 1 selects Max.Y and bit 2 selects Max.Z, and an unset
        /// bit uses the Min coordinate. For example, 5 (binary 101) gives Max.X, Min.Y, Max.Z.
        /// Indices outside 0 to 7 throw.
        /// </summary>
        public LVector3 Corner(int index)
        {
            switch (index)
            {
                case 0:
                    return this.Min;
                case 1:
                    return new LVector3(this.Max.X, this.Min.Y, this.Min.Z);
                case 2:
                    return new LVector3(this.Min.X, this.Max.Y, this.Min.Z);
                case 3:
                    return new LVector3(this.Max.X, this.Max.Y, this.Min.Z);
                case 4:
                    return new LVector3(this.Min.X, this.Min.Y, this.Max.Z);
                case 5:
                    return new LVector3(this.Max.X, this.Min.Y, this.Max.Z);
                case 6:
                    return new LVector3(this.Min.X, this.Max.Y, this.Max.Z);
                case 7:
                    return this.Max;
                default:
                    throw new IndexOutOfRangeException();
            }
        }
        public void Add(LVector3 p)
        {
            this.Min.TakeMin(p);
            this.Max.TakeMax(p);
        }

        public void Add(LBoundBox bb)
        {
            this.Min.TakeMin(bb.Min);
            this.Max.TakeMax(bb.Max);
        }

        /// <summary>
        /// Each axis grows by twice dt, since both faces move outward.
        /// </summary>
        public void Inflate(LVector3 dt)
        {
            this.Min -= dt;
            this.Max += dt;
        }

        public void Inflate(float dx, float dy, float dz)
        {
            LVector3 v = new LVector3(dx, dy, dz);
            this.Min -= v;
            this.Max += v;
        }

        public void Inflate(float dx)
        {
            this.Inflate(dx, dx, dx);
        }

        /// <summary>
        /// Moves each face by half of Size times (s - 1), which keeps the center: a size of 4 with
        /// s = 1.5 moves each face by 1 and gives size 6.
        /// </summary>
        public void Scale(float s)
        {
            LVector3 v = this.Size * (s - 1f) * 0.5f;
            this.Inflate(v);
        }
    }
}
