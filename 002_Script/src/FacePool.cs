using System.Collections.Generic;
using Studio.Common;

/// <summary>
/// Reuses Face objects between mesh builds: Reset makes every face handed out so far free again.
/// The main pool is shared; the other pool belongs to the calling thread.
/// </summary>
public class FacePool
{
    private static readonly FacePool s_MainPool = new FacePool();

    [System.ThreadStatic]
    private static FacePool s_ThreadPool;

    private readonly List<Face> _items = new List<Face>();
    private int _used;

    public static FacePool GetPool(bool useMainPool)
    {
        return useMainPool ? s_MainPool : (s_ThreadPool ??= new FacePool());
    }

    public void Reset()
    {
        _used = 0;
    }

    public Face GenerateFace(int a, int b, int c)
    {
        if (_used < _items.Count)
        {
            Face face = _items[_used++];
            face.Set(a, b, c);
            return face;
        }
        Face created = new Face(a, b, c);
        _items.Add(created);
        _used++;
        return created;
    }
}
