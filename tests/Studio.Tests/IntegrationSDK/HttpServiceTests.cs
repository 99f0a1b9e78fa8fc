/*
 * Exercises the SDK's HTTP service against a local HttpListener that writes each request back as
 * text. A test can then read off the method, path, query, headers and body that actually went out.
 * A signed-in session is needed only where the bearer token is checked. Dispose runs
 * LEGORoot.Cleanup after every test, because xUnit creates and disposes a new class instance for
 * each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using LEGO.IntegrationSDK;
using LEGO.IntegrationSDK.Base.Networking;
using Xunit;

namespace Studio.Tests.IntegrationSDK
{
    public class HttpServiceTests : IDisposable
    {
        public void Dispose() => SignInStandIn.Run(LEGORoot.Cleanup());

        // A listener that answers each request with "<method> <path and query> <X-Test header> <Authorization> <body>".
        static Uri StartEcho(int requests)
        {
            var listener = new HttpListener();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Serves exactly the given number of requests on a background task and then stops the
            // listener. Callers therefore pass the number of calls they will make, as the 4 below
            // matches the four verbs.
            Task.Run(() =>
            {
                for (int i = 0; i < requests; i++)
                {
                    var context = listener.GetContext();
                    var request = context.Request;
                    // A missing header or an empty body becomes an empty string, but its
                    // separating space stays. This is how the expected strings below get their
                    // double and trailing spaces.
                    var text = $"{request.HttpMethod} {request.Url.PathAndQuery} {request.Headers["X-Test"]} {request.Headers["Authorization"]} " +
                               new StreamReader(request.InputStream).ReadToEnd();
                    var bytes = System.Text.Encoding.UTF8.GetBytes(text);
                    context.Response.Headers["X-Echo"] = text.Length.ToString();
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                listener.Stop();
            });
            return new Uri($"http://127.0.0.1:{port}/echo");
        }

        [Fact]
        public void VerbsCarryHeadersQueryBodyAndTheBearerToken()
        {
            var legoId = SignInStandIn.StartProgram().Resolve<LEGO.IntegrationSDK.LEGOID.ILEGOIDService>();
            SignInStandIn.Run(legoId.Login(true, true, 30));
            var http = LEGORoot.httpService;
            var uri = StartEcho(4);
            var headers = new Dictionary<string, string> { ["X-Test"] = "h" };
            var query = new Dictionary<string, string> { ["q"] = "1" };

            var post = SignInStandIn.Run(http.Post(uri, "body", null, query, headers));
            var put = SignInStandIn.Run(http.Put(uri, "data", query, headers));
            var delete = SignInStandIn.Run(http.Delete(uri, query, headers));
            // Only this call passes true as its last argument, and only its echo carries an
            // Authorization value.
            var get = SignInStandIn.Run(http.Get(uri, query, headers, true));

            // The GET text ends in a space because its body is empty. POST and PUT show two spaces
            // before the body because they send no Authorization header. For DELETE only the
            // status is checked.
            Assert.Equal("GET /echo?q=1 h Bearer " + LEGORoot.session.AccessToken + " ", get.Data);
            Assert.Equal("POST /echo?q=1 h  body", post.Data);
            Assert.Equal("PUT /echo?q=1 h  data", put.Data);
            Assert.Equal(200, delete.StatusCode);
        }

        [Fact]
        public void HeadAnswersWithoutABody()
        {
            SignInStandIn.StartProgram();

            var head = SignInStandIn.Run(LEGORoot.httpService.Head(StartEcho(1)));

            Assert.Equal(200, head.StatusCode);
            // The HEAD reply comes back as an empty string, not null.
            Assert.Equal("", head.Data);
        }

        [Fact]
        public void ARequestWithNoAnswerTimesOut()
        {
            SignInStandIn.StartProgram();
            // This listener accepts connections but never answers, so the request can end only
            // through its 0.5 second limit.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                var uri = new Uri($"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/");

                var response = SignInStandIn.Run(LEGORoot.httpService.Get(uri, timeoutInSeconds: 0.5f));

                // Either of the two timeout codes passes the test; in both cases the response
                // carries a TimeoutException rather than throwing one.
                Assert.True(response.StatusCode == (int)LEGO.IntegrationSDK.Base.Networking.HttpStatusCode.TIMEOUT_REQUEST || response.StatusCode == (int)LEGO.IntegrationSDK.Base.Networking.HttpStatusCode.TIMEOUT_UPDATE);
                Assert.IsType<TimeoutException>(response.Exception);
            }
            finally
            {
                // Stopped in finally, so the port is released even when an assert fails.
                silent.Stop();
            }
        }
    }
}
