using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DoubleBoardLib;
using VeltaDex.Hosts;
using VeltaDex.Ink;
using VeltaDex.Iris;
using VeltaDex.Iris.Head;
using Xunit;

namespace VeltaDex.Tests
{
    /// <summary>
    /// The tending boards through ZenlaVoTending and T1000InkControl, as InitTendingManager joins
    /// them. The simulated heater and vacuum boards are watched through a frame-recording wrapper;
    /// frames are read by byte offset (byte 0 opcode, byte 1 size, payload from byte 2).
    /// </summary>
    public class TendingTests
    {
        /// <summary>
        /// Records every frame a board gets and can rewrite its replies.
        /// </summary>
        class Spy : XpressBoard
        {
            readonly XpressBoard inner;
            public readonly List<byte[]> Frames = new List<byte[]>();
            public Func<byte[], byte[]> EditReply;

            public Spy(XpressBoard inner) : base(inner.SerialNumber, inner.Description) { this.inner = inner; }

            public override byte[] Answer(byte[] frame)
            {
                lock (Frames) Frames.Add((byte[])frame.Clone());
                if (!Plugged) return null;
                byte[] reply = inner.Answer(frame);
                return (reply != null && EditReply != null) ? EditReply(reply) : reply;
            }

            public bool Saw(Func<byte[], bool> match)
            {
                lock (Frames) return Frames.Any(match);
            }
        }

        static Spy SpyOn(string prefix)
        {
            lock (Machine.XpressBoards)
            {
                int i = Machine.XpressBoards.FindIndex(b => b.SerialNumber.StartsWith(prefix));
                Spy spy = new Spy(Machine.XpressBoards[i]);
                Machine.XpressBoards[i] = spy;
                return spy;
            }
        }

