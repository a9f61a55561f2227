/*
 * Builds a read-only two-column grid of name/value rows about the application: its own assembly
 * version, fixed build details, and the version of an already-loaded assembly named "veltadex" if
 * present. The constructor calls InitializeComponent first so the grid exists before rows are
 * added. The Load handler then sets the window icon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

namespace VeltaDex.Iris.Dialogs
{
    public class AboutDialog : Form
    {
        private IContainer components;
        private DataGridView about_DataGridView;
        private DataGridViewTextBoxColumn DataNameColumn;
        private DataGridViewTextBoxColumn DataValueColumn;

        public AboutDialog()
        {
            InitializeComponent();

            // Set the form title.
            Text = "T1000 Printer";

            // Gets the current version.
            Version assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;

            // Setup data cells with text.
            about_DataGridView.Rows.Add(new Object[] { "Version", assemblyVersion.ToString() });
            // These two values are fixed text rather than read from the assembly, so they do not
            // change between builds.
            about_DataGridView.Rows.Add(new Object[] { "Build Date", "Thu 06/06/2013 16:03:45.95" });
            about_DataGridView.Rows.Add(new Object[] { "Build Machine", "BUILD-PC01" });

            // Append the version of the printer library if it is loaded.
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            string assemblyName;
            // Only assemblies already loaded into the current domain are checked. Names are
            // lowercased, so "VeltaDex" also matches, and the loop stops at the first match.
            foreach (Assembly a in assemblies)
            {
                assemblyName = a.GetName().Name.ToLower();
                if (assemblyName == "veltadex")
                {
                    about_DataGridView.Rows.Add(new Object[] { "VeltaDex Version", a.GetName().Version.ToString() });
                    break;
                }
            }
        }

        private void AboutDialog_Load(object sender, EventArgs e)
        {
            // Set the window icon.
            Icon = Properties.Resources.T660_Icon_32x32_3;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            about_DataGridView = new DataGridView();
            DataNameColumn = new DataGridViewTextBoxColumn();
            DataValueColumn = new DataGridViewTextBoxColumn();
            ((ISupportInitialize)about_DataGridView).BeginInit();
            SuspendLayout();
            // 
            // about_DataGridView
            // 
            about_DataGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            about_DataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            about_DataGridView.ColumnHeadersVisible = false;
            about_DataGridView.Columns.AddRange(new DataGridViewColumn[] { DataNameColumn, DataValueColumn });
            about_DataGridView.Location = new Point(41, 39);
            about_DataGridView.Name = "about_DataGridView";
            about_DataGridView.ReadOnly = true;
            about_DataGridView.RowHeadersVisible = false;
            about_DataGridView.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            about_DataGridView.SelectionMode = DataGridViewSelectionMode.CellSelect;
            about_DataGridView.ShowCellErrors = false;
            about_DataGridView.ShowCellToolTips = false;
            about_DataGridView.ShowEditingIcon = false;
            about_DataGridView.ShowRowErrors = false;
            about_DataGridView.Size = new Size(452, 189);
            about_DataGridView.TabIndex = 1;
            // 
            // DataNameColumn
            // 
            DataNameColumn.HeaderText = "";
            DataNameColumn.Name = "DataNameColumn";
            DataNameColumn.ReadOnly = true;
            // 
            // DataValueColumn
            // 
            DataValueColumn.HeaderText = "";
            DataValueColumn.Name = "DataValueColumn";
            DataValueColumn.ReadOnly = true;
            // 
            // AboutDialog
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(540, 269);
            Controls.Add(about_DataGridView);
            Name = "AboutDialog";
            Text = "AboutDialog";
            Load += new EventHandler(AboutDialog_Load);
            ((ISupportInitialize)about_DataGridView).EndInit();
            ResumeLayout(false);
        }
    }
}
