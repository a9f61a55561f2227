/*
 * Drives a 500-nozzle, 3-bit head whose data is packed as 256-byte head loads, two 4-bit pixels
 * per byte. FillFromImageCache collects one masked ColorLine per nozzle from an IHeadFillSource.
 * MakeHeadLoads shifts each line by its nozzle's pixel offset plus an interlace phase from a
 * static table, then cuts the lines column by column into load-ordered nozzle bytes. It packs each
 * column into a HeadLoad, and finally picks the control byte and builds the eight-byte swath
 * header. ComputeNozzleMapPixel must run first, since it sets factorOf360 and clears
 * nozzleShiftSet, which SetNozzleShift relies on.
 */
using System;
using System.Collections.Generic;
using VeltaDex.Image;
using VeltaDex.Global;

namespace VeltaDex.Head
{
    public class BaseXaar1001HHPrinthead : BasePrinthead
    {
        /// <summary>
        /// Each entry holds the per-group firing shifts, in 360 dpi pixels, and the FireABC flag
        /// that MakeHeadLoads uses to choose the control byte.
        /// </summary>
        private struct PrintPassLookupTableBy360Dpi
        {
            public int PassNumber;
            public bool FireABC;
            public int AShift;
            public int BShift;
            public int CShift;
        }

        static BaseXaar1001HHPrinthead()
        {
            // The table has four entries; SetNozzleShift chooses the entry through
            // MathUtils.TwoPowered and clamps a negative index to zero.
            lookupTable = new PrintPassLookupTableBy360Dpi[4];

            lookupTable[0].PassNumber = 1;
            lookupTable[0].FireABC = true;
            lookupTable[0].AShift = 0;
            lookupTable[0].BShift = 0;
            lookupTable[0].CShift = 0;

            lookupTable[1].PassNumber = 2;
            lookupTable[1].FireABC = false;
            lookupTable[1].AShift = 0;
            lookupTable[1].BShift = 1;
            lookupTable[1].CShift = 2;

            lookupTable[2].PassNumber = 4;
            lookupTable[2].FireABC = true;
            lookupTable[2].AShift = 4;
            lookupTable[2].BShift = 2;
            lookupTable[2].CShift = 0;

            lookupTable[3].PassNumber = 8;
            lookupTable[3].FireABC = false;
            lookupTable[3].AShift = 0;
            lookupTable[3].BShift = 3;
            lookupTable[3].CShift = 6;
        }

        public BaseXaar1001HHPrinthead(int address, string name, string color, DatumLocation headDatum, double angle, bool headReversed)
            : base(address, name, color, headDatum, angle)
        {
            this.headReversed = headReversed;
            this.bpp = 3;
            this.nozzlePitch = 1 / 180.0;
            this.nozzleCount = 500;
            this.headerSize = 8;
            // This is only a starting value; MakeHeadLoads overwrites it with 0x11 or 0x13 on
            // every call.
            this.controlByte = 0x11;
            this.fireStartCount = 6;

            // For 214 Doctor blade
            this.firePulseWidth = 36;
            this.tripletWaitCount = 2759;

            // The fire interval is fixed here and ComputeNozzleMapPixel does not change it; it can
            // be overridden only through FirePulseInterval.
            fireInterval = 70;

            InitHeadProperties();
        } 

        protected override void CalculateHeadloadSize()
        {
            this.pixelsPerByte = 2;
            // 256 bytes hold 512 nibbles: the 500 nozzle values are placed at slots 6 to 505 by
            // CreateHeadLoadWithNozzleData, leaving 6 empty slots at each end.
            this.bytesPerLoad = 256;
        }

        protected override void ComputeNozzleMapPixel()
        {
            double x, y;

            // This rounds hDPI / 360 to the nearest integer: 360 gives 1, 720 gives 2 and 1080
            // gives 3.
            factorOf360 = (int)(this.hDPI / 360.0 + 0.5);
            // Clearing the flag makes the next SetNozzleShift call recompute the phase shifts for
            // the new resolution.
            nozzleShiftSet = false;
            
            this.maxXPixel = int.MinValue;
            this.maxXPixelReverse = int.MinValue;
            this.minXPixel = int.MaxValue;
            this.minXPixelReverse = int.MaxValue;

            for (int i = 0; i < this.nozzleCount; ++i)
            {
                // Convert physical coords to pixels
                x = this.nozzleList[i].XPhysical * this.hDPI;
                // Unlike the encoder-based head, X is simply XPhysical times hDPI, rounded.
                this.nozzleList[i].XPixel = (int)Math.Round(x);

                x = this.nozzleList[i].XPhysicalReverse * this.hDPI;
                this.nozzleList[i].XPixelReverse = (int)Math.Round(x);

                y = this.nozzleList[i].YPhysical * this.vDPI;
                this.nozzleList[i].YPixel = (int)Math.Round(y);

                y = this.nozzleList[i].YPhysicalReverse * this.vDPI;
                this.nozzleList[i].YPixelReverse = (int)Math.Round(y);

                // Keep track of max and min pixels (horizontal)
                if (this.nozzleList[i].XPixel > this.maxXPixel)
                {
                    this.maxXPixel = this.nozzleList[i].XPixel;
                }

                if (this.nozzleList[i].XPixel < this.minXPixel)
                {
                    this.minXPixel = this.nozzleList[i].XPixel;
                }

                if (this.nozzleList[i].XPixelReverse > this.maxXPixelReverse)
                {
                    this.maxXPixelReverse = this.nozzleList[i].XPixelReverse;
                }

                if (this.nozzleList[i].XPixelReverse < this.minXPixelReverse)
                {
                    this.minXPixelReverse = this.nozzleList[i].XPixelReverse;
                }
            }
        }

