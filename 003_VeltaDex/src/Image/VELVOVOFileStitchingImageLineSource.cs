using System;
using System.IO;
using System.Collections.Generic;

namespace VeltaDex.Image {

    /// <summary>
    /// Class that stitches together multiple VELVOVO format image files into a single
    /// image file. VELVOVO image files contain no dithering, and no other image
    /// pre-processing. This class provides a stitch-on-the-fly ImageLineSource
    /// for sending to a print head.
    /// </summary>
    public class VELVOVOFileStitchingImageLineSource : ImageLineSource {
        /// <summary>
        /// List of VELVOVOFile source info
        /// </summary>
        private List<StitchingSourceInfo> sourceInfo;
        /// <summary>
        /// Information about the individual images being stitched together
        /// </summary>
        private List<SingleSourceInfo> individualImages;
        /// <summary>
        /// Dictionary mapping path to the ImageLineSource
        /// </summary>
        private Dictionary<string, ImageLineSource> sources;

        private double hDPI;

        #region Constructors

        /// <summary>
        /// Construct with a single source file.
        /// </summary>
        /// <param name="source">The single file to be stitched.</param>
        /// <param name="hDPI">The desired horizontal dpi of the output.</param>
        public VELVOVOFileStitchingImageLineSource(StitchingSourceInfo source, double hDPI)
            : this(source, hDPI, 1) {}

        /// <summary>
        /// Construct with a single source file.
        /// </summary>
        /// <param name="source">The single file to be stitched.</param>
        /// <param name="hDPI">The desired horizontal dpi of the output.</param>
        /// <param name="bpp">The number of bits per pixel.</param>
        public VELVOVOFileStitchingImageLineSource(StitchingSourceInfo source, double hDPI, int bpp) {
            // initialize the list of sources
            this.sourceInfo = new List<StitchingSourceInfo>();
            // The single source is the only element, so it is also the element whose
            // VerticalGapDPI scales every vertical gap in Open.
            sourceInfo.Add(source);
            // initialize the source dictionary
            this.sources = new Dictionary<string, ImageLineSource>();
            // initialize the individualImages list
            this.individualImages = new List<SingleSourceInfo>();
            // set the stitch line dpi
            this.hDPI = hDPI;
            // Both fields hold the same value; hDPI is the one used to convert inch edges and gaps
            // into pixel offsets.
            this.hDotsPerInch = hDPI;
            // store the bpp
            this.bpp = bpp;
        }

        /// <summary>
        /// Construct with a list of source files.
        /// </summary>
        /// <param name="sourceList">List of file sources to be stitched.</param>
        /// <param name="hDPI">The desired horizontal (stitch line) dpi of the output.</param>
        public VELVOVOFileStitchingImageLineSource(IEnumerable<StitchingSourceInfo> sourceList, double hDPI)
            : this(sourceList, hDPI, 1) {}

        /// <summary>
        /// Construct with a list of source files.
        /// </summary>
        /// <param name="sourceList">List of file sources to be stitched.</param>
        /// <param name="hDPI">The desired horizontal (stitch line) dpi of the output.</param>
        /// <param name="bpp">The number of bits per pixel.</param>
        public VELVOVOFileStitchingImageLineSource(IEnumerable<StitchingSourceInfo> sourceList, double hDPI, int bpp) {
            // initialize the source list
            this.sourceInfo = new List<StitchingSourceInfo>(sourceList);
            // initialize the source dictionary
            this.sources = new Dictionary<string, ImageLineSource>();
            // initialize the individualImages list
            this.individualImages = new List<SingleSourceInfo>();
            // set the stitch line dpi
            this.hDPI = hDPI;
            this.hDotsPerInch = hDPI;
            // store the bpp
            this.bpp = bpp;
        }

        #endregion
        #region ImageLineSource Overrides
        ///<summary>
        ///IDisposable pattern.
        ///</summary>
        public override void Dispose() {
            // Every source in the dictionary is disposed, including sources handed in through
            // StitchingSourceInfo.ImageSource, so this object takes ownership of them.
            foreach (ImageLineSource source in sources.Values)
                source.Dispose();
            sources.Clear();
            // Clearing sourceInfo leaves individualImages populated, so the object should not be
            // reopened after Dispose.
            sourceInfo.Clear();
        }

