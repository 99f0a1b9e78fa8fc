using System;
using UnityEngine;

/// <summary>
/// Asks the name and kind of a new palette; Submit gives them to onSubmit when textChecker accepts
/// the name.
/// </summary>
public class CreateNewPaletteWindow : MonoBehaviour
{
    public enum PaletteTypeT
    {
        Normal,
        Submodel
    }

    public delegate void SubmitDelegate(string newName, PaletteTypeT type);

    public event SubmitDelegate onSubmit;

    public Func<string, bool> textChecker;

    public string Label { get; private set; }

    public string Title { get; private set; }

    public string Text { get; set; }

    public static CreateNewPaletteWindow Instantiate(string label, string title, string text)
    {
        var window = new GameObject("CreateNewPaletteWindow").AddComponent<CreateNewPaletteWindow>();
        window.Label = label;
        window.Title = title;
        window.Text = text;
        return window;
    }

    public void Submit(PaletteTypeT type)
    {
        if (textChecker != null && !textChecker(Text))
        {
            return;
        }
        onSubmit?.Invoke(Text, type);
        Destroy(gameObject);
    }
}
