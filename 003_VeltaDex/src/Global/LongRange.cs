/*
 * Closed interval of long values with both ends inclusive. Its fields are private and set only by
 * the constructor, so a range never changes after creation, and default(LongRange) is [0, 0]. It
 * offers point and range tests, a merge of overlapping ranges, and value equality with a matching
 * hash.
 */
using System;
namespace VeltaDex.Global
{
    public struct LongRange
    {
        /// <summary>
        /// begin == end is allowed and gives a one-value range. Only end &lt; begin is rejected.
        /// </summary>
        public LongRange(long begin, long end)
        {
            if (end < begin)
                throw new System.ArgumentOutOfRangeException("Begin must be less than or equal to End.");
            this.begin = begin;
            this.end = end;
        }
        public bool IsInRange(long val)
        {
            if (val >= begin && val <= end)
                return true;
            return false;
        }
        /// <summary>
        /// The int is widened to long, so the result matches the long overload.
        /// </summary>
        public bool IsInRange(int val)
        {
            if (val >= begin && val <= end)
                return true;
            return false;
        }
        /// <summary>
        /// This is true when this range lies wholly at lower values than cmp. Example: [1, 3]
        /// against [5, 9] gives true, while [1, 5] against [5, 9] gives false because they share 5.
        /// </summary>
        public bool IsAbove(LongRange cmp)
        {
            if (begin < cmp.begin && end < cmp.begin)
                return true;
            return false;
        }
        /// <summary>
        /// This is the mirror of IsAbove: true only when this range starts after cmp ends, e.g.
        /// [10, 12] against [5, 9].
        /// </summary>
        public bool IsBelow(LongRange cmp)
        {
            if (begin > cmp.end && end > cmp.end)
                return true;
            return false;
        }
        /// <summary>
        /// The bounds are inclusive, so a range is inside itself, and [5, 9] is inside [5, 12].
        /// </summary>
        public bool IsInside(LongRange cmp)
        {
            if (begin < cmp.begin || end > cmp.end)
                return false;
            return true;
        }
        /// <summary>
        /// Any shared value counts, including a touching end: [1, 5] and [5, 9] overlap, while [1,
        /// 4] and [5, 9] do not.
        /// </summary>
        public bool DoesOverlap(LongRange cmp)
        {
            if (cmp.IsAbove(this) || cmp.IsBelow(this))
                return false;
            return true;
        }
        /// <summary>
        /// Returns a LongRange created by combining the current range and the range passed in.
        /// </summary>
        /// <remarks>
        /// Note that the current range and the passed in range must overlap. If they do not then
        /// an <see cref="System.ArgumentException"/> will be thrown.
        /// </remarks>
        public LongRange Combine(LongRange combine)
        {
            if (!this.DoesOverlap(combine))
                throw new System.ArgumentException("Ranges do not overlap.");
            // Example: [1, 5] combined with [4, 9] gives [1, 9]. Because the ranges overlap, the
            // result covers no value that lies outside both.
            LongRange result = new LongRange(Math.Min(this.begin, combine.begin), Math.Max(this.end, combine.end));
            return result;
        }
        public override bool Equals(Object obj)
        {
            bool retVal;
            try
            {
                // The unboxing cast throws for null or any other type, and the catch turns that
                // into false.
                retVal = this == (LongRange)obj;
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }
        public bool Equals(LongRange cmp)
        {
            return this == cmp;
        }
        public override int GetHashCode()
        {
            long iRetVal;
            // Example: [1, 3] gives 1 ^ 3 = 2. The high 32 bits are then folded into the low 32
            // bits, so both halves of the long affect the int result.
            iRetVal = begin ^ end;
            return (int)iRetVal ^ (int)(iRetVal >> 32);
        }
        public static bool operator ==(LongRange first, LongRange second)
        {
            if (first.begin == second.begin)
                return (first.end == second.end);
            return false;
        }
        public static bool operator !=(LongRange first, LongRange second)
        {
            return !(first == second);
        }
        public long Begin
        {
            get
            {
                return this.begin;
            }
        }
        public long End
        {
            get
            {
                return this.end;
            }
        }
        /// <summary>
        /// This is end minus begin, so a one-value range has a Height of 0 even though it holds one
        /// value.
        /// </summary>
        public long Height
        {
            get
            {
                return (this.end - this.begin);
            }
        }
        private long begin;
        private long end;
    }
}
