namespace VeltaDex.Image {
	using System;

	/// <summary>
	/// Represents a color mask used to control stitch dot drop-out.
	/// </summary>
	public class StitchWaveMask {
		/// <summary>
		/// The color masks.  Basically 2-D arrays of bits, organized by rows
		/// </summary>
		private ColorLine[] waveMask;

        private MaskType maskType;
		/// <summary>
		/// The idea is to fanagle the sine wave path to allow faster x pixels/second
		/// without increasing head velocity.  To do that, we need to allow the sine wave
		/// path to bounce off of the last (or first) nozzle that fires.  We do it by
		/// making the sine wave mask path a bit longer.
		/// 
		/// The table is indexed by x coord (column) and gives the nozzle number for the
		/// start of the mask.
		/// </summary>
		private int[] topActiveNozzleTable;

		/// <summary>
		/// The wave's length in dots.
		/// </summary>
		private int waveLength;
		/// <summary>
		/// The wave's height in nozzles.
		/// </summary>
		private int waveHeight;
		/// <summary>
		/// The number of nozzles of the head outside the wave.
		/// </summary>
		private int activeHeadHeight;
		/// <summary>
		/// The number of nozzles per head.
		/// </summary>
		private int nozzleCount;
		/// <summary>
		/// The number of pixels represented per byte.
		/// </summary>
		private int pixelsPerByte;
		/// <summary>
		/// Look-up table to speed pixel access, based on the bit depth.
		/// </summary>
		private byte[] pixels;

		/// <summary>
		/// Creates a new, empty StitchWaveMask.
		/// </summary>
		private StitchWaveMask() { }

	    /// <summary>
	    /// The match ignores case; unknown names fall back to None.
	    /// </summary>
	    public static MaskType GetMaskTypeFromString(string type)
	    {
	        if (String.Compare(type, "None", true) == 0)
	        {
	            return MaskType.None;
	        }
	        if (String.Compare(type, "Sine", true) == 0)
	        {
	            return MaskType.SineWave;

	        }
	        else if (String.Compare(type, "Sawtooth", true) == 0)
	        {
	            return MaskType.Sawtooth;
	        }
	        else if (String.Compare(type, "Random", true) == 0)
	        {
	            return MaskType.Random;

	        }
	        else if (String.Compare(type, "PerturbedSine", true) == 0)
	        {
	            return MaskType.PerturbedSineWave;
	        }
            else if (String.Compare(type, "Ramp", true) == 0)
            {
                return MaskType.Ramp;
            }

            return MaskType.None;
	    }

        public enum MaskType
        {
            None = 0,
            SineWave,
            Sawtooth,
            Random,
            PerturbedSineWave,
            Ramp,            
        }

        /// <summary>
        /// creates a "blank" wavemask
        /// </summary>
        /// <param name="nozzleCount"></param>
        /// <param name="bpp"></param>
        /// <returns></returns>
        public static StitchWaveMask GetWaveMask(int nozzleCount, int bpp)
        {
            return GetWaveMask(nozzleCount, bpp, MaskType.None, 0, 0);
        }

		/// <summary>
		/// Builds a mask of one line per nozzle. Only bpp values of 1, 2, 4 or 8 fill the pixel
		/// table; any other value leaves it null.
		/// </summary>
		public static StitchWaveMask GetWaveMask(int nozzleCount, int bpp, MaskType type, int height, int length) {

            StitchWaveMask mask = new StitchWaveMask();
			mask.nozzleCount = nozzleCount;
			mask.pixelsPerByte = 8 / bpp;
			switch(mask.pixelsPerByte) {
				case 1:
					// Each entry holds the bits of one pixel within a byte, left pixel first; 4
					// pixels per byte at 2 bpp gives 192, 48, 12, 3.
					mask.pixels = new byte[] { 255 };
					break;
				case 2:
					mask.pixels = new byte[] { 0xF0, 0x0F };
					break;
				case 4:
					mask.pixels = new byte[] { 192, 48, 12, 3 };
					break;
				case 8:
					mask.pixels = new byte[] { 128, 64, 32, 16, 8, 4, 2, 1 };
					break;
			}

			mask.waveMask = new ColorLine[nozzleCount];
			mask.SetWaveMask(type, height, length);

			return mask;
		}

