/*
 * Starts the application once and waits until the backend has received a tracked event. It then
 * checks that exactly one application_start event arrived. The event must carry the expected
 * tracker, app id and schema, plus a single context whose environment is production.
 */
using System.Linq;
using Studio.Tests.BFF;
using Studio.Tests.Startup;
using Studio.Tests.Updates;
using Xunit;

namespace Studio.Tests.Tracking
{
    /// <summary>
    /// The tracking service the start joins, against the stand-in backend's analytics settings and collector.
    /// </summary>
    public class ApplicationStartTrackingTests
    {
        [Fact]
        public void TheStartSendsAnApplicationStartEventWithItsExperienceContext()
        {
            using var backend = BackendStandIn.Start();
            using var updates = UpdateStandIn.Start();

            var scene = new StartupScene();
            // The wait ends on the first event, so Assert.Single below also shows that no second
            // one had arrived by then.
            scene.RunUntil(() => backend.TrackedEvents.Count > 0);

            var tracked = Assert.Single(backend.TrackedEvents);
            Assert.Equal(("studio", "studio-desktop", "127.0.0.1"), ((string)tracked["tna"], (string)tracked["aid"], (string)tracked["ip"]));
            Assert.EndsWith("/application_start/jsonschema/1-0-0", (string)tracked["ue_pr"]["data"]["schema"]);
            var context = Assert.Single(tracked["co"]["data"]);
            Assert.Equal("production", (string)context["data"]["environment"]);
        }
    }
}
