/*
 * Exception that carries only a message and derives from ApplicationException.
 */
using System;

namespace VeltaDex.Global
{
    public class CSVReaderException : ApplicationException
    {
        public CSVReaderException(string message)
            : base(message)
        {
        }
    }
}
