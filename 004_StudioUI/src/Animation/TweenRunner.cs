/*
 * Advances every registered step once per frame with Unity's frame delta and drops steps that
 * return false. A single async loop runs while any step is registered and exits when none remain.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Studio.UI.Animation
{
    public class TweenRunner : ITweenRunner
    {
        private readonly List<Func<float, bool>> _running = new List<Func<float, bool>>();

        public void Run(Func<float, bool> advance)
        {
            _running.Add(advance);
            // Only the first registration starts the loop. Later ones join the list that the
            // running loop already walks.
            if (_running.Count == 1)
            {
                Loop().Forget();
            }
        }

        private async UniTaskVoid Loop()
        {
            while (_running.Count > 0)
            {
                await UniTask.Yield();
                // Iterating a copy lets steps be removed, or new ones be added, during the pass.
                foreach (var advance in _running.ToArray())
                {
                    if (!advance(Time.deltaTime))
                    {
                        _running.Remove(advance);
                    }
                }
            }
        }
    }
}