        /// <summary>
        /// Open the file of stitched file sources.
        /// </summary>
        /// <returns>True if successful.</returns>
        public override bool Open() {
            // determine pixels per byte
            int pixelsPerByte = 8 / bpp;
            // check if already open
            if (opened)
                return true;
            // initialize the ImageLineSources, which in this case,
            // are VELVOVOFileImageLineSource objects or supplied sources
            InitSources();
            // number of horizontal copy entries added to individualImages so far
            int imageOffset = 0;
            // setup the information of each image
            for (int i = 0; i < sourceInfo.Count; i++) {
                // individual image horizontal gap copy index
                int hCopyIndex;
                SingleSourceInfo copy;
                // get the image width
                long imageWidth = sources[sourceInfo[i].ImagePath].HorizontalDots * bpp;
                double imageVDPI = sources[sourceInfo[i].ImagePath].VerticalDotsPerInch;
                SingleSourceInfo source = new SingleSourceInfo();
                source.ImagePath = sourceInfo[i].ImagePath;
                // Example: a left edge of 0.5 inch at 300 dpi and 2 bpp gives 300 bits.
                source.LeftPixelEdge = (int)(sourceInfo[i].LeftEdge * hDPI * bpp);
                // The byte edge rounds up so the image starts on a whole byte; 300 bits become
                // byte 38, not 37.5.
                source.LeftByteEdge = source.LeftPixelEdge / 8;
                if (source.LeftPixelEdge % 8 != 0)
                    source.LeftByteEdge++;
                // scale source offset by vertical resolution
                source.StartingSourceLine = (long)(sourceInfo[i].VerticalImageOffset * imageVDPI);
                source.SourceLine = source.StartingSourceLine;
                // scale vertical gap by dpi of vertical gap properties in first specification element
                source.VerticalGapLines = (long)(sourceInfo[i].VerticalCopyGap * sourceInfo[0].VerticalGapDPI);
                source.VerticalGapLineCounter = source.VerticalGapLines;
                source.VerticalCopies = sourceInfo[i].VerticalCopies;
                // check that the starting offset is within the image
                if (source.SourceLine > sources[sourceInfo[i].ImagePath].VerticalDots) {
                    throw new IndexOutOfRangeException(String.Format("Offset for image {0} is beyond the end of the file.", sources[sourceInfo[i].ImagePath].FileName));
                }
                // add the info to the individualImages list
                individualImages.Add(source);
                // check for any horizontal copies that need to be replicated
                if (sourceInfo[i].HorizontalCopies > 0) {
                    // Each copy is placed to the right of the previous entry, read back from
                    // individualImages, so copies chain left to right.
                    for (hCopyIndex = 0; hCopyIndex < sourceInfo[i].HorizontalCopies; hCopyIndex++) {
                        // get a copy of the source info
                        copy = source.GetCopy();
                        // calculate left pixel edge
                        copy.LeftPixelEdge =
                            (individualImages[i + imageOffset + hCopyIndex].LeftByteEdge * 8)
                            // use image width from this loop's source info
                            + imageWidth
                            // spacing band
                            + (int)(sourceInfo[i].HorizontalCopyGap * hDPI * bpp);
                        copy.LeftByteEdge = copy.LeftPixelEdge / 8;
                        if (copy.LeftPixelEdge % 8 != 0)
                            copy.LeftByteEdge++;
                        // add to the list
                        individualImages.Add(copy);
                    }
                    // skip over individualImage created above
                    imageOffset = imageOffset + sourceInfo[i].HorizontalCopies;
                }
            }
            // calculate the horizontal and vertical dots of the aggregate image
            CalculateOutputHDots();
            // Vertical dots must be known before reading, because ReadNextLine uses vDots to
            // decide when the stitched stream ends.
            CalculateOutputVDots();
            opened = true;
            return true;
        }

        /// <summary>
        /// Calculate the horizontal dots of the image from the left
        /// image and the right image, stitching at the specified pixel.
        /// </summary>
        private void CalculateOutputHDots() {
            int i;
            long maxRightEdge = 0;
            for (i = 0; i < individualImages.Count; i++) {
                long currentRightEdge;
                // The right edge uses the rounded-up byte edge, so the padding bits before each
                // image are counted in the total width.
                currentRightEdge = sources[individualImages[i].ImagePath].HorizontalDots * bpp + individualImages[i].LeftByteEdge * 8;
                if (maxRightEdge < currentRightEdge) maxRightEdge = currentRightEdge;
            }
            // convert the number of pixels to bytes
            hBytes = (int)(maxRightEdge / 8);
            // A partial trailing byte still needs a whole byte in the output line.
            if (maxRightEdge % 8 != 0)
                hBytes++;
            // hDots is the width in dots; dividing by bpp undoes the bit scaling applied to every
            // edge.
            hDots = maxRightEdge / bpp;
        }

