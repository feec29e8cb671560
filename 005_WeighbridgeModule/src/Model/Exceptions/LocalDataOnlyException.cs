/*
 * Application exception that can be created bare or wrapping an inner exception, with an empty
 * message.
 */
using System;

namespace WeighbridgeModule.Model.Exceptions
{
    public class LocalDataOnlyException : ApplicationException
    {
        public LocalDataOnlyException()
        {
        }

        public LocalDataOnlyException(Exception innerException)
            : base(string.Empty, innerException)
        {
        }
    }
}
