/*
 * On Awake, preferences assign the A/B tester type, and the result is copied back into the shared
 * config.
 */
using UnityEngine;

public class RuntimeConfig : MonoBehaviour
{

    public ScriptableObject runtimeTestConfig;

    void Awake()
    {
        RuntimeTestConfig config = RuntimeTestConfig.Instance; 
        Preferences.Instance.ABTestConfig.AssignTesterType(config);
        config.testerType = Preferences.Instance.ABTestConfig.TesterType;
    }
}
