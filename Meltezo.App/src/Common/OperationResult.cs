using System;
using Newtonsoft.Json;

namespace Meltezo.Common
{
    /// <summary>
    /// The outcome of an operation or a backend call, in the shape the backend answers with.
    /// </summary>
    public class OperationResult
    {
        public bool IsError { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Set only on this side, never sent or read as JSON.
        /// </summary>
        [JsonIgnore]
        public Exception Exception { get; set; }

        /// <summary>
        /// Set when the operation needs a login that is missing or no longer valid.
        /// </summary>
        public bool IsAuthorizationError { get; set; }
    }

    /// <summary>
    /// An outcome that carries data.
    /// </summary>
    public class OperationResult<T> : OperationResult
    {
        public T Data { get; set; }

        public OperationResult()
        {
        }

        /// <summary>
        /// An error result from a caught exception, with its message.
        /// </summary>
        public OperationResult(Exception exception, T data)
        {
            IsError = true;
            Message = exception?.Message;
            Exception = exception;
            Data = data;
        }
    }
}
