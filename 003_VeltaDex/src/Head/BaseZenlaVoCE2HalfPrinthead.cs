namespace VeltaDex.Head
{
    /// <summary>
    /// Half-width ZenlaVo CE2 head with 318 nozzles at 1/150 inch pitch. It leaves the swath header
    /// empty.
    /// </summary>
    public abstract class BaseZenlaVoCE2HalfPrinthead:BasePrinthead
    {
        public BaseZenlaVoCE2HalfPrinthead(int address, string name, string color, DatumLocation headDatum, double angle)
            : this(address, name, color, headDatum, angle, 1) { }

        public BaseZenlaVoCE2HalfPrinthead(int address, string name, string color, DatumLocation headDatum, double angle, int bpp)
            : base(address, name, color, headDatum, angle, bpp)
        {
            this.nozzleCount = 318;
            this.nozzlePitch = 1/150.0;
        }

        /// <summary>
        /// This head contributes no header bytes to the swath.
        /// </summary>
        protected override void BuildSwathHeader()
        {
        }
    }
}
