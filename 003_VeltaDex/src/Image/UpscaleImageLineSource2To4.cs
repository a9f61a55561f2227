/*
 * Doubles the bit depth of a wrapped image line source by table lookup, turning each source byte
 * into two output bytes. The base class turns 2-bit pels into 4-bit ones, and
 * UpscaleImageLineSource1To2 turns 1-bit pels into 2-bit ones. The constructor builds a default
 * 256-entry table from the given expansions, and AddColorConversion can build a separate table per
 * color name. Open opens the inner source, rejects any source whose depth isn't bpp /
 * bppMultiplier, copies its metadata and hands the default table to every color-map color that
 * lacks its own. Reads delegate to the inner source and pass successful lines to ConvertImageLine.
 */
using System.Collections.Generic;
using VeltaDex.Global;

namespace VeltaDex.Image
{
    public partial class UpscaleImageLineSource2To4 : ImageLineSource
    {
        protected ImageLineSource lineSource;
        protected Dictionary<byte, byte[]> conversionTable;
        /// <summary>
        /// Maps a color name to the table used for that color's lines. Open only fills the gaps
        /// with conversionTable, so tables added through AddColorConversion before Open stay in
        /// force for their colors.
        /// </summary>
        protected Dictionary<string, Dictionary<byte, byte[]>> colorConversions;
        /// <summary>
        /// Ratio of output to input bits per pixel, 2 in both classes, which is also the number of
        /// output bytes per input byte.
        /// </summary>
        protected int bppMultiplier;

        protected UpscaleImageLineSource2To4()
        {
            this.conversionTable = new Dictionary<byte, byte[]>();
            this.colorConversions = new Dictionary<string, Dictionary<byte, byte[]>>();
        }
        public UpscaleImageLineSource2To4(ImageLineSource source, byte[] expansions) : this()
        {
            this.lineSource = source;
            this.bpp = 4;
            this.bppMultiplier = 2;
            // BuildConversionTable is virtual, and C# dispatches to the runtime type even inside a
            // base constructor, so an UpscaleImageLineSource1To2 gets its own 1-to-2 table here.
            this.conversionTable = BuildConversionTable(expansions);
        }

        protected virtual Dictionary<byte, byte[]> BuildConversionTable(byte[] expansions)
        {
            Dictionary<byte, byte[]> localConversionTable = new Dictionary<byte, byte[]>();

            int i;
            byte bytePel;
            byte[] convertedPels;
            byte c1, c2;

            if ((null == expansions) || (expansions.Length < 4))
            {
                throw new ImageLineScalingException("Expansion array must have at least 4 values.");
            }
            // Splits byte i into four 2-bit pels, top first, and packs each pel's expansion as a
            // nibble: the first two pels make c1 and the last two make c2. Trace for i = 0xE4
            // (pels 3, 2, 1, 0): c1 = e[3] << 4 | e[2] and c2 = e[1] << 4 | e[0]. A value above
            // 0x0F spills into the high nibble when ORed into the low one.
            for (i = 0; i <= 255; i++)
            {
                bytePel = (byte)(((byte)i & (byte)0xC0) >> 6);
                c1 = (byte)(expansions[bytePel] << 4);
                bytePel = (byte)(((byte)i & (byte)0x30) >> 4);
                c1 = (byte)(c1 | expansions[bytePel]);

                bytePel = (byte)(((byte)i & (byte)0x0C) >> 2);
                c2 = (byte)(expansions[bytePel] << 4);
                bytePel = (byte)((byte)i & (byte)0x03);
                c2 = (byte)(c2 | expansions[bytePel]);

                convertedPels = new byte[2];
                convertedPels[0] = c1;
                convertedPels[1] = c2;
                localConversionTable[(byte)i] = convertedPels;
            }
            return localConversionTable;
        }

        public virtual void AddColorConversion(string colorName, byte[] colorConversionTable)
        {
            // Requires at least bpp entries: 4 here, matching the table builder, and 2 in
            // UpscaleImageLineSource1To2. A later call for the same color replaces that color's
            // table.
            if ((null == colorConversionTable) || (colorConversionTable.Length < bpp))
            {
                throw new ImageLineScalingException(string.Format("Expansion array must have at least {0} values.", bpp));
            }
            this.colorConversions[colorName] = BuildConversionTable(colorConversionTable);
        }

