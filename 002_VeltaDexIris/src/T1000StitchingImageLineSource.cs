/*
 * Builds each output line of a stitched image, one line per call, by reading the matching lines
 * from one or more sources and placing them at their byte offsets within a blank line.
 */
using System;
using System.Collections.Generic;

using VeltaDex.Global;
using VeltaDex.Image;

namespace VeltaDex.Iris
{
    public class T1000StitchingImageLineSource : StitchingImageLineSource
    {
        /// <summary>
        /// The single-source and multi-source forms both default to 1 bit per pixel when bpp is not
        /// given.
        /// </summary>
        public T1000StitchingImageLineSource(StitchingInfo sourceInfo, Double hDPI)
            : base(new StitchingInfo[] { sourceInfo }, hDPI, 1)
        {
        }

        public T1000StitchingImageLineSource(StitchingInfo sourceInfo, Double hDPI, Int32 bpp)
            : base(new StitchingInfo[] { sourceInfo }, hDPI, bpp)
        {
        }

        public T1000StitchingImageLineSource(IEnumerable<StitchingInfo> sourceInfos, Double hDPI)
            : base(sourceInfos, hDPI, 1)
        {
        }

        public T1000StitchingImageLineSource(IEnumerable<StitchingInfo> sourceInfos, Double hDPI, Int32 bpp)
            : base(sourceInfos, hDPI, bpp)
        {
        }

        /// <summary>
        /// Returns false with a null line once every line has been produced. Otherwise it starts
        /// from an empty line hBytes wide. For each source and each valid range covering the
        /// current index, it reads the source line at the offset into that range and inserts it at
        /// the source's left byte edge.
        /// </summary>
        public override bool ReadNextLine(out ImageLine imageLine)
        {
            if (lineIndex >= vDots)
            {
                imageLine = null;
                return false;
            }

            SingleSourceInfo curSourceInfo;
            LongRange readRange;
            ImageLine sourceLine = null;

            imageLine = new ImageLine(colorMap);
            imageLine.ResizeLine(hBytes);

            for (int i = 0; i < sourceInfos.Count; i++)
            {
                curSourceInfo = sourceInfos[i];
                for (int j = 0; j < curSourceInfo.ValidLineRanges.Count; j++)
                {
                    readRange = curSourceInfo.ValidLineRanges[j];
                    if (lineIndex >= readRange.Begin && lineIndex < readRange.End)
                    {
                        Int64 sourceLineIndex = lineIndex - readRange.Begin;

                        // Each covering range reads its own line from its source and inserts it.
                        if (!curSourceInfo.LineSource.ReadLine(sourceLineIndex, out sourceLine))
                        {
                            // A failed read ends the call with false and a null line; the index is
                            // not advanced, so the next call works on the same line again.
                            imageLine = null;
                            return false;
                        }

                        imageLine.InsertLine(sourceLine, (Int32)curSourceInfo.LeftByteEdge, sourceLine.LineLength);
                    }
                }
            }

            imageLine.LineNumber = lineIndex;

            ++lineIndex;

            return true;
        }
    }
}
