/*
 * Runs the form's side of a print job, from the pre-print checks to the handlers that react to
 * each stage of the print control. PrePrintChecks, WaitForTemps and SetupBulbs gate a start with
 * operator prompts and background polling. GetLayerPrintInfoList then builds one SinglePrintInfo
 * per overprint by combining the opened image layer, the form's fields and the configured print
 * modes, waveform maps and alignments, and it wraps the image in stitching or upscaling line
 * sources. When printing starts, printControl_PrintHeadSetupEvent loads waveforms, configures the
 * heads and powers the voltage controller. It then signals PrePrintInitFinished. The finish, stop
 * and error handlers all go through FinishPrint and log the message.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using VeltaDex.Global;
using VeltaDex.Motion;
using VeltaDex.Image;
using VeltaDex.GUIControls;

namespace VeltaDex.Iris
{
	/// <summary>
	/// Summary description for IrisGUI.
	/// </summary>
	public partial class IrisGUI : System.Windows.Forms.Form
	{
		
		//****************************************************************************
		//****************************************************************************
		#region PrintControl Events

		private void printControl_PrintHeadSetupEvent(object sender, PrintInitEventArgs e)
		{
			// Head positions are adjusted for the waveform map before the waveforms themselves are
			// loaded, and both use the same mode, alignment and direction from the current print.
			try
			{
				// Set Up Waveform Mapping
				AdjustHeadPositionsByWaveform(e.CurrentPrint.WaveformMap, e.CurrentPrint.PrintAlignment, e.CurrentPrint.PrintMode, e.CurrentPrint.PrintBackwards);
				try
				{
					// A missing mapping file or an invalid mapping is logged and stops the print,
					// and the rest of the setup below still runs in this handler.
					carriage.LoadWaveforms(e.CurrentPrint.PrintMode, e.CurrentPrint.WaveformMap, e.CurrentPrint.PrintAlignment, e.CurrentPrint.PrintBackwards);
				}
				catch (FileNotFoundException)
				{
					LogEvent(new LogEventArgs("VELVOVO",
						"ERROR:  The sequence mapping file couldn't be found.",
						EventLogEntryType.Error,
						0,
						0,
						true));
					printControl.StopPrint();
				}
				catch (ArgumentException)
				{
					LogEvent(new LogEventArgs("VELVOVO",
						"ERROR:  A valid sequence mapping couldn't be found.",
						EventLogEntryType.Error,
						0,
						0,
						true));
					printControl.StopPrint();
				}

				//Prepare Firing
				carriage.SetHeadProperties(e.CurrentPrint.HorizontalDPI, e.CurrentPrint.PrintMode.ImageVerticalDPI, e.CurrentPrint.BitsPerPixel);

				//print init must be called before power on.
				//because we need to send the control to the voltage controller.
				//otherwise it won't be set.
				carriage.PrintInit(e.CurrentPrint.WaveformMap.FireFrequency, e.CurrentPrint.ImageSource.GetColorMap());

				// The voltage controller is powered only after PrintInit has passed it the fire
				// frequency and color map.
				carriage.CarriageController.VoltageController.PowerOn();
				// A print with more than one bit per pixel is treated as halftone, so BitsPerPixel
				// 2 or 4 passes true to the fire voltage adjustment and 1 passes false.
				if (e.CurrentPrint.BitsPerPixel > 1)
				{//then we know that we are printing a halftone image.
					AdjustHeadFireVoltagesFromWaveformMap(e.CurrentPrint.WaveformMap, true);
				}
				else
				{//just print normally.
					AdjustHeadFireVoltagesFromWaveformMap(e.CurrentPrint.WaveformMap, false);
				}

				// The trace switch adds a two-line header to the temperature dump. The first line
				// holds the image file name, the DPI pair, the number of passes and the direction
				// word, for example "art.img - 720x360 - 4 - bidirectional".
				if (printTemperatureDumpBooleanSwitch.Enabled)
				{
					string dirText = "unidirectional";
					if (e.CurrentPrint.PrintMode.Direction == PrintDirection.Bidirectional)
						dirText = "bidirectional";
					// print header
					printTemperatureDumpTraceListener.WriteLine
						(String.Format("{0} - {1}x{2} - {3} - {4}",
						Path.GetFileName(e.CurrentPrint.ImagePath),
						e.CurrentPrint.HorizontalDPI,
						e.CurrentPrint.PrintMode.ImageVerticalDPI,
						e.CurrentPrint.PrintMode.NumberOfPasses,
						dirText));
					// The second header line records the two head temperature set points and the
					// two vacuum set points, with both vacuum values converted to metric.
					printTemperatureDumpTraceListener.WriteLine
						(String.Format("{0} - {1} - {2} - {3}",
						headTemp0Setting_NumericTextBox.Value,
						headTemp1Setting_NumericTextBox.Value,
						vac0Setting_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Metric),
						vac1Setting_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Metric)));
					printTemperatureDumpTraceListener.Flush();

				}


			}
			finally
			{
				// The event is set in finally so that the print control, which waits on it,
				// resumes even when a step above throws.
				printControl.PrePrintInitFinished.Set();
			}
		}

		private void printControl_PrintStartedEvent(object sender, PrintEventArgs e)
		{
			// The modal print dialog is cleared and its tick restarted so that progress and
			// elapsed time begin fresh for each print.
			modalPrintDialog.Clear();
			modalPrintDialog.StartTick();

			LogEventArgs args = new LogEventArgs("VELVOVO",
				e.Message,
				EventLogEntryType.Information,
				0,
				0,
				true);
			LogEvent(args);
		}

		private void printControl_PrintErrorEvent(object sender, PrintEventArgs e)
		{
			// An ordinary print error ends the print the same way a normal finish does, and it
			// differs only in logging at error level.
			FinishPrint();
			LogEventArgs args = new LogEventArgs("VELVOVO",
				e.Message,
				EventLogEntryType.Error,
				0,
				0,
				true);
			LogEvent(args);
		}

		private void printControl_FatalPrintErrorEvent(object sender, PrintEventArgs e)
		{
			// A fatal error ends the print and also stops the rest-jet timer, the tending update
			// thread and the print control. It then tells the operator, runs the fan cool-down and
			// shuts the form down.
			FinishPrint();

			restJetTimer.Stop();
			tendingManager.StopUpdateThread();
			if (printControl != null)
			{
				printControl.StopPrint();
			}
			LogEventArgs args = new LogEventArgs("VELVOVO",
				e.Message,
				EventLogEntryType.Error,
				0,
				0,
				true);
			LogEvent(args);
			MessageBox.Show(e.Message, "Motion Error!", MessageBoxButtons.OK);
			CoolDownFansOnExit();

			// Shutdown is marshalled to the UI thread with BeginInvoke when this event arrives on
			// another thread, so the handler returns without waiting for it.
			if (this.InvokeRequired)
			{
				this.BeginInvoke((MethodInvoker) delegate() {
					this.Shutdown(null);
				});
			}
			else
			{
				this.Shutdown(null);
			}
		}

		private void printControl_PrintFinishedEvent(object sender, PrintEventArgs e)
		{
			FinishPrint();

			LogEventArgs args = new LogEventArgs("VELVOVO",
				e.Message,
				EventLogEntryType.Information,
				0,
				0,
				true);
			LogEvent(args);
		}

		private void printControl_PrintStoppedEvent(object sender, PrintEventArgs e)
		{
			FinishPrint();

			LogEventArgs args = new LogEventArgs("VELVOVO",
				e.Message,
				EventLogEntryType.Information,
				0,
				0,
				true);
			LogEvent(args);
		}

		private void printControl_PrintPassFinishedEvent(object sender, EventArgs e)
		{
			// After every pass both bulbs update their on-timeouts, and with thermal compensation
			// enabled the printing voltages are recalculated before the next pass.
			leftBulb.UpdateBulbOnTimeout();
			rightBulb.UpdateBulbOnTimeout();
			if (configObject.CarriageSettings.ThermalCompensationEnabled)
			{
				RecalculatePrintingVoltages();
			}

			if (printTemperatureDumpBooleanSwitch.Enabled)
			{
				List<double> temps = tendingManager.GetAverageHeadTemps();
				// Each water temperature is the mean of its inlet and outlet readings, so an inlet
				// of 20 and an outlet of 24 give 22.
				double water0Temp = (water0InTemp_NumericTextBox.Value + 
					water0OutTemp_NumericTextBox.Value)/2;
				double water1Temp = (water1InTemp_NumericTextBox.Value + 
					water1OutTemp_NumericTextBox.Value)/2;
				double vac0 = Math.Round(
					vac0Reading_MetricEnglishConversionTextBox.GetInUnits(
					MetricEnglishConversionTextBox.ConversionUnits.Metric),2);
				double vac1 = Math.Round(
					vac1Reading_MetricEnglishConversionTextBox.GetInUnits(
					MetricEnglishConversionTextBox.ConversionUnits.Metric),2);
				// One dump line per pass holds the two average head temperatures and both vacuum
				// readings, each rounded to two decimals, with the two water means between them.
				printTemperatureDumpTraceListener.WriteLine(String.Format("{0} - {1} - {2} - {3} - {4} - {5}",
					Math.Round(temps[0],2), Math.Round(temps[1],2), water0Temp, water1Temp, vac0, vac1));
				printTemperatureDumpTraceListener.Flush();
			}
			// The progress bar advances once per finished pass.
			modalPrintDialog.IncrementProgressBar();
		}

		private void printControl_PrintAlarmEvent(object sender, EventArgs e)
		{
			GoToBulbOff();
		}

		#endregion
		//****************************************************************************
		//****************************************************************************

		private bool PrePrintChecks()
		{
            // The checks run in a fixed order: encoder health, ink, the operator clearing the
            // table, then homing of the carriage and the gantry. Any failure or a cancel returns
            // false before the later checks run.
            try
            {
                //First, check that the carriage, gantry, and vacuum are good.
                //make sure that we are okay with the carriage encoder
                if (!motionControl.CarriageEncoderIsOkay())
                {
                    MessageBox.Show(
						"The print cannot be started because the motion controller reported an encoder error.",
						"Carriage Encoder Error!");
                    return false;
                }

                if (inkIsOut)
                {
                    if ( MessageBox.Show(
                         "An ink bottle may be empty.  Starting a print without enough ink could result in a bad image.  Do you really want to start this print?"
                        ,"Ink Bottle Empty", MessageBoxButtons.YesNo) == DialogResult.No)
                    {
                        return false;
                    }
                    // When the operator chooses to print despite an empty ink warning, the ink-out
                    // state is cleared, so the warning does not repeat on the next start.
                    SetInkOutState(false);
                }

				//then ask if they have cleared the table of debris.
				if (MessageBox.Show(
						"Clear the table of all loose items, then click OK to start the print, or Cancel to stop it."
						,"Clear Print Zone", 
						MessageBoxButtons.OKCancel) == DialogResult.Cancel)
				{
					return false;
				}
                if (!motionControl.CarriageHasHomed)
                {
                    MessageBox.Show("Cannot start print, carriage has not been homed.", "Start Print");
                    return false;
                }
                if (!motionControl.GantryHasHomed)
                {
                    MessageBox.Show("Cannot start print, gantry has not been homed.", "Start Print");
                    return false;
                }
            }
            catch (DMCCommException)
            {
                // A communication failure with the motion controller anywhere in the first block
                // is reported as an absent controller and blocks the print.
                EventExtensions.Fire(MotionControllerAbsentEvent, this);
                return false;
            }

            // The vacuum check has its own try, so any failure here is reported as a missing
            // motion I/O module rather than a missing motion controller.
            try
            {
                if (!motionIO.VacuumIsEnabled)
                {
                    if (MessageBox.Show(
                            "Make sure the vacuum table is on before printing."
                            , "Vacuum Warning", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                EventExtensions.Fire(MotionIOModuleAbsentEvent, this);
                return false;
            }
            return true;
		}

		#region Print Control Helper Methods

		private bool WaitForTemps()
		{
			// A pool thread waits half a second and then polls head temperature once a second
			// until every head is at temperature, and then it tells the dialog. The modal dialog
			// blocks this method until it closes, and the method returns false only if the
			// operator cancelled.
			TempWaitDialog waitDialog = new TempWaitDialog();
			WaitCallback waitForTemps = delegate(Object o)
				{
					System.Threading.Thread.Sleep(500);
					while(!(tendingManager.HeadsAreAtTemp()))
					{
						System.Threading.Thread.Sleep(1000);
					}
					waitDialog.TempsAreGood();
				};
			ThreadPool.QueueUserWorkItem(waitForTemps);
			// The dialog is shown through Invoke when this runs off the UI thread, which keeps the
			// dialog owned by the form and keeps this call blocking until it closes.
			if (this.InvokeRequired)
			{
				this.Invoke((MethodInvoker) delegate()
				{
					waitDialog.ShowDialog(this);
				});
			}
			else
			{
				waitDialog.ShowDialog(this);
			}

			if (waitDialog.Cancelled)
				return false;
			return true;
		}

		private bool SetupBulbs(SinglePrintInfo currentPrint)
		{
			// With no bulb mode on the print, both bulbs are switched on. Otherwise each bulb
			// follows its LampOn flag, and a non-test print that would run with both lamps off
			// needs the operator's confirmation first.
			if(currentPrint.BulbMode != null)
			{
				BulbMode mode = currentPrint.BulbMode;

				if(mode.LeftBulb.LampOn == false
					&& mode.RightBulb.LampOn == false
					&& currentPrint.TestPrint == false
					&& MessageBox.Show("The lamp mode you have selected will print with both lamps off.\nAre you sure you want to do this?", "Print With Lamps Off?",MessageBoxButtons.YesNo) == DialogResult.No)
				{
					return false;
				}
				
				if(mode.LeftBulb.LampOn == true)
				{
					leftBulb.GoToBulbOn();
				}
				else
				{
					leftBulb.GoToBulbOff();
				}
				if(mode.RightBulb.LampOn == true)
				{
					rightBulb.GoToBulbOn();
				}
				else
				{
					rightBulb.GoToBulbOff();
				}
				// The wait dialog appears only when a lamp the mode needs has not yet reached the
				// On state.
				if((mode.LeftBulb.LampOn && leftBulb.State != BulbState.On) 
					|| (mode.RightBulb.LampOn && rightBulb.State != BulbState.On))
				{//this means that we should need to wait for the lamps to finish powering on.  we can implement a cancelable 
					//dialog box.
					BulbOnWaitDialog waitDialog = new BulbOnWaitDialog();
					// The poll checks the required lamps once a second, updating bulb timeouts as
					// it goes, and it stops early if the dialog is cancelled. It signals the
					// dialog only when the lamps came on without a cancel.
					WaitCallback waitForBulbs = delegate(Object o)
					{
						System.Threading.Thread.Sleep(500);
						while(((mode.LeftBulb.LampOn && leftBulb.State != BulbState.On) 
							|| (mode.RightBulb.LampOn && rightBulb.State != BulbState.On))
							&& !waitDialog.Cancelled)
						{
							leftBulb.UpdateBulbOnTimeout();
							rightBulb.UpdateBulbOnTimeout();
							Thread.Sleep(1000);
						}
						if(!waitDialog.Cancelled)
							waitDialog.BulbsAreOn();
					};
					ThreadPool.QueueUserWorkItem(waitForBulbs);
					if (this.InvokeRequired)
					{
						this.Invoke((MethodInvoker) delegate()
						{
							waitDialog.ShowDialog(this);
						});
					}
					else
					{
						waitDialog.ShowDialog(this);
					}
					if(waitDialog.Cancelled)
					{
						return false;
					}
				}
			}
			else
			{
				// A print without a bulb mode skips the lamps-off prompt and the warm-up wait and
				// returns true.
				leftBulb.GoToBulbOn();
				rightBulb.GoToBulbOn();
			}
			return true;
		}

		#endregion
		#region Setup Printing
		
		private PrintMode GetPrintMode(string name)
		{
			// A null name returns null at once, and a name with no match also yields null, so the
			// caller can fall back to the lookup by attributes.
			if(name != null)
			{
				return (PrintMode)configObject.PrintModes.Find(delegate(PrintMode p){return p.Name == name;});
			}
			return (PrintMode)null;
		}

		private PrintMode GetPrintMode(int passes, double vdpi, PrintDirection direction, int horizontalInterlace,bool whiteOnly)
		{
			// Vertical DPI is compared after rounding to three decimals, so 359.9996 and 360.0
			// both round to 360.0 and match. Passes, direction, interlace and the white-only flag
			// must all match exactly.
			return (PrintMode)configObject.PrintModes.Find(delegate(PrintMode p){return p.NumberOfPasses == passes
				&& Math.Round(p.ImageVerticalDPI,3) == Math.Round(vdpi,3) 
				&& p.Direction == direction
				&& p.HorizontalInterlace == horizontalInterlace
				&& p.WhiteOnly == whiteOnly;});
		}

		private WaveformMap GetWaveformMap(IrisVELVOVOFile3 image)
		{
			try
			{
				// This overload turns any exception from the lookup, including one from reading
				// the image's DPI, into null. The null is reported later as a missing waveform.
				return (WaveformMap)configObject.WaveformMaps.Find(delegate(WaveformMap map)
				{return Math.Round(image.HorizontalDotsPerInch,3) == Math.Round(map.HResolution,3) 
					&& Math.Round(image.VerticalDotsPerInch,3) == Math.Round(map.VResolution,3);});
			}
			catch (Exception)
			{
				return null;
			}
		}

		private WaveformMap GetWaveformMap(double hDPI, double vDPI)
		{
			// This overload uses the same three-decimal match as the layer overload but has no
			// exception handling.
			return (WaveformMap)configObject.WaveformMaps.Find(delegate(WaveformMap map)
			{return Math.Round(hDPI,3) == Math.Round(map.HResolution,3) 
				&& Math.Round(vDPI,3) == Math.Round(map.VResolution,3);});
		}

		private PrintAlignment GetPrintAlignment(double hDPI, double vDPI)
		{
			return (PrintAlignment) configObject.PrintAlignments.Find(delegate(PrintAlignment alignment)
			{return Math.Round(hDPI,3) == Math.Round(alignment.HResolution,3) && 
				Math.Round(vDPI,3) == Math.Round(alignment.VResolution,3);});
		}

		private PrintLampMode GetLampMode(BulbMode bulbMode)
		{
			// Shutter flags start all disabled, and a null bulb mode leaves both sides disabled.
			PrintLampMode mode = new PrintLampMode("", 
				ShutterMode.AllDisabled, 
				 ShutterMode.AllDisabled);
			if(bulbMode != null)
			{
				if(bulbMode.LeftBulb.ForwardShutterState==ShutterState.Open)
				{
					// Each open shutter direction adds the fan, that direction's shutter and PWM
					// enables, and lamp standby. For example, a left bulb that is open forward and
					// closed in reverse gets FanOn, ShutterForwardEnable, LampForwardPWMEnable and
					// LampStandbyEnable, with no reverse flags.
					mode.LeftShutterMode |= (ShutterMode.FanOn| ShutterMode.ShutterForwardEnable 
					| ShutterMode.LampForwardPWMEnable | ShutterMode.LampStandbyEnable);
				}
				if(bulbMode.LeftBulb.ReverseShutterState==ShutterState.Open)
				{
					mode.LeftShutterMode |= (ShutterMode.FanOn| ShutterMode.ShutterReverseEnable 
						| ShutterMode.LampReversePWMEnable | ShutterMode.LampStandbyEnable);
				}
				if(bulbMode.RightBulb.ForwardShutterState==ShutterState.Open)
				{
					mode.RightShutterMode |= (ShutterMode.FanOn| ShutterMode.ShutterForwardEnable 
						| ShutterMode.LampForwardPWMEnable | ShutterMode.LampStandbyEnable);
				}
				if(bulbMode.RightBulb.ReverseShutterState==ShutterState.Open)
				{
					mode.RightShutterMode |= (ShutterMode.FanOn| ShutterMode.ShutterReverseEnable 
						| ShutterMode.LampReversePWMEnable | ShutterMode.LampStandbyEnable);
				}
			}
			return mode;
		}

		private BulbMode GetBulbMode(IrisVELVOVOFile3 layer)
		{
			//we need to create a lamp mode based on the print mode and the selected lamp mode.
			PrintDirection wantPrintDirection = PrintDirection.Unidirectional;
			// The wanted direction is taken from the combo box text, and any selection other than
			// "Bidirectional", or none at all, means unidirectional.
			if(printDirection_ComboBox.SelectedItem != null && 
				(string)printDirection_ComboBox.SelectedItem == "Bidirectional")
			{
				wantPrintDirection = PrintDirection.Bidirectional;			
			}

            BulbMode mode1, mode2;
            // The unidirectional and bidirectional lamp-mode combos give candidate modes, and an
            // empty list or no selection gives null for that candidate.
            if (uniLampMode_ComboBox.Items.Count > 0 && GUITools.ComboBoxGetSelectedIndex(this, uniLampMode_ComboBox) >= 0)
            {
                mode1 = (BulbMode)GUITools.ComboBoxGetSelectedItem(this, uniLampMode_ComboBox);
            }
            else { mode1 = null; }

            if (biLampMode_ComboBox.Items.Count > 0 && GUITools.ComboBoxGetSelectedIndex(this, biLampMode_ComboBox) >= 0)
            {
                mode2 = (BulbMode)GUITools.ComboBoxGetSelectedItem(this, biLampMode_ComboBox);
            }
            else { mode2 = null; }

			BulbMode mode;
			//if we are not printing test prints.  then we should just printa regular lamp mode.
			if(!testPrinting)
			{
				if(wantPrintDirection == PrintDirection.Unidirectional)
				{
					mode = mode1;
				}
				else
				{
					mode = mode2;
				}
			}
			else
			{//we know one or the other bulb is hot.  let us find out where that bulb is located.
				// During test printing, exactly one hot bulb selects the unidirectional mode and
				// two hot bulbs select the bidirectional mode. With neither bulb hot, the choice
				// falls back to the wanted direction, as it does for normal prints.
				if(leftBulb.IsHot && !rightBulb.IsHot || !leftBulb.IsHot && rightBulb.IsHot)
				{
					mode = mode1;
				}
                else if (leftBulb.IsHot && rightBulb.IsHot)
                {
                    mode = mode2;
                }
				else
				{
					if(wantPrintDirection == PrintDirection.Unidirectional)
					{
						mode = mode1;
					}
					else
					{
						mode = mode2;
					}
				}
			}
			return mode;
		}
		
		private SinglePrintInfo GetPrintInfo(IrisVELVOVOFile3 layer, string imagePath)
		{
			return GetPrintInfo(layer,imagePath,false);
		}

		private SinglePrintInfo GetPrintInfo(IrisVELVOVOFile3 layer, string imagePath, bool testPrint)
		{
			// The print settings are built from the layer's own values, from the copy and margin
			// fields read in metric units, and from the configured origins, maximums and spit
			// counts.
			SinglePrintInfo print = new SinglePrintInfo();
			print.HorizontalInterlace = layer.PrintModeInterleave;
			// Even/odd printing is switched on only for a horizontal interleave of exactly 2.
			if(layer.PrintModeInterleave == 2)
			{
				print.EvenOdd = true;
			}
			else
			{
				print.EvenOdd = false;
			}
			print.PrintBackwards = false;
			// The layer's test-print flag is used only when the caller asks for a test print, and
			// otherwise it is false.
			if(testPrint)
			{
				print.TestPrint = layer.TestPrint;
			}
			else
			{
				print.TestPrint = false;
			}

			// The copy spin boxes count the original as well, while the print stores only the
			// extra copies, so a value of 3 becomes 2.
			print.HorizontalCopies = (int)horizontalCopies_NumericUpDown.Value-1;
			print.VerticalCopies = (int)verticalCopies_NumericUpDown.Value-1;
			// The bottom limit is the maximum Y travel offset by the Y origin, so 1000 and 50 give
			// 1050 in the configuration's units.
			print.MaxBottomEdge = configObject.MotionSettings.MaxPrintY + 
				configObject.MotionSettings.PrintOriginY;
			print.HorizontalDPI = layer.HorizontalDotsPerInch;
			print.SetPrintOrigins(configObject.MotionSettings.PrintOriginX, 
				configObject.MotionSettings.PrintOriginY);

			//set the print maximums based on the configuration.
			print.SetPrintMaximums(configObject.MotionSettings.MaxPrintX, 
				configObject.MotionSettings.MaxPrintY);
			
			PrintDirection printDirection;
			bool whiteOnly;

			//get the media edges.
			double leftMargin = leftMediaEdge_MetricEnglishConversionTextBox.GetInUnits(
				MetricEnglishConversionTextBox.ConversionUnits.Metric);
			double topMargin = topMediaEdge_MetricEnglishConversionTextBox.GetInUnits(
				MetricEnglishConversionTextBox.ConversionUnits.Metric);

			//get the copy gaps
			double horizontalCopyGap = horizontalCopyGap_MetricEnglishConversionTextBox.GetInUnits(
				MetricEnglishConversionTextBox.ConversionUnits.Metric);
			double verticalCopyGap = verticalCopyGap_MetricEnglishConversionTextBox.GetInUnits(
				MetricEnglishConversionTextBox.ConversionUnits.Metric);

			//set the positions of the edges.
			print.SetPositions(layer, leftMargin,topMargin, false);
			
			print.SetCopyGaps(horizontalCopyGap, verticalCopyGap, false);

			//save the spit count.
			print.PrePrintSpitCountWhite = configObject.CarriageSettings.PrePrintWhiteSpitCount;
			print.PrePrintSpitCount = configObject.CarriageSettings.PrePrintSpitCount;

			// Here the direction comes from the combo box's index, where index 1 means
			// bidirectional.
			if(printDirection_ComboBox.SelectedIndex == 1)
			{
				printDirection = PrintDirection.Bidirectional;
			}
			else
			{
				printDirection = PrintDirection.Unidirectional;
			}

			// A layer is white-only when every color name begins with "white" in any letter case,
			// and an empty color list also counts as white-only.
			whiteOnly = layer.ColorMap.Colors.TrueForAll(delegate(string color) {
				return color.ToLower().StartsWith("white");});

			// A 3-bit layer is printed as 4 bits per pixel, and every other depth is kept as it
			// is.
			if (layer.BitsPerPixel == 3)
				print.BitsPerPixel = 4;
			else
				print.BitsPerPixel = layer.BitsPerPixel;

			print.ImagePath = imagePath;
            BulbMode mode = GetBulbMode(layer);
            // If there are no lamp modes, use a default black mode
            if (mode == null)
            {
                // When no lamp mode is available, a fallback mode is built with zero high power
                // and all shutters closed, and its direction follows the direction combo.
                mode = new BulbMode();
                mode.LeftBulb.LampOn = false;
                mode.LeftBulb.ForwardHighPowerPercentage = 0;
                mode.LeftBulb.ReverseHighPowerPercentage = 0;
                mode.LeftBulb.ForwardShutterState = ShutterState.Closed;
                mode.LeftBulb.ReverseShutterState = ShutterState.Closed;
                mode.RightBulb.ForwardHighPowerPercentage = 0;
                mode.RightBulb.ReverseHighPowerPercentage = 0;
                mode.RightBulb.ForwardShutterState = ShutterState.Closed;
                mode.RightBulb.ReverseShutterState = ShutterState.Closed;
                if (printDirection == PrintDirection.Bidirectional)
                    mode.Direction = ModeDirection.Bidirectional;
                else
                    mode.Direction = ModeDirection.Unidirectional;
            }
			print.SetBulbMode(mode, GetLampMode(mode));

			// The layer stores extra overprints, so a stored 0 means one pass, and each pass later
			// becomes one entry in the print list.
			print.Overprints = layer.Overprints+1;

			// A mode named by the layer takes priority. Otherwise a white-only image first tries a
			// white-only mode with the layer's passes, vertical DPI and interleave, and every
			// image finally tries a mode that is not white-only.
			print.PrintMode = GetPrintMode(layer.PrintModeName);
			if(print.PrintMode == null)
			{
				if(whiteOnly)
				{
					print.PrintMode = GetPrintMode(layer.PrintModePasses,
						layer.PrintModeVerticalDpi,
						printDirection,
						layer.PrintModeInterleave,
						true);
				} 
				if(print.PrintMode == null)
				{
					print.PrintMode = GetPrintMode(layer.PrintModePasses,
						layer.PrintModeVerticalDpi,
						printDirection,
						layer.PrintModeInterleave,
						false);
				}
			}
			// The waveform map comes from the image's own DPI, while the alignment comes from the
			// print mode's DPI stored in the layer.
			print.WaveformMap = GetWaveformMap(layer);
			print.PrintAlignment = GetPrintAlignment(layer.PrintModeHorizontalDpi,layer.PrintModeVerticalDpi);
			
			return print;
		}

		private List<SinglePrintInfo> GetLayerPrintInfoList(IrisVELVOVOFile3 layer, string imagePath)
		{
			// These overloads differ only in their defaults. Without a test flag the layer's own
			// TestPrint is used, and an alternate-source call without a flag uses false.
			return GetLayerPrintInfoList(layer, null, imagePath, layer.TestPrint);
		}

		private List<SinglePrintInfo> GetLayerPrintInfoList(IrisVELVOVOFile3 layer, string imagePath, bool testPrint)
		{
			return GetLayerPrintInfoList(layer,null,imagePath, testPrint);
		}

		private List<SinglePrintInfo> GetLayerPrintInfoList(IrisVELVOVOFile3 layer, 
			ImageLineSource alternateSource, string imagePath)
		{
			return GetLayerPrintInfoList(layer, alternateSource, imagePath, false);
		}

		private List<SinglePrintInfo> GetLayerPrintInfoList(IrisVELVOVOFile3 layer, 
			ImageLineSource alternateSource, string imagePath, bool testPrint)
		{
			List<SinglePrintInfo> printInfoList = new List<SinglePrintInfo>();

			bool open;
			try
			{
				// A bad file version is logged with its own message and then handled like any
				// other failed open.
				open = layer.Open();
			}
			catch (IrisVELVOVOFileBadVersionException ex)
			{
				open = false;
				LogEvent(new LogEventArgs("VELVOVO",
					ex.Message,
					EventLogEntryType.Error,
					0,
					0,
					true));
			}

			// Null is returned both when the image cannot be opened and when a later check rejects
			// it, and an error is logged before each null except when the operator declines the
			// overprint warning.
			if (!open)
			{
				LogEvent(new LogEventArgs("VELVOVO",
					"ERROR:  There was an error opening the image.",
					EventLogEntryType.Error,
					0,
					0,
					true));
			}
			else
			{
                SinglePrintInfo printInfo = GetPrintInfo(layer, imagePath, testPrint);
			    //the default line source for stitching the image.
			    printInfo.Mask = null;
			    // A remapping, when one exists, replaces the plain print info, and the original is
			    // kept for comparing bit depths later.
			    SinglePrintInfo? remappedInfo = GetPrintRemappings(printInfo, layer);

            SinglePrintInfo workingInfo = remappedInfo ?? printInfo;
            // The caller's test flag overrides whatever GetPrintInfo set, and a test print always
            // runs without a mask.
            workingInfo.TestPrint = testPrint;
            if (workingInfo.TestPrint)
            {
                workingInfo.Mask = null;
            }

			    // A missing waveform map, alignment or print mode stops the build before any line
			    // source is created.
			    if(workingInfo.WaveformMap == null)
			    {
				    LogEvent(new LogEventArgs("VELVOVO",
					    "ERROR:  No waveform could be found for this image.",
					    EventLogEntryType.Error,
					    0,
					    0,
					    true));
				    return null;
			    }
			    if(workingInfo.PrintAlignment == null)
			    {
				    LogEvent(new LogEventArgs("VELVOVO",
					    "ERROR:  No print alignments could be found for this image.",
					    EventLogEntryType.Error,
					    0,
					    0,
					    true));
				    return null;
			    }
			    if(workingInfo.PrintMode == null)
			    {
				    LogEvent(new LogEventArgs("VELVOVO",
					    "ERROR:  No print mode could be found for this image.",
					    EventLogEntryType.Error,
					    0,
					    0,
					    true));
				    return null;
			    }

			    StitchingImageLineSource.StitchingInfo stitchInfo = new StitchingImageLineSource.StitchingInfo();
			    stitchInfo.HorizontalCopies = workingInfo.HorizontalCopies;
			    stitchInfo.HorizontalCopyGap = workingInfo.HorizontalCopyGap;
			    stitchInfo.VerticalCopies = workingInfo.VerticalCopies;
			    stitchInfo.VerticalCopyGap = workingInfo.VerticalCopyGap;
			    stitchInfo.VerticalGapDPI = workingInfo.PrintMode.ImageVerticalDPI;
			    stitchInfo.VerticalImageOffset = 0;
			    stitchInfo.ImagePath = imagePath;
			    stitchInfo.LeftEdge = 0;

			    // Five or more passes need the operator's confirmation, and declining returns
			    // null.
			    int maxExpectedOverprints = 4;
			    if(workingInfo.Overprints > maxExpectedOverprints)
			    {
				    if(MessageBox.Show("You are starting a print with a large number of overprints.  Are you sure you want to continue?","Lots Of Overprints!",MessageBoxButtons.YesNo) == DialogResult.No)
				    {
					    return null;
				    }
			    }

			    if(workingInfo.HorizontalInterlace == 2)
			    {
				    workingInfo.EvenOdd = true;
			    }

			    // Each pass gets its own image source, and with no alternate source a new file
			    // reader is opened at the layer's offset for every pass.
			    for(int i = 0; i < workingInfo.Overprints; i++)
			    {
				    SinglePrintInfo info = workingInfo;
				    if(alternateSource == null)
				    {
					    stitchInfo.ImageSource = new VELVOVOFileImageLineSource(new IrisVELVOVOFile3(imagePath,
						    FileMode.Open,
						    FileAccess.Read,
						    layer.FileOffset),
						    false);
				    }
				    else
				    {
					    stitchInfo.ImageSource = alternateSource;
				    }
				    //if the image was remapped, then we need to use the remapped line source.
				    if(printInfo.BitsPerPixel != info.BitsPerPixel)
				    {
					    if(printInfo.BitsPerPixel == 1 && info.BitsPerPixel == 4)
					    {
                            ConfigureRemappedImageSource1To4(layer, workingInfo, ref info, stitchInfo);
                        } 
                        else if (printInfo.BitsPerPixel == 1 && info.BitsPerPixel == 2)
					    {
                            ConfigureRemappedImageSource1To2(layer, workingInfo, ref info, stitchInfo);
                        }
					    else
					    {
                            ConfigureRemappedImageSource2To4(layer, workingInfo, ref info, stitchInfo);
					    }
				    }
				    else
				    {
					    // Without remapping, the pass reads through a stitching source built with
					    // the layer's own DPI and bit depth.
					    info.ImageSource = new T1000StitchingImageLineSource(stitchInfo,layer.HorizontalDotsPerInch,
						    layer.BitsPerPixel);
				    }
				    //open the image source
				    info.ImageSource.Open();
				    // Head row usage is checked after the source is opened and is based on the
				    // source's color map.
				    info = CheckHeadRowsUsed(info,info.ImageSource.GetColorMap());
				    //ok when we've created the image source and appended it to the print info, then it is safe
				    //to2 change the horizontal dpi.  this way the printData variables will be set correctly.  the
				    //print needs the value multipled by (interlace*2) to work.  see the printdata object for
				    //more info.
				    info.HorizontalDPI = info.HorizontalDPI/info.HorizontalInterlace;
				    printInfoList.Add(info);
			    }
			    return printInfoList;
			}
			return null;
		}

        private void ConfigureRemappedImageSource1To4(IrisVELVOVOFile3 layer, 
            SinglePrintInfo printInfo, ref SinglePrintInfo remappedInfo, 
            StitchingImageLineSource.StitchingInfo stitchInfo)
        {
            // 1-bit data is upscaled in two stages, first 1 to 2 bits and then 2 to 4 bits.
            StitchingImageLineSource source = new StitchingImageLineSource(stitchInfo, layer.HorizontalDotsPerInch, layer.BitsPerPixel);

            // Each translation entry supplies the 1-to-2 stage from bytes 0 and 1 and the 2-to-4
            // stage from bytes 2 to 5, so entries used here need at least six bytes. Null entries
            // are skipped.
            UpscaleImageLineSource1To2 upscale = new UpscaleImageLineSource1To2(source, new byte[] { 0, 1 });
            // Now remap the print info, if needed
            if (remappedInfo.TranslationTable != null)
            {
                foreach (string key in remappedInfo.TranslationTable.Keys)
                {
                    if (remappedInfo.TranslationTable[key] != null)
                    {
                        byte[] translation = new byte[] { 
                                                      remappedInfo.TranslationTable[key][0],
                                                      remappedInfo.TranslationTable[key][1]
                                                  };
                        upscale.AddColorConversion(key, translation);
                    }
                }
                remappedInfo.ImageSource = new UpscaleImageLineSource2To4(upscale, new byte[] { 0, 1, 2, 3 });
                foreach(string key in remappedInfo.TranslationTable.Keys)
                {
                    if(remappedInfo.TranslationTable[key] != null)
                    {
                        byte[] translation = new byte[4];
                        for (int i = 0; i < 4; i++) {
                            translation[i] = remappedInfo.TranslationTable[key][i+2];
                        }
                        ((UpscaleImageLineSource2To4)remappedInfo.ImageSource).AddColorConversion(key, translation);
                    }
                }
            }
            else
            {
                remappedInfo.ImageSource = new UpscaleImageLineSource2To4(upscale, new byte[] { 0, 1, 2, 3 });
            }
        }

        private void ConfigureRemappedImageSource1To2(IrisVELVOVOFile3 layer, 
            SinglePrintInfo printInfo, ref SinglePrintInfo remappedInfo, 
            StitchingImageLineSource.StitchingInfo stitchInfo)
        {
            // Only bytes 0 and 1 of each non-null translation entry are used for the single 1-to-2
            // stage.
            remappedInfo.ImageSource = new UpscaleImageLineSource1To2(
                new StitchingImageLineSource(stitchInfo, layer.HorizontalDotsPerInch, layer.BitsPerPixel),
                new byte[] { 0, 1 });
            if (remappedInfo.TranslationTable != null)
            {
                foreach (string key in remappedInfo.TranslationTable.Keys)
                {
                    if (remappedInfo.TranslationTable[key] != null)
                    {
                        byte[] translation = new byte[] { 
                                          remappedInfo.TranslationTable[key][0],
                                          remappedInfo.TranslationTable[key][1] 
                                      };
                        ((UpscaleImageLineSource1To2)remappedInfo.ImageSource).AddColorConversion(key, translation);
                    }
                }
            }
        }

        private void ConfigureRemappedImageSource2To4(IrisVELVOVOFile3 layer,
            SinglePrintInfo printInfo, ref SinglePrintInfo remappedInfo,
            StitchingImageLineSource.StitchingInfo stitchInfo)
        {
            // The whole translation entry is passed to the 2-to-4 source unchanged, and null
            // entries are skipped.
            UpscaleImageLineSource2To4 source = new UpscaleImageLineSource2To4(
                new StitchingImageLineSource(stitchInfo, layer.HorizontalDotsPerInch, layer.BitsPerPixel),
                new byte[] {0,1,2,3});
            if (remappedInfo.TranslationTable != null)
            {
                foreach (string key in remappedInfo.TranslationTable.Keys)
                {
                    if (remappedInfo.TranslationTable[key] != null)
                    {
                        source.AddColorConversion(key, remappedInfo.TranslationTable[key]);
                    }
                }
            }
            // The source is assigned even when there is no translation table, in which case it
            // keeps only its base mapping.
            remappedInfo.ImageSource = source;
        }
		#endregion
	}
}
