using System;
using System.Drawing;

namespace VeltaDex.Image
{
    /// <summary>
    /// Base of every source of image lines (files, stitchers, upscalers, wrappers). A source is
    /// opened once, then read line by line; lineIndex is the line the next ReadNextLine returns.
    /// </summary>
    public abstract class ImageLineSource : IDisposable
    {
        protected string fileName;
        protected string filePath;
        protected bool isMaskFile;
        protected bool opened;

        protected ColorMap colorMap;
        protected Bitmap preview;

        protected int bpp = 1;
        protected int hBytes;
        protected long hDots;
        protected long vDots;
        protected double hDotsPerInch;
        protected double vDotsPerInch;
        protected long lineIndex;
        protected ulong sourceSizeBytes;

        public abstract bool Open();

        public abstract void Dispose();

        public abstract bool ReadNextLine(out ImageLine imageLine);

        public abstract bool ReadLine(int lineNumber, out ImageLine imageLine);

        /// <summary>
        /// Sources that only know int line numbers read the line through the int overload.
        /// </summary>
        public virtual bool ReadLine(long lineNumber, out ImageLine imageLine)
        {
            return ReadLine((int)lineNumber, out imageLine);
        }

        /// <summary>
        /// Sets the line the next ReadNextLine returns.
        /// </summary>
        public virtual void AdvanceToLine(int lineNumber)
        {
            lineIndex = lineNumber;
        }

        public virtual ColorMap GetColorMap()
        {
            return colorMap;
        }

        /// <summary>
        /// Takes the size, resolution, depth, names and map of another (open) source, so a
        /// wrapper reports the same image as the source it wraps.
        /// </summary>
        protected void CopyMetadata(ImageLineSource source)
        {
            this.fileName = source.fileName;
            this.filePath = source.filePath;
            this.isMaskFile = source.isMaskFile;
            this.colorMap = source.GetColorMap();
            this.bpp = source.bpp;
            this.hBytes = source.hBytes;
            this.hDots = source.hDots;
            this.vDots = source.vDots;
            this.hDotsPerInch = source.hDotsPerInch;
            this.vDotsPerInch = source.vDotsPerInch;
            this.sourceSizeBytes = source.sourceSizeBytes;
        }

        /// <summary>
        /// The header text of the underlying file; empty for sources without one.
        /// </summary>
        public virtual string Header
        {
            get { return String.Empty; }
        }

        public string FileName
        {
            get { return fileName; }
        }

        public string FilePath
        {
            get { return filePath; }
        }

        public bool IsMaskFile
        {
            get { return isMaskFile; }
        }

        public int BitsPerPixel
        {
            get { return bpp; }
        }

        /// <summary>
        /// Bytes in one color plane of one line.
        /// </summary>
        public long LineLengthBytes
        {
            get { return hBytes; }
        }

        public long HorizontalDots
        {
            get { return hDots; }
        }

        public long VerticalDots
        {
            get { return vDots; }
        }

        public double HorizontalDotsPerInch
        {
            get { return hDotsPerInch; }
        }

        public double VerticalDotsPerInch
        {
            get { return vDotsPerInch; }
        }

        public ulong SourceSizeBytes
        {
            get { return sourceSizeBytes; }
        }
    }
}
