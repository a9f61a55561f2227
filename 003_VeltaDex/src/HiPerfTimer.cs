using System.ComponentModel;
using System.Runtime.InteropServices;

/// <summary>
/// Summary description for HiPerfTimer.
/// </summary>
public class HiPerfTimer
{
	[DllImport("Kernel32.dll")]
	private static extern bool QueryPerformanceCounter(
		out long lpPerformanceCount);

	[DllImport("Kernel32.dll")]
	private static extern bool QueryPerformanceFrequency(
		out long lpFrequency);

	private long startTime, stopTime;
	private long freq;

	// Constructor
	public HiPerfTimer()
	{
		startTime = 0;
		stopTime  = 0;

		// The frequency is read once here; Duration divides by it, so the counter must be
		// supported or construction throws.
		if (QueryPerformanceFrequency(out freq) == false)
		{
			// high-performance counter not supported
				throw new Win32Exception();
		}
	}

	// Start the timer
	public void Start()
	{
		// lets do the waiting threads there work
		System.Threading.Thread.Sleep(0);
		// The return value is ignored; if the call fails, startTime keeps its earlier value.
		QueryPerformanceCounter(out startTime);
	}

	// Stop the timer
	public void Stop()
	{
		QueryPerformanceCounter(out stopTime);
	}

	public double Duration
	{
		get
		{
			// Counts divided by counts per second give seconds, for example 2,500,000 counts at
			// 10,000,000 per second is 0.25 s. Duration is meaningful only after Stop, and before
			// Stop it is negative or 0.
			return (double)(stopTime - startTime) / (double) freq;
		}
	}
}
