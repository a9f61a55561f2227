using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing;

namespace VeltaDex.GUIControls
{
    /// <summary>
    /// Declaration of the DataGraph class. It inherits from UserControl which make it 
    /// possible to be added to the control.
    /// </summary>
    public class DataGraph : UserControl
    {
        #region Properties

        // List of graphs (pens) to be displayed
        private List<GraphPen> pens;

        // Number of samples to be captured
        private int capacity;

        // Selected pen to display vertical grid values
        private int selectedPen;

        /// <summary>
        /// Accesses one of the pens in the graph. Pen can be accessed continuously (or by
        /// index). e.g., You can apply dataGraph[0] for the first pen.
        /// </summary>
        public GraphPen this[int index]
        {
            // Returns null for an index at or past the pen count, so callers can probe for a pen
            // without catching an exception.
            get { return (index < pens.Count) ? pens[index] : null; }
        }

        // Graph streaming area
        private DoubleBufferPanel graphPanel;

        // Parent window
        private Control parent;

        // A excternal object you can use for your management
        private Object externalObject;

        // Number of samples in one x-grid
        private int xGridSampleCount;

        // Number of horizontal data points to display
        private int displaySampleCount;

        // The offset to the start of the display sampling window 
        private int startOffset;

        // Designer components
        private System.ComponentModel.IContainer components = null;
        private ListView pensListview;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private Label label1;
        private TextBox capacityTextbox;
        private Label label2;
        private ComboBox displayCombobox;
        private Label label3;
        private ComboBox xGridWidthCombobox;
        private Button leftButton;
        private Button rightButton;
        private Button goStartButton;
        private Button goEndButton;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor of the class. Called by the client. 
        /// </summary>
        /// <param name="capacity">Total capacity of each pen.</param>
        public DataGraph(int capacity) : this(new Form(), capacity) 
        {
            // Default graph dimensions
            parent.Width = 640;
            // The default size for the window created by this constructor.
            parent.Height = 480;
        }

        /// <summary>
        /// Constructor of the DataGraph class.
        /// </summary>
        public DataGraph() : this(200)
        {
        }

        /// <summary>
        /// Hosts the graph in an existing control with a default capacity of 200 samples per pen.
        /// </summary>
        public DataGraph(Control parent) : this(parent, 200)
        {
        }

        /// <summary>
        /// Constructor of the control.
        /// </summary>
        /// <param name="parent">The parent control</param>
        /// <param name="capacity">Number of datapoints in the pen.</param>
        public DataGraph(Control parent, int capacity)
        {
            // Initialize UI components
            InitializeComponent();

            // Attach the routines
            graphPanel.Paint += new PaintEventHandler(graphPanel_Paint);
            pensListview.SelectedIndexChanged += new EventHandler(pensListview_SelectedIndexChanged);

            // Create a list of 6 pens
            pens = new List<GraphPen>(6);

            // Save the capacity
            this.capacity = capacity;
            // -1 means no pen is selected, and the paint handler then draws no Y axis labels.
            this.selectedPen = -1;

            // ShowForm only has an effect when this parent is a Form.
            this.parent = parent;
            this.Dock = DockStyle.Fill;
            
            // Add itself to the parent
            parent.Controls.Add(this);

            // Update the UI
            capacityTextbox.Text = Convert.ToString(capacity);
            // Must match item 4 ("50") of the grid width combo box selected below. Setting
            // SelectedIndex in code does not raise SelectionChangeCommitted, so the field is set
            // directly.
            this.xGridSampleCount = 50;
            xGridWidthCombobox.SelectedIndex = 4;
            // Must match item 0 ("All") of the display combo box. The window starts at offset 0
            // and spans the whole buffer.
            this.displaySampleCount = capacity;
            displayCombobox.SelectedIndex = 0;
            this.startOffset = 0;
        }

        #endregion

        #region User Interface Events

        /// <summary>
        /// Shows the graph window
        /// </summary>
        public void ShowForm()
        {
            // When the graph was built on a caller-supplied control that is not a Form, nothing is
            // shown.
            Form form = parent as Form;
            if (form != null)
            {
                form.BringToFront();
                form.Show();
            }
        }

        /// <summary>
        /// Shows the graph window with a new title
        /// </summary>
        /// <param name="title">The new title of the window</param>
        public void ShowForm(string title)
        {
            Form form = parent as Form;
            if (form != null)
            {
                form.Text = title;
                form.Show();
            }
        }