		/// <summary>
		/// Gets the wave's height in nozzles.
		/// </summary>
		public int WaveHeight { get { return waveHeight; } }

		/// <summary>
		/// Gets the wave length in dots.
		/// </summary>
		public int WaveLength { get { return waveLength; } }

		/// <summary>
		/// Gets the wave mask lines.
		/// </summary>
		public ColorLine[] WaveMasks { get { return waveMask; } }

	    /// <summary>
	    /// get the height of the "active" part of the head.
	    /// </summary>
	    public int ActiveHeadHeight
	    {
	        get
	        {
	            return activeHeadHeight;

	        }
	    }

	    public MaskType Type { get { return maskType; } }
		/// <summary>
		/// Sets the wave mask type.
		/// </summary>
        public void SetWaveMask(MaskType type, int height, int length)
	    {
		    // round the wave length up to the next pixelsPerByte boundary.
		    waveLength = length;
            if (waveLength % pixelsPerByte != 0)
	        {
	            // Rounds the length up to whole bytes: 10 dots at 4 per byte become 12.
	            waveLength += pixelsPerByte - (waveLength%pixelsPerByte);
	        }
		    topActiveNozzleTable = new int[waveLength];

		    waveHeight = height;
            // Nozzles outside the wave band fire in every column; for 128 nozzles and a wave
            // height of 16 that is 112 nozzles.
            activeHeadHeight = nozzleCount - waveHeight;

		    switch (type) {
                case MaskType.Ramp :
                    maskType = MaskType.Ramp;
                    CreateRampMaskLines();
                    break;
                case MaskType.None:
			        maskType = MaskType.None;
			        // None returns before any mask lines are built, so every mask entry stays
			        // null.
			        return;
			    case MaskType.SineWave :
			        maskType = MaskType.SineWave;
			        InitTopActiveNozzleTableSineWave();
			        break;
                case MaskType.Sawtooth :
			        maskType = MaskType.Sawtooth;
			        InitTopActiveNozzleTableSawtooth();
			        break;
                case MaskType.Random :
			        maskType = MaskType.Random;
			        InitTopActiveNozzleTableRandom();
			        break;
                case MaskType.PerturbedSineWave :
			        maskType = MaskType.PerturbedSineWave;
			        InitTopActiveNozzleTablePerturbedSine();
			        break;
		    }
            // the above will set the ramp mask locally to work, so we're optimizing
            // it out of the address table-based wave masks.
            if (type != MaskType.Ramp)
            {
		        for (int currentNozzle = 0; currentNozzle < nozzleCount; currentNozzle++) {
		            waveMask[currentNozzle] = CreateMaskLine(currentNozzle);
		        }
            }
        }

		/// <summary>
		/// Initializes the active sine wave table.
		/// </summary>
		private void InitTopActiveNozzleTableSineWave() {

			for (int xCounter = 0; xCounter < waveLength; xCounter++) {
				// go around the diametric circle, as wide as our wave length
				// allows us to mask.
				double dAngle = (double)xCounter / (double)(waveLength) * (2 * Math.PI);
				// we have the angle, now get the sine times our wave height.
				double dBeam = Math.Sin(dAngle) * (waveHeight / 2.0);
				// lastly, adjust our origina to the middle of our wave height which
				// is the center of our "diameter".
				topActiveNozzleTable[xCounter] = (int)(dBeam + waveHeight / 2.0 + 0.5);
			}
		}

        private void InitTopActiveNozzleTableRandom()
        {
            topActiveNozzleTable[0] = 3;
            // The fixed seed makes the random mask the same on every run. The value written to
            // slot 0 just before is overwritten in the loop.
            Random r = new Random(1);
            for (int i = 0; i < waveLength; i++)
            {
                topActiveNozzleTable[i] = r.Next(waveHeight);
            }
        }

        private void InitTopActiveNozzleTableSawtooth()
        {
            int start = 0;
            int count = 3;
            
            for (int i = 0; i < waveLength; i++)
            {
                topActiveNozzleTable[i] = start;
                // The top nozzle moves down one nozzle every 3 columns and goes back to 0 after
                // passing waveHeight.
                if ((i % count) == 0 && i != 0)
                {
                    start += 1;
                }
                if (start > waveHeight)
                    start = 0;
            }
        }