        /// <summary>
        /// Calculate the output vertical dots of all the source images
        /// </summary>
        private void CalculateOutputVDots() {
            long maxVertical = 0;
            long vDotsCurrent;
            long vGapCurrent;
            long imageVDotsCurrent;
            foreach (StitchingSourceInfo source in sourceInfo) {
                imageVDotsCurrent = sources[source.ImagePath].VerticalDots;
                double imageVDPI = sources[source.ImagePath].VerticalDotsPerInch;
                // scale vertical gap by dpi of vertical gap properties of this stitching source info element
                vGapCurrent = (long)(source.VerticalCopyGap * source.VerticalGapDPI * source.VerticalCopies);
                // calculate total vertical dots for this source
                vDotsCurrent = imageVDotsCurrent * (source.VerticalCopies + 1) + vGapCurrent;
                if (maxVertical < vDotsCurrent)
                    maxVertical = vDotsCurrent;
            }
            // The tallest stack sets the output height; shorter images keep supplying blank or
            // failed reads until it ends.
            vDots = maxVertical;
        }

        /// <summary>
        /// Initialize the VELVOVOFileImageLineSource objects
        /// </summary>
        private void InitSources() {
            // sort by left edge
            sourceInfo.Sort(new StitchingSourceInfoComparer(StitchingSortDirection.Ascending));
            // Sorting first makes individualImages follow left-edge order, which the horizontal
            // copy placement relies on.
            foreach (StitchingSourceInfo info in sourceInfo) {
                // check for dictionary key
                if (!sources.ContainsKey(info.ImagePath)) {
                    // The file must exist even when a ready ImageSource is supplied, because the
                    // path is also the dictionary key.
                    if (File.Exists(info.ImagePath)) {
                        if (info.ImageSource == null)
                            sources.Add(info.ImagePath, new VELVOVOFileImageLineSource(info.ImageFile, false));
                        else
                            sources.Add(info.ImagePath, info.ImageSource);
                    }
                    else
                        throw new FileNotFoundException("Image not found.", info.ImagePath);
                }
            }
            // Sources sharing a path are opened once, since the dictionary holds one source per
            // path.
            foreach (ImageLineSource source in sources.Values) {
                if (!source.Open())
                    throw new ApplicationException(String.Format("There was an error opening an image: {0}", source.FileName));
                // The first opened source sets the color map and every later one must match it,
                // because one stitched line carries a single map.
                if (colorMap == null)
                    colorMap = new ColorMap(source.GetColorMap());
                else if (colorMap != source.GetColorMap())
                    throw new ApplicationException("Color maps must match in a print.");
            }
        }

        public override bool ReadLine(int lineNumber, out ImageLine imageLine) {
            throw new Exception("The method or operation is not implemented.");
        }


        /// <summary>
        /// Read the next line of the stitched image.
        /// </summary>
        /// <param name="imageLine">The output scan line.</param>
        /// <returns>True if successful.</returns>
        public override bool ReadNextLine(out ImageLine imageLine) {
            // Each entry reads its own current source line, and the results are stitched side by
            // side into one output line.
            bool keepReading = true;
            List<ImageLine> lines = new List<ImageLine>();
            ImageLineSource source;
            // number of individual images that are done being copied
            int zeroVDotsRemaining = 0;
            ImageLine currentLine;

            for (int i = 0; i < individualImages.Count; i++) {
                SingleSourceInfo ssi = individualImages[i];
                source = sources[ssi.ImagePath];
                // try to read the next line
                keepReading = source.ReadLine(ssi.SourceLine, out currentLine);
                // if the end of the image is reached,
                if (keepReading == false) {
                    // check if we are out of vertical copies to make
                    if (ssi.VerticalCopies <= 0) {
                        // this means that an individual image is done being copied
                        zeroVDotsRemaining++;
                    }
                    else {
                        // need to start again from the first line
                        if (ssi.VerticalGapLineCounter <= 0) {
                            // reset the variables
                            ssi.VerticalGapLineCounter = ssi.VerticalGapLines;
                            // Restarting at the starting line rather than line 0 keeps the
                            // vertical offset on every copy.
                            ssi.SourceLine = ssi.StartingSourceLine;
                            ssi.VerticalCopies--;
                            // try again
                            source.ReadLine(ssi.SourceLine, out currentLine);
                            // The reread line is taken as the first line of the new copy, so the
                            // next read continues from the line after it.
                            ++ssi.SourceLine;
                        }
                        else {
                            // While gap lines remain, the failed read is still added, which
                            // produces the blank band between vertical copies.
                            ssi.VerticalGapLineCounter--;
                        }
                    }
                }
                else
                    ++ssi.SourceLine;
                // store the updated info
                individualImages[i] = ssi;
                // add the line
                lines.Add(currentLine);
            }
            // perform the stitching
            imageLine = StitchLines(lines);
            // The line is stitched and returned even when lineIndex has reached vDots; only the
            // return value marks the end.
            if (lineIndex >= vDots) {
                keepReading = false;
            }
            else {
                keepReading = true;
                ++lineIndex;
            }
            return keepReading;
        }

