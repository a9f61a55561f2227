/*
 * Adds purge and status operations to the ink vacuum controller. Each Purge call raises a counter,
 * and only the call that takes it from 0 to 1 queues a worker. Later calls while the worker runs
 * add cycles, which the worker's loop uses up one at a time. Every worker holds the shared
 * inkVacSyncLock, clears the pumps, sets the vacuum target to zero while purging, then restores a
 * target and waits 500 ms before releasing the lock.
 */
using System;
using VeltaDex.Ink;
using System.Threading;

namespace VeltaDex.Iris
{
    public class IrisInkVacXpress : VeltaDex.Ink.InkVacXpress20
    {
        /// <summary>
        /// Pump numbers handed to RunPump for the white purge and the color purge.
        /// </summary>
        private const Int16 whitePurgePump = 6;
        private const Int16 colorPurgePump = 9;

        /// <summary>
        /// Pending purge cycles of each kind; a non-zero value means a worker is queued or running
        /// for that kind.
        /// </summary>
        private int whitePurgeCount = 0;
        private int colorPurgeCount = 0;
        private int allPurgeCount = 0;

        public void PurgeWhite(TimeSpan duration)
        {
            // Example: the first call makes the count 1 and queues a worker. A second call during
            // the purge makes it 2 and returns, so the worker runs one more cycle.
            if (Interlocked.Increment(ref this.whitePurgeCount) != 1)
            {
                return;
            }
            ThreadPool.QueueUserWorkItem((object b) => ThreadPurgeWhite(duration));
        }

        public void PurgeColor(TimeSpan duration)
        {
            if (Interlocked.Increment(ref this.colorPurgeCount) != 1)
            {
                return;
            }
            // Routed through ThreadPurgeSingle with colorPurgePump, whose loop always counts down
            // colorPurgeCount, whatever pump number it receives.
            ThreadPool.QueueUserWorkItem((object b) => ThreadPurgeSingle(duration, colorPurgePump));
        }

        public void PurgeAll(TimeSpan duration)
        {
            if (Interlocked.Increment(ref this.allPurgeCount) != 1)
            {
                return;
            }
            // PurgeAll has its own counter, so it can queue alongside a white or color purge. The
            // shared lock makes these workers run one after another.
            ThreadPool.QueueUserWorkItem((object b) => ThreadPurgeAll(duration));
        }

