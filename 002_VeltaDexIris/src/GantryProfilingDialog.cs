/*
 * Runs a gantry profiling pass while this dialog shows its progress. StartProfiling resets the
 * counters and the progress bar, then queues ProfileAsync on the thread pool. ProfileAsync homes
 * the gantry and steps it along Y in fixed micron increments. After each step it waits for the
 * encoder and motor readings to settle and writes them as an XML Position fragment to a temporary
 * file. The cancel flag is shared by the Cancel button, the error handlers and the loop. On
 * success the current profile is renamed to a timestamped backup, the temporary file takes its
 * name, and ProfilingDone fires.
 */
namespace VeltaDex.Iris {
    using VeltaDex.GUIControls;
    using VeltaDex.Motion;

    using System;
    using System.Threading;
    using System.Windows.Forms;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// Shows the profiling progress.
    /// <para>
    /// This assume an internal instance of <see cref="IrisGlobalConfigObject"/>
    /// </para>
    /// </summary>
    public class GantryProfilingDialog : System.Windows.Forms.Form {

        private VeltaDex.Iris.IrisGlobalConfigObject configObject;
        /// <summary>
        /// Micron move distance.
        /// </summary>
        public static long MicronMoveDistance = 1000;
        /// <summary>
        /// Shared between threads: the UI thread sets it from the Cancel button, and the worker
        /// loop reads it before each move.
        /// </summary>
        private bool cancel;
        /// <summary>
        /// Progress counters shown in the move label; ProfileAsync recomputes maxMoves from its own
        /// fixed Y range.
        /// </summary>
        private int maxMoves;
        private int curMove;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button cancel_Button;
        /// <summary>
        /// Profile progress bar
        /// </summary>
        private System.Windows.Forms.ProgressBar profile_ProgressBar;
        private System.Windows.Forms.Label moveNumber_Label;
        private System.Windows.Forms.Label timeRemaining_Label;

        /// <summary>
        /// Profiling done event.
        /// </summary>
        public event System.EventHandler ProfilingDone;
        /// <summary>
        /// Profiling canceled event.
        /// </summary>
        public event System.EventHandler ProfilingCanceled;
        /// <summary>
        /// Motion control encountered an error.
        /// </summary>
        public event System.EventHandler MotionControllerCommError;

        /// <summary>
        /// Microns per inch.
        /// </summary>
        private double micronsPerInch = 25400;

        /// <summary>
        /// Initializes a new instance of the <see cref="GantryProfilingDialog"/> class.
        /// </summary>
        /// <param name="motion">
        ///  Motion.
        /// </param>
        /// <param name="config">
        /// Configuration
        /// </param>
        public GantryProfilingDialog(IrisDMCMotion motion, VeltaDex.Iris.IrisGlobalConfigObject config)
        {
            InitializeComponent ();
            motionControl = motion;
            this.configObject = config;
        }

        /// <summary>
        /// Fires event when the profiling is done.
        /// </summary>
        private void FireProfilingDoneEvent ()
        {
            if (ProfilingDone != null) {
                ProfilingDone (this, null);
            }
        }
        /// <summary>
        /// Fires event for when the profiling is canceled.
        /// </summary>
        private void FireProfilingCanceledEvent ()
        {
            if (ProfilingCanceled != null) {
                ProfilingCanceled (this, null);
            }
        }
        
        /// <summary>
        /// Fires event for when there is a motion controller communication error.
        /// </summary>
        private void FireProfilingMotionControllerCommError()
        {
            if (MotionControllerCommError != null) {
                MotionControllerCommError(this, null);
            }
        }

        /// <summary>
        /// Starts profiling.
        /// </summary>
        public void StartProfiling () {
            // Converts the maximum print Y from inches into a count of 1000-micron steps: for
            // example, 60 inches gives 60 × 25400 / 1000 = 1524. ProfileAsync replaces this value
            // once it starts.
            maxMoves = Convert.ToInt32(configObject.MotionSettings.MaxPrintY * micronsPerInch / MicronMoveDistance);
            curMove = 0;
            GUITools.ProgressBarSetValue (this, profile_ProgressBar, 0);
            GUITools.ProgressBarSetMaximum (this, profile_ProgressBar, maxMoves);
            GUITools.ProgressBarSetStep (this, profile_ProgressBar, 1);
            // Reset before queueing the work, so that a flag left from an earlier run does not
            // stop the new loop at once.
            cancel = false;
            // Profiling runs on a pool thread, so this method returns immediately and the dialog
            // stays responsive.
            ThreadPool.QueueUserWorkItem (new WaitCallback (ProfileAsync));
            System.Threading.Thread.Sleep (0);
        }