        /// <summary>
        /// Stitch a list of ImageLine objects together into a
        /// continuous horizontal ImageLine.
        /// </summary>
        /// <param name="lines">The lines of the individual images.</param>
        /// <returns>The stitched line.</returns>
        private ImageLine StitchLines(List<ImageLine> lines) {
            int i;
            ImageLine stitchedImage = new ImageLine(colorMap);
            // The line is sized to the full stitched width first so every InsertLine lands inside
            // it.
            stitchedImage.ResizeLine(hBytes);
            for (i = 0; i < lines.Count; i++) {
                SingleSourceInfo single = individualImages[i];
                // Entries are matched to lines by position, so lines must be in individualImages
                // order.
                stitchedImage.InsertLine(lines[i], (int)(single.LeftByteEdge), lines[i].LineLength);
            }
            // set the index
            stitchedImage.LineNumber = lineIndex;
            return stitchedImage;
        }

        #endregion

        #region Protected Structs
        /// <summary>
        /// Stores information about a single stitched image
        /// </summary>
        protected struct SingleSourceInfo {
            /// <summary>
            /// Path to the VELVOVO image file
            /// </summary>
            public string ImagePath;
            /// <summary>
            /// The actual object, if it was previously cached.
            /// </summary>
            public VELVOVOFile3 ImageFile;
            /// <summary>
            /// The ImageLineSource object being stitched
            /// </summary>
            public ImageLineSource ImageSource;
            /// <summary>
            /// The source line in the image where this image source
            /// starts reading.
            /// </summary>
            public long StartingSourceLine;
            /// <summary>
            /// The current source line
            /// </summary>
            public long SourceLine;
            /// <summary>
            /// The left edge pixel (offset)
            /// </summary>
            public long LeftPixelEdge;
            /// <summary>
            /// The left edge pixel (offset) byte
            /// </summary>
            public long LeftByteEdge;
            /// <summary>
            /// Vertical gap in lines
            /// </summary>
            public long VerticalGapLines;
            /// <summary>
            /// Line counter for the remaining vertical gap lines
            /// </summary>
            public long VerticalGapLineCounter;
            /// <summary>
            /// The number of vertical copies to make. The vertical
            /// copies must continue to be made until the first image
            /// is complete.
            /// </summary>
            public int VerticalCopies;

            /// <summary>
            /// SingleSourceInfo is a struct, so ReadNextLine must write the updated value back into
            /// the list; this copy shares the reference fields.
            /// </summary>
            public SingleSourceInfo GetCopy() {
                SingleSourceInfo ssi = new SingleSourceInfo();
                ssi.ImagePath = this.ImagePath;
                ssi.ImageFile = this.ImageFile;
                ssi.ImageSource = this.ImageSource;
                ssi.StartingSourceLine = this.StartingSourceLine;
                ssi.SourceLine = this.SourceLine;
                ssi.LeftPixelEdge = this.LeftPixelEdge;
                ssi.LeftByteEdge = this.LeftByteEdge;
                ssi.VerticalGapLines = this.VerticalGapLines;
                ssi.VerticalGapLineCounter = this.VerticalGapLineCounter;
                ssi.VerticalCopies = this.VerticalCopies;
                return ssi;
            }
        }
        #endregion
    }

}
