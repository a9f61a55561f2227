/*
 * Turns per-nozzle image lines into chunked head data for one printhead. Nozzle geometry is built
 * in two stages. ComputeNozzleMapPhysical places each nozzle from the carriage datum, pitch and
 * saber angle. ComputeNozzleMapPixel then converts those positions to pixels using the DPI,
 * tracking the X extent for both print directions. MakeHeadLoads shifts each line by its nozzle's
 * pixel offset and equalizes line lengths; TransposeHeadLoads then slices the lines column by
 * column and hands each slice to a bit-depth-specific packing routine. Subclasses set nozzleCount
 * and nozzlePitch, supply BuildSwathHeader, and call InitHeadProperties before loads are made,
 * while datumLock keeps datum changes from interleaving with nozzle map rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using VeltaDex.Image;

namespace VeltaDex.Head
{
    public abstract partial class BasePrinthead
    {
        #region Members

        /// <summary>
        /// Taken by ResetDatum and by both nozzle map computations, so a datum replacement cannot
        /// land halfway through a map rebuild.
        /// </summary>
        protected readonly object datumLock;
        /// <summary>
        /// Forward and reverse origin of nozzle 0; every other nozzle's physical position is an
        /// offset from it.
        /// </summary>
        protected DatumLocation carriageDatumOffset;

        protected string headName;
        protected string inkColor;

        protected double hDPI;
        protected double vDPI;
        protected double nozzlePitch;
        /// <summary>
        /// Angle in degrees between the nozzle row and the X axis; it is converted to radians when
        /// the physical map is built.
        /// </summary>
        protected double saberAngle;

        /// <summary>
        /// Bits per pixel. It is also the number of bytes TransposeHeadLoads takes from each line
        /// per column step, and the multiplier on every line shift distance.
        /// </summary>
        protected int bpp;
        protected int bytesPerLoad;
        protected int pixelsPerByte;
        protected int headerSize;

        protected int nozzleCount;
        protected int address;

        protected int maxXPixel;
        protected int maxXPixelReverse;
        protected int minXPixel;
        protected int minXPixelReverse;
        /// <summary>
        /// Set by UpdateHeadProperties. ComputeNozzleMapPhysical recomputes positions only while
        /// this is true, and clears it afterwards.
        /// </summary>
        protected bool nozzleMapIsDirty;

        protected bool printActive;

        /// <summary>
        /// After InitNozzleLoadOrder this list is in load order; the shift methods pair
        /// nozzleList[i] with lines[i] by index.
        /// </summary>
        protected List<Nozzle> nozzleList;
        /// <summary>
        /// One ColorLine per nozzle, holding the image data that nozzle will print.
        /// </summary>
        protected List<ColorLine> lines;

        protected HeadSwath swath;

        #endregion

        #region Constructors
        /// <summary>
        /// Stores identity and geometry only. nozzleCount, pitch and DPI are still unset, so the
        /// nozzle list stays empty until a subclass calls InitHeadProperties.
        /// </summary>
        public BasePrinthead(int Address, string HeadName, string InkColor, DatumLocation HeadOffset, double Angle, int BPP) : base()
        {
            this.datumLock = new object();
            this.lines = new List<ColorLine>();
            this.nozzleList = new List<Nozzle>();
            this.swath = new HeadSwath();

            this.address = Address;
            this.headName = HeadName;
            this.inkColor = InkColor;
            this.carriageDatumOffset = HeadOffset;
            this.saberAngle = Angle;
            this.bpp = BPP;
            this.nozzleMapIsDirty = false;
        }

        /// <summary>
        /// Same as the other constructor, but fixes bpp at 1.
        /// </summary>
        public BasePrinthead(int Address, string HeadName, string InkColor, DatumLocation HeadOffset, double Angle)
            : base()
        {
            this.datumLock = new object();
            this.lines = new List<ColorLine>();
            this.nozzleList = new List<Nozzle>();
            this.swath = new HeadSwath();

            this.address = Address;
            this.headName = HeadName;
            this.inkColor = InkColor;
            this.carriageDatumOffset = HeadOffset;
            this.saberAngle = Angle;
            this.bpp = 1;
            this.nozzleMapIsDirty = false;
        }

        #endregion

        #region Abstract Methods
        /// <summary>
        /// Subclass hook that rebuilds the swath header; SetHeadProperties calls it after the load
        /// size and pixel map are up to date.
        /// </summary>
        protected abstract void BuildSwathHeader();
        #endregion

        #region Methods

        /// <summary>
        /// Replaces the datum under datumLock but moves no nozzle. Call UpdateHeadProperties
        /// afterwards so both maps use the new datum.
        /// </summary>
        public virtual void ResetDatum(DatumLocation NewDatum)
        {
            Monitor.Enter(this.datumLock);

            this.carriageDatumOffset = NewDatum;

            Monitor.Exit(this.datumLock);
        }

        /// <summary>
        /// Forces a full rebuild. Physical positions come first because the pixel map is derived
        /// from them, then pixel positions and extents, then load order. nozzleList must already
        /// hold nozzleCount nozzles.
        /// </summary>
        public virtual void UpdateHeadProperties()
        {
            this.nozzleMapIsDirty = true;
            ComputeNozzleMapPhysical();
            ComputeNozzleMapPixel();
            InitNozzleLoadOrder();
        }

        /// <summary>
        /// Changes resolution and bit depth, then recomputes load size and pixel positions from the
        /// existing physical map and rebuilds the header. The physical map is not recomputed here,
        /// so a new datum or angle still needs UpdateHeadProperties.
        /// </summary>
        public virtual void SetHeadProperties(double horizontalDPI, double verticalDPI, int bitsPerPixel)
        {
            this.hDPI = horizontalDPI;
            this.vDPI = verticalDPI;
            this.bpp = bitsPerPixel;

            CalculateHeadloadSize();
            ComputeNozzleMapPixel();
            BuildSwathHeader();
        }

        public virtual void SetHeadProperties(double horizontalDPI, double verticalDPI)
        {
            SetHeadProperties(horizontalDPI, verticalDPI, 1);
        }

        /// <summary>
        /// Discards existing lines and creates nozzleCount fresh lines of the given width in the
        /// head's ink color.
        /// </summary>
        public virtual void InitHeadLines(long lineWidth)
        {
            lines.Clear();
            for (int i = 0; i < this.nozzleCount; i++)
            {
                lines.Add(new ColorLine(this.inkColor, lineWidth));
            }
        }

        /// <summary>
        /// Builds the chunks for one pass. Lines are padded to one per nozzle and shifted by each
        /// nozzle's forward or reverse X pixel. They are then brought to one common length before
        /// transposition.
        /// </summary>
        public virtual void MakeHeadLoads(bool reverse, int horizontalInterlace, int interlaceSkipStart)
        {
            PrepForHeadLoads();

            int linelength, sixteenBits;

            // Column step width in bytes. bpp 1 gives 8/8 = 1, bpp 2 gives 8/4 = 2, bpp 3 gives
            // 8/2 = 4 and bpp 4 gives 4. A bpp above 8 makes 8/bpp zero, and this line throws
            // DivideByZeroException.
            byte byteswide = (byte)(8 / (8 / bpp));

            if (reverse)
            {
                ShiftLinesRightReverse();
            }
            else
            {
                ShiftLinesRight();
            }
            // Needed after the shift because nozzles move by different amounts, which leaves the
            // lines at different lengths.
            linelength = Helper.MatchColorLineWidths(lines);

            // Rounds the common length up to a multiple of byteswide; for example, bpp 4 and
            // length 10 becomes 12.
            if (linelength % byteswide != 0)
            {
                do
                {
                    linelength++;
                } while (linelength % byteswide != 0);
            }

            if (lines[0].Length != linelength)
            {
                lines[0].ResizeLine(linelength);
            }

            // linelength is already even and a multiple of byteswide, so this resizes every line
            // to it and returns it unchanged as the column limit.
            sixteenBits = Helper.MatchColorLineWidths(lines);

            TransposeHeadLoads(sixteenBits, horizontalInterlace, interlaceSkipStart);

        }

        /// <summary>
        /// Forward pass with the given interlace settings.
        /// </summary>
        public virtual void MakeHeadLoads(int horizontalInterlace, int interlaceSkipStart)
        {
            MakeHeadLoads(false, horizontalInterlace, interlaceSkipStart);
        }

        /// <summary>
        /// No interlace: columns start at 0 and advance by bpp.
        /// </summary>
        public virtual void MakeHeadLoads(bool reverse)
        {
            MakeHeadLoads(reverse, 1, 0);
        }

        /// <summary>
        /// Forward pass, no interlace.
        /// </summary>
        public virtual void MakeHeadLoads()
        {
            MakeHeadLoads(false);
        }

        /// <summary>
        /// Returns the swath's header list itself, which is null until something assigns Header.
        /// </summary>
        public virtual List<byte> GetHeadSwathHeader()
        {
            return swath.Header;
        }

        /// <summary>
        /// Drops all lines and loads; nozzle maps, the reversed flag's reset aside, and the header
        /// stay as they are.
        /// </summary>
        public virtual void Clear()
        {
            lines.Clear();
            this.swath.Clear();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setter replaces the swath object outright; later MakeHeadLoads calls clear and fill
        /// whichever swath is current.
        /// </summary>
        public HeadSwath Loads
        {
            get
            {
                return this.swath;
            }
            set
            {
                this.swath = value;
            }
        }

        public int Address
        {
            get
            {
                return this.address;
            }
        }

        public string HeadName
        {
            get
            {
                return this.headName;
            }
        }

        public string InkColor
        {
            get
            {
                return this.inkColor;
            }
        }

        /// <summary>
        /// A new datum set here moves no nozzle until UpdateHeadProperties runs.
        /// </summary>
        public DatumLocation HeadDatum
        {
            get
            {
                return this.carriageDatumOffset;
            }
            set
            {
                this.carriageDatumOffset = value;
            }
        }

        /// <summary>
        /// A new angle takes effect only on the next UpdateHeadProperties.
        /// </summary>
        public double SaberAngle
        {
            get
            {
                return this.saberAngle;
            }
            set
            {
                this.saberAngle = value;
            }
        }

        public int HeaderSize
        {
            get
            {
                return this.headerSize;
            }
        }

        public int PixelsPerByte
        {
            get
            {
                return this.pixelsPerByte;
            }
        }

        public int BitsPerPixel
        {
            get
            {
                return this.bpp;
            }
        }

        public int BytesPerHeadLoad
        {
            get
            {
                return bytesPerLoad;
            }
        }

        /// <summary>
        /// Extents from the last ComputeNozzleMapPixel; with nozzleCount zero they stay at
        /// Int32.MinValue and Int32.MaxValue.
        /// </summary>
        public int MaximumXPixel
        {
            get
            {
                return this.maxXPixel;
            }
        }

        public int MinimumXPixel
        {
            get
            {
                return this.minXPixel;
            }
        }

        public int MaximumXPixelReverse
        {
            get
            {
                return this.maxXPixelReverse;
            }
        }

        public int MinimumXPixelReverse
        {
            get
            {
                return this.minXPixelReverse;
            }
        }

        public double HorizontalDPI
        {
            get
            {
                return this.hDPI;
            }
        }

        public double VerticalDPI
        {
            get
            {
                return this.vDPI;
            }
        }

        public bool PrintActive
        {
            get
            {
                return printActive;
            }
            set
            {
                printActive = value;
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Builds nozzleCount numbered nozzles once; a non-empty nozzleList makes this a no-op.
        /// nozzleCount and nozzlePitch must be set first, and DPI too if the pixel map is to mean
        /// anything.
        /// </summary>
        protected virtual void InitHeadProperties()
        {
            if (nozzleList.Count == 0)
            {
                for (int i = 0; i < nozzleCount; i++)
                {
                    Nozzle nozzle = new Nozzle();
                    nozzle.NozzleNumber = i;
                    nozzleList.Add(nozzle);
                }
                CalculateHeadloadSize();
                this.UpdateHeadProperties();
            }
        }

        /// <summary>
        /// Assigns LoadSequence from the current list position, then reorders the list with the
        /// LoadOrder comparer, so later index-based code walks nozzles in that order.
        /// </summary>
        protected virtual void InitNozzleLoadOrder()
        {
            for (int i = 0; i < this.nozzleCount; i++)
            {
                nozzleList[i].LoadSequence = i;
            }
            nozzleList.Sort(new NozzleComparer(SortOrder.LoadOrder));

        }

        /// <summary>
        /// Places nozzle i at the datum plus i pitches along the saber angle, separately for the
        /// forward and reverse datums. For example, angle 0, pitch 0.1 and X datum 1.0 put nozzle 3
        /// at X 1.3 with Y equal to the datum; at 90 degrees X stays fixed and Y advances instead.
        /// </summary>
        protected virtual void ComputeNozzleMapPhysical()
        {
            Monitor.Enter(this.datumLock);

            double saberAngleRad = this.saberAngle * (Math.PI / 180.0);

            // Skipped unless UpdateHeadProperties flagged the map, which is why SetHeadProperties
            // never changes physical positions.
            if (this.nozzleMapIsDirty)
            {
                // Seeds nozzle 0 from the datum. The loop then offsets every nozzle from these
                // values, including nozzle 0 with an offset of zero.
                nozzleList[0].NozzleNumber = 0;
                nozzleList[0].XPhysical = carriageDatumOffset.XForward;
                nozzleList[0].YPhysical = carriageDatumOffset.YForward;
                nozzleList[0].XPhysicalReverse = carriageDatumOffset.XReverse;
                nozzleList[0].YPhysicalReverse = carriageDatumOffset.YReverse;

                for (int i = 0; i < nozzleCount; i++)
                {
                    nozzleList[i].NozzleNumber = i;
                    nozzleList[i].XPhysical = (Math.Cos(saberAngleRad) * (nozzlePitch * i)) + nozzleList[0].XPhysical;
                    nozzleList[i].YPhysical = (Math.Sin(saberAngleRad) * (nozzlePitch * i)) + nozzleList[0].YPhysical;
                    nozzleList[i].XPhysicalReverse = (Math.Cos(saberAngleRad) * (nozzlePitch * i)) + nozzleList[0].XPhysicalReverse;
                    nozzleList[i].YPhysicalReverse = (Math.Sin(saberAngleRad) * (nozzlePitch * i)) + nozzleList[0].YPhysicalReverse;
                }

                this.nozzleMapIsDirty = false;
            }

            Monitor.Exit(this.datumLock);
        }

        /// <summary>
        /// Converts physical positions to pixels by multiplying by the DPI and rounding, and
        /// records the X extent for each direction. For example, X 1.3 at 300 horizontal DPI gives
        /// pixel 390.
        /// </summary>
        protected virtual void ComputeNozzleMapPixel()
        {
            int i;
            double nozzlepos;

            // Extents start at the opposite limits so the first nozzle always replaces them.
            this.maxXPixel = Int32.MinValue;
            this.maxXPixelReverse = Int32.MinValue;
            this.minXPixel = Int32.MaxValue;
            this.minXPixelReverse = Int32.MaxValue;

            Monitor.Enter(this.datumLock);

            for (i = 0; i < nozzleCount; i++)
            {
                nozzlepos = nozzleList[i].XPhysical * hDPI;
                // Math.Round defaults to banker's rounding, so a position exactly on .5 goes to
                // the even pixel.
                int x = (int)Math.Round(nozzlepos);
                nozzleList[i].XPixel = x;

                nozzlepos = nozzleList[i].XPhysicalReverse * hDPI;
                int xr = (int)Math.Round(nozzlepos);
                nozzleList[i].XPixelReverse = xr;

                nozzlepos = nozzleList[i].YPhysical * vDPI;
                int y = (int)Math.Round(nozzlepos);
                nozzleList[i].YPixel = y;

                nozzlepos = nozzleList[i].YPhysicalReverse * vDPI;
                int yr = (int)Math.Round(nozzlepos);
                nozzleList[i].YPixelReverse = yr;

                if (nozzleList[i].XPixel > this.maxXPixel)
                {
                    this.maxXPixel = nozzleList[i].XPixel;
                }
                if (nozzleList[i].XPixel < this.minXPixel)
                {
                    this.minXPixel = nozzleList[i].XPixel;
                }
                if (nozzleList[i].XPixelReverse > this.maxXPixelReverse)
                {
                    this.maxXPixelReverse = nozzleList[i].XPixelReverse;
                }
                if (nozzleList[i].XPixelReverse < this.minXPixelReverse)
                {
                    this.minXPixelReverse = nozzleList[i].XPixelReverse;
                }
            }

            Monitor.Exit(this.datumLock);

        }

        /// <summary>
        /// Adds empty lines until there is one per nozzle, empties the swath, and equalizes line
        /// lengths. Lines beyond nozzleCount are kept, but the shift methods index nozzleList by
        /// line, so lines must not outnumber nozzles.
        /// </summary>
        protected virtual void PrepForHeadLoads()
        {
            uint addCount;

            if (lines.Count < nozzleCount)
            {
                int lineCountDifference = nozzleCount - lines.Count;
                if (lineCountDifference > 0)
                {
                    addCount = (uint)lineCountDifference;
                    do
                    {
                        lines.Add(new ColorLine(inkColor));
                        --addCount;
                    } while (addCount > 0);
                }                
            }
            swath.Clear();

            Helper.MatchColorLineWidths(lines);

        }

        /// <summary>
        /// Slices the equal-length lines into column chunks, starting at bpp * interlaceSkipStart
        /// and stepping by bpp * horizontalInterlace. Each step takes bpp consecutive bytes from
        /// every line in line order and passes lineCount * bpp bytes to MakeHeadLoadChunk. With bpp
        /// 2, interlace 2 and skip start 1, steps begin at 2, 6, 10 and so on, and each reads bytes
        /// i and i+1.
        /// </summary>
        protected virtual void TransposeHeadLoads(int longestLineLength, int horizontalInterlace, int interlaceSkipStart)
        {
            int i = default(int), j = default(int), k = default(int);

            byte[] linedata = null;
            List<byte> headloadbytes = null;
            ColorLine line = null;

            List<ColorLine> l = lines;

            if (l != null)
            {
                int lineCount = l.Count;

                headloadbytes = new List<byte>();

                // A zero or negative interlace would stop the index from advancing, so it is
                // forced to 1.
                if (horizontalInterlace <= 0)
                {
                    horizontalInterlace = 1;
                }

                int tmp1 = bpp;
                int skipDistance = tmp1 * horizontalInterlace;
                int startByteIndex = tmp1 * interlaceSkipStart;
                try
                {
                    i = startByteIndex;
                    while (i < longestLineLength)
                    {
                        headloadbytes.Clear();
                        for (j = 0; j < lineCount; j++)
                        {
                            line = lines[j];
                            linedata = line.LineData;
                            for (k = 0; k < bpp; k++)
                            {
                                int byteIndex = i + k;
                                // Bytes past the end of a line are sent as zero.
                                if (byteIndex >= linedata.Length)
                                {
                                    headloadbytes.Add(0);
                                }
                                else
                                {
                                    headloadbytes.Add(linedata[byteIndex]);
                                }
                            }
                            // Cleared per line so that a failure reports the line actually being
                            // read.
                            line = null;
                            linedata = null;
                        }
                        MakeHeadLoadChunk(headloadbytes.ToArray());

                        i = skipDistance + i;
                    }
                }
                catch (Exception ex)
                {
                    // Rewraps any failure with the loop state, showing which column, line and byte
                    // were being processed.
                    throw new Exception(String.Format(
                        "i={0}\nj={1}\nk={2}\nlongestLineLengthInBytes={3}\nlineCount={4}\nskipDistance={5}\nstartByteIndex={6}\nline={7}\nlineData={8}",
                        i, j, k, longestLineLength, lineCount, skipDistance, startByteIndex, line, linedata), ex);
                }
            }
        }

        /// <summary>
        /// Shifts each line right by its nozzle's forward X pixel times bpp, so nozzles at
        /// different X offsets print in register.
        /// </summary>
        protected virtual void ShiftLinesRight()
        {
            for (int i = 0; i < lines.Count; i++)
            {
                lines[i].ShiftRight(nozzleList[i].XPixel * this.bpp);
            }
        }

        /// <summary>
        /// Undoes ShiftLinesRight using the same forward distances.
        /// </summary>
        protected virtual void ShiftLinesLeft()
        {
            for (int i = 0; i < lines.Count; i++)
            {
                lines[i].ShiftLeft(nozzleList[i].XPixel * this.bpp);
            }
        }

        /// <summary>
        /// Reverse-pass counterpart of ShiftLinesRight, using each nozzle's reverse X pixel.
        /// </summary>
        protected virtual void ShiftLinesRightReverse()
        {
            for (int i = 0; i < lines.Count; i++)
            {
                lines[i].ShiftRight(nozzleList[i].XPixelReverse * bpp);
            }
        }

        /// <summary>
        /// Undoes ShiftLinesRightReverse using the same reverse distances.
        /// </summary>
        protected virtual void ShiftLinesLeftReverse()
        {
            for (int i = 0; i < lines.Count; i++)
            {
                lines[i].ShiftLeft(nozzleList[i].XPixelReverse * bpp);
            }
        }

        /// <summary>
        /// pixelsPerByte = 8 / bpp, and bytesPerLoad is nozzleCount divided by that, rounded up.
        /// 510 nozzles at 1 bpp give (510 + 7) / 8 = 64; at 2 bpp they give (510 + 3) / 4 = 128.
        /// </summary>
        protected virtual void CalculateHeadloadSize()
        {
            pixelsPerByte = (byte)(8 / this.bpp);
            bytesPerLoad = (nozzleCount + pixelsPerByte - 1) / pixelsPerByte;
        }

        /// <summary>
        /// Dispatches by bit depth. 3 bpp shares the 4 bpp packing, since both give two pixels per
        /// byte, and any other bpp produces nothing for the chunk.
        /// </summary>
        protected virtual void MakeHeadLoadChunk(byte[] imageData)
        {
            switch (bpp)
            {
                case 1:
                    MakeHeadLoadChunk1Bpp(imageData);
                    break;
                case 2:
                    MakeHeadLoadChunk2Bpp(imageData);
                    break;
                case 3:
                case 4:
                    MakeHeadLoadChunk4Bpp(imageData);
                    break;
            }
        }

        #endregion
    }
}
