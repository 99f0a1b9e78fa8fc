using Script.PriviNex.Analytics;

namespace Script.Analytics
{
    /// <summary>
    /// How many of an uploaded model's bricks are in their cheapest colour, and the prices as built and in the
    /// cheapest colours.
    /// </summary>
    public class CheapestColorAnalyticsEvent : IAnalyticsEvent
    {
        private readonly int _totalNumberOfBricks;
        private readonly int _numberOfValidColorBricks;
        private readonly int _numberOfCheapestBricks;
        private readonly double _estimatedPrice;
        private readonly double _estimatedCheapestPrice;

        public CheapestColorAnalyticsEvent(int totalNumberOfBricks, int numberOfValidColorBricks, int numberOfCheapestBricks,
            double estimatedPrice, double estimatedCheapestPrice)
        {
            _totalNumberOfBricks = totalNumberOfBricks;
            _numberOfValidColorBricks = numberOfValidColorBricks;
            _numberOfCheapestBricks = numberOfCheapestBricks;
            _estimatedPrice = estimatedPrice;
            _estimatedCheapestPrice = estimatedCheapestPrice;
        }

        public string EventName =>
            $"CheapestColor: {_numberOfCheapestBricks}/{_numberOfValidColorBricks}/{_totalNumberOfBricks} bricks, {_estimatedPrice:0.00} vs {_estimatedCheapestPrice:0.00}";
    }
}
