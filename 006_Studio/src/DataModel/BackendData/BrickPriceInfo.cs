using System;
using Newtonsoft.Json;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// A part's price in one colour, in the currency it was asked for. Asked for again once a day.
    /// </summary>
    public class BrickPriceInfo
    {
        public string Currency { get; set; }

        public double Price { get; set; }

        public DateTime LastUpdatedTime { get; set; }

        [JsonIgnore]
        public bool IsNeedUpdate => DateTime.Now - LastUpdatedTime > TimeSpan.FromDays(1);

        /// <summary>
        /// The price in the config's currency; a price kept in another currency gives 0.
        /// </summary>
        public double GetPriceWithConfig(BLStudioConfig config)
        {
            return Currency == config.DefaultCurrency.code ? Price : 0;
        }
    }
}
