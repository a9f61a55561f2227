using System.Windows.Forms;

namespace VeltaDex.GUIControls
{
        /// <summary>
        /// Declaration of the DatagridViewDB class. This double-buffered data grid view
        /// minimize flickering when updates are fired.
        /// </summary>
        public class DataGridViewDB : DataGridView
        {
            /// <summary>
            /// Constructor of the class.
            /// </summary>
            public DataGridViewDB() : base()
            {
                // Enabling double buffering reduces flicker when the grid repaints after frequent
                // updates.
                this.DoubleBuffered = true;
            }
    }
}
