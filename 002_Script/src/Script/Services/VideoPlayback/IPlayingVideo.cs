using System;
using Cysharp.Threading.Tasks;

namespace Script.Services.VideoPlayback
{
    /// <summary>
    /// A video playing into an output the views can show.
    /// </summary>
    public interface IPlayingVideo<T> : IDisposable
    {
        T Output { get; }

        UniTask WaitUntilReady();

        void Play();

        void Stop();
    }
}
