/*
 * Carries a message together with the exception that caused it, and finds the deepest exception in
 * a chain of inner ones.
 */
using System;

namespace Errors
{
    public class SysazoCustomException : Exception
    {
        public SysazoCustomException(string message, Exception innerException) :
            base(message, innerException)
        {
        }

        public static Exception GetInnermostException(Exception ex)
        {
            // A null argument throws NullReferenceException here.
            while (ex.InnerException != null)
                ex = ex.InnerException;

            return ex;
        }
    }
}
