using System.Windows.Forms;

namespace VeltaDex.GUIControls
{
    /// <summary>
    /// A panel shown beside a file-open dialog to tell about the file under selection.
    /// OpenFileDialog is sealed, so the extension is a control of its own: whoever shows the
    /// dialog calls the hooks below when the selected file or folder changes and when the dialog
    /// closes. A derived panel overrides the hooks it needs.
    /// </summary>
    public class OpenFileDialogEx : UserControl
    {
        public OpenFileDialogEx()
        {
        }

        /// <summary>
        /// Called with the full path of the newly selected file.
        /// </summary>
        public virtual void OnFileNameChanged(string filePath)
        {
        }

        /// <summary>
        /// Called with the folder the dialog moved to.
        /// </summary>
        public virtual void OnFolderNameChanged(string folderName)
        {
        }

        /// <summary>
        /// Called when the dialog closes, so the panel can let go of what it shows.
        /// </summary>
        public virtual void OnClosingDialog()
        {
        }
    }
}
