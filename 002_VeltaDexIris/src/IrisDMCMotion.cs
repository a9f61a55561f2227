using System;
using System.Globalization;
using System.Threading;
using VeltaDex.Motion;

namespace VeltaDex.Iris
{
    /// <summary>
    /// The Iris printer's motion: the carriage and the two sides of the gantry on a Galil DMC
    /// controller.
    /// </summary>
    /// <remarks>
    /// Axes: X and Y drive the two sides of the gantry, Z drives the carriage. Each axis' main
    /// encoder is its motor (read with _TP); its auxiliary encoder is a linear encoder with 25400
    /// counts per inch (read with _TD), the carriage's being the same one the carriage controller
    /// fires the heads from. Carriage positions in inches are motor counts over the controller
    /// variable carSpi (measured by CarriageCalibrate); gantry moves are in motor counts, worked
    /// out by IrisPrintControl from the gantry profile.
    /// The controller's program (the .dmc file burned into it) must provide what the region
    /// "Controller contract" lists: #AUTO setting the variables, #HOMEC (thread 1) homing the
    /// carriage to its switch and defining its position as carHmCt motor and carHmLn linear
    /// counts, #HOMEG (thread 2) homing both gantry sides and defining 0, and #PASSF / #PASSR
    /// (thread 1) moving the carriage to carDest and, once its motor passes carTrig forwards /
    /// backwards, the gantry to ganX,ganY.
    /// </remarks>
    public class IrisDMCMotion : BaseDMCMotion
    {
        #region Controller contract

        /// <summary>The controller's index for apiOpen (there is one controller).</summary>
        private const int ControllerIndex = 0;

        private const string CarriageAxis = "Z";
        private const string GantryXAxis = "X";
        private const string GantryYAxis = "Y";
        private const string GantryAxes = "XY";
        private const string AllAxes = "XYZ";

        /// <summary>Thread of the carriage routines (#HOMEC, #PASSF, #PASSR).</summary>
        private const int CarriageThread = 1;

        /// <summary>Thread of the gantry home routine (#HOMEG).</summary>
        private const int GantryThread = 2;

        private const string HomeCarriageLabel = "#HOMEC";
        private const string HomeGantryLabel = "#HOMEG";
        private const string PrintPassForwardLabel = "#PASSF";
        private const string PrintPassReverseLabel = "#PASSR";

        /// <summary>1 once the carriage has homed since the controller started.</summary>
        private const string CarriageHomedVariable = "carHomed";
        /// <summary>1 once the gantry has homed since the controller started.</summary>
        private const string GantryHomedVariable = "ganHomed";
        /// <summary>Carriage motor counts per inch.</summary>
        private const string CarriageStepsPerInchVariable = "carSpi";
        /// <summary>Motor count #HOMEC gives the carriage on its home switch.</summary>
        private const string CarriageHomeCountsVariable = "carHmCt";
        /// <summary>Linear encoder count #HOMEC gives the carriage on its home switch.</summary>
        private const string CarriageHomeLinearVariable = "carHmLn";
        /// <summary>Print pass: carriage destination, motor counts.</summary>
        private const string CarriageDestinationVariable = "carDest";
        /// <summary>Print pass: carriage motor count at which the gantry starts its move.</summary>
        private const string CarriageTriggerVariable = "carTrig";
        /// <summary>Print pass: gantry X destination, motor counts.</summary>
        private const string GantryXVariable = "ganX";
        /// <summary>Print pass: gantry Y destination, motor counts.</summary>
        private const string GantryYVariable = "ganY";

        private const string ExecuteCommand = "XQ {0},{1};";
        private const string CarriageMoveCommand = "PA ,,{0};BG Z;";
        private const string CarriageMoveRelativeCommand = "PR ,,{0};BG Z;";
        private const string CarriageDefinePositionCommand = "DP ,,{0};";
        private const string CarriageParamsCommand = "SP ,,{0};AC ,,{1};DC ,,{2};";
        private const string GantrySpeedCommand = "SP {0},{0};";
        private const string GantryMoveCommand = "PA {0},{1};BG XY;";
        private const string BurnVariablesCommand = "BV;";
        private const string AxisMovingOperand = "_BG{0}";

