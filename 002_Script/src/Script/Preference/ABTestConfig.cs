using System;

namespace Script.Preference
{
    /// <summary>
    /// The user's group in the program's A/B test. A tester is drawn into A or B by the shares the
    /// runtime test config names, or into neither; the draw is kept until the config starts a new
    /// test (another version date) or, with ChangeRatio, changes the shares.
    /// </summary>
    public class ABTestConfig
    {
        public enum TesterTypeT
        {
            TBD,
            A,
            B,
            None,
        }

        public TesterTypeT TesterType { get; set; } = TesterTypeT.TBD;

        public string VersionDate { get; set; } = "";

        public float RatioA { get; set; }

        public float RatioB { get; set; }

        public void AssignTesterType(RuntimeTestConfig config)
        {
            if (!config.enableABTest_Thumbnail)
            {
                return;
            }

            bool isNewTest = VersionDate != config.abTest_VersionDate_Str;
            bool isRatioChanged = RatioA != config.abTest_ratio_A || RatioB != config.abTest_ratio_B;
            if (TesterType != TesterTypeT.TBD && !isNewTest
                && !(config.abTest_OverwriteMethod == RuntimeTestConfig.ABTestOverwriteMethodT.ChangeRatio && isRatioChanged))
            {
                return;
            }

            double draw = new Random().NextDouble();
            TesterType = draw < config.abTest_ratio_A ? TesterTypeT.A
                : draw < config.abTest_ratio_A + config.abTest_ratio_B ? TesterTypeT.B
                : TesterTypeT.None;
            VersionDate = config.abTest_VersionDate_Str;
            RatioA = config.abTest_ratio_A;
            RatioB = config.abTest_ratio_B;
        }
    }
}