        /// <summary>
        /// Selects a new pen when the user chooses a new one from the listview control.
        /// </summary>
        /// <param name="sender">The listview control</param>
        /// <param name="e">The parameters</param>
        private void pensListview_SelectedIndexChanged(object sender, EventArgs e)
        {
            // MultiSelect is off, so at most one index is selected. Clearing the selection sets
            // -1, which hides the Y labels.
            if (pensListview.SelectedIndices.Count > 0)
            {
                selectedPen = pensListview.SelectedIndices[0];
            }
            else
            {
                selectedPen = -1;
            }
                graphPanel.Invalidate(false);
        }

        /// <summary>
        /// Paints the graph when there is a necessity, e.g., triggered by Invalidate() function
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void graphPanel_Paint(object sender, PaintEventArgs e)
        {
            int i, j;

            // Guting the graphics
            Graphics myGraphics = e.Graphics;
            Rectangle paintArea = graphPanel.ClientRectangle;

            // Clears the plot area
            myGraphics.FillRectangle(SystemBrushes.Window, paintArea);

            // Measure the size of required string
            SizeF stringSize = myGraphics.MeasureString("MMM.MM", graphPanel.Font);

            // Determine the layout of the graph
            int yAxisWidth = (int)(stringSize.Width + 0.5);
            int labelHeight = (int)(stringSize.Height + 0.5);

            // Draw the Y-axis area
            myGraphics.FillRectangle(SystemBrushes.Control, 0, 0, yAxisWidth, paintArea.Height);

            // Calculate the coordinates of the origin of the graph
            int zeroX = yAxisWidth;
            // The bottom pixel row is the zero line. Values are drawn upward from it.
            int zeroY = paintArea.Height - 1;
            int x;
            int y;

            // Correct the width of the graph
            int graphWidth = paintArea.Width - 1 - yAxisWidth;
            // Pixels per sample, for example 700 px / 200 samples = 3.5.
            double gridX = (double)graphWidth / (double)displaySampleCount;
            int graphHeight = paintArea.Height - 1;
            // Integer division happens before the conversion, so a height of 447 gives 44 px per
            // row.
            float gridY = paintArea.Height / 10;

            // Create the pen for vertical and horizontal grids
            Pen gridPen = new Pen(SystemColors.GrayText, 1.0F);
            gridPen.DashStyle = DashStyle.Dot;

            // Draw grids, dashed line (4)
            for (i = 1; ; i++)
            {
                // A vertical line every xGridSampleCount samples, for example 50 * 3.5 = 175 px
                // apart. The loop stops at the first line past the right edge.
                x = (int)(zeroX + i * xGridSampleCount * gridX + 0.5);
                if (x >= paintArea.Width) break;
                myGraphics.DrawLine(gridPen, x, 0, x, paintArea.Height);
            }

            // Draw grids, dashed lines (9)
            for (i = 1; i < 10; i++)
            {
                myGraphics.DrawLine(gridPen, (float)zeroX, zeroY - i * gridY, (float)paintArea.Width, zeroY - i * gridY);
            }
            
            // Delete the pen
            gridPen.Dispose();

            // Draw the boundaries
            myGraphics.DrawRectangle(SystemPens.WindowFrame, zeroX, 0, graphWidth, graphHeight);

            if (selectedPen >= 0)
            {
                // Write the Y axis grids, 10
                double gridVal = (pens[selectedPen].scaleMax - pens[selectedPen].scaleMin) / 10.0;
                double val = pens[selectedPen].scaleMin;
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Far;
                Rectangle labelRectangle = new Rectangle(0, paintArea.Height - labelHeight,
                    yAxisWidth, labelHeight);
                myGraphics.DrawString(val.ToString("##0.##"), graphPanel.Font,
                    SystemBrushes.ControlText, labelRectangle, format);
                // The position of the last label drawn. A label is skipped when it would overlap
                // that one.
                int lastY = labelRectangle.Y;
                for (i = 1; i < 10; i++)
                {
                    val += gridVal;
                    // Centres the label vertically on grid line i.
                    labelRectangle.Y = (int)(paintArea.Height - labelHeight / 2.0 - i * gridY + 0.5);
                    if (lastY - labelRectangle.Y > labelHeight)
                    {
                        myGraphics.DrawString(val.ToString("##0.##"), graphPanel.Font,
                            SystemBrushes.ControlText, labelRectangle, format);
                        lastY = labelRectangle.Y;
                    }
                }
                // The top label goes at Y 0. After ten steps val equals scaleMax.
                labelRectangle.Y = 0;
                val += gridVal;
                if (lastY - labelRectangle.Y > labelHeight)
                {
                    myGraphics.DrawString(val.ToString("##0.##"), graphPanel.Font,
                        SystemBrushes.ControlText, labelRectangle, format);
                }
            }

            GraphPen p;
            Brush fillBrush;

            for (i = 0; i < pens.Count; i++)
            {
                p = pens[i];

                // Draw only of the trace is visible
                if (p.visible)
                {
                    // Pixels per unit of value, for example 446 / (100 - 0) = 4.46. With equal
                    // limits, 1.0 is used to avoid dividing by zero.
                    double scaleY = (pens[i].scaleMax == pens[i].scaleMin) ? 1.0 : 
                        graphHeight/(pens[i].scaleMax - pens[i].scaleMin);

                    Pen dataPen = new Pen(p.color, 1);
                    // The brush is taken from the pen so that the point marks match the line
                    // colour.
                    fillBrush = dataPen.Brush;

                    // Draw the pen
                    int offset = startOffset;
                    if (offset < 0)
                        offset = 0;

                    // Before the buffer first wraps, samples sit at indices 0..indexToUpdate-1 in
                    // time order, and the window starts at index offset.
                    if (!p.rollover)
                    {
                        // Each pass draws the segment from sample j to j+1, so the last pass ends
                        // on the newest sample.
                        for (j = offset; j < p.indexToUpdate - 1; j++)
                        {
                            // Draws one line
                            int x1 = (int)(zeroX + (j - offset) * gridX + 0.5);
                            int x2 = (int)(x1 + gridX + 0.5);
                            int y1 = (int)(zeroY - (p.data[j] - p.scaleMin) * scaleY + 0.5);
                            int y2 = (int)(zeroY - (p.data[j + 1] - p.scaleMin) * scaleY + 0.5);

                            // Draws the tics
                            myGraphics.FillRectangle(fillBrush, x1 - 1, y1 - 1, 3, 3);
                            myGraphics.FillRectangle(fillBrush, x2 - 1, y2 - 1, 3, 3);

                            // Draws the line
                            myGraphics.DrawLine(dataPen, x1, y1, x2, y2);
                        }
                    }
                    else
                    {
                        // After wrapping, the oldest sample sits at indexToUpdate. ix counts from
                        // it and wraps with the modulo. For example, with capacity 200 and
                        // indexToUpdate 30, j = 170 at offset 0 reads data[0].
                        for (j = 0; j < displaySampleCount - 1; j++)
                        {
                            int ix = p.indexToUpdate + offset + j;
                            int x1 = (int)(zeroX + j * gridX + 0.5);
                            int x2 = (int)(x1 + gridX + 0.5);
                            int y1 = (int)(zeroY - (p.data[ix % this.capacity] - p.scaleMin) * scaleY + 0.5);
                            int y2 = (int)(zeroY - (p.data[(ix + 1) % this.capacity] - p.scaleMin) * scaleY + 0.5);

                            // Draws the tics
                            myGraphics.FillRectangle(fillBrush, x1 - 1, y1 - 1, 3, 3);
                            myGraphics.FillRectangle(fillBrush, x2 - 1, y2 - 1, 3, 3);

                            // Draws the line
                            myGraphics.DrawLine(dataPen, x1, y1, x2, y2);
                        }
                    }
                }
            }
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Adds a pen to be graphed.
        /// </summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="scaleMin">The minimum value of the Y axis. If the scaleMax and 
        /// scaleMin given are the same, the pen becomes autoscale.</param>
        /// <param name="scaleMax">The maximum value of the Y axis.</param>
        /// <returns>The index to the new pen</returns>
        public int AddPen(string name, double scaleMin, double scaleMax, Color color)
        {
            // Define a new pen
            GraphPen pen = new GraphPen();
            pen.name = name;
            pen.scaleMax = scaleMax;
            pen.scaleMin = scaleMin;
            // Equal limits make the pen autoscale. The limits are then recomputed from the samples
            // on each update.
            if (scaleMax == scaleMin)
            {
                pen.autoScale = true;
            }
            // The extremes start at their opposites, so the first sample replaces both of them.
            pen.minSample = Double.MaxValue;
            pen.maxSample = Double.MinValue;


            pen.color = color;
            // Each pen has its own ring buffer of the capacity fixed at construction.
            pen.data = new double[this.capacity];
            pen.indexToUpdate = 0;
            pen.rollover = false;
            pen.visible = true;

            // Add the pen
            pens.Add(pen);

            // Add an entry to the list view
            ListViewItem item = pensListview.Items.Add(new ListViewItem(new string[] { name,
                "", scaleMin.ToString("0.00"), scaleMax.ToString("0.00") }));

            // Without this, the sub item would use the item's colours and the colour swatch would
            // not show.
            item.UseItemStyleForSubItems = false;
            item.SubItems[1].BackColor = color;
            // Selecting the new item raises SelectedIndexChanged, which makes this pen the source
            // of the Y labels.
            item.Selected = true;
            // Setting Checked raises ItemCheck, whose handler indexes pens by the item index. The
            // pen must already be in the list, and both lists must grow in the same order.
            item.Checked = true;

            selectedPen = item.Index;

            return selectedPen;
        }

        /// <summary>
        /// Updates the graph with a new sample.
        /// </summary>
        /// <param name="name">The name of the graph</param>
        /// <param name="sample">A sample</param>
        public void UpdatePenData(string name, double sample)
        {
            int i;
            GraphPen pen;

            // Finds the pen with the specified name
            for (i = 0; i < pens.Count; i++)
            {
                pen = pens[i];
                // Only the first pen with a matching name is updated. An unknown name is ignored.
                if (pen.name == name)
                {
                    // Updates the sample
                    // Check the sample for the min and max value
                    if (sample > pen.maxSample)
                    {
                        pen.maxSample = sample;
                    }
                    if (sample < pen.minSample)
                    {
                        pen.minSample = sample;
                    }

                    // Calculate the max and min for autoscale
                    if (pen.autoScale)
                    {
                        // Adds a 2% margin of the range on each side, for example samples 10..60
                        // give a scale of 9..61.
                        pen.scaleMax = pen.maxSample + (pen.maxSample - pen.minSample) * 0.02;
                        pen.scaleMin = pen.minSample - (pen.maxSample - pen.minSample) * 0.02;
                        // A zero range (one sample, or all samples equal) falls back to a fixed
                        // scale of -1..1.
                        if (pen.scaleMin == pen.scaleMax)
                        {
                            pen.scaleMax = 1.0;
                            pen.scaleMin = -1.0;
                        }
                    }
                    else
                    {
                        // Cut off the samples that go beyond the min and max values
                        if (sample > pen.scaleMax)
                        {
                            sample = pen.scaleMax;
                        }
                        else if (sample < pen.scaleMin)
                        {
                            sample = pen.scaleMin;
                        }
                    }

                    // Adds the sample to the end
                    pen.data[pen.indexToUpdate] = sample;
                    pen.indexToUpdate++;
                    // rollover is set the first time the write index reaches capacity and is never
                    // cleared. For example, the 200th sample with capacity 200 sets it, and the
                    // index wraps to 0.
                    if (pen.rollover == false && pen.indexToUpdate == this.capacity)
                    {
                        pen.rollover = true;
                    }
                    pen.indexToUpdate %= this.capacity;

                    // Invalidates the graph so that it can be repainted
                    graphPanel.Invalidate(false);

                    // Exits early
                    return;
                }
            }
        }

        /// <summary>
        /// Updates the graph with a new sample.
        /// </summary>
        /// <param name="penIndex">The index to the graph</param>
        /// <param name="sample">A sample</param>
        public void UpdatePenData(int penIndex, double sample)
        {
            GraphPen pen;

             // Checks the pen index
            if (penIndex < pens.Count && penIndex >= 0)
            {
                pen = pens[penIndex];

                // Updates the sample
                // Check the sample for the min and max value
                if (sample > pen.maxSample)
                {
                    pen.maxSample = sample;
                }
                if (sample < pen.minSample)
                {
                    pen.minSample = sample;
                }

                // Calculate the max and min for autoscale
                if (pen.autoScale)
                {
                    // 2% margin on each side, as in the name-based overload.
                    pen.scaleMax = pen.maxSample + (pen.maxSample - pen.minSample) * 0.02;
                    pen.scaleMin = pen.minSample - (pen.maxSample - pen.minSample) * 0.02;
                    // A zero range falls back to -1..1.
                    if (pen.scaleMin == pen.scaleMax)
                    {
                        pen.scaleMax = 1.0;
                        pen.scaleMin = -1.0;
                    }
                }
                else
                {
                    // Cut off the samples that go beyond the min and max values
                    if (sample > pen.scaleMax)
                    {
                        sample = pen.scaleMax;
                    }
                    else if (sample < pen.scaleMin)
                    {
                        sample = pen.scaleMin;
                    }
                }

                // Adds the sample to the end
                pen.data[pen.indexToUpdate] = sample;
                pen.indexToUpdate++;
                // Set once when the buffer first fills. The index then wraps to 0.
                if (pen.rollover == false && pen.indexToUpdate == this.capacity)
                {
                    pen.rollover = true;
                }
                pen.indexToUpdate %= this.capacity;

                // Invalidates the graph so that it can be repainted
                graphPanel.Invalidate(false);
            }
        }

        #endregion

        /// <summary>
        /// Toggles the visibility of a pen.
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">Parameters</param>
        private void listview_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the state changes, so CurrentValue is the old state and
            // visibility becomes its opposite.
            pens[e.Index].visible = (e.CurrentValue == CheckState.Checked) ? false : true;
            graphPanel.Invalidate(false);
        }

