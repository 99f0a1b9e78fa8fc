using System.Collections.Generic;
using Studio.Common;
using UnityEngine;

/// <summary>
/// Reuses Vertex objects between mesh builds: Reset makes every vertex handed out so far free again.
/// The main pool is shared; the other pool belongs to the calling thread.
/// </summary>
public class VertexPool
{
    private static readonly VertexPool s_MainPool = new VertexPool();

    [System.ThreadStatic]
    private static VertexPool s_ThreadPool;

    private readonly List<Vertex> _items = new List<Vertex>();
    private int _used;

    public static VertexPool GetPool(bool useMainPool)
    {
        return useMainPool ? s_MainPool : (s_ThreadPool ??= new VertexPool());
    }

    public void Reset()
    {
        _used = 0;
    }

    public Vertex GenerateVertex(ref Vector3 position, int colorCode)
    {
        if (_used < _items.Count)
        {
            Vertex vertex = _items[_used++];
            vertex.Set(ref position, colorCode);
            return vertex;
        }
        Vertex created = new Vertex(ref position, colorCode);
        _items.Add(created);
        _used++;
        return created;
    }
}
