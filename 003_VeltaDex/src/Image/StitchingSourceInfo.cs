namespace VeltaDex.Image
{
    /// <summary>
    /// Placement of one source image for VELVOVOFileStitchingImageLineSource: edges, gaps and
    /// offsets are in inches, copy counts are extra copies beyond the first. The source is
    /// ImageSource when given, else a line source over ImageFile; ImagePath names it either way.
    /// </summary>
    public struct StitchingSourceInfo
    {
        public string ImagePath;
        public VELVOVOFile3 ImageFile;
        public ImageLineSource ImageSource;
        public double LeftEdge;
        public double HorizontalCopyGap;
        public double VerticalCopyGap;
        public double VerticalImageOffset;
        public double VerticalGapDPI;
        public int HorizontalCopies;
        public int VerticalCopies;
    }

    /// <summary>
    /// Order of stitching sources by left edge.
    /// </summary>
    public enum StitchingSortDirection
    {
        Ascending,
        Descending
    }

    /// <summary>
    /// Order of print lanes by left edge.
    /// </summary>
    public enum SortDirection
    {
        Ascending,
        Descending
    }
}
