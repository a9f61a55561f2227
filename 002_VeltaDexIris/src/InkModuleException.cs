using System;

namespace VeltaDex.Iris
{
	/// <summary>
	/// This custom exception is handled by the Iris code and might indicate a serious problem.
	/// </summary>
	public class InkModuleException : ApplicationException
	{
		/// <summary>
		/// Constructor the provides an error or informational message.
		/// </summary>
		/// <param name="message">A text message that is displayed via a MessageBox.</param>
		public InkModuleException(string message): base(message)
		{}

		/// <summary>
		/// Constructor that allows the message and inner exception to be set.
		/// </summary>
		/// <param name="message">A text message that is displayed via a MessageBox.</param>
		/// <param name="innerException">An exception that is attached to this exception.</param>
		public InkModuleException(string message, Exception innerException): base(message, innerException)
		{}
	}
}