        #endregion

        #region Machine constants

        /// <summary>Carriage linear encoder counts per inch.</summary>
        private const double CarriageLinearEncoderStepsPerInch = 25400.0;
        /// <summary>Gantry motor counts per inch (used for speeds and the no-hunting move).</summary>
        private const double GantryMotorStepsPerInch = 20320.0;
        /// <summary>Used until the controller's carSpi has been read.</summary>
        private const double DefaultCarriageMotorStepsPerInch = 5900.0;
        /// <summary>The carriage's home switch and park position, at the maintenance station.</summary>
        private const double MaintenancePositionInches = 132.0;
        private const double CarriageHomeSpeed = 10.0;
        private const double CarriageHomeAcceleration = 100.0;
        private const double GantryHomeSpeed = 1.0;
        private const double CalibrationDistanceInches = 40.0;
        /// <summary>Largest disagreement of carriage motor and linear encoder, inches.</summary>
        private const double CarriageEncoderToleranceInches = 0.05;
        /// <summary>How far from the park position the carriage still counts as home, inches.</summary>
        private const double CarriageHomeToleranceInches = 0.05;
        private static readonly TimeSpan HomeTimeout = TimeSpan.FromSeconds(120);
        private static readonly TimeSpan PrintPassTimeout = TimeSpan.FromSeconds(60);

        #endregion

        private IrisMotionConfigurationSection settings;
        private bool beepOnMoves;
        private double carriageMotorStepsPerInch = DefaultCarriageMotorStepsPerInch;

        /// <summary>
        /// Raised (on a worker thread) when a carriage home started by CarriageHome has finished.
        /// </summary>
        public event EventHandler CarriageHomeFinishedEvent;

        /// <summary>
        /// Raised before each move while BeepOnMoves is set.
        /// </summary>
        public event EventHandler MoveStartingEvent;

        /// <summary>
        /// Raised for a motion error that cannot be thrown to a caller.
        /// </summary>
        public event EventHandler<IrisMotionErrorEvent> MotionError;

        /// <summary>
        /// Raised with information worth logging.
        /// </summary>
        public event Action<object, string> MotionInfoEvent;

        public IrisDMCMotion(IrisMotionConfigurationSection settings)
        {
            this.settings = settings;
            BeepOnMoves = true;
        }

        #region Properties

        /// <summary>
        /// When set, MoveStartingEvent is raised before each move.
        /// </summary>
        public bool BeepOnMoves
        {
            get
            {
                return beepOnMoves;
            }
            set
            {
                beepOnMoves = value;
            }
        }

        /// <summary>
        /// Distance the carriage needs past the image to slow down from print speed, inches.
        /// </summary>
        public double CarriageDecelerationDistance
        {
            get { return 2.0; }
        }

        /// <summary>
        /// Deceleration distance for a 1x test print, inches.
        /// </summary>
        public double CarriageDecelerationDistance1xTestPrint
        {
            get { return 1.0; }
        }

        /// <summary>
        /// The carriage's park position at the maintenance station; no pass may go beyond it.
        /// </summary>
        public double CarriageMaintenancePositionInches
        {
            get { return MaintenancePositionInches; }
        }

        /// <summary>
        /// Gantry linear encoder counts per inch (one per micron).
        /// </summary>
        public double GantryLinearEncoderStepsPerInch
        {
            get { return 25400.0; }
        }

        /// <summary>
        /// The gantry position of the print origin, inches.
        /// </summary>
        public double GantryPrintOrigin
        {
            get { return settings.PrintOriginY; }
        }

        /// <summary>
        /// True once the carriage has homed; false also when the controller's program is missing.
        /// </summary>
        public bool CarriageHasHomed
        {
            get { return VariableExists(CarriageHomedVariable) && QueryVariable(CarriageHomedVariable) != 0; }
        }

        /// <summary>
        /// True once the gantry has homed; false also when the controller's program is missing.
        /// </summary>
        public bool GantryHasHomed
        {
            get { return VariableExists(GantryHomedVariable) && QueryVariable(GantryHomedVariable) != 0; }
        }

