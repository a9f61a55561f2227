/*
 * Shared helpers for the head code: zero-padding a byte list to a block boundary, blanking every
 * line, bringing all lines to one even length, and converting degrees to radians.
 */
using System;
using System.Collections.Generic;
using VeltaDex.Image;

namespace VeltaDex.Head
{
    public static class Helper
    {
        /// <summary>
        /// Appends zeros up to the next multiple of blockSize. For example, 10 bytes with block 4
        /// gain 2 zeros to reach 12, and an already aligned list is unchanged. A null list is
        /// ignored; blockSize 0 throws DivideByZeroException.
        /// </summary>
        public static void AlignToBlock(List<byte> data, int blockSize)
        {
            if (data != null)
            {
                int padcount = data.Count % blockSize;
                if (padcount != 0)
                {
                    padcount = blockSize - padcount;
                }
                if (padcount > 0)
                {
                    do
                    {
                        data.Add(0);
                        --padcount;
                    } while (padcount > 0);
                }
            }
        }

        /// <summary>
        /// Blanks each line from last to first; a null or empty list does nothing.
        /// </summary>
        public static void BlankLines(List<ColorLine> lines)
        {
            if (lines != null)
            {
                int j = lines.Count;
                if (j > 0)
                {
                    do
                    {
                        int i = j - 1;

                        lines[i].BlankLineData();

                        j = i;

                    } while (j > 0);
                }
            }
        }

        /// <summary>
        /// Finds the longest line, rounds its length up to even (7 becomes 8), resizes every other
        /// line to that length and returns it. A null or empty list returns 0.
        /// </summary>
        public static int MatchColorLineWidths(List<ColorLine> lines)
        {
            int maxlinelength = 0;

            if (lines != null)
            {
                int j;


                int linecount = lines.Count;
                for (j = 0; j < linecount; j++)
                {
                    int templinelength = lines[j].Length;
                    if (templinelength > maxlinelength)
                    {
                        maxlinelength = templinelength;
                    }
                }
                if (maxlinelength % 2 != 0)
                {
                    maxlinelength++;
                }
                

                for (j = 0; j < linecount; j++)
                {
                    if (lines[j].Length != maxlinelength)
                    {
                        lines[j].ResizeLine(maxlinelength);
                    }
                }
            }
            return maxlinelength;
        }

        public static double DegreesToRadians(double degrees)
        {
            return degrees * (Math.PI / 180.0);
        }
    }
}
