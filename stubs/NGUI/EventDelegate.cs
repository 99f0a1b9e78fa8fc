// Stand-in for NGUI's EventDelegate: a callback kept in a list; Execute runs every callback in the list.
using System.Collections.Generic;

public class EventDelegate
{
    public delegate void Callback();

    private readonly Callback m_Callback;

    public EventDelegate(Callback callback)
    {
        m_Callback = callback;
    }

    public bool Execute()
    {
        if (m_Callback == null)
        {
            return false;
        }
        m_Callback();
        return true;
    }

    // Runs the callbacks in order over a copy, so a callback may add or remove entries.
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        foreach (EventDelegate del in list.ToArray())
        {
            del.Execute();
        }
    }

    // Adds the callback unless the list already holds it; returns the entry.
    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        foreach (EventDelegate del in list)
        {
            if (del.m_Callback == callback)
            {
                return del;
            }
        }
        EventDelegate added = new EventDelegate(callback);
        list.Add(added);
        return added;
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].m_Callback == callback)
            {
                list.RemoveAt(i);
                return true;
            }
        }
        return false;
    }
}
