using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Galil;

namespace VeltaDex.Motion
{
	/// <summary>
	/// Designed to be an abstract base class for Moving and Enerdot; any motion-related object.
	/// </summary>
	/// <remarks>This class will bring together common resources such as threaded device wait methods,
	/// reporting classes, etc., that can be shared amungst all of the motion-related classes.</remarks>
	public abstract class BaseDMCMotion : IDisposable
	{
		/// <summary>
		/// Pointer to the Galil controller
		/// </summary>
		protected DMCAPI dmcObj;

		/// <summary>
		/// Message string used to query the running status of a thread
		/// </summary>
		private static readonly string[] threadRunningStrings = new string[4];

		/// <summary>
		/// Message string used to query the commanded POSITION of an axis motor
		/// </summary>
		private static readonly Dictionary<string, string> motorPositionStrings = new Dictionary<string, string>();

		/// <summary>
		/// Message string used to query the actual POSITION of an encoder
		/// </summary>
		private static readonly Dictionary<string, string> encoderPositionStrings = new Dictionary<string, string>();

		/// <summary>
		/// Message string used to query the current ERROR value of an axis motor
		/// </summary>
		private static readonly Dictionary<string, string> axisErrorStrings = new Dictionary<string, string>();

		/// <summary>
		/// String indicating a requested variable does not exist on the Galil controller
		/// </summary>
		private static readonly string variableErrorString = ":?9 Variable error.";

		/// <summary>
		/// Sets which characters to trim when parsing the Galil response into a value.
		/// Parse trims WhiteSpace and ':' by default; add '$' for hex value.
		/// </summary>
		static char[] parseTrimChars = { '\r', '\n', ':' };

		/// <summary>
		/// Set the 'Number' format to the en-US locale so that decimal points are always format using a '.'.
		/// </summary>
		static CultureInfo enUSCulture = CultureInfo.CreateSpecificCulture("en-US");
		
		/// <summary>
		/// Object for thread locking so the motion controller only receives one message at a time
		/// </summary>
		private object moveSyncLock = new object();

