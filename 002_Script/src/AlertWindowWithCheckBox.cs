using System;
using UnityEngine;

/// <summary>
/// A message with a check box (such as "Don't show this again"); closing it gives onSubmit the
/// answer and the check box's state.
/// </summary>
public class AlertWindowWithCheckBox : MonoBehaviour
{
    public Action<bool, bool> onSubmit;

    public string Text { get; private set; }

    public string Title { get; private set; }

    public string CheckBoxText { get; private set; }

    public bool IsChecked { get; set; }

    public static AlertWindowWithCheckBox Instantiate(string text, string title, string checkBoxText, bool isChecked)
    {
        var window = new GameObject("AlertWindowWithCheckBox").AddComponent<AlertWindowWithCheckBox>();
        window.Text = text;
        window.Title = title;
        window.CheckBoxText = checkBoxText;
        window.IsChecked = isChecked;
        return window;
    }

    public void Submit(bool isYes)
    {
        onSubmit?.Invoke(isYes, IsChecked);
        Destroy(gameObject);
    }
}