		private void InitTopActiveNozzleTablePerturbedSine() {
			const int perturbHeight = 2;
			Random rnd;

			rnd = new Random(1);

			double dAngle, dBeam;
			int yOrigin, perturb;

			for (int xCounter = 0; xCounter < waveLength; xCounter++) {

				// go around the diametric circle, as wide as our wave length
				// allows us to mask.
                dAngle = (double)xCounter / (double)(waveLength) * (2 * Math.PI);
				// we have the angle, now get the sine times our wave height.
				dBeam = Math.Sin(dAngle) * (waveHeight / 2.0);
				// lastly, adjust our origina to the middle of our wave height which
				// is the center of our "diameter".
				yOrigin = (int)(dBeam + waveHeight / 2.0 + 0.5);
			
				// allow the mask to "perturb" by a random amount.
				// Determine a perturb direction from our random number, by 
				// getting a random number in the range of 0 to perturbHeight
				perturb = rnd.Next(perturbHeight + 1);
				// and transforming it into -(perturbHeight) .. +(perturbHeight)
				perturb = (perturb * 2) - perturbHeight;
				topActiveNozzleTable[xCounter] = yOrigin + perturb;
			}
		}

		/// <summary>
		/// creates one "stitch wave mask" from the table of wave masks
		/// </summary>
		private ColorLine CreateMaskLine(int nozzleNumber) {

			byte[] mask = new byte[waveLength / pixelsPerByte];

			for (int k = 0; k < waveLength; k++) {
                int top = topActiveNozzleTable[k];
                int bottom = top + activeHeadHeight - 1;
                // Columns where this nozzle is outside the active window leave its bits at zero;
                // the &= 255 changes nothing.
                if (nozzleNumber < top || nozzleNumber > bottom)
                {
                    mask[k / pixelsPerByte] &= 255;
                }
                else
				{
					// Adding a pixel's bits works like OR because each column adds to a different
					// pixel slot of the byte only once.
					mask[k / pixelsPerByte] += pixels[k % pixelsPerByte];
				}
			}
			return new ColorLine("none", mask);
		}

        /// <summary>
        /// Builds ramp masks.  Each of the first waveHeight nozzles gets a mask of evenly
        /// spaced dots starting at a random phase, with the spacing shrinking from one
        /// nozzle to the next; the nozzle activeHeadHeight further down gets the inverted
        /// mask, and the nozzles in between get a mask that fires everywhere.
        /// </summary>
        private void CreateRampMaskLines()
        {
            double increment = 90.0 / waveHeight;
            
            byte[] data = new byte[waveLength / pixelsPerByte];
            byte[] inverted = new byte[waveLength / pixelsPerByte];
            
            Random rand = new Random();

            int i;
            for (i = 0; i < waveHeight; i++)
            {
                // Dot spacing for each nozzle is waveLength divided by a count that rises from 10
                // by 90 / waveHeight per nozzle. With a height of 9, nozzle 0 places about 10 dots
                // and nozzle 8 about 90.
                double length = 10 + (i * increment);

                double c = waveLength / length;

                Array.Clear(data, 0, data.Length);
                Array.Clear(inverted, 0, inverted.Length);
                Array.Clear(topActiveNozzleTable, 0, waveLength);

                // No seed is given, so the ramp's phase changes on every build.
                double nextOn = rand.NextDouble() * c;

                while (nextOn < waveLength)
                {
                    topActiveNozzleTable[(int)nextOn] = 1;
                    nextOn += c;
                }

                for (int j = 0; j < waveLength; j++)
                {
                    if (topActiveNozzleTable[j] > 0)
                    {
                        data[j / pixelsPerByte] += pixels[j % pixelsPerByte];
                    }
                    else
                    {
                        inverted[j / pixelsPerByte] += pixels[j % pixelsPerByte];
                    }
                }

                // Each of these lines is created over the same data and inverted arrays; whether
                // ColorLine copies them decides if the lines stay distinct.
                waveMask[i] = new ColorLine("none", data);
                waveMask[activeHeadHeight + i] = new ColorLine("none", inverted);
            }

            for (int j = 0; j < data.Length; j++)
            {
                data[j] = 255;
            }

            // The nozzles between the ramp bands get all-ones lines built on one shared array.
            for (; i < activeHeadHeight; i++)
            {
                waveMask[i] = new ColorLine("none", data);
            }
        }        
	}
}
