using System;

namespace VeltaDex.Print
{
	/// <summary>
	/// Customer exception class to handle the Print Fail exception.
	/// </summary>
	public class PrintFailException : System.ApplicationException
	{
		private string message;

		public PrintFailException(string message) : base(message)
		{
			this.message = message;
		}

		/// <summary>
		/// This hides Exception.Message rather than overriding it; the same text is passed to the
		/// base constructor, so code holding a base Exception reference also sees this message.
		/// </summary>
		public string Message
		{
			get
			{
				return message;
			}
		}
	}

	/// <summary>
	/// Custom exception class thrown when trying to create 
	/// a monochrome image that exceeds the maximum number of rows.
	/// </summary>
	public class ImageOutOfBoundsException : PrintFailException
	{
		public ImageOutOfBoundsException(string message) : base(message)
		{
		}
	}

}
