using System;
using System.Windows.Forms;
using VeltaDex.USB;

namespace VeltaDex.GUIControls {
	public partial class USBXpressDeviceList {

		/// <summary>
		/// Lists the serial of every USBXpress device on the bus, with empty version columns that
		/// Connect fills in. Notes whether any device is in bootloader mode (serial ending in '~'),
		/// since only one may be at a time.
		/// </summary>
		private void RefreshDeviceList() {
			device = null;
			deviceInBootloaderModePresent = false;
			deviceListview.BeginUpdate();
			deviceListview.Items.Clear();
			foreach (string serial in MUSBExpressDevice.GetDeviceSerials()) {
				if (serial.EndsWith("~")) {
					deviceInBootloaderModePresent = true;
				}
				deviceListview.Items.Add(new ListViewItem(new string[] { serial, "", "", "" }));
			}
			deviceListview.EndUpdate();
			selectedDevice_Changed(this, EventArgs.Empty);
		}
	}
}
