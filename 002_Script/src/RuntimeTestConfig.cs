/*
 * Holds A/B test settings: a thumbnail switch, overwrite method, group ratios, version string and
 * assigned tester type. The shared copy is reached through Instance.
 */
using Script.Services;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/RuntimeTestConfig")]
public class RuntimeTestConfig : ScriptableSingleton<RuntimeTestConfig>
{
    public enum ABTestOverwriteMethodT
    {
        ChangeRatio,
        NewTest,
    }
    public bool enableABTest_Thumbnail;
    public ABTestOverwriteMethodT abTest_OverwriteMethod;
    public float abTest_ratio_A = 0.15f;
    public float abTest_ratio_B = 0.15f;
    public string abTest_VersionDate_Str = "0.0.0_0";
    public Script.Preference.ABTestConfig.TesterTypeT testerType = Script.Preference.ABTestConfig.TesterTypeT.TBD;

}
