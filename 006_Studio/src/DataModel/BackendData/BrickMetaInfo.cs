using System;
using Newtonsoft.Json;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// A part's details from the backend: weight and the colours it comes in. Asked for again once
    /// a day.
    /// </summary>
    public class BrickMetaInfo
    {
        public double Weight { get; set; }

        public BrickColorInfo[] AvailableColors { get; set; }

        public DateTime LastUpdatedTime { get; set; }

        [JsonIgnore]
        public bool IsNeedToUpdate => DateTime.Now - LastUpdatedTime > TimeSpan.FromDays(1);
    }
}
