namespace VeltaDex.Image {
    /// <summary>
    /// Class that wraps another ImageLineSource and makes
    /// a reversed version of it.
    /// </summary>
    public class ReversedImageLineSource : ImageLineSource {
        /// <summary>
        /// The image line source being reversed.
        /// </summary>
        protected ImageLineSource lineSource;

        /// <summary>
        /// Construct from another ImageLineSource.
        /// </summary>
        /// <param name="source">Open ImageLineSource object.</param>
        public ReversedImageLineSource(ImageLineSource source) {
            this.lineSource = source;
        }

        /// <summary>
        /// Closes the inner source.
        /// </summary>
        public override void Dispose() {
            if (lineSource != null)
                lineSource.Dispose();
            opened = false;
        }

        /// <summary>
        /// Open the inner source and copy metadata.
        /// </summary>
        /// <returns>True if successful.</returns>
        public override bool Open() {
            if (opened) return true;
            if (lineSource.Open()) {
                CopyMetadata(lineSource);
                // Reading starts at the last source line so the first line served is the bottom of
                // the image.
                lineIndex = vDots-1;
                opened = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Read the next line in reverse.
        /// </summary>
        /// <param name="imageLine">Output: image line.</param>
        /// <returns>True if successful.</returns>
        public override bool ReadNextLine(out ImageLine imageLine) {
            // Once lineIndex passes below 0, every later read returns false with a null line.
            if (lineIndex >= 0 && lineSource.ReadLine(lineIndex, out imageLine)) {
                // flip the line number
                imageLine.LineNumber = vDots - 1 - lineIndex;
                lineIndex--;
                return true;
            } else {
                imageLine = null;
                return false;
            }
        }

        /// <summary>
        /// Read a particular line.
        /// </summary>
        /// <param name="lineNumber">Line number (flipped around) to be read.</param>
        /// <param name="imageLine">out imageLine.</param>
        /// <returns>True if successful.</returns>
        public override bool ReadLine(int lineNumber, out ImageLine imageLine) {
            // set the skip index to be read later
            lineIndex = vDots - 1 - lineNumber;
            // read the line
            return ReadNextLine(out imageLine);
        }
    }
}
