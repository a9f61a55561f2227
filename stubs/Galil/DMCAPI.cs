// Stand-in for Galil's .NET wrapper over dmc32.dll (class Galil.DMCAPI): the six members that
// VeltaDex.Motion.BaseDMCMotion calls, passed to the simulated controller in DMCController.cs.
// Like the vendor's wrapper it signals failures with exceptions: when the controller does not
// answer (Machine.GalilResponding false), when it is not open, and for a command it refuses.
using System;
using System.IO;
using System.Threading;
using VeltaDex.Hosts;

namespace Galil
{
    public class DMCAPI
    {
        bool open;

        public DMCAPI()
        {
        }

        void CheckAnswering()
        {
            if (!Machine.GalilResponding)
            {
                throw new TimeoutException("Time-out waiting for the controller's response.");
            }
        }

        void CheckOpen()
        {
            CheckAnswering();
            if (!open)
            {
                throw new InvalidOperationException("The controller has not been opened.");
            }
        }

        /// <summary>Connects to the controller (there is one, whatever the index).</summary>
        public void apiOpen(int controllerIndex, IntPtr hwnd)
        {
            CheckAnswering();
            open = true;
            Machine.StartMotionTimer();
        }

        public void apiClose()
        {
            open = false;
        }

        /// <summary>Resets the controller: motion and threads stop, the burned program is reloaded and run.</summary>
        public void apiReset()
        {
            CheckOpen();
            DMCController.Instance.PowerOn();
        }

        /// <summary>Sends a command string and gives the controller's text reply (never null).</summary>
        public string sCommand(string command)
        {
            CheckOpen();
            return DMCController.Instance.Command(command);
        }

        /// <summary>Puts the program in a .dmc file into the controller's memory.</summary>
        public void apiDownloadAppProgramFromFile(string file, string label)
        {
            CheckOpen();
            DMCController.Instance.Download(File.ReadAllText(file));
        }

        /// <summary>Blocks until the named axes (e.g. "XY") have stopped.</summary>
        public void apiWaitForMotionComplete(string axes, bool dispatchMessages)
        {
            while (true)
            {
                CheckOpen();
                bool moving = false;
                lock (Machine.MotionLock)
                {
                    Machine.UpdateMotion();
                    foreach (char letter in axes)
                    {
                        MotionAxis axis = Machine.MotionAxisByName(letter);
                        if (axis == null)
                        {
                            throw new ArgumentException("Invalid axis: " + letter);
                        }
                        moving |= axis.Moving;
                    }
                }
                if (!moving)
                {
                    return;
                }
                Thread.Sleep(2);
            }
        }
    }
}
