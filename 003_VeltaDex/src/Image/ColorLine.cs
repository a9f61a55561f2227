using System;


namespace VeltaDex.Image
{

public partial class ColorLine
{
    #region Description
	// This class contains the pixel data for a single line of a scanned in color separation
	// The vertical axis is always scanned, the color of the data associated
	// with this instance is stored as well.
	#endregion Description
	#region Constructors

	public ColorLine(string color, byte[] data)
	{
		lineData = null;
		FillLine(color, data, 0);
	}

	// duplicator (clone) constructor
	// copies the internals of the passed object
	public ColorLine(ColorLine sourceLine)
	{
		lineData = null;
		if (sourceLine != null)
		{
			FillLine(sourceLine.colorName, sourceLine.lineData, 0);
		}
	}

		
	public ColorLine(string color, long width)
	{
		colorName = color;
		// The cast truncates widths above int range.
		lineData = (byte[])new byte[(int)width];
	}

	public ColorLine(string color, int width)
	{
		colorName = color;
		lineData = (byte[])new byte[width];
	}

	public ColorLine(string color)
	{
		colorName = color;
		lineData = null;
	}

	public ColorLine()
	{
		lineData = null;
	}
	#endregion Constructors

	#region Misc Methods

		public ColorLine Clone()
		{
			return new ColorLine(this);
		}

		public bool IsEmpty()
		{
			// Null data and a zero-length buffer both count as empty.
			if (lineData == null)
			{
				return true;
			}
			else
			{
				if ((lineData.Length > 0))
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}

		public void FillLine(string color, byte[] data)
		{
			FillLine(color, data, 0);
		}

	public void FillLine (ColorLine sourceLine, int fillIndex)
	{
				if (sourceLine != null)
				{
					FillLine(sourceLine.colorName, sourceLine.lineData, fillIndex);
				}
	}

	public void FillLine (ColorLine sourceLine)
	{
		FillLine(sourceLine, 0);
	}


	/// <summary>
	/// this method will adjust the line length if it needs to be different
	/// and the buffer is already allocated.  If the buffer isn't already
	/// allocated, it will allocate it to the length that is passed,
	/// unlike a lot of Length setters, we do nothing if an argument with a zero
	/// or negative value is passed.
	/// </summary>
	public void ResizeLine(int length)
	{
		// An unallocated buffer is created even for zero. A negative length throws here, unlike
		// the guarded resize below.
		if (lineData == null)
		{		// allocate it to the size passed
			lineData = new byte[length];
		}
		else
		{		// buffer already allocated, do we need to resize it?
			if ((length > 0) && (length != lineData.Length))
			{
				// we do, resize it
				Array.Resize(ref lineData, length);
			}
		}
	}
	#endregion Misc Methods


	#region Graphics Manipulation

	public void Reverse1Bpp()
	{
		GenericReverse(oneBppReverseTable);
	}

	public void Reverse2Bpp()
	{
		GenericReverse(twoBppReverseTable);
	}

	public void Reverse4Bpp()
	{
		GenericReverse(fourBppReverseTable);
	}

	public void MaskWith(ColorLine maskLine)
	{
		MaskWith(maskLine, 0);
	}

	public ColorLine GetLineFragment(int offset, int length)
	{
		byte[] tempData;
		byte[] newData = null;
		
		tempData = lineData;
		if (tempData != null)
		{
			int fullLength = tempData.Length;
			// When offset is past the end or there is no buffer, the result line has null data
			// rather than an empty array.
			if (offset < fullLength)
			{
				// The fragment is always length bytes long. Any part that runs past the end of the
				// source stays zero.
				newData = (byte[]) new byte[length];
				if (((offset + length) < fullLength))
				{
					Array.Copy(tempData, offset, newData, 0, length);
				}
				else
				{
					Array.Copy(tempData, offset, newData, 0, (fullLength - offset));
				}
			}
		}
		ColorLine returnLine = new ColorLine(colorName, newData);
		return returnLine;
	}

		public void SwapBytesFromOffset(int offset)
		{
			// Throws when no buffer has been allocated. The modulo keeps a rotation larger than
			// the line in range: with length 5 and offset 7 the offset becomes 2, so ABCDE turns
			// into CDEAB. A negative offset stays negative after the modulo and fails when
			// creating tmpBuffer.
			int totalLength = lineData.Length;
			if (totalLength > 0)
			{
				offset = offset % totalLength;
				byte[] tmpBuffer = new byte[offset];
				int i;
				for (i = 0; i < offset; i++)
				{
					tmpBuffer[i] = lineData[i];
				}
				int j;
				// Shifts the bytes after offset down to the start, then the saved head is appended
				// at the end.
				for (j = offset; j < totalLength; j++)
				{
					lineData[j - offset] = lineData[j];
				}
				for (i = 0; i < offset; i++)
				{
					lineData[(totalLength - offset) + i] = tmpBuffer[i];
				}
			}
		}
	#endregion Graphics Manipulation

	#region Properties

		public string ColorName
		{
			get
			{
				return colorName;
			}
			set
			{
				colorName = value;
			}
		}

		/// <summary>
		/// Simple length manipulator.
		/// </summary>
		public int Length
		{
			get
			{
				if (lineData == null)
				{
					return 0;
				}
				else
				{
					return lineData.Length;
				}
			}
		}

		public byte[] LineData
		{
			get
			{
				return lineData;
			}
		}

		public byte this[int index]
		{
			get
			{
				return (lineData[index]);
			}
			set
			{
				lineData[index] = value;
			}
		}

	#endregion Properties

	#region Non-Public Methods
	/// <summary>
	/// Reversing the bytes puts them in mirrored order, but the pixels inside each byte are still
	/// in their old order. The table lookup then mirrors the pixels inside each byte, which
	/// completes the mirror of the whole line. Passing a table made for a different bit depth
	/// scrambles pixels.
	/// </summary>
	private void GenericReverse(byte[] reverseTable)
	{
		byte[] tmpBuffer = lineData;
		if ((tmpBuffer != null) && (tmpBuffer.Length > 0))
		{
			// do a generic reverse of the order of the buffer
			Array.Reverse(tmpBuffer);
						
			// now do a table lookup to put the data back
			int bufferLength = lineData.Length;
			for (int x = 0; x < bufferLength; x++)
			{
				tmpBuffer = lineData;
				tmpBuffer[x] = reverseTable[tmpBuffer[x]];
			}
		}
	}
	#endregion Non-Public Methods
}
}
