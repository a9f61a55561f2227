using System;
using System.IO.Ports;
using System.Text;

namespace VeltaDex.Tending
{
	/// <summary>
	/// Base class to manage all of the serial tending operations across tending subassemblies.
	/// </summary>
	/// <remarks>
	/// The methods and fields for this class need to be robust enough for other serial hardware
	/// implementations, like wiping units, chillers, builders, etc.
	/// </remarks>
	public abstract class BaseSerialTending
	{
		/// <summary>Common object for thread synchronization</summary>
		protected static readonly object comSyncLock = new object();

		/// <summary>
		/// An encoding object to use to prepare (encode) messages to be sent through the serial port.
		/// Will be null if not specified.
		/// </summary>
		protected Encoding sendEncoding;

		/// <summary>
		/// A reference to the non-nullable serial port which will be available to all subclasses
		/// </summary>
		protected SerialPort tendingComPort;

		/// <summary>
		/// Initializes a new instance of the 'BaseSerialTending' class
		/// </summary>
		/// <param name="comPort">The serial port that will manage serial messages for a single unit.</param>
		public BaseSerialTending(ref SerialPort comPort)
		{
			// Only the reference is stored; the caller opens, configures and closes the port, and
			// Send and Receive do nothing while it is closed.
			tendingComPort = comPort;
		}

		/// <summary>
		/// Sets what encoding for the serial port to use when sending messages. Must be done before int is open!
		/// </summary>
		/// <remarks> Normally subclasses would not change the encoding!</remarks>
		protected virtual Encoding GetEncoding()
		{
			// Created once and then reused, so an override that returns a different encoding takes
			// effect only through GetEncoding.
			if (sendEncoding == null)
			{
				sendEncoding = new ASCIIEncoding();
			}
			return sendEncoding;
		}

		/// <summary>
		/// Prepares a method for sending out the serial port.
		/// </summary>
		/// <remarks>
		/// This method is used internally by the serial port. The method itself isn't needed by other call hierarchies.
		/// </remarks>
		protected virtual byte[] SendPreparation(string command)
		{
			return GetEncoding().GetBytes(command);
		}

		/// <summary>
		/// Attempts to send a 'command' out the serial port. Subclasses should override this as needed.
		/// </summary>
		/// <param name="command">A well-formatted command string to send over serial.</param>
		/// <returns>true if no error is returned; otherwise false.</returns>
		protected virtual bool Send(string command)
		{
			if (tendingComPort != null && tendingComPort.IsOpen)
			{
				// The lock is static, so every tending unit in the process shares one send and
				// receive at a time, even on different ports.
				lock (comSyncLock)
				{
					// Encoding runs outside the try, so an encoder exception still escapes to the
					// caller.
					byte[] tempCommand = SendPreparation(command);
					try
					{
						// Any write error, including a timeout, is swallowed and reported only as
						// false.
						tendingComPort.Write(tempCommand, 0, tempCommand.Length);
						return true;
					}
					catch
					{
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Attempts to 'recieve' a response from a unit which we send a message to.
		/// </summary>
		/// <param name="result">A well-formated response string from the unit.</param>
		/// <returns>true if there were no errors; otherwise false.</returns>
		protected virtual bool Receive(out string result)
		{
			if (tendingComPort != null && tendingComPort.IsOpen)
			{
				lock (comSyncLock)
				{
					try
					{
						// Blocks until NewLine or the port's ReadTimeout while holding the shared
						// lock, so a silent unit stalls all other tending traffic for that time.
						result = tendingComPort.ReadLine();
						return true;
					}
					catch
					{
					}
				}
			}
			// Every failure path yields "", so callers must check the return value and not the
			// text.
			result = "";
			return false;
		}
	}

	public class UpdateEventArgs : EventArgs
	{
		private int headAddress;

		public UpdateEventArgs(int address)
		{
			this.headAddress = address;
		}

		public int HeadAddress
		{
			get
			{
				return headAddress;
			}
		}

	}

	public class StatusReceivedErrorEventArgs : EventArgs
	{
		private int headAddress;

		public StatusReceivedErrorEventArgs(int address)
		{
			headAddress = address;
		}

		public int HeadAddress
		{
			get
			{
				return headAddress;
			}
		}

	}

	/// <summary>
	/// Holds error and head name information from a head or wiper communication
	/// </summary>
	public class TendingComException : System.ApplicationException
	{
		private string headName;
		private string message;

		public TendingComException(string headName, string exceptionMessage)
		{
			this.headName = headName;
			this.message = exceptionMessage;
		}

		public string HeadName
		{
			get
			{
				return headName;
			}
		}

		public override string Message
		{
			get
			{
				return message;
			}
		}
	}

	/// <summary>
	/// exception class to use when the crc from a head does not match the calculated crc
	/// </summary>
	public class CRCMismatchException : System.ApplicationException
	{
		/// <summary>
		/// Carries no message or data; the exception type alone tells the caller what went wrong.
		/// </summary>
		public CRCMismatchException()
		{
		}
	}

}
