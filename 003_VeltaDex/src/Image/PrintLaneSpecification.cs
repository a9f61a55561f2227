using System;
using System.Collections.Generic;

namespace VeltaDex.Image {
    /// <summary>
    /// Informs the print estimator and printing system of exactly where to
    /// position the nozzle and flush the print volume count during printing
    /// using a multi-lane printing.
    /// 
    ///   - Vertical lane gaps are stored as inches but are converted to 
    ///     print line volumes on demand with the option to specify a dpi gap setting for 
    ///     analysis purposes.
    /// </summary>
    public class PrintLaneSpecification {
        /// <summary>
        /// The path to the image file for this lane.
        /// </summary>
        private string path;
        /// <summary>
        /// Left edge in inches of this page from the left edge of the paper.
        /// </summary>
        private double leftEdge;
        /// <summary>
        /// The gap in inches to the next drop start if other drops are to occupy
        /// this same lane
        /// </summary>
        private double hGap;
        /// <summary>
        /// The gap in inches between a page of this specification type and the
        /// next page that is being reused down the page.
        /// </summary>
        private double vGap;
        /// <summary>
        /// The vertical offset from the top of the page for this drop.
        /// </summary>
        private double vOffset;
        /// <summary>
        /// The horizontal dpi for this lane.
        /// </summary>
        private double hDpi;
        /// <summary>
        /// Vertical dpi for this lane.
        /// </summary>
        private double vDpi;
        /// <summary>
        /// The vertical copies to be made.
        /// </summary>
        private int vCopies;
        /// <summary>
        /// The horizontal copies in this lane.
        /// </summary>
        private int hCopies;
        /// <summary>
        /// Derived gap.
        /// </summary>
        private long vGapLines;

        /// <summary>
        /// Construct with the horizontal dpi of the output to be in inches.
        /// </summary>
        /// <param name="path">Path to the image file.</param>
        /// <param name="leftMediaEdge">Inches.</param>
        /// <param name="hGap">Inches.</param>
        /// <param name="vGap">Inches.</param>
        /// <param name="vOffset">Vertical offset from top of media - inches.</param>
        public PrintLaneSpecification(string path, double leftMediaEdge, int hCopies, double hGap, int vCopies, double vGap, double vOffset, double horizontalDPI) {
            this.path = path;
            this.leftEdge = leftMediaEdge;
            this.hCopies = hCopies;
            this.vCopies = vCopies;
            this.hGap = hGap;
            this.vGap = vGap;
            this.vOffset = vOffset;
            this.hDpi = horizontalDPI;
            // -1 marks the vertical dpi as unset; vGapLines stays 0 with this constructor.
            vDpi = -1.0;
        }

        public PrintLaneSpecification(string path, double leftMediaEdge, int hCopies, double hGap, int vCopies, double vGap, double vOffset, double horizontalDPI, double verticalDPI)
            : this(path, leftMediaEdge, hCopies, hGap, vCopies, vGap, vOffset, horizontalDPI) {
            vDpi = verticalDPI;
            // Example: a 0.5 inch gap at 600 dpi gives 300 lines, rounded to the nearest line by
            // Convert.
            vGapLines = Convert.ToInt64(vGap * vDpi);
            
        }

        /// <summary>
        /// Construct explicitly as a copy.
        /// </summary>
        /// <param name="copy">Copy of this PrintLaneSpecification object.</param>
        public PrintLaneSpecification(PrintLaneSpecification copy)
            : this(copy.Path, copy.LeftEdge, copy.HorizontalCopies, copy.HorizontalCopyGap, copy.VerticalCopies, copy.VerticalCopyGap, copy.VerticalOffset, copy.HorizontalDPI) {
            vDpi = copy.VerticalDPI;
            vGapLines = copy.VerticalGapLines;
        }

        /// <summary>
        /// Gets or sets the path to the image file for this print segment.
        /// </summary>
        public string Path {
            get { return path; }
            set { path = value; }
        }

        /// <summary>
        /// Gets or sets the left edge in inches of this page from the left edge of the paper.
        /// </summary>
        public double LeftEdge {
            get { return leftEdge; }
            set { leftEdge = value; }
        }

        /// <summary>
        /// Gets or sets the vertical offset from the top of the page for this drop
        /// </summary>
        public double VerticalOffset {
            get { return vOffset; }
            set { vOffset = value; }
        }

        public int VerticalCopies {
            get { return vCopies; }
            set { vCopies = value; }
        }

        public int HorizontalCopies {
            get { return hCopies; }
            set { hCopies = value; }
        }
    
        public double HorizontalCopyGap {
            get { return hGap; }
            set { hGap = value; }
        }

        public double VerticalCopyGap {
            get { return vGap; }
            set { vGap = value; }
        }

        public long VerticalGapLines {
            get { return vGapLines; }
            set { vGapLines = value; }
        }

        public double HorizontalDPI {
            get { return hDpi; }
            set { hDpi = value; }
        }

        public double VerticalDPI {
            get { return vDpi; }
            set { vDpi = value; }
        }
    }

    /// <summary>
    /// Class that compares PrintLaneSpecification objects. The
    /// comparison is done on the left edge of the drop.
    /// </summary>
    public class PrintLaneSpecificationComparer<T> : IComparer<T>
        where T : PrintLaneSpecification {

        /// <summary>
        /// Direction (ascending / descending) to sort.
        /// </summary>
        private SortDirection sortDirection;

        /// <summary>
        /// Construct a PrintLaneSpecificationComparer with
        /// SortDirection.Ascending as the default direction.
        /// </summary>
        public PrintLaneSpecificationComparer() {}

        /// <summary>
        /// Construct a PrintLaneSpecificationComparer with
        /// a SortDirection value.
        /// </summary>
        /// <param name="direction">SortDirection.</param>
        public PrintLaneSpecificationComparer(SortDirection direction) {
            sortDirection = direction;
        }

        #region IComparer<PrintLaneSpecification> Members

        /// <summary>
        /// PrintLaneSpecification comparison.
        /// </summary>
        /// <param name="x">First PrintLaneSpecification.</param>
        /// <param name="y">Second PrintLaneSpecification.</param>
        /// <returns>Comparison Result.</returns>
        public int Compare(T x, T y) {
            // Descending swaps the operands instead of negating the result.
            if (sortDirection == SortDirection.Ascending)
                return x.LeftEdge.CompareTo(y.LeftEdge);
            else
                return y.LeftEdge.CompareTo(x.LeftEdge);
        }

        #endregion
    }
}
