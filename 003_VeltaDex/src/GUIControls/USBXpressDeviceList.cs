/*
 * A user control that lists USBXpress devices and lets the user connect to one, switch it between
 * application and bootloader mode, flash a hex firmware file and set its random ID. The device
 * field holds the connected device. Selecting a row clears it and disables the action buttons.
 * Connect looks the device up by the serial in the row's first column and enables the buttons that
 * fit its mode. The mode, firmware and random ID handlers all call that field, so they expect
 * Connect to have succeeded first.
 */
using System;
using System.IO;
using System.Windows.Forms;
using VeltaDex.USB;

namespace VeltaDex.GUIControls {
	public partial class USBXpressDeviceList : UserControl {

		private MUSBExpressDevice device = null;
		/// <summary>
		/// When set, the Bootloader Mode button only shows a message instead of switching the
		/// connected device.
		/// </summary>
		private bool deviceInBootloaderModePresent = false;

		public USBXpressDeviceList() {
			InitializeComponent();
		}

		/// <summary>
		/// Hides every action control and the random ID label, leaving only the device list and the
		/// Refresh button visible.
		/// </summary>
		public void DisableControl() {
			this.connectButton.Visible = false;
			this.jumpToBootloaderButton.Visible = false;
			this.resetDeviceButton.Visible = false;
			this.setRandomIDButton.Visible = false;
			this.updateFirmewareButton.Visible = false;
			this.firmwareTextbox.Visible = false;
			this.updateProgressbar.Visible = false;
			this.browseFirmwareButton.Visible = false;
			this.randomIDTextbox.Visible = false;
			this.label1.Visible = false;
		}

		private void OnLoad(object sender, EventArgs e) {
			RefreshDeviceList();
		}

		private void refreshListButton_Click(object sender, EventArgs e) {
			RefreshDeviceList();
		}

		private void jumpToBootloaderButton_Click(object sender, EventArgs e) {
			if (this.deviceInBootloaderModePresent) {
				MessageBox.Show("Only one device can be in bootloader mode at one time!");
				return;
			}
			device.JumpToBootloader();
			device = null;
			// Blocks the UI thread for 2.5 seconds before re-listing devices after the mode
			// switch.
			System.Threading.Thread.Sleep(2500);
			RefreshDeviceList();
		}

		private void resetDeviceButton_Click(object sender, EventArgs e) {
			device.Reset();
			device = null;
			System.Threading.Thread.Sleep(2500);
			RefreshDeviceList();
		}

		private void UpdateProgress(int percent) {
			if (updateProgressbar.InvokeRequired) {
				// Progress callbacks may arrive off the UI thread, so Invoke re-runs this method
				// on the control's thread; the value must also lie within the bar's
				// Minimum..Maximum range.
				updateProgressbar.Invoke(new MethodInvoker(delegate() { UpdateProgress(percent); }));
				return;
			}
			updateProgressbar.Value = percent;
		}

		private void updateFirmewareButton_Click(object sender, EventArgs e) {
			if (firmwareTextbox.Text.Trim().Length > 0) {
				updateProgressbar.Value = 0;
				updateProgressbar.Visible = true;
				string targetRandomId = null;
				// The length test uses the untrimmed text: an empty box passes null, while a box
				// of spaces passes an empty string.
				if (this.randomIDTextbox.Text.Length > 0) {
					targetRandomId = this.randomIDTextbox.Text.Trim();
				}
				// Runs the whole update synchronously on the UI thread; progress reaches the bar
				// through UpdateProgress.
				if (device.UpdateFirmware(firmwareTextbox.Text, new DownloadProgressDelegate(this.UpdateProgress), targetRandomId)) {
					MessageBox.Show("Successfully updated firmware for the selected device!\r\nPress Reset Device Button to restart the device.", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
				} else {
					MessageBox.Show("Fail to update firmware for the selected device!\r\n", "Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				updateProgressbar.Visible = false;
			}
		}

		private void browseFirmwareButton_Click(object sender, EventArgs e) {
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Title = "Select a hex file ...";
			dialog.Filter = "Hex File(*.hex)|*.hex";
			if (dialog.ShowDialog() == DialogResult.OK) {
				firmwareTextbox.Text = dialog.FileName;
			}
		}

		private void selectedDevice_Changed(object sender, EventArgs e) {
			device = null;
			if (deviceListview.SelectedIndices.Count > 0) {
				connectButton.Enabled = true;
			} else {
				connectButton.Enabled = false;
			}
			resetDeviceButton.Enabled = false;
			updateFirmewareButton.Enabled = false;
			jumpToBootloaderButton.Enabled = false;
			setRandomIDButton.Enabled = false;
			randomIDTextbox.Text = "";
		}

		private void connectButton_Click(object sender, EventArgs e) {
			device = null;
			if (deviceListview.SelectedIndices.Count > 0) {
				int index = deviceListview.SelectedIndices[0];
				connectButton.Enabled = false;
				string serial = deviceListview.Items[index].Text;
				device = MUSBExpressDevice.GetDevice(serial);
				if (device != null) {
					// A serial ending in '~' enables firmware update and the Application Mode
					// button; any other serial enables the bootloader jump and setting the random
					// ID.
					if (serial.EndsWith("~")) {
						resetDeviceButton.Enabled = true;
						updateFirmewareButton.Enabled = true;
						jumpToBootloaderButton.Enabled = false;
						setRandomIDButton.Enabled = false;
					}
					else {
						resetDeviceButton.Enabled = false;
						updateFirmewareButton.Enabled = false;
						jumpToBootloaderButton.Enabled = true;
						setRandomIDButton.Enabled = true;
					}
					// Writes into subitems 1 to 3, so each list item must already carry three
					// version subitems.
					this.deviceListview.Items[index].SubItems[1].Text = device.GetBootloaderFWVersion();
					this.deviceListview.Items[index].SubItems[2].Text = device.GetRevision();
					this.deviceListview.Items[index].SubItems[3].Text = device.GetLibFWVersion();
					this.randomIDTextbox.Text = device.GetRandomID();
				} else {
					MessageBox.Show("Failed to connect to device '" + serial + "' !!!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		private void setRandomIDButton_Click(object sender, EventArgs e) {
			if (this.randomIDTextbox.Text.Length > 0) {
				if (device.SetRandomID(this.randomIDTextbox.Text)) {
					MessageBox.Show("The selected device's random id has been set successfully!\r\n", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
					RefreshDeviceList();
				}
				else {
					MessageBox.Show("Oops, failed to set the random id for the selected device!", "Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		
	}
}
