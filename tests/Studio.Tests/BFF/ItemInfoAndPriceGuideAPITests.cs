/*
 * Queries item meta-data and then prices from the BackendStandIn through the IItemInfoAPI and
 * IPriceGuideAPI clients the scene binds. The meta-data response decides which colours the price
 * query asks for.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.BFF.Model;
using Xunit;

namespace Studio.Tests.BFF
{
    /// <summary>
    /// Item details and prices from the stand-in backend through the clients the start binds.
    /// </summary>
    public class ItemInfoAndPriceGuideAPITests
    {
        /// <summary>
        /// Pumps frames until the task completes, so reading Result afterwards does not block.
        /// </summary>
        private static T Run<T>(UniTask<T> task)
        {
            HostScene.RunFramesUntilDone(task);
            return task.AsTask().Result;
        }

        [Fact]
        public void KnownItemsComeWithColoursAndPricesInTheVATCurrency()
        {
            using var backend = BackendStandIn.Start();
            var container = HostScene.LoadFirstScene(out _);
            // One known part and one unknown part; the unknown one is expected to be left out of
            // the answer.
            var items = new List<ItemIDDTO> { new ItemIDDTO(ItemTypeDTO.Part, "3001"), new ItemIDDTO(ItemTypeDTO.Part, "no-such-part") };

            var meta = Run(container.Resolve<IItemInfoAPI>().PostBatchMetaInfoQueryAsync(new ItemIDsBatchQueryDTO(items))).Data;
            // Builds one price query per colour the meta-data lists for part 3001, asking for
            // VAT-inclusive euro prices.
            var query = new PriceGuideBatchQueryDTO(meta.Items[0].Colors.Select(c => new ItemIDWithColorDTO(ItemTypeDTO.Part, "3001", c.ColorId)).ToList(), VATTypeDTO.VATInc_EUR);
            var prices = Run(container.Resolve<IPriceGuideAPI>().PostBatchPriceGuideQueryAsync(query)).Data;

            Assert.Equal("3001", Assert.Single(meta.Items).ItemNumber);
            // Each requested colour comes back with exactly one price entry.
            Assert.Equal(meta.Items[0].Colors.Count, prices.Items.Count);
            Assert.Equal(0.11, prices.Items.Single(p => p.ColorId == 1).AvgPrice);
        }
    }
}