        /// <summary>
        /// This function creates an array of ImageLines from ImageCache.  
        /// Generally, a head with 128 nozzles will the use the ImageLines 0 
        /// through 127, while a head with 256 nozzles uses the ImageLines 0 
        /// through 255 of the image cache and so on.  
        /// </summary>
        public virtual void FillFromImageCache(IHeadFillSource source, int beginIndex, int endIndex)
        {
            // The list is rebuilt from empty, so it ends with exactly nozzleCount lines in nozzle
            // index order; MakeHeadLoadPerpendicularToImageLine pairs lines[k] with nozzleList[k].
            lines.Clear();
            ColorLine blackLine;
            Nozzle nozzle;

            for (int i = 0; i < this.nozzleCount; ++i)
            {
                nozzle = nozzleList[i];

                // The range test uses NozzleNumber, inclusive at both ends; nozzles outside it get
                // a ColorLine built with null data.
                if (nozzle.NozzleNumber >= beginIndex && nozzle.NozzleNumber <= endIndex)
                {
                    //Take the black line
                    blackLine = source.GetColorLine(nozzle.YPixel, this.inkColor);
                    // The mask is read from the same image row, the nozzle's YPixel, and the same
                    // ink color as the ink line.
                    ColorLine maskLine = source.GetMaskColorLine(nozzle.YPixel, this.inkColor);

                    // if black is null, it means black totally masked out.
                    // so we put a dummy line in here
                    if (blackLine == null)
                    {
                        blackLine = new ColorLine(this.inkColor, null);
                        // Masked(Undefined) area clears the cache.
                        // The nozzle masked out with different colors are not allowed to 
                        // overlap in firing bits. They must be masked out with other nozzle 
                        // masks without any other pixels firing. That's a way to mask out nozzles
                        // using different colors.
                    }
                    else
                    {
                        // The ink line is restricted by the mask line from the same row.
                        blackLine.MaskWith(maskLine);
                    }
                }
                else
                {
                    blackLine = new ColorLine(InkColor, null);
                }

                lines.Add(blackLine);
            }
        }

        /// <summary>
        /// This method will create a headload for a single head from the image data.  
        /// </summary>
        /// <param name="imageData">
        /// Nozzle data, one byte per nozzle in load order.
        /// </param>
        /// <returns>Headload for a single printhead</returns>
        protected HeadLoad CreateHeadLoadWithNozzleData(byte[] imageData)
        {
            // The caller's bytes go into a 512-slot buffer starting at slot 6; input longer than
            // 506 bytes makes Array.Copy throw.
            byte[] tempData = imageData;
            imageData = new byte[512];
            Array.Copy(tempData, 0, imageData, 6, tempData.Length);
            HeadLoad dataHeadLoad = new HeadLoad(256);

            // For a reversed head the whole 512-slot buffer is mirrored by swapping slot i with
            // slot 511 - i over the first half.
            if (this.headReversed)
            {
                for (int i = 0; i < 256; i++)
                {
                    byte tempByte = imageData[i];
                    imageData[i] = imageData[511 - i];
                    imageData[511 - i] = tempByte;
                }
            }

            // Load byte i takes slot 255 - i as its high nibble and slot 511 - i as its low
            // nibble: byte 0 holds slots 255 and 511, and byte 255 holds slots 0 and 256. Inputs
            // must fit in four bits, as the callers' masks ensure.
            for (int i = 0; i < 256; i++)
            {
                dataHeadLoad[i] = (byte)((imageData[255 - i] << 4) + (imageData[511 - i]));
            }

            return dataHeadLoad;
        }

