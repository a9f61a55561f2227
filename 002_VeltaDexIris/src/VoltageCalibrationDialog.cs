/*
 * Runs a voltage calibration sweep on a background thread and saves the readings as XML. Shown
 * resets the run flag, sizes the progress bar and starts Calibrate on a new thread. Calibrate
 * lowers the controller's counts step by step and reads every channel voltage after each step,
 * while Cancel clears the flag the loop checks. If the flag is still set when the sweep ends, the
 * old file is backed up and the readings are written, and then the dialog is closed through
 * Invoke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using System.Threading;

using VeltaDex.GUIControls;
using VeltaDex.Global;

namespace VeltaDex.Iris {
    public partial class VoltageCalibrationDialog : Form {
        /// <summary>
        /// Counts subtracted from both count values on each step; it also divides the start point
        /// to size the progress bar.
        /// </summary>
        const int voltageCountStep = 50;
        public const int CalibrationStartPoint = 4001;
        public const int V39CalibrationStartPoint = 1500;
        int calibrationStopPoint = 1;

        Thread calibrationThread;

        /// <summary>
        /// Shared between the UI thread (Cancel) and the calibration thread. It is cleared on
        /// cancel, on bad readings and on exceptions, and no file is written unless it is still set
        /// when the sweep ends.
        /// </summary>
        bool runCalibrationThread;

        T660VoltageController voltageController;

        public VoltageCalibrationDialog(T660VoltageController voltageController) {
            InitializeComponent();
            this.voltageController = voltageController;
            Init();
        }

        void Init() {
            this.runCalibrationThread = true;
        }
        
        void Calibrate() {
            int voltageValue = VoltageCalibrationDialog.CalibrationStartPoint;
            int v39ModuleCounts = VoltageCalibrationDialog.V39CalibrationStartPoint;

            const double minVoltage = 8.5;
            const double maxVoltage = 36;

            double[] voltages;

            TimeSpan stdSleepTime = TimeSpan.FromMilliseconds(500);

            List<VoltageCalibrationElement> calibrationData = new List<VoltageCalibrationElement>();
            VoltageCalibrationElement vce = new VoltageCalibrationElement();                

            int i;


            try {
                voltageController.PowerOff();
                Thread.Sleep(stdSleepTime);

                //disable the outputs so we get the full, cruisey voltage bump...
                voltageController.SetVoltageCounts(4095, 256);

                voltageController.PowerOn();
                Thread.Sleep(stdSleepTime);                    

                // Starting at 4001 and stepping by 50, the main count takes 4001, 3951, ..., 51,
                // 1, which is 81 passes when nothing stops the loop early.
                while(this.runCalibrationThread && voltageValue >= this.calibrationStopPoint) {
                    //for the list
                    vce = new VoltageCalibrationElement();


                    // Both the set and the read take carriageSyncLock, so other code using that
                    // lock cannot interleave controller calls with them; the 500 ms sleep between
                    // them runs outside the lock.
                    lock(voltageController.carriageSyncLock) {
                        voltageController.SetVoltageCounts(voltageValue, v39ModuleCounts);
                    }

                    Thread.Sleep(stdSleepTime);

                    lock(voltageController.carriageSyncLock) {
                        voltages = voltageController.GetVoltages();
                    }

                    if(voltages == null) {
                        runCalibrationThread = false;
                        MessageBox.Show("There was an error retrieving the voltage data.  Check that the emergency stop is off.", "Error Reading Voltages!");
                        break;
                    }

                    // Only the first 12 channels are range-checked against 8.5 to 36 V. The break
                    // leaves just this for loop, and the cleared flag ends the while loop at its
                    // next check.
                    for(i = 0; i < voltages.Length && i < 12; ++i) {
                        if(voltages[i] < minVoltage || voltages[i] > maxVoltage) {
                            runCalibrationThread = false;
                            MessageBox.Show(string.Format("Module {0} reported a voltage of {1} volts, which is out of range.", i, voltages[i]),"Voltage Out Of Range!");
                            break;
                        }
                    }                        
                    // Channel 15 is treated as the 39v supply and must report at least 38 V.
                    if(voltages[15] < 38) {
                        runCalibrationThread = false;
                        MessageBox.Show(string.Format("The 39v power supply returned a voltage of {0} volts, and has shut down.  Check that all heads are connected and try again.", voltages[15]), "39 Volt Error!");
                        break;
                    }

                    vce.CountValue = voltageValue;
                    vce.ChannelVoltages = new List<double>(voltages);

                    calibrationData.Add(vce);

                    voltageValue -= voltageCountStep;
                    // From 1500, the 39v counts reach 0 after 30 steps and are clamped to 1, where
                    // they stay for the rest of the sweep.
                    v39ModuleCounts -= voltageCountStep;
                    if(v39ModuleCounts < this.calibrationStopPoint) {
                        v39ModuleCounts = this.calibrationStopPoint;
                    }

                    GUITools.ProgressBarPerformStep(this, this.calibrationProgress_ProgressBar);
                }
            }
            catch {
                // Clearing the flag before rethrowing keeps the finally block from writing a file
                // from a partial sweep.
                this.runCalibrationThread = false;
                throw;
            }
            finally {
                voltageController.PowerOff();
                

                if(this.runCalibrationThread) {
                    FileStream fs = null;
                    StreamWriter sw = null;
                    // FileStream opens with CreateNew, which fails if the file exists, so an
                    // existing calibration file is first moved aside to a backup named with the
                    // current date and time.
                    if(File.Exists(IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.VoltageCalibrationFile)) {
                        string backupFname = IrisGlobalConfigObject.executableFolderPath + "voltageCalibrationBackup" + DateTime.Now.ToString("dd-MM-yyyy-hh.mm.ss") + ".xml";
                        File.Move(IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.VoltageCalibrationFile, backupFname);
                    }

                    try {
                        fs = new FileStream(IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.VoltageCalibrationFile, FileMode.CreateNew, FileAccess.Write);
                        sw = new StreamWriter(fs);

                        foreach(VoltageCalibrationElement vce2 in calibrationData) {
                            // Each reading is serialized separately and written as one line, in
                            // the order the sweep recorded them, from highest count to lowest.
                            string xml = XmlSerializerSectionHandler.SerializeObjectToConfigXml(vce2, true);
                            sw.WriteLine(xml);
                        }
                    }
                    finally {
                        if(sw != null) {
                            sw.Close();
                        }
                        if(fs != null) {
                            fs.Close();
                        }
                    }
                }

                // This runs on the calibration thread, so ending the modal wait goes through Invoke.
                this.Invoke(new MethodInvoker(() => this.DialogResult = DialogResult.OK));
            }
        }

        private void cancelCalibration_Button_Click(object sender, EventArgs e) {
            this.runCalibrationThread = false;;
        }

        private void VoltageCalibrationDialog_Shown(object sender, EventArgs e) {
            Init();
            // The ceiling of 4001 / 50.0 = 80.02 gives 81 ticks, one per loop pass in a full sweep
            // at the bar's Step of 1.
            int maxProgressTicks = (int)Math.Ceiling(VoltageCalibrationDialog.CalibrationStartPoint / (double)voltageCountStep);
            GUITools.ProgressBarSetMaximum(this, calibrationProgress_ProgressBar, maxProgressTicks);
            GUITools.ProgressBarSetValue(this, calibrationProgress_ProgressBar, 0);


            calibrationThread = new Thread(new ThreadStart(() => { 
                Calibrate(); 
            }));
            calibrationThread.Start();
        }

        private void VoltageCalibrationDialog_Load(object sender, EventArgs e) {
            Icon = global::VeltaDex.Iris.Properties.Resources.T660_Icon_32x32_3;
        }
    }
}