        #region Internal class GraphPen declaration

        /// <summary>
        /// This class represents a single graph. It is a trace that has values to be plotted.
        /// </summary>
        public class GraphPen
        {
            // A string description of the graph
            public string name;

            // Minimum vertical value
            public double scaleMin;

            // Maximum vertical value
            public double scaleMax;

            // The color of the graph
            public Color color;

            // Array of graph data
            public double[] data;

            // The location where the sample should be updated
            public int indexToUpdate;

            // Indicates if the array was filled already to make it roll over
            public bool rollover;

            // Hides or displays the pen 
            public bool visible;

            // Indicates if the pen is an autoscale pen
            public bool autoScale;

            // Minimum and maximum values of the traces
            public double minSample;
            public double maxSample;
        }

        #endregion

        /// <summary>
        /// Accessor and mutator of an external object that the client can attach to
        /// the graph for its own management.
        /// </summary>
        public Object Index
        {
            // Holds any object for the caller. The control itself never reads it.
            get { return externalObject; }
            set { externalObject = value; }
        }

        /// <summary>
        /// Selects a range of data to display.
        /// </summary>
        /// <param name="sender">The combobox firing this event</param>
        /// <param name="e">Parameters</param>
        private void displayCombobox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Set the number of samples to display
            int selectedIndex = displayCombobox.SelectedIndex;
            switch (selectedIndex)
            {
                // Integer division, for example capacity 200 gives windows of 200, 100, 50 and 20
                // samples.
                case 0: displaySampleCount = capacity; break;
                case 1: displaySampleCount = capacity / 2; break;
                case 2: displaySampleCount = capacity / 4; break;
                case 3: displaySampleCount = capacity / 10; break;
            }

