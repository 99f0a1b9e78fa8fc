// Stand-in for NGUI's UIToggle: a checked state.
using UnityEngine;

public class UIToggle : MonoBehaviour
{
    public bool value;

    public void Set(bool state)
    {
        value = state;
    }
}
