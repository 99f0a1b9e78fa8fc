/*
 * Pages through set lists from the BackendStandIn with the ILEGOSetsAPI the first scene binds. It
 * compares a large first page with a small second page to check filtering, sorting and paging
 * against each other, and checks that the guest token is refused for the collection.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using Xunit;

namespace Studio.Tests.BFF
{
    /// <summary>
    /// Set lists from the stand-in backend through the client the start binds.
    /// </summary>
    public class LEGOSetsAPITests
    {
        private static T Run<T>(UniTask<T> task)
        {
            HostScene.RunFramesUntilDone(task);
            return task.AsTask().Result;
        }

        [Fact]
        public void SetsAreFilteredSortedAndPaged()
        {
            using var backend = BackendStandIn.Start();
            var api = HostScene.LoadFirstScene(out _).Resolve<ILEGOSetsAPI>();

            // A page size of 100 is expected to hold the whole "Town" result, which serves as the
            // reference list.
            var all = Run(api.GetLEGOSetsAsync(1, 100, "Town", LEGOSetSortTypeDTO.PART_COUNT, SortOrderDTO.DESCENDING, 0, null)).Data;
            // Page 2 with size 2 covers indexes 2 and 3 of the full list, which is what
            // Skip(2).Take(2) selects below.
            var page = Run(api.GetLEGOSetsAsync(2, 2, "Town", LEGOSetSortTypeDTO.PART_COUNT, SortOrderDTO.DESCENDING, 0, null)).Data;

            // More than three results are required so that page 2 is completely filled.
            Assert.True(all.TotalCount > 3);
            Assert.All(all.Sets, s => Assert.StartsWith("Town/", s.CategoryName));
            // The part counts must already be in descending order, so sorting them again changes
            // nothing.
            Assert.Equal(all.Sets.Select(s => s.PartCount).OrderByDescending(c => c), all.Sets.Select(s => s.PartCount));
            Assert.Equal(all.TotalCount, page.TotalCount);
            Assert.Equal(all.Sets.Skip(2).Take(2).Select(s => s.SetNumber), page.Sets.Select(s => s.SetNumber));
        }

        [Fact]
        public void AGuestHasNoCollection()
        {
            using var backend = BackendStandIn.Start();
            var api = HostScene.LoadFirstScene(out _).Resolve<ILEGOSetsAPI>();

            var call = api.GetCollectionLEGOSetsAsync(1, 10, null, LEGOSetSortTypeDTO.SET_NAME, SortOrderDTO.ASCENDING, 0, null);

            // The guest token is refused with a 401, which APIException exposes as ErrorCode.
            Assert.Equal(401, Assert.Throws<APIException>(() => HostScene.RunFramesUntilDone(call)).ErrorCode);
        }
    }
}
