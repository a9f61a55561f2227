using System;
using System.IO;

namespace VeltaDex.Image
{
    /// <remarks>
    /// This class represents a zone of active color area on a print.
    /// </remarks>    
    public class BasicZone
    {
        private string name;
        private int width;
        private int height;
        private ColorLine[] lines;
        private int startPos;
        private int endPos;

        public string Name { get { return name; } }
        public int Width { get { return width; } }
        public int Height { get { return height; } }

        /// <summary>
        /// Indexer for the zone class.
        /// </summary>
        public ColorLine this[int index]
        {
            get
            {
                return lines[index];
            }
        }

        /// <summary>
        /// Start of the zone in relation to all other zones of the same type.
        /// </summary>
        public int StartPostion
        {
            get { return startPos; }
            set { startPos = value; }
        }

        /// <summary>
        /// End of the zone in relation to all other zones of the same type.
        /// </summary>
        public int EndPosition
        {
            get { return endPos; }
            set { endPos = value; }
        }

        /// <summary>
        /// Creates a new zone from a given file.  If the file contains an image
        /// in any colors other than the specified color, that image is discarded.
        /// NOTE: Images are assumed to be in VELVOVO1 format.
        /// </summary>
        /// <param name="name">Name of this zone.  May be empty.</param>
        /// <param name="fileName">File containing the zone.  Must be a valid VELVOVO1a file.</param>
        /// <param name="color">Valid color enumeration.  Must exist in the file specified.</param>
        /// <returns>A new BasicZone, containing a copy of the image in the specified file in the specified color,
        /// at a depth of 1 bit.</returns>
        public static BasicZone CreateFromFile(string name, string fileName, string color)
        {
            BasicZone bz = null;
            VELVOVOFileImageLineSource file = new VELVOVOFileImageLineSource(fileName, false);
            if (file.Open())
            {
                int iLinesRead = 0;
                bz = new BasicZone(name);
                // Width is in bytes, taken from the file's line length.
                bz.width = (int)file.LineLengthBytes;
                bz.height = (int)file.VerticalDots;
                bz.lines = new ColorLine[bz.height];

                ColorLine cl;
                ImageLine line;

                // One color plane is kept per line. If the file has fewer lines than VerticalDots,
                // the last entries stay null.
                while (file.ReadNextLine(out line))
                {
                    cl = line[color];
                    bz.lines[iLinesRead++] = cl;
                }
                file.Dispose();
                bz.startPos = 0;
                bz.endPos = bz.height - 1;
            }
            // Returns null if the file does not open.
            return bz;
        }

