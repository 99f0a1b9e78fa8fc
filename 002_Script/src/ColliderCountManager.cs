using System.Collections.Generic;
using UnityEngine;
using Zenject;

/// <summary>
/// This clas is to manage the number of colliders in the scene to be less than MAX_COLLIDER_COUNT
/// because PhysX has a fixed size memory allocation for collider count = 262144
/// We primarily dismiss small colliders but it does not work when the main camera goes too close to the scene (several layer deeps)
/// </summary>
public class ColliderCountManager
{
    /// <summary>
    /// Dismissal starts at 220000 colliders and removes smallest-volume groups until at most 200000
    /// remain.
    /// </summary>
    private const long MAX_COLLIDER_COUNT = 220000;
    private const long COLLIDER_COUNT_FOR_DISMISSAL = 200000;
    /// <summary>
    /// Once the count falls below 100000, the minimum-volume filter is lifted.
    /// </summary>
    private const long COLLIDER_COUNT_FOR_RESET_MIN_VOLUME = 100000;
    
    private static object s_syncRoot = new object();
    private static ColliderCountManager s_instance;
    private SignalBus _signalBus;
    private long m_minVolume;
    private long m_total;
    private SortedDictionary<long, Dictionary<BoxCollider, bool>> m_volumeToCollidersMap;

    private ColliderCountManager()
    {
        m_volumeToCollidersMap = new SortedDictionary<long, Dictionary<BoxCollider, bool>>();  
        Reset();

        // Resolved from the project container because this singleton is not created by injection.
        // Loading or closing files clears the bookkeeping.
        _signalBus = ProjectContext.Instance.Container.Resolve<SignalBus>();
        _signalBus.Subscribe<Studio.Application.Signals.FileState.FileLoadingSignal>(Reset);
        _signalBus.Subscribe<Studio.Application.Signals.FileState.AllFilesClosedSignal>(Reset);
    }

    public static ColliderCountManager Instance
    {
        get 
        { 
            lock (s_syncRoot) 
            {
                if (s_instance == null)
                {
                    s_instance = new ColliderCountManager();
                }
            } 
            return s_instance; 
        }
    }

    /// <summary>
    /// Volumes below m_minVolume are refused. Reaching the cap triggers dismissal, which may raise
    /// that minimum.
    /// </summary>
    public bool CanAddCollider(long volume)
    {
        if (volume < m_minVolume)
        {
            // if the given size is too small we don't add it
            return false;
        }

        if (m_total >= MAX_COLLIDER_COUNT)
        {
            // start dismissing the colliders small-sized first
            DismissColliders();

            // check again after dismissal, if size is too small we don't add it
            if (volume < m_minVolume)
            {
                return false;
            }
        }

        return true;
    }

    public bool AddCollider(long volume, BoxCollider collider)
    {
       if (!CanAddCollider(volume))
        {
            return false;
        }
        
        // keep track of the collider, grouped by volume
        Dictionary<BoxCollider, bool> dic = null;
        if (!m_volumeToCollidersMap.TryGetValue(volume, out dic))
        {
            dic = new Dictionary<BoxCollider, bool>();
            m_volumeToCollidersMap.Add(volume, dic);
        }
        // Adding the same collider twice throws, because Dictionary.Add rejects duplicate keys.
        dic.Add(collider, true);            
            
        
        // increment the total count
        m_total += 1;

        return true;
    }
    
    public bool AddCollider(BoxCollider collider)
    {
        long volume = GetVolume(collider);
        return AddCollider(volume, collider);
    }

    public void DestroyCollidersInGameObject(GameObject go)
    {
        BoxCollider[] colliders = go.GetComponents<BoxCollider>();
        int len = colliders.Length;
        for (int i = 0; i < len; i++)
        {
            DestroyCollider(colliders[i]);
        }
    }

    /// <summary>
    /// The volume is recomputed from the current size, so a collider resized after it was added is
    /// not found and is left in place.
    /// </summary>
    public void DestroyCollider(BoxCollider collider)
    {           
        // destroy and remove bookkeeping
        long volume = GetVolume(collider);
        Dictionary<BoxCollider, bool> dic = null;
        if (m_volumeToCollidersMap.TryGetValue(volume, out dic))
        {
            if (dic.ContainsKey(collider))
            {
                Object.Destroy(collider);
                dic.Remove(collider);

                // decrement the total count
                m_total -= 1;
            }
        }
        
        // After deleting a number of colliders, 
        // we want check if we want to reset minVolume again when we reload a scene
        if ((m_minVolume > 0 && m_total < COLLIDER_COUNT_FOR_RESET_MIN_VOLUME))
        {
            m_minVolume = 0;
        }
    }

    private void DismissColliders()
    {
        // system toll free memory is about 10MB with 262144 table size
        while (m_total > COLLIDER_COUNT_FOR_DISMISSAL)
        {
            SortedDictionary<long, Dictionary<BoxCollider, bool>>.Enumerator iter = m_volumeToCollidersMap.GetEnumerator();
            iter.MoveNext();
            KeyValuePair<long, Dictionary<BoxCollider, bool>> kv = iter.Current;
            m_total -= kv.Value.Count;
            foreach (var pair in kv.Value)
            {
               // clean collider in game
                UnityEngine.Object.DestroyImmediate(pair.Key);
            }
            m_volumeToCollidersMap.Remove(kv.Key);
        }

        // find the new minimum size object
        SortedDictionary<long, Dictionary<BoxCollider, bool>>.Enumerator it = m_volumeToCollidersMap.GetEnumerator();
        it.MoveNext();
        m_minVolume = it.Current.Key;
    }

    /// <summary>
    /// Truncates toward zero, so any box smaller than one unit cube has volume 0.
    /// </summary>
    private long GetVolume(BoxCollider collider)
    {
        return (long)(collider.size.x * collider.size.y * collider.size.z);
    }

    /// <summary>
    /// Only forgets tracked colliders; it does not destroy them.
    /// </summary>
    public void Reset()
    {
        m_volumeToCollidersMap.Clear();
        m_minVolume = 0;
        m_total = 0;
    }
}
