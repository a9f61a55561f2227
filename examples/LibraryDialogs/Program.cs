using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VeltaDex.GUIControls;

namespace VeltaDex.Examples
{
    /// <summary>
    /// Opens, one after the other, the library's dialogs and controls that IrisGUI never opens,
    /// against the stand-ins: the password entry and change dialogs (password "example"), the
    /// USBXpress and Cypress device lists (they list the simulated boards), the .velvovo file
    /// panel showing the file given as the first argument (else the shipped nozzle-test image) and
    /// a data graph fed with a sine wave.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            string hash = SecurityUtils.GetSHA1Base64HashString("example");
            Console.WriteLine("Password: {0}", PasswordEntryDialog.ShowPasswordDialog(hash));
            using (PasswordChangeDialog change = new PasswordChangeDialog(hash))
            {
                change.ShowDialog();
                Console.WriteLine("Changed: {0}", !change.Canceled);
            }
            ShowControl("USBXpress devices", new USBXpressDeviceList());
            ShowControl("Cypress devices", new CypressEZUsbDeviceList());
            // The panel is told of the selected file and of the closing, as a dialog showing it would.
            string image = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "../../../../002_VeltaDexIris/install/diagnostic prints/IQ-Hex-JetID.velvovo");
            // The panel lower-cases the path it opens (Windows paths are case-blind), so it is given
            // a lower-case copy in the temporary folder.
            string copy = Path.Combine(Path.GetTempPath(), Path.GetFileName(image).ToLowerInvariant());
            File.Copy(image, copy, true);
            using (OpenVELVOVOFileDialog file = new OpenVELVOVOFileDialog())
            {
                file.OnFileNameChanged(copy);
                ShowControl("Open a .velvovo file", file);
                file.OnClosingDialog();
            }
            File.Delete(copy);

            DataGraph graph = new DataGraph();
            graph.AddPen("sine", -1.0, 1.0, Color.Blue);
            for (int i = 0; i < 200; i++)
            {
                graph.UpdatePenData("sine", Math.Sin(i / 10.0));
            }
            graph.ShowForm("Data graph");
            Application.Run(graph.FindForm());
        }

        static void ShowControl(string title, Control control)
        {
            using (Form form = new Form { Text = title, ClientSize = control.Size })
            {
                control.Dock = DockStyle.Fill;
                form.Controls.Add(control);
                form.ShowDialog();
            }
        }
    }
}