        /// <summary>
        /// Shifts are computed once and kept until ComputeNozzleMapPixel clears nozzleShiftSet, so
        /// a later call with a different interlace keeps the earlier shifts.
        /// </summary>
        protected void SetNozzleShift(int horizontalInterlace)
        {
            if (!nozzleShiftSet)
            {
                // The interlace is divided by factorOf360 with integer division first: at 720 dpi
                // an interlace of 4 passes 2 to TwoPowered.
                this.lookupIndex = MathUtils.TwoPowered(horizontalInterlace/factorOf360);
                
                if(this.lookupIndex < 0)
                    this.lookupIndex = 0;

                // Nozzles cycle through three groups by index: 0, 3, 6 get AShift, 1, 4, 7 get
                // CShift and 2, 5, 8 get BShift, in that A, C, B order.
                for (int i = 0, j = 0; i < this.nozzleCount; j = (j + 1) % 3, ++i)
                {
                    switch (j)
                    {
                        case 0: this.nozzleList[i].FiringShiftPhaseArray[0] = lookupTable[this.lookupIndex].AShift; break;
                        case 1: this.nozzleList[i].FiringShiftPhaseArray[0] = lookupTable[this.lookupIndex].CShift; break;
                        case 2: this.nozzleList[i].FiringShiftPhaseArray[0] = lookupTable[this.lookupIndex].BShift; break;
                    }
                }

                nozzleShiftSet = true;
            }
        }

        protected void MakeHeadLoadPerpendicularToImageLine(bool reversePass, int horizontalInterlace, int interlaceSkipStart)
        {
            // An interlace of 0 would never advance the column loop below, so it is treated as 1.
            if (horizontalInterlace == 0)
                horizontalInterlace = 1;

            SetNozzleShift(horizontalInterlace);

            // This buffer is indexed by each nozzle's LoadSequence, so it holds one column of
            // nozzle data in load order.
            byte[] shiftedImageLineData = new byte[this.nozzleCount];

            // The "lines" in the head are the image lines that need to be printed out as
            // head loads for TOES n the XAAR HH 1002.  They are named "lines", so that they could 
            // be in use for this Xaar Hh 510.  however, since this is an entire "Image" buffer,
            // there is no new construct image,
            if (lines.Count < this.nozzleCount)
            {
                // The list is padded to one entry per nozzle, because the loops below index
                // lines[k] for every nozzle.
                lines.AddRange(new ColorLine[this.nozzleCount - lines.Count]);
            }

            for (int k = 0, length = lines.Count; k < length; ++k)
            {
                if (lines[k] == null)
                {
                    // Null entries become empty ColorLines, so the width matching and ShiftRight
                    // calls always have an object to work on.
                    lines[k] = new ColorLine("ooo", new byte[0]);
                }
            }

            int width = Helper.MatchColorLineWidths(lines);

            if (reversePass)
            {
                for (int k = 0, length = lines.Count; k < length; ++k)
                {
                    // The offset is the reverse pixel plus the phase shift scaled to the current
                    // DPI, times 8 / 2 (that is, 4): XPixelReverse 10 with shift 2 at factorOf360
                    // 2 gives (10 + 4) * 4 = 56.
                    lines[k].ShiftRight((this.nozzleList[k].XPixelReverse + this.nozzleList[k].FiringShiftPhaseArray[0] * factorOf360) * 8 / 2);
                }
            }
            else
            {
                for (int k = 0, length = lines.Count; k < length; ++k)
                {
                    lines[k].ShiftRight((this.nozzleList[k].XPixel + this.nozzleList[k].FiringShiftPhaseArray[0] * factorOf360) * 8 / 2);
                }
            }

            // The width is measured again after shifting and bounds the column loop in bytes, each
            // byte holding two pixels.
            width = Helper.MatchColorLineWidths(lines);
                
            // The pixel index is 2 * loadColumnIndex + interlaceIndex, starting at
            // interlaceSkipStart and stepping by horizontalInterlace. With interlace 3 and skip 1
            // it visits byte 0 low nibble, byte 2 high nibble, then byte 3 low nibble (pixels 1,
            // 4, 7).
            for (int loadColumnIndex = interlaceSkipStart / 2, interlaceIndex = interlaceSkipStart % 2;
            loadColumnIndex < width;
            loadColumnIndex += (interlaceIndex + horizontalInterlace) / 2, interlaceIndex = (interlaceIndex + horizontalInterlace) % 2)
            {
                // Nibble 0 is the high half of the byte, the first of its two pixels.
                if (interlaceIndex == 0)
                {
                    for (int k = 0; k < nozzleCount; ++k)
                    {
                        shiftedImageLineData[nozzleList[k].LoadSequence] =
                            (byte)((lines[k].LineData[loadColumnIndex] & 0xF0) >> 4);
                    }
                }
                else
                {
                    for (int k = 0; k < nozzleCount; ++k)
                    {
                        shiftedImageLineData[nozzleList[k].LoadSequence] =
                            (byte)(lines[k].LineData[loadColumnIndex] & 0x0F);
                    }
                }

                // Each visited column becomes one HeadLoad, so the swath holds one load per column
                // in pixel order.
                HeadLoad rotatedHeadLoad = CreateHeadLoadWithNozzleData(shiftedImageLineData);
                swath.Add(rotatedHeadLoad);
            }
            
        }

