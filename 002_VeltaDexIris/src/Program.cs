using System;
using System.Threading;
using System.Windows.Forms;
using VeltaDex.Global;

namespace VeltaDex.Iris
{
    /// <summary>
    /// Entry point of the T1000 control program.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Runs the start checks, builds the main form and runs it. A constructor that could not
        /// load the configuration has already told the operator and set exiting, so nothing runs.
        /// Exceptions that escape a UI-thread handler (the start-up timer tick among them) go to
        /// IrisGUI.Shutdown, which reports them and shuts the printer down.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            ProgramStartCheck.CheckOfficialRelease();
            ProgramStartCheck.FrameworkVersionCheck();

            IrisGUI gui = new IrisGUI();
            if (gui.exiting)
                return;

            Application.ThreadException += delegate(object sender, ThreadExceptionEventArgs e) { gui.Shutdown(e.Exception); };
            Application.Run(gui);
        }
    }
}
