using System;
using System.Collections.Generic;

namespace VeltaDex.Image
{
    /// <summary>
    /// A window of lines read ahead from a line source. Index 0 is the oldest line kept; lines are
    /// retired from the front and the window is refilled from the source up to its size.
    /// </summary>
    public class ImageCache
    {
        protected List<ImageLine> imageLineList;
        protected ImageLineSource dataSrc;
        protected int cacheSize;

        public ImageCache(int numberOfImageLinesToCache)
        {
            this.cacheSize = numberOfImageLinesToCache;
            this.imageLineList = new List<ImageLine>();
        }

        /// <summary>
        /// Opens the source (an open source stays as it is) and reads from it from now on.
        /// </summary>
        public void SetDataSource(ImageLineSource source)
        {
            dataSrc = source;
            if (dataSrc != null)
            {
                dataSrc.Open();
            }
        }

        /// <summary>
        /// Closes the source.
        /// </summary>
        public void ClearDataSource()
        {
            if (dataSrc != null)
            {
                dataSrc.Dispose();
            }
        }

        /// <summary>
        /// Forgets the source, so no more lines are read.
        /// </summary>
        public void RemoveDataSource()
        {
            dataSrc = null;
        }

        public void ClearCache()
        {
            imageLineList.Clear();
        }

        /// <summary>
        /// Adds blankLines blank lines, then reads source lines until the cache holds its size or
        /// the source ends.
        /// </summary>
        public void CacheLines(int blankLines)
        {
            if (dataSrc == null)
            {
                return;
            }
            for (int i = 0; i < blankLines; i++)
            {
                ImageLine blank = new ImageLine(dataSrc.GetColorMap());
                blank.ResizeLine((int)dataSrc.LineLengthBytes);
                blank.LineNumber = -1;
                AddLine(blank);
            }
            ImageLine line;
            while ((imageLineList.Count < cacheSize) && dataSrc.ReadNextLine(out line))
            {
                AddLine(line);
            }
        }

        public virtual void AddLine(ImageLine lineToAdd)
        {
            imageLineList.Add(lineToAdd);
        }

        /// <summary>
        /// Drops the numLines oldest lines and refills the cache from the source.
        /// </summary>
        public virtual void RetireLines(int numLines)
        {
            if ((numLines > 0) && (null != dataSrc))
            {
                if (imageLineList.Count <= numLines)
                {
                    imageLineList.Clear();
                }
                else
                {
                    imageLineList.RemoveRange(0, numLines);
                }
                CacheLines(0);
            }
        }

        /// <summary>
        /// A copy of the color line at position index; a blank line of the source line length when
        /// the position is not cached.
        /// </summary>
        public virtual ColorLine GetColorLine(int index, string color)
        {
            if ((index >= 0) && (index < imageLineList.Count) && (null != imageLineList[index]))
            {
                return imageLineList[index].GetColorLine(color);
            }
            return new ColorLine(color, dataSrc.LineLengthBytes);
        }

        /// <summary>
        /// As GetColorLine, but the cached line itself.
        /// </summary>
        public virtual ColorLine GetColorLineWithoutCopy(int index, string color)
        {
            if ((index >= 0) && (index < imageLineList.Count) && (null != imageLineList[index]))
            {
                return imageLineList[index].GetColorLineWithoutCopy(color);
            }
            return new ColorLine(color, dataSrc.LineLengthBytes);
        }

        public int LinesInCache
        {
            get { return imageLineList.Count; }
        }

        public ColorMap SourceColorMap
        {
            get { return dataSrc.GetColorMap(); }
        }

        public long SourceLineLengthBytes
        {
            get { return dataSrc.LineLengthBytes; }
        }
    }
}
