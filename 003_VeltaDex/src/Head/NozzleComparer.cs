/*
 * Orders nozzles by NozzleNumber or by LoadSequence, as chosen by the SortOrder passed to the
 * constructor; any other SortOrder value makes every pair of nozzles compare as equal.
 */
using System;
using System.Collections.Generic;

namespace VeltaDex.Head
{
	public class NozzleComparer : IComparer<Nozzle>
	{

		private SortOrder sortOrder;

		private NozzleComparer()
		{
		}

		
		public NozzleComparer(SortOrder sortingOrder)
		{	
			sortOrder = sortingOrder;
		}

		public virtual int Compare(Nozzle compareNozzle1, Nozzle compareNozzle2 )
		{		
			switch (sortOrder) 
			{
				case SortOrder.NozzleNumber:
					return compareNozzle1.NozzleNumber.CompareTo(compareNozzle2.NozzleNumber);	
				case SortOrder.LoadOrder:
					return compareNozzle1.LoadSequence.CompareTo(compareNozzle2.LoadSequence);	
				default:
					return 0;
			}
		}
	}
}
