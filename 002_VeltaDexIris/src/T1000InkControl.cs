using System;
using System.Collections.Generic;
using System.Threading;
using DoubleBoardLib;
using VeltaDex.Ink;
using VeltaDex.USB;

namespace VeltaDex.Iris
{
    /// <summary>
    /// Fills, purges, recirculation and meniscus vacuum of the T1000 through the two-channel
    /// vacuum board (channel 0 colour, channel 1 white). Tanks and purge groups come from the T1000
    /// tank wiring. Fills and purges are timed pulses run by the board; recirculation is longer
    /// than a pulse can be, so ProcessHeadEvents closes its valve when the time is up. The bool
    /// results are true when the board did not answer.
    /// </summary>
    public class T1000InkControl : BaseInkControl
    {
        /// <summary>
        /// Run state of one tank.
        /// </summary>
        private class TankState
        {
            public TankDefinition Definition;
            public DateTime StopRecirculationTime;
            public bool Recirculating;
        }

        /// <summary>
        /// Gives access to the board's calibration slope, so ranges given in counts can be handed
        /// to SetVacuums, which takes inches.
        /// </summary>
        private class VacuumBoard : InkVacDoubleBoard
        {
            /// <summary>
            /// Half a count is added so that SetVacuums, which truncates, gets back the whole
            /// count.
            /// </summary>
            public double RangeCountsToInches(short counts, int channel)
            {
                double m = (channel == 0) ? interpolateM0 : interpolateM1;
                return Math.Abs((counts + 0.5) * m);
            }
        }

        private VacuumBoard board;
        private List<TankState> tanks = new List<TankState>();
        private object tankSyncLock = new object();
        /// <summary>
        /// Set when a fill could not be sent; ProcessHeadEvents reports it.
        /// </summary>
        private bool fillError;

        /// <summary>
        /// Opens the vacuum board and sets both meniscus vacuums. Targets are in inches of water,
        /// ranges in counts. Throws USBExpressDeviceException when the board is absent or does not
        /// answer.
        /// </summary>
        public T1000InkControl(double vacuumTarget, double vacuumErrorRange, double vacuumFilter,
            double whiteVacuumTarget, double whiteVacuumErrorRange, double whiteVacuumFilter)
        {
            foreach (TankGroup group in T1000Wiring.TankGroups)
            {
                foreach (TankDefinition tank in group.Tanks)
                {
                    TankState state = new TankState();
                    state.Definition = tank;
                    tanks.Add(state);
                }
            }

            board = new VacuumBoard();
            board.Init(T1000Wiring.VacuumBoardId);
            SetVacuums(vacuumTarget, Convert.ToInt16(vacuumErrorRange), Convert.ToInt16(vacuumFilter),
                whiteVacuumTarget, Convert.ToInt16(whiteVacuumErrorRange), Convert.ToInt16(whiteVacuumFilter));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                board.Dispose();
            }
            base.Dispose(disposing);
        }

        public string FirmwareVersion
        {
            get { return board.FirmwareVersion; }
        }

        private void SetVacuums(double target, short window, short filter, double whiteTarget, short whiteWindow, short whiteFilter)
        {
            board.SetVacuums(
                new InkVacDoubleBoard.SingleVacuumState(target, board.RangeCountsToInches(window, 0), filter),
                new InkVacDoubleBoard.SingleVacuumState(whiteTarget, board.RangeCountsToInches(whiteWindow, 1), whiteFilter));
        }

