using UnityEngine;
using Xunit;

namespace Studio.Tests.Widgets
{
    public class GraphicsQualityTests
    {
        [Fact]
        public void QualityLevelFollowsEstimatedFillRateAgainstScreenSize()
        {
            // The stand-in reports no fill rate, shader level 50 and 4 GB, so the estimate is 3000 x cores x 2.
            int cores = SystemInfo.processorCount >= 6 ? 3 : SystemInfo.processorCount >= 3 ? 2 : 1;
            int fillRate = 3000 * cores * 2;
            Screen.SetResolution(1920, 1080, false);

            int level = AutoDetectGraphicPerformance.getAutoChooseQualityLevel();

            // Thresholds for 1920x1080 are about 65.8 x {30, 80, 160, 600, 960}.
            int expected = fillRate <= 1974 ? 0 : fillRate <= 5264 ? 1 : fillRate <= 10528 ? 2 : fillRate <= 39484 ? 3 : 4;
            Assert.Equal(expected, level);
            Screen.SetResolution(640, 480, false);
            Assert.True(AutoDetectGraphicPerformance.getAutoChooseQualityLevel() >= level);
            Screen.SetResolution(1920, 1080, false);
        }
    }
}