        private void ThreadPurgeWhite(TimeSpan duration)
        {
            // Converts to milliseconds with truncation; for example, 2.5 s gives 2500 ms for both
            // RunPump and the sleep.
            int purgeDurationMs = (int)(duration.TotalSeconds * 1000.0);

            lock(VeltaDex.Ink.InkVacXpress.inkVacSyncLock)
            {
                // The target is saved before being zeroed so the finally block can put it back.
                short currentVacuumTarget = this.vacuumAdcTarget;
                try
                {
                    base.ClearPumps();
                    // Only the target drops to zero during the purge; range and filter settings
                    // are kept.
                    this.UpdateVacuumSettings(0, this.vacuumAdcRange, this.vacuumFilterSetting);
                    // The counter is re-read on every pass, so calls made during a cycle extend
                    // the loop.
                    while (!Object.Equals(this.whitePurgeCount, 0))
                    {
                        this.RunPump(whitePurgePump, purgeDurationMs);
                        // Waits out the pump run before counting the cycle as done.
                        Thread.Sleep(purgeDurationMs);
                        Interlocked.Decrement(ref this.whitePurgeCount);
                        // One purge-done event is raised per completed cycle.
                        base.FirePurgeDoneEvent();
                    }
                }
                catch
                {
                    // Any exception is swallowed and drops all pending cycles, so the next
                    // PurgeWhite call queues a fresh worker.
                    Interlocked.Exchange(ref this.whitePurgeCount, 0);
                }
                finally
                {
                    //// Restore vacuum level
                    if (currentVacuumTarget != this.vacuumAdcTarget && (this.vacuumAdcTarget != 0))
                    {
                        // If other code set a new non-zero target during the purge, that target is
                        // resent. Otherwise the saved one is restored; for example, a saved 800
                        // with the target still 0 resends 800.
                        this.UpdateVacuumSettings(this.vacuumAdcTarget, this.vacuumAdcRange, this.vacuumFilterSetting);
                    }
                    else
                    {
                        this.UpdateVacuumSettings(currentVacuumTarget, this.vacuumAdcRange, this.vacuumFilterSetting);
                    }
                    // Sleeps while still holding the lock, so the next purge or other lock holder
                    // waits at least this long.
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Mirrors ThreadPurgeWhite, with the pump taken from the parameter and the loop driven by
        /// colorPurgeCount.
        /// </summary>
        private void ThreadPurgeSingle(TimeSpan duration, Int16 purgePumpNumber)
        {
            int purgeDurationMs = (int)(duration.TotalSeconds * 1000.0);

            lock(VeltaDex.Ink.InkVacXpress.inkVacSyncLock)
            {
                short currentVacuumTarget = this.vacuumAdcTarget;
                try
                {
                    base.ClearPumps();
                    this.UpdateVacuumSettings(0, this.vacuumAdcRange, this.vacuumFilterSetting);
                    while (!Object.Equals(this.colorPurgeCount, 0))
                    {
                        this.RunPump(purgePumpNumber, purgeDurationMs);
                        Thread.Sleep(purgeDurationMs);
                        Interlocked.Decrement(ref this.colorPurgeCount);
                        base.FirePurgeDoneEvent();
                    }
                }
                catch
                {
                    Interlocked.Exchange(ref this.colorPurgeCount, 0);
                }
                finally
                {
                    //// Restore vacuum level
                    if (currentVacuumTarget != this.vacuumAdcTarget && (this.vacuumAdcTarget != 0))
                    {
                        this.UpdateVacuumSettings(this.vacuumAdcTarget, this.vacuumAdcRange, this.vacuumFilterSetting);
                    }
                    else
                    {
                        this.UpdateVacuumSettings(currentVacuumTarget, this.vacuumAdcRange, this.vacuumFilterSetting);
                    }
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Each cycle runs the color pump and then the white pump for the full duration each, so
        /// one cycle takes twice the duration.
        /// </summary>
        private void ThreadPurgeAll(TimeSpan duration)
        {
            int purgeDurationMs = (int)(duration.TotalSeconds * 1000.0);

            lock(VeltaDex.Ink.InkVacXpress.inkVacSyncLock)
            {
                short currentVacuumTarget = this.vacuumAdcTarget;
                try
                {
                    base.ClearPumps();
                    this.UpdateVacuumSettings(0, this.vacuumAdcRange, this.vacuumFilterSetting);
                    while (!Object.Equals(this.allPurgeCount, 0))
                    {
                        this.RunPump(colorPurgePump, purgeDurationMs);
                        Thread.Sleep(purgeDurationMs);

                        this.RunPump(whitePurgePump, purgeDurationMs);
                        Thread.Sleep(purgeDurationMs);

                        Interlocked.Decrement(ref this.allPurgeCount);
                        base.FirePurgeDoneEvent();
                    }
                }
                catch
                {
                    Interlocked.Exchange(ref this.allPurgeCount, 0);
                }
                finally
                {
                    //// Restore vacuum level
                    if (currentVacuumTarget != this.vacuumAdcTarget && (this.vacuumAdcTarget != 0))
                    {
                        this.UpdateVacuumSettings(this.vacuumAdcTarget, this.vacuumAdcRange, this.vacuumFilterSetting);
                    }
                    else
                    {
                        this.UpdateVacuumSettings(currentVacuumTarget, this.vacuumAdcRange, this.vacuumFilterSetting);
                    }
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Converts the averaged vacuum ADC reading with CountsToInchesOfWater; shutdownActive is
        /// true only when the status field equals exactly 1.
        /// </summary>
        public void GetPressureAndShutdown(out double vacuumInInchesOfWater, out bool shutdownActive)
        {
            InkVacXpress20.InkStatusMsg status = this.GetControllerStatusBlock();
            vacuumInInchesOfWater = this.CountsToInchesOfWater(status.VacuumSensorAdcAverage);
            shutdownActive = status.ShutdownActive == 1;
        }

        /// <summary>
        /// Sends MsgID 4 with every pump opcode set to 255 and the current vacuum settings. A null
        /// reply is turned into a USBExpressDeviceException.
        /// </summary>
        protected VeltaDex.Ink.InkVacXpress20.InkStatusMsg GetControllerStatusBlock()
        {
            VeltaDex.Ink.InkVacXpress20.InkCommandMsg msg = new InkVacXpress20.InkCommandMsg();
            VeltaDex.Ink.InkVacXpress20.InkStatusMsg response = new VeltaDex.Ink.InkVacXpress20.InkStatusMsg();
            for (int i = 0; i < msg.PumpOpCode.Length; i++)
            {
                msg.PumpOpCode[i] = 255;
            }
            msg.MsgID = 4;
            msg.VacuumAdcRange = vacuumAdcRange;
            msg.VacuumAdcTarget = vacuumAdcTarget;
            msg.VacuumFilterSetting = vacuumFilterSetting;
            response = (VeltaDex.Ink.InkVacXpress20.InkStatusMsg)SendReceiveMessage(msg, typeof(VeltaDex.Ink.InkVacXpress20.InkStatusMsg));
            if (response == null) { throw new VeltaDex.USB.USBExpressDeviceException(String.Format("Failed to get a valid response from device !", this.deviceID)); }
            return response;
        }
    }
}
