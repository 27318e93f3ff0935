using System;
using System.Collections.Generic;

namespace PELTAFEN.Service
{
    // What Manager.OnErrorOccurred reports: the exception and the request parameters in use.
    public class ErrorEventArgs : System.EventArgs
    {
        /// <summary>
        /// Properties is left null, so handlers must check it before use.
        /// </summary>
        public ErrorEventArgs(Exception exception)
            : this(exception, null)
        {
        }

        public ErrorEventArgs(Exception exception, Dictionary<string, string> properties)
        {
            Exception = exception;
            Properties = properties;
        }

        public Exception Exception { get; private set; }

        public Dictionary<string, string> Properties { get; private set; }
    }

    public class MobileServiceInvalidOperationException : Microsoft.WindowsAzure.MobileServices.MobileServiceInvalidOperationException
    {
        public MobileServiceInvalidOperationException(string message, System.Net.Http.HttpRequestMessage request, System.Net.Http.HttpResponseMessage response)
            : base(message, request, response)
        {
        }
    }
}

namespace PELTAFEN.Service.EventArgs
{
    // The data a Logic call hands back to its caller.
    public class DataEventArgs<T> : System.EventArgs
    {
        /// <summary>
        /// Leaves IsTableRefresh false. Callers fill data through an object initializer.
        /// </summary>
        public DataEventArgs()
        {
        }

        // The data of a load that went to the tables (the remote source).
        public DataEventArgs(T data)
        {
            this.data = data;
            // Only this constructor sets IsTableRefresh. The initializer form used by LogicManager
            // leaves it false.
            IsTableRefresh = true;
        }

        public T data { get; set; }

        public bool IsTableRefresh { get; set; }

        public bool BoolOption { get; set; }
    }
}
