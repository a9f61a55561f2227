/*
 * Holds one byte buffer sized at construction; clearing, pattern filling, indexed access and
 * copying out all act on that same array, and Count gives its length.
 */
using System;

namespace VeltaDex.Head
{
	/// <summary>
	/// Load class stores data to be loaded into a head for firing.
	/// </summary>
	public class HeadLoad
	{
		public byte[] LoadData;

		private HeadLoad()
		{
		}

		public HeadLoad(int loadSize)
		{		
			LoadData = new byte[loadSize];
		}

		public void Clear()
		{
			Array.Clear(LoadData,0, LoadData.Length);
		}

		public void FillPattern(byte pattern)
		{
			for (int i =0; i<LoadData.Length; ++i)
			{
				LoadData[i] = pattern;
			}
		}

		public void CopyTo(byte[] destination, int index)
		{
			// Copies the whole buffer, not a slice, into destination starting at index.
			LoadData.CopyTo(destination,index);
		}
		
		public int Count
		{
			get
			{
				return LoadData.Length;
			}
		}

		public byte this[int index] 
		{
			get 
			{
				return LoadData[index];
			}
			set
			{
				LoadData[index] = value;
			}
		}
		

	}

}
