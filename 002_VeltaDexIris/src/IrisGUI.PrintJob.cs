/*
 * Turns a selected image file into a list of print passes and drives a print job from the Start
 * button through to cleanup. A .velvovo file becomes a single-layer list. An .ism multifile is
 * split into layers and routed by layer count or to a test-print path, and the quality and
 * direction combo boxes can remap each pass's settings. StartPrint hands the list to printControl
 * and blocks in a modal dialog; FinishPrint then powers down the carriage, homes it and undoes the
 * UI and process-priority changes. TestPrint saves the current layout into the printTemp fields
 * and sets testPrinting, and FinishPrint uses that flag to call RestorePostTestSettings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using VeltaDex;
using VeltaDex.GUIControls;
using VeltaDex.Image;
using VeltaDex.Iris;
using VeltaDex.Iris.Head;
using VeltaDex.Motion;
using System.Windows.Forms;
using System.Drawing;
using VeltaDex.Global;

namespace VeltaDex.Iris
{
	public partial class IrisGUI : Form
	{
		/// <summary>
		/// Looks up a remapping entry keyed by the pass's horizontal DPI, the layer's vertical DPI
		/// and the selected quality index, and lets each set field override printInfo. With no
		/// quality selected or no matching entry, printInfo comes back unchanged. Null is returned
		/// only when the pass ends up with no print mode, after logging.
		/// </summary>
		private SinglePrintInfo? GetPrintRemappings(SinglePrintInfo printInfo, IrisVELVOVOFile3 layer)
		{
			RemappingEntry remappingEntry = null;
			VeltaDex.QualityMapping qualityMapping = null;
			Mask mask = null;
			// The quality combo box may be empty or have nothing selected, leaving qualityMapping
			// null, in which case no entry can match.
			if (printQuality_ComboBox.Items.Count > 0 && printQuality_ComboBox.SelectedIndex >= 0)
			{
				qualityMapping = (VeltaDex.QualityMapping)printQuality_ComboBox.SelectedItem;
			}

			// With nothing selected there is no index to look up, so the caller's settings pass
			// through untouched.
			if (qualityMapping == null)
			{
				return printInfo;
			}

			remappingEntry = loader.GetRemappingEntry(printInfo.HorizontalDPI, layer.VerticalDotsPerInch, qualityMapping.Index);
			if (remappingEntry != null)
			{
				PrintDirection printDirection;
				// Only index 1 means bidirectional; index 0, any other index and no selection (-1)
				// all fall back to unidirectional.
				if (printDirection_ComboBox.SelectedIndex == 1)
				{
					printDirection = PrintDirection.Bi;
				}
				else
				{
					printDirection = PrintDirection.Uni;
				}

				// A null or empty mode name for the chosen direction leaves the existing PrintMode
				// in place, so the null check below also catches a pass that had no mode to begin
				// with.
				if (printDirection == PrintDirection.Uni && remappingEntry.UniPrintMode != null && remappingEntry.UniPrintMode != "")
				{
					printInfo.PrintMode = GetPrintMode(remappingEntry.UniPrintMode);
				}
				else if (printDirection == PrintDirection.Bi && remappingEntry.BiPrintMode != null && remappingEntry.BiPrintMode != "")
				{
					printInfo.PrintMode = GetPrintMode(remappingEntry.BiPrintMode);
				}

				if (printInfo.PrintMode == null)
				{
					LogEvent(new LogEventArgs("VELVOVO", "ERROR:  The remapped print mode could not be found.", EventLogEntryType.Error, 0, 0, true));
					return null;
				}

				// The stored value counts extra passes, so 0 yields 1 overprint and 2 yields 3; a
				// negative value keeps the current overprint count.
				if (remappingEntry.Overprints >= 0)
				{
					printInfo.Overprints = remappingEntry.Overprints + 1;
				}

				// Each of these overrides applies only when the entry holds a usable value
				// (nonzero frequency and interlace, at least 1 bit per pixel); otherwise the
				// existing setting stays.
				if (remappingEntry.FireFrequency > 0u)
				{
					printInfo.WaveformMap.FireFrequency = remappingEntry.FireFrequency;
				}

				if (remappingEntry.Bpp >= 1)
				{
					printInfo.BitsPerPixel = remappingEntry.Bpp;
				}

				if (remappingEntry.HorizontalInterlace > 0u)
				{
					printInfo.HorizontalInterlace = remappingEntry.HorizontalInterlace;
				}

				// The mask follows the direction of the print mode actually assigned, which may
				// differ from the combo box choice when only the other direction's mode name was
				// set in the entry.
				if (printInfo.PrintMode.Direction == PrintDirection.Uni)
				{
					mask = remappingEntry.UniMask;
				}
				else
				{
					mask = remappingEntry.BiMask;
				}

				printInfo.Mask = mask;
			}

			return printInfo;
		}

		/// <summary>
		/// Builds the print list for a single .velvovo file. Returns null after logging when the file
		/// is missing, has the wrong extension or fails to read; the file handle is disposed on
		/// every path.
		/// </summary>
		private List<SinglePrintInfo> GetSingleLayerPrintInfoList(string printFile)
		{
			IrisVELVOVOFile3 irisVELVOVOFile = null;
			if (File.Exists(printFile))
			{
				if (Path.GetExtension(printFile).ToLower() == ".velvovo")
				{
					irisVELVOVOFile = new IrisVELVOVOFile3(printFile, FileMode.Open, FileAccess.Read);
					// The file object is handed to GetLayerPrintInfoList and disposed here on
					// success; failure falls through to the shared dispose below.
					List<SinglePrintInfo> layerPrintInfoList = GetLayerPrintInfoList(irisVELVOVOFile, printFile);
					if (layerPrintInfoList != null)
					{
						if (irisVELVOVOFile != null)
						{
							irisVELVOVOFile.Dispose();
						}

						return layerPrintInfoList;
					}

					LogEvent(new LogEventArgs("VELVOVO", "ERROR:  There was an error reading the image.", EventLogEntryType.Error, 0, 0, true));
				}
				else
				{
					LogEvent(new LogEventArgs("VELVOVO", "ERROR:  The selected file is not an VELVOVO image file.", EventLogEntryType.Error, 0, 0, true));
				}
			}
			else
			{
				LogEvent(new LogEventArgs("VELVOVO", "ERROR:  The selected image file does not exist.", EventLogEntryType.Error, 0, 0, true));
			}

			// Reached on every error path; irisVELVOVOFile is still null when the file was missing
			// or had the wrong extension.
			if (irisVELVOVOFile != null)
			{
				irisVELVOVOFile.Dispose();
			}

            return null;
		}

		/// <summary>
		/// Wraps each layer in an image line source and opens it, keeping list indices aligned with
		/// layer indices. On the first open that fails, every source created so far, including the
		/// failed one, is disposed and null is returned. An empty layer list yields an empty list.
		/// </summary>
		private List<VELVOVOFileImageLineSource> GetImageLineSourceList(List<IrisVELVOVOFile3> layers)
		{
			List<VELVOVOFileImageLineSource> list = new List<VELVOVOFileImageLineSource>();
			for (int i = 0; i < layers.Count; i++)
			{
				list.Add(new VELVOVOFileImageLineSource(layers[i], false));
				// list[i] is the source just added, since one entry is appended per iteration.
				if (!list[i].Open())
				{
					LogEvent(new LogEventArgs("VELVOVO", "ERROR:  There was an error opening the image layers.", EventLogEntryType.Error, 0, 0, true));
					foreach (VELVOVOFileImageLineSource item in list)
					{
						item.Dispose();
					}

					return null;
				}
			}

			return list;
		}

		/// <summary>
		/// Chooses how a two-layer image prints from the two layers' color maps. A layer holding
		/// only white is merged with a layer holding no white into one pass list. Any other
		/// combination prints each layer separately. Returns null when the line sources cannot be
		/// opened or a merged list cannot be built.
		/// </summary>
		private List<SinglePrintInfo> Get2LayerSetup(List<IrisVELVOVOFile3> layers, string printFile)
		{
			List<SinglePrintInfo> list = new List<SinglePrintInfo>();
			List<VELVOVOFileImageLineSource> imageLineSourceList = GetImageLineSourceList(layers);
			if (imageLineSourceList == null || imageLineSourceList.Count < 2)
			{
				return null;
			}

			ColorMap colorMap = imageLineSourceList[0].GetColorMap();
			ColorMap colorMap2 = imageLineSourceList[1].GetColorMap();
			// Layer 1 is all white and layer 2 has no white: both sources are reversed and merged,
			// and layer 2 supplies the print settings.
			if (colorMap.NumberOfColors == 1 && colorMap.Colors[0] == "white" && !colorMap2.Colors.Contains("white"))
			{
				SourceMergingImageLineSource lineSource = new SourceMergingImageLineSource(new ReversedImageLineSource(imageLineSourceList[0]), new ReversedImageLineSource(imageLineSourceList[1]));
				List<SinglePrintInfo> layerPrintInfoList = GetLayerPrintInfoList(layers[1], lineSource, printFile, false);
				if (layerPrintInfoList == null)
				{
					return null;
				}

				// Only the first pass info is used; it is marked to print backwards and added once
				// per overprint, so Overprints = 3 yields three identical entries.
				SinglePrintInfo printInfo = layerPrintInfoList[0];
				printInfo.PrintBackwards = true;
				for (int i = 0; i < printInfo.Overprints; i++)
				{
					list.Add(printInfo);
				}
			}
			else if (!colorMap.Colors.Contains("white") && colorMap2.NumberOfColors == 1 && colorMap2.Colors[0] == "white")
			{
				// Mirror case, with layer 2 being the all-white one: the sources merge in forward
				// order and layer 1 supplies the settings, with its whole pass list kept.
				SourceMergingImageLineSource lineSource2 = new SourceMergingImageLineSource(imageLineSourceList[0], imageLineSourceList[1]);
				List<SinglePrintInfo> mergedPrintInfoList = GetLayerPrintInfoList(layers[0], lineSource2, printFile, false);
				if (mergedPrintInfoList == null)
				{
					return null;
				}

				list.AddRange(mergedPrintInfoList);
			}
			else
			{
				// Both layers are read before either result is checked. When either read fails,
				// the failure is logged and the returned list stays empty rather than null.
				List<SinglePrintInfo> layerPrintInfoList2 = GetLayerPrintInfoList(layers[0], printFile);
				List<SinglePrintInfo> layerPrintInfoList3 = GetLayerPrintInfoList(layers[1], printFile);
				if (layerPrintInfoList2 == null)
				{
					LogEvent(new LogEventArgs("VELVOVO", "ERROR:  There was an error reading the layer 1 of the image.", EventLogEntryType.Error, 0, 0, true));
				}
				else if (layerPrintInfoList3 == null)
				{
					LogEvent(new LogEventArgs("VELVOVO", "ERROR:  There was an error reading the layer 2 of the image.", EventLogEntryType.Error, 0, 0, true));
				}
				else
				{
					list.AddRange(layerPrintInfoList2);
					list.AddRange(layerPrintInfoList3);
				}
			}

            return list;
		}

		/// <summary>
		/// Replaces RowIndicesUsed with the distinct row indices of heads that carry at least one
		/// color present in the map. For example, heads on rows 0 and 1 where only row 1 has a
		/// mapped color give [1]. A row is added once even when several of its heads or colors
		/// match.
		/// </summary>
		private SinglePrintInfo CheckHeadRowsUsed(SinglePrintInfo printInfo, ColorMap colorMap)
		{
			printInfo.RowIndicesUsed = new List<int>();
			foreach (IrisZenlaVoPrinthead head in carriage.Heads)
			{
				foreach (string color in head.ColorList)
				{
					if (colorMap.Colors.Contains(color) && !printInfo.RowIndicesUsed.Contains(head.RowIndex))
					{
						printInfo.RowIndicesUsed.Add(head.RowIndex);
					}
				}
			}

			return printInfo;
		}

		/// <summary>
		/// On the first layer that fails to read, the loop stops and null is returned, so an error
		/// partway through never produces a partial list.
		/// </summary>
		private List<SinglePrintInfo> Get3PlusLayerSetup(List<IrisVELVOVOFile3> layers, string printFile)
		{
			List<SinglePrintInfo> printList = new List<SinglePrintInfo>();
			for (int i = 0; i < layers.Count; i++)
			{
				List<SinglePrintInfo> layerList = GetLayerPrintInfoList(layers[i], printFile);
				if (layerList == null)
				{
					// Layer numbers in the message are 1-based, so the first layer is reported as
					// layer 1.
					LogEvent(new LogEventArgs("VELVOVO", $"ERROR:  There was an error reading the layer {i + 1} of the image.", EventLogEntryType.Error, 0, 0, true));
					return null;
				}

				printList.AddRange(layerList);
			}

			return printList;
		}

		/// <summary>
		/// Opens an .ism multifile, reads its layers and builds the pass list either by layer count
		/// or through the test-print path. The multifile is disposed on every return. Null is
		/// returned after logging when the file is missing, has the wrong extension, fails to open
		/// or has unreadable layers.
		/// </summary>
		public List<SinglePrintInfo> GetMultiLayerPrintInfoList(string printFile)
		{
			List<IrisVELVOVOFile3> layers = null;
			List<SinglePrintInfo> printList = null;
			VELVOVOMultifile multifile = null;
			if (File.Exists(printFile))
			{
				if (Path.GetExtension(printFile).ToLower() == ".ism")
				{
					// printList is created before the open check, but only the successful branch
					// returns it; the failure paths all fall through to the null return at the
					// end.
					printList = new List<SinglePrintInfo>();
					multifile = new VELVOVOMultifile(printFile);
					// Open reports failure through IsOpen rather than by throwing, so the flag is
					// checked next.
					multifile.Open();
					if (!multifile.IsOpen)
					{
						LogEvent(new LogEventArgs("VELVOVO", "ERROR:  There was an error opening the image.", EventLogEntryType.Error, 0, 0, true));
					}
					else
					{
						try
						{
							// A bad layer version is logged with its own message and then also
							// reaches the generic "error reading the image layers" entry below,
							// because layers is null.
							layers = multifile.GetLayers<IrisVELVOVOFile3>();
						}
						catch (IrisVELVOVOFileBadVersionException ex)
						{
							layers = null;
							LogEvent(new LogEventArgs("VELVOVO", ex.Message, EventLogEntryType.Error, 0, 0, true));
						}

						if (layers == null)
						{
							LogEvent(new LogEventArgs("VELVOVO", "ERROR:  There was an error reading the image layers.", EventLogEntryType.Error, 0, 0, true));
						}
						else
						{
							// The multifile's own TestPrint flag, not the form's testPrinting
							// field, selects the test-print path.
							if (!multifile.TestPrint)
							{
								switch (layers.Count)
								{
								case 0:
									LogEvent(new LogEventArgs("VELVOVO", "ERROR:  The image contains no valid layers.", EventLogEntryType.Error, 0, 0, true));
									printList = null;
									break;
								case 1:
									// A single layer goes straight to the per-layer builder with
									// the flag false, the same value passed by the two-layer merge
									// paths.
									printList = GetLayerPrintInfoList(layers[0], printFile, false);
									break;
								case 2:
									printList = Get2LayerSetup(layers, printFile);
									break;
								default:
									printList = Get3PlusLayerSetup(layers, printFile);
									break;
								}
							}
							else
							{
								// Test-print passes get precomputed bounds that cover all copies.
								// Only the first pass performs the bounds check.
								printList = GetTestPrintMultiLayerPrintInfoList(layers, printFile);
								if (printList != null)
								{
									for (int i = 0; i < printList.Count; i++)
									{
										SinglePrintInfo printInfo = printList[i];
										if (i == 0)
										{
											printInfo.DoBoundsCheck = true;
										}

										printInfo.UsePrecalculatedBounds = true;
										// Copies count the extra copies beyond the first, so Width
										// 1000, HorizontalCopies 2 and gap 50 give 1000 * 3 + 50 *
										// 2 = 3100; height is derived the same way.
										printInfo.TestPrintWidth = multifile.Width * (printInfo.HorizontalCopies + 1) + printInfo.HorizontalCopyGap * printInfo.HorizontalCopies;
										printInfo.TestPrintHeight = multifile.Height * (printInfo.VerticalCopies + 1) + printInfo.VerticalCopyGap * printInfo.VerticalCopies;
										printInfo.GlobalXStart = printInfo.LeftEdge;
										printInfo.GlobalYStart = printInfo.TopEdge;
										// The modified printInfo is written back so the changes
										// are held in the list.
										printList[i] = printInfo;
									}
								}
							}

                            // The success branch disposes the multifile and returns here, so the
                            // shared dispose at the end only runs on failure paths.
                            if (multifile != null)
                            {
                                multifile.Dispose();
                            }

                            return printList;
						}
					}
				}
				else
				{
					LogEvent(new LogEventArgs("VELVOVO", "ERROR:  The selected file is not an VELVOVO image file.", EventLogEntryType.Error, 0, 0, true));
				}
			}
			else
			{
				LogEvent(new LogEventArgs("VELVOVO", "ERROR:  The selected image file does not exist.", EventLogEntryType.Error, 0, 0, true));
			}

			if (multifile != null)
			{
				multifile.Dispose();
			}

            return null;
		}

		/// <summary>
		/// Builds the passes for every layer in order, using the same per-layer builder as the
		/// normal path but with the flag true. Any failing layer discards the whole result and
		/// returns null.
		/// </summary>
		private List<SinglePrintInfo> GetTestPrintMultiLayerPrintInfoList(List<IrisVELVOVOFile3> layers, string printFile)
		{
			List<SinglePrintInfo> list = new List<SinglePrintInfo>();
			foreach (IrisVELVOVOFile3 layer in layers)
			{
				List<SinglePrintInfo> layerPrintInfoList = GetLayerPrintInfoList(layer, printFile, true);
				if (layerPrintInfoList == null)
				{
					LogEvent(new LogEventArgs("VELVOVO", "ERROR:  There was an error reading the image layers.", EventLogEntryType.Error, 0, 0, true));
					return null;
				}

				list.AddRange(layerPrintInfoList);
			}

			return list;
		}

		/// <summary>
		/// Resets the modal print dialog for a new job and sets its pass total. That total is
		/// printControl's expected pass count, plus NumberOfPasses - 1 when either lamp in the
		/// pass's bulb mode is on. For example, 8 expected passes with a 4-pass mode and a lamp on
		/// gives 11.
		/// </summary>
		private void SetModalProgressBar(SinglePrintInfo print)
		{
			int extraPasses = 0;
			modalPrintDialog.Clear();
			modalPrintDialog.FileName = print.ImageSource.FilePath;
			// The lamp check requires a bulb mode; with none, no extra passes are added.
			if (print.BulbMode != null && (print.BulbMode.LeftBulb.LampOn || print.BulbMode.RightBulb.LampOn))
			{
				extraPasses = print.PrintMode.NumberOfPasses - 1;
			}

			modalPrintDialog.MaxPasses = printControl.expectedPasses + extraPasses;
		}

        /// <summary>
        /// Loads waveform maps, print alignments, sequence mappings and print remappings in that
        /// order, firing the matching failure event and leaving the button enabled if any step
        /// fails. The Init methods report failure by returning true. Only after all loads succeed
        /// is the button disabled and StartPrint run.
        /// </summary>
        private void StartPrintButton_Click(object sender, EventArgs e)
        {
            if (configObject.InitWaveformMaps())
            {
                EventExtensions.Fire(WaveformMapsLoadFailureEvent, this);
                return;
            }

            if (configObject.InitPrintAlignments())
            {
                EventExtensions.Fire(PrintAlignmentsLoadFailureEvent, this);
                return;
            }

            carriage.maps = carriage.LoadSequences();
            if (carriage.maps == null)
            {
                EventExtensions.Fire(SequenceMappingsLoadFailureEvent, this);
                return;
            }

            try
            {
                // A remapping loader counts as failed if it throws, comes back null or holds no
                // entries; GetPrintRemappings relies on loader being set.
                loader = new RemappingLoader(IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.PrintRemappingsFile);
            }
            catch (Exception)
            {
                EventExtensions.Fire(PrintRemappingsLoadFailureEvent, this);
                return;
            }

            if (loader == null)
            {
                EventExtensions.Fire(PrintRemappingsLoadFailureEvent, this);
                return;
            }

            if (loader.remappingEntriesCount == 0)
            {
                EventExtensions.Fire(PrintRemappingsLoadFailureEvent, this);
                return;
            }

            // Clears any motion error from a previous job, since FinishPrint skips the homing
            // moves while this flag is set.
            printControl.printMotionErrorFlag = false;
            startPrint_Button.Enabled = false;
            StartPrint();
        }

        /// <summary>
        /// Every early exit clears printStarting and turns the start button back on. Exits that
        /// happen after the idle timers are stopped also restart them, except on a comm failure,
        /// where the MotionControllerAbsentEvent is left to handle recovery.
        /// </summary>
        private void StartPrint()
        {
            string printFile;
            double speedMetersPerSecond = 1.5;
            List<SinglePrintInfo> list = null;
            Process currentProcess = Process.GetCurrentProcess();
            // printStarting stays true until an early exit, a caught exception or FinishPrint
            // clears it.
            printStarting = true;
            LogEvent(new LogEventArgs("VELVOVO", "PRINT:  Entering StartPrint.", EventLogEntryType.Information, 0, 0, false));
            try
            {
                // GetFullPath throws on empty or malformed text, which ends the attempt before any
                // hardware is touched.
                printFile = Path.GetFullPath(GUITools.ControlGetText(this, imagePath_TextBox));
            }
            catch
            {
                LogEvent(new LogEventArgs("VELVOVO", "ERROR:  There was an error finding the specified file.", EventLogEntryType.Error, 0, 0, true));
                printStarting = false;
                GUITools.ControlSetEnabled(this, startPrint_Button, true);
                return;
            }

            LogEvent(new LogEventArgs("VELVOVO", $"PRINT:  {printFile}", EventLogEntryType.Information, 0, 0, false));
            if (!PrePrintChecks())
            {
                printStarting = false;
                GUITools.ControlSetEnabled(this, startPrint_Button, true);
                return;
            }

            string text = printFile;
            DeselectAllDataGridViewCells();
            // From here on, an early exit that is not a comm failure must call RestartIdleTimers
            // to undo this stop.
            StopIdleTimers();
            ReactivateTemps();
            // pauseRestJet is set for the duration of the job; the final catch and FinishPrint set
            // it back to false.
            pauseRestJet = true;
            leftBulb.UpdateBulbOnTimeout();
            rightBulb.UpdateBulbOnTimeout();
            try
            {
                // The carriage must reach home before the job is built. A comm failure hands
                // control to MotionControllerAbsentEvent without re-enabling the button, while a
                // motion failure is shown to the user and undone locally.
                motionControl.CarriageMoveHome();
            }
            catch (DMCCommException)
            {
                printStarting = false;
                EventExtensions.Fire(MotionControllerAbsentEvent, this);
                return;
            }
            catch (DMCMotionException ex)
            {
                LogEvent(new LogEventArgs("VELVOVO", $"ERROR:  Motion error when moving carriage:  {ex.Message}", EventLogEntryType.Error, 0, 0, false));
                MessageBox.Show($"There was an error moving the carriage.  {ex.Message}", "Carriage Motion Error!");
                printStarting = false;
                RestartIdleTimers();
                GUITools.ControlSetEnabled(this, startPrint_Button, true);
                return;
            }

            modalPrintDialog.FileName = text;
            try
            {
                motionControl.SetGantrySpeed(speedMetersPerSecond);
                motionControl.SetCarriageMotionParams(30.0, 282.0, 282.0);
            }
            catch (DMCCommException)
            {
                printStarting = false;
                EventExtensions.Fire(MotionControllerAbsentEvent, this);
                return;
            }

            // With the checkbox cleared, the orthogonality adjustment is forced to 0 rather than
            // left at a previous value.
            if (GUITools.CheckBoxGetChecked(this, enableGantryOrthagonality_CheckBox))
            {
                printControl.GantryOrthagonalityMicronAdjustment = configObject.MotionSettings.GantryOrthagonalityMeasurementMicrons;
            }
            else
            {
                printControl.GantryOrthagonalityMicronAdjustment = 0;
            }

            if (uniLampMode_ComboBox.Items.Count > 0 && GUITools.ComboBoxGetSelectedIndex(this, uniLampMode_ComboBox) >= 0)
            {
                _ = (BulbMode)(object)GUITools.ComboBoxGetSelectedItem(this, uniLampMode_ComboBox);
            }

            if (biLampMode_ComboBox.Items.Count > 0 && GUITools.ComboBoxGetSelectedIndex(this, biLampMode_ComboBox) >= 0)
            {
                _ = (BulbMode)(object)GUITools.ComboBoxGetSelectedItem(this, biLampMode_ComboBox);
            }

            // The extension picks the builder; any extension other than .velvovo or .ism leaves
            // list null and ends in the error below.
            if (Path.GetExtension(printFile).ToLower() == ".velvovo")
            {
                list = GetSingleLayerPrintInfoList(printFile);
            }

            if (Path.GetExtension(printFile).ToLower() == ".ism")
            {
                list = GetMultiLayerPrintInfoList(printFile);
            }

            if (list == null)
            {
                LogEvent(new LogEventArgs("VELVOVO", "ERROR:  There was a problem preparing the print job.  Check the file and try again.", EventLogEntryType.Error, 0, 0, true));
                printStarting = false;
                RestartIdleTimers();
                GUITools.ControlSetEnabled(this, startPrint_Button, true);
                return;
            }

            // Auto-fill and recirculation are turned on only once a valid pass list exists.
            AutoFillOnOff(true);
            RecirculationOnOff(true);
            try
            {
                // Priority is raised for the job and returned to Normal in FinishPrint.
                currentProcess.PriorityClass = ProcessPriorityClass.AboveNormal;
                Invoke((MethodInvoker)delegate
                {
                    gui_TabControl.SelectTab("tending_TabPage");
                });
                modalPrintDialog.Clear();
                carriage.CarriageController.BeepEnable(1.0);
                motionControl.BeepOnMoves = false;
                // printControl.StartPrint is called before the dialog is shown, because ShowDialog
                // blocks this call until the dialog closes.
                printControl.StartPrint(list);
                MethodInvoker value = delegate
                {
                    // Places the dialog 20 pixels below the bottom edge of the head data grid, in
                    // screen coordinates.
                    Point location = headData_DataGridView.PointToScreen(new Point(0, 0));
                    location.Y += headData_DataGridView.Height + 20;
                    modalPrintDialog.Location = location;
                    Enabled = false;
                    // The form is disabled while the modal dialog is up; FinishPrint re-enables it
                    // and hides the dialog.
                    modalPrintDialog.ShowDialog(this);
                };
                if (InvokeRequired)
                {
                    Invoke(value);
                }
                else
                {
                    value();
                }
            }
            catch (Exception ex2)
            {
                // Any failure while starting the job is logged, and the print flags and start
                // button are reset so another attempt can be made.
                LogEvent(new LogEventArgs("VELVOVO", $"ERROR:  {ex2.Message}", EventLogEntryType.Error, 0, 0, true));
                pauseRestJet = false;
                printStarting = false;
                GUITools.ControlSetEnabled(this, startPrint_Button, true);
            }
        }

        /// <summary>
        /// Stops the job only when one is running, so the handler does nothing when no print is
        /// active.
        /// </summary>
        private void StopPrint(object sender, EventArgs e)
        {
            if (printControl != null && printControl.Printing)
            {
                printControl.StopPrint();
            }
        }

        /// <summary>
        /// Runs the post-print cleanup in order: restore priority and idle state, power down the
        /// heads and lamps, return the UI to the print queue, then home the carriage unless a
        /// motion error occurred. After that it restores test-print settings and the button. A comm
        /// failure during homing fires MotionControllerAbsentEvent and returns at once, so the
        /// later steps do not run on that path.
        /// </summary>
        private void FinishPrint()
        {
            Process currentProcess = Process.GetCurrentProcess();
            currentProcess.PriorityClass = ProcessPriorityClass.Normal;
            printStarting = false;
            ReactivateTemps();
            RestartIdleTimers();
            if (carriage != null)
            {
                // Head voltage and UV power are cut whatever the lamp state. Shutters are set to
                // fan-on standby only for lamps that are still on.
                carriage.CarriageController.VoltageController.PowerOff();
                carriage.CarriageController.SetBothLampUVPower(0, 0, 0, 0);
                if (leftBulb.State == BulbState.On)
                {
                    carriage.CarriageController.LeftShutter.SetShutterMode(ShutterMode.FanOn | ShutterMode.LampStandbyEnable, 0u, 100u);
                }

                if (rightBulb.State == BulbState.On)
                {
                    carriage.CarriageController.RightShutter.SetShutterMode(ShutterMode.FanOn | ShutterMode.LampStandbyEnable, 0u, 100u);
                }
            }

            // UI changes go through the form's thread; this re-enables the form that StartPrint
            // disabled and hides the modal dialog.
            MethodInvoker value = delegate
            {
                Enabled = true;
                modalPrintDialog.Hide();
                gui_TabControl.SelectTab("printQueue_TabPage");
            };
            if (InvokeRequired)
            {
                Invoke(value);
            }
            else
            {
                value();
            }

            // After a motion error the carriage is not moved; with a bad encoder the move home is
            // skipped and logged instead.
            if (!printControl.printMotionErrorFlag)
            {
                try
                {
                    if (motionControl.CarriageEncoderIsOkay())
                    {
                        motionControl.WaitForPrintPassComplete();
                        motionControl.CarriageMoveAbsolute(configObject.MotionSettings.CarriageHomePositionInches);
                    }
                    else
                    {
                        printControl.LogMotionError("ERROR:  Motion controller threw an exception when moving home after the print.");
                    }
                }
                catch (DMCCommException)
                {
                    EventExtensions.Fire(MotionControllerAbsentEvent, this);
                    return;
                }
                catch (DMCMotionException ex2)
                {
                    printControl.LogMotionError("ERROR:  Motion controller threw an exception when moving home after the print.  Exception:  " + ex2.Message);
                }
            }

            // testPrinting is cleared before restoring, so a later normal print does not restore
            // again.
            if (testPrinting)
            {
                testPrinting = false;
                RestorePostTestSettings();
            }

            if (motionControl != null)
            {
                // Beeping on moves, turned off in StartPrint, is turned back on before waiting for
                // the home move to finish.
                motionControl.BeepOnMoves = true;
                if (!printControl.printMotionErrorFlag)
                {
                    try
                    {
                        motionControl.WaitForCarriageMotionComplete();
                    }
                    catch (DMCCommException)
                    {
                        EventExtensions.Fire(MotionControllerAbsentEvent, this);
                        return;
                    }
                    catch (DMCMotionException)
                    {
                        printControl.LogMotionError("ERROR:  Motion controller threw an exception when moving home after the print.");
                    }
                }
            }

            pauseRestJet = false;
            // An ink-out condition seen during the print is reported here if no warning has been
            // raised yet.
            if (inkIsOut && !inkOutWarningRaised)
            {
                RaiseInkOutWarning();
            }

            tendingManager.ResetHeaterBoard = true;
            GUITools.ControlSetEnabled(this, startPrint_Button, true);
        }

        /// <summary>
        /// Puts back the image path, media edges, copy counts, gaps and combo selections saved by
        /// TestPrint. If SelectedImageChanged returns true, nothing past the path is restored. If
        /// it throws, the path is cleared and the numeric settings are still restored.
        /// </summary>
        private void RestorePostTestSettings()
        {
            GUITools.ControlSetText(this, imagePath_TextBox, printTempFileName);
            try
            {
                if (SelectedImageChanged(printTempFileName))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                LogEvent(new LogEventArgs("VELVOVO", ex.Message, EventLogEntryType.Error, 0, 0, true));
                GUITools.ControlSetText(this, imagePath_TextBox, "");
            }

            // Values were saved in English units by TestPrint and are written back in the same
            // units.
            leftMediaEdge_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.English, printTempX);
            topMediaEdge_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.English, printTempY);
            horizontalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.English, printTempXCopyGap);
            verticalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.English, printTempYCopyGap);
            horizontalCopies_NumericUpDown.Value = printTempHCopies;
            verticalCopies_NumericUpDown.Value = printTempVCopies;
            // The quality combo is rebuilt from the saved items before its saved index is applied,
            // so the index refers to the same list.
            MethodInvoker value = delegate
            {
                printQuality_ComboBox.Items.Clear();
                for (int i = 0; i < printTempQualityList.Count; i++)
                {
                    printQuality_ComboBox.Items.Add(printTempQualityList[i]);
                }

                printQuality_ComboBox.SelectedIndex = printTempQualitySelection;
                printDirection_ComboBox.SelectedIndex = printTempDirectionSelection;
            };
            if (InvokeRequired)
            {
                Invoke(value);
                return;
            }

            value();
        }

        /// <summary>
        /// Timer handler that shuts the vacuum blower off after the post-print idle period.
        /// </summary>
        private void postPrintTimeout_Tick(object sender, EventArgs e)
        {
            turnOffVacuumBlower();
        }

        private void turnOffVacuumBlower()
        {
            try
            {
                // This read only checks that the IO link is responding; a throw fires MotionIOModuleAbsentEvent and skips
                // the shutdown.
                _ = motionIO.VacuumIsEnabled;
            }
            catch
            {
                EventExtensions.Fire(MotionIOModuleAbsentEvent, this);
                return;
            }

            // Disables the table vacuum and then re-enables footswitch control; a null reply from
            // either command fires MotionIOModuleAbsentEvent.
            if (motionIO.VacuumIsEnabled)
            {
                LogEvent(new LogEventArgs("VELVOVO", $"INFO:  Printer has been idle for {postPrintTimeoutFrequency.Minutes} minutes.  Turning off vacuum blower.", EventLogEntryType.Information, 0, 0, true));
                if (motionIO.TableVacuumEnable(false, false) == null)
                {
                    EventExtensions.Fire(MotionIOModuleAbsentEvent, this);
                }
				else
				{
					// The footswitch command is sent 100 ms after the vacuum is disabled.
					System.Threading.Thread.Sleep(100);

					if (motionIO.VacuumFootswitchEnable(true) == null)
					{
						EventExtensions.Fire(MotionIOModuleAbsentEvent, this);
					}
				}
			}
        }

        /// <summary>
        /// Saves the current layout into the printTemp fields, sets one copy with zero gaps, loads
        /// the given image and sets testPrinting so that FinishPrint restores the saved layout.
        /// result is never changed, so each path returns false. A missing file skips all of this
        /// and only switches tabs.
        /// </summary>
        public bool TestPrint(string path)
        {
            bool result = false;
            if (File.Exists(path))
            {
                // Settings are captured before any control is changed; RestorePostTestSettings
                // writes back exactly these fields.
                printTempFileName = GUITools.ControlGetText(this, imagePath_TextBox);
                printTempX = leftMediaEdge_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.English);
                printTempY = topMediaEdge_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.English);
                printTempHCopies = (int)horizontalCopies_NumericUpDown.Value;
                printTempVCopies = (int)verticalCopies_NumericUpDown.Value;
                printTempXCopyGap = horizontalCopyGap_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.English);
                printTempYCopyGap = verticalCopyGap_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.English);
                // The test print runs as one copy with no gaps.
                horizontalCopies_NumericUpDown.Value = 1m;
                verticalCopies_NumericUpDown.Value = 1m;
                horizontalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.English, 0.0);
                verticalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.English, 0.0);
                printTempQualitySelection = printQuality_ComboBox.SelectedIndex;
                // The quality items are copied into a new list because SelectedImageChanged may
                // repopulate the combo box.
                printTempQualityList = new List<object>();
                for (int i = 0; i < printQuality_ComboBox.Items.Count; i++)
                {
                    printTempQualityList.Add(printQuality_ComboBox.Items[i]);
                }

                printTempDirectionSelection = printDirection_ComboBox.SelectedIndex;
                GUITools.ControlSetText(this, imagePath_TextBox, path);
                try
                {
                    // If loading the test image fails, testPrinting stays false, so FinishPrint
                    // will not restore the saved settings.
                    if (SelectedImageChanged(path))
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    LogEvent(new LogEventArgs("VELVOVO", ex.Message, EventLogEntryType.Error, 0, 0, true));
                    GUITools.ControlSetText(this, imagePath_TextBox, "");
                    return false;
                }

                testPrinting = true;
            }

            // Runs on every path that reaches here, including a missing file, and switches to the
            // print queue tab on the form's thread.
            Invoke((MethodInvoker)delegate
            {
                gui_TabControl.SelectTab("printQueue_TabPage");
            });
            return result;
        }
	}
}