        /// <summary>
        /// The motion controller.
        /// </summary>
        private IrisDMCMotion motionControl;


        /// <summary>
        /// Profiles Asynchronously.
        /// </summary>
        /// <param name="state">State.</param>
        private void ProfileAsync (object state) {
            DateTime startTime = DateTime.Now;
            TimeSpan remainingTime;
            double timePerMove;
            long tempEncoderX;
            long tempEncoderY;
            long tempXMotorCounts;
            long tempYMotorCounts;
            long previousEncoderX;
            long previousEncoderY;
            long previousXMotorCounts;
            long previousYMotorCounts;

            double profileY = 4;
            double endPrintY = 0;
            int maxMovesAllowedPerCycle = 100;
            FileStream fs = new FileStream (IrisGlobalConfigObject.executableFolderPath + "tempprofile.xml", FileMode.Create, FileAccess.ReadWrite);
            XmlWriter profileWriter;
            XmlWriterSettings settings = new XmlWriterSettings ();
            IrisGantryProfilePosition previousPosition = new IrisGantryProfilePosition ();

            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.Indent = true;
            // The fixed scan range, in inches, replaces the initial values above.
            profileY = 3.4;
            endPrintY = 60.5;
            // (60.5 − 3.4) × 25400 / 1000 = 1450.34, and the cast truncates this to 1450 for the
            // bar maximum and the label.
            maxMoves = (int)((endPrintY - profileY) * micronsPerInch / MicronMoveDistance);
            GUITools.ProgressBarSetValue (this, profile_ProgressBar, 0);
            GUITools.ProgressBarSetMaximum (this, profile_ProgressBar, maxMoves);
            GUITools.ProgressBarSetStep (this, profile_ProgressBar, 1);

            // The limits are 3.3 and 61.0 inches; the exception is thrown on the pool thread, and
            // no event is raised.
            if (profileY < 3.3)
                throw new ApplicationException ("Profile start point was out of bounds.");
            if (endPrintY > 61.0)
                throw new ApplicationException ("Profile end point was out of bounds.");

            try {
                motionControl.WaitForGantryMotionComplete ();
                motionControl.GantryHome ();
                motionControl.WaitForGantryMotionComplete ();
                // Parks the gantry one step before the start point (3.4 − 0.03937 ≈ 3.3606 in), so
                // that the first loop move is a single forward step like every later one.
                motionControl.GantryMoveNoHunting (profileY - (MicronMoveDistance / micronsPerInch));
                motionControl.WaitForGantryMotionComplete ();
            }
            catch (DMCCommException) {
                fs.Close ();

                FireProfilingMotionControllerCommError();

                return;
            }
            catch (DMCMotionException) {
                MessageBox.Show ("The motion controller generated an error.", "Gantry Profile Error!", MessageBoxButtons.OK);
                cancel = true;
            }

            // Fragment conformance lets many top-level Position elements be written with no root
            // element.
            profileWriter = XmlWriter.Create (fs, settings);

            startTime = DateTime.Now;

            while (profileY < endPrintY && cancel == false) {
                // Update current move
                GUITools.ControlSetText (this, moveNumber_Label, "Move " + curMove + " of " + maxMoves);

                // Update time remaining
                if (curMove > 2) {
                    // Average seconds per completed move times the moves left. Example: 50 s for
                    // 10 moves is 5 s each; with 1440 moves left that is 7200 s, shown as
                    // 02:00:00. Waiting until curMove > 2 avoids an estimate from the first few
                    // samples.
                    timePerMove = (DateTime.Now - startTime).TotalSeconds / curMove;
                    remainingTime = TimeSpan.FromSeconds (timePerMove * (maxMoves - curMove));
                    GUITools.ControlSetText (this, timeRemaining_Label, string.Format ("Estimated time remaining:  {0:D2}:{1:D2}:{2:D2}", remainingTime.Hours, remainingTime.Minutes, remainingTime.Seconds));
                }

                try {
                    motionControl.GantryMoveNoHunting (profileY);

                    // Polls every 50 ms until the controller reports that the gantry has stopped;
                    // the do-while form always sleeps at least once.
                    do {
                        Thread.Sleep (50);
                    } while (motionControl.GantryIsMoving ());
                    tempEncoderX = motionControl.GetXEncoderPosition ();
                    tempEncoderY = motionControl.GetYEncoderPosition ();
                    tempXMotorCounts = motionControl.GetXMotorPosition ();
                    tempYMotorCounts = motionControl.GetYMotorPosition ();
                    // Re-reads all four values every 50 ms until two consecutive readings are
                    // identical, so the recorded point is taken after everything has settled.
                    do {
                        previousEncoderX = tempEncoderX;
                        previousEncoderY = tempEncoderY;
                        previousXMotorCounts = tempXMotorCounts;
                        previousYMotorCounts = tempYMotorCounts;
                        Thread.Sleep (50);
                        tempEncoderX = motionControl.GetXEncoderPosition ();
                        tempEncoderY = motionControl.GetYEncoderPosition ();
                        tempXMotorCounts = motionControl.GetXMotorPosition ();
                        tempYMotorCounts = motionControl.GetYMotorPosition ();
                    } while (!((tempEncoderX == previousEncoderX) && (tempEncoderY == previousEncoderY) && (tempXMotorCounts == previousXMotorCounts) && (tempYMotorCounts == previousYMotorCounts)));

                    IrisGantryProfilePosition position;

                    position.EncoderPositionX = tempEncoderX;
                    position.EncoderPositionY = tempEncoderY;
                    position.XMotorCounts = tempXMotorCounts;
                    position.YMotorCounts = tempYMotorCounts;

                    // Checking starts at the third move, because previousPosition holds defaults
                    // before the first point. The error is the expected position minus the actual
                    // one: previous X 5000 and current X 5900 give 5000 + 1000 − 5900 = 100.
                    // Answering No sets cancel, but this point is still written, and the loop ends
                    // at its next check.
                    if (curMove > 1 && !position.ProfileDataIsOkay (previousPosition, (int)MicronMoveDistance, maxMovesAllowedPerCycle)) {
                        long encoderErrorX = previousPosition.EncoderPositionX + MicronMoveDistance - position.EncoderPositionX;
                        long encoderErrorY = previousPosition.EncoderPositionY + MicronMoveDistance - position.EncoderPositionY;
                        long diff = Math.Abs (position.EncoderPositionX - position.EncoderPositionY);
                        string msg = string.Format ("Profile data error.  There could be a problem with the encoder or motors.  Continue profiling?\n\nEncoder error:  X: {0}, Y: {1}\n\nCurrent encoder difference:  {2}", encoderErrorX, encoderErrorY, diff);
                        if (MessageBox.Show (msg, "Gantry Profile Error!", MessageBoxButtons.YesNo) == DialogResult.No)
                            cancel = true;
                    }

                    // Produces <Position encoderX=".." encoderY=".."><x>..</x><y>..</y></Position>
                    // for each point.
                    profileWriter.WriteStartElement ("Position"); // Tag is still called position, even though it holds XmotorCounts, YmotorCounts it retains EncoderPositionX, EncoderPositionY
                    profileWriter.WriteAttributeString ("encoderX", "" + tempEncoderX);
                    profileWriter.WriteAttributeString ("encoderY", "" + tempEncoderY);
                    profileWriter.WriteElementString ("x", "" + tempXMotorCounts);
                    profileWriter.WriteElementString ("y", "" + tempYMotorCounts);
                    profileWriter.WriteEndElement ();
                    // Advances the target by one step in inches; the accumulated double decides
                    // when the loop ends.
                    profileY += (MicronMoveDistance / micronsPerInch);
                    // Flushing after each point keeps the file up to date with every point written
                    // so far.
                    profileWriter.Flush ();
                    curMove++;
                    GUITools.ProgressBarPerformStep (this, profile_ProgressBar);
                    previousPosition = position;
                }
                catch (DMCCommException) {
                    profileWriter.Close ();
                    fs.Close ();

                    FireProfilingMotionControllerCommError();
                    return;
                }
                catch (DMCMotionException) {
                    MessageBox.Show ("The motion controller generated an error.", "Gantry Profile Error!", MessageBoxButtons.OK);
                    cancel = true;
                }
                catch {
                    MessageBox.Show ("There was an error writing the profile to disk.", "Gantry Profile Error!", MessageBoxButtons.OK);
                    cancel = true;
                }
            }

            // Both streams are closed before any file is moved, because File.Move needs the
            // temporary file released.
            profileWriter.Close ();
            fs.Close ();

            // On cancel the partial temporary file stays on disk and the existing profile is left
            // untouched.
            if (cancel) {
                profileWriter.Close ();
                FireProfilingCanceledEvent ();
                return;
            }

            // The existing profile is renamed out of the way first, because File.Move fails when
            // its destination already exists.
            if (File.Exists (IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.ProfilePath)) {
                string backupFilePath = IrisGlobalConfigObject.executableFolderPath + "profileBackup" + DateTime.Now.ToString("dd-MM-yyyy-hh.mm.ss") + ".xml";
                File.Move(IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.ProfilePath, backupFilePath);
            }

            // The new profile only replaces the old one after a full, uncancelled scan.
            File.Move(IrisGlobalConfigObject.executableFolderPath + "tempprofile.xml", IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.ProfilePath);
            FireProfilingDoneEvent ();
        }

