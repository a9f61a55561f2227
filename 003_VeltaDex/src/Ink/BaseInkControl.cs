/*
 * Drives the ink pumps and valves that fill and purge heads, each head described by a
 * HeadControlBlock giving its valve and pump numbers, settings and locks. Fill and Purge take
 * either a head index or a name that HeadSearch resolves. Each runs a timed valve and pump
 * sequence while holding that head's lock, blocks the calling thread until the sequence ends, then
 * raises FillDoneEvent or PurgeDoneEvent. HeadControl, pumpController and valveController must be
 * assigned before any of these calls, since this class never assigns them.
 */
using System;

namespace VeltaDex.Ink
{
    public abstract class BaseInkControl : IDisposable 
    {
        protected object[] FillLockObj;
        protected object[] PurgeLockObj;
        protected InkVacXpress pumpController;
        protected ValveControllerXpress valveController;
        protected HeadControlBlock[] HeadControl;

        public event FillDoneDelegate<InkRunDoneEventArgs> FillDoneEvent;
        public event PurgeDoneDelegate<InkRunDoneEventArgs> PurgeDoneEvent;

        public BaseInkControl()
        {
        }

        public void Dispose() 
        {
            Dispose( true );
        }

        protected virtual void Dispose( bool disposing ) 
        {
            if(disposing)
            {
                if (null != valveController)
                {
                    valveController.Dispose();
                }
                if (null != pumpController)
                {
                    pumpController.Dispose();
                }
            }
        }

        protected void FireFillDoneEvent( InkRunDoneEventArgs e ) 
        {
            if ( null != FillDoneEvent ) 
            {
                FillDoneEvent( this,e );
            }
        }

        protected void FirePurgeDoneEvent( InkRunDoneEventArgs e ) 
        {
            if ( null != PurgeDoneEvent ) 
            {
                PurgeDoneEvent( this, e );
            }
        }
        /// <summary>
        /// Holding the head's FillLock makes two fills on the same head run one after another. The
        /// sleep covers the pump run time plus one second, so Fill(0, 3000) returns after about 4
        /// seconds. The event is raised on this thread with the lock still held.
        /// </summary>
        public virtual void Fill(int headNumber, int milliseconds)
        {
            InkRunDoneEventArgs IRDEvent = new InkRunDoneEventArgs();            
            lock(HeadControl[headNumber].FillLock)
            {
                valveController.SetValve(HeadControl[headNumber].FillValveNumber, HeadControl[headNumber].FillValveSetting);
                pumpController.RunPump(HeadControl[headNumber].FillPumpNumber, milliseconds);
                System.Threading.Thread.Sleep(milliseconds + 1000);
                IRDEvent.HeadNumber = headNumber;
                IRDEvent.Milliseconds = milliseconds;
                FireFillDoneEvent(IRDEvent);
            }
        }

        public virtual void Fill(string headName, int milliseconds)
        {
            int head_num = HeadSearch(headName);
            Fill( head_num, milliseconds );
        }

        public virtual void Purge(string headName, int milliseconds)
        {
            int head_num = HeadSearch( headName );
            Purge( head_num, milliseconds );
        }
        /// <summary>
        /// Starts the pump purge in seconds (milliseconds / 1000.0, so 1500 becomes 1.5) and waits
        /// 200 ms. It then opens the head's purge valve, waits the run time plus 250 ms, closes the
        /// valve and waits another 250 ms. In total the call blocks for about milliseconds + 700
        /// ms.
        /// </summary>
        public virtual void Purge(int headNumber, int milliseconds)
        {
            InkRunDoneEventArgs IRDEvent = new InkRunDoneEventArgs();
            lock(HeadControl[headNumber].PurgeValveLock)
            {
                pumpController.Purge(milliseconds / 1000.0);
                System.Threading.Thread.Sleep(200);
                valveController.SetValve(HeadControl[headNumber].PurgeValveNumber, HeadControl[headNumber].PurgeValveSetting);
                System.Threading.Thread.Sleep(milliseconds + 250);
                valveController.SetValve(HeadControl[headNumber].PurgeValveNumber, false);
                System.Threading.Thread.Sleep(250);
                IRDEvent.HeadNumber = headNumber;
                IRDEvent.Milliseconds = milliseconds;
                FirePurgeDoneEvent(IRDEvent);

            }
        }

		/// <summary>
		/// Matches head names case-insensitively, and the first match wins. Reaching the end of the
		/// loop means no match, which throws ArgumentException rather than returning head 0.
		/// </summary>
		protected virtual int HeadSearch(string headName)
		{
			int head_num;
			int headnum = 0;

			for(head_num = 0; head_num < HeadControl.Length; head_num++)
				if(String.Compare(HeadControl[head_num].Name.ToLower(), headName.ToLower(), true) == 0) 
				{
					headnum = head_num;
					break;
				}

			if(head_num == HeadControl.Length)
				throw new ArgumentException("No configured head matches the given name.", "headName");

			return(headnum);
		}

		public virtual void UpdateMeniscusVacuumSettings(double inchesOfWater, short vacuumRange, short vacuumFilter)
		{
			pumpController.UpdateVacuumSettings(inchesOfWater, vacuumRange, vacuumFilter);
		}

		public virtual double MeniscusPressure
		{
			get
			{
				return pumpController.VacuumInInchesOfWater;
			}

			set
			{
				pumpController.UpdateVacuumSettings(value);
			}
		}

	}

    public class InkRunDoneEventArgs : EventArgs 
    {
        private int milliseconds;
        private int headNumber;

        public InkRunDoneEventArgs() { }

        public int HeadNumber
        {
            get { return headNumber; }
            set { headNumber = value; }
        }
        public int Milliseconds
        {
            get { return milliseconds; }
            set { milliseconds = value; }
        }
    }
}
