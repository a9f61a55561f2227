/*
 * Configures a 304-nozzle, 1-bit head at 1/180 inch pitch and turns each nozzle's forward and
 * reverse physical position into pixel positions. Horizontal pixels are measured in whole fire
 * intervals of a 25400-step-per-inch encoder rather than at the nominal horizontal DPI.
 * BuildSwathHeader writes a four-byte header holding the load width, the fire interval and the
 * fire start count. ComputeNozzleMapPixel must run before BuildSwathHeader, because fireInterval
 * is set only there and stays zero until it runs.
 */
using System;
using System.Collections.Generic;
using VeltaDex.Image;
using VeltaDex.Global;

namespace VeltaDex.Head
{
    public abstract class BaseSpectraMPrinthead : BasePrinthead
    {
        /// <summary>
        /// This is public, static and writable, so a change affects every instance at its next
        /// ComputeNozzleMapPixel call; 25400 steps per inch is one step per micron.
        /// </summary>
        public static int EncoderStepsPerInch = 25400;
        protected int fireStartCount;
        protected int fireInterval;

        public BaseSpectraMPrinthead(int address, string name, string color, DatumLocation headDatum, double angle)
            : base(address, name, color, headDatum, angle)
        {
            this.nozzleCount = 304;
            this.nozzlePitch = 1 / 180.0;
            this.headerSize = 4;
            this.bpp = 1;
            // One bit per nozzle, so 304 / 8 = 38 bytes per load, with no remainder.
            this.bytesPerLoad = this.nozzleCount / 8;
            this.fireStartCount = 6;

            // This is called last so that it runs with the geometry above already set.
            InitHeadProperties();
        }

        protected override void InitNozzleLoadOrder()
        {
            // Each nozzle's load position equals its index; counting down gives the same result as
            // counting up.
            for (int i = 303; i >= 0; --i)
            {
                nozzleList[i].LoadSequence = i;
            }
        }

        protected override void ComputeNozzleMapPixel()
        {
            double x, y, xReverse, yReverse;

            // The extremes start at the opposite int limits, so the first nozzle always replaces
            // them; with 304 nozzles they are always set.
            this.maxXPixel = int.MinValue;
            this.maxXPixelReverse = int.MinValue;
            this.minXPixel = int.MaxValue;
            this.minXPixelReverse = int.MaxValue;

            // These are encoder steps between fires, rounded: at hDPI 600, 25400 / 600 = 42.33,
            // which gives 42.
            fireInterval = (int)Math.Round(EncoderStepsPerInch / this.hDPI);

            // XPhysical times steps per inch gives encoder steps, and dividing by fireInterval
            // counts actual fires; with fireInterval 42, a nozzle at 0.5 gives 12700 / 42 = 302.4,
            // so 302 rather than 300.
            for (int i = 0; i < this.nozzleCount; ++i)
            {
                // Convert physical coords to pixels
                x = this.nozzleList[i].XPhysical * EncoderStepsPerInch / fireInterval;
                y = this.nozzleList[i].YPhysical * this.vDPI;

                xReverse = this.nozzleList[i].XPhysicalReverse * EncoderStepsPerInch / fireInterval;
                yReverse = this.nozzleList[i].YPhysicalReverse * this.vDPI;

                // Round to nearest integer
                this.nozzleList[i].XPixel = (int)Math.Round(x);
                this.nozzleList[i].YPixel = (int)Math.Round(y);

                this.nozzleList[i].XPixelReverse = (int)Math.Round(xReverse);
                this.nozzleList[i].YPixelReverse = (int)Math.Round(yReverse);

                // Keep track of max and min pixels (horizontal)
                if (this.nozzleList[i].XPixel > this.maxXPixel)
                {
                    this.maxXPixel = this.nozzleList[i].XPixel;
                }

                if (this.nozzleList[i].XPixel < this.minXPixel)
                {
                    this.minXPixel = this.nozzleList[i].XPixel;
                }

                // Reverse-pass extents are tracked apart from the forward ones, because reverse
                // physical positions differ.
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

        protected override void BuildSwathHeader()
        {
            // With bpp fixed at 1 this equals the bytes per load, 38, which is stored as two
            // little-endian bytes (0x26, 0x00).
            int headClusterWidthInBytes = this.nozzleCount * this.bpp / 8;

            // Build swath header
            this.swath.Header = new List<byte>();
            // The width is stored little-endian, low byte first.
            this.swath.Header.Add((byte)(headClusterWidthInBytes & 0xFF));
            this.swath.Header.Add((byte)((headClusterWidthInBytes >> 8) & 0xFF));
            // This is a single byte, so only the low eight bits of fireInterval are sent.
            this.swath.Header.Add((byte)fireInterval);
            this.swath.Header.Add((byte)this.fireStartCount);
        }
    }
}
