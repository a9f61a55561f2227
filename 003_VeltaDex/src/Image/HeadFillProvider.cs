/*
 * Supplies ink lines and mask lines to heads through IHeadFillSource. Ink always comes from an
 * ImageCache; the mask comes from either a second ImageCache or an ImageLineSource, depending on
 * the constructor used. Either method returns null when it has no line to give, and
 * FillFromImageCache treats a null ink line as fully masked.
 */
namespace VeltaDex.Image
{
    #region HeadFillProvider
    // HeadFillProvider
    // Provides line data to a head burner.
    public class HeadFillProvider : IHeadFillSource
    {
        // Construct Provider with an ink cache and a mask cache
        public HeadFillProvider(ImageCache source)
        {
            this.source = source;
        }

        public HeadFillProvider(ImageCache source, ImageCache mask)
        {
            this.source = source;
            this.maskCache = mask;
        }

        // This is for the line position
        public HeadFillProvider(ImageCache source, ImageCache mask, int maskLineIndex)
            : this(source, mask)
        {
            this.maskLineIndex = maskLineIndex;
        }

        // Construct Provider with an ink cache and a maskline source
        // such as an MBITImage (3bpp unpacked)
        public HeadFillProvider(ImageCache source, ImageLineSource mask)
        {
            this.source = source;
            this.maskLineSource = mask;
        }

        public HeadFillProvider(ImageCache source, ImageLineSource mask, int maskLineIndex)
            : this(source, mask)
        {
            this.maskLineIndex = maskLineIndex;
        }

        #region IHeadFillSource Members
        public virtual ColorLine GetColorLine(int index, string color)
        {
            // The cached line is wrapped in a new ColorLine, which is the object
            // FillFromImageCache later masks with MaskWith.
            if (source != null) return new ColorLine(source.GetColorLine(index, color));
            return null;
        }

        public virtual ColorLine GetMaskColorLine(int index, string color)
        {
            // A mask cache takes priority over a line source; with neither, or when ReadLine
            // fails, the result is null.
            if (maskCache != null)
            {
                return maskCache.GetColorLine(index, color);
            }
            if (maskLineSource != null)
            {
                ImageLine line;

                if (maskLineSource.ReadLine(index, out line))
                {
                    // The indexer picks the requested ink color's line out of the full image line.
                    return line[color];
                }
            }
            return null;
        }

        #endregion

        protected ImageCache source;
        protected ImageCache maskCache;
        protected ImageLineSource maskLineSource;

        #region WaveMask parameter for stitching

        public StitchWaveMask WaveMask
        {
            get { return waveMask; }
            set { waveMask = value; }
        }

        /// <summary>
        /// This is only stored and exposed here; constructors that do not take it leave it at 0.
        /// </summary>
        protected int maskLineIndex;
        public int MaskLineIndex
        {
            get { return maskLineIndex; }
        }

        protected StitchWaveMask waveMask;

        #endregion
    }
    #endregion

}