        /// <summary>
        /// Colour then white: target in inches of water, window in counts, filter.
        /// </summary>
        public bool UpdateMeniscusVacuumSettings(double target, short window, short filter, double whiteTarget, short whiteWindow, short whiteFilter)
        {
            try
            {
                SetVacuums(target, window, filter, whiteTarget, whiteWindow, whiteFilter);
            }
            catch (USBExpressDeviceException)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Colour and white vacuum readings in inches of water. fillStatus is 0 when all is well,
        /// 1 when the board has shut the pumps down, 2 when the board did not answer.
        /// </summary>
        public void GetBoardPressureAndShutdown(out double colorVacuum, out double whiteVacuum, out int fillStatus)
        {
            try
            {
                InkVacDoubleBoard.VacuumStatus status = board.GetVacuumStatus();
                colorVacuum = status.Vac0.VacuumReadingInches;
                whiteVacuum = status.Vac1.VacuumReadingInches;
                fillStatus = (board.GetBoardStatus().ShutdownActive != 0) ? 1 : 0;
            }
            catch (USBExpressDeviceException)
            {
                colorVacuum = 0.0;
                whiteVacuum = 0.0;
                fillStatus = 2;
            }
        }

        /// <summary>
        /// Runs the tank's fill pump for the duration and returns at once. An unknown tank is
        /// ignored.
        /// </summary>
        public void Fill(string tank, TimeSpan duration)
        {
            TankState state = FindTank(tank);
            if (state == null)
            {
                return;
            }

            lock (tankSyncLock)
            {
                try
                {
                    board.RunPump(state.Definition.FillPump, duration);
                }
                catch (USBExpressDeviceException)
                {
                    fillError = true;
                }
            }
        }

        /// <summary>
        /// Stops the tank's fill pump at once.
        /// </summary>
        public void FillCancel(string color)
        {
            TankState state = FindTank(color);
            if (state == null)
            {
                return;
            }

            lock (tankSyncLock)
            {
                try
                {
                    board.PumpOff(state.Definition.FillPump);
                }
                catch (USBExpressDeviceException)
                {
                    fillError = true;
                }
            }
        }

        public void FillCancelAll()
        {
            lock (tankSyncLock)
            {
                List<int> pumps = new List<int>();
                foreach (TankState state in tanks)
                {
                    pumps.Add(state.Definition.FillPump);
                }

                try
                {
                    board.PumpsOff(pumps);
                }
                catch (USBExpressDeviceException)
                {
                    fillError = true;
                }
            }
        }

        /// <summary>
        /// Opens the tank's recirculation valve for the duration. Tanks without one are ignored.
        /// </summary>
        public void Recirculate(string tank, TimeSpan duration)
        {
            TankState state = FindTank(tank);
            if (state == null || state.Definition.RecircValve < 0)
            {
                return;
            }

            lock (tankSyncLock)
            {
                try
                {
                    board.ValveOn(state.Definition.RecircValve);
                    state.StopRecirculationTime = DateTime.Now + duration;
                    state.Recirculating = true;
                }
                catch (USBExpressDeviceException)
                {
                    fillError = true;
                }
            }
        }

        public void RecirculateCancelAll()
        {
            lock (tankSyncLock)
            {
                List<int> valves = new List<int>();
                foreach (TankState state in tanks)
                {
                    if (state.Definition.RecircValve >= 0)
                    {
                        valves.Add(state.Definition.RecircValve);
                    }
                    state.Recirculating = false;
                }

                try
                {
                    board.ValvesOff(valves);
                }
                catch (USBExpressDeviceException)
                {
                    fillError = true;
                }
            }
        }

        /// <summary>
        /// Ends the tank's recirculation once its time is up. True when the board did not answer,
        /// now or during an earlier fill or recirculation command.
        /// </summary>
        public bool ProcessHeadEvents(string color)
        {
            TankState state = FindTank(color);

            lock (tankSyncLock)
            {
                if (fillError)
                {
                    return true;
                }

                if (state != null && state.Recirculating && DateTime.Now >= state.StopRecirculationTime)
                {
                    try
                    {
                        board.ValveOff(state.Definition.RecircValve);
                        state.Recirculating = false;
                    }
                    catch (USBExpressDeviceException)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool Purge(string colorPrefix, TimeSpan duration)
        {
            return PurgeMultiple(new List<string>(new string[] { colorPrefix }), duration);
        }

        /// <summary>
        /// Runs the purge groups of the named tank groups ("cmyk", "w") together, waits out the
        /// duration and then raises PurgeDoneEvent once per purge group.
        /// </summary>
        public bool PurgeMultiple(List<string> colorPrefixes, TimeSpan duration)
        {
            List<int> purgeGroups = new List<int>();
            foreach (string prefix in colorPrefixes)
            {
                foreach (TankGroup group in T1000Wiring.TankGroups)
                {
                    if (String.Compare(group.Name, prefix, true) == 0 && !purgeGroups.Contains(group.PurgeGroup))
                    {
                        purgeGroups.Add(group.PurgeGroup);
                    }
                }
            }

            try
            {
                board.RunPurgeGroups(purgeGroups, duration);
            }
            catch (USBExpressDeviceException)
            {
                return true;
            }

            Thread.Sleep(duration);

            foreach (int purgeGroup in purgeGroups)
            {
                InkRunDoneEventArgs e = new InkRunDoneEventArgs();
                e.HeadNumber = purgeGroup;
                e.Milliseconds = (int)duration.TotalMilliseconds;
                FirePurgeDoneEvent(e);
            }
            return false;
        }

        private TankState FindTank(string name)
        {
            foreach (TankState state in tanks)
            {
                if (String.Compare(state.Definition.Name, name, true) == 0)
                {
                    return state;
                }
            }
            return null;
        }
    }
}