        /// <summary>
        /// True when the carriage has homed and stands still at its park position.
        /// </summary>
        public bool CarriageIsHome
        {
            get
            {
                return CarriageHasHomed && !CarriageIsMoving() &&
                    Math.Abs(GetCarriageLocationInches() - MaintenancePositionInches) <= CarriageHomeToleranceInches;
            }
        }

        #endregion

        #region Controller

        /// <summary>
        /// Opens the controller and reads the carriage's calibration from it.
        /// </summary>
        public void InitController()
        {
            base.InitController(ControllerIndex);

            if (VariableExists(CarriageStepsPerInchVariable))
            {
                carriageMotorStepsPerInch = QueryVariable(CarriageStepsPerInchVariable);
            }
        }

        #endregion

        #region Carriage

        /// <summary>
        /// Sets or clears the controller's carriage-homed flag.
        /// </summary>
        public void SetCarriageHomeFlag(bool value)
        {
            SetVariable(CarriageHomedVariable, value ? 1 : 0);
        }

        /// <summary>
        /// Starts homing the carriage and returns; CarriageHomeFinishedEvent is raised when it has
        /// homed, MotionError when it has not.
        /// </summary>
        public void CarriageHome()
        {
            FireMoveStarting();

            SetVariable(CarriageHomeCountsVariable, Math.Round(MaintenancePositionInches * carriageMotorStepsPerInch));
            SetVariable(CarriageHomeLinearVariable, Math.Round(MaintenancePositionInches * CarriageLinearEncoderStepsPerInch));
            SetCarriageMotionParams(CarriageHomeSpeed, CarriageHomeAcceleration, CarriageHomeAcceleration);
            SetCarriageHomeFlag(false);
            Execute(HomeCarriageLabel, CarriageThread);

            Thread watcher = new Thread(WatchCarriageHome);
            watcher.IsBackground = true;
            watcher.Start();
        }

