/*
 * Keeps cached image lines in the reverse of the order they are added, with the newest at index 0,
 * and maps window-relative line indexes onto that list through a fixed cache window.
 */
using System;
using VeltaDex.Global;

namespace VeltaDex.Image
{
    public class VerticalReverseImageCache : ImageCache
    {
        protected LongRange cacheWindow;

        public VerticalReverseImageCache(int numberOfImageLinesToCache, LongRange cacheWindow)
            : base(numberOfImageLinesToCache)
        {
            this.cacheWindow = cacheWindow;
        }
        public override void AddLine(ImageLine lineToAdd)
        {
            this.imageLineList.Insert(0, lineToAdd);
        }
        /// <summary>
        /// Drops numLines entries from the end, where the earliest-added lines sit, or clears the
        /// list if that many or fewer remain, then calls CacheLines(0). Nothing happens for a count
        /// of zero or less, or when there is no dataSrc.
        /// </summary>
        public override void RetireLines(int numLines)
        {
            if ((numLines > 0) && (null != dataSrc))
            {
                if (this.imageLineList.Count <= numLines)
                {
                    imageLineList.Clear();
                }
                else
                {
                    imageLineList.RemoveRange(this.imageLineList.Count - numLines, numLines);
                }
                CacheLines(0);
            }
        }

        public override ColorLine GetColorLine(int index, string color)
        {
            // Counts back from the end of the list: with 10 lines cached, Begin 2 and Height 5,
            // index 0 maps to entry 3. Outside the list or on a null entry, a blank line of
            // dataSrc.LineLengthBytes is returned.
            int indexToRetrieve = (int)(this.imageLineList.Count - this.cacheWindow.Begin - this.cacheWindow.Height + index);
            if ((indexToRetrieve >= 0) && (indexToRetrieve < this.imageLineList.Count)
                && (null != this.imageLineList[indexToRetrieve]))
            {
                return this.imageLineList[indexToRetrieve].GetColorLine(color);
            }
            return new ColorLine(color, this.dataSrc.LineLengthBytes);
        }

        public override ColorLine GetColorLineWithoutCopy(int index, string color)
        {
            int indexToRetrieve = (int)(this.imageLineList.Count - this.cacheWindow.Begin - this.cacheWindow.Height + index);
            if ((indexToRetrieve >= 0) && (indexToRetrieve < this.imageLineList.Count)
                && (null != this.imageLineList[indexToRetrieve]))
            {
                return this.imageLineList[indexToRetrieve].GetColorLineWithoutCopy(color);
            }
            return new ColorLine(color, this.dataSrc.LineLengthBytes);
        }
    }
}
