/*
 * Composes one wide image from several source images, each repeated horizontally and vertically at
 * gaps given in inches. Open opens every source and turns each StitchingInfo into one
 * SingleSourceInfo per horizontal copy. Each of these holds the vertical line ranges of all its
 * vertical copies and a left byte edge. Open then sizes the output from the furthest range end and
 * the furthest right edge. ReadNextLine builds each output line by inserting, at each copy's byte
 * edge, the source line lying under the current line index. All sources must share one color map.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;

using VeltaDex.Global;

namespace VeltaDex.Image
{
    public class StitchingImageLineSource : ImageLineSource
    {
        /// <summary>
        /// Edges and gaps are in inches. They are converted to dots with hDPI horizontally and with
        /// the source's own vertical DPI vertically. HorizontalCopies and VerticalCopies count
        /// extra copies, so zero gives a single copy.
        /// </summary>
        public struct StitchingInfo
        {
            public string ImagePath;
            public ImageLineSource ImageSource;
            public double LeftEdge;
            public double HorizontalCopyGap;
            public double VerticalCopyGap;
            public double VerticalImageOffset;
            public double VerticalGapDPI;
            public int HorizontalCopies;
            public int VerticalCopies;
        }

        /// <summary>
        /// Describes one placed horizontal copy: its source, the output line ranges it covers, and
        /// its left edge in bits and in bytes (rounded up).
        /// </summary>
        public struct SingleSourceInfo
        {
            public List<LongRange> ValidLineRanges;
            public ImageLineSource LineSource;
            public long SourceLine;
            public long LeftBitEdge;
            public long LeftByteEdge;

            /// <summary>
            /// The range list is copied into a new list, so changing the copy's ranges leaves the
            /// original untouched. The line source itself is shared.
            /// </summary>
            public SingleSourceInfo GetCopy()
            {
                SingleSourceInfo ssi = new SingleSourceInfo();

                ssi.LineSource = this.LineSource;
                ssi.SourceLine = this.SourceLine;
                ssi.LeftBitEdge = LeftBitEdge;
                ssi.LeftByteEdge = LeftByteEdge;
                ssi.ValidLineRanges = new List<LongRange>(this.ValidLineRanges);

                return ssi;
            }
        }

        /// <summary>
        /// Defaults to 1 bit per pixel.
        /// </summary>
        public StitchingImageLineSource(IEnumerable<StitchingInfo> sourceInfos, double hDPI)
            : this(sourceInfos, hDPI, 1)
        {
        }

        /// <summary>
        /// A print of one source image (with its copies).
        /// </summary>
        public StitchingImageLineSource(StitchingInfo sourceInfo, double hDPI, int bpp)
            : this(new StitchingInfo[] { sourceInfo }, hDPI, bpp)
        {
        }

        public List<StitchingInfo> stitchInfos = new List<StitchingInfo>();
        public List<SingleSourceInfo> sourceInfos = new List<SingleSourceInfo>();

        public double hDPI;

        /// <summary>
        /// Only stores settings; no source is opened until Open.
        /// </summary>
        public StitchingImageLineSource(IEnumerable<StitchingInfo> sourceInfos, double hDPI, int bpp)
        {
            this.bpp = bpp;
            this.hDPI = hDPI;
            this.hDotsPerInch = hDPI;

            this.stitchInfos.AddRange(sourceInfos);
        }
        
        /// <summary>
        /// Each source is listed once in stitchInfos and again for every one of its horizontal
        /// copies, so its Dispose is called several times and must tolerate that. Once both lists
        /// are cleared, the object has no sources left to open.
        /// </summary>
        public override void Dispose()
        {
            foreach(StitchingInfo stitchInfo in stitchInfos)
            {
                if(stitchInfo.ImageSource != null)
                {
                    stitchInfo.ImageSource.Dispose();
                }
            }

            foreach (SingleSourceInfo srcInfo in sourceInfos)
            {
                if (srcInfo.LineSource != null)
                {
                    srcInfo.LineSource.Dispose();
                }
            }

            stitchInfos.Clear();
            sourceInfos.Clear();

            opened = false;
        }

        /// <summary>
        /// Opens each non-null source. The first color map is copied, and every later source's map
        /// must compare equal to it, or an ApplicationException stops Open.
        /// </summary>
        private void InitSources()
        {
            foreach(StitchingInfo stitchInfo in stitchInfos)
            {
                if (stitchInfo.ImageSource != null)
                {
                    if (!stitchInfo.ImageSource.Open())
                    {
                        throw new ApplicationException(String.Format("There was an error opening an image: {0}", stitchInfo.ImageSource.FileName));
                    }

                    if (colorMap == null)
                    {
                        colorMap = new ColorMap(stitchInfo.ImageSource.GetColorMap());
                    }
                    else
                    {
                        if (colorMap != stitchInfo.ImageSource.GetColorMap())
                        {
                            throw new ApplicationException("Color maps must match in a print.");
                        }
                    }
                }
            }            
        }
 
        public override bool Open()
        {
            if (opened)
            {
                return true;
            }

            // Sources are opened here, before their vertical dots and DPI are read below.
            InitSources();

            long maxVerticalDots = 0;
            long topEdge;
            long bottomEdge, offset, copyGap;
            List<LongRange> srcLineRanges;
            foreach (StitchingInfo stitchInfo in stitchInfos)
            {
                srcLineRanges = new List<LongRange>();
                double vDPI = stitchInfo.ImageSource.VerticalDotsPerInch;
                // calculate vertical bounds for source lines in this zone.
                copyGap = (long)(stitchInfo.VerticalImageOffset * vDPI);
                for (int i = 0; i <= stitchInfo.VerticalCopies; i++)
                {
                    offset = (long)(stitchInfo.VerticalCopyGap * vDPI * i);
                    topEdge = (stitchInfo.ImageSource.VerticalDots * i) + offset + copyGap;
                    bottomEdge = (topEdge + stitchInfo.ImageSource.VerticalDots);
                    LongRange lr = new LongRange(topEdge, bottomEdge);

                    // The output height is the largest range end over all copies of all sources.
                    if (lr.End > maxVerticalDots)
                    {
                        maxVerticalDots = lr.End;
                    }
                    srcLineRanges.Add(lr);
                }
                // Create a list of actual source lines that actually overlap with
                // the total vertical dot count.
                sourceInfos.AddRange(BuildSingleSourceInfoList(stitchInfo, srcLineRanges));
            }

            vDots = maxVerticalDots;

            CalculateHDots();

            opened = true;

            return true;
        }

        /// <summary>
        /// The output width is the largest right edge, in bits, over all horizontal copies, rounded
        /// up to whole bytes. For example, LeftByteEdge 10 and 100 dots at 2 bpp give 80 + 200 =
        /// 280 bits, which is 35 bytes and 140 dots.
        /// </summary>
        private void CalculateHDots()
        {
            long totalBits;
            long horizontalEdge = 0;

            totalBits = 0;
            foreach (SingleSourceInfo ssi in sourceInfos)
            {
                horizontalEdge = (ssi.LeftByteEdge * 8) + (ssi.LineSource.HorizontalDots * bpp);
                if (totalBits < horizontalEdge)
                {
                    totalBits = horizontalEdge;
                }
            }

            hBytes = (int)(totalBits / 8L);
            if ((totalBits % 8L) != 0)
            {
                hBytes += 1;
            }

            hDots = totalBits / bpp;
        }

        private List<SingleSourceInfo> BuildSingleSourceInfoList(StitchingInfo stitchInfo, List<LongRange> srcLineRanges)
        {
            List<SingleSourceInfo> retVal = new List<SingleSourceInfo>();

            // get dot count for this copy
            int dotsPerByte = 8 / bpp;
            int dpb1 = dotsPerByte - 1;
            // Rounds the source width up to whole bytes. At 1 bpp, 1001 dots become 126 bytes, or
            // 1008 dots, so copyLen is 1008 bits.
            long lineDots = (int)((stitchInfo.ImageSource.HorizontalDots + dpb1) / dotsPerByte);
            lineDots *= dotsPerByte;
            // round lineDots up, so that horizontal gaps occur on byte boundaries.
            long copyLen = lineDots * bpp;
            // calculate bitmap bit offset and round up to byte boundary.
            long totalBits = (long)(stitchInfo.LeftEdge * hDPI * bpp);
            // The left edge is rounded up to a whole byte. For example, 0.5 in at 300 DPI and 1
            // bpp is 150 bits, which gives byte 19.
            long leftByteEdge = totalBits / 8;
            if ((totalBits % 8) != 0)
            {
                leftByteEdge += 1; // round up to nearest byte
            }
            // calc gap between copies.
            long hOffset = (long)(stitchInfo.HorizontalCopyGap * this.hDPI * bpp);
            // create single source info struct for each horiz. copy
            for (int hCount = 0; hCount <= stitchInfo.HorizontalCopies; hCount++)
            {
                SingleSourceInfo info = new SingleSourceInfo();
                // Each copy gets its own list holding the same vertical ranges.
                info.ValidLineRanges = new List<LongRange>(srcLineRanges);
                // Copy hCount is shifted by hCount source widths plus hCount gaps, all counted in
                // bits. Continuing the example with a 0.25 in gap (75 bits), copy 1 starts at 152
                // + 1008 + 75 = 1235 bits, which rounds up to byte 155.
                long offsetBits = hOffset * hCount;
                long offsetBytes = copyLen * hCount;
                info.LineSource = stitchInfo.ImageSource;
                info.LeftBitEdge = (leftByteEdge * 8) + offsetBytes + offsetBits;
                info.LeftByteEdge = info.LeftBitEdge / 8;
                if (info.LeftBitEdge % 8 > 0)
                {
                    info.LeftByteEdge += 1;
                }
                retVal.Add(info);
            }

            return retVal;
        }

        /// <summary>
        /// Returns false once lineIndex reaches the output height.
        /// </summary>
        public override bool ReadNextLine(out ImageLine imageLine)
        {
            if (lineIndex >= vDots)
            {
                imageLine = null;
                return false;
            }

            ImageLine sourceLine;
            long sourceIndex;
            ImageLineSource currentLineSource = null;
            long currentSourceIndex = -1;

            sourceLine = null;
                
            // The line is allocated at the full output width. Copies whose ranges do not cover
            // lineIndex insert nothing into it.
            imageLine = new ImageLine(colorMap);
            imageLine.ResizeLine(hBytes);

            foreach (SingleSourceInfo ssi in sourceInfos)
            {
                foreach (LongRange lr in ssi.ValidLineRanges)
                {
                    // Ranges are half-open: Begin is included and End is excluded.
                    if (lineIndex >= lr.Begin && lineIndex < lr.End)
                    {
                        // source lines don't start at zero.
                        sourceIndex = lineIndex - lr.Begin;
                        // Only the last line read is remembered. Horizontal copies of one source
                        // are listed consecutively, so they reuse a single read of the same source
                        // line instead of reading it again.
                        if (currentLineSource != null && sourceLine != null &&
                            currentLineSource == ssi.LineSource &&
                            currentSourceIndex == sourceIndex)
                        {
                            imageLine.InsertLine(sourceLine, (int)ssi.LeftByteEdge, sourceLine.LineLength);
                            // The break means each copy inserts at most one line, taken from its
                            // first range that covers lineIndex.
                            break;
                        }
                        else
                        {
                            if (ssi.LineSource.ReadLine(sourceIndex, out sourceLine))
                            {
                                imageLine.InsertLine(sourceLine, (int)ssi.LeftByteEdge, sourceLine.LineLength);
                                currentLineSource = ssi.LineSource;
                                currentSourceIndex = sourceIndex;
                                break;
                            }
                            else
                            {
                                // A failed source read ends with a null line and false, leaving
                                // lineIndex unchanged.
                                imageLine = null;
                                return false;
                            }
                        }
                    }
                }
            }

            imageLine.LineNumber = (int)lineIndex;

            lineIndex++;
            
            return true;
        }

        /// <summary>
        /// Moves the read position, so the next ReadNextLine continues from lineNumber + 1.
        /// </summary>
        public override bool ReadLine(int lineNumber, out ImageLine imageLine)
        {
            lineIndex = lineNumber;
            
            return ReadNextLine(out imageLine);
        }
    }
}