        private void WatchCarriageHome()
        {
            try
            {
                WaitForThreadAvailable(CarriageThread, HomeTimeout);

                if (!CarriageHasHomed)
                {
                    FireMotionError("The carriage did not find its home switch.");
                    return;
                }

                FireMotionInfo(String.Format("Carriage homed at {0:F3} inches.", GetCarriageLocationInches()));

                EventHandler handler = CarriageHomeFinishedEvent;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
            catch (DMCCommException e)
            {
                FireMotionError(e.Message);
            }
            catch (DMCMotionException e)
            {
                FireMotionError(e.Message);
            }
        }

        /// <summary>
        /// Moves the carriage to its park position at the maintenance station.
        /// </summary>
        public void CarriageMoveHome()
        {
            CarriageMoveAbsolute(MaintenancePositionInches);
        }

        /// <summary>
        /// Starts a carriage move to an absolute position in inches.
        /// </summary>
        public void CarriageMoveAbsolute(double inches)
        {
            FireMoveStarting();
            SendMessage(String.Format(CultureInfo.InvariantCulture, CarriageMoveCommand, CarriageCounts(inches)));
        }

        /// <summary>
        /// Sets carriage speed (inches/s), acceleration and deceleration (inches/s²).
        /// </summary>
        public void SetCarriageMotionParams(double speed, double accel, double decel)
        {
            SendMessage(String.Format(CultureInfo.InvariantCulture, CarriageParamsCommand,
                CarriageCounts(speed), CarriageCounts(accel), CarriageCounts(decel)));
        }

        /// <summary>
        /// Measures the carriage motor's counts per inch against the linear encoder over a long
        /// move, stores it on the controller and parks the carriage.
        /// </summary>
        public void CarriageCalibrate()
        {
            SetCarriageMotionParams(CarriageHomeSpeed, CarriageHomeAcceleration, CarriageHomeAcceleration);
            CarriageMoveHome();
            WaitForCarriageMotionComplete();

            long motorStart = GetMotorPosition(CarriageAxis);
            long linearStart = GetEncoderPosition(CarriageAxis);

            FireMoveStarting();
            SendMessage(String.Format(CultureInfo.InvariantCulture, CarriageMoveRelativeCommand,
                -(long)Math.Round(CalibrationDistanceInches * carriageMotorStepsPerInch)));
            WaitForCarriageMotionComplete();

            long motorEnd = GetMotorPosition(CarriageAxis);
            long linearEnd = GetEncoderPosition(CarriageAxis);

            if (linearEnd == linearStart || motorEnd == motorStart)
            {
                throw new DMCMotionException("The carriage did not move during calibration.");
            }

            double stepsPerInch = (double)(motorEnd - motorStart) /
                ((double)(linearEnd - linearStart) / CarriageLinearEncoderStepsPerInch);

            carriageMotorStepsPerInch = stepsPerInch;
            SetVariable(CarriageStepsPerInchVariable, stepsPerInch);
            SendMessage(BurnVariablesCommand);
            // The motor count is redefined from the linear encoder so both agree under the new
            // calibration.
            SendMessage(String.Format(CultureInfo.InvariantCulture, CarriageDefinePositionCommand,
                CarriageCounts(linearEnd / CarriageLinearEncoderStepsPerInch)));

            FireMotionInfo(String.Format("Carriage calibrated:  {0:F2} motor steps per inch.", stepsPerInch));

            CarriageMoveHome();
            WaitForCarriageMotionComplete();
        }

        /// <summary>
        /// True when the carriage's motor and linear encoder agree on where it is.
        /// </summary>
        public bool CarriageEncoderIsOkay()
        {
            double motorInches = GetMotorPosition(CarriageAxis) / carriageMotorStepsPerInch;
            double linearInches = GetEncoderPosition(CarriageAxis) / CarriageLinearEncoderStepsPerInch;

            return Math.Abs(motorInches - linearInches) <= CarriageEncoderToleranceInches;
        }

        public bool CarriageIsMoving()
        {
            return QueryVariable(String.Format(AxisMovingOperand, CarriageAxis)) != 0;
        }

        /// <summary>
        /// The carriage's position from its linear encoder, inches; negative means the position is
        /// not valid.
        /// </summary>
        public double GetCarriageLocationInches()
        {
            return GetEncoderPosition(CarriageAxis) / CarriageLinearEncoderStepsPerInch;
        }

        /// <summary>
        /// The carriage linear encoder as the controller reads it.
        /// </summary>
        public long GetCarriageLinearEncoderCounts()
        {
            return GetEncoderPosition(CarriageAxis);
        }

        public void WaitForCarriageMotionComplete()
        {
            WaitForMotionComplete(CarriageAxis);
        }

        #endregion

        #region Gantry

        /// <summary>
        /// Starts homing the gantry and returns; WaitForGantryMotionComplete waits for it.
        /// </summary>
        public void GantryHome()
        {
            FireMoveStarting();
            SetGantrySpeed(GantryHomeSpeed);
            SetVariable(GantryHomedVariable, 0);
            Execute(HomeGantryLabel, GantryThread);
        }

        /// <summary>
        /// Sets the gantry speed, inches/s.
        /// </summary>
        public void SetGantrySpeed(double speed)
        {
            SendMessage(String.Format(CultureInfo.InvariantCulture, GantrySpeedCommand,
                (long)Math.Round(speed * GantryMotorStepsPerInch)));
        }

        /// <summary>
        /// Starts a move of both gantry sides to absolute motor counts.
        /// </summary>
        public void GantryMoveAbsoluteMotorCounts(long x, long y)
        {
            FireMoveStarting();
            SendMessage(String.Format(CultureInfo.InvariantCulture, GantryMoveCommand, x, y));
        }

        /// <summary>
        /// Moves both gantry sides so their linear encoders should read the given position: one
        /// move worked out from where the encoders are now, with no correction afterwards.
        /// </summary>
        public void GantryMoveNoHunting(double inches)
        {
            double target = inches * GantryLinearEncoderStepsPerInch;
            double countsPerStep = GantryMotorStepsPerInch / GantryLinearEncoderStepsPerInch;

            long x = GetMotorPosition(GantryXAxis) + (long)Math.Round((target - GetEncoderPosition(GantryXAxis)) * countsPerStep);
            long y = GetMotorPosition(GantryYAxis) + (long)Math.Round((target - GetEncoderPosition(GantryYAxis)) * countsPerStep);

            GantryMoveAbsoluteMotorCounts(x, y);
        }

        public bool GantryIsMoving()
        {
            return ThreadIsRunning(GantryThread) ||
                QueryVariable(String.Format(AxisMovingOperand, GantryXAxis)) != 0 ||
                QueryVariable(String.Format(AxisMovingOperand, GantryYAxis)) != 0;
        }

        /// <summary>
        /// Waits for a gantry home to finish, then for both gantry sides to stop.
        /// </summary>
        public void WaitForGantryMotionComplete()
        {
            WaitForThreadAvailable(GantryThread, HomeTimeout);
            WaitForMotionComplete(GantryAxes);
        }

        public long GetXEncoderPosition()
        {
            return GetEncoderPosition(GantryXAxis);
        }

        public long GetYEncoderPosition()
        {
            return GetEncoderPosition(GantryYAxis);
        }

        public long GetXMotorPosition()
        {
            return GetMotorPosition(GantryXAxis);
        }

        public long GetYMotorPosition()
        {
            return GetMotorPosition(GantryYAxis);
        }

        #endregion

        #region Print pass

        /// <summary>
        /// Starts a print pass: the carriage moves to destination (inches) and, once it passes
        /// gantryTrigger (inches), the gantry moves to the given motor counts.
        /// </summary>
        public void StartPrintPass(double destination, double gantryTrigger, long xCounts, long yCounts)
        {
            WaitForThreadAvailable(CarriageThread, PrintPassTimeout);

            long destinationCounts = CarriageCounts(destination);
            bool forward = destinationCounts >= GetMotorPosition(CarriageAxis);

            SetVariable(CarriageDestinationVariable, destinationCounts);
            SetVariable(CarriageTriggerVariable, CarriageCounts(gantryTrigger));
            SetVariable(GantryXVariable, xCounts);
            SetVariable(GantryYVariable, yCounts);

            FireMoveStarting();
            Execute(forward ? PrintPassForwardLabel : PrintPassReverseLabel, CarriageThread);
        }

        /// <summary>
        /// Waits until the pass has started its gantry move and every axis has stopped.
        /// </summary>
        public void WaitForPrintPassComplete()
        {
            WaitForThreadAvailable(CarriageThread, PrintPassTimeout);
            WaitForMotionComplete(AllAxes);
        }

        /// <summary>
        /// Waits until the carriage, heading for destination, has passed gantryTrigger (the end of
        /// the printed part of the pass).
        /// </summary>
        public void WaitForLastDropFired(double destination, double gantryTrigger)
        {
            bool forward = destination >= gantryTrigger;
            DateTime start = DateTime.Now;

            while (true)
            {
                double position = GetCarriageLocationInches();

                if (forward ? position >= gantryTrigger : position <= gantryTrigger)
                {
                    return;
                }

                if (!CarriageIsMoving() && !ThreadIsRunning(CarriageThread))
                {
                    throw new DMCMotionException(String.Format("The carriage stopped at {0:F3} inches before the end of the pass at {1:F3} inches.",
                        position, gantryTrigger));
                }

                if (DateTime.Now - start > PrintPassTimeout)
                {
                    throw new DMCMotionException("The carriage did not reach the end of the print pass in time.");
                }

                Thread.Sleep(5);
            }
        }

        #endregion

        #region Helpers

        private long CarriageCounts(double inches)
        {
            return (long)Math.Round(inches * carriageMotorStepsPerInch);
        }

        private void Execute(string label, int thread)
        {
            SendMessage(String.Format(CultureInfo.InvariantCulture, ExecuteCommand, label, thread));
        }

        private void FireMoveStarting()
        {
            EventHandler handler = MoveStartingEvent;
            if (BeepOnMoves && handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void FireMotionError(string message)
        {
            EventHandler<IrisMotionErrorEvent> handler = MotionError;
            if (handler != null)
            {
                handler(this, new IrisMotionErrorEvent(message));
            }
        }

        private void FireMotionInfo(string message)
        {
            Action<object, string> handler = MotionInfoEvent;
            if (handler != null)
            {
                handler(this, message);
            }
        }

        #endregion
    }
}
