/*
 * Models one half-head with 318 active nozzles in three groups of 106, turning nozzle positions
 * and image data into per-nozzle lines and a swath header. Constructors fix pixel spacing and
 * nozzle count. LoadConfigurationData supplies per-direction configuration bytes, load sequences
 * and column shifts, and PrintInit derives the triplet wait count and ink color.
 * ComputeNozzleMapPixel converts physical nozzle positions into pixel columns, rows and a
 * sub-column fire start count, then adds the sequence shifts. Fill methods load lines in a layout
 * that brackets each group with extra lines, and BuildSwathHeader packs timing and configuration
 * bytes for the swath's direction.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using VeltaDex.Head;
using VeltaDex.Image;

namespace VeltaDex.Iris.Head
{
    public class IrisZenlaVoPrinthead : BaseZenlaVoCE2HalfPrinthead
    {
        /// <summary>
        /// The 318 active nozzles are three groups of 106; adding three top and three bottom
        /// dummies gives the 324 total.
        /// </summary>
        private const int totalNozzleCount = 324;
        private const int activeNozzleCount = 318;
        private const int dummyTopNozzleCount = 3;
        private const int dummyBottomNozzleCount = 3;
        private const int activeNozzlesPerGroup = 106;
        private const int groupCount = 3;

        /// <summary>
        /// Shared by all instances: the switch gates the nozzle-map trace in ComputeNozzleMapPixel,
        /// and the listener's output file is opened once by the static constructor.
        /// </summary>
        private static BooleanSwitch headNozzleMapSwitch;
        private static TextWriterTraceListener headNozzleMapTraceListener;
        /// <summary>
        /// Converts inches to encoder steps; 25400 steps per inch is one micrometre per step.
        /// </summary>
        public static int EncoderStepsPerInch = 25400;

        #region Data Members

        /// <summary>
        /// Set by ComputeNozzleMapPixel from nozzle 0's sub-column remainder, in encoder steps;
        /// BuildSwathHeader writes the one that matches the swath direction.
        /// </summary>
        int fireStartCount;
        int reverseFireStartCount;
        /// <summary>
        /// Encoder steps per pixel column, computed in ComputeNozzleMapPixel and written as a
        /// 16-bit header field.
        /// </summary>
        int fireInterval;
        /// <summary>
        /// Set by PrintInit and written as the 16-bit triplet wait field of the swath header.
        /// </summary>
        int tripletWaitCount;

        /// <summary>
        /// hDPI and vDPI are set from these half-head values; FullHeadVDPI is twice the half-head
        /// value, 300.591716.
        /// </summary>
        public static double HalfHeadHDPI = 302.380952;
        public static double HalfHeadVDPI = 150.295858;
        public static double FullHeadVDPI = HalfHeadVDPI * 2;
        public static double HalfHeadSpacingInches = 0.2738583;
        public int RowIndex = 0;


        private int alNumber;

        private byte[] translationTable;

        /// <summary>
        /// After LoadConfigurationData this holds index 0 for forward and index 1 for reverse;
        /// BuildSwathHeader appends one of them.
        /// </summary>
        private List<byte[]> configData;

        /// <summary>
        /// Applied by FillFromImageCache through SetNozzleLoadOrder: the forward sequence for
        /// forward swaths, the reverse sequence for reversed ones.
        /// </summary>
        private ZenlaVoCE2Sequence forwardSequence;
        private ZenlaVoCE2Sequence reverseSequence;

        /// <summary>
        /// Column offsets added by SetSequenceShifts; these are default instances until
        /// LoadConfigurationData replaces them.
        /// </summary>
        private SequenceShifts forwardShifts;
        private SequenceShifts reverseShifts;
        #endregion

        #region static constructor
        static IrisZenlaVoPrinthead()
        {
            // BooleanSwitch takes its enabled state from the application's diagnostics
            // configuration under this name.
            headNozzleMapSwitch = new BooleanSwitch(@"HeadNozzleMapSwitch", @"Display nozzle map info for all heads.");
            headNozzleMapTraceListener = new TextWriterTraceListener(@"c:\nozzlemap_trace.txt");
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Single-color form with bpp 1.
        /// </summary>
        public IrisZenlaVoPrinthead(int address, string name, string color, DatumLocation headDatum, double angle,
                            int alNumber, int rowIndex)
            : this(address, name, color, headDatum, angle, alNumber, 1, rowIndex)
        {
            this.RowIndex = rowIndex;
        }

        public IrisZenlaVoPrinthead(int address, string name, IList<string> colors, DatumLocation headDatum, double angle,
                    int alNumber, int rowIndex)
            : this(address, name, colors, headDatum, angle, alNumber, 1, rowIndex)
        {
            this.RowIndex = rowIndex;
        }


        public List<string> ColorList = new List<string>();
        /// <summary>
        /// The first color goes to the base as the head color, and the full list is kept for
        /// matching in PrintInit and FillFromImageCache; an empty list fails at colors[0]. Spacing,
        /// the 318-nozzle count and the default header size are set before InitHeadProperties,
        /// which runs last.
        /// </summary>
        public IrisZenlaVoPrinthead(int address, string name, IList<string> colors, DatumLocation headDatum, double angle,
                    int alNumber, int bpp, int rowIndex)
            : base(address, name, colors[0], headDatum, angle, bpp)
        {
            this.RowIndex = rowIndex;
            ColorList = new List<string>(colors);
            this.translationTable = new byte[4];
            this.configData = new List<byte[]>();
            this.alNumber = alNumber;
            hDPI = HalfHeadHDPI;
            vDPI = HalfHeadVDPI;
            nozzleCount = activeNozzleCount;
            // In inches: 1 / 150.295858 ≈ 0.006654.
            nozzlePitch = 1 / HalfHeadVDPI;
            // This default is replaced by BuildSwathHeader once configuration bytes are present.
            headerSize = 80;
            forwardShifts = new SequenceShifts();
            reverseShifts = new SequenceShifts();
            fireStartCount = 0;
            reverseFireStartCount = 0;
            InitHeadProperties();
        }

        /// <summary>
        /// Single-color form of the constructor above; ColorList holds only this color.
        /// </summary>
        public IrisZenlaVoPrinthead(int address, string name, string color, DatumLocation headDatum, double angle,
                    int alNumber, int bpp, int rowIndex)
            : base(address, name, color, headDatum, angle, bpp)
        {
            this.RowIndex = rowIndex;
            ColorList.Add(color);
            this.translationTable = new byte[4];
            this.configData = new List<byte[]>();
            this.alNumber = alNumber;
            hDPI = HalfHeadHDPI;
            vDPI = HalfHeadVDPI;
            nozzleCount = activeNozzleCount;
            nozzlePitch = 1 / HalfHeadVDPI;
            headerSize = 80;
            forwardShifts = new SequenceShifts();
            reverseShifts = new SequenceShifts();
            fireStartCount = 0;
            reverseFireStartCount = 0;
            InitHeadProperties();
        }

        #endregion

        #region Configuration Functions
        /// <summary>
        /// Forward bytes must go to index 0 and reverse bytes to index 1, because BuildSwathHeader
        /// relies on that order. The arrays and shift objects are stored as given, not copied, so
        /// later changes by the caller reach this head.
        /// </summary>
        public void LoadConfigurationData(byte[] forwardConfigData, byte[] reverseConfigData,
            ZenlaVoCE2Sequence forwardConfigSequence, ZenlaVoCE2Sequence reverseConfigSequence, SequenceShifts forwardShifts, SequenceShifts reverseShifts)
        {
            this.configData.Clear();
            this.configData.Add(forwardConfigData);
            this.configData.Add(reverseConfigData);
            this.forwardSequence = forwardConfigSequence;
            this.reverseSequence = reverseConfigSequence;
            this.forwardShifts = forwardShifts;
            this.reverseShifts = reverseShifts;
        }

        public void LoadConfigurationData(List<byte> forwardConfigData, List<byte> reverseConfigData,
    ZenlaVoCE2Sequence forwardSequence, ZenlaVoCE2Sequence reverseSequence, SequenceShifts forwardShifts, SequenceShifts reverseShifts)
        {
            // ToArray copies the lists, so later edits to them do not affect this head.
            this.LoadConfigurationData(forwardConfigData.ToArray(), reverseConfigData.ToArray(), forwardSequence, reverseSequence, forwardShifts, reverseShifts);
        }
        #endregion

        #region PrintCalc and Initialization Functions
        /// <summary>
        /// Initializes and computes per head parameters.  IMPORTANT! Must be called before calling
        /// PopulateLineCaches().
        /// </summary>
        /// <param name="fireFrequency">Desired fire frequency, per second.</param>
        public void PrintInit(int fireFrequency, ColorMap printColorMap, int tripletOffset)
        {
            this.PrintInit(fireFrequency, tripletOffset);

            // Now find a suitable ink color for the print
            // based on the head's supported colors.
            foreach (string s in ColorList)
            {
                if (printColorMap.Colors.Contains(s))
                {
                    inkColor = s;
                    break;
                }
            }
        }

        public void PrintInit(int fireFrequency, ColorMap printColorMap)
        {
            this.PrintInit(fireFrequency, printColorMap, 0);
        }

        public void PrintInit(int fireFrequency, int tripletOffset)
        {
            // The value 2E7 represents the master clock rate on the Istar.
            tripletWaitCount = (int)(2E7 / (fireFrequency * 3)) + tripletOffset;
        }
        public void PrintInit(int fireFrequency)
        {
            this.PrintInit(fireFrequency, 0);
        }
        #endregion

        #region Virtual functions
        /// <summary>
        /// Initializes the line array.
        /// </summary>
        public override void InitHeadLines(long lineWidth)
        {
            base.InitHeadLines(lineWidth);
            for (int lineIndex = 0; lineIndex < (groupCount * 2); lineIndex++)
            {
                lines.Add(new ColorLine(inkColor, lineWidth));
            }
        }
        #endregion

        #region Private Functions
        protected override void CalculateHeadloadSize()
        {
            // bpp 3 uses the same load size as 4; any other value leaves bytesPerLoad unchanged.
            switch (bpp)
            {
                case 1:
                    bytesPerLoad = 42;
                    break;
                case 2:
                    bytesPerLoad = 81;
                    break;
                case 3:
                case 4:
                    bytesPerLoad = 162;
                    break;
                default:
                    break;
            }
        }

        protected override void InitNozzleLoadOrder()
        {
            // Walks the manually sorted list from nozzle 317 down in triples. In each triple the
            // highest index gets a slot in the third block of 106, the next gets the second block
            // and the lowest the first. Example: loadIndex 0 sets nozzles 317, 316, 315 to 212,
            // 106, 0; loadIndex 105 sets 2, 1, 0 to 317, 211, 105. This matches LoadOrderABC.
            // Every load-order and shift method brackets its walk with a manual sort and an
            // automatic re-sort.
            int nozzleIndex = activeNozzleCount;
            nozzleList.Sort(new NozzleComparer(SortOrder.BySequenceManual));

            for (int loadIndex = 0; loadIndex < activeNozzlesPerGroup; loadIndex++)
            {
                nozzleList[--nozzleIndex].LoadSequence = loadIndex + (2 * activeNozzlesPerGroup);
                nozzleList[--nozzleIndex].LoadSequence = loadIndex + activeNozzlesPerGroup;
                nozzleList[--nozzleIndex].LoadSequence = loadIndex;
            }
            nozzleList.Sort(new NozzleComparer(SortOrder.BySequenceAutomatic));
        }

        private void SetNozzleLoadOrder(ZenlaVoCE2Sequence order)
        {
            // A sequence outside these four leaves the current load order unchanged.
            switch (order)
            {
                case ZenlaVoCE2Sequence.ABC:
                    LoadOrderABC();
                    break;
                case ZenlaVoCE2Sequence.ACB:
                    LoadOrderACB();
                    break;
                case ZenlaVoCE2Sequence.CAB:
                    LoadOrderCAB();
                    break;
                case ZenlaVoCE2Sequence.CBA:
                    LoadOrderCBA();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// In each triple, walked from nozzle 317 down, the first nozzle gets shift A, the second B
        /// and the third C, in both directions. The shifts are added, not assigned, so this relies
        /// on ComputeNozzleMapPixel having just recomputed the pixel positions; running it again
        /// would add the shifts twice.
        /// </summary>
        private void SetSequenceShifts()
        {
            int nozzleIndex = activeNozzleCount;
            nozzleList.Sort(new NozzleComparer(SortOrder.BySequenceManual));

            for (int loadIndex = 0; loadIndex < activeNozzlesPerGroup; loadIndex++)
            {
                nozzleList[--nozzleIndex].XPixel += this.forwardShifts.A;
                nozzleList[nozzleIndex].XPixelReverse += this.reverseShifts.A;

                nozzleList[--nozzleIndex].XPixel += this.forwardShifts.B;
                nozzleList[nozzleIndex].XPixelReverse += this.reverseShifts.B;

                nozzleList[--nozzleIndex].XPixel += this.forwardShifts.C;
                nozzleList[nozzleIndex].XPixelReverse += this.reverseShifts.C;
            }
            nozzleList.Sort(new NozzleComparer(SortOrder.BySequenceAutomatic));
        }
        
        private void LoadOrderABC()
        {
            int nozzleIndex = activeNozzleCount;
            nozzleList.Sort(new NozzleComparer(SortOrder.BySequenceManual));

            for (int loadIndex = 0; loadIndex < activeNozzlesPerGroup; loadIndex++)
            {
                nozzleList[--nozzleIndex].LoadSequence = loadIndex + (2 * activeNozzlesPerGroup);
                nozzleList[--nozzleIndex].LoadSequence = loadIndex + activeNozzlesPerGroup;
                nozzleList[--nozzleIndex].LoadSequence = loadIndex;
            }
            nozzleList.Sort(new NozzleComparer(SortOrder.BySequenceAutomatic));
        }

        /// <summary>
        /// Mirror of ABC: loadIndex 0 sets nozzles 317, 316, 315 to 0, 106, 212.
        /// </summary>
        private void LoadOrderCBA()
        {
            int nozzleIndex = activeNozzleCount;
            nozzleList.Sort(new NozzleComparer(SortOrder.BySequenceManual));

            for (int loadIndex = 0; loadIndex < activeNozzlesPerGroup; loadIndex++)
            {
                nozzleList[--nozzleIndex].LoadSequence = loadIndex;
                nozzleList[--nozzleIndex].LoadSequence = loadIndex + activeNozzlesPerGroup;
                nozzleList[--nozzleIndex].LoadSequence = loadIndex + (2 * activeNozzlesPerGroup);
            }
            nozzleList.Sort(new NozzleComparer(SortOrder.BySequenceAutomatic));
        }

        /// <summary>
        /// Example: loadIndex 0 sets nozzles 317, 316, 315 to 212, 0, 106.
        /// </summary>
        private void LoadOrderACB()
        {
            int nozzleIndex = activeNozzleCount;
            nozzleList.Sort(new NozzleComparer(SortOrder.BySequenceManual));

            for (int loadIndex = 0; loadIndex < activeNozzlesPerGroup; loadIndex++)
            {
                nozzleList[--nozzleIndex].LoadSequence = loadIndex + (2 * activeNozzlesPerGroup);
                nozzleList[--nozzleIndex].LoadSequence = loadIndex;
                nozzleList[--nozzleIndex].LoadSequence = loadIndex + activeNozzlesPerGroup;
            }
            nozzleList.Sort(new NozzleComparer(SortOrder.BySequenceAutomatic));
        }

        /// <summary>
        /// Example: loadIndex 0 sets nozzles 317, 316, 315 to 0, 212, 106.
        /// </summary>
        private void LoadOrderCAB()
        {
            int nozzleIndex = activeNozzleCount;
            nozzleList.Sort(new NozzleComparer(SortOrder.BySequenceManual));

            for (int loadIndex = 0; loadIndex < activeNozzlesPerGroup; loadIndex++)
            {
                nozzleList[--nozzleIndex].LoadSequence = loadIndex;
                nozzleList[--nozzleIndex].LoadSequence = loadIndex + (2 * activeNozzlesPerGroup);
                nozzleList[--nozzleIndex].LoadSequence = loadIndex + activeNozzlesPerGroup;
            }
            nozzleList.Sort(new NozzleComparer(SortOrder.BySequenceAutomatic));
        }

        protected override void ComputeNozzleMapPixel()
        {
            // 25400 / 302.380952 ≈ 84.0000, so fireInterval is 84 steps per column.
            fireInterval = (int)Math.Round((double)EncoderStepsPerInch / (double)hDPI);

            double tempPhysicalX;
            double tempPhysicalY;
            double reverseTempPhysicalX;
            double reverseTempPhysicalY;
            double fireStartDouble;
            double reverseFireStartDouble;

            for (int index = 0; index < activeNozzleCount; index++)
            {
                // Inches become encoder steps and are then divided by fireInterval to give a
                // fractional column; X is floored and Y is rounded to the nearest row at vDPI.
                tempPhysicalX = nozzleList[index].XPhysical * EncoderStepsPerInch / fireInterval;
                tempPhysicalY = nozzleList[index].YPhysical * vDPI;
                reverseTempPhysicalX = nozzleList[index].XPhysicalReverse * EncoderStepsPerInch / fireInterval;
                reverseTempPhysicalY = nozzleList[index].YPhysicalReverse * vDPI;
                nozzleList[index].XPixel = (int)Math.Floor(tempPhysicalX);
                nozzleList[index].YPixel = (int)Math.Round(tempPhysicalY);
                nozzleList[index].XPixelReverse = (int)Math.Floor(reverseTempPhysicalX);
                nozzleList[index].YPixelReverse = (int)Math.Round(reverseTempPhysicalY);
                // Only nozzle 0 sets the start counts, from the fraction of a column lost by
                // flooring, converted back to steps. Example: XPhysical 0.105 in gives 2667 / 84 =
                // 31.75, so XPixel is 31 and fireStartCount is 0.75 × 84 = 63. The count is always
                // below fireInterval.
                if (index == 0)
                {
                    fireStartDouble = (tempPhysicalX - nozzleList[index].XPixel);
                    reverseFireStartDouble = (reverseTempPhysicalX - nozzleList[index].XPixelReverse);
                    fireStartCount = (int)(fireStartDouble * fireInterval);
                    reverseFireStartCount = (int)(reverseFireStartDouble * fireInterval);
                }
                // The maxima are taken here, before SetSequenceShifts adds the per-sequence
                // offsets.
                if (nozzleList[index].XPixel > maxXPixel)
                {
                    maxXPixel = nozzleList[index].XPixel;
                }
                if (nozzleList[index].XPixelReverse > maxXPixelReverse)
                {
                    maxXPixelReverse = nozzleList[index].XPixelReverse;
                }
            }
            // This must come after the pixel values are freshly computed, because the shifts are
            // added to them.
            SetSequenceShifts();
            // The trace reports nozzles 0 and 317 after the shifts have been applied.
            if (headNozzleMapSwitch.Enabled)
            {
                headNozzleMapTraceListener.WriteLine(
                    string.Format("Head {0}:  HDPI - {1}, Nozzle 0 shift - ({2}, {3}), Nozzle 317 shift - ({4}, {5}), FireStartCount - {6}",
                    headName, hDPI, nozzleList[0].XPixel, nozzleList[0].XPixelReverse,
                    nozzleList[317].XPixel, nozzleList[317].XPixelReverse, fireStartCount));
                headNozzleMapTraceListener.Flush();
            }

        }

        /// <summary>
        /// Adjusts the lines based on forward nozzle map
        /// </summary>
        protected override void ShiftLinesRight()
        {
            int nozzleIndex = 0;
            int lineIndex = 0;
            for (int groupIndex = 0; groupIndex < groupCount; groupIndex++)
            {
                lineIndex++;
                for (int activeNozzleIndex = 0; activeNozzleIndex < activeNozzlesPerGroup; activeNozzleIndex++)
                {
                    lines[lineIndex + nozzleIndex].ShiftRight(nozzleList[nozzleIndex].XPixel * bpp);
                    nozzleIndex++;
                }
                lineIndex++;
            }
        }

        /// <summary>
        /// Calculates line lengths based on reverse nozzle map
        /// </summary>
        protected override void ShiftLinesRightReverse()
        {
            // Same line layout as ShiftLinesRight, using each nozzle's reverse column.
            int nozzleIndex = 0;
            int lineIndex = 0;
            for (int groupIndex = 0; groupIndex < groupCount; groupIndex++)
            {
                lineIndex++;
                for (int activeNozzleIndex = 0; activeNozzleIndex < activeNozzlesPerGroup; activeNozzleIndex++)
                {
                    lines[lineIndex + nozzleIndex].ShiftRight(nozzleList[nozzleIndex].XPixelReverse * bpp);
                    nozzleIndex++;
                }
                lineIndex++;
            }
        }
        #endregion

        #region fill functions
        private void FillWithSingleColorLine(ColorLine fillLine)
        {
            int nozzleIndex = 0;
            int lineIndex = 0;
            for (int groupIndex = 0; groupIndex < groupCount; groupIndex++)
            {
                lines[(groupIndex * activeNozzlesPerGroup) + nozzleIndex].ResizeLine(1);
                nozzleIndex++;
                for (int activeNozzleIndex = 0; activeNozzleIndex < activeNozzlesPerGroup; activeNozzleIndex++)
                {
                    lines[lineIndex + nozzleIndex] = fillLine.Clone();
                    lineIndex++;
                }
                lines[(groupIndex * activeNozzlesPerGroup) + activeNozzlesPerGroup + nozzleIndex].ResizeLine(1);
                nozzleIndex++;
            }
        }
        
        public void FillForEmptySpit(int emptySpitCount)
        {
            // pixelsPerByte is integer 8 / bpp, so bpp 3 gives 2. The count is truncated: bpp 2
            // with 10 spits gives 2 bytes, covering 8 pixels. The new buffer holds only zero
            // bytes.
            int pixelsPerByte = 8 / bpp;
            int lineLength = emptySpitCount / pixelsPerByte;
            byte[] lineBuffer = new byte[lineLength];
            ColorLine fillLine = new ColorLine(inkColor, lineBuffer);
            FillWithSingleColorLine(fillLine);
        }

        public string GetHeadData()
        {
            // Reports nozzle 0's forward and reverse columns with the matching start counts, as
            // ComputeNozzleMapPixel left them.
            return string.Format("{0}:  F Shift = {1}, F Start Count = {2}, R Shift = {3}, R Start Count = {4}", 
                this.headName, this.nozzleList[0].XPixel, this.fireStartCount,
                this.nozzleList[0].XPixelReverse, this.reverseFireStartCount);
        }
        
        public void FillForIdleSpit(int idleFireCount)
        {
            int pixelsPerByte = 8 / bpp;
            // Rounds up to whole bytes. Example: bpp 2 with 10 fires becomes 12 fires, which is 3
            // bytes of 0xFF.
            if(idleFireCount % pixelsPerByte != 0)
            {
                idleFireCount += (pixelsPerByte - (idleFireCount % pixelsPerByte));
            }
            int lineLength = idleFireCount / pixelsPerByte;
            byte[] lineBuffer = new byte[lineLength];
            byte fireData;
            if (bpp == 4)
            {
                fireData = (byte)119; //0x77 - all med drop
            }
            else
            {
                fireData = (byte)255;
            }
            for(int index = 0; index < lineLength; index++)
            {
                lineBuffer[index] = fireData;
            }

            ColorLine fillLine = new ColorLine(inkColor, lineBuffer);
            FillWithSingleColorLine(fillLine);
        }

        public void FillFromImageCache(ImageCache cache, ImageCache maskCache, int maskLineIndex,
            int firstLineA, int lastLineA, int firstLineB, int lastLineB, bool reverse,
            bool stripEvenOdd, int evenOddPhase)
        {
            ColorLine maskingLine;
            int lineLength;
            int sourceLineIndex = 0;
            int nozzleIndex;
            int lineIndex = 0;
            string validColor = "";
            int startingManifold;
            bool startWithEvens = false;

            // The mask color is the first head color found in the mask cache's color map; if none
            // is found, validColor stays empty and no masking happens.
            if (maskCache != null)
            {
                ColorMap maskColorMap = maskCache.SourceColorMap;
                foreach (string s in this.ColorList)
                {
                    if (maskColorMap.Colors.Contains(s))
                    {
                        validColor = s;
                        break;
                    }
                }
            }
            // startWithEvens is true for a reverse swath with phase 0 and for a forward swath with
            // any nonzero phase; otherwise it is false.
            if (reverse)
            {
                SetNozzleLoadOrder(reverseSequence);
                if (evenOddPhase == 0)
                {
                    startWithEvens = true;
                }
            }
            else
            {
                SetNozzleLoadOrder(forwardSequence);
                if (evenOddPhase != 0)
                {
                    startWithEvens = true;
                }
            }

            // Stripping keeps half the columns, so bracketing and unused lines get half the source
            // byte length, truncated.
            if (stripEvenOdd)
            {
                lineLength = (int)(cache.SourceLineLengthBytes / 2);
            }
            else
            {
                lineLength = (int)cache.SourceLineLengthBytes;
            }

            // Clears every line, bracketing lines included, before the groups are refilled.
            for (int initIndex = 0; initIndex < lines.Count; initIndex++)
            {
                lines[initIndex].BlankLineData();
            }

            for (int groupIndex = 0; groupIndex < groupCount; groupIndex++)
            {
                lines[(groupIndex * activeNozzlesPerGroup) + lineIndex].ResizeLine(lineLength);
                lineIndex++;
                for (int activeNozzleIndex = 0; activeNozzleIndex < activeNozzlesPerGroup; activeNozzleIndex++, sourceLineIndex++)
                {
                    nozzleIndex = sourceLineIndex + lineIndex;
                    VeltaDex.Head.Nozzle tempNozzle = nozzleList[sourceLineIndex];
                    // A nozzle gets image data only when its row lies inside range A or range B,
                    // both ends included.
                    if (((tempNozzle.YPixel >= firstLineA) && (tempNozzle.YPixel <= lastLineA)) || ((tempNozzle.YPixel >= firstLineB) && (tempNozzle.YPixel <= lastLineB)))
                    {
                        maskingLine = null;
                        // The fetched line replaces the line object; masking, reversal and
                        // even/odd stripping then follow in that order.
                        lines[nozzleIndex] = cache.GetColorLine(tempNozzle.YPixel, inkColor);
                        if ((maskCache != null) && (validColor != null) && (validColor.Length > 0))
                        {
                            maskingLine = maskCache.GetColorLineWithoutCopy(tempNozzle.YPixel, validColor);
                            lines[nozzleIndex].MaskWith(maskingLine);
                        }

                        if (reverse)
                        {
                            // Reversal and stripping cover bpp 1, 2 and 4 only; any other bit
                            // depth leaves the line as fetched.
                            switch (bpp)
                            {
                                case 1:
                                    lines[nozzleIndex].Reverse1Bpp();
                                    break;
                                case 2:
                                    lines[nozzleIndex].Reverse2Bpp();
                                    break;
                                case 4:
                                    lines[nozzleIndex].Reverse4Bpp();
                                    break;
                                default:
                                    break;
                            }
                        }

                        if (stripEvenOdd)
                        {
                            switch (bpp)
                            {
                                case 1:
                                    lines[nozzleIndex].RemoveEvensOrOdds1Bpp(startWithEvens);
                                    break;
                                case 2:
                                    lines[nozzleIndex].RemoveEvensOrOdds2Bpp(startWithEvens);
                                    break;
                                case 4:
                                    lines[nozzleIndex].RemoveEvensOrOdds4Bpp(startWithEvens);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    else
                    {
                        lines[nozzleIndex].BlankLineData();
                        lines[nozzleIndex].ResizeLine(lineLength);
                    }
                }
                lines[(groupIndex * activeNozzlesPerGroup) + activeNozzlesPerGroup + lineIndex].ResizeLine(lineLength);
                lineIndex++;
            }
        }
        #endregion

        #region Virtual function overrides
        public override List<byte> GetHeadSwathHeader()
        {
            // The header is rebuilt on every call, so it matches the current swath direction and
            // the latest timing and configuration values.
            this.BuildSwathHeader();
            return base.GetHeadSwathHeader();
        }

        /// <summary>
        /// Layout: address, mode, configuration byte, triplet wait (low, high), fire interval (low,
        /// high), fire start count, then the forward or reverse configuration bytes. Example:
        /// tripletWaitCount 666 (0x029A) writes 0x9A then 0x02, and fireInterval 84 writes 0x54
        /// then 0x00.
        /// </summary>
        protected override void BuildSwathHeader()
        {
            byte modeByte = 0x00;
            byte headerConfigurationByte = 0x00;
            // Now need to build the head header for the swath that is about to be created

            // First need the Head address
            this.swath.Header = new List<byte>();
            this.swath.Header.Add((byte)address);

            // Mode byte - set print  or nave off
            if (this.swath.Reversed)
            {
                modeByte |= (byte)0x02;
            }
            // 0x10 is set on every swath; 0x02 is added only for reversed ones.
            modeByte |= (byte)0x10;
            // Header Configuration Byte - all coincident, first image clock, etc
            headerConfigurationByte |= (byte)0x01; // Triplet window
            // The resulting byte is 0x01 for bpp 1, 0x07 for bpp 2 and 0x03 for bpp 3 or more.
            if (this.bpp >= 2)
            {
                headerConfigurationByte |= (byte)0x02; // Shove window	
                if (this.bpp == 2)
                {
                    headerConfigurationByte |= (byte)0x04; // Firing Window
                }
            }

            this.swath.Header.Add(modeByte);
            this.swath.Header.Add(headerConfigurationByte);

            this.swath.Header.Add((byte)(this.tripletWaitCount & 0xFF));
            this.swath.Header.Add((byte)((this.tripletWaitCount >> 8) & 0xFF));

            this.swath.Header.Add((byte)(this.fireInterval & 0x00FF));
            this.swath.Header.Add((byte)(this.fireInterval >> 8 & 0xFF));

            // A single byte is enough because the start count stays below fireInterval, which is
            // 84 here.
            if (this.swath.Reversed)
            {
                this.swath.Header.Add((byte)this.reverseFireStartCount);
            }
            else
            {
                this.swath.Header.Add((byte)this.fireStartCount);
            }

            // Add in resistor configuration
            if (configData.Count > 0)
            {
                if (this.swath.Reversed)
                {
                    this.swath.Header.AddRange(this.configData[1]);
                }
                else
                {
                    this.swath.Header.AddRange(this.configData[0]);
                }
                // Set to the header's byte count less one; without configuration data, headerSize
                // keeps its earlier value.
                headerSize = this.swath.Header.Count - 1;
            }
        }

        #endregion

        #region property functions
        /// <summary>
        /// Returned as given at construction and not range-checked here.
        /// </summary>
        public int ALNumber
        {
            get { return alNumber; }
        }

        #endregion
    }
}