        /// <summary>
        /// Only sets the flag; the move in progress finishes and its point is written before the
        /// loop stops.
        /// </summary>
        private void cancel_Button_Click (object sender, EventArgs e) {
            if (MessageBox.Show ("Are you sure you want to cancel?", "Cancel Gantry Profile?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                cancel = true;
        }

        private void GantryProfilingDialog_Load (object sender, EventArgs e) {
            this.Icon = Iris.Properties.Resources.T660_Icon_32x32_3;
        }


        /// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// When disposing is true, the designer's components container is disposed before the
			// base Form cleans up.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #region Windows Form Designer generated code
        /// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
            this.cancel_Button = new System.Windows.Forms.Button();
            this.profile_ProgressBar = new System.Windows.Forms.ProgressBar();
            this.moveNumber_Label = new System.Windows.Forms.Label();
            this.timeRemaining_Label = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cancel_Button
            // 
            this.cancel_Button.Location = new System.Drawing.Point( 283, 111 );
            this.cancel_Button.Name = "cancel_Button";
            this.cancel_Button.Size = new System.Drawing.Size( 75, 23 );
            this.cancel_Button.TabIndex = 0;
            this.cancel_Button.Text = "Cancel";
            this.cancel_Button.UseVisualStyleBackColor = true;
            this.cancel_Button.Click += new System.EventHandler( this.cancel_Button_Click );
            // 
            // profile_ProgressBar
            // 
            this.profile_ProgressBar.Location = new System.Drawing.Point( 12, 59 );
            this.profile_ProgressBar.Name = "profile_ProgressBar";
            this.profile_ProgressBar.Size = new System.Drawing.Size( 346, 23 );
            this.profile_ProgressBar.TabIndex = 1;
            // 
            // moveNumber_Label
            // 
            this.moveNumber_Label.AutoSize = true;
            this.moveNumber_Label.Location = new System.Drawing.Point( 112, 33 );
            this.moveNumber_Label.Name = "moveNumber_Label";
            this.moveNumber_Label.Size = new System.Drawing.Size( 156, 13 );
            this.moveNumber_Label.TabIndex = 2;
            this.moveNumber_Label.Text = "Starting gantry profile operation.";
            this.moveNumber_Label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // timeRemaining_Label
            // 
            this.timeRemaining_Label.AutoSize = true;
            this.timeRemaining_Label.Location = new System.Drawing.Point( 112, 95 );
            this.timeRemaining_Label.Name = "timeRemaining_Label";
            this.timeRemaining_Label.Size = new System.Drawing.Size( 81, 13 );
            this.timeRemaining_Label.TabIndex = 3;
            this.timeRemaining_Label.Text = "Time remaining:";
            this.timeRemaining_Label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // GantryProfilingDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 370, 151 );
            this.ControlBox = false;
            this.Controls.Add( this.timeRemaining_Label );
            this.Controls.Add( this.moveNumber_Label );
            this.Controls.Add( this.profile_ProgressBar );
            this.Controls.Add( this.cancel_Button );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "GantryProfilingDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Profiling gantry...";
            this.Load += new System.EventHandler( this.GantryProfilingDialog_Load );
            this.ResumeLayout( false );
            this.PerformLayout();

		}

	    #endregion

	}
}
