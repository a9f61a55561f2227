using System;
using System.IO;
using Galil;
using VeltaDex.Hosts;
using VeltaDex.Motion;
using Xunit;

namespace VeltaDex.Tests
{
    public class MotionTests : IDisposable
    {
        /// <summary>BaseDMCMotion is abstract; this opens its protected helpers to the tests.</summary>
        class Motion : BaseDMCMotion
        {
            public void Init() { InitController(0); }
            public string Send(string message) { return SendMessage(message); }
            public double Query(string name) { return QueryVariable(name); }
            public bool Exists(string name) { return VariableExists(name); }
            public void WaitThread(int n) { WaitForThreadAvailable(n, TimeSpan.FromSeconds(10)); }
            public void Wait(string axes) { WaitForMotionComplete(axes); }
            public long Motor(string axis) { return GetMotorPosition(axis); }
            public long Encoder(string axis) { return GetEncoderPosition(axis); }
        }

        readonly Motion motion = new Motion();

        public MotionTests()
        {
            Machine.ResetMotion();
            Machine.SetMotionTimeScale(1000);
        }

        public void Dispose()
        {
            Machine.GalilResponding = true;
            motion.Dispose();
            Machine.SetMotionTimeScale(1);
        }

        [Fact]
        public void CarriageHomesThenMovesToAPositionThatReadsBack()
        {
            motion.Init();
            Assert.Equal(0, motion.Query("carHomed"));

            motion.Send("carHmCt=778800;carHmLn=3352800");
            motion.Send("XQ #HOMEC,1");
            motion.WaitThread(1);

            Assert.Equal(1, motion.Query("carHomed"));
            Assert.Equal(3352800, motion.Encoder("Z"));

            // 30 inches at 5900 motor counts per inch.
            motion.Send("PA ,,177000;BG Z");
            motion.Wait("Z");

            Assert.Equal(177000, motion.Motor("Z"));
            Assert.Equal(30 * 25400, motion.Encoder("Z"));
            Assert.Equal(motion.Encoder("Z"), Machine.CarriageLinearEncoderCounts);
        }

        [Fact]
        public void GantryMovesToAbsoluteMotorCounts()
        {
            motion.Init();
            motion.Send("XQ #HOMEG,2");
            motion.WaitThread(2);

            motion.Send("PA 203200,203210;BG XY");
            motion.Wait("XY");

            Assert.Equal(203200, motion.Motor("X"));
            Assert.Equal(203210, motion.Motor("Y"));
            // 10 inches of travel on the 25400-per-inch linear encoders.
            Assert.Equal(254000, motion.Encoder("X"));
        }

        [Fact]
        public void ControllerThatDoesNotAnswerGivesDMCCommException()
        {
            Machine.GalilResponding = false;
            Assert.Throws<DMCCommException>(() => motion.Init());

            Machine.GalilResponding = true;
            motion.Init();
            Machine.GalilResponding = false;
            Assert.Throws<DMCCommException>(() => motion.Send("MG _TPZ"));
            Assert.Throws<DMCCommException>(() => motion.ResetController());
        }

        [Fact]
        public void FirmwareDownloadBurnsADmcProgramAndRefusesOtherFiles()
        {
            string program = Path.GetTempFileName();
            string factory = Path.GetTempFileName();
            try
            {
                motion.Init();
                File.WriteAllText(program, "#AUTO\r\ntestVar=7\r\nEN\r\n");
                Assert.True(motion.DownloadAndBurnFirmware(program));
                motion.ResetController();

                Assert.Equal(7, motion.Query("testVar"));
                Assert.False(motion.Exists("carHomed"));

                File.WriteAllBytes(program, new byte[] { 0x7F, 0x45, 0x4C, 0x46, 0, 1 });
                Assert.False(motion.DownloadAndBurnFirmware(program));
                Assert.False(motion.DownloadAndBurnFirmware(program + ".missing"));
            }
            finally
            {
                File.WriteAllText(factory, DMCController.FactoryProgram);
                motion.DownloadAndBurnFirmware(factory);
                motion.ResetController();
                File.Delete(program);
                File.Delete(factory);
            }
        }
    }
}
