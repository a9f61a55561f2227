/*
 * Orders StitchingSourceInfo items by LeftEdge for sorting calls such as List.Sort, ascending or,
 * by swapping the operands, descending.
 */
using System;
using System.Collections.Generic;

namespace VeltaDex.Image
{
    public class StitchingSourceInfoComparer : IComparer<StitchingSourceInfo>
    {
        private StitchingSortDirection sortDirection;

        public StitchingSourceInfoComparer(StitchingSortDirection direction)
        {
            sortDirection = direction;
        }

        public int Compare(StitchingSourceInfo x, StitchingSourceInfo y)
        {
            // Any direction other than Ascending gives descending order.
            if (sortDirection == StitchingSortDirection.Ascending)
            {
                return x.LeftEdge.CompareTo(y.LeftEdge);
            }
            else
            {
                return y.LeftEdge.CompareTo(x.LeftEdge);
            }
        }// Compare
        
    }// class StitchingSourceInfoComparer
}