            // Sets the start of the sampling area
            startOffset = capacity - displaySampleCount;

            // Plot it now
            graphPanel.Invalidate(true);
        }

        /// <summary>
        /// Selects the width of the x-grid.
        /// </summary>
        /// <param name="sender">The combobox firing this event</param>
        /// <param name="e">Parameters</param>
        private void xGridWidthCombobox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Set the x grid width
            xGridSampleCount = Convert.ToInt32(
                xGridWidthCombobox.Items[xGridWidthCombobox.SelectedIndex]);

            // Plot it now
            graphPanel.Invalidate(true);
        }

        /// <summary>
        /// Moves the sample window to the left
        /// </summary>
        /// <param name="sender">The button firing this event</param>
        /// <param name="e">Parameters</param>
        private void leftButton_Click(object sender, EventArgs e)
        {
            // Move three quarters of the current window
            startOffset -= displaySampleCount * 3 / 4;
            if (startOffset < 0)
                startOffset = 0;

            //Plot it now
            graphPanel.Invalidate(true);
        }

        /// <summary>
        /// Moves the sample window to the right 
        /// </summary>
        /// <param name="sender">The button firing this event</param>
        /// <param name="e">Parameters</param>
        private void rightButton_Click(object sender, EventArgs e)
        {
            // Move three quarters of the current window
            startOffset += displaySampleCount * 3 / 4;
            // Keeps the window from running past the end of the buffer.
            if (startOffset + displaySampleCount > capacity)
            {
                startOffset = capacity - displaySampleCount;
            }
            
            // Plot it now
            graphPanel.Invalidate(true);
        }

        /// <summary>
        /// Moves the sample window to the start
        /// </summary>
        /// <param name="sender">The button firing this event</param>
        /// <param name="e">Parameters</param>
        private void goStartButton_Click(object sender, EventArgs e)
        {
            // Show from the beginning
            startOffset = 0;

            // Plot it now
            graphPanel.Invalidate(true);
        }

        /// <summary>
        /// Moves the sample window to the end
        /// </summary>
        /// <param name="sender">The button firing this event</param>
        /// <param name="e">Parameters</param>
        private void goEndButton_Click(object sender, EventArgs e)
        {
            // Show from the end
            startOffset = capacity - displaySampleCount;

            // Plot it now
            graphPanel.Invalidate(true);
        }

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.pensListview = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.label1 = new System.Windows.Forms.Label();
            this.capacityTextbox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.displayCombobox = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.xGridWidthCombobox = new System.Windows.Forms.ComboBox();
            this.leftButton = new System.Windows.Forms.Button();
            this.rightButton = new System.Windows.Forms.Button();
            this.goStartButton = new System.Windows.Forms.Button();
            this.goEndButton = new System.Windows.Forms.Button();
            this.graphPanel = new VeltaDex.GUIControls.DataGraph.DoubleBufferPanel();
            this.SuspendLayout();
            // 
            // pensListview
            // 
            this.pensListview.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pensListview.CheckBoxes = true;
            this.pensListview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                        this.columnHeader1,
                        this.columnHeader4,
                        this.columnHeader2,
                        this.columnHeader3});
            this.pensListview.GridLines = true;
            this.pensListview.Location = new System.Drawing.Point(12, 476);
            this.pensListview.MultiSelect = false;
            this.pensListview.Name = "pensListview";
            this.pensListview.Size = new System.Drawing.Size(740, 93);
            this.pensListview.TabIndex = 1;
            this.pensListview.UseCompatibleStateImageBehavior = false;
            this.pensListview.View = System.Windows.Forms.View.Details;
            this.pensListview.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listview_ItemCheck);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Pen Name";
            this.columnHeader1.Width = 150;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Color";
            this.columnHeader4.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader4.Width = 80;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Minimum";
            this.columnHeader2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeader2.Width = 80;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Maximum";
            this.columnHeader3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeader3.Width = 80;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 457);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(76, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Data capacity:";
            // 
            // capacityTextbox
            // 
            this.capacityTextbox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.capacityTextbox.Location = new System.Drawing.Point(84, 454);
            this.capacityTextbox.Name = "capacityTextbox";
            this.capacityTextbox.ReadOnly = true;
            this.capacityTextbox.Size = new System.Drawing.Size(49, 20);
            this.capacityTextbox.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(135, 457);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(44, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Display:";
            // 
            // displayCombobox
            // 
            this.displayCombobox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.displayCombobox.FormattingEnabled = true;
            this.displayCombobox.Items.AddRange(new object[] {
                        "All",
                        "Half",
                        "Quarter",
                        "One Tenth"});
            this.displayCombobox.Location = new System.Drawing.Point(185, 453);
            this.displayCombobox.Name = "displayCombobox";
            this.displayCombobox.Size = new System.Drawing.Size(77, 21);
            this.displayCombobox.TabIndex = 5;
            this.displayCombobox.SelectionChangeCommitted += new System.EventHandler(this.displayCombobox_SelectionChangeCommitted);
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(265, 457);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(70, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "X-Grid Width:";
            // 
            // xGridWidthCombobox
            // 
            this.xGridWidthCombobox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.xGridWidthCombobox.FormattingEnabled = true;
            this.xGridWidthCombobox.Items.AddRange(new object[] {
                        "10",
                        "20",
                        "30",
                        "40",
                        "50",
                        "100"});
            this.xGridWidthCombobox.Location = new System.Drawing.Point(341, 453);
            this.xGridWidthCombobox.Name = "xGridWidthCombobox";
            this.xGridWidthCombobox.Size = new System.Drawing.Size(59, 21);
            this.xGridWidthCombobox.TabIndex = 7;
            this.xGridWidthCombobox.SelectionChangeCommitted += new System.EventHandler(this.xGridWidthCombobox_SelectionChangeCommitted);
            // 
            // leftButton
            // 
            this.leftButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.leftButton.Location = new System.Drawing.Point(435, 451);
            this.leftButton.Name = "leftButton";
            this.leftButton.Size = new System.Drawing.Size(30, 23);
            this.leftButton.TabIndex = 8;
            this.leftButton.Text = "<";
            this.leftButton.UseVisualStyleBackColor = true;
            this.leftButton.Click += new System.EventHandler(this.leftButton_Click);
            // 
            // rightButton
            // 
            this.rightButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.rightButton.Location = new System.Drawing.Point(465, 451);
            this.rightButton.Name = "rightButton";
            this.rightButton.Size = new System.Drawing.Size(30, 23);
            this.rightButton.TabIndex = 9;
            this.rightButton.Text = ">";
            this.rightButton.UseVisualStyleBackColor = true;
            this.rightButton.Click += new System.EventHandler(this.rightButton_Click);
            // 
            // goStartButton
            // 
            this.goStartButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.goStartButton.Location = new System.Drawing.Point(406, 451);
            this.goStartButton.Name = "goStartButton";
            this.goStartButton.Size = new System.Drawing.Size(30, 23);
            this.goStartButton.TabIndex = 10;
            this.goStartButton.Text = "|<";
            this.goStartButton.UseVisualStyleBackColor = true;
            this.goStartButton.Click += new System.EventHandler(this.goStartButton_Click);
            // 
            // goEndButton
            // 
            this.goEndButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.goEndButton.Location = new System.Drawing.Point(495, 451);
            this.goEndButton.Name = "goEndButton";
            this.goEndButton.Size = new System.Drawing.Size(30, 23);
            this.goEndButton.TabIndex = 11;
            this.goEndButton.Text = ">|";
            this.goEndButton.UseVisualStyleBackColor = true;
            this.goEndButton.Click += new System.EventHandler(this.goEndButton_Click);
            // 
            // graphPanel
            // 
            this.graphPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.graphPanel.BackColor = System.Drawing.SystemColors.Window;
            this.graphPanel.Location = new System.Drawing.Point(12, 1);
            this.graphPanel.Name = "graphPanel";
            this.graphPanel.Size = new System.Drawing.Size(740, 447);
            this.graphPanel.TabIndex = 0;
            // 
            // DataGraph
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.goEndButton);
            this.Controls.Add(this.goStartButton);
            this.Controls.Add(this.rightButton);
            this.Controls.Add(this.leftButton);
            this.Controls.Add(this.xGridWidthCombobox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.displayCombobox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.capacityTextbox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pensListview);
            this.Controls.Add(this.graphPanel);
            this.Name = "DataGraph";
            this.Size = new System.Drawing.Size(764, 570);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Double buffer panel

        /// <summary>
        /// This class represents a panel that is double buffered to minimize the flashing effects.
        /// </summary>
        public class DoubleBufferPanel : Panel
        {
            /// <summary>
            /// Creates a whole new class
            /// </summary>
            public DoubleBufferPanel()
            {
                this.DoubleBuffered = true;
            }
            
            /// <summary>
            /// Override the default behavior; we don't want to mess with this because automatic
            /// drawing will destroy the double buffering effects; we should only draw th content 
            /// in OnPaint event as usual
            /// </summary>
            /// <param name="e">Event parameters</param>
            protected override void OnPaintBackground(PaintEventArgs e)
            {
                // graphPanel_Paint fills the whole client area itself, so no separate background
                // pass is needed.
                return; // Doing nothing
            }

            /// <summary>
            /// Though OnPaintBackground is disabled, this function is similar and called
            /// when a panel is resized. We have the same problem, asking the painting to
            /// be done very quickly.
            /// </summary>
            /// <param name="eventargs">Event parameters</param>
            protected override void OnResize(EventArgs eventargs)
            {
                // Repaints the whole panel because the plot layout depends on the client size.
                this.Invalidate(false);
            }
        }
        #endregion
    }
}
