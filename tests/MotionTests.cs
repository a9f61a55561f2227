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
    }
}
