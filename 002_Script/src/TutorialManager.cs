using Script.Tutorial;
using UnityEngine;

/// <summary>
/// Starts the guided tutorial. Plain stand-in: the tutorial's content (its steps, texts and highlights) is in no file
/// of this source, so starting it only logs that it was asked for.
/// </summary>
public class TutorialManager : ITutorialManager
{
    public static TutorialManager Instance { get; private set; }

    public TutorialManager()
    {
        Instance = this;
    }

    public void StartTutorial()
    {
        Debug.Log("Tutorial requested; its content is not part of this source.");
    }
}
