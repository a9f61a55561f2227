using System;
using System.Threading;

namespace VeltaDex.Iris
{
    /// <summary>
    /// State machine of one UV lamp (left or right) of the carriage. It drives the lamp's shutter
    /// controller through the lamp and fan bits of the lamp control register:
    /// Off -> Ignition -> WarmUp -> On -> CoolingFan -> Off.
    /// Switching off during ignition does not cut the arc being struck: the lamp stays in
    /// IgnitionInterrupt until the ignition interval has passed, then cools through
    /// CoolingNoIgnitionFanOn and CoolingNoIgnition. A lamp that is still cooling cannot be
    /// ignited; a GoToBulbOn request made then is kept and carried out once the lamp is Off.
    /// An On lamp goes off by itself once BulbOnStateTimeout has passed without
    /// UpdateBulbOnTimeout being called.
    /// </summary>
    public class GuiBulb
    {
        /// <summary>
        /// How often the state machine looks at its timeouts.
        /// </summary>
        private static readonly TimeSpan tickInterval = TimeSpan.FromMilliseconds(250);

        private readonly IrisCarriageController.LampControl lamp;
        private readonly object stateLock = new object();
        private System.Threading.Timer tickTimer;

        private BulbState state = BulbState.Off;
        private DateTime stateStartTime = DateTime.Now;
        private DateTime lastOnUpdateTime = DateTime.Now;
        private bool onRequested = false;
        private TimeSpan bulbOnStateTimeout;
        private TimeSpan bulbIgnitionStateTimeout;
        private TimeSpan bulbWarmingStateTimeout;
        private TimeSpan bulbFanCoolingStateTimeout;
        private TimeSpan bulbNoIgnitionStateTimeout;
        private TimeSpan bulbNoIgnitionFanOnStateTimeout;

        /// <summary>
        /// Creates the state machine of one lamp, in state Off. Nothing is sent to the lamp until
        /// the state changes.
        /// </summary>
        /// <param name="controller">The carriage controller that owns both lamps.</param>
        /// <param name="left">true for the left lamp, false for the right one.</param>
        public GuiBulb(IrisCarriageController controller, bool left)
        {
            lamp = left ? controller.LeftShutter : controller.RightShutter;
        }

        #region State timeouts
        /// <summary>
        /// How long an On lamp stays on without UpdateBulbOnTimeout being called.
        /// </summary>
        public TimeSpan BulbOnStateTimeout
        {
            get
            {
                return bulbOnStateTimeout;
            }
            set
            {
                bulbOnStateTimeout = value;
            }
        }

        /// <summary>
        /// How long the lamp is driven at high power to strike the arc.
        /// </summary>
        public TimeSpan BulbIgnitionStateTimeout
        {
            get
            {
                return bulbIgnitionStateTimeout;
            }
            set
            {
                bulbIgnitionStateTimeout = value;
            }
        }

        /// <summary>
        /// How long a struck lamp warms at high power before it counts as On.
        /// </summary>
        public TimeSpan BulbWarmingStateTimeout
        {
            get
            {
                return bulbWarmingStateTimeout;
            }
            set
            {
                bulbWarmingStateTimeout = value;
            }
        }

        /// <summary>
        /// How long the fan runs after a lit lamp is switched off.
        /// </summary>
        public TimeSpan BulbFanCoolingStateTimeout
        {
            get
            {
                return bulbFanCoolingStateTimeout;
            }
            set
            {
                bulbFanCoolingStateTimeout = value;
            }
        }

        /// <summary>
        /// How long the lamp rests with the fan off after an interrupted ignition.
        /// </summary>
        public TimeSpan BulbNoIgnitionStateTimeout
        {
            get
            {
                return bulbNoIgnitionStateTimeout;
            }
            set
            {
                bulbNoIgnitionStateTimeout = value;
            }
        }

