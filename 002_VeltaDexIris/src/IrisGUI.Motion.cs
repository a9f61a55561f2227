/*
 * Connects the form to the carriage, the motion controller and print control, and handles the
 * manual carriage and gantry buttons. InitCarriage builds the carriage and its heads from the
 * config. InitMotion creates the controller, subscribes to its events and reads back the carriage
 * position, which it writes into the carriage. InitPrintControl hands motionControl,
 * tendingManager, carriage and gantryProfile to a new IrisPrintControl, so the carriage and motion
 * controller must exist first. In the button handlers, DMCCommException raises
 * MotionControllerAbsentEvent and DMCMotionException is logged and shown in a message box. The
 * print-init handler checks ink, bulbs and temperatures before it signals that pre-print setup is
 * done.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using VeltaDex.Iris;
using VeltaDex.Global;
using VeltaDex.GUIControls;
using VeltaDex.Head;
using VeltaDex.Iris.Head;
using VeltaDex.Motion;
using Timer = System.Windows.Forms.Timer;

namespace VeltaDex.Iris
{
    public partial class IrisGUI : Form
    { 
        #region native methods

        /// <summary>
        /// Builds the carriage from the configured head definitions. InitMotion calls
        /// carriage.SetCarriagePositionInches when the carriage has already homed, so this must run
        /// before it. InitPrintControl reads whiteMachine, which is set here, so this must also run
        /// before that. Every head is checked for the white name, but only active heads are added
        /// to the carriage.
        /// </summary>
        private void InitCarriage()
        {
            ZenlaVoHeadAlignment tempAlignment;
            IrisZenlaVoPrinthead head;
            DatumLocation headDatum = new DatumLocation();

            carriage = new IrisCarriage(configObject.HeadDefinitions.HeadProperties);

            // The voltage calibration table is optional; when the config has no elements the load
            // call is skipped entirely.
            if (configObject.VoltageCalibrationElements != null)
                carriage.CarriageController.VoltageController.LoadCalibrationTable(configObject.VoltageCalibrationElements);

            foreach (ZenlaVoHeadElement head1 in configObject.HeadDefinitions.HeadProperties)
            {
                // Any head, active or not, whose name contains "white" in any letter case marks
                // the machine as white-capable. The flag is never cleared here, so one matching
                // head is enough.
                if (head1.Name.ToLower().Contains("white"))
                    this.whiteMachine = true;

                if (head1.Active)
                {
                    // Alignments are indexed by the head's Address, so each active head needs an
                    // entry under that key in HeadAlignments.
                    tempAlignment = configObject.AlignmentSettings.HeadAlignments[head1.Address];

                    headDatum = tempAlignment.ForwardHeadDatum;
                    // A fixed 0.2 is added to both X datums before the head is built, for example
                    // a forward X of 1.5 becomes 1.7. AdjustHeadPositionsByWaveform adds the same
                    // 0.2 when it recomputes the datums.
                    headDatum.XForward += 0.2;
                    headDatum.XReverse += 0.2;

                    // Color holds a comma-separated list, and empty entries are dropped. "C,,M,"
                    // yields two colors, "C" and "M". Spaces are not trimmed, so "C, M" yields "C"
                    // and " M".
                    string[] colorList = head1.Color.Split(new char[1] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    head = new IrisZenlaVoPrinthead(head1.Address, head1.Name, colorList, headDatum, tempAlignment.Angle, 
                        head1.DrivingVoltageAL, head1.RowIndex);

                    // Every head gets the same half-head horizontal and vertical DPI constants
                    // from IrisZenlaVoPrinthead.
                    head.SetHeadProperties(IrisZenlaVoPrinthead.HalfHeadHDPI, IrisZenlaVoPrinthead.HalfHeadVDPI);
                    carriage.AddHead(head);
                }
            }

            // The starting position is the saved home position. InitMotion replaces it with the
            // controller's reading when the carriage has already homed, and OnHomeDone rewrites
            // the saved value after each home.
            carriage.SetCarriagePositionInches(configObject.MotionSettings.CarriageHomePositionInches);

            carriage.CarriageController.FanControl(true, true);
        }

        /// <summary>
        /// Recomputes each aligned head's datum and angle for one print direction, applying the
        /// print alignment's color adjustments. When map is null the datums are left as they are,
        /// but UpdateHeadProperties still runs at the end. Alignments whose name has no head on the
        /// carriage are skipped.
        /// </summary>
        private void AdjustHeadPositionsByWaveform(WaveformMap map, PrintAlignment alignment, PrintMode pMode,
                                                   bool reversed)
        {
            if (map != null)
            {
                foreach (ZenlaVoHeadAlignment hAlignment in configObject.AlignmentSettings.HeadAlignments)
                {
                    ColorAdjustment cA = new ColorAdjustment();

                    DatumLocation datum = new DatumLocation();

                    // Records whether any color plane of this head had an adjustment. The matching
                    // values are left in cA for use below.
                    bool adjusted = false;

                    // For each color print head
                    if (carriage.Heads[hAlignment.Name] != null)
                    {
                        // Check for a color adjustment
                        foreach (string colorPlane in carriage.Heads[hAlignment.Name].ColorList)
                        {
                            // GetColorAdjustments fills cA by ref and returns true on a match. The
                            // loop stops at the first match, so a head with several colors uses
                            // only one color's adjustment.
                            if (alignment.GetColorAdjustments(colorPlane, ref cA))
                            {
                                adjusted = true;
                                break;
                            }
                        }

                        BasePrinthead realHead = carriage.Heads[hAlignment.Name];

                        // The datum always starts from the forward datum. In reversed mode only
                        // the two Y values and the angle come from the reverse alignment; X keeps
                        // its forward values.
                        datum = hAlignment.ForwardHeadDatum;
                        realHead.SaberAngle = hAlignment.Angle;

                        if (reversed)
                        {
                            datum.YForward = hAlignment.ReverseHeadDatum.YForward;
                            datum.YReverse = hAlignment.ReverseHeadDatum.YReverse;
                            realHead.SaberAngle = hAlignment.ReverseAngle;
                        }

                        // Use the color adjustment
                        if (adjusted)
                        {
                            // Forward X has the adjustment added, while reverse X has the reverse
                            // adjustment subtracted. For example, adjustments of 0.01 forward and
                            // 0.02 reverse turn X values of 1.00/1.00 into 1.01/0.98.
                            datum.XForward += cA.ColorToColorAdjustment;
                            datum.XReverse -= cA.ColorToColorAdjustmentReverse;

                            // Only heads whose name ends in "b", in any case, get the half-head
                            // adjustment on top. It uses the same pattern: add to forward,
                            // subtract from reverse.
                            if (hAlignment.Name.ToLower().EndsWith("b"))
                            {
                                datum.XForward += cA.HalfheadAlignmentAdjustment;
                                datum.XReverse -= cA.HalfheadAlignmentAdjustmentReverse;
                            }
                        }

                        // The same 0.2 offset as in InitCarriage, applied after all the
                        // adjustments, so both code paths end up with comparable datums.
                        datum.XForward += 0.2;
                        datum.XReverse += 0.2;

                        // The computed datum is pushed into the head here. UpdateHeadProperties
                        // then runs once for the whole carriage after the loop.
                        realHead.ResetDatum(datum);
                    }
                }
            }

            carriage.UpdateHeadProperties();
        }

        /// <summary>
        /// Creates the controller from MotionSettings and initializes it before attaching any
        /// handlers, so events raised during InitController don't reach the handlers below.
        /// </summary>
        private void InitMotion()
        {
            this.motionControl = new IrisDMCMotion(this.configObject.MotionSettings);
            this.motionControl.InitController();

            // OnHomeDone runs when a home finishes and completes the homing sequence. Carriage
            // homes started by homeCarriage_Button_Click rely on it to sync the encoders and park
            // the carriage.
            this.motionControl.CarriageHomeFinishedEvent += OnHomeDone;
            this.motionControl.MoveStartingEvent += MoveStarting;
            this.motionControl.MotionError += this.motionControl_MotionError;
            this.motionControl.MotionInfoEvent += this.motionControl_MotionInfoEvent;

            // If the carriage has homed
            if (this.motionControl.CarriageHasHomed)
            {
                // Get the carriage position
                double carriagePosition = this.motionControl.GetCarriageLocationInches();

                // If the position was bad
                if (carriagePosition < 0)
                {
                    // Show a message box
                    System.Windows.Forms.MessageBox.Show("There was an error getting the carriage's position.  Make sure the motion controller's program is present, then restart the program.", "Motion Controller Error!");

                    // A negative reading counts as a failure. The user is told, and the exception
                    // propagates to the caller, leaving the carriage at the saved home position
                    // set in InitCarriage.
                    throw new DMCMotionException("Error getting carriage position.");
                }

                // Set the new carriage position
                carriage.SetCarriagePositionInches(carriagePosition);
            }
        }

        /// <summary>
        /// Forwards controller information text into the form log as an Information entry with an
        /// "INFO:" prefix.
        /// </summary>
        void motionControl_MotionInfoEvent(object sender, string args)
        {
            LogEventArgs logEvent = new LogEventArgs("VELVOVO", String.Format("INFO:  {0}", args),
                                                     EventLogEntryType.Information,
                                                     0, 0, true);

            this.LogEvent(logEvent);
        }

        /// <summary>
        /// Forwards the controller error's Message into the form log as an Error entry with an
        /// "ERROR:" prefix.
        /// </summary>
        void motionControl_MotionError(object sender, IrisMotionErrorEvent args)
        {
            LogEventArgs logEvent = new LogEventArgs("VELVOVO", String.Format("ERROR:  {0}", args.Message), EventLogEntryType.Error,
                                                     0, 0, true);

            this.LogEvent(logEvent);
        }

        /// <summary>
        /// Walks the stored gantry profile and checks each position against the one before it
        /// through ProfileDataIsOkay, using stepCount and a tolerance of 100. It also tracks the
        /// largest deviation per axis. The deviation is actual minus (previous + stepCount): a
        /// previous X of 1000, a stepCount of 50 and a current X of 1060 gives a deviation of 10.
        /// </summary>
        private void CheckGantryProfileData(long stepCount)
        {
            int counter = 0;
            int maxError = 100;
            long lastX = -1;
            long lastY = -1;
            long maxXError = Int64.MinValue;
            long maxYError = Int64.MinValue;

            bool errorShown = false;

            IrisGantryProfilePosition lastProfilePos = new IrisGantryProfilePosition();

            foreach (IrisGantryProfilePosition profilePos in this.gantryProfile)
            {
                // The first element only seeds lastProfilePos; comparisons start with the second.
                // If the first element reads -1 on both axes, lastX and lastY stay -1 and the next
                // element is treated as the seed instead.
                if (lastX == -1 && lastY == -1)
                {
                    lastX = (long) profilePos.EncoderPositionX;
                    lastY = (long) profilePos.EncoderPositionY;
                    lastProfilePos = profilePos;
                }
                else
                {
                    // At most one message box is shown for the whole profile. Later bad pairs are
                    // still compared, but they are not reported again.
                    if (!profilePos.ProfileDataIsOkay(lastProfilePos, stepCount, maxError) && !errorShown)
                    {
                        MessageBox.Show("Profile data error.  There may be a problem with the motors or encoders.", "Profile Gantry Error!");
                        errorShown = true;
                    }

                    if ((profilePos.EncoderPositionX - (lastProfilePos.EncoderPositionX + stepCount)) > maxXError)
                        maxXError = (profilePos.EncoderPositionX - (lastProfilePos.EncoderPositionX + stepCount));

                    if ((profilePos.EncoderPositionY - (lastProfilePos.EncoderPositionY + stepCount)) > maxYError)
                        maxYError = (profilePos.EncoderPositionY - (lastProfilePos.EncoderPositionY + stepCount));

                    lastProfilePos = profilePos;
                }

                counter++;
            }
        }

        /// <summary>
        /// Writes the motion controller's linear encoder count into the carriage controller and
        /// reads it back. It retries up to 5 times, 25 ms apart, until the two agree within 10
        /// counts. Both readings are cast to int.
        /// </summary>
        private void SyncCarriageAndMotionEncoders()
        {
            // Check the positions read by the motion controller and carriage controller for the carriage encoder
            int carriageControllerCounts;
            int motionControllerCounts;
            int maxTries = 5;
            int encoderDifferenceTolerance = 10;

            int counter = 0;

            do
            {
                motionControllerCounts = (int)this.motionControl.GetCarriageLinearEncoderCounts();
                this.carriage.CarriageController.SetCarriagePositionCounts(motionControllerCounts);
                carriageControllerCounts = this.carriage.CarriageController.GetCarriagePositionCounts();

                // The read-back is compared against a new motion controller reading taken after
                // the write, not against the value that was written. A carriage that drifts in
                // between therefore counts as a mismatch.
                motionControllerCounts = (int)this.motionControl.GetCarriageLinearEncoderCounts();
                counter++;

                Thread.Sleep(25);
            } while (Math.Abs(carriageControllerCounts - motionControllerCounts) > encoderDifferenceTolerance &&
                        counter < maxTries);

            // Running out of tries only logs an error. The caller, OnHomeDone, goes on to move the
            // carriage anyway.
            if (counter >= maxTries)
            {
                LogEventArgs args = new LogEventArgs("VELVOVO", "ERROR:  Carriage encoder did not match motion controller encoder.",
                                                     EventLogEntryType.Error,
                                                     0, 0, true);

                LogEvent(args);
            }
        }

        /// <summary>
        /// Completes a carriage home: it waits 100 ms, syncs the two encoders, sets the motion
        /// parameters and moves the carriage to its home position. The resulting location becomes
        /// the saved home position that InitCarriage reads.
        /// </summary>
        private void OnHomeDone(object sender, EventArgs e)
        {
            Thread.Sleep(100);

            try
            {
                SyncCarriageAndMotionEncoders();

                // Homing moves use the parameters 30, 100, 100. Manual absolute moves use 30, 80,
                // 80, so each path sets its own before moving.
                this.motionControl.SetCarriageMotionParams(30, 100, 100);
                this.motionControl.CarriageMoveHome();

                // Overwrites the configured home position with the measured one. Both the next
                // InitCarriage and the park moves depend on this value.
                configObject.MotionSettings.CarriageHomePositionInches = this.motionControl.GetCarriageLocationInches();
            }
            catch (DMCCommException)
            {
                EventExtensions.Fire(this.MotionControllerAbsentEvent, this);
            }
            catch (DMCMotionException exception)
            {
                this.LogEvent(new LogEventArgs("VELVOVO", string.Format("ERROR:  Motion error finishing a carriage home:  {0}", exception.Message),
                                               EventLogEntryType.Error,
                                               0, 0, true));
                MessageBox.Show(string.Format("There was an error moving the carriage.  {0}", exception.Message), "Carriage Motion Error!", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Every move start from the controller turns on the carriage beeper with a value of 1.
        /// </summary>
        private void MoveStarting(object sender, EventArgs e)
        {
            this.carriage.CarriageController.BeepEnable(1);
        }

        /// <summary>
        /// Refuses to home when the carriage encoder check fails, before even asking the user.
        /// After the user confirms the table is clear, homing starts and the wait dialog is shown.
        /// OnHomeDone finishes the sequence when the controller reports the home is done.
        /// </summary>
        private void homeCarriage_Button_Click(object sender, EventArgs e)
        {
            try
            {
                if (!this.motionControl.CarriageEncoderIsOkay())
                {
                    LogEventArgs logEvent = new LogEventArgs("VELVOVO", "ERROR:  Carriage encoder error when trying to home carriage.", EventLogEntryType.Error,
                                                             0, 0, true);

                    this.LogEvent(logEvent);
                    MessageBox.Show("The carriage could not be moved because the encoder readings did not match.", "Carriage Motion Error!", MessageBoxButtons.OK);
                    return;
                }

                if (MessageBox.Show("Make sure the table is clear of all loose items, then click OK to start moving.", "Clear Table", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                    return;

                this.motionControl.CarriageHome();
                // Carriage homes pass false to the wait dialog, while gantry homes pass true.
                this.homeWaitDialog.Wait(false);
            }
            catch (DMCCommException)
            {
                EventExtensions.Fire(this.MotionControllerAbsentEvent, this);
            }
            catch (DMCMotionException)
            {
                LogEventArgs logEvent = new LogEventArgs("VELVOVO", "ERROR:  Carriage encoder error when trying to home the carriage.", EventLogEntryType.Error,
                                                         0, 0, true);

                this.LogEvent(logEvent);
                MessageBox.Show("The carriage could not be moved because the encoder readings did not match.", "Carriage Motion Error!", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Asks for confirmation before the try block, so a cancel returns before the controller is
        /// contacted at all.
        /// </summary>
        private void homeGantry_Button_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Make sure the table is clear of all loose items, then click OK to start moving.", "Clear Table", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                return;

            try
            {
                this.motionControl.GantryHome();
            }
            catch (DMCCommException)
            {
                EventExtensions.Fire(this.MotionControllerAbsentEvent, this);

                return;
            }
            catch (DMCMotionException)
            {
                LogEventArgs logEvent = new LogEventArgs("VELVOVO", "ERROR:  motion controller error when trying to home the gantry.",
                                                         EventLogEntryType.Error,
                                                         0, 0, true);

                LogEvent(logEvent);
                MessageBox.Show("The gantry could not be moved because of a motion controller error.", "Gantry Motion Error!", MessageBoxButtons.OK);

                return;
            }

            // This is reached only when the gantry home call succeeds. Both error paths return
            // before it.
            this.homeWaitDialog.Wait(true);
        }

        /// <summary>
        /// Parking needs a homed carriage, because CarriageMoveHome goes to the home position saved
        /// by OnHomeDone.
        /// </summary>
        private void parkCarriage_Button_Click(object sender, EventArgs e)
        {
            try
            {
                if (!this.motionControl.CarriageHasHomed)
                {
                    MessageBox.Show("The carriage has not been homed.", "Park Carriage");
                    return;
                }

                if (MessageBox.Show("Make sure the table is clear of all loose items, then click OK to start moving.", "Clear Table", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                    return;

                this.motionControl.CarriageMoveHome();
            }
            catch (DMCCommException)
            {
                EventExtensions.Fire(this.MotionControllerAbsentEvent, this);
            }
            catch (DMCMotionException exception)
            {
                LogEventArgs logEvent = new LogEventArgs("VELVOVO", string.Format("ERROR:  Motion error when parking carriage:  {0}", exception.Message),
                                                         EventLogEntryType.Error,
                                                         0, 0, true);

                this.LogEvent(logEvent);
                MessageBox.Show(string.Format("There was an error moving the carriage.  {0}", exception.Message), "Carriage Motion Error!", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Parks the gantry at its configured home position. Both axes must have homed. The
        /// carriage is brought home and its motion allowed to finish first, so the gantry only
        /// moves with the carriage parked.
        /// </summary>
        private void parkGantry_Button_Click(object sender, EventArgs e)
        {
            long gantryXMotorCounts = 0;
            long gantryYMotorCounts = 0;

            try
            {
                if (!this.motionControl.CarriageHasHomed)
                {
                    MessageBox.Show("The carriage has not been homed.", "Park Gantry");
                    return;
                }

                if (!this.motionControl.GantryHasHomed)
                {
                    MessageBox.Show("The gantry has not been homed.", "Park Gantry");
                    return;
                }

                if (MessageBox.Show("Make sure the table is clear of all loose items, then click OK to start moving.", "Clear Table", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                    return;

                if (!this.motionControl.CarriageIsHome)
                    this.motionControl.CarriageMoveHome();

                // This wait runs even when the carriage was already home, so a carriage still
                // moving from an earlier command finishes before the gantry starts.
                this.motionControl.WaitForCarriageMotionComplete();

                // Converts one inch position into X and Y motor counts, corrected by the
                // orthogonality measurement. The counts are filled through ref; they start at 0.
                this.printControl.CalculateMotorCount(configObject.MotionSettings.GantryHomePositionInches, ref gantryXMotorCounts, ref gantryYMotorCounts,
                                                      configObject.MotionSettings.GantryOrthagonalityMeasurementMicrons);

                this.motionControl.GantryMoveAbsoluteMotorCounts(gantryXMotorCounts, gantryYMotorCounts);
                this.motionControl.WaitForGantryMotionComplete();
            }
            catch (DMCCommException)
            {
                EventExtensions.Fire(this.MotionControllerAbsentEvent, this);
            }
            catch (DMCMotionException exception)
            {
                LogEventArgs logEvent = new LogEventArgs("VELVOVO", string.Format("ERROR:  Motion error when moving carriage:  {0}", exception.Message),
                                                         EventLogEntryType.Error,
                                                         0, 0, true);

                this.LogEvent(logEvent);
                MessageBox.Show(string.Format("There was an error moving the carriage.  {0}", exception.Message), "Carriage Motion Error!", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Calibration also requires a homed carriage. Any error is reported the same way as in the
        /// other carriage handlers.
        /// </summary>
        private void calibrateCarriage_Button_Click(object sender, EventArgs e)
        {
            try
            {
                if (!this.motionControl.CarriageHasHomed)
                {
                    MessageBox.Show("The carriage has not been homed.", "Calibrate Carriage");
                    return;
                }

                this.motionControl.CarriageCalibrate();
            }
            catch (DMCCommException)
            {
                EventExtensions.Fire(this.MotionControllerAbsentEvent, this);
            }
            catch (DMCMotionException exception)
            {
                LogEventArgs logEvent = new LogEventArgs("VELVOVO", string.Format("ERROR:  Motion error when calibrating carriage:  {0}", exception.Message),
                                                         EventLogEntryType.Error,
                                                         0, 0, true);

                this.LogEvent(logEvent);
                MessageBox.Show(string.Format("There was an error moving the carriage.  {0}", exception.Message), "Carriage Motion Error!", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// The encoder check runs on the click thread. The move itself runs in a delegate started
        /// with BeginInvoke, which executes on a thread-pool thread, so the click returns at once.
        /// The outer catch blocks only cover the encoder check and the BeginInvoke call; errors
        /// during the move are caught inside the delegate.
        /// </summary>
        private void sendCarriageAbsolute_Button_Click(object sender, EventArgs e)
        {
            try
            {
                if (!this.motionControl.CarriageEncoderIsOkay())
                {
                    LogEventArgs encoderEvent = new LogEventArgs("VELVOVO", "ERROR:  Carriage encoder error when trying to move carriage.", EventLogEntryType.Error,
                                                                 0, 0, true);

                    this.LogEvent(encoderEvent);
                    MessageBox.Show("The carriage could not be moved because the encoder readings did not match.", "Carriage Motion Error!", MessageBoxButtons.OK);
                    return;
                }

                // Get a method invoker to do the moving
                MethodInvoker moverInvoker = new MethodInvoker(() =>
                                                                 {
                                                                     try
                                                                     {
                                                                         if (!this.motionControl.CarriageHasHomed)
                                                                         {
                                                                             MessageBox.Show("The carriage must be homed before issuing a move command.", "Move Carriage");
                                                                             return;
                                                                         }

                                                                         // A new move is refused while the carriage is still
                                                                         // moving, rather than being queued behind the
                                                                         // current one.
                                                                         if (!this.motionControl.CarriageIsMoving())
                                                                         {
                                                                             if (MessageBox.Show("Make sure the table is clear of all loose items, then click OK to start moving.", "Clear Table", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                                                                                 return;

                                                                             // The button is disabled for the length of the move,
                                                                             // so the same command can't be started twice. It is
                                                                             // re-enabled after the wait for motion completion
                                                                             // returns.
                                                                             GUITools.ControlSetEnabled(this, this.sendCarriageAbsolute_Button, false);

                                                                             // The text box value is converted to inches whatever
                                                                             // unit the user typed it in, because
                                                                             // CarriageMoveAbsolute takes inches.
                                                                             double inches = this.sendCarriageAbsolute_MetricEnglishConversionTextBox.GetInUnits(VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.Inches);

                                                                             this.motionControl.SetCarriageMotionParams(30, 80, 80);
                                                                             this.motionControl.CarriageMoveAbsolute(inches);
                                                                             this.motionControl.WaitForCarriageMotionComplete();

                                                                             GUITools.ControlSetEnabled(this, this.sendCarriageAbsolute_Button, true);
                                                                         }
                                                                         else
                                                                         {
                                                                             MessageBox.Show("Wait for the carriage to stop before issuing a move command.", "Move Carriage");
                                                                         }
                                                                     }
                                                                     catch (DMCCommException)
                                                                     {
                                                                         EventExtensions.Fire(this.MotionControllerAbsentEvent, this);
                                                                     }
                                                                     catch (DMCMotionException)
                                                                     {
                                                                         LogEventArgs logEvent = new LogEventArgs("VELVOVO", "ERROR:  motion controller error when trying to move the carriage.", EventLogEntryType.Error,
                                                                                                                  0, 0, true);

                                                                         this.LogEvent(logEvent);
                                                                         MessageBox.Show("The carriage could not be moved because of a motion controller error.", "Carriage Motion Error!", MessageBoxButtons.OK);
                                                                     }
                                                                 }
                                                                  );

                // Start it off
                moverInvoker.BeginInvoke(null, null);
            }
            catch (DMCCommException)
            {
                EventExtensions.Fire(this.MotionControllerAbsentEvent, this);
            }
            catch (DMCMotionException)
            {
                LogEventArgs logEvent = new LogEventArgs("VELVOVO", "ERROR:  motion controller error when trying to move the carriage.", EventLogEntryType.Error,
                                                         0, 0, true);

                this.LogEvent(logEvent);
                MessageBox.Show("The carriage could not be moved because of a motion controller error.", "Carriage Motion Error!", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Works like the carriage move: the gantry must be homed, the move runs on a thread-pool
        /// delegate, and moves are refused while the gantry is moving. There is no encoder check
        /// first. The delegate writes the captured gantryX/YMotorCounts locals through ref.
        /// </summary>
        private void sendGantryAbsolute_Button_Click(object sender, EventArgs e)
        {
            long gantryXMotorCounts = 0;
            long gantryYMotorCounts = 0;

            // Get a method invoker to do the moving
            MethodInvoker moverInvoker = new MethodInvoker(() =>
            {
                try
                {
                    if (!this.motionControl.GantryHasHomed)
                    {
                        MessageBox.Show("The gantry must be homed before issuing a move command.", "Move Gantry");
                        return;
                    }

                    if (!this.motionControl.GantryIsMoving())
                    {
                        if (MessageBox.Show("Make sure the table is clear of all loose items, then click OK to start moving.", "Clear Table", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                            return;

                        GUITools.ControlSetEnabled(this, this.sendGantryAbsolute_Button, false);

                        // The gantry speed is set to 1.5 before every manual move.
                        this.motionControl.SetGantrySpeed(1.5);

                        double inches = this.sendGantryAbsolute_MetricEnglishConversionTextBox.GetInUnits(VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.Inches);
                        // Like parkGantry, a single inch value is turned into separate X and Y
                        // motor counts using the orthogonality measurement.
                        this.printControl.CalculateMotorCount(inches, ref gantryXMotorCounts, ref gantryYMotorCounts, configObject.MotionSettings.GantryOrthagonalityMeasurementMicrons);

                        
                        this.motionControl.GantryMoveAbsoluteMotorCounts(gantryXMotorCounts, gantryYMotorCounts);
                        this.motionControl.WaitForGantryMotionComplete();

                        GUITools.ControlSetEnabled(this, this.sendGantryAbsolute_Button, true);
                    }
                    else
                    {
                        MessageBox.Show("Wait for the gantry to stop before issuing a move command.", "Move Gantry");
                    }
                }
                catch (DMCCommException)
                {
                    EventExtensions.Fire(this.MotionControllerAbsentEvent, this);
                }
                catch (DMCMotionException)
                {
                    LogEventArgs logEvent = new LogEventArgs("VELVOVO", "ERROR:  motion controller error when trying to move the gantry.", EventLogEntryType.Error,
                                                             0, 0, true);

                    this.LogEvent(logEvent);
                    MessageBox.Show("The gantry could not be moved because of a motion controller error.", "Gantry Motion Error!", MessageBoxButtons.OK);
                }
            }
                                                             );

            // Start it off
            moverInvoker.BeginInvoke(null, null);
        }

        /// <summary>
        /// Starts gantry profiling and shows the profile dialog modally with the form disabled. The
        /// show step is marshalled to the UI thread when needed. FinishProfile undoes both steps
        /// when profiling is done or canceled.
        /// </summary>
        private void profileGantry_Button_Click(object sender, EventArgs e)
        {
            MethodInvoker showInvoker = new MethodInvoker(() =>
                                                              {
                                                                  this.Enabled = false;
                                                                  this.gantryProfileDialog.ShowDialog(this);
                                                              }
                                                          );
            
            try
            {
                if (!this.motionControl.GantryHasHomed)
                {
                    System.Windows.Forms.MessageBox.Show("The gantry has not been homed.  Cancelling profile operation.", "Profile Gantry");

                    return;
                }

                // The beeper is turned on, while BeepOnMoves is switched off for the run.
                // gantryProfileDialog_ProfilingDone switches it back on, but only when the new
                // profile loads.
                this.carriage.CarriageController.BeepEnable(1.0);
                this.motionControl.BeepOnMoves = false;

                // Profiling is started before the dialog opens, because ShowDialog does not return
                // until the dialog is hidden.
                this.gantryProfileDialog.StartProfiling();

                if (this.InvokeRequired)
                    this.Invoke(showInvoker);
                else
                    showInvoker();
            }
            catch (DMCCommException)
            {
                EventExtensions.Fire(this.MotionControllerAbsentEvent, this);
            }
        }

        private void gantryProfileDialog_ProfilingDone(object sender, EventArgs e)
        {
            this.FinishProfile();

            // FinishProfile runs before the profile is loaded. A null profile is reported through
            // ProfileLoadFailureEvent, and printControl keeps its previous profile.
            this.gantryProfile = configObject.LoadGantryProfile(IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.ProfilePath);

            // Died while profiling...
            if (this.gantryProfile == null)
            {
                EventExtensions.Fire(this.ProfileLoadFailureEvent, this);

                return;
            }

            // The new profile replaces the one in print control. CheckGantryProfileData walks the
            // same gantryProfile field.
            this.printControl.SetNewGantryProfile(this.gantryProfile);

            // Turn beeping back on
            if (this.motionControl != null)
                this.motionControl.BeepOnMoves = true;
        }

        private void gantryProfileDialog_ProfilingCanceled(object sender, EventArgs e)
        {
            // A canceled run only closes the dialog and re-enables the form. The old profile and
            // the BeepOnMoves setting are left as they are.
            FinishProfile();
        }

        private void gantryProfileDialog_MotionControllerCommError(object sender, EventArgs e)
        {
            // Communication failures during profiling go through the same
            // MotionControllerAbsentEvent as the button handlers.
            EventExtensions.Fire(this.MotionControllerAbsentEvent, this);
        }

        private void getScrewPitchData_Button_Click(object sender, EventArgs e)
        {
        }

        private void simulateGantryPrint_Button_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Lets the user pick a single existing .dmc file and burns it to the controller. The
        /// controller is reset only when the burn reports success. A communication error during the
        /// reset raises MotionControllerAbsentEvent, and the success message is still shown
        /// afterwards. Canceling the file dialog does nothing.
        /// </summary>
        private void updateGalilFirmware_Button_Click(object sender, EventArgs e)
        {
            string fileName = "";

            // Make the user pick a filename
            OpenFileDialog openDialog = new OpenFileDialog();

            openDialog.DefaultExt = "dmc";
            openDialog.Filter = "DMC Firmware Files|*.dmc";
            openDialog.Multiselect = false;
            openDialog.CheckFileExists = true;
            openDialog.CheckPathExists = true;

            if (openDialog.ShowDialog() == DialogResult.OK)
            {
                fileName = openDialog.FileName;

                // DownloadAndBurnFirmware reports failure through its return value rather than an
                // exception, so the failure branch below handles logging and the user message.
                if (this.motionControl.DownloadAndBurnFirmware(fileName))
                {
                    try
                    {
                        motionControl.ResetController();
                    }
                    catch (DMCCommException)
                    {
                        EventExtensions.Fire(this.MotionControllerAbsentEvent, this);
                    }

                    MessageBox.Show("The motion controller program was successfully installed.", "Update Galil Firmware");
                }
                else
                {
                    this.LogEvent(new LogEventArgs("VELVOVO", "ERROR:  Downloading for Galil motion controller firmware failed:  {0}",
                                                   EventLogEntryType.Error,
                                                   0, 0, true));
                    MessageBox.Show("There was an error downloading firmware to the Galil motion controller.", "Downloading Firmware Error!", MessageBoxButtons.OK);
                }
            }
        }
        #endregion

        /// <summary>
        /// Re-enables the form and hides the profile dialog, marshalling to the UI thread when
        /// called from another thread. It pairs with the show step in profileGantry_Button_Click
        /// and is shared by the done and canceled paths.
        /// </summary>
        private void FinishProfile()
        {
            MethodInvoker hideInvoker = new MethodInvoker(() =>
                                                              {
                                                                  this.Enabled = true;
                                                                  this.gantryProfileDialog.Hide();
                                                              }
                                                          );

            if (this.InvokeRequired)
            {
                this.Invoke(hideInvoker);
            }
            else
            {
                hideInvoker();
            }
        }

        /// <summary>
        /// Creates print control from the motion controller, tending manager, carriage and gantry
        /// profile fields, so those must be set up before this call. It also sets up a trace switch
        /// and a timestamped text-file listener for temperature dumps during a print.
        /// </summary>
        private void InitPrintControl()
        {
            this.printTemperatureDumpBooleanSwitch = new BooleanSwitch("PrintTemperatureDumpTraceSwitch", "Switch for enabling/disabling tracing of tempertures during a print.");
            this.printTemperatureDumpTraceListener = new TextWriterTraceListener("c:\\print_temp_dump.txt");
            this.printTemperatureDumpTraceListener.TraceOutputOptions = TraceOptions.Timestamp;

            this.testPrinting = false;
            this.printStarting = false;

            this.printControl = new IrisPrintControl(motionControl, tendingManager, carriage, gantryProfile);
            this.printControl.MediaAdvanceAdjustment = 1.0D;
            this.printControl.RightLeftAdjustment = 0.0D;
            // The orthogonality measurement passed to print control is the same value the manual
            // gantry moves pass to CalculateMotorCount.
            this.printControl.GantryOrthagonalityMicronAdjustment = configObject.MotionSettings.GantryOrthagonalityMeasurementMicrons;
            // The print temperature delay is read from the config in milliseconds and converted to
            // a TimeSpan.
            this.printControl.PrintTempDelay = TimeSpan.FromMilliseconds(this.configObject.CarriageSettings.PrintTempDelayMilliseconds);
            this.printControl.PrintHeaterDisableDuration = configObject.CarriageSettings.PrintHeaterDisableDuration;

            this.printControl.PrintInitEvent += this.printControl_PrintInitEvent;
            this.printControl.PrintHeadSetupEvent += this.printControl_PrintHeadSetupEvent;
            this.printControl.PrintStartedEvent += this.printControl_PrintStartedEvent;
            this.printControl.PrintFinishedEvent += this.printControl_PrintFinishedEvent;
            this.printControl.PrintStoppedEvent += this.printControl_PrintStoppedEvent;
            this.printControl.PrintPassFinishedEvent += this.printControl_PrintPassFinishedEvent;
            this.printControl.PrintErrorEvent += this.printControl_PrintErrorEvent;
            this.printControl.PrintAlarmEvent += this.printControl_PrintAlarmEvent;
            this.printControl.FatalPrintErrorEvent += this.printControl_FatalPrintErrorEvent;

            // Print control's log messages go through the form's LogEvent, like the motion
            // controller's.
            this.printControl.LogEvent += this.LogEvent;

            // Copies the flag set in InitCarriage, so it is true when any configured head name
            // contains "white".
            this.printControl.WhiteInkEnabled = this.whiteMachine;
        }

        private void uniLampMode_ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Stores the Name of the selected BulbMode in the config. The combo box items are cast
            // to BulbMode, so they must all be BulbMode instances.
            configObject.GuiSettings.UniBulbMode = ((BulbMode) this.uniLampMode_ComboBox.SelectedItem).Name;
        }

        private void biLampMode_ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            configObject.GuiSettings.BiBulbMode = ((BulbMode) this.biLampMode_ComboBox.SelectedItem).Name;
        }

        /// <summary>
        /// Reads the bulk ink sensors once. Null sensor data skips every check. Each low jug logs
        /// its own warning and calls StopPrint, so two low jugs produce two warnings and two
        /// StopPrint calls.
        /// </summary>
        private void CheckBulkInkLevels()
        {
            T1000BulkInkSensor.SensorData ret = this.tendingManager.GetBulkInkSensorData();

            if (ret != null)
            {
                if (ret.CyanLow)
                {
                    LogEvent(
                        new LogEventArgs("VELVOVO",
                                         "WARNING:  The cyan ink jug is too low to print.  Cancelling print.",
                                         EventLogEntryType.Warning, 0, 0, true));

                    this.printControl.StopPrint();
                }

                if (ret.MagentaLow)
                {
                    LogEvent(
                        new LogEventArgs("VELVOVO",
                                         "WARNING:  The magenta ink jug is too low to print.  Cancelling print.",
                                         EventLogEntryType.Warning, 0, 0, true));

                    this.printControl.StopPrint();
                }

                if (ret.YellowLow)
                {
                    LogEvent(
                        new LogEventArgs("VELVOVO",
                                         "WARNING:  The yellow ink jug is too low to print.  Cancelling print.",
                                         EventLogEntryType.Warning, 0, 0, true));

                    this.printControl.StopPrint();
                }

                if (ret.BlackLow)
                {
                    LogEvent(
                        new LogEventArgs("VELVOVO",
                                         "WARNING:  The black ink jug is too low to print.  Cancelling print.",
                                         EventLogEntryType.Warning, 0, 0, true));

                    this.printControl.StopPrint();
                }

                if (ret.WhiteLow)
                {
                    LogEvent(
                        new LogEventArgs("VELVOVO",
                                         "WARNING:  The white ink jug is too low to print.  Cancelling print.",
                                         EventLogEntryType.Warning, 0, 0, true));

                    this.printControl.StopPrint();
                }
            }
        }

        /// <summary>
        /// Pre-print setup runs in a fixed order: ink levels, bulb setup, head temperatures, then
        /// the progress bar. Each cancel path calls StopPrint and returns before
        /// PrePrintInitFinished is set; only the full path sets it.
        /// </summary>
        private void printControl_PrintInitEvent(object sender, PrintInitEventArgs e)
        {
            // Only do this on a new print
            CheckBulkInkLevels();

            if (!SetupBulbs(e.CurrentPrint))
            {
                LogEvent(new LogEventArgs("VELVOVO", "INFO:  Bulb setup cancelled.",
                                             EventLogEntryType.Information, 0, 0, true));

                this.printControl.StopPrint();

                return;
            }

            // WaitForTemps is only called when the heads are not already at temperature, because
            // of the short-circuit &&. If it also returns false, the print is stopped.
            if (!this.tendingManager.HeadsAreAtTemp() && !this.WaitForTemps())
            {
                LogEvent(new LogEventArgs("VELVOVO", "WARNING:  One or more heads were not at temp.  Cancelling print.",
                                          EventLogEntryType.Warning, 0, 0, true));

                this.printControl.StopPrint();

                return;
            }

            // Set the progress bar to the number of passes in the print
            SetModalProgressBar(e.CurrentPrint);

            // Signals print control's PrePrintInitFinished that the form has finished its
            // pre-print setup.
            this.printControl.PrePrintInitFinished.Set();
        }
    }
}
