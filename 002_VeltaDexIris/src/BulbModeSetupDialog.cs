namespace VeltaDex.Iris
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using System.Drawing;
    using System.Windows.Forms;

    using VeltaDex.GUIControls;
    using VeltaDex.Iris.Properties;

    /// <summary>
    /// Form for customizing the bulb modes.
    /// </summary>
    public partial class BulbModeSetupDialog : Form
    {
        /// <summary>
        /// Filename of the file containing the bulb mode data.
        /// </summary>
        private string bulbModeFile;

        /// <summary>
        /// Create and initialize the modal dialog for customizing the bulb modes.
        /// </summary>
        /// <param name="bulbModeFile">The name of the file containing the list of bulb modes.</param>
        public BulbModeSetupDialog(string bulbModeFile)
        {
            // Initialize the components
            this.InitializeComponent();

            // The path is stored before ReloadModeList, which reads it. If the file does not
            // exist, the list starts empty.
            this.bulbModeFile = bulbModeFile;

            // Load the list of bulb modes from the bulb modes file
            this.ReloadModeList();

            // Reset the form components
            this.ResetForm();
        }

        /// <summary>
        /// Resets the components on the form so they're in the proper places and enabled :-).
        /// </summary>
        private void ResetForm()
        {
            this.unidirectional_RadioButton.Enabled = true;
            this.bidirectional_RadioButton.Enabled = true;
            this.leadingForwardPower_ComboBox.Enabled = true;
            this.leadingReversePower_ComboBox.Enabled = true;
            this.trailingForwardPower_ComboBox.Enabled = true;
            this.trailingReversePower_ComboBox.Enabled = true;

            this.leadingOn_CheckBox.Checked = true;
            this.trailingOn_CheckBox.Checked = true;

            // Index 0 is "Shutter Closed" in all four power lists. Save reads it as a closed
            // shutter at 0%.
            this.leadingForwardPower_ComboBox.SelectedIndex = 0;
            this.leadingReversePower_ComboBox.SelectedIndex = 0;

            this.trailingForwardPower_ComboBox.SelectedIndex = 0;
            this.trailingReversePower_ComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Loads the list of bulb modes from the bulb modes file into the bulbMode_ComboBox.
        /// </summary>
        private void ReloadModeList()
        {
            // With no file, the current items are kept, not cleared. A file that exists replaces
            // the whole list, which drops any entries added with New but not yet saved.
            if (File.Exists(this.bulbModeFile))
            {
                List<BulbMode> modes = BulbMode.LoadBulbModes(this.bulbModeFile);

                this.bulbMode_ComboBox.Items.Clear();
                this.bulbMode_ComboBox.Items.AddRange(modes.ToArray());
            }
        }

        /// <summary>
        /// Sets the form elements up for unidirectional mode.
        /// </summary>
        /// <param name="sender">Unidirectional_RadioButton.</param>
        /// <param name="e">Event arguments.</param>
        private void unidirectional_RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            this.leadingOn_CheckBox.Enabled = true;
            this.trailingOn_CheckBox.Enabled = true;
            this.leadingReversePower_ComboBox.Enabled = true;
            this.trailingReversePower_ComboBox.Enabled = true;
        }

        /// <summary>
        /// Sets the form elements up for bidirectional mode.
        /// </summary>
        /// <param name="sender">Bidirectional_RadioButton.</param>
        /// <param name="e">Event arguments.</param>
        private void bidirectional_RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Both lamps must be on in bidirectional mode, so forcibly turn them on
            this.leadingOn_CheckBox.Checked = true;
            this.trailingOn_CheckBox.Checked = true;

            this.leadingOn_CheckBox.Enabled = false;
            this.trailingOn_CheckBox.Enabled = false;

            // This must follow the two Checked assignments above. Forcing a box on fires its
            // on/off handler, which re-enables both of that lamp's power combos, including the
            // reverse one.
            this.leadingReversePower_ComboBox.Enabled = false;
            this.trailingReversePower_ComboBox.Enabled = false;
        }

        /// <summary>
        /// Disables or enables the components for the leading bulb depending on the leading on/off state.
        /// </summary>
        /// <param name="sender">LeadingOn_CheckBox.</param>
        /// <param name="e">Event arguments.</param>
        private void leadingOn_CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Turning a lamp on re-enables its reverse combo even in bidirectional mode. Any code
            // that forces this box on must disable the reverse combos again afterwards.
            if (this.leadingOn_CheckBox.Checked)
            {
                this.leadingForwardPower_ComboBox.Enabled = true;
                this.leadingReversePower_ComboBox.Enabled = true;
            }
            else
            {
                this.leadingForwardPower_ComboBox.Enabled = false;
                this.leadingReversePower_ComboBox.Enabled = false;
            }
        }

        /// <summary>
        /// Disables or enables the components for the trailing bulb depending on the trailing on/off state.
        /// </summary>
        /// <param name="sender">TrailingOn_CheckBox.</param>
        /// <param name="e">Event arguments.</param>
        private void trailingOn_CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (this.trailingOn_CheckBox.Checked)
            {
                this.trailingForwardPower_ComboBox.Enabled = true;
                this.trailingReversePower_ComboBox.Enabled = true;
            }
            else
            {
                this.trailingForwardPower_ComboBox.Enabled = false;
                this.trailingReversePower_ComboBox.Enabled = false;
            }
        }

        /// <summary>
        /// Hides the dialog.
        /// </summary>
        /// <param name="sender">Done_Button.</param>
        /// <param name="e">Event arguments.</param>
        private void done_Button_Click(object sender, EventArgs e)
        {
            // Hiding rather than closing leaves the form undisposed, so its list and control
            // states survive until it is shown again. Mono's Hide does not end ShowDialog's
            // modal loop; a DialogResult does.
            this.DialogResult = DialogResult.OK;
            this.Hide();
        }

        /// <summary>
        /// Saves the bulb mode to the file.
        /// </summary>
        /// <param name="sender">Save_Button.</param>
        /// <param name="e">Event arguments.</param>
        private void save_Button_Click(object sender, EventArgs e)
        {
            BulbMode saveMode = new BulbMode();
            BulbMode selectedMode;
            int selectedIndex;

            List<BulbMode> existingModes;
            bool modeExists = false;

            selectedIndex = GUITools.ComboBoxGetSelectedIndex(this, this.bulbMode_ComboBox);

            // We must have a selected bulb mode in the list, otherwise we have nothing to save.
            if (selectedIndex >= 0)
            {
                selectedMode = (BulbMode)GUITools.ComboBoxGetSelectedItem(this, this.bulbMode_ComboBox);
                saveMode.Name = selectedMode.Name;

                // Load all of the existing bulb modes from the file
                existingModes = BulbMode.LoadBulbModes(this.bulbModeFile);

                // Check to see if the selected mode is already saved
                foreach (BulbMode m in existingModes)
                {
                    // Names match case-insensitively, so "Mode1" and "MODE1" count as the same
                    // mode. Saving only appends, so a name already in the file is refused here and
                    // has to be deleted before it can be saved again.
                    if (saveMode.Name.ToLower() == m.Name.ToLower())
                    {
                        modeExists = true;
                        break;
                    }
                }

                if (modeExists == true)
                {
                    this.bulbModeError_ToolTip.Show("That mode has already been saved.", this.bulbMode_ComboBox);
                    return;
                }

                // Check the selected bulb mode's editable flag, we can only save editable modes
                if (selectedMode != null && selectedMode.Editable == true)
                {
                    // Select the mode direction
                    if (this.bidirectional_RadioButton.Checked == true)
                    {
                        saveMode.Direction = ModeDirection.Bidirectional;
                    }
                    else
                    {
                        saveMode.Direction = ModeDirection.Unidirectional;
                    }

                    #region Select the forward power levels and shutter states
                    // Select the leading forward power level and shutter state
                    if (this.leadingForwardPower_ComboBox.SelectedIndex != 0)
                    {
                        // Every index above 0 is a numeric item whose text is the percentage. For
                        // example, index 6 shows "50" and saves an open shutter at 50%. Index 1
                        // ("0") saves an open shutter at 0%, which is not the same as index 0, a
                        // closed shutter.
                        saveMode.RightBulb.ForwardShutterState = ShutterState.Open;
                        saveMode.RightBulb.ForwardHighPowerPercentage = int.Parse(this.leadingForwardPower_ComboBox.SelectedItem.ToString());
                    }
                    else
                    {
                        saveMode.RightBulb.ForwardShutterState = ShutterState.Closed;
                        // A closed shutter always stores 0%. Loading ignores the percentage
                        // whenever the shutter is closed.
                        saveMode.RightBulb.ForwardHighPowerPercentage = 0;
                    }

                    // Select the trailing forward power level and shutter state
                    if (this.trailingForwardPower_ComboBox.SelectedIndex != 0)
                    {
                        saveMode.LeftBulb.ForwardShutterState = ShutterState.Open;
                        saveMode.LeftBulb.ForwardHighPowerPercentage = int.Parse(this.trailingForwardPower_ComboBox.SelectedItem.ToString());
                    }
                    else
                    {
                        saveMode.LeftBulb.ForwardShutterState = ShutterState.Closed;
                        saveMode.LeftBulb.ForwardHighPowerPercentage = 0;
                    }
                    #endregion

                    // Select the remaining settings depending on the mode direction
                    if (this.bidirectional_RadioButton.Checked == true)
                    {
                        // Both lamps must be on in bidirectional mode
                        saveMode.LeftBulb.LampOn = true;
                        saveMode.RightBulb.LampOn = true;

                        // Reverse shutter states and power levels are a mirror image of the forward ones
                        saveMode.LeftBulb.ReverseShutterState = saveMode.RightBulb.ForwardShutterState;
                        // These copies read the forward values assigned above, so this block must
                        // stay after them. For example, leading forward 70 with trailing forward
                        // closed gives trailing reverse open at 70 and leading reverse closed at
                        // 0.
                        saveMode.LeftBulb.ReverseHighPowerPercentage = saveMode.RightBulb.ForwardHighPowerPercentage;
                        saveMode.RightBulb.ReverseShutterState = saveMode.LeftBulb.ForwardShutterState;
                        saveMode.RightBulb.ReverseHighPowerPercentage = saveMode.LeftBulb.ForwardHighPowerPercentage;
                    }
                    else
                    {
                        // Select the leading/right lamp on state
                        saveMode.RightBulb.LampOn = this.leadingOn_CheckBox.Checked;

                        // Select the trailing/left lamp on state
                        saveMode.LeftBulb.LampOn = this.trailingOn_CheckBox.Checked;

                        #region Select the reverse power levels and shutter states
                        // Select the leading/right reverse power and shutter state
                        if (this.leadingReversePower_ComboBox.SelectedIndex != 0)
                        {
                            saveMode.RightBulb.ReverseShutterState = ShutterState.Open;
                            saveMode.RightBulb.ReverseHighPowerPercentage = int.Parse(this.leadingReversePower_ComboBox.SelectedItem.ToString());
                        }
                        else
                        {
                            saveMode.RightBulb.ReverseShutterState = ShutterState.Closed;
                            saveMode.RightBulb.ReverseHighPowerPercentage = 0;
                        }

                        // Select the trailing/left reverse power and shutter state
                        if (this.trailingReversePower_ComboBox.SelectedIndex != 0)
                        {
                            saveMode.LeftBulb.ReverseShutterState = ShutterState.Open;
                            saveMode.LeftBulb.ReverseHighPowerPercentage = int.Parse(this.trailingReversePower_ComboBox.SelectedItem.ToString());
                        }
                        else
                        {
                            saveMode.LeftBulb.ReverseShutterState = ShutterState.Closed;
                            saveMode.LeftBulb.ReverseHighPowerPercentage = 0;
                        }
                        #endregion
                    }

                    // Save the bulb mode to the bulb modes file
                    BulbMode.AppendBulbModeToFile(saveMode, this.bulbModeFile);
                }
                else if (selectedMode != null && selectedMode.Editable == false)
                {
                    this.bulbModeError_ToolTip.Show("This bulb mode cannot be edited.", this.bulbMode_ComboBox);
                }
            }
        }

        /// <summary>
        /// Loads the selected bulb mode from the list of modes and displays it in the form.
        /// </summary>
        /// <param name="sender">BulbMode_ComboBox.</param>
        /// <param name="e">Event arguments.</param>
        private void bulbMode_ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            BulbMode editMode = (BulbMode)GUITools.ComboBoxGetSelectedItem(this, this.bulbMode_ComboBox);
            
            bool modeExists;
            List<BulbMode> existingModes;

            if (editMode != null)
            {
                // This re-enables the radio buttons and power combos that a previously shown
                // read-only mode disabled.
                this.ResetForm();

                #region Set the shutter states and power levels
                // Leading/Right bulb power setting
                if (editMode.RightBulb.ForwardShutterState == ShutterState.Closed)
                {
                    this.leadingForwardPower_ComboBox.SelectedIndex = 0;
                }
                else
                {
                    // This reverses the save mapping: percentage / 10 + 1 picks the item. For
                    // example, 50% gives index 6 ("50") and 0% gives index 1 ("0"); 55% also lands
                    // on index 6. Anything from 110 up indexes past the 12 items, and the setter
                    // throws.
                    this.leadingForwardPower_ComboBox.SelectedIndex = (editMode.RightBulb.ForwardHighPowerPercentage / 10) + 1;
                }

                // Trailing/Left bulb power setting
                if (editMode.LeftBulb.ForwardShutterState == ShutterState.Closed)
                {
                    this.trailingForwardPower_ComboBox.SelectedIndex = 0;
                }
                else
                {
                    this.trailingForwardPower_ComboBox.SelectedIndex = (editMode.LeftBulb.ForwardHighPowerPercentage / 10) + 1;
                }
                #endregion

                if (editMode.Direction == ModeDirection.Unidirectional)
                {
                    // Setting the radio fires its CheckedChanged handler, which sets the enabled
                    // state of the on/off boxes and reverse combos.
                    this.unidirectional_RadioButton.Checked = true;
                    this.bidirectional_RadioButton.Checked = false;

                    #region Set the shutter states and power levels
                    // Leading/Right bulb reverse setting
                    if (editMode.RightBulb.ReverseShutterState == ShutterState.Closed)
                    {
                        this.leadingReversePower_ComboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        this.leadingReversePower_ComboBox.SelectedIndex = (editMode.RightBulb.ReverseHighPowerPercentage / 10) + 1;
                    }

                    // Trailing/Left bulb reverse setting
                    if (editMode.LeftBulb.ReverseShutterState == ShutterState.Closed)
                    {
                        this.trailingReversePower_ComboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        this.trailingReversePower_ComboBox.SelectedIndex = (editMode.LeftBulb.ReverseHighPowerPercentage / 10) + 1;
                    }
                    #endregion
                }
                else
                {
                    // The bidirectional handler forces both lamps on and disables the reverse
                    // combos. Those combos keep index 0 from ResetForm.
                    this.bidirectional_RadioButton.Checked = true;
                    this.unidirectional_RadioButton.Checked = false;
                }

                // Select the lamps on/off states
                if (editMode.RightBulb.LampOn == true)
                {
                    this.leadingOn_CheckBox.Checked = true;
                }
                else
                {
                    // Unchecking fires the handler that disables this lamp's power combos. This
                    // runs after the direction is applied, so no radio handler re-enables them.
                    this.leadingOn_CheckBox.Checked = false;
                }

                if (editMode.LeftBulb.LampOn == true)
                {
                    this.trailingOn_CheckBox.Checked = true;
                }
                else
                {
                    this.trailingOn_CheckBox.Checked = false;
                }

                // Load all of the existing bulb modes from the file
                existingModes = BulbMode.LoadBulbModes(this.bulbModeFile);
                modeExists = false;

                // Check to see if the selected mode is already saved
                foreach (BulbMode m in existingModes)
                {
                    if (m.Name.ToLower() == editMode.Name.ToLower())
                    {
                        modeExists = true;
                        break;
                    }
                }

                // Disable the save button if this bulb mode already exists, otherwise disable the delete button.
                if (modeExists == true)
                {
                    // Because save refuses names that are already in the file, a mode found there
                    // can only be deleted, and a mode only in the list can only be saved.
                    this.save_Button.Enabled = false;
                    this.deleteMode_Button.Enabled = true;
                }
                else
                {
                    this.save_Button.Enabled = true;
                    this.deleteMode_Button.Enabled = false;
                }

                // Disable the components if this bulb mode isn't editable
                if (editMode.Editable == false)
                {
                    // This block has to stay last. The radio and on/off assignments above fire
                    // handlers that re-enable these controls, which would undo a read-only lock
                    // applied earlier.
                    this.unidirectional_RadioButton.Enabled = false;
                    this.bidirectional_RadioButton.Enabled = false;
                    this.leadingOn_CheckBox.Enabled = false;
                    this.trailingOn_CheckBox.Enabled = false;
                    this.leadingForwardPower_ComboBox.Enabled = false;
                    this.leadingReversePower_ComboBox.Enabled = false;
                    this.trailingForwardPower_ComboBox.Enabled = false;
                    this.trailingReversePower_ComboBox.Enabled = false;

                    this.save_Button.Enabled = false;
                    this.deleteMode_Button.Enabled = false;
                }
            }
            else
            {
                // With no selection, the form simply returns to its defaults.
                this.ResetForm();
            }
        }

        /// <summary>
        /// Creates a new bulb node in the list, assuming the name doesn't already exist.
        /// </summary>
        /// <param name="sender">CreateNewBulbMode_Button.</param>
        /// <param name="e">Event arguments.</param>
        private void createNewBulbMode_Button_Click(object sender, EventArgs e)
        {
            // Open a dialog to get the new mode's name
            NewBulbModeNameDialog nameDialog = new NewBulbModeNameDialog(this.bulbModeFile);
            BulbMode newMode;
            bool modeExists = false;

            // The reset runs before the name prompt, so the form shows defaults even if the prompt
            // is cancelled.
            this.ResetForm();

            // Show the dialog and get the result
            if (nameDialog.ShowDialog() == DialogResult.OK)
            {
                newMode = new BulbMode();
                newMode.Name = nameDialog.ModeName;

                // Check to see if the selected mode is already saved
                foreach (BulbMode m in this.bulbMode_ComboBox.Items)
                {
                    // This checks the combo items rather than the file, so an unsaved entry added
                    // earlier also blocks the name.
                    if (newMode.Name.ToLower() == m.Name.ToLower())
                    {
                        modeExists = true;
                        break;
                    }
                }

                // If it doesn't exist, add it to the list and select it
                if (!modeExists)
                {
                    this.bulbMode_ComboBox.Items.Add(newMode);
                    // Selecting fires SelectedIndexChanged, which loads the new mode into the form
                    // and sets Save and Delete from whether its name is in the file.
                    this.bulbMode_ComboBox.SelectedItem = newMode;
                }
                else
                {
                    this.bulbModeError_ToolTip.Show("A bulb mode with that name is already in the list.", this.bulbMode_ComboBox);
                }
            }
        }

        /// <summary>
        /// Deletes the currently selected mode out of the list.
        /// </summary>
        /// <param name="sender">DeleteMode_Button.</param>
        /// <param name="e">Event arguments.</param>
        private void deleteMode_Button_Click(object sender, EventArgs e)
        {
            int selectedIndex;

            selectedIndex = GUITools.ComboBoxGetSelectedIndex(this, this.bulbMode_ComboBox);

            if (selectedIndex >= 0)
            {
                BulbMode selectedMode = (BulbMode)GUITools.ComboBoxGetSelectedItem(this, this.bulbMode_ComboBox);

                if (selectedMode != null)
                {
                    if (selectedMode.Editable == true)
                    {
                        // Load the existing bulb modes from the file
                        if (File.Exists(this.bulbModeFile))
                        {
                            List<BulbMode> existingModes = BulbMode.LoadBulbModes(this.bulbModeFile);
                            // Only the first case-insensitive name match is removed, and the
                            // remaining modes are rewritten to the file.
                            int modeIndex = existingModes.FindIndex(delegate(BulbMode b) 
                            {
                                if (b.Name.ToLower() == selectedMode.Name.ToLower())
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            });

                            if (modeIndex >= 0)
                            {
                                existingModes.RemoveAt(modeIndex);
                                BulbMode.WriteBulbModes(existingModes, this.bulbModeFile);
                                // The reload replaces the list from the file, so entries added
                                // with New but never saved disappear.
                                this.ReloadModeList();
                            }
                        }
                    }
                    else
                    {
                        this.bulbModeError_ToolTip.Show("This bulb mode cannot be deleted.", this.bulbMode_ComboBox);
                    }
                }

                // This runs whenever a mode was selected, whether or not anything was deleted.
                this.ResetForm();
            }
        }

        private void BulbModeSetupDialog_Load(object sender, EventArgs e)
        {
            this.Icon = Resources.T660_Icon_32x32_3;
        }
    }
}
