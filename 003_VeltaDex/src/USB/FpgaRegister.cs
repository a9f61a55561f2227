namespace VeltaDex.USB
{
	/// <summary>
	/// Osolete: A base class to represent a Fpga register. Descendant classes
	/// will handle different bit sizes.
	/// </summary>
	public abstract class FpgaRegister<T>
	{
		protected UsbFpgaCore usb;
		protected byte regAddress;
		protected T regValue;

		public abstract void Set();
		public abstract void Get();

		public FpgaRegister(byte address, UsbFpgaCore usb)
		{
			this.usb = usb;
			this.regAddress = address;
		}

		public T Value
		{
			get
			{
				return regValue;
			}
			set
			{
				regValue = value;
			}
		}

		public byte Address
		{
			get
			{
				return regAddress;
			}
		}
	}

	/// <summary>
	/// Osolete: A specialized derivation of Fpga register; for accessing an 8-bit register.
	/// There will be derivations for 16, and 32 bit registers, as well.
	/// </summary>
	public class FpgaRegister8 : FpgaRegister<byte>
	{
		public FpgaRegister8(byte address, UsbFpgaCore usb) : base(address, usb)
		{
		}

		/// <summary>
		/// Sets the value of a register and uploads the Fpga register.
		/// </summary>
		public override void Set()
		{
			usb.LoadFpgaRegister(regAddress, regValue);
		}

		/// <summary>
		/// Reads thei Fpga register and assigns it to the value of the register
		/// </summary>
		public override void Get()
		{
			// The setter changes only the cached value; Set must be called to write it, and Get
			// overwrites any unsent change.
			regValue = usb.ReadFpgaRegister(regAddress);
		}

		/// <summary>
		/// Convenience method to set or get individual bits of an 8-bit Fpga register.
		/// </summary>
		/// <param name="index">The index of a particular bit to set or get. Valid range
		/// is 0-7</param>
		/// <returns>If 'setting' a bit, the return value will be this; if 'getting' a bit
		/// the return value will be true if that bit is set.</returns>
		public bool this[int index]
		{
			get
			{
				// An index outside 0 to 7 reads as false and writes are ignored; no exception is
				// raised.
				if (index < 0 || (index > 7))
				{
					return false;
				}
				int mask = 1;
				mask = mask << index;
				return ((this.regValue & mask) == mask);
			}
			set
			{
				if (index < 0 || (index > 7))
				{
					return;
				}
				int mask = 1;
				mask = mask << index;
				if (value == true)
				{
					this.regValue = (byte)(this.regValue | mask);
				}
				else
				{
					// ~mask clears only the chosen bit; the cast back to byte drops the upper bits
					// set by the complement.
					this.regValue = (byte)(this.regValue & (~mask));
				}
			}
		}
	}

	/// <summary>
	/// Specialized Fpga control register 8-bit register. Provides direct access and setting of
	/// each individual bit of the register.
	/// </summary>
	/// <remarks>
	/// Each property matches the 'Microcode Register Bit Assingments' document.
	/// </remarks>
	public class FpgaControlRegister : FpgaRegister8
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public FpgaControlRegister(UsbFpgaCore controller, byte address) : base(address, controller)
		{
		}

		public bool HeadReset
		{
			get
			{
				return this[0];
			}
            set
            {
                this[0] = value;
                // Each control bit setter writes the whole cached byte at once, so all the other
                // bits go out as they were last cached, not as the hardware now holds them.
                Set();
            }
        }


        /// <summary>
        /// Freezes (pauses) the current row processing, latching the last
        /// state of the image the output shift register.
        /// </summary>
		public bool ImageReset
		{
			get
			{
				return this[1];
			}
            set
            {
                this[1] = value;
				Set();
            }
		}

		public bool TimedFireEnable
		{
			get
			{
				return this[2];
			}
			set
			{
				this[2] = value;
				Set();
			}
		}

		public bool PLLFireEnable
		{
			get
			{
				return this[3];
			}
			set
			{
				this[3] = value;
				Set();
			}
		}

		public bool HeadControllerReset
		{
			get
			{
				return this[4];
			}
			set
			{
				this[4] = value;
				Set();
			}
		}

		public bool AutoHeadResetEnable
		{
			get
			{
				return this[5];
			}
			set
			{
				this[5] = value;
				Set();
			}
		}

		public bool HighVoltageEnable
		{
			get
			{
				return this[6];
			}
			set
			{
				this[6] = value;
				Set();
			}
		}

	}

	/// <summary>
	/// Osolete: A specialization for access to an Fpga 16-bit register.
	/// </summary>
	public class FpgaRegister16 : FpgaRegister<int>
	{
		public FpgaRegister16(byte address, UsbFpgaCore usb) : base(address, usb)
		{
		}

		public override void Set()
		{
			usb.LoadFpgaRegister16(regAddress, regValue);
		}

		public override void Get()
		{
			// The cast to short sign-extends, so a raw 0xFFFF is stored as -1, not 65535.
			regValue = (short)usb.ReadFpgaRegister16(regAddress);
		}
	}

	/// <summary>
	/// Osolete: A specialized register class for accessing 32-bit Fpga registers; derived from FpgaRegister.
	/// </summary>
	public class FpgaRegister32 : FpgaRegister<int>
	{
		public FpgaRegister32(byte address, UsbFpgaCore usb) : base(address, usb)
		{
		}

		public override void Set()
		{
			usb.LoadFpgaRegister32(regAddress, regValue);
		}

		public override void Get()
		{
			regValue = (int)usb.ReadFpgaRegister32(regAddress);
		}
	}

	/// <summary>
	/// Provides an methodology for grouping similarly-sized and masked or unmasked fpga registers.
	/// </summary>
	public abstract class FpgaRegisterBank<T>
	{
		protected UsbFpgaCore usb;
		protected byte address;
		protected int count;
		protected T[] values;
		/// <summary>
		/// A method that will determine whether a Fpga register is of 8, 16, or 32 bits,
		/// gets each byte, in turn, and releases one byte at a time to our register array 'values'.
		/// </summary>
		/// <returns>Return true if the internal 'get' routine succeeds.</returns>
		public abstract bool Get();
		/// <summary>
		/// A method that will determine whether a Fpga register is of 8, 16, or 32 bits,
		/// gets each byte from our register array 'values', and sets one byte at a time to the 
		/// Fpga.
		/// </summary>
		/// <returns>Return true if the internal 'set' routine succeeds.</returns>
		public abstract bool Set();

		/// <summary>
		/// A simple constructor.
		/// </summary>
		/// <param name="usb">The Fpga object reference.</param>
		/// <param name="address">The starting address of the first register to assign -
		/// this is just the base address of the register - the derived classes will interpret
		/// the address differently depending upon the size of the register.</param>
		/// <param name="count">The number of registers to assign.</param>
		public FpgaRegisterBank(UsbFpgaCore usb, byte address, int count)
		{
			this.usb = usb;
			this.address = address;
			this.count = count;
			this.values = new T[count];
		}

		/// <summary>
		/// OBSOLETE!
		/// An internal function to cause Fpga writes and reads to be aligned to the next higher row boundary of 512 bytes.
		/// Since our Fpga microcode deals with data in 512 byte (row*) increments, this prevents partial row updates.
		/// * This is really confusing unless you look at the microcode itself, particularly the 'AD9858From' and 'From Set Address From'
		/// microcode rows, as well as the logic engine. The addressing is really weird, mostly because of issues when trying to
		/// optimize timing and some unintended access of the Fpga that results in writes to wrong locations. The microcode seems pretty
		/// well shot; non-modular; hardcoded and duplicated code. Ugh.
		/// </summary>
		/// <param name="i">A register index.</param>
		/// <returns>The next (or same) boundary value.</returns>
		public int Alignment(int i)
		{
			// Rounds up to a multiple of 512, for example 1 gives 512, 512 gives 512 and 513 gives
			// 1024; 0 gives 0.
			return 512 * ((i + 512 - 1) / 512);
		}

		public T this[int index]
		{
			get
			{
				return values[index];
			}
			set
			{
				values[index] = value;
			}	
		}
	}


	/// <summary>
	/// A specialized FpgaRegisterBank class for managing arrays of registers that are 8-bits wide. The registers
	/// may be 8-bit unmasked, or 8-bit masked "Set"'s to the Fpga for setting or clearing a single bit.
	/// </summary>
	/// <remarks>
	/// Although somewhat convoluted, this class provides a simple way to gather and set banks of registers
	/// in a "block" format or in an automated way, handling the lowwer level hardware bus mechanics. Note that
	/// the number of registers that may effectively performed is limited somewhat by the 62-byte limitation of 
	/// USB bulk xfers. This is mostly because our FpgaRegister operations require multiple bytes to be sent. Potentially,
	/// this could be changed, but will require an update to the Fpga microcode.
	/// </remarks>
	public class FpgaRegister8Bank : FpgaRegisterBank<byte>
	{
		public FpgaRegister8Bank(UsbFpgaCore usb, byte address, int count) : base(usb, address, count)
		{
		}

		/// <summary>
		/// Collects data from the fpga registers into our array owned by the Fpga object.
		/// </summary>
		/// <returns>True if our access was successful; otherwise false.</returns>
		public override bool Get()
		{
			/*
			 * Each byte that we read back from the Fpga is "in reply" to an "access" made in the Fpga microcode.
			 * The microcode may send back up to 4-bytes.
			 */
			int i;
			byte[] usbBuffer;
			// Two bytes per register plus one terminator byte, then padded, so 10 registers use 21
			// bytes inside a 512-byte buffer.
			int length = Alignment(2 * count + 1);
			int usbLength = length;
			usbBuffer = new byte[length];
			// ******** A preparation step
			//Do for all of the registers to get. We'll have a 2 byte "request" occur for each register. We're using direct 8-bit access Fpga format
			//of 2 bytes to access a single register.
			for (i = 0; i < count; i++)
			{
				// Register addresses are cast to byte, so address + i above 255 wraps round to low
				// registers.
				usbBuffer[i * 2] =  2; // This causes "direct 8-bit address read" based on the Fpga microcode
				usbBuffer[i * 2 + 1] = (byte)(address + i);
			}
			// The 3 after the last request closes the list; the zero padding after it is sent too.
			usbBuffer[count * 2] = 3;
			// ******** This is our send and receive area
			lock (usb.usbCoreLock)
			{
				if (usb.Send((byte)6, usbBuffer, ref length))
				{
					// The reply overwrites the request buffer, and the loop returns on its first
					// pass, so only one receive is ever made.
					while (usb.Receive((byte)136, usbBuffer, ref usbLength))
					{
						for (i = 0; i < values.Length; i++)
						{
							// Replies are taken in request order: byte i belongs to register
							// address + i.
							values[i] = usbBuffer[i];
						}

						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A method to set the data in our Fpga's register bank.
		/// </summary>
		/// <returns>True if the data was sent successfully.</returns>
		public override bool Set()
		{
			/* Each byte that we send to the Fpga is a direct 8-bit location write. This is
			 * based on the microcode for this Fpga core.
			 */
			int i;
			byte[] usbBuffer;
			// Three bytes per register, with no terminator as in Get; sent with SendEndpointData
			// and not under usbCoreLock.
			int length = Alignment(3 * count);
			usbBuffer = new byte[length];
			for (i = 0; i < count; i++)
			{
				usbBuffer[i * 3] = 1; // This causes "direct 8-bit address write" based on the Fpga microcode
				usbBuffer[i * 3 + 1] = (byte)(address + i);
				usbBuffer[i * 3 + 2] = values[i];
			}
			// Success also needs a nonzero length to come back, so a send that reports success but
			// moves nothing still gives false.
			if (usb.SendEndpointData((byte)6, usbBuffer, ref length) && (length > 0))
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// A 16-bit specialization of the register bank. Used for managing 16-bit registers of Fpga. 
	/// May be masked or unmasked.
	/// </summary>
	/// <remarks>
	/// Unlike the 8-bit specialized register bank class, the limitation is more complicated for 16-bit
	/// register banks, since it requires six bytes to set each register but only 4-bytes to read each
	/// register.
	/// </remarks>
	public class FpgaRegister16Bank : FpgaRegisterBank<int>
	{
		public FpgaRegister16Bank(UsbFpgaCore usb, byte address, int count) : base(usb, address, count)
		{
		}

		/// <summary>
		/// Collects data from the fpga registers into our array owned by the Fpga object.
		/// </summary>
		/// <returns>True if our access was successful; otherwise false.</returns>
		public override bool Get()
		{
			/*
			 * Each byte that we read back from the Fpga is "in reply" to an "access" made in the Fpga microcode.
			 * The microcode may send back up to 4-bytes.
			 */
			int i;
			byte[] usbBuffer;
			// Two 2-byte reads per register plus the terminator, for example 5 registers use 21
			// bytes.
			int length = Alignment(4 * count + 1);
			int usbLength = length;
			usbBuffer = new byte[length];
			// ******** A preparation step
			//Do for all of the registers to get. We'll have two 2 byte "request" occur for each register. We're using direct 8-bit access Fpga format
			//of 2 bytes to access a single register.
			for (i = 0; i < count; i++)
			{
				usbBuffer[i * 4] =  2; // This causes "direct 8-bit address read" based on the Fpga microcode
				// Each 16-bit register takes two consecutive byte addresses, so register i starts
				// at address + 2i.
				usbBuffer[i * 4 + 1] = (byte)(address + i * 2); // Least signifcant byte first
				usbBuffer[i * 4 + 2] =  2; // This causes "direct 8-bit address read" based on the Fpga microcode
				usbBuffer[i * 4 + 3] = (byte)(address + i * 2 + 1); // Most significant byte next
			}
			usbBuffer[count * 4] = 3;
			// ******** This is our send and receive area
			lock (usb.usbCoreLock)
			{
				if (usb.Send((byte)6, usbBuffer, ref length))
				{
					while (usb.Receive((byte)136, usbBuffer, ref usbLength))
					{
						for (i = 0; i < values.Length; i++)
						{
							// Little-endian: reply bytes 2i and 2i+1 form register i, so 0x34 then
							// 0x12 gives 0x1234. The result is never sign-extended, unlike
							// FpgaRegister16.Get.
							values[i] = (int)(usbBuffer[2 * i] + (usbBuffer[2 * i + 1] << 8));
						}

						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A method to set the data in our Fpga's register bank.
		/// </summary>
		/// <returns>True if the data was sent successfully.</returns>
		public override bool Set()
		{
			/* Each byte that we send to the Fpga is a direct 8-bit location write. This is
			 * based on the microcode for this Fpga core.
			 */
			int i;
			byte[] usbBuffer;
			// Six bytes per register, two 3-byte writes, low byte then high byte; bits above 15
			// are dropped.
			int length = Alignment(count * 6);
			usbBuffer = new byte[length];
			for (i = 0; i < count; i++)
			{
				usbBuffer[i * 6] = 1;	// This causes "direct 8-bit address write" based on the Fpga microcode - least significant byte first
				usbBuffer[i * 6 + 1] = (byte)(address + i * 2);
				usbBuffer[i * 6 + 2] = (byte)values[i];
				usbBuffer[i * 6 + 3] = 1;	// This causes "direct 8-bit address write" based on the Fpga microcode - most significant byte next
				usbBuffer[i * 6 + 4] = (byte)(address + i * 2 + 1);
				usbBuffer[i * 6 + 5] = (byte)(values[i] >> 8);
			}
			if (usb.SendEndpointData((byte)6, usbBuffer, ref length) && (length > 0))
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// A 32-bit specialization of the register bank. Used for managing 32-bit registers of Fpga. 
	/// May be masked or unmasked.
	/// </summary>
	/// <remarks>
	/// Unlike the 8-bit specialized register bank class, the limitation is more complicated for 32-bit
	/// register banks, since it requires twelve bytes to set each register but only 8-bytes to read each
	/// register.
	/// </remarks>
	public class FpgaRegister32Bank : FpgaRegisterBank<int>
	{
		public FpgaRegister32Bank(UsbFpgaCore usb, byte address, int count) : base(usb, address, count)
		{
		}

		/// <summary>
		/// Collects data from the fpga registers into our array owned by the Fpga object.
		/// </summary>
		/// <returns>True if our access was successful; otherwise false.</returns>
		public override bool Get()
		{
			/*
			 * Each byte that we read back from the Fpga is "in reply" to an "access" made in the Fpga microcode.
			 * The microcode may send back up to 4-bytes.
			 */
			int i;
			byte[] usbBuffer;
			// Four 2-byte reads per register plus the terminator, for example 3 registers use 25
			// bytes.
			int length = Alignment(8 * count + 1);
			int usbLength = length;
			usbBuffer = new byte[length];
			// ******** A preparation step
			//Do for all of the registers to get. We'll have 4 "direct 8-bit address read" messages sent in turn. We're using direct 8-bit access Fpga format
			//of 2 bytes to access a single register.
			for (i = 0; i < count; i++)
			{
				usbBuffer[i * 8] =  2; // This causes "direct 8-bit address read" based on the Fpga microcode
				usbBuffer[i * 8 + 1] = (byte)(address + i * 4);
				usbBuffer[i * 8 + 2] =  2; // This causes "direct 8-bit address read" based on the Fpga microcode
				usbBuffer[i * 8 + 3] = (byte)(address + i * 4 + 1);
				usbBuffer[i * 8 + 4] = 2;
				usbBuffer[i * 8 + 5] = (byte)(address + i * 4 + 2);
				usbBuffer[i * 8 + 6] = 2;
				usbBuffer[i * 8 + 7] = (byte)(address + i * 4 + 3); // Most significant byte last
			}
			usbBuffer[count * 8] = 3; // Close the "direct 8-bit address read" message sent in turn.
			// ******** This is our send and receive area
			lock (usb.usbCoreLock)
			{
				if (usb.Send((byte)6, usbBuffer, ref length))
				{
					while (usb.Receive((byte)136, usbBuffer, ref usbLength))
					{
						for (i = 0; i < values.Length; i++)
						{
							// Little-endian over 4 reply bytes; a top byte of 0x80 or more makes
							// the int negative.
							values[i] = (int)(usbBuffer[4 * i] + (usbBuffer[4 * i + 1] << 8) + (usbBuffer[4 * i + 2] << 16) + 
							(usbBuffer[4 * i + 3] << 24));
						}

						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A method to set the data in our Fpga's register bank.
		/// </summary>
		/// <returns>True if the data was sent successfully.</returns>
		public override bool Set()
		{
			/* Each byte that we send to the Fpga is a direct 8-bit location write. This is
			 * based on the microcode for this Fpga core.
			 */
			int i;
			byte[] usbBuffer;
			// Twelve bytes per register, four 3-byte writes from least to most significant byte.
			int length = Alignment(12 * count);
			usbBuffer = new byte[length];
			for (i = 0; i < count; i++)
			{
				usbBuffer[i * 12] = 1;	// This causes "direct 8-bit address write" based on the Fpga microcode - least significant byte first
				usbBuffer[i * 12 + 1] = (byte)(address + i * 4);
				usbBuffer[i * 12 + 2] = (byte)values[i];
				usbBuffer[i * 12 + 3] = 1;	// This causes "direct 8-bit address write" based on the Fpga microcode - 
				usbBuffer[i * 12 + 4] = (byte)(address + i * 4 + 1);
				usbBuffer[i * 12 + 5] = (byte)(values[i] >> 8);
				usbBuffer[i * 12 + 6] = 1;	// This causes "direct 8-bit address write" based on the Fpga microcode - next significant byte
				usbBuffer[i * 12 + 7] = (byte)(address + i * 4 + 2);
				usbBuffer[i * 12 + 8] = (byte)(values[i] >> 16);
				usbBuffer[i * 12 + 9] = 1;	// This causes "direct 8-bit address write" based on the Fpga microcode - most significant byte last
				usbBuffer[i * 12 + 10] = (byte)(address + i * 4 + 3);
				usbBuffer[i * 12 + 11] = (byte)(values[i] >> 24);
			}
			if (usb.SendEndpointData((byte)6, usbBuffer, ref length) && (length > 0))
			{
				return true;
			}
			return false;
		}
	}
}