        static bool WaitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (condition()) return true;
                Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>
        /// Runs a test in its own domain, whose application config is VeltaDexIris.exe.config as the
        /// program's is (IrisInkModuleSettings reads its section from there), with fresh stand-ins.
        /// </summary>
        internal static void InIrisDomain(CrossAppDomainDelegate test)
        {
            AppDomainSetup setup = new AppDomainSetup
            {
                ApplicationBase = ConfigTests.Shipped,
                ConfigurationFile = Path.Combine(ConfigTests.Shipped, "VeltaDexIris.exe.config"),
            };
            AppDomain domain = AppDomain.CreateDomain("iris-tending", null, setup);
            try
            {
                Runner runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
                string failure = runner.Run(test);
                Assert.True(failure == null, failure);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>Runs a test in its domain; xunit's exceptions cannot cross domains, so their text comes back.</summary>
        class Runner : MarshalByRefObject
        {
            public string Run(CrossAppDomainDelegate test)
            {
                try
                {
                    test();
                    return null;
                }
                catch (Exception e)
                {
                    return e.ToString();
                }
            }
        }

        /// <summary>
        /// Built from a copy of the shipped config files, as InitIris builds it. The exe folder must be
        /// set first: under the test runner it is the runner's, where a missing file shows a modal box.
        /// </summary>
        static ZenlaVoTending NewTending()
        {
            string folder = ConfigTests.CopyShippedFolder();
            Directory.CreateDirectory(Path.Combine(folder, "fpga"));
            foreach (string file in Directory.GetFiles(Path.Combine(ConfigTests.Shipped, "fpga")))
                File.Copy(file, Path.Combine(folder, "fpga", Path.GetFileName(file)));
            Directory.SetCurrentDirectory(folder);
            IrisGlobalConfigObject.executableFolderPath = folder + Path.DirectorySeparatorChar;
            IrisGlobalConfigObject config = new IrisGlobalConfigObject();
            Assert.False(IrisGlobalConfigObject.configError);
            IrisCarriage carriage = new IrisCarriage(config.HeadDefinitions.HeadProperties);
            return new ZenlaVoTending(config.CarriageSettings, config.HeadDefinitions, config.InkModuleSettings.Settings,
                carriage.CarriageController.VoltageController, true, false);
        }

        /// <summary>Heater GetData reply: the float mask follows 18 ADC bytes, 9 status bytes and two set points.</summary>
        const int InkLowStatusOffset = 2 + 18 + 9 + 4;

        static Func<byte[], byte[]> Floats(ushort bits)
        {
            return reply =>
            {
                if (reply[0] == 0x08)
                {
                    reply[InkLowStatusOffset] = (byte)bits;
                    reply[InkLowStatusOffset + 1] = (byte)(bits >> 8);
                }
                return reply;
            };
        }

        [Fact]
        public void HeadTargetsReachTheHeaterBoardAndComeBackInTheTendingLoop()
        {
            InIrisDomain(HeadTargetsReachTheHeaterBoardAndComeBackInTheTendingLoopIn);
        }

        static void HeadTargetsReachTheHeaterBoardAndComeBackInTheTendingLoopIn()
        {
            Machine.Reset();
            Spy heater = SpyOn("irisheater_");
            ZenlaVoTending tending = NewTending();
            tending.StartUpdateThread();
            try
            {
                tending.UpdateHeadTemps(40, 35);

                short target0 = TemperatureResistanceLookup.TemperatureToCount(40);
                short target1 = TemperatureResistanceLookup.TemperatureToCount(35);
                // SetSupplyConfig: offset0 (2), Supply0 RunCycle (4), Target (6); offset1 (13), Supply1 RunCycle (15), Target (17).
                Assert.True(heater.Saw(f => f[0] == 0x04 && BitConverter.ToInt16(f, 6) == target0 && BitConverter.ToInt16(f, 17) == target1));
                Assert.True(WaitFor(() => Math.Abs(tending.Water0Temp - 40) < 1 && Math.Abs(tending.Water1Temp - 35) < 1, 10));
            }
            finally
            {
                tending.Dispose();
            }
        }

        [Fact]
        public void ColourPurgeRunsItsPurgeGroupAndRaisesPurgeDone()
        {
            InIrisDomain(ColourPurgeRunsItsPurgeGroupAndRaisesPurgeDoneIn);
        }

        static void ColourPurgeRunsItsPurgeGroupAndRaisesPurgeDoneIn()
        {
            Machine.Reset();
            Spy vacuum = SpyOn("irisvacuum_");
            T1000InkControl ink = new T1000InkControl(2.5, 7, 8, 2.5, 7, 8);
            List<InkRunDoneEventArgs> done = new List<InkRunDoneEventArgs>();
            ink.PurgeDoneEvent += (s, e) => done.Add(e);

            Assert.False(ink.Purge("cmyk", TimeSpan.FromMilliseconds(500)));

            // PurgeSet (5): purge group 0 gets 5 tenths, group 1 is left alone.
            Assert.True(vacuum.Saw(f => f[0] == 5 && f[2] == 5 && f[3] == 255));
            Assert.Equal(0, done.Single().HeadNumber);
            ink.Dispose();
        }

        [Fact]
        public void AutofillFillsOnlyATankWhoseFloatReadsLow()
        {
            InIrisDomain(AutofillFillsOnlyATankWhoseFloatReadsLowIn);
        }

        static void AutofillFillsOnlyATankWhoseFloatReadsLowIn()
        {
            Machine.Reset();
            Spy heater = SpyOn("irisheater_");
            Spy vacuum = SpyOn("irisvacuum_");
            // FloatData reads a clear bit as Wet, which the tending code takes as Ok (full); a set bit as Dry (low).
            heater.EditReply = Floats(0);
            ZenlaVoTending tending = NewTending();
            tending.AutoFillEnabled = true;
            tending.StartUpdateThread();
            try
            {
                // PumpSet (3) with a pulse on cyan's fill pump 0.
                Func<byte[], bool> cyanFill = f => f[0] == 3 && f[2] > 0 && f[2] < 254;

                Thread.Sleep(4000);
                Assert.False(vacuum.Saw(cyanFill));

                heater.EditReply = Floats(0x0001);
                Assert.True(WaitFor(() => vacuum.Saw(cyanFill), 10));
            }
            finally
            {
                tending.Dispose();
            }
        }

        [Fact]
        public void UnpluggedHeaterBoardRaisesHeaterModuleAbsent()
        {
            InIrisDomain(UnpluggedHeaterBoardRaisesHeaterModuleAbsentIn);
        }

        static void UnpluggedHeaterBoardRaisesHeaterModuleAbsentIn()
        {
            Machine.Reset();
            ZenlaVoTending tending = NewTending();
            ManualResetEvent absent = new ManualResetEvent(false);
            tending.HeaterModuleAbsentEvent += (s, e) => absent.Set();
            tending.StartUpdateThread();
            try
            {
                Machine.XpressBoards.First(b => b.SerialNumber.StartsWith("irisheater_")).Plugged = false;
                Assert.True(absent.WaitOne(TimeSpan.FromSeconds(30)));
            }
            finally
            {
                tending.Dispose();
            }
        }
    }
}
