/*
 * Application exception that can be built with no arguments, with a message, or with a message and
 * the exception that caused it.
 */
using System;

namespace VeltaDex.Iris
{
	public class IrisVoltageControllerException : ApplicationException
	{
		public IrisVoltageControllerException()
		{}

		public IrisVoltageControllerException(string message): base(message)
		{ }
		
		public IrisVoltageControllerException(string message, Exception innerException) : base(message, innerException)
		{ }

	}
}
