/*
 * Turns each tracked event into a Snowplow tracker-protocol payload on the caller's thread, then
 * hands it to a send that nobody awaits. The send waits for the configuration provider, adds the
 * namespace, app id and send time, completes the collector address, and posts a batch that holds
 * just this event. SetSubject's user id and IP address are copied into the payload when Track
 * runs, so they must be set before the events they belong to. One cancellation source is shared by
 * every send. Dispose cancels it, and a send that sees the cancellation ends silently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Studio.Common.Client;
using Debug = UnityEngine.Debug;

namespace Studio.Snowplow.Tracking
{
    /// <summary>
    /// Sends each event as a self-describing Snowplow event (tracker protocol 2, one POST an event)
    /// to the collector the configuration names; a failed send is logged and dropped.
    /// </summary>
    public class SnowplowTracking : ITracking, IDisposable
    {
        /// <summary>
        /// Appended to the configured endpoint once its trailing slashes are trimmed, so an
        /// endpoint ending in "/" gives no double slash.
        /// </summary>
        public const string CollectorPath = "/com.snowplowanalytics.snowplow/tp2";
        /// <summary>
        /// PayloadSchema wraps the posted batch, EventSchema wraps the self-describing event in
        /// ue_pr, and ContextsSchema wraps the co list.
        /// </summary>
        private const string PayloadSchema = "iglu:com.snowplowanalytics.snowplow/payload_data/jsonschema/1-0-4";
        private const string EventSchema = "iglu:com.snowplowanalytics.snowplow/unstruct_event/jsonschema/1-0-0";
        private const string ContextsSchema = "iglu:com.snowplowanalytics.snowplow/contexts/jsonschema/1-0-1";

        private readonly IConfigurationProvider _configurationProvider;
        /// <summary>
        /// Every send gets this source's token, so one Cancel in Dispose reaches sends in flight
        /// and any started afterwards.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Null leaves uid out of the payload; a null _ipAddress likewise leaves out ip.
        /// </summary>
        private string _userId;
        private string _ipAddress;

        public SnowplowTracking(IConfigurationProvider configurationProvider)
        {
            _configurationProvider = configurationProvider;
        }

        public void SetSubject(string userId, string ipAddress)
        {
            _userId = userId;
            _ipAddress = ipAddress;
        }

        /// <summary>
        /// The event's time and id are taken now; the send runs in the background.
        /// </summary>
        public void Track(ITrackingContext trackingEvent, ITrackingContext[] contexts)
        {
            // e "ue" marks a self-describing event and p "pc" names the platform. Every value is a
            // string, and ue_pr and co hold JSON text nested inside the outer JSON. A null
            // contexts array still sends co, with an empty data list.
            var payload = new Dictionary<string, string>
            {
                ["e"] = "ue",
                ["eid"] = Guid.NewGuid().ToString(),
                ["dtm"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(),
                ["p"] = "pc",
                ["ue_pr"] = JsonConvert.SerializeObject(new { schema = EventSchema, data = SelfDescribing(trackingEvent) }),
                ["co"] = JsonConvert.SerializeObject(new { schema = ContextsSchema, data = (contexts ?? Array.Empty<ITrackingContext>()).Select(SelfDescribing) })
            };
            // The subject is read here and not at send time, so a later SetSubject changes only
            // later events.
            if (_userId != null)
            {
                payload["uid"] = _userId;
            }
            if (_ipAddress != null)
            {
                payload["ip"] = _ipAddress;
            }

            // Track returns without waiting, and every failure is handled inside SendAsync. A null
            // trackingEvent has already thrown in SelfDescribing, on the caller's thread.
            SendAsync(trackingEvent.Name, payload, _cancellationTokenSource.Token).Forget();
        }

        /// <summary>
        /// Only cancels and does not dispose the source; Track still works afterwards, but its
        /// sends are handed an already cancelled token.
        /// </summary>
        public void Dispose()
        {
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// The {schema, data} shape shared by ue_pr's event and by each entry of co.
        /// </summary>
        private static object SelfDescribing(ITrackingContext context) => new { schema = context.Schema, data = context.Data };

        private async UniTask SendAsync(string name, Dictionary<string, string> payload, CancellationToken cancellationToken)
        {
            try
            {
                // Awaited for every send, without the cancellation token, so Dispose does not cut
                // this wait short.
                var configuration = await _configurationProvider.GetConfigurationAsync();
                // The dictionary belongs to this send alone, so adding keys here touches no other
                // event. stm is taken after the configuration arrives, so stm minus dtm is the
                // time the event waited.
                payload["tna"] = configuration.Namespace;
                payload["aid"] = configuration.AppId;
                payload["stm"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
                var endpoint = configuration.CollectorEndpoint.TrimEnd('/');
                if (!endpoint.Contains("://"))
                {
                    endpoint = (configuration.Environment == Environment.Test ? "http://" : "https://") + endpoint;
                }

                using var request = RequestClient.DefaultClient.CreateRequest(HttpMethod.Post, endpoint + CollectorPath);
                // The body is one payload_data batch whose data array holds this single event's
                // dictionary.
                request.SetBody(new StringContent(JsonConvert.SerializeObject(new { schema = PayloadSchema, data = new[] { payload } }),
                    Encoding.UTF8, "application/json"));
                using var result = await request.SendAsync(cancellationToken);
                // Any status of 300 or more counts as refused, redirects included. It is logged
                // with the event name, and the event is not retried.
                if ((int)result.StatusCode >= 300)
                {
                    Debug.LogError($"The collector refused event {name}: {(int)result.StatusCode}");
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                // Any other failure, including one from the configuration provider, is wrapped
                // with the event name so the log shows which event was lost. Cancellation is
                // caught separately and logs nothing.
                Debug.LogException(new ApplicationException($"Failed to send event {name}", e));
            }
        }
    }
}
