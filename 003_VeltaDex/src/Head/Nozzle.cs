namespace VeltaDex.Head
{
	/// <summary>
	/// Nozzle class stores the position, load order and firing shifts of a single head nozzle.
	/// </summary>
	public class Nozzle
	{
		public double XPhysical;
		public double YPhysical;

        /// <summary>
        /// The reverse fields hold the position used when printing runs the other way; they start
        /// at zero like the forward ones.
        /// </summary>
        public double XPhysicalReverse;
        public double YPhysicalReverse;

		public int XPixel;
		public int YPixel;

        public int XPixelReverse;
        public int YPixelReverse;

		// LoadSequence relative to physical order.
		public int LoadSequence;

		// Original number for reference
		public int NozzleNumber;

		// One for each phase, resolution + phase steps
		public int[] FiringShiftPhaseArray;

		/// <summary>
		/// Every shift starts at zero; shiftPhaseCount sets how many phases can be stored, for
		/// example 4 gives indices 0 to 3.
		/// </summary>
		public Nozzle(int shiftPhaseCount)
		{	
			XPhysical = 0.0;
			YPhysical = 0.0;

            XPhysicalReverse = 0.0;
            YPhysicalReverse = 0.0;
		
			XPixel = 0;
			YPixel = 0;

            XPixelReverse = 0;
            YPixelReverse = 0;
		
			LoadSequence = 0;
			NozzleNumber = 0;

			FiringShiftPhaseArray = new int[shiftPhaseCount];
		}

		/// <summary>
		/// Leaves room for one phase shift, so index 0 is the only valid phase.
		/// </summary>
		public Nozzle()
		{	
			XPhysical = 0.0;
			YPhysical = 0.0;

            XPhysicalReverse = 0.0;
            YPhysicalReverse = 0.0;
		
			XPixel = 0;
			YPixel = 0;

            XPixelReverse = 0;
            YPixelReverse = 0;
		
			LoadSequence = 0;
			NozzleNumber = 0;

			FiringShiftPhaseArray = new int[1];
		}


	}

}