        public override void MakeHeadLoads(bool reversePass)
        {
            // This is the plain case: no interlace and a start at pixel 0.
            MakeHeadLoads(reversePass, 1, 0);
        }

        /// <summary>
        /// Create a HeadLoad from ImageData.
        /// </summary>
        /// <param name="reverse"></param>
        public override void MakeHeadLoads(bool reverse, int horizontalInterlace, int interlaceSkipStart)
        {
            // The swath is cleared first, so loads from an earlier pass are not mixed in.
            this.swath.Clear();
            MakeHeadLoadPerpendicularToImageLine(reverse, horizontalInterlace, interlaceSkipStart);

            // lookupIndex is the one SetNozzleShift last set. With FireABC true, a pass direction
            // unlike the head orientation gives 0x11 and a matching one gives 0x13; FireABC false
            // swaps the two.
            if (lookupTable[this.lookupIndex].FireABC == true)
            {
                if (reverse != this.headReversed)
                {
                    this.controlByte = 0x11;
                }
                else
                {
                    this.controlByte = 0x13;
                }
            }
            else
            {
                if (reverse != this.headReversed)
                {
                    this.controlByte = 0x13;
                }
                else
                {
                    this.controlByte = 0x11;
                }
            }

            // The header must be built after controlByte is chosen, because the control byte is
            // its first byte.
            BuildSwathHeader();
        }

        protected override void BuildSwathHeader()
        {
            //Build swath header
            this.swath.Header = new List<byte>();
            // There are eight bytes, matching headerSize: the control byte, then pulse width,
            // triplet wait and fire interval each little-endian, then the start count.
            this.swath.Header.Add(controlByte);
            this.swath.Header.Add((byte)this.firePulseWidth);
            this.swath.Header.Add((byte)(this.firePulseWidth >> 8));
            this.swath.Header.Add((byte)this.tripletWaitCount);
            this.swath.Header.Add((byte)(this.tripletWaitCount >> 8));
            this.swath.Header.Add((byte)fireInterval);
            this.swath.Header.Add((byte)(fireInterval >> 8));
            this.swath.Header.Add((byte)fireStartCount);
        }

        public byte[] GetConfigurationHeader()
        {
            // The layout matches BuildSwathHeader except that byte 0 is fixed at 0x10; indexes 0
            // to 7 are written, so HeaderSize must be at least 8.
            byte[] swathHeader = new byte[this.HeaderSize];

            swathHeader[0] = 0x10;
            swathHeader[1] = (byte)this.firePulseWidth;
            swathHeader[2] = (byte)(this.firePulseWidth >> 8);
            swathHeader[3] = (byte)this.tripletWaitCount;
            swathHeader[4] = (byte)(this.tripletWaitCount >> 8);
            swathHeader[5] = (byte)fireInterval;
            swathHeader[6] = (byte)(fireInterval >> 8);
            swathHeader[7] = (byte)fireStartCount;

            return swathHeader;
        }

        //--- Settings properties ---
        public int TripletWaitCount { get => tripletWaitCount; set => tripletWaitCount = value; }
        public int FirePulseWidth { get => firePulseWidth; set => firePulseWidth = value; }
        /// <summary>
        /// Changing this takes effect at the next header built, not in loads already made.
        /// </summary>
        public int FirePulseInterval { get => fireInterval; set => fireInterval = value; }
        public int FirePulseStartCount { get => fireStartCount; set => fireStartCount = value; }
        public bool HeadReversed { get => headReversed; }

        public double HDPI => hDPI;
        public double VDPI => vDPI;

        // For the bi-Dpi head
        protected byte controlByte;
        protected int fireInterval;
        protected int fireStartCount;
        protected int firePulseWidth;
        protected int tripletWaitCount;
        protected bool headReversed;
        /// <summary>
        /// This is hDPI in whole multiples of 360; it scales the table's shifts in
        /// MakeHeadLoadPerpendicularToImageLine.
        /// </summary>
        protected int factorOf360;
        protected bool nozzleShiftSet;
        protected int lookupIndex;

        /// <summary>
        /// The table is static and shared by every instance, filled once by the static constructor.
        /// </summary>
        private static PrintPassLookupTableBy360Dpi[] lookupTable;
    }
}
