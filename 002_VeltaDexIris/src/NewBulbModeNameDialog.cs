/*
 * Asks the user for a new bulb mode name and returns it through ModeName once Done accepts it.
 * Done stays disabled until the text box holds text. On Done, the name is compared, ignoring case,
 * against the modes loaded from the file given to the constructor, and a match shows a tooltip and
 * keeps the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaDex.Iris {
    public partial class NewBulbModeNameDialog : Form {
        /// <summary>
        /// Holds the accepted name and stays empty until Done succeeds, so ModeName reads an empty
        /// string after Cancel.
        /// </summary>
        string modeName;
        string bulbFile;

        public NewBulbModeNameDialog(string bulbModeFile) {
            InitializeComponent();
            modeName = "";
            bulbFile = bulbModeFile;
        }

        private void cancel_Button_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
            this.Hide();
        }

        private void done_Button_Click(object sender, EventArgs e) {
            MethodInvoker handleClick = ()=>{
                // If the file is absent, or loads as null or as an empty list, no duplicate check
                // is made and any non-empty name is accepted.
                if(System.IO.File.Exists(bulbFile)) {
                    //check to see if the entered mode name already exists...
                    List<BulbMode> bulbModes = BulbMode.LoadBulbModes(bulbFile);
                    if(bulbModes != null && bulbModes.Count > 0) {
                        if(bulbModes.Exists(
                            delegate(BulbMode b){
                                // Compares lowercased copies, so "Flash" is rejected when "FLASH"
                                // already exists.
                                if(b.Name.ToLower() == modeName_TextBox.Text.ToLower()) {
                                    return true;
                                }
                                else {
                                    return false;
                                }
                            })) {
                            modeNameExists_ToolTip.Show("A bulb mode with that name already exists.", this.modeName_TextBox, 4000);
                            // Returning here leaves DialogResult unset, so the modal dialog stays
                            // open for another name.
                            return;
                        }
                    }
                }
                modeName = modeName_TextBox.Text;
                DialogResult = DialogResult.OK;
            };
            if(this.InvokeRequired) {
                this.Invoke(handleClick);
            }
            else {
                handleClick();
            }
        }

        private void modeName_TextBox_KeyPress(object sender, KeyPressEventArgs e) {
            MethodInvoker handleKeyPress = delegate(){
                if(modeName_TextBox.Text.Length > 0) {
                    done_Button.Enabled = true;
                }
                else {
                    done_Button.Enabled = false;
                }
            };
            // Posted, so the check runs after the key has changed the text.
            this.BeginInvoke(handleKeyPress);
        }

        public string ModeName {
            get { return modeName; }
        }

        private void NewBulbModeNameDialog_Load(object sender, EventArgs e) {
            Icon = global::VeltaDex.Iris.Properties.Resources.T660_Icon_32x32_3;
        }
    }
}
