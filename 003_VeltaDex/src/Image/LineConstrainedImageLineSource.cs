using System;

namespace VeltaDex.Image {
    /// <summary>
    /// Class that wraps another ImageLineSource and constrains it to
    /// only report certain lines.
    /// </summary>
    public class LineConstrainedImageLineSource : ImageLineSource {

        /// <summary>
        /// Source of image data.
        /// </summary>
        protected ImageLineSource lineSource;
        /// <summary>
        /// First line that can be read.
        /// </summary>
        protected long firstLine;
        /// <summary>
        /// Last line that can be read.
        /// </summary>
        protected long lastLine;
        /// <summary>
        /// Constrain length.
        /// </summary>
        protected int constrainLength;

        /// <summary>
        /// Make parameterless constructor private.
        /// </summary>
        private LineConstrainedImageLineSource() {}

        /// <summary>
        /// Construct with the inner ImageLineSource,
        /// the first line to be read and the last.
        /// </summary>
        /// <param name="source">ImageLineSource.</param>
        /// <param name="firstLine">First line that can be read.</param>
        /// <param name="lastLine">Last line that can be read.</param>
        public LineConstrainedImageLineSource(ImageLineSource source, long firstLine, long lastLine) {
            this.lineSource = source;
            this.firstLine = firstLine;
            this.lastLine = lastLine;
            // Reading starts at the first line of the range.
            this.lineIndex = firstLine;
            // The range is inclusive; lines 100 to 199 give a length of 100.
            this.constrainLength = (int)(lastLine + 1 - firstLine);
        }

        /// <summary>
        /// Open the inner line source and copy metadata.
        /// </summary>
        /// <returns>True if successful.</returns>
        public override bool Open() {
            bool ret = lineSource.Open();
            if (ret) {
                this.colorMap = lineSource.GetColorMap();
                this.fileName = lineSource.FileName;
                this.filePath = lineSource.FilePath;
                this.isMaskFile = lineSource.IsMaskFile;
                this.hDotsPerInch = lineSource.HorizontalDotsPerInch;
                this.vDotsPerInch = lineSource.VerticalDotsPerInch;
                this.hDots = lineSource.HorizontalDots;
                this.vDots = lineSource.VerticalDots;
                // The constrained source reports the inner source's full dimensions, not the
                // length of its range.
                this.hBytes = (int)(lineSource.LineLengthBytes);
            }
            return ret;
        }

        #region ILineStreamReader Members

        /// <summary>
        /// IDisposable pattern.
        /// </summary>
        public override void Dispose() {
            lineSource.Dispose();
        }

        /// <summary>
        /// Read a particular line.
        /// </summary>
        /// <param name="lineNumber">Line to be read.</param>
        /// <param name="imageLine">Output: image line.</param>
        /// <returns>True if successful.</returns>
        public override bool ReadLine(int lineNumber, out ImageLine imageLine) {
            // The line number is relative to the range; it wraps into the range, so with lines 100
            // to 199, line 150 reads source line 150.
            lineIndex = lineNumber + firstLine;
            while (lineIndex < firstLine) {
                lineIndex = lineIndex + constrainLength;
            }
            while (lineIndex > lastLine) {
                lineIndex = lineIndex - constrainLength;
            }
            bool result = lineSource.ReadLine(lineIndex, out imageLine);
            return result;
        }

        /// <summary>
        /// Read the next line.
        /// </summary>
        /// <param name="imageLine">Output: image line.</param>
        /// <returns>True if successful.</returns>
        public override bool ReadNextLine(out ImageLine imageLine) {
            // Sequential reads wrap at lastLine back to firstLine, so the range repeats without
            // end.
            while (lineIndex < firstLine) {
                lineIndex = lineIndex + constrainLength;
            }
            while (lineIndex > lastLine) {
                lineIndex = lineIndex - constrainLength;
            }
            bool result = lineSource.ReadLine(lineIndex, out imageLine);
            lineIndex++;
            return result;
        }

        #endregion
    }
}
