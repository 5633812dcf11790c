/*
 * Walks an exception's InnerException chain and returns the first nested FaultException, or null.
 */
using System;
using System.ServiceModel;

namespace Osci.Dispatch
{
    static class ExceptionExtensions
    {
        public static FaultException GetContainedFaultException(this Exception e)
        {
            if (e == null)
            {
                return null;
            }

            Exception exception = e;
            // Only inner exceptions are tested, so a FaultException passed in directly yields
            // null.
            while (exception.InnerException != null)
            {
                exception = exception.InnerException;
                if (exception as FaultException != null)
                {
                    return (FaultException)exception;
                }
            }
            return null;
        }
    }
}
