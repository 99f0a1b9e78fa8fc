using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// Reads text files on its own thread (run doWork on it), one after another, and hands each file's
/// text with its request to the callback on that thread; a file that cannot be read gives null text.
/// terminate ends doWork once the current file is done.
/// </summary>
public class StringLoader<T>
{
    public delegate void Callback(in T request, string data);

    private readonly Callback _callback;
    private readonly Queue<(string path, T request)> _queue = new Queue<(string path, T request)>();
    private bool _terminated;

    public StringLoader(Callback callback)
    {
        _callback = callback;
    }

    public void readAllLines(string path, T request)
    {
        lock (_queue)
        {
            _queue.Enqueue((path, request));
            Monitor.Pulse(_queue);
        }
    }

    public void doWork()
    {
        while (true)
        {
            (string path, T request) item;
            lock (_queue)
            {
                while (_queue.Count == 0 && !_terminated)
                {
                    Monitor.Wait(_queue);
                }
                if (_terminated)
                {
                    return;
                }
                item = _queue.Dequeue();
            }

            string data = null;
            try
            {
                data = File.ReadAllText(item.path);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            _callback(in item.request, data);
        }
    }

    public void terminate()
    {
        lock (_queue)
        {
            _terminated = true;
            Monitor.PulseAll(_queue);
        }
    }
}
