// Stand-in for NGUI's UIProgressBar: a value from 0 to 1 that runs onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
    public static UIProgressBar current;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField]
    protected float mValue;

    public float value
    {
        get => mValue;
        set
        {
            float v = Mathf.Clamp01(value);
            if (mValue == v)
            {
                return;
            }
            mValue = v;
            ForceUpdate();
        }
    }

    /// <summary>
    /// Sets the value; onChange runs only when notify is set.
    /// </summary>
    public void Set(float input, bool notify = true)
    {
        float v = Mathf.Clamp01(input);
        if (mValue == v)
        {
            return;
        }
        mValue = v;
        if (notify)
        {
            ForceUpdate();
        }
    }

    public virtual void ForceUpdate()
    {
        if (current != null)
        {
            return;
        }
        current = this;
        EventDelegate.Execute(onChange);
        current = null;
    }
}
