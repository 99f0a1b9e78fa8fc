/*
 * An asynchronous HTTP client built from an authentication provider, a request factory and a
 * logger, which Initialize or InitializeForTests must set before any request is made. Each public
 * verb method passes a closure that builds an IRequest to the private SendRequest. For
 * authenticated calls, SendRequest first refreshes an expired session, then creates the request,
 * adds the authorization header, sends it with an optional timeout, and maps the HttpResponse into
 * the caller's result type. A failed refresh, a null response and, when a timeout is set, a
 * WebException are reported inside an HttpResponse rather than thrown. GetBytes asks for a binary
 * response and returns its raw bytes, which GetTexture decodes into a Texture2D.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LEGO.IntegrationSDK.LEGOID;
using LEGO.IntegrationSDK.Utils;
using UnityEngine;

namespace LEGO.IntegrationSDK.Base.Networking
{

    
    public class HttpService : IHttpService
    {
        /// <summary>
        /// These three dependencies are null until Initialize or InitializeForTests runs. The
        /// provider is only used when a call passes authenticate as true.
        /// </summary>
        private IAuthenticationProvider _authenticationProvider;
        private IRequestFactory _requestFactory;
        private ILEGODebugLogger _legoDebugLogger;


        /// <summary>
        /// Reads the provider from LEGORoot at the time of this call. A later
        /// SetAuthenticationProvider call replaces it.
        /// </summary>
        public void Initialize()
        {
            _authenticationProvider = LEGORoot.authenticationProvider;
            _requestFactory = new RequestFactory();
            _legoDebugLogger = new LEGODebugLoggerInstance();
        }

        public void SetAuthenticationProvider( IAuthenticationProvider prov )
        {
            _authenticationProvider = prov;
        }

        /// <summary>
        /// Returns this so a test can construct the service and inject its dependencies in one
        /// expression.
        /// </summary>
        public HttpService InitializeForTests( IAuthenticationProvider authenticationProvider, IRequestFactory requestFactory, ILEGODebugLogger legoDebugLogger)
        {
            _authenticationProvider = authenticationProvider;
            _requestFactory = requestFactory;
            _legoDebugLogger = legoDebugLogger;

            return this;
        }


        public async Task<HttpResponse> Get(
            Uri uri, 
            Dictionary<string, string> @params = null,
            Dictionary<string, string> headers = null, 
            bool authenticate=false,
            int requiredAuthorizationLevel = 0,
            float timeoutInSeconds = -1)
        {
            // The factory closure runs only inside SendRequest, after any session refresh, so no
            // request is built when the refresh fails.
            return await SendRequest<HttpResponse>(() => { return _requestFactory.CreateRequest(uri: uri, headers: headers, querryParams: @params); }, 
                                                    uri: uri, 
                                                    requestMethod: HttpStrings.RequestMethod_Get, 
                                                    authenticate: authenticate,
                                                    timeoutSeconds: timeoutInSeconds  
                                                );
        }

        public async Task<HttpResponse> Post(
            Uri uri, 
            string data,
            WWWForm form = null, 
            Dictionary<string, string> @params = null, 
            Dictionary<string, string> headers = null, 
            bool authenticate = false,
            int requiredAuthorizationLevel = 0,
            float timeoutInSeconds = -1)
        {
            return await SendRequest<HttpResponse>(() => { return _requestFactory.CreateRequest(uri: uri, body: data, form: form, headers: headers, querryParams: @params); 
                                                    },
                                                    uri: uri, 
                                                    requestMethod: HttpStrings.RequestMethod_Post, 
                                                    authenticate: authenticate,
                                                    timeoutSeconds: timeoutInSeconds                      
                                                );
        }


        /// <summary>
        /// This overload sends raw bytes and/or a form. The Put overload below it sends a string
        /// body. A call such as Put(uri, "text") resolves to the string overload.
        /// </summary>
        public async Task<HttpResponse> Put(
            Uri uri, 
            byte[] rawData = null, 
            WWWForm form = null, 
            Dictionary<string, string> @params = null, 
            Dictionary<string, string> headers = null, 
            bool authenticate = false,
            int requiredAuthorizationLevel = 0,
            float timeoutInSeconds = -1)
        {
            return await SendRequest<HttpResponse>(() => { return _requestFactory.CreateRequest(uri: uri, rawdata: rawData, form: form, headers: headers, querryParams: @params);},
                                                    uri: uri, 
                                                    requestMethod: HttpStrings.RequestMethod_Put, 
                                                    authenticate: authenticate,
                                                    timeoutSeconds: timeoutInSeconds   
                                                );
        }


        public async Task<HttpResponse> Delete(
            Uri uri, 
            Dictionary<string, string> @params = null, 
            Dictionary<string, string> headers = null, 
            bool authenticate = false,
            int requiredAuthorizationLevel = 0,
            float timeoutInSeconds = -1)
        {
            return await SendRequest<HttpResponse>(() => { return _requestFactory.CreateRequest(uri: uri,  headers: headers, querryParams: @params); }, 
                                                    uri: uri, 
                                                    requestMethod: HttpStrings.RequestMethod_Delete, 
                                                    authenticate: authenticate,
                                                    timeoutSeconds: timeoutInSeconds
                                                );
        }


        public async Task<HttpResponse> Put(
            Uri uri, 
            string stringData,
            Dictionary<string, string> @params = null, 
            Dictionary<string, string> headers = null, 
            bool authenticate = false,
            int requiredAuthorizationLevel = 0,
            float timeoutInSeconds = -1)
        {
            return await SendRequest<HttpResponse>(() => { return _requestFactory.CreateRequest(uri: uri, body: stringData, headers: headers, querryParams: @params); 
                                                    },
                                                    uri: uri, 
                                                    requestMethod: HttpStrings.RequestMethod_Put, 
                                                    authenticate: authenticate,
                                                    timeoutSeconds: timeoutInSeconds  
                                                );
        }


        /// <summary>
        /// Like Get, but with the HEAD method. Any body in the result depends on what the request
        /// implementation returns.
        /// </summary>
        public async Task<HttpResponse> Head(Uri uri, Dictionary<string, string> @params = null, Dictionary<string, string> headers = null, bool authenticate = false,
            int requiredAuthorizationLevel = 0, float timeoutInSeconds = -1)
        {
            return await SendRequest<HttpResponse>(() => {return _requestFactory.CreateRequest(uri: uri,  headers: headers, querryParams: @params); }, 
                                                    uri: uri, 
                                                    requestMethod: HttpStrings.RequestMethod_Head, 
                                                    authenticate: authenticate,
                                                    timeoutSeconds: timeoutInSeconds
                                                );
        }

        /// <summary>
        /// A null byte array means the download failed or was mapped to null. The 128x128 size is
        /// only initial: Unity's LoadImage resizes the texture to the decoded image.
        /// </summary>
        public async Task<Texture2D> GetTexture(
            Uri uri, 
            Dictionary<string, string> @params = null, 
            Dictionary<string, string> headers = null, 
            bool authenticate = false,
            int requiredAuthorizationLevel = 0,
            float timeoutInSeconds = -1)
        {
            byte[] imgData = await GetBytes(uri, @params, headers, authenticate, requiredAuthorizationLevel, timeoutInSeconds);

            if (imgData == null)
            {
                return null;
            }

            var texture = new Texture2D(128, 128);
            texture.LoadImage(imgData);

            return texture;
        }

        public async Task<byte[]> GetBytes(
            Uri uri, 
            Dictionary<string, string> @params = null, 
            Dictionary<string, string> headers = null, 
            bool authenticate = false,
            int requiredAuthorizationLevel = 0,
            float timeoutInSeconds = -1)
        {
            // Asks for a binary response and maps it to RawData. The refresh-failure path also
            // goes through this mapper, so it yields that response's RawData. The timeout catch
            // path skips the mapper and casts an HttpResponse to byte[], which gives null.
            return await SendRequest<byte[]>(
                () => { return _requestFactory.CreateRequest(uri: uri, headers: headers, querryParams: @params); }, 
                                                    uri: uri, 
                                                    requestMethod: HttpStrings.RequestMethod_Get, 
                                                    binaryResponse: true, 
                                                    responseMapper: (response) =>
                                                    {
                                                        return response.RawData;
                                                    },
                                                    invalidAuthSetupResponseMapper:( response) =>
                                                    {
                                                        return null;
                                                    }, 
                                                    authenticate: authenticate,
                                                    timeoutSeconds: timeoutInSeconds
                                                );
        }

        /// <summary>
        /// TResponse is limited to classes because results are produced with `as`. Without a
        /// responseMapper, the result is the HttpResponse itself when TResponse is HttpResponse,
        /// and null for any other type.
        /// </summary>
        private async Task<TResponse> SendRequest<TResponse>(
            Func<IRequest> createRequest, 
            Uri uri,
            string requestMethod, 
            bool authenticate, 
            bool binaryResponse = false,
            Func<HttpResponse, TResponse> responseMapper = null, 
            Func<HttpResponse, TResponse> invalidAuthSetupResponseMapper = null,
            float timeoutSeconds = -1) where TResponse : class
        {            

            // The session is refreshed only for authenticated calls whose token has expired. Any
            // status other than 200 or 201 ends the call here with the refresh result, passed
            // through the mapper if one was given, and no request is created.
            if ( authenticate && _authenticationProvider.IsTokenExpired() )
            {
                var refreshResult = await _authenticationProvider.RefreshSession();
                if( refreshResult.StatusCode != (int)HttpStatusCode.SUCCESS_OK && refreshResult.StatusCode != (int)HttpStatusCode.SUCCESS_CREATED)
                {
                    _legoDebugLogger.LegoDebug(LogCategory.Error, "Something went wrong when refreshing the session.  " + refreshResult.StatusCode + " : " + refreshResult.Exception?.Message);
                    return responseMapper != null ? responseMapper(refreshResult) : refreshResult as TResponse;
                }
            }

            // The request is built after the refresh, so the token read for the header below is
            // the refreshed one.
            IRequest request = createRequest();
            if (authenticate)
            {
                LEGODebugLogger.LegoDebug(LogCategory.Info, "Authentication enabled for request.");
                // The token is requested for the specific target URI.
                request.AddAuthorizationHeader(_authenticationProvider.GetAuthenticationToken(uri));
            }
            else
            {
                LEGODebugLogger.LegoDebug(LogCategory.Info, "Authentication disabled for request.");
            }

            HttpResponse response = null;
            // A timeout of zero or less, including the default of -1, sends with no timeout. For
            // example, 2.5 seconds becomes 2500 ms through the truncating cast.
            if ( timeoutSeconds > 0 )
            {
                var timeout = (int)(timeoutSeconds * 1000);
                var cts = new CancellationTokenSource();
                cts.CancelAfter(timeout);
                // When the timer fires, the request is aborted. Disposing the registration at the
                // end of the using block stops a later cancellation from aborting anything.
                using (cts.Token.Register(() => request.Abort()))
                {
                    try
                    {
                        response = await request.SendRequest(uri, requestMethod, binaryResponse);
                    }
                    catch( System.Net.WebException ex )
                    {
                        // Only WebException is caught. IsCancellationRequested tells an abort
                        // caused by the timer apart from any other network error.
                        if( cts.IsCancellationRequested)
                        {
                            if( response == null)
                            {
                                response = new HttpResponse();
                            }
                            // A timer abort is reported as TIMEOUT_REQUEST with a TimeoutException
                            // naming the seconds and the URI. Any other WebException is stored as
                            // it is, with the status code left at 0.
                            response.StatusCode = (int)HttpStatusCode.TIMEOUT_REQUEST;
                            response.Exception = new TimeoutException( "Request timed out after " + timeoutSeconds.ToString() + " seconds. Uri : " + uri.AbsoluteUri );
                        }
                        else
                        {
                            if( response == null)
                            {
                                response = new HttpResponse();
                            }
                            response.Exception = ex;
                        }
                        cts.Dispose();
                        // Returns without going through responseMapper, so for any TResponse other
                        // than HttpResponse the caller receives null.
                        return response as TResponse;
                    }
                }
                cts.Dispose();
            }
            else
            {
                // With no timeout, every exception from the send reaches the caller.
                response = await request.SendRequest(uri, requestMethod, binaryResponse);
            }
            
            
            // A null response is turned into a TIMEOUT_UPDATE result. Its message uses
            // timeoutSeconds exactly as passed, so it reads -1 when no timeout was set.
            if(response == null )
            {
                // something bad happened. So indicate a timeout
                response = new HttpResponse();
                response.StatusCode = (int)HttpStatusCode.TIMEOUT_UPDATE;
                response.Exception = new TimeoutException("Request timed out after " + timeoutSeconds.ToString() + " seconds. Uri: "+ uri.AbsoluteUri);
            }
            // The mapper, when given, receives every response that reaches this point, including
            // the synthesized timeout response.
            return responseMapper != null ? responseMapper(response) : response as TResponse;
        }
    }
}
