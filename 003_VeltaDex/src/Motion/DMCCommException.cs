namespace VeltaDex.Motion
{
    using System;

    /*================================================================================*/
    /// <summary>
    /// This exception class is used to signal errors with DMCClientDLL that may be 
    /// recovered from with different command parameters or specific intervention. Errors
    /// of this type should be handled by the program's code, however. That is, it should
    /// never be thown to the user and force the application to terminate.
    /// </summary>
    /*================================================================================*/
    public sealed class DMCCommException : Exception
    {
        /*============================================================================*/
        public DMCCommException (string message)
            : base(message)
        {
        }

        /*============================================================================*/
        public DMCCommException (string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
