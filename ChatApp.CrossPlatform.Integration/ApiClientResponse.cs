/*
 * Defines the result envelope that the context methods return instead of throwing.
 * ApiClientResponse starts out as a success, and its two handlers switch it to a failure with a
 * fixed message and null Data. ApiClientException carries the HTTP status from the client, which
 * lets ContextHelper choose between passing the server text through and using the generic message.
 * ResponseData wraps the payload and converts implicitly in both directions, so a deserialized
 * value can be assigned straight to Data.
 */
using System.Net;

namespace ChatApp.CrossPlatform.Integration
{
    public class ApiClientException : System.Exception
    {
        public ApiClientException(HttpStatusCode pHttpStatusCodeResult, string pMessage)
            : base(pMessage)
        {
            this.HttpStatusCodeResult = pHttpStatusCodeResult;
        }

        public System.Net.HttpStatusCode HttpStatusCodeResult
        {
            get;
            private set;
        }
    }

    public class ApiClientResponse<T>
    {
        public ApiClientResponse()
        {
            // Success defaults to true and becomes false only through the two handlers below or
            // through ContextHelper.
            this.Success = true;
            this.ExceptionOccurred = false;
        }

        public bool Success
        {
            get;
            set;
        }

        public bool ExceptionOccurred
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// Stays null unless ContextHelper records the status carried by an ApiClientException;
        /// HandleException does not set it.
        /// </summary>
        public HttpStatusCode? HTTPStatusCode
        {
            get;
            set;
        }

        public ResponseData<T> Data
        {
            get;
            set;
        }

        public void HandleException(System.Exception ex)
        {
            // Data is cleared, so a caller that converts Data back to T after a failure would be
            // converting a null wrapper.
            this.Data = null;
            this.Success = false;
            this.ExceptionOccurred = true;
            this.Message = "An error occured while processing the request. Support has been notified.";
        }

        public void HandleUnexpectedStatusCode(string pStatusCode)
        {
            this.Data = null;
            this.Success = false;
            this.ExceptionOccurred = false;
            this.Message = string.Format("Unexpected status code returned: {0}. Support has been notified.", pStatusCode);
        }

    }

    public class ResponseData<T>
    {
        private T _value;

        public ResponseData()
        {
        }

        public T Value
        {
            get { return this._value; }
            set { this._value = value; }
        }

        /// <summary>
        /// Reads Value from the wrapper, so the wrapper itself must not be null when this
        /// conversion runs.
        /// </summary>
        public static implicit operator T(ResponseData<T> value)
        {
            return value.Value;
        }

        public static implicit operator ResponseData<T>(T value)
        {
            return new ResponseData<T>() { Value = value };
        }
    }
}
