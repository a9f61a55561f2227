namespace VeltaDex.Head
{
    /// <summary>
    /// Position of a head's datum (nozzle 0) on the carriage, in inches, for forward and reverse
    /// passes. A value type: a copy can be changed without changing the head's datum.
    /// </summary>
    public struct DatumLocation
    {
        public double XForward;
        public double YForward;
        public double XReverse;
        public double YReverse;
    }
}