		/// <summary>
		/// Static constructor generates the predefined message strings
		/// </summary>
		static BaseDMCMotion()
		{
			// Builds one "MG _HXn;" query per controller thread 0 to 3; ThreadIsRunning indexes
			// this array, so a thread number outside 0 to 3 throws IndexOutOfRangeException.
			for (int i = 0; i < threadRunningStrings.Length; i++)
			{
				threadRunningStrings[i] = String.Format("MG _HX{0};", i);
			}
			// Both cases of each axis letter map to the same query so callers may pass 'x' or 'X';
			// any other key, including "XY", throws KeyNotFoundException.
			motorPositionStrings.Add("X", "MG _TPX;");
			motorPositionStrings.Add("Y", "MG _TPY;");
			motorPositionStrings.Add("Z", "MG _TPZ;");
			motorPositionStrings.Add("x", "MG _TPX;");
			motorPositionStrings.Add("y", "MG _TPY;");
			motorPositionStrings.Add("z", "MG _TPZ;");
			encoderPositionStrings.Add("X", "MG _TDX;");
			encoderPositionStrings.Add("Y", "MG _TDY;");
			encoderPositionStrings.Add("Z", "MG _TDZ;");
			encoderPositionStrings.Add("x", "MG _TDX;");
			encoderPositionStrings.Add("y", "MG _TDY;");
			encoderPositionStrings.Add("z", "MG _TDZ;");
			axisErrorStrings.Add("X", "MG _TEX;");
			axisErrorStrings.Add("Y", "MG _TEY;");
			axisErrorStrings.Add("Z", "MG _TEZ;");
			axisErrorStrings.Add("x", "MG _TEX;");
			axisErrorStrings.Add("y", "MG _TEY;");
			axisErrorStrings.Add("z", "MG _TEZ;");
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public BaseDMCMotion()
		{
			// The API object is created here but not opened; InitController must run before any
			// command reaches a controller.
			dmcObj = new DMCAPI();
		}

		#region Destructors

		/// <summary>
		/// Close failures are swallowed so disposal never throws; dmcObj is not cleared, so a
		/// second Dispose calls apiClose again.
		/// </summary>
		public void Dispose()
		{
			try
			{
				if (dmcObj != null)
				{
					dmcObj.apiClose();
				}
			}
			catch
			{
			}
		}

		#endregion

		#region Base Functionality

		protected virtual void InitController(int controllerIndex)
		{
			// Held for the whole open so no other thread can send a command to a half-opened
			// controller.
			lock (moveSyncLock)
			{
				if (dmcObj != null)
				{
					try
					{
						dmcObj.apiOpen(controllerIndex, System.IntPtr.Zero);
					}
					catch
					{
						// One retry only; the second failure is reported as DMCCommException and
						// the first exception is discarded.
						try
						{
							dmcObj.apiOpen(controllerIndex, System.IntPtr.Zero);
						}
						catch
						{
							throw new DMCCommException("The motion controller has failed to initialize.");
						}
					}
				}
			}
		}

		public void ResetController()
		{
			lock (moveSyncLock)
			{
				if (dmcObj != null)
				{
					// The retry runs in finally, so a second failure throws from there while the
					// lock is still held; the lock is released when the exception leaves the lock
					// block.
					bool retry = false;
					try
					{
						dmcObj.apiReset();
					}
					catch
					{
						retry = true;
					}
					finally
					{
						if (retry)
						{
							try
							{
								dmcObj.apiReset();
							}
							catch
							{
								throw new DMCCommException("The motion controller has failed to respond.");
							}
						}
					}
				}
			}
		}


		public virtual bool DownloadAndBurnFirmware(string firmwareFile)
		{
			lock (moveSyncLock)
			{
				// A missing file returns false without touching the controller.
				if (File.Exists(firmwareFile))
				{
					try
					{
						// The program is downloaded first and "BP;" then burns it, so a failed
						// download never reaches the burn; any exception from either step gives
						// false.
						dmcObj.apiDownloadAppProgramFromFile(firmwareFile, "");
						dmcObj.sCommand("BP;");
					}
					catch
					{
						return false;
					}
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Blocks and waits for motion to be complete on a specified set of axis
		/// </summary>
		/// <param name="axis">A string made up of any combination of axis letters in XYZ,
		/// for example, 'XYZ' or 'XZ'. Axis you don't send will not be watched.</param>
		protected void WaitForMotionComplete(string axis)
		{
			lock (moveSyncLock)
			{
				if (dmcObj != null)
				{
					try
					{
						// Blocks inside moveSyncLock, so every other command from this object
						// waits until the named axes stop.
						dmcObj.apiWaitForMotionComplete(axis, true);
					}
					catch
					{
						throw new DMCCommException("The motion controller has failed to respond.");
					}
				}
			}
		}

		/// <summary>
		/// Blocks and waits for a specified thread on the motion controller to report it's available
		/// </summary>
		/// <param name="threadNum">The thread number</param>
		/// <param name="timeout">How long to wait for the thread</param>
		/// <exception cref="DMCMotionException">The specified thread was busy for longer than the timeout.</exception>
		protected void WaitForThreadAvailable(int threadNum, TimeSpan timeout)
		{
			Stopwatch timer = new Stopwatch();
			timer.Start();
			// Polls every 5 ms; each poll takes moveSyncLock through SendMessage, so other
			// commands can run between polls. The timeout is checked only after a busy reply, so
			// an idle thread returns at once even with a zero timeout.
			while (ThreadIsRunning(threadNum))
			{
				if (timer.Elapsed > timeout)
				{
					throw new DMCMotionException(String.Format("Motion controller thread {0} was busy for longer than {1} seconds.",
						threadNum, timeout.TotalSeconds));
				}
				Thread.Sleep(5);
			}
			timer.Stop();
		}

		/// <summary>
		/// Checks to see if a thread on the motion controller is running
		/// </summary>
		/// <param name="threadNum">The thread number</param>
		/// <returns>True if thread is running, otherwise false.</returns>
		protected bool ThreadIsRunning(int threadNum)
		{
			string rVal = SendMessage(threadRunningStrings[threadNum]);
			if (rVal == null || rVal == "")
			{
				throw new DMCCommException("The motion controller has failed to respond.");
			}
			double threadState = ParseStringDouble(rVal);
			if (double.IsNaN(threadState))
			{
				throw new DMCCommException(String.Format("The motion controller returned an invalid value for '{0}'.", 
					threadRunningStrings[threadNum]));
			}
			// Any nonzero value, for example 1 or 2, counts as running; Convert.ToInt64 rounds, so
			// 0.4 reads as idle.
			if (Convert.ToInt64(threadState) == 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Send a message to the Galil DMC controller in turn ensuring that it starts and ends with ';'
		/// </summary>
		/// <param name="message">An ASCII message to the Galil</param>
		protected string SendMessage(string message)
		{
			lock (moveSyncLock)
			{
				int attempts = 0;
				string response = null;
				// Only the terminator is added; the summary's leading ';' is not.
				if (!message.EndsWith(";"))
				{
					message += ";";
				}
				// Up to 10 attempts with 25 ms between them, about 250 ms of sleeping in all. A
				// null reply without an exception also counts as a retry but does not raise
				// attempts or sleep.
				while ((attempts < 10) && (response == null))
				{
					try
					{
						response = dmcObj.sCommand(message);
					}
					catch
					{
						response = null;
						attempts++;
						Thread.Sleep(25);
					}
				}
				// An empty reply counts as a failure, so callers never receive "" and need not
				// test for it.
				if ((response == null) || (response == ""))
				{
					throw new DMCCommException("The motion controller failed to respond.");
				}
				else
				{
					return response;
				}
			}
		}

		/// <summary>
		/// A convenience function to set a Galil variable
		/// </summary>
		protected void SetVariable(string varName, double value)
		{
			// The value is formatted with en-US so '.' is always the decimal point, whatever the
			// machine locale.
			SendMessage(String.Format(enUSCulture, "{0}={1};", varName, value));
		}

		/// <summary>
		/// A convenience function to query a value from the Galil controller.
		/// </summary>
		/// <param name="varName">The Galil style variable to query.</param>
		/// <param name="retries">The number of times to retry on failure.</param>
		protected double QueryVariable(string varName, int retries)
		{
			String response = null;
			String command = String.Format("MG {0};", varName);
			// A reply starting with ":\r" is retried. With retries of 0 or less nothing is sent
			// and the method always throws.
			for (int i = 0; i < retries; i++)
			{
				if ((response != null) && (!response.StartsWith(":\r")))
				{
					break;
				}
				// SendMessage already retries internally, so each pass here can cost up to 10
				// command attempts.
				response = SendMessage(command);
			}
			if ((response == null) || (response.Length <= 0) || (response.StartsWith(":\r")))
			{
				throw new DMCCommException(String.Format(
					"Motion controller returned an invalid value for '{0}'.", varName));
			}
			double rVal = ParseStringDouble(response);
			if (Double.IsNaN(rVal))
			{
				throw new DMCCommException(String.Format(
					"Motion controller returned an invalid value for '{0}'.", varName));
			}
			return rVal;
		}

		/// <summary>
		/// A convenience function to query a value from the Galil controller.
		/// </summary>
		/// <param name="varName">The Galil style variable to query.</param>
		protected double QueryVariable(string varName)
		{
			return QueryVariable(varName, 10);
		}

		/// <summary>
		/// Convenience function to query a value then cast to long then return.
		/// </summary>
		/// <param name="varName">The Galil variable to query.</param>
		/// <param name="retries">The number of times to retry on failure.</param>
		protected long QueryLongVariable(string varName, int retries)
		{
			String response = null;
			String command = String.Format("MG {0};", varName);
			for (int i = 0; i < retries; i++)
			{
				if ((response != null) && (!response.StartsWith(":\r")))
				{
					break;
				}
				response = SendMessage(command);
			}
			if ((response == null) || (response.Length <= 0) || (response.StartsWith(":\r")))
			{
				throw new DMCCommException(String.Format(
					"Motion controller returned an invalid value for '{0}'.", varName));
			}
			double rVal = ParseStringDouble(response);
			if (Double.IsNaN(rVal))
			{
				throw new DMCCommException(String.Format(
					"Motion controller returned an invalid value for '{0}'.", varName));
			}
			// Convert.ToInt64 rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4; a value
			// outside the long range throws OverflowException.
			return Convert.ToInt64(rVal);
		}

		/// <summary>
		/// Convenience function to query a value then cast to long then return.
		/// </summary>
		/// <param name="varName">The Galil variable to query.</param>
		protected long QueryLongVariable(string varName)
		{
			return QueryLongVariable(varName, 10);
		}

		/// <summary>
		/// Gets the target position of the designated servo axis motor
		/// </summary>
		/// <param name="motorAxis">The servo axis, e.g. 'X'</param>
		/// <param name="retries">The number of times to retry on failure.</param>
		protected long GetMotorPosition(string motorAxis, int retries)
		{
			String response = null;
			for (int i = 0; i < retries; i++)
			{
				if ((response != null) && (!response.StartsWith(":\r")))
				{
					break;
				}
				// Same retry and parse rules as QueryLongVariable, with the command taken from the
				// per-axis table.
				response = SendMessage(motorPositionStrings[motorAxis]);
			}
			if ((response == null) || (response.Length <= 0) || (response.StartsWith(":\r")))
			{
				throw new DMCCommException(String.Format(
					"Motion controller returned an invalid value for '{0}'.", motorPositionStrings[motorAxis]));
			}
			double rVal = ParseStringDouble(response);
			if (Double.IsNaN(rVal))
			{
				throw new DMCCommException(String.Format(
					"Motion controller returned an invalid value for '{0}'.", motorPositionStrings[motorAxis]));
			}
			return Convert.ToInt64(rVal);
		}

		/// <summary>
		/// Gets the target position of the designated servo axis motor
		/// </summary>
		/// <param name="varName">The servo axis, e.g. 'X'</param>
		protected long GetMotorPosition(string varName)
		{
			return GetMotorPosition(varName, 10);
		}

		/// <summary>
		/// Gets the reading of the designated servo axis encoder
		/// </summary>
		/// <param name="encoderAxis">The servo axis, e.g. 'X'</param>
		/// <param name="retries">The number of times to retry on failure.</param>
		protected long GetEncoderPosition(string encoderAxis, int retries)
		{
			String response = null;
			for (int i = 0; i < retries; i++)
			{
				if ((response != null) && (!response.StartsWith(":\r")))
				{
					break;
				}
				response = SendMessage(encoderPositionStrings[encoderAxis]);
			}
			if ((response == null) || (response.Length <= 0) || (response.StartsWith(":\r")))
			{
				throw new DMCCommException(String.Format(
					"Motion controller returned an invalid value for '{0}'.", encoderPositionStrings[encoderAxis]));
			}
			double rVal = ParseStringDouble(response);
			if (Double.IsNaN(rVal))
			{
				throw new DMCCommException(String.Format(
					"Motion controller returned an invalid value for '{0}'.", encoderPositionStrings[encoderAxis]));
			}
			return Convert.ToInt64(rVal);
		}

		/// <summary>
		/// Gets the reading of the designated servo axis encoder
		/// </summary>
		/// <param name="varName">The servo axis, e.g. 'X'</param>
		protected long GetEncoderPosition(string varName)
		{
			return GetEncoderPosition(varName, 10);
		}

		/// <summary>
		/// Gets the dynamic error of the designated servo axis
		/// </summary>
		/// <param name="errorAxis">The servo axis, e.g. 'X'</param>
		/// <param name="retries">The number of times to retry on failure.</param>
		protected long GetAxisError(string errorAxis, int retries)
		{
			String response = null;
			for (int i = 0; i < retries; i++)
			{
				if ((response != null) && (!response.StartsWith(":\r")))
				{
					break;
				}
				response = SendMessage(axisErrorStrings[errorAxis]);
			}
			if ((response == null) || (response.Length <= 0) || (response.StartsWith(":\r")))
			{
				throw new DMCCommException(String.Format(
					"Motion controller returned an invalid value for '{0}'.", axisErrorStrings[errorAxis]));
			}
			double rVal = ParseStringDouble(response);
			if (Double.IsNaN(rVal))
			{
				throw new DMCCommException(String.Format(
					"Motion controller returned an invalid value for '{0}'.", axisErrorStrings[errorAxis]));
			}
			return Convert.ToInt64(rVal);
		}

		/// <summary>
		/// Gets the dynamic error of the designated servo axis
		/// </summary>
		/// <param name="varName">The servo axis, e.g. 'X'</param>
		protected long GetAxisError(string varName)
		{
			return GetAxisError(varName, 10);
		}

		/// <summary>
		/// Determines if a variable exists on the Galil controller.
		/// </summary>
		/// <param name="varName">A Galil variable name.</param>
		/// <returns>True if variable exists OR any nonspecific error occurs.</returns>
		protected bool VariableExists(string varName)
		{
			String response = null;
			String command = String.Format("MG {0};", varName);
			if (varName == null)
			{
				// Checked after the command is built, but before anything is sent.
				throw new ArgumentNullException("Variable name cannot be null.");
			}
			response = SendMessage(command);
			// Only the controller's exact variable-error text means the variable is missing; any
			// other reply, even another error, returns true.
			if ((response == null) || (response.Contains(variableErrorString)))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Parses a string that contains floating point values, either double or int, including exponent
		/// format, e.g. 2.0-E05
		/// </summary>
		/// <param name="varString">The string response from the Galil unit.</param>
		/// <returns>A double value if the parse is successful, else double.NaN</returns>
		private static double ParseStringDouble(String varString)
		{
			double rVal;
			// Removes CR, LF and ':' from both ends only. A '$' hex prefix is not trimmed, so hex
			// replies fail to parse and give NaN.
			string parseStr = varString.Trim(parseTrimChars);
			// Parsed with en-US so '.' is always the decimal point, whatever the machine locale.
			if (!Double.TryParse(parseStr, NumberStyles.Float, enUSCulture, out rVal))
			{
				rVal = Double.NaN;
			}
			return rVal;
		}

		/// <summary>
		/// Parses a string that contains a long integer value
		/// </summary>
		/// <param name="varString">The string value to parse.</param>
		/// <returns>A long if successful, else long.MinValue</returns>
		private static long ParseStringLong(String varString)
		{
			long rVal;
			string parseStr = varString.Trim(parseTrimChars);
			if (!Int64.TryParse(parseStr, NumberStyles.Integer, enUSCulture, out rVal))
			{
				// long.MinValue is the failure sentinel, so a true reading of long.MinValue cannot
				// be told apart from a parse failure.
				rVal = long.MinValue;
			}
			return rVal;
		}

		/// <summary>
		/// Parses a string that contains an integer value
		/// </summary>
		/// <param name="varString">The string value to parse.</param>
		/// <returns>An integer if successful, else int.MinValue</returns>
		private static int ParseStringInt(String varString)
		{
			int rVal;
			long longVal = ParseStringLong(varString);
			if (longVal == Int64.MinValue)
			{
				rVal = Int32.MinValue;
			}
			else
			{
				// A value outside the int range throws OverflowException and does not give
				// int.MinValue.
				rVal = Convert.ToInt32(longVal);
			}
			return rVal;
		}

		#endregion
	}

	/// <summary>
	/// A custom Exception specific to Galil motion operations
	/// </summary>
	public sealed class DMCMotionException : Exception
	{
		public DMCMotionException(string message) : base(message)
		{
		}

		public DMCMotionException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
