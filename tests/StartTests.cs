using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using VeltaDex.Hosts;
using VeltaDex.Iris;
using Xunit;

namespace VeltaDex.Tests
{
    /// <summary>
    /// Starts the program as Main does, IrisGUI in an application message loop, in a domain whose
    /// configuration is the exe's own, against the stand-ins; answers the home prompts with No, waits
    /// for the start to complete, and leaves through File > Exit.
    /// </summary>
    public class StartTests
    {
        static readonly string ExeFolder = Path.GetFullPath(Path.Combine(
            Path.GetDirectoryName(typeof(StartTests).Assembly.Location), "..", "..", "..", "002_VeltaDexIris", "bin", "Debug"));

        [Serializable]
        class Outcome
        {
            public string Status;
            public List<string> Boxes = new List<string>();
            public bool HeaterPowerOff, VacuumOff, Exited;
        }

        class Starter : MarshalByRefObject
        {
            public Outcome Run(string folder)
            {
                Outcome outcome = new Outcome();
                Directory.SetCurrentDirectory(folder);
                IrisGlobalConfigObject.executableFolderPath = folder + Path.DirectorySeparatorChar;
                IrisGUI gui = new IrisGUI();
                RichTextBox status = (RichTextBox)typeof(IrisGUI).GetField("status_RichTextBox",
                    BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gui);
                ToolStripMenuItem exit = (ToolStripMenuItem)typeof(IrisGUI).GetField("exitToolStripMenuItem1",
                    BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gui);
                DateTime giveUp = DateTime.Now.AddSeconds(60);
                Timer driver = new Timer { Interval = 100 };
                driver.Tick += delegate {
                    bool prompts = false;
                    List<Form> open = new List<Form>();
                    foreach (Form f in Application.OpenForms) open.Add(f);
                    foreach (Form f in open)
                    {
                        if (f == gui || !f.Visible) continue;
                        // Closing a Yes/No box answers No.
                        outcome.Boxes.Add(f.Text);
                        f.Close();
                        prompts = true;
                    }
                    if (!prompts && outcome.Status == null && status.Text.Contains("Printer initialization complete"))
                    {
                        outcome.Status = status.Text;
                        exit.PerformClick();
                    }
                    else if (DateTime.Now > giveUp)
                    {
                        driver.Stop();
                        Application.ExitThread();
                    }
                };
                driver.Start();
                Application.Run(gui);
                driver.Stop();
                outcome.Exited = outcome.Status != null && DateTime.Now < giveUp;
                MotionIOBoard board = Machine.Board<MotionIOBoard>();
                outcome.HeaterPowerOff = !board.LeftHeaterPower && !board.RightHeaterPower;
                outcome.VacuumOff = !board.TableVacuum0 && !board.TableVacuum1;
                return outcome;
            }
        }

        [Fact]
        public void ProgramStartsAgainstTheStandInsAndExitsThroughFileExit()
        {
            AppDomainSetup setup = new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(typeof(StartTests).Assembly.Location),
                ConfigurationFile = Path.Combine(ExeFolder, "VeltaDexIris.exe.config"),
            };
            AppDomain domain = AppDomain.CreateDomain("iris-start", null, setup);
            Outcome outcome;
            try
            {
                Starter starter = (Starter)domain.CreateInstanceAndUnwrap(typeof(Starter).Assembly.FullName, typeof(Starter).FullName);
                outcome = starter.Run(ExeFolder);
            }
            finally
            {
                AppDomain.Unload(domain);
            }

            Assert.NotNull(outcome.Status);
            Assert.Contains("Motion subsystem started", outcome.Status);
            Assert.Contains("Tending subsystem started", outcome.Status);
            Assert.Equal(new[] { "Home Carriage?", "Home Gantry?" }, outcome.Boxes);
            Assert.True(outcome.Exited);
            Assert.True(outcome.HeaterPowerOff);
            Assert.True(outcome.VacuumOff);
        }
    }
}
