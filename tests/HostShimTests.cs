using System.Threading;
using VeltaDex.GUIControls;
using Xunit;

namespace VeltaDex.Tests
{
    /// <summary>
    /// The user32/kernel32 calls of the library reach the stand-in library through VeltaDex.dll.config.
    /// </summary>
    public class HostShimTests
    {
        [Fact]
        public void NumericBoxKeysTurnIntoTheirCharacters()
        {
            Assert.Equal('5', GUITools.GetAsciiCharacter(0x35, 0x35));
            Assert.Equal('.', GUITools.GetAsciiCharacter(0xBE, 0xBE));
        }

        [Fact]
        public void HiPerfTimerMeasuresElapsedTime()
        {
            HiPerfTimer timer = new HiPerfTimer();
            timer.Start();
            Thread.Sleep(20);
            timer.Stop();
            Assert.InRange(timer.Duration, 0.015, 5.0);
        }
    }
}
