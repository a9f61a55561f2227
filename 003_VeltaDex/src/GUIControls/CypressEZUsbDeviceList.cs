/*
 * A WinForms user control that lists USB devices found by UsbFpgaCore and acts on the one
 * selected. For each device it shows the index, vendor ID, product ID, type name, EEPROM ID and
 * revision in a list view. The user can rewrite the selected device's EEPROM ID or load an FPGA
 * .bin file onto it. The refresh handler runs both on the Load event and on button click, opening
 * and closing each device index in turn. The write and load handlers read the device index from
 * the selected row's first column and open a new UsbFpgaCore for each action, so they act on
 * whatever device holds that index now.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Text;

using VeltaDex.USB;

namespace VeltaDex.GUIControls
{
	/// <summary>
	/// A control that scans and lists all Cypress-based devices
	/// </summary>
	public class CypressEZUsbDeviceList : System.Windows.Forms.UserControl
	{
		#region private fields
		/// <summary>
		/// A type name is shown only when the vendor ID equals this value; any other vendor gives
		/// "UNKNOWN" whatever the product ID.
		/// </summary>
		private const int VENDOR_ID = 0xfbb;// this is the current vendor ID 0xfbb
        // Define eeprom addresses and value lengths here
        private const ushort EEPROM_ID_ADDRESS  = 0x0020;
        private const ushort EEPROM_ID_LENGTH   = 0x0010;
        /// <summary>
        /// Maps product ID to type name; filled once from the constructor and only read afterwards.
        /// </summary>
        private Dictionary<int, string> types;
		#endregion private fields

		#region constructor
		public CypressEZUsbDeviceList()
		{
            // This wires Load to the refresh handler, which reads types; Load is raised only after
            // construction, by which time InitTypes below has filled the table.
            InitializeComponent();
            
            //Initialize device type(s) here!
            InitTypes();		
		}
		#endregion constructor
		
		#region methods
		private void InitTypes()
		{
            // Add throws ArgumentException on a repeated key, so each product ID may appear once.
            types = new Dictionary<int, string>(16);
            types.Add(0x3210, "VelvovoMHexU");
            types.Add(0x3211, "VelvovoMHex");
            types.Add(0x3212, "IrisCarriageU");
            types.Add(0x3213, "IrisCarriage");
            types.Add(0x3214, "FpgaTesterU");
            types.Add(0x3215, "FpgaTester");
            types.Add(0x3216, "XaarPrintheadU");
            types.Add(0x3217, "XaarPrinthead");
            types.Add(0x3218, "MilanoCarrigeU");
            types.Add(0x3219, "MilanoCarrige");
            types.Add(0x3220, "ZenlaVoCarrigeU");
            types.Add(0x3221, "ZenlaVoCarrige");
            types.Add(0x3222, "FpgaTesterU_Spartan3A");
            types.Add(0x3223, "FpgaTester_Spartan3A");
            types.Add(0x3224, "ZenlaVoCarrigeU_Spartan3A");
            types.Add(0x3225, "ZenlaVoCarrige_Spartan3A");
		}		
		#endregion methods
        #region events

        private void refreshDevicesButton_Click(object sender, EventArgs e)
        {
            // Clearing first keeps repeated refreshes from piling up duplicate rows.
            idListview.Items.Clear();
            UsbFpgaCore usb = new UsbFpgaCore();

            int count = usb.GetDeviceCount();
            for (int i = 0; i < count; i++)
            {
                int vid, pid;
                string eepromID, name, rev;
                // A device that fails to open still gets a row, with vid and pid of -1 (shown as
                // 0xffffffff) and empty text fields.
                if (usb.Open(i))
                {
                    vid = (int)usb.GetVendorID();
                    pid = (int)usb.GetProductID();
                    name = GetTypeByVidPid(vid, pid);
                    // The EEPROM ID is read only for recognised types; other devices show an empty
                    // cell.
                    if (name != "UNKNOWN")
                        eepromID = usb.GetEepromID();
                    else
                        eepromID = "";
                    rev = usb.GetRevision();
                    usb.Close();
                }
                else
                {
                    vid = pid = -1;
                    eepromID = rev = name = "";
                }
                // Cell order must match the column headers: index, vendor, product, type, EEPROM
                // ID, revision; the other handlers read cell 0 and write cell 4.
                idListview.Items.Add(new ListViewItem(new string[]{i.ToString(),
														string.Format("0x{0:x}", vid),
														string.Format("0x{0:x}", pid),
														name,
														eepromID,
                                                        rev}));
            }
        }

        private string GetTypeByVidPid(int vendorid, int productid)
        {
            string _Result = "UNKNOWN";
            // TryGetValue sets _Result to null on a miss, hence the reset. Example: vendor 0xfbb
            // with product 0x3213 gives "IrisCarriage"; product 0x3226 or any other vendor gives
            // "UNKNOWN".
            if (vendorid != VENDOR_ID || !types.TryGetValue(productid, out _Result))
            {
                _Result = "UNKNOWN";
            }
            return _Result;
        }

        private void changeEepromidButton_Click(object sender, EventArgs e)
        {
            if (idListview.SelectedIndices.Count == 0)
            {
                MessageBox.Show("Please select a device!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (nameTextbox.Text.Length == 0)
            {
                MessageBox.Show("Please type in the new eeprom id!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Cell 0 holds the loop index i written during refresh.
            int index = Convert.ToInt32(idListview.Items[idListview.SelectedIndices[0]].SubItems[0].Text);

            //now write a new eeprom id
            UsbFpgaCore usb = new UsbFpgaCore();
            if (usb.Open(index))
            {
                byte[] eepromID = new byte[0x10];
                // ASCII encoding turns each non-ASCII character into '?', one byte per character.
                byte[] buff = Encoding.ASCII.GetBytes(nameTextbox.Text);

                int len = buff.Length;
                // Example: "ABC" fills 3 bytes and leaves 13 zero bytes; a 20-character text keeps
                // only its first 16 bytes.
                if (len > 0x10)
                    len = 0x10;

                Array.Copy(buff, eepromID, len);

                bool isok = usb.WriteEeprom(eepromID, EEPROM_ID_LENGTH, EEPROM_ID_ADDRESS);
                // On success only the EEPROM ID cell is updated in place; the list is not
                // rescanned.
                if (!isok)
                    MessageBox.Show("Failed to write new id to EEPROM!", "Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    idListview.Items[idListview.SelectedIndices[0]].SubItems[4].Text = nameTextbox.Text;

                // Closing after the write frees the device for the next open, including a later
                // refresh.
                usb.Close();
            }
            else
            {
                MessageBox.Show("Oops, failed to open device by index " + index, "Error",MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void fpgaLoadButton_Click(object sender, EventArgs e)
        {
            if (idListview.SelectedIndices.Count == 0)
            {
                MessageBox.Show("Please select a device!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
         
            if (fpgaPathTextbox.Text.Length == 0)
            {
                MessageBox.Show("Please select the fpga file!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            int index = Convert.ToInt32(idListview.Items[idListview.SelectedIndices[0]].SubItems[0].Text);

            //now load fpga
            UsbFpgaCore usb = new UsbFpgaCore();
            if (usb.Open(index))
            {
                // The path is passed as typed, so it may also be entered by hand without the
                // browse button.
                if (!usb.LoadFPGA(fpgaPathTextbox.Text))
                    MessageBox.Show("failed to load - " + fpgaPathTextbox.Text, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show(fpgaPathTextbox.Text + " loaded successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                usb.Close();
            }
            else
            {
                MessageBox.Show("Oops, failed to open device by index " + index, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void browseFpgaFileButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Title = "Select a fpga file ...";
            fileDialog.Filter = "Fpga File(*.bin)|*.bin";
            // On cancel the previous path stays in the text box.
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                fpgaPathTextbox.Text = fileDialog.FileName;
            }
        }
        #endregion events

        #region component designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private System.Windows.Forms.Button refreshDevicesButton;
        private System.Windows.Forms.ListView idListview;
        private System.Windows.Forms.ColumnHeader deviceIDColumn;
        private System.Windows.Forms.ColumnHeader ProductIDColumn;
        private System.Windows.Forms.TextBox nameTextbox;
        private System.Windows.Forms.Button changeEepromIDButton;
        private System.Windows.Forms.Button fpgaLoadButton;
        private System.Windows.Forms.TextBox fpgaPathTextbox;
        private System.Windows.Forms.ColumnHeader vendorIDColumn;
        private System.Windows.Forms.ColumnHeader typeColumn;
        private System.Windows.Forms.ColumnHeader idColumn;
        private System.Windows.Forms.Button browseFpgaFileButton;
        private System.Windows.Forms.ColumnHeader revisionColumn;

		/// <summary>
		/// Along with the layout, this routine wires each button's Click and the control's Load
		/// event to the handlers above.
		/// </summary>
		private void InitializeComponent()
		{
            this.refreshDevicesButton = new System.Windows.Forms.Button();
            this.idListview = new System.Windows.Forms.ListView();
            this.deviceIDColumn = new System.Windows.Forms.ColumnHeader();
            this.vendorIDColumn = new System.Windows.Forms.ColumnHeader();
            this.ProductIDColumn = new System.Windows.Forms.ColumnHeader();
            this.typeColumn = new System.Windows.Forms.ColumnHeader();
            this.idColumn = new System.Windows.Forms.ColumnHeader();
            this.nameTextbox = new System.Windows.Forms.TextBox();
            this.changeEepromIDButton = new System.Windows.Forms.Button();
            this.fpgaLoadButton = new System.Windows.Forms.Button();
            this.fpgaPathTextbox = new System.Windows.Forms.TextBox();
            this.browseFpgaFileButton = new System.Windows.Forms.Button();
            this.revisionColumn = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // refreshDevicesButton
            // 
            this.refreshDevicesButton.Location = new System.Drawing.Point( 3, 274 );
            this.refreshDevicesButton.Name = "refreshDevicesButton";
            this.refreshDevicesButton.Size = new System.Drawing.Size( 109, 52 );
            this.refreshDevicesButton.TabIndex = 0;
            this.refreshDevicesButton.Text = "Refresh Devices";
            this.refreshDevicesButton.UseVisualStyleBackColor = true;
            this.refreshDevicesButton.Click += new System.EventHandler( this.refreshDevicesButton_Click );
            // 
            // idListview
            // 
            this.idListview.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.deviceIDColumn,
            this.vendorIDColumn,
            this.ProductIDColumn,
            this.typeColumn,
            this.idColumn,
            this.revisionColumn} );
            this.idListview.FullRowSelect = true;
            this.idListview.HideSelection = false;
            this.idListview.Location = new System.Drawing.Point( 3, 3 );
            this.idListview.MultiSelect = false;
            this.idListview.Name = "idListview";
            this.idListview.Size = new System.Drawing.Size( 568, 252 );
            this.idListview.TabIndex = 1;
            this.idListview.UseCompatibleStateImageBehavior = false;
            this.idListview.View = System.Windows.Forms.View.Details;
            // 
            // deviceIDColumn
            // 
            this.deviceIDColumn.Text = "Device Index";
            this.deviceIDColumn.Width = 80;
            // 
            // vendorIDColumn
            // 
            this.vendorIDColumn.Text = "Vendor ID";
            this.vendorIDColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.vendorIDColumn.Width = 80;
            // 
            // ProductIDColumn
            // 
            this.ProductIDColumn.Text = "Product ID";
            this.ProductIDColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.ProductIDColumn.Width = 80;
            // 
            // typeColumn
            // 
            this.typeColumn.Text = "Type";
            this.typeColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.typeColumn.Width = 126;
            // 
            // idColumn
            // 
            this.idColumn.Text = "Eeprom ID";
            this.idColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.idColumn.Width = 133;
            // 
            // nameTextbox
            // 
            this.nameTextbox.Location = new System.Drawing.Point( 277, 276 );
            this.nameTextbox.Name = "nameTextbox";
            this.nameTextbox.Size = new System.Drawing.Size( 100, 20 );
            this.nameTextbox.TabIndex = 2;
            // 
            // changeEepromIDButton
            // 
            this.changeEepromIDButton.Location = new System.Drawing.Point( 149, 274 );
            this.changeEepromIDButton.Name = "changeEepromIDButton";
            this.changeEepromIDButton.Size = new System.Drawing.Size( 109, 23 );
            this.changeEepromIDButton.TabIndex = 3;
            this.changeEepromIDButton.Text = "Change Eeprom ID";
            this.changeEepromIDButton.UseVisualStyleBackColor = true;
            this.changeEepromIDButton.Click += new System.EventHandler( this.changeEepromidButton_Click );
            // 
            // fpgaLoadButton
            // 
            this.fpgaLoadButton.Location = new System.Drawing.Point( 149, 303 );
            this.fpgaLoadButton.Name = "fpgaLoadButton";
            this.fpgaLoadButton.Size = new System.Drawing.Size( 109, 23 );
            this.fpgaLoadButton.TabIndex = 4;
            this.fpgaLoadButton.Text = "Load FPGA Code";
            this.fpgaLoadButton.UseVisualStyleBackColor = true;
            this.fpgaLoadButton.Click += new System.EventHandler( this.fpgaLoadButton_Click );
            // 
            // fpgaPathTextbox
            // 
            this.fpgaPathTextbox.Location = new System.Drawing.Point( 277, 305 );
            this.fpgaPathTextbox.Name = "fpgaPathTextbox";
            this.fpgaPathTextbox.Size = new System.Drawing.Size( 258, 20 );
            this.fpgaPathTextbox.TabIndex = 5;
            // 
            // browseFpgaFileButton
            // 
            this.browseFpgaFileButton.Location = new System.Drawing.Point( 538, 302 );
            this.browseFpgaFileButton.Name = "browseFpgaFileButton";
            this.browseFpgaFileButton.Size = new System.Drawing.Size( 33, 23 );
            this.browseFpgaFileButton.TabIndex = 6;
            this.browseFpgaFileButton.Text = "...";
            this.browseFpgaFileButton.UseVisualStyleBackColor = true;
            this.browseFpgaFileButton.Click += new System.EventHandler( this.browseFpgaFileButton_Click );
            // 
            // revisionColumn
            // 
            this.revisionColumn.Text = "Revision";
            // 
            // CypressEZUsbDeviceList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.browseFpgaFileButton );
            this.Controls.Add( this.fpgaPathTextbox );
            this.Controls.Add( this.fpgaLoadButton );
            this.Controls.Add( this.changeEepromIDButton );
            this.Controls.Add( this.nameTextbox );
            this.Controls.Add( this.idListview );
            this.Controls.Add( this.refreshDevicesButton );
            this.Name = "CypressEZUsbDeviceList";
            this.Size = new System.Drawing.Size( 575, 328 );
            this.Load += new System.EventHandler( this.refreshDevicesButton_Click );
            this.ResumeLayout( false );
            this.PerformLayout();

		}
        #endregion
    }//end of class
}//end of namespace
