/*
 * Lets the user view and edit the head alignment values stored for each print resolution, working
 * on copies of the lists passed to the constructor. The constructor pairs each waveform map with
 * the first alignment whose resolution matches to three decimals and lists these pairs in the
 * combo box. Choosing a pair fills the text box and grid with values scaled by the horizontal
 * resolution, and the edit handlers divide by it again when they store a change. Copying sends the
 * shown settings from a mode near 300 vertical to its matching higher-vertical mode. The caller
 * reads CloseResult and then the WaveformMaps and PrintAlignments lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VeltaDex;
using VeltaDex.GUIControls;
using VeltaDex.Iris.Properties;


namespace VeltaDex.Iris
{
    public class IrisHeadAlignmentForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Pairs one waveform map with the alignment for the same resolution; it is the item type
        /// of the resolution combo box.
        /// </summary>
        private class ResolutionEntry
        {
            public double Horizontal;

            public double Vertical;

            public WaveformMap Waveform;

            public PrintAlignment PrintAlignment;

            /// <summary>
            /// Built once in the constructor, so later writes to Horizontal or Vertical do not
            /// change the combo box text; for example, 302.0004 and 600 show as "302 x 600".
            /// </summary>
            private string toString;

            public ResolutionEntry(double horizontal, double vertical, WaveformMap map, PrintAlignment alignment)
            {
                Horizontal = horizontal;
                Vertical = vertical;
                PrintAlignment = alignment;
                Waveform = map;
                toString = string.Format("{0} x {1}", Math.Round(Horizontal, 3), Math.Round(Vertical, 3));
            }

            public override string ToString()
            {
                return toString;
            }
        }

        /// <summary>
        /// Names the source mode of a copy; the target modes are 3x6, 6x6 and 12x9 in the same
        /// order.
        /// </summary>
        private enum Res
        {
            ThreeByThree,
            SixByThree,
            TwelveByThree
        }

        /// <summary>
        /// Starts as Cancel, so closing the form without pressing Okay reports Cancel.
        /// </summary>
        private DialogResult closeResult = DialogResult.Cancel;

        private List<WaveformMap> maps;

        private List<PrintAlignment> alignments;

        /// <summary>
        /// Stays null until the user picks a resolution, since the combo box is filled without a
        /// selection; the handlers that edit values check for null first.
        /// </summary>
        private ResolutionEntry activeEntry;

        private IContainer components;

        private Button cancel_Button;

        private Button okay_Button;

        private ComboBox resolutionSelect_ComboBox;

        private Label label1;

        private Label label2;

        private NumericTextBox leftRightAdjustment_NumericTextBox;

        private DataGridView colorAlignment_DataGridView;

        private DataGridViewTextBoxColumn colorName_DataGridViewColumn;

        private DataGridViewTextBoxColumn halfHeadForwardAlignment_DataGridViewColumn;

        private DataGridViewTextBoxColumn halfHeadReverseAlignment_DataGridViewColumn;

        private DataGridViewTextBoxColumn colorToColorForwardAlignment_DataGridViewColumn;

        private DataGridViewTextBoxColumn colorToColorReverseAlignment_DataGridViewColumn;

        private Button clearAlignments_Button;

        private Button copyAlignments_Button;

        public DialogResult CloseResult
        {
            get
            {
                return closeResult;
            }
        }

        public List<WaveformMap> WaveformMaps
        {
            get
            {
                return maps;
            }
        }

        public List<PrintAlignment> PrintAlignments
        {
            get
            {
                return alignments;
            }
        }

        public IrisHeadAlignmentForm(List<WaveformMap> waveformMaps, List<PrintAlignment> printAlignments)
        {
            InitializeComponent();
            // New lists are made, so the properties never return the caller's own list instances.
            // Each alignment is copied too, so edits left by Cancel do not reach the caller's data.
            maps = new List<WaveformMap>(waveformMaps);
            alignments = printAlignments.ConvertAll(alignment => new PrintAlignment(alignment));
            activeEntry = null;
            InitResolutions();
        }

        private void IrisHeadAlignmentForm_Load(object sender, EventArgs e)
        {
            base.Icon = Resources.T660_Icon_32x32_3;
        }

        /// <summary>
        /// Uses the first alignment whose rounded resolution equals the map's, so 600.0004 and
        /// 599.9996 both round to 600 and match. Maps with no matching alignment are left out of
        /// the list.
        /// </summary>
        private void InitResolutions()
        {
            foreach (WaveformMap map in maps)
            {
                PrintAlignment printAlignment = null;
                foreach (PrintAlignment alignment in alignments)
                {
                    if (Math.Round(map.HResolution, 3) == Math.Round(alignment.HResolution, 3) && Math.Round(map.VResolution, 3) == Math.Round(alignment.VResolution, 3))
                    {
                        printAlignment = alignment;
                        break;
                    }
                }
                if (printAlignment != null)
                {
                    ResolutionEntry item = new ResolutionEntry(map.HResolution, map.VResolution, map, printAlignment);
                    resolutionSelect_ComboBox.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Also called directly with a null EventArgs after Clear, to rebuild the view from the
        /// zeroed data. Displayed values equal stored value times Horizontal: a stored 0.01 at 600
        /// shows as 6.00.
        /// </summary>
        private void resolutionSelect_ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (resolutionSelect_ComboBox.Items.Count > 0)
            {
                // The grid is emptied before it is refilled, so rows from the previous resolution
                // do not remain.
                colorAlignment_DataGridView.ClearSelection();
                colorAlignment_DataGridView.Rows.Clear();
                activeEntry = (ResolutionEntry)resolutionSelect_ComboBox.SelectedItem;
                leftRightAdjustment_NumericTextBox.Value = activeEntry.PrintAlignment.LeftRightAdjustment * activeEntry.Horizontal;
                foreach (ColorAdjustment colorAdjustment in activeEntry.PrintAlignment.ColorAdjustments)
                {
                    DataGridViewRow row = new DataGridViewRow();
                    double halfhead = colorAdjustment.HalfheadAlignmentAdjustment * activeEntry.Horizontal;
                    double halfheadReverse = colorAdjustment.HalfheadAlignmentAdjustmentReverse * activeEntry.Horizontal;
                    double colorToColor = colorAdjustment.ColorToColorAdjustment * activeEntry.Horizontal;
                    double colorToColorReverse = colorAdjustment.ColorToColorAdjustmentReverse * activeEntry.Horizontal;

                    row.CreateCells(colorAlignment_DataGridView, colorAdjustment.ColorName.ToLower(), halfhead, halfheadReverse, colorToColor, colorToColorReverse);
                    // Each row gets its own style based on its default style, with two decimals
                    // applied to every column but the color name.
                    DataGridViewCellStyle format = new DataGridViewCellStyle(row.DefaultCellStyle);
                    format.Format = "N2";
                    for (int i = 1; i < row.Cells.Count; i++)
                    {
                        row.Cells[i].Style = format;
                    }
                    colorAlignment_DataGridView.Rows.Add(row);
                }
                // The column value types are set so that edited text is converted to a string or a
                // double before the validation handlers read it.
                colorAlignment_DataGridView.Columns[0].ValueType = typeof(string);
                for (int j = 1; j < colorAlignment_DataGridView.Columns.Count; j++)
                {
                    colorAlignment_DataGridView.Columns[j].ValueType = typeof(double);
                }
                // Copying is allowed only for a vertical resolution of about 300 within three
                // horizontal bands; the label shows the target vertical, e.g. 302 x 300 gives
                // "Copy to 302x600" and 1209 x 300 gives "Copy to 1209x900".
                if (activeEntry.Horizontal >= 301.0 && activeEntry.Horizontal <= 303.0 && activeEntry.Vertical >= 299.0 && activeEntry.Vertical <= 301.0)
                {
                    copyAlignments_Button.Text = string.Format("Copy to {0}x{1}", Math.Round(activeEntry.Horizontal, 3), Math.Round(activeEntry.Vertical * 2.0, 3));
                    copyAlignments_Button.Enabled = true;
                }
                else if (activeEntry.Horizontal >= 603.0 && activeEntry.Horizontal <= 605.0 && activeEntry.Vertical >= 299.0 && activeEntry.Vertical <= 301.0)
                {
                    copyAlignments_Button.Text = string.Format("Copy to {0}x{1}", Math.Round(activeEntry.Horizontal, 3), Math.Round(activeEntry.Vertical * 2.0, 3));
                    copyAlignments_Button.Enabled = true;
                }
                else if (activeEntry.Horizontal >= 1208.0 && activeEntry.Horizontal <= 1211.0 && activeEntry.Vertical >= 299.0 && activeEntry.Vertical <= 301.0)
                {
                    copyAlignments_Button.Text = string.Format("Copy to {0}x{1}", Math.Round(activeEntry.Horizontal, 3), Math.Round(activeEntry.Vertical * 3.0, 3));
                    copyAlignments_Button.Enabled = true;
                }
                else
                {
                    copyAlignments_Button.Text = "Copy alignments";
                    copyAlignments_Button.Enabled = false;
                }
                colorAlignment_DataGridView.ClearSelection();
            }
        }

        /// <summary>
        /// Handling this event keeps the grid from showing its default error dialog when a typed
        /// value cannot be converted.
        /// </summary>
        private void colorAlignment_DataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            e.Cancel = false;
        }

        private void colorAlignment_DataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // Checks the cell's stored Value, not the formatted value being committed, and keeps
            // focus in the cell while it is null.
            if (colorAlignment_DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value == null)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Runs for both CellValidated and CellValueChanged. It rereads all four numeric cells of
        /// the row, whichever one changed, and stores each as displayed value divided by
        /// Horizontal: 3.00 at 600 stores 0.005.
        /// </summary>
        private void colorAlignment_DataGridView_CellValidated(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewRow row = colorAlignment_DataGridView.Rows[e.RowIndex];
            string colorName = ((string)row.Cells[0].Value).ToLower();
            // Parsing the text form of the cell uses the current culture, matching the culture the
            // grid used to format it.
            double halfhead = double.Parse(row.Cells[1].Value.ToString()) / activeEntry.Horizontal;
            double halfheadReverse = double.Parse(row.Cells[2].Value.ToString()) / activeEntry.Horizontal;
            double colorToColor = double.Parse(row.Cells[3].Value.ToString()) / activeEntry.Horizontal;
            double colorToColorReverse = double.Parse(row.Cells[4].Value.ToString()) / activeEntry.Horizontal;
            for (int i = 0; i < activeEntry.PrintAlignment.ColorAdjustments.Count; i++)
            {
                ColorAdjustment adjustment = activeEntry.PrintAlignment.ColorAdjustments[i];
                // Rows and adjustments are matched by lowercase color name, and only the first
                // adjustment with that name is updated.
                if (adjustment.ColorName.ToLower() == colorName)
                {
                    adjustment.HalfheadAlignmentAdjustment = halfhead;
                    adjustment.HalfheadAlignmentAdjustmentReverse = halfheadReverse;
                    adjustment.ColorToColorAdjustment = colorToColor;
                    adjustment.ColorToColorAdjustmentReverse = colorToColorReverse;
                    // Writing the local back to the list keeps the change even if ColorAdjustment
                    // is a value type, where the local would be a copy.
                    activeEntry.PrintAlignment.ColorAdjustments[i] = adjustment;
                    break;
                }
            }
        }

        /// <summary>
        /// The designer makes this button hidden and disabled, so it runs only if another piece of
        /// code shows and enables it.
        /// </summary>
        private void clearAlignments_Button_Click(object sender, EventArgs e)
        {
            if (activeEntry == null)
            {
                return;
            }
            if (MessageBox.Show("This will clear all alignment values for this resolution.  Are you sure you want to do this?", "Are You Sure?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Zeroes the stored values rather than the displayed ones; the refresh call at the
                // end then shows the zeros.
                activeEntry.PrintAlignment.LeftRightAdjustment = 0.0;
                colorAlignment_DataGridView.Rows.Clear();
                for (int i = 0; i < activeEntry.PrintAlignment.ColorAdjustments.Count; i++)
                {
                    ColorAdjustment adjustment = activeEntry.PrintAlignment.ColorAdjustments[i];
                    adjustment.ColorToColorAdjustment = 0.0;
                    adjustment.ColorToColorAdjustmentReverse = 0.0;
                    adjustment.HalfheadAlignmentAdjustment = 0.0;
                    adjustment.HalfheadAlignmentAdjustmentReverse = 0.0;
                    activeEntry.PrintAlignment.ColorAdjustments[i] = adjustment;
                }
                resolutionSelect_ComboBox_SelectedIndexChanged(this, null);
            }
        }

        /// <summary>
        /// Stores the box value in per-unit form, so 6 shown at a horizontal resolution of 600
        /// stores 0.01; the box allows -100 to 100 in displayed units.
        /// </summary>
        private void leftRightAdjustment_NumericTextBox_ValueChanged(object sender, EventArgs e)
        {
            if (activeEntry != null)
            {
                double leftRightAdjustment = leftRightAdjustment_NumericTextBox.Value / activeEntry.Horizontal;
                activeEntry.PrintAlignment.LeftRightAdjustment = leftRightAdjustment;
            }
        }

        private void copyAlignments_Button_Click(object sender, EventArgs e)
        {
            if (activeEntry == null)
            {
                return;
            }
            Res res;
            // The source mode is found from the active entry's bands, and any entry outside the
            // first two bands counts as TwelveByThree; the target is then searched for by the same
            // horizontal band and a vertical near 600 or 900.
            if (activeEntry.Horizontal >= 301.0 && activeEntry.Horizontal <= 303.0 && activeEntry.Vertical >= 299.0 && activeEntry.Vertical <= 302.0)
            {
                res = Res.ThreeByThree;
            }
            else if (activeEntry.Horizontal >= 603.0 && activeEntry.Horizontal <= 605.0 && activeEntry.Vertical >= 299.0 && activeEntry.Vertical <= 302.0)
            {
                res = Res.SixByThree;
            }
            else
            {
                res = Res.TwelveByThree;
            }
            string targetMode = (res == Res.ThreeByThree) ? "3x6" : ((res == Res.SixByThree) ? "6x6" : "12x9");
            if (MessageBox.Show(string.Format("This will overwrite the alignments for the {0} mode.  Are you sure you want to do this?", targetMode), "Overwrite?", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                ResolutionEntry resolutionEntry = null;
                // The first combo box entry inside the target band wins; the loop continues until
                // one matches.
                foreach (ResolutionEntry item in resolutionSelect_ComboBox.Items)
                {
                    if (res == Res.ThreeByThree)
                    {
                        if (item.Horizontal >= 301.0 && item.Horizontal <= 303.0 && item.Vertical >= 600.0 && item.Vertical <= 602.0)
                        {
                            resolutionEntry = item;
                            break;
                        }
                        continue;
                    }
                    if (res == Res.SixByThree)
                    {
                        if (item.Horizontal >= 603.0 && item.Horizontal <= 605.0 && item.Vertical >= 600.0 && item.Vertical <= 602.0)
                        {
                            resolutionEntry = item;
                            break;
                        }
                        continue;
                    }
                    if (item.Horizontal >= 1208.0 && item.Horizontal <= 1211.0 && item.Vertical >= 900.0 && item.Vertical <= 902.0)
                    {
                        resolutionEntry = item;
                        break;
                    }
                }
                if (resolutionEntry == null)
                {
                    MessageBox.Show(string.Format("Cannot find the {0} mode.  Aborting copy.", targetMode), "Copy Alignments Error!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    // The target receives a new list filled with the source's adjustment elements,
                    // and a left/right value taken from the text box divided by the source
                    // Horizontal. The grid is not redrawn, since it still shows the source
                    // resolution.
                    resolutionEntry.PrintAlignment.ColorAdjustments = new List<ColorAdjustment>(activeEntry.PrintAlignment.ColorAdjustments);
                    double leftRightAdjustment = leftRightAdjustment_NumericTextBox.Value / activeEntry.Horizontal;
                    resolutionEntry.PrintAlignment.LeftRightAdjustment = leftRightAdjustment;
                }
            }
        }

        /// <summary>
        /// Records OK before closing so the caller can tell an accepted edit from a cancelled one
        /// through CloseResult.
        /// </summary>
        private void okay_Button_Click(object sender, EventArgs e)
        {
            closeResult = DialogResult.OK;
            Close();
        }

        private void cancel_Button_Click(object sender, EventArgs e)
        {
            closeResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Disposes the designer container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires their events. The form has no control box, so the Okay and
        /// Cancel buttons are the intended ways to close it, and the Copy button stays enabled
        /// until a resolution is first selected.
        /// </summary>
        private void InitializeComponent()
        {
            cancel_Button = new System.Windows.Forms.Button();
            okay_Button = new System.Windows.Forms.Button();
            resolutionSelect_ComboBox = new System.Windows.Forms.ComboBox();
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            colorAlignment_DataGridView = new System.Windows.Forms.DataGridView();
            colorName_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            halfHeadForwardAlignment_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            halfHeadReverseAlignment_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            colorToColorForwardAlignment_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            colorToColorReverseAlignment_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            clearAlignments_Button = new System.Windows.Forms.Button();
            leftRightAdjustment_NumericTextBox = new VeltaDex.GUIControls.NumericTextBox();
            copyAlignments_Button = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)colorAlignment_DataGridView).BeginInit();
            base.SuspendLayout();
            cancel_Button.Location = new System.Drawing.Point(269, 400);
            cancel_Button.Name = "cancel_Button";
            cancel_Button.Size = new System.Drawing.Size(100, 23);
            cancel_Button.TabIndex = 18;
            cancel_Button.Text = "Cancel";
            cancel_Button.UseVisualStyleBackColor = true;
            cancel_Button.Click += new System.EventHandler(cancel_Button_Click);
            okay_Button.Location = new System.Drawing.Point(163, 400);
            okay_Button.Name = "okay_Button";
            okay_Button.Size = new System.Drawing.Size(100, 23);
            okay_Button.TabIndex = 19;
            okay_Button.Text = "Okay";
            okay_Button.UseVisualStyleBackColor = true;
            okay_Button.Click += new System.EventHandler(okay_Button_Click);
            resolutionSelect_ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resolutionSelect_ComboBox.FormattingEnabled = true;
            resolutionSelect_ComboBox.Location = new System.Drawing.Point(223, 12);
            resolutionSelect_ComboBox.Name = "resolutionSelect_ComboBox";
            resolutionSelect_ComboBox.Size = new System.Drawing.Size(147, 21);
            resolutionSelect_ComboBox.TabIndex = 21;
            resolutionSelect_ComboBox.SelectedIndexChanged += new System.EventHandler(resolutionSelect_ComboBox_SelectedIndexChanged);
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(157, 15);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(60, 13);
            label1.TabIndex = 22;
            label1.Text = "Resolution:";
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(104, 56);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(113, 13);
            label2.TabIndex = 23;
            label2.Text = "Left/Right Adjustment:";
            colorAlignment_DataGridView.AllowUserToAddRows = false;
            colorAlignment_DataGridView.AllowUserToDeleteRows = false;
            colorAlignment_DataGridView.AllowUserToResizeRows = false;
            colorAlignment_DataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            colorAlignment_DataGridView.Columns.AddRange(colorName_DataGridViewColumn, halfHeadForwardAlignment_DataGridViewColumn, halfHeadReverseAlignment_DataGridViewColumn, colorToColorForwardAlignment_DataGridViewColumn, colorToColorReverseAlignment_DataGridViewColumn);
            colorAlignment_DataGridView.Location = new System.Drawing.Point(12, 136);
            colorAlignment_DataGridView.Name = "colorAlignment_DataGridView";
            colorAlignment_DataGridView.RowHeadersVisible = false;
            colorAlignment_DataGridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            colorAlignment_DataGridView.Size = new System.Drawing.Size(511, 255);
            colorAlignment_DataGridView.TabIndex = 25;
            colorAlignment_DataGridView.CellValidated += new System.Windows.Forms.DataGridViewCellEventHandler(colorAlignment_DataGridView_CellValidated);
            // Mono raises CellValidated before it commits the edited value; CellValueChanged follows the commit.
            colorAlignment_DataGridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(colorAlignment_DataGridView_CellValidated);
            colorAlignment_DataGridView.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(colorAlignment_DataGridView_CellValidating);
            colorAlignment_DataGridView.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(colorAlignment_DataGridView_DataError);
            colorName_DataGridViewColumn.HeaderText = "Color Name";
            colorName_DataGridViewColumn.Name = "colorName_DataGridViewColumn";
            colorName_DataGridViewColumn.ReadOnly = true;
            colorName_DataGridViewColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            dataGridViewCellStyle.Format = "N2";
            dataGridViewCellStyle.NullValue = "NaN";
            halfHeadForwardAlignment_DataGridViewColumn.DefaultCellStyle = dataGridViewCellStyle;
            halfHeadForwardAlignment_DataGridViewColumn.HeaderText = "Half Head Forward";
            halfHeadForwardAlignment_DataGridViewColumn.Name = "halfHeadForwardAlignment_DataGridViewColumn";
            halfHeadForwardAlignment_DataGridViewColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            halfHeadForwardAlignment_DataGridViewColumn.Width = 102;
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            dataGridViewCellStyle2.Format = "N2";
            dataGridViewCellStyle2.NullValue = "NaN";
            halfHeadReverseAlignment_DataGridViewColumn.DefaultCellStyle = dataGridViewCellStyle2;
            halfHeadReverseAlignment_DataGridViewColumn.HeaderText = "Half Head Reverse";
            halfHeadReverseAlignment_DataGridViewColumn.Name = "halfHeadReverseAlignment_DataGridViewColumn";
            halfHeadReverseAlignment_DataGridViewColumn.Width = 102;
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            dataGridViewCellStyle3.Format = "N2";
            dataGridViewCellStyle3.NullValue = "NaN";
            colorToColorForwardAlignment_DataGridViewColumn.DefaultCellStyle = dataGridViewCellStyle3;
            colorToColorForwardAlignment_DataGridViewColumn.HeaderText = "Color to Color Forward";
            colorToColorForwardAlignment_DataGridViewColumn.Name = "colorToColorForwardAlignment_DataGridViewColumn";
            colorToColorForwardAlignment_DataGridViewColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            colorToColorForwardAlignment_DataGridViewColumn.Width = 102;
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            dataGridViewCellStyle4.Format = "N2";
            dataGridViewCellStyle4.NullValue = "NaN";
            colorToColorReverseAlignment_DataGridViewColumn.DefaultCellStyle = dataGridViewCellStyle4;
            colorToColorReverseAlignment_DataGridViewColumn.HeaderText = "Color to Color Reverse";
            colorToColorReverseAlignment_DataGridViewColumn.Name = "colorToColorReverseAlignment_DataGridViewColumn";
            colorToColorReverseAlignment_DataGridViewColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            colorToColorReverseAlignment_DataGridViewColumn.Width = 102;
            clearAlignments_Button.Enabled = false;
            clearAlignments_Button.Location = new System.Drawing.Point(12, 87);
            clearAlignments_Button.Name = "clearAlignments_Button";
            clearAlignments_Button.Size = new System.Drawing.Size(99, 35);
            clearAlignments_Button.TabIndex = 26;
            clearAlignments_Button.Text = "Clear Alignments";
            clearAlignments_Button.UseVisualStyleBackColor = true;
            clearAlignments_Button.Visible = false;
            clearAlignments_Button.Click += new System.EventHandler(clearAlignments_Button_Click);
            leftRightAdjustment_NumericTextBox.Location = new System.Drawing.Point(223, 53);
            leftRightAdjustment_NumericTextBox.Maximum = 100.0;
            leftRightAdjustment_NumericTextBox.Minimum = -100.0;
            leftRightAdjustment_NumericTextBox.Name = "leftRightAdjustment_NumericTextBox";
            leftRightAdjustment_NumericTextBox.Size = new System.Drawing.Size(147, 20);
            leftRightAdjustment_NumericTextBox.TabIndex = 24;
            leftRightAdjustment_NumericTextBox.Text = "0";
            leftRightAdjustment_NumericTextBox.Value = 0.0;
            leftRightAdjustment_NumericTextBox.ValueChanged += new System.EventHandler(leftRightAdjustment_NumericTextBox_ValueChanged);
            copyAlignments_Button.Location = new System.Drawing.Point(223, 87);
            copyAlignments_Button.Name = "copyAlignments_Button";
            copyAlignments_Button.Size = new System.Drawing.Size(147, 35);
            copyAlignments_Button.TabIndex = 27;
            copyAlignments_Button.Text = "Copy Alignments";
            copyAlignments_Button.UseVisualStyleBackColor = true;
            copyAlignments_Button.Click += new System.EventHandler(copyAlignments_Button_Click);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(530, 426);
            base.ControlBox = false;
            base.Controls.Add(copyAlignments_Button);
            base.Controls.Add(clearAlignments_Button);
            base.Controls.Add(colorAlignment_DataGridView);
            base.Controls.Add(leftRightAdjustment_NumericTextBox);
            base.Controls.Add(label2);
            base.Controls.Add(label1);
            base.Controls.Add(resolutionSelect_ComboBox);
            base.Controls.Add(okay_Button);
            base.Controls.Add(cancel_Button);
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "IrisHeadAlignmentForm";
            base.ShowIcon = false;
            Text = "Head Alignment";
            base.Load += new System.EventHandler(IrisHeadAlignmentForm_Load);
            ((System.ComponentModel.ISupportInitialize)colorAlignment_DataGridView).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
