using System;
using System.Collections.Generic;

namespace VeltaDex.Image
{
    /// <summary>
    /// One line of an image: one ColorLine per color of its map, all LineLength bytes long.
    /// </summary>
    public class ImageLine
    {
        private List<ColorLine> lineData;
        private ColorMap lineColorMap;
        private int lineLength;
        private long lineNumber;

        public ImageLine()
        {
            lineData = new List<ColorLine>();
        }

        /// <summary>
        /// One empty color line per color of the map; ResizeLine gives them their bytes.
        /// </summary>
        public ImageLine(ColorMap map)
            : this()
        {
            lineColorMap = map;
            if (map != null)
            {
                foreach (string color in map.Colors)
                {
                    lineData.Add(new ColorLine(color));
                }
            }
        }

        /// <summary>
        /// Fills the line from one buffer per color of the map, in map order. The buffers are
        /// copied, so the caller may reuse them for the next line.
        /// </summary>
        public void FillLine(string fileName, long lineNumber, ColorMap map, ref byte[][] lines)
        {
            this.lineNumber = lineNumber;
            this.lineColorMap = map;
            lineData.Clear();
            for (int i = 0; i < map.NumberOfColors; i++)
            {
                lineData.Add(new ColorLine(map[i], lines[i]));
            }
        }

        /// <summary>
        /// A copy of the color line, or null when the line has no such color.
        /// </summary>
        public ColorLine GetColorLine(string color)
        {
            ColorLine line = GetColorLineWithoutCopy(color);
            if (line == null)
            {
                return null;
            }
            return line.Clone();
        }

        /// <summary>
        /// The color line itself (changes show in this line), or null when there is no such color.
        /// Color names compare without case.
        /// </summary>
        public ColorLine GetColorLineWithoutCopy(string color)
        {
            foreach (ColorLine line in lineData)
            {
                if (String.Compare(line.ColorName, color, true) == 0)
                {
                    return line;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets every color line to length bytes.
        /// </summary>
        public void ResizeLine(int length)
        {
            lineLength = length;
            foreach (ColorLine line in lineData)
            {
                line.ResizeLine(length);
            }
        }

        /// <summary>
        /// Copies up to length bytes of each color of source into the same color of this line,
        /// starting at byteOffset. Colors this line does not have are skipped; bytes past the end
        /// of this line are dropped.
        /// </summary>
        public void InsertLine(ImageLine source, int byteOffset, int length)
        {
            foreach (ColorLine sourceLine in source.LineData)
            {
                ColorLine target = GetColorLineWithoutCopy(sourceLine.ColorName);
                if ((target == null) || (sourceLine.LineData == null))
                {
                    continue;
                }
                if (target.LineData == null)
                {
                    target.ResizeLine(Math.Max(lineLength, byteOffset + length));
                }
                int count = Math.Min(length, sourceLine.Length);
                count = Math.Min(count, target.Length - byteOffset);
                if (count > 0)
                {
                    Array.Copy(sourceLine.LineData, 0, target.LineData, byteOffset, count);
                }
            }
        }

        public ColorLine this[string color]
        {
            get { return GetColorLineWithoutCopy(color); }
        }

        public List<ColorLine> LineData
        {
            get { return lineData; }
        }

        public ColorMap LineColorMap
        {
            get { return lineColorMap; }
            set { lineColorMap = value; }
        }

        public int LineLength
        {
            get { return lineLength; }
            set { lineLength = value; }
        }

        public long LineNumber
        {
            get { return lineNumber; }
            set { lineNumber = value; }
        }
    }
}