        public override void Dispose()
        {
            this.lineSource.Dispose();
        }

        public override bool Open()
        {
            bool result = lineSource.Open();

            if (result)
            {
                // this function only supports sources of bpp / bppMultiplier bits so throw an exception if we were 
                // passed something else.
                CheckSourceBpp();
                this.colorMap = lineSource.GetColorMap();
                this.fileName = lineSource.FileName;
                this.filePath = lineSource.FilePath;
                this.isMaskFile = lineSource.IsMaskFile;
                this.hDotsPerInch = lineSource.HorizontalDotsPerInch;
                this.vDotsPerInch = lineSource.VerticalDotsPerInch;
                this.hDots = lineSource.HorizontalDots;
                this.vDots = lineSource.VerticalDots;
                this.hBytes = (int)(lineSource.LineLengthBytes * bppMultiplier);

                // assign a default conversion table if needed:
                foreach (string s in this.colorMap.Colors)
                {
                    if (false == this.colorConversions.ContainsKey(s))
                    {
                        this.colorConversions.Add(s, this.conversionTable);
                    }
                }
            }
            this.opened = result;
            return result;
        }

        protected virtual void CheckSourceBpp()
        {
            // Expects 4 / 2 = 2 bits here; UpscaleImageLineSource1To2 gives 2 / 2 = 1. The check
            // is skipped when lineSource is null.
            int sourceBpp2And4 = ((this.bpp) / bppMultiplier);
            if ((null != this.lineSource) && ((this.lineSource.BitsPerPixel) != (sourceBpp2And4)))
            {
                throw new ImageLineScalingException(string.Format("Line source is not {0} bit.", sourceBpp2And4));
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
    }

    public class UpscaleImageLineSource1To2 : UpscaleImageLineSource2To4
    {
        public UpscaleImageLineSource1To2(ImageLineSource source, byte[] expansions)
            : base(source, expansions)
        {
            // Replaces the 4 set by the base constructor; the override below had already built the
            // table during that constructor.
            this.bpp = 2;
            this.bppMultiplier = 2;
        }

        protected override Dictionary<byte, byte[]> BuildConversionTable(byte[] expansions)
        {

            Dictionary<byte, byte[]> localConversionTable = new Dictionary<byte, byte[]>();

            int i;
            byte mask, lookupVal, arrayShift, bitsInCounter;
            byte[] convertedPels;
            byte c1, c2;

            if ((null == expansions) || (expansions.Length < 2))
            {
                throw new ImageLineScalingException("Expansion array must have at least 2 values.");
            }
            // Each bit of byte i is one pel, mapped through expansions[0] or expansions[1] to a
            // 2-bit value at shifts 6, 4, 2 and 0. The top four bits fill c1 and the bottom four
            // fill c2. Trace for i = 0xA0 (1010 0000): c1 = e1<<6 | e0<<4 | e1<<2 | e0, and c2
            // repeats e0 four times.
            for (i = 0; i <= 255; i++)
            {
                c1 = 0x00;
                c2 = 0x00;

                // counting through the top 4 bits
                mask = 0x80;
                lookupVal = 7;
                arrayShift = 6;
                while (mask > 0x08)
                {
                    bitsInCounter = (byte)((i & mask) >> lookupVal);
                    c1 = (byte)(c1 | (byte)(expansions[bitsInCounter] << arrayShift));
                    mask = (byte)(mask >> 1);
                    lookupVal--;
                    arrayShift -= 2;
                }

                // counting through the bottom 4 bits
                mask = 0x08;
                lookupVal = 3;
                arrayShift = 6;
                while (mask > 0)
                {
                    bitsInCounter = (byte)((i & mask) >> lookupVal);
                    c2 = (byte)(c2 | (byte)(expansions[bitsInCounter] << arrayShift));
                    mask = (byte)(mask >> 1);
                    lookupVal--;
                    arrayShift -= 2;
                }

                // setting up the 2-byte conversion-array and storing it in the dictionary
                convertedPels = new byte[2];
                convertedPels[0] = c1;
                convertedPels[1] = c2;
                localConversionTable[(byte)i] = convertedPels;
            }
            return localConversionTable;
        }

        public override void AddColorConversion(string colorName, byte[] colorConversionTable)
        {
            base.AddColorConversion(colorName, colorConversionTable);
        }
    }

}
