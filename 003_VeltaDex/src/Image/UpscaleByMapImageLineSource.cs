/*
 * Wraps another image line source and raises its bit depth by table lookup, using a
 * caller-supplied expansions array that maps each source pel value to a wider one. Open must come
 * first: it opens the inner source, derives power-of-two depths and the byte ratio, builds a table
 * holding the expansion of every possible source byte, and copies the source's color map, file
 * details, resolution and size. ReadNextLine and ReadLine then run each line the inner source
 * returns through ConvertImageLine, which swaps every byte for its table entry.
 */
using System;
using System.Collections.Generic;
using VeltaDex.Global;

namespace VeltaDex.Image
{
    public class ImageLineScalingException : ApplicationException
    {
        public ImageLineScalingException(string message) : base(message)
        { }
    }

    /// <summary>
    /// This class supports generic upscaling of an image line source.  The upscaling factor may
    /// be between 1 and 8 bits per pixel; however, the total number of bits per pixel cannot exceed
    /// 8.  
    /// </summary>
    public class UpscaleImageLineSource : ImageLineSource
    {
        /// <summary>
        /// from is the source depth read at Open, and fromPow2 and toPow2 are it and the target
        /// depth after MathUtils.AlignToPowerOf2. difference is toPow2 / fromPow2 in integer
        /// division, which is the number of output bytes per source byte: for example 4 / 2 = 2
        /// when going from 2 to 4 bits.
        /// </summary>
        protected int from;
        protected int fromPow2;
        protected int toPow2;
        protected int difference;
        /// <summary>
        /// Only Open builds this table, so reading before a successful Open fails on a null table.
        /// </summary>
        protected Dictionary<int, byte[]> conversionTable;
        protected byte[] expansions;
        protected ImageLineSource lineSource;

        protected UpscaleImageLineSource() { }

        /// <summary>
        /// expansions is indexed by source pel value, so it needs at least 2^fromPow2 entries, for
        /// example 4 for a 2-bit source.
        /// </summary>
        public UpscaleImageLineSource(ImageLineSource upscaleSource, int targetBpp, byte[] expansions)
        {
            this.lineSource = upscaleSource;
            this.bpp = targetBpp;
            this.expansions = expansions;
        }

        public override void Dispose()
        {
            if (null != this.lineSource)
            {
                lineSource.Dispose();
            }
        }

        public override bool Open()
        {
            bool result;
            if (null != this.lineSource)
            {
                result = lineSource.Open();
            }
            else
            {
                throw new ImageLineScalingException("Source is null.");
            }

            if (result)
            {
                // calculate respective powers of two for use in bitwise operations
                this.from = lineSource.BitsPerPixel;
                this.AlignValues();
                this.BuildConversionTable();
                this.colorMap = lineSource.GetColorMap();
                this.fileName = lineSource.FileName;
                this.filePath = lineSource.FilePath;
                this.isMaskFile = lineSource.IsMaskFile;
                this.hDotsPerInch = lineSource.HorizontalDotsPerInch;
                this.vDotsPerInch = lineSource.VerticalDotsPerInch;
                this.hDots = lineSource.HorizontalDots;
                this.vDots = lineSource.VerticalDots;
                this.hBytes = (int)(lineSource.LineLengthBytes * this.difference);

            }
            return result;
        }

        protected void AlignValues()
        {
            this.fromPow2 = MathUtils.AlignToPowerOf2(this.from);
            this.toPow2 = MathUtils.AlignToPowerOf2(this.bpp);
            this.difference = this.toPow2 / this.fromPow2;
        }

        protected void BuildConversionTable()
        {
            conversionTable = new Dictionary<int, byte[]>();

            int i, j, pw, tw, mask, toIndex, shift;
            mask = 0;
            for (i = 0; i < this.fromPow2; i++)
            {
                // Sets the top fromPow2 bits, for example 0xC0 for 2 bits, which selects the first
                // pel of a byte.
                mask = mask | (128 >> i);
            }

            for (i = 0; i < 256; i++)
            {
                byte[] tmp = new byte[difference];
                toIndex = 0;
                tw = 0;
                pw = mask;
                shift = this.fromPow2;
                j = this.toPow2;

                // Each step masks the next pel from the top, shifts it down into Pel and ORs its
                // expansion in at bit 8 - j of the current output byte. Once 8 bits are filled it
                // moves to the next byte. Trace for 2 to 4 bits: pels 0 and 1 fill the high and
                // low nibble of tmp[0], and pels 2 and 3 fill those of tmp[1]. An expansion wider
                // than toPow2 bits overlaps its neighbour or is cut off.
                while (0 != pw)
                {
                    byte Pel = (byte)((i & pw) >> (8 - shift));
                    tmp[toIndex] |= (byte)(expansions[Pel] << (8 - j));
                    tw += toPow2;
                    if (tw >= 8)
                    {
                        toIndex++;
                        tw = 0;
                        j = 0;
                    }
                    pw = pw >> fromPow2;
                    shift += fromPow2;
                    j += toPow2;
                }
                conversionTable[i] = tmp;
            }
        }
        public override bool ReadNextLine(out ImageLine imageLine)
        {
            ImageLine tmpLine;
            bool result = lineSource.ReadNextLine(out tmpLine);
            if (result)
            {
                imageLine = ConvertImageLine(tmpLine);
            }
            else
            {
                imageLine = null;
            }
            return result;
        }
        public override bool ReadLine(int lineNumber, out ImageLine imageLine)
        {
            ImageLine tmpLine;
            bool result;
            result = lineSource.ReadLine(lineNumber, out tmpLine);
            if (result)
            {
                imageLine = ConvertImageLine(tmpLine);
            }
            else
            {
                imageLine = null;
            }
            return result;
        }
        public override void AdvanceToLine(int lineNumber)
        {
            lineSource.AdvanceToLine(lineNumber);
        }
        protected ImageLine ConvertImageLine(ImageLine inputLine)
        {
            int j, i, idx;
            ColorLine lineRead;

            ImageLine imageLine = new ImageLine();
            imageLine.LineNumber = inputLine.LineNumber;

            for (idx = 0; idx < inputLine.LineData.Count; idx++)
            {
                lineRead = inputLine.LineData[idx];
                byte[] linePosPtr;
                // convert each line-read to bpp and then add it to the ImageLine
                ColorLine lineWrite =
                    new ColorLine(lineRead.ColorName, lineRead.Length * difference);
                // init ptrs
                linePosPtr = lineRead.LineData;
                for (i = 0; i < linePosPtr.Length; i++)
                {
                    for (j = 0; j < difference; j++)
                    {
                        // Source byte i fills the output bytes from i * difference onward; for
                        // example, with difference 2, byte 3 fills bytes 6 and 7.
                        lineWrite.LineData[i * difference + j] = conversionTable[linePosPtr[i]][j];
                    }
                }

                imageLine.LineData.Add(lineWrite);
            }

            return imageLine;
        }
    }

}