        /// <summary>
        /// Creates a new, empty BasicZone with the specified name.
        /// </summary>
        /// <param name="name">Name of the zone.</param>
        private BasicZone(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Creates a new BasicZone with the specified width and height, containing it's name in every pixel.
        /// </summary>
        /// <param name="name">Name of the zone.  May be empty.</param>
        /// <param name="width">Width of the zone (in bytes).</param>
        /// <param name="height">Height of the zone (in lines).</param>
        public BasicZone(string name, int width, int height)
        {
            this.name = name;
            this.width = width;
            this.height = height;
            lines = new ColorLine[height];
            for (int i = 0; i < height; i++)
            {
                lines[i] = new ColorLine(name, width);
            }
            startPos = 0;
            endPos = height - 1;
        }
        /// <summary>
        ///  Basically a "deep-copy" constructor.  Makes a truly clean copy of a BasicZone.
        /// </summary>
        /// <param name="bz"></param>
        public BasicZone(BasicZone bz)
        {
            this.name = bz.name;
            this.width = bz.width;
            this.height = bz.height;

            lines = new ColorLine[height];

            for (int i = 0; i < height; i++)
            {
                lines[i] = bz.lines[i].Clone();
            }

            startPos = bz.startPos;
            endPos = bz.endPos;
        }

        /// <summary>
        /// creates a zone out of a smaller zone.
        /// </summary>
        /// <param name="bz">A smaller zone than the starting Height.</param>
        /// <param name="height">A height to expand to.  Repeats smaller zones as many times as can fit.</param>
        public BasicZone(BasicZone bz, int yoffset, int height)
        {            
            this.name = bz.name;
            this.width = bz.width;
            this.height = height;

            lines = new ColorLine[height];

            for (int i = 0; i < height; i++)
            {
                // Lines repeat from the source with wrap-around from yoffset; with a height of 4
                // and a yoffset of 3, the rows are 3, 0, 1, 2, 3...
                lines[i] = bz.lines[(i+yoffset) % bz.height].Clone();
            }

            startPos = 0;
            endPos = height - 1;
        }

        /// <summary>
        /// Builds a large zone from a series of smaller zones which will be blended together 
        /// into a large zone of given height.
        /// </summary>
        /// <param name="bzs"></param>
        /// <param name="height"></param>
        public BasicZone(BasicZone[] bzs, int height)
        {            
            int count = bzs.Length;
            if (count == 1)
            {
                this.name = bzs[0].name;
                this.width = bzs[0].width;
                this.height = height;

                lines = new ColorLine[height];

                for (int i = 0; i < height; i++)
                {
                    lines[i] = bzs[0].lines[i % bzs[0].height].Clone();
                }

                startPos = 0;
                endPos = height - 1;
            }
            // blend zones together to make a new one
            else
            {
                // Each source zone fills an equal band. Integer division leaves a remainder, which
                // goes to the last zone: height 10 over 3 zones gives bands of 3, 3 and 4.
                int partialHeight = height / count; 
                int widestZone = bzs[0].width;

                for (int j = 1; j < count; j++)
                {
                    if (widestZone < bzs[j].width)
                    {
                        widestZone = bzs[j].width;
                    }
                }
                
                this.name = "GradientZone";
                this.width = widestZone;
                this.height = height;

                lines = new ColorLine[height];

                startPos = 0;
                endPos = height - 1;

                for (int i = 0; i < height; i++)
                {
                    int curZone = partialHeight == 0 ? i : i / partialHeight;
                    // Lines past the last full band stay in the last zone.
                    if (curZone >= count)
                    {
                        curZone = count - 1;
                    }
                    int offset = i - (curZone * partialHeight);
                    BasicZone work = bzs[curZone];
                    lines[i] = work.lines[offset % work.height].Clone();

                    // Narrower zones are widened by duplication so every line has the widest
                    // width.
                    if (lines[i].Length < widestZone)
                    {
                        lines[i] = ColorLine.DupExpand(lines[i], widestZone - lines[i].Length);
                    }
                }
            }
        }

        /// <summary>
        /// Performs a bitmap OR on this zone to create a new zone.
        /// </summary>
        /// <param name="bz"></param>
        public void OR(BasicZone bz)
        {
            if (bz == null)
            {
                throw new Exception("null pointer passed as OR parameter");
            }
            // The operand is copied before it is widened, so the caller's zone is left as it is.
            if (width > bz.width || height > bz.height)
            {
                bz = new BasicZone(bz);
                bz.DupExpand(width - bz.width, height - bz.height);
            }
            for (int i = 0; i < height; i++)
            {
                lines[i] = ColorLine.OR(lines[i], bz[i]);
            }
        }

        /// <summary>
        /// Performs a bitmap AND on this zone to create a new zone.
        /// </summary>
        /// <param name="bz"></param>
        public void AND(BasicZone bz)
        {
            if (bz == null)
            {
                throw new Exception("null pointer passed as OR parameter");
            }
            if (width > bz.width || height > bz.height)
            {
                bz = new BasicZone(bz);
                bz.DupExpand(width - bz.width, height - bz.height);
            }
            for (int i = 0; i < height; i++)
            {
                lines[i] = ColorLine.AND(lines[i], bz[i]);
            }
        }

        /// <summary>
        /// Performs a bitmap XOR on this zone to create a new zone.
        /// </summary>
        /// <param name="bz"></param>
        public void XOR(BasicZone bz)
        {
            if (bz == null)
            {
                throw new Exception("null pointer passed as OR parameter");
            }
            if (width > bz.width || height > bz.height)
            {
                bz = new BasicZone(bz);
                bz.DupExpand(width - bz.width, height - bz.height);
            }
            for (int i = 0; i < height; i++)
            {
                lines[i] = ColorLine.XOR(lines[i], bz[i]);
            }
        }

        /// <summary>
        /// This function inverts a zone.  It toggles every pixel in the bitmap.
        /// </summary>
        public void INVERT()
        {
            for (int i = 0; i < height; i++)
            {
                lines[i] = ColorLine.INVERT(lines[i]);
            }
        }


        /// <summary>
        /// This function rotates every line in a zone by a certain number of bits.
        /// This involves overflow of pixels off the end of line going to the beginning of the line.
        /// </summary>
        /// <remarks>
        ///  NO OVERFLOW
        ///  1. loop j from shiftlength to linewidth
        ///     line[j-shiftlength] = line[j]
        ///  2. loop k from 0 to shiftlength
        ///     line[(linewidth-1)-k] = 0
        ///  OVERFLOW
        ///  1. Loop j from shiftlength to linewidth
        ///     line[j-shiftlength] = line[j]
        ///  2. Loop k from 0 to shiftlength
        ///     line[(linewidth-1)-k] = line[k]
        /// </remarks>
        public void RotateShiftX(int shiftLength)
        {
            for (int i = 0; i < height; i++)
            {
                lines[i] = ColorLine.RotateShift(lines[i], shiftLength);
            }
        }

        /// <summary>
        /// This function rotates a zone by a certain number of lines, 
        /// with the lines rolling around from one end of the zone to the other.
        /// </summary>
        /// <param name="shiftLength"></param>
        public void RotateShiftY(int shiftLength)
        {
            if (shiftLength == 0)
            {
                return;
            }
            // Reduces the shift into 0 to height. A shift equal to height is kept and gives the
            // same result as no shift.
            while (shiftLength > height)
            {
                shiftLength -= height;
            }
            while (shiftLength < 0)
            {
                shiftLength += height;
            }

            int i, j;
            // The last shiftLength lines wrap to the top. With a height of 5 and a shift of 2,
            // lines 3 and 4 become lines 0 and 1.
            ColorLine[] overflow = new ColorLine[shiftLength];

            int startCpy = height - shiftLength;

            for (j = 0; j < shiftLength; j++)
            {
                overflow[j] = lines[startCpy + j];
            }

            // Copying runs from the bottom up so each line is moved before it is written over.
            for (i = (height - 1); i >= shiftLength; i--)
            {
                lines[i] = lines[i - shiftLength];
            }

            for (j = 0; j < shiftLength; j++)
            {
                lines[j] = overflow[j];
            }
        }

        /// <summary>
        /// Flips the zone along the x-axis.
        /// </summary>
        public void ReverseX()
        {
            for (int i = 0; i < height; i++ )
            {
                lines[i] = ColorLine.Reverse(lines[i]);
            }
        }

        /// <summary>
        /// Flips the zone along the y-axis.
        /// </summary>
        public void ReverseY()
        {
            for (int i = 0; i < height / 2; i++ )
            {
                ColorLine cl = lines[i];
                lines[i] = lines[height - 1 - i];
                lines[height-1-i] = cl;
            }
        }

        /// <summary>
        /// Increases the size of the zone.
        /// </summary>
        /// <param name="expandWidth"></param>
        /// <param name="expandHeight"></param>
        public void DupExpand(int expandWidth, int expandHeight)
        {
            if (expandWidth > 0)
            {
                for (int i = 0; i < height; i++)
                {
                    lines[i] = ColorLine.DupExpand(lines[i], expandWidth);
                }
                width += expandWidth;
            }
            if (expandHeight > 0)
            {
                // New lines repeat the zone from the top. The loop reads lines[i] for i up to
                // expandHeight, so expandHeight must not be more than height.
                Array.Resize(ref lines, height + expandHeight);
                for (int i = 0; i < expandHeight; i++)
                {
                    lines[height + i] = lines[i].Clone();
                }
                height += expandHeight;
            }
        }
    }
}
