using System;

namespace LEGO.IntegrationSDK.Base.Networking
{
    /// <summary>
    /// This exception represents an error occurred when performing network operations.
    /// </summary>
    [Serializable]
    public class CoreNetworkException : Exception
    {
        /// <summary>
        /// Set only by the HttpResponse constructor. It is null for every other constructor.
        /// </summary>
        private readonly HttpResponse _response;

        public CoreNetworkException()
        {
            
        }
        
        public CoreNetworkException(string message) : base(message)
        {
            
        }

        public CoreNetworkException(string message, Exception innerException) : base(message, innerException)
        {
            
        }

        /// <summary>
        /// The message comes from response.Exception, so the response and its Exception must both
        /// be non-null.
        /// </summary>
        public CoreNetworkException( HttpResponse response ) : base( response.Exception.Message )
        {
            _response = response;
        }

        /// <summary>
        /// Sometimes exceptions are thrown for response errors and other times its because we failed to parse a message.
        /// In the case of erroring response, lets hold onto the data because this exception isn't that useful by its self.
        /// </summary>
        public HttpResponse Response
        {
            get { return _response; }
        }
    }
}
