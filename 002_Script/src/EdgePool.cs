using System.Collections.Generic;
using Studio.Common;

/// <summary>
/// Reuses Edge objects between mesh builds: Reset makes every edge handed out so far free again.
/// The main pool is shared; the other pool belongs to the calling thread.
/// </summary>
public class EdgePool
{
    private static readonly EdgePool s_MainPool = new EdgePool();

    [System.ThreadStatic]
    private static EdgePool s_ThreadPool;

    private readonly List<Edge> _items = new List<Edge>();
    private int _used;

    public static EdgePool GetPool(bool useMainPool)
    {
        return useMainPool ? s_MainPool : (s_ThreadPool ??= new EdgePool());
    }

    public void Reset()
    {
        _used = 0;
    }

    public Edge GenerateEdge(int a, int b)
    {
        if (_used < _items.Count)
        {
            Edge edge = _items[_used++];
            edge.Set(a, b);
            return edge;
        }
        Edge created = new Edge(a, b);
        _items.Add(created);
        _used++;
        return created;
    }
}