        /// <summary>
        /// How long the fan runs after an interrupted ignition.
        /// </summary>
        public TimeSpan BulbNoIgnitionFanOnStateTimeout
        {
            get
            {
                return bulbNoIgnitionFanOnStateTimeout;
            }
            set
            {
                bulbNoIgnitionFanOnStateTimeout = value;
            }
        }
        #endregion

        #region State
        /// <summary>
        /// The current state of the lamp.
        /// </summary>
        public BulbState State
        {
            get
            {
                return state;
            }
        }

        /// <summary>
        /// True while the lamp is lit or being lit.
        /// </summary>
        public bool IsHot
        {
            get
            {
                BulbState s = state;
                return s == BulbState.Ignition || s == BulbState.WarmUp || s == BulbState.On || s == BulbState.IgnitionInterrupt;
            }
        }

        /// <summary>
        /// True only when the lamp is off and done cooling.
        /// </summary>
        public bool IsOff
        {
            get
            {
                return state == BulbState.Off;
            }
        }

        /// <summary>
        /// True in every state that runs the lamp fan.
        /// </summary>
        public bool IsFanOn
        {
            get
            {
                return (ModeOf(state) & ShutterMode.FanOn) == ShutterMode.FanOn;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Starts the ticks that move the lamp through its timed states.
        /// </summary>
        public void StartTick()
        {
            lock (stateLock)
            {
                if (tickTimer == null)
                    tickTimer = new System.Threading.Timer(Tick, null, tickInterval, tickInterval);
            }
        }

        /// <summary>
        /// Lights the lamp. An On lamp gets a fresh on timeout; a lamp that is still cooling is lit
        /// once it is Off.
        /// </summary>
        public void GoToBulbOn()
        {
            lock (stateLock)
            {
                switch (state)
                {
                    case BulbState.Off:
                        ChangeState(BulbState.Ignition);
                        break;
                    case BulbState.On:
                        lastOnUpdateTime = DateTime.Now;
                        break;
                    case BulbState.IgnitionInterrupt:
                        // The arc is still being struck: carry on with the ignition.
                        state = BulbState.Ignition;
                        break;
                    case BulbState.CoolingFan:
                    case BulbState.CoolingNoIgnition:
                    case BulbState.CoolingNoIgnitionFanOn:
                        onRequested = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Switches the lamp off; the fan keeps running while it cools.
        /// </summary>
        public void GoToBulbOff()
        {
            lock (stateLock)
            {
                onRequested = false;
                switch (state)
                {
                    case BulbState.Ignition:
                        // Keeps the ignition start time: the interrupt lasts until the ignition
                        // interval is over.
                        state = BulbState.IgnitionInterrupt;
                        break;
                    case BulbState.WarmUp:
                    case BulbState.On:
                        ChangeState(BulbState.CoolingFan);
                        break;
                }
            }
        }

        /// <summary>
        /// Restarts the on timeout of an On lamp, so it is not switched off while it is used.
        /// </summary>
        public void UpdateBulbOnTimeout()
        {
            lock (stateLock)
            {
                lastOnUpdateTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Text for the lamp status boxes: the state and, for timed states, the seconds left.
        /// </summary>
        public string GetStateString()
        {
            lock (stateLock)
            {
                string text;
                switch (state)
                {
                    case BulbState.Off: text = "Off"; break;
                    case BulbState.Ignition: text = "Igniting"; break;
                    case BulbState.WarmUp: text = "Warming Up"; break;
                    case BulbState.On: text = "On"; break;
                    case BulbState.CoolingFan: text = "Cooling"; break;
                    case BulbState.CoolingNoIgnition: text = "Cooling (No Ignition)"; break;
                    case BulbState.IgnitionInterrupt: text = "Ignition Interrupted"; break;
                    case BulbState.CoolingNoIgnitionFanOn: text = "Cooling, Fan On (No Ignition)"; break;
                    default: text = state.ToString(); break;
                }
                if (state != BulbState.Off && state != BulbState.On)
                {
                    TimeSpan left = TimeoutOf(state) - (DateTime.Now - stateStartTime);
                    if (left < TimeSpan.Zero)
                        left = TimeSpan.Zero;
                    text += string.Format(" ({0} s)", (int)Math.Ceiling(left.TotalSeconds));
                }
                return text;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Moves to the next state once the current state's time is up.
        /// </summary>
        private void Tick(object unused)
        {
            lock (stateLock)
            {
                try
                {
                    DateTime now = DateTime.Now;
                    if (state == BulbState.On)
                    {
                        if (now - lastOnUpdateTime > BulbOnStateTimeout)
                            ChangeState(BulbState.CoolingFan);
                        return;
                    }
                    if (state == BulbState.Off || now - stateStartTime < TimeoutOf(state))
                        return;

                    switch (state)
                    {
                        case BulbState.Ignition:
                            ChangeState(BulbState.WarmUp);
                            break;
                        case BulbState.WarmUp:
                            ChangeState(BulbState.On);
                            break;
                        case BulbState.IgnitionInterrupt:
                            ChangeState(BulbState.CoolingNoIgnitionFanOn);
                            break;
                        case BulbState.CoolingNoIgnitionFanOn:
                            ChangeState(BulbState.CoolingNoIgnition);
                            break;
                        case BulbState.CoolingFan:
                        case BulbState.CoolingNoIgnition:
                            ChangeState(BulbState.Off);
                            if (onRequested)
                            {
                                onRequested = false;
                                ChangeState(BulbState.Ignition);
                            }
                            break;
                    }
                }
                catch (Exception)
                {
                    // The carriage controller did not take the command: the state is kept and the
                    // change is tried again on the next tick.
                }
            }
        }

        /// <summary>
        /// Sends the lamp/fan bits of the new state to the lamp (when they differ from the
        /// current ones), then enters the state.
        /// </summary>
        private void ChangeState(BulbState newState)
        {
            ShutterMode mode = ModeOf(newState);
            if (mode != ModeOf(state))
                lamp.SetShutterMode(mode, 0u, 100u);
            state = newState;
            stateStartTime = DateTime.Now;
            if (newState == BulbState.On)
                lastOnUpdateTime = stateStartTime;
        }

        /// <summary>
        /// Lamp control bits of each state: high power to strike and warm the lamp, standby once
        /// it is on, the fan alone while it cools.
        /// </summary>
        private static ShutterMode ModeOf(BulbState bulbState)
        {
            switch (bulbState)
            {
                case BulbState.Ignition:
                case BulbState.IgnitionInterrupt:
                case BulbState.WarmUp:
                    return ShutterMode.FanOn | ShutterMode.LampHighPower | ShutterMode.LampStandbyEnable;
                case BulbState.On:
                    return ShutterMode.FanOn | ShutterMode.LampStandbyEnable;
                case BulbState.CoolingFan:
                case BulbState.CoolingNoIgnitionFanOn:
                    return ShutterMode.FanOn;
                default:
                    return ShutterMode.AllDisabled;
            }
        }

        /// <summary>
        /// How long each timed state lasts. IgnitionInterrupt ends with the ignition interval it
        /// interrupted.
        /// </summary>
        private TimeSpan TimeoutOf(BulbState bulbState)
        {
            switch (bulbState)
            {
                case BulbState.Ignition:
                case BulbState.IgnitionInterrupt:
                    return BulbIgnitionStateTimeout;
                case BulbState.WarmUp:
                    return BulbWarmingStateTimeout;
                case BulbState.On:
                    return BulbOnStateTimeout;
                case BulbState.CoolingFan:
                    return BulbFanCoolingStateTimeout;
                case BulbState.CoolingNoIgnition:
                    return BulbNoIgnitionStateTimeout;
                case BulbState.CoolingNoIgnitionFanOn:
                    return BulbNoIgnitionFanOnStateTimeout;
                default:
                    return TimeSpan.Zero;
            }
        }
        #endregion
    }
}
