/*
 * Application exception holding a message and, optionally, the exception that caused it; it has no
 * parameterless constructor.
 */
using System;

namespace VeltaDex.Iris
{
	public class CarriageModuleException : ApplicationException
	{
		public CarriageModuleException(string message): base(message)
		{}

		public CarriageModuleException(string message, Exception innerException):base(message, innerException)
		{}
	}
}
