using System;
using System.Collections.Generic;
using Studio.DataModel.Info;
using UnityEngine;

/// <summary>
/// Sets the angle parts are shown at in the palette; Save runs onClickSave with the parts' infos
/// changed. Its preview view is in no file of the first commit.
/// </summary>
public class PartsThumbnailAngleSettingWindow : MonoBehaviour
{
    public event Action onClickSave;

    public List<PartInfo> PartInfoList { get; private set; }

    public static PartsThumbnailAngleSettingWindow Instantiate(List<PartInfo> partInfoList, ModelLibrary modelLibrary)
    {
        var window = new GameObject("PartsThumbnailAngleSettingWindow").AddComponent<PartsThumbnailAngleSettingWindow>();
        window.PartInfoList = partInfoList;
        return window;
    }

    public void Save()
    {
        onClickSave?.Invoke();
        Destroy(gameObject);
    }
}
