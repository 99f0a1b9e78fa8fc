/*
 * Keeps localized texts as a serialized list of title/body pairs that Unity can save, and rebuilds
 * the title-to-body lookup in texts from that list each time Unity deserializes the asset. The
 * list is the stored form and texts is derived from it; OnBeforeSerialize writes nothing back, so
 * changes made only to texts are not saved.
 */
using System.Collections.Generic;
using UnityEngine;
using LEGO.IntegrationSDK.Utils;

[CreateAssetMenu(menuName = "LEGO/Language Item")]
public class LanguageItem : ScriptableObject ,ISerializationCallbackReceiver
{
    [SerializeField]
    private List<TextItem> _itemsList = new List<TextItem>();

    [System.Serializable]
    public class TextItem
    {
        public string textTitle;
        public string textBody;
    }

    public Dictionary<string, string> texts;

    public void RemoveItem(string key, bool saveAndReloadAsset = true)
    {
        for (int i = 0; i < _itemsList.Count; ++i)
        {
            // Only the first entry with a matching title is removed, and texts is not changed
            // until the next deserialization.
            if (_itemsList[i].textTitle == key)
            {
                _itemsList.RemoveAt(i);
                break;
            }
        }
    }

    public void OnAfterDeserialize()
    {
        if (texts == null)
        {
            texts = new Dictionary<string, string>();
        }
        // Clearing an existing dictionary drops entries left over from an earlier load.
        texts.Clear();

        if (_itemsList != null)
        {
            for (int i = 0; i < _itemsList.Count; i ++) {
                // On a repeated title the first body is kept and later ones are only logged.
                if (!texts.ContainsKey(_itemsList[i].textTitle))
                {
                    texts.Add(_itemsList[i].textTitle, _itemsList[i].textBody);
                }
                else
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Error, "Duplicate key in language dictionary,  key = " + _itemsList[i].textTitle + " value = " + _itemsList[i].textBody);
                }
            }
        }
    }

    public void OnBeforeSerialize()
    {
    }
}
