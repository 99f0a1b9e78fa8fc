/*
 * Opens model files one at a time, in the order they were enqueued, and lets callers await them.
 * Enqueue stores each file with its own completion source, which is also kept in a pending list.
 * After StartProcessingQueue, a background loop dequeues items, asks the model loader to open each
 * file and waits for a FileFullyLoadedSignal before taking the next one. Dispose cancels that
 * loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Services;
using Studio.Application.Services;
using Studio.Application.Signals.FileState;
using UnityEngine;
using Zenject;

namespace Services
{
    public class QueuedFileOpenService : IQueuedFileOpenService, IDisposable
    {
        private readonly IModelLoaderService _modelLoaderService;
        private readonly SignalBus _signalBus;

        /// <summary>
        /// Enqueue takes this lock before the _pending lock, so any code that holds both must take
        /// them in that order.
        /// </summary>
        private readonly Queue<Item> _filePaths = new();
        /// <summary>
        /// Holds the completion sources of items that have been enqueued but not finished. An entry
        /// is removed only in ProcessItemAsync's finally block, after its file has loaded, failed
        /// or been cancelled.
        /// </summary>
        private readonly List<UniTaskCompletionSource> _pending = new();
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// This flag is set once and never cleared, so StartProcessingQueue can succeed only once
        /// per instance.
        /// </summary>
        private bool _isProcessingQueue;

        public QueuedFileOpenService(IModelLoaderService modelLoaderService, SignalBus signalBus)
        {
            _modelLoaderService = modelLoaderService;
            _signalBus = signalBus;
        }

        private readonly struct Item
        {
            public string FilePath { get; }
            public bool SetModified { get; }
            public UniTaskCompletionSource CompletionSource { get; }

            public Item(string filePath, bool setModified)
            {
                FilePath = filePath;
                SetModified = setModified;
                CompletionSource = new UniTaskCompletionSource();
            }
        }

        public void Enqueue(string filePath, bool setModified)
        {
            lock (_filePaths)
            {
                lock (_pending)
                {
                    var item = new Item(filePath, setModified);
                    _filePaths.Enqueue(item);
                    _pending.Add(item.CompletionSource);
                }
            }
        }

        public void StartProcessingQueue()
        {
            if (_isProcessingQueue)
            {
                throw new InvalidOperationException("Queue processing has already been started.");
            }

            _isProcessingQueue = true;
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();

            ProcessQueueAsync(_cancellationTokenSource.Token).Forget();
        }

        public UniTask WaitForAllCurrentFilesToBeOpenedAsync()
        {
            lock (_pending)
            {
                // ToArray takes a snapshot under the lock, so files enqueued after this call are
                // not waited for.
                var tasksToWaitFor = _pending.ToArray().Select(f => f.Task);
                return UniTask.WhenAll(tasksToWaitFor);
            }
        }

        private async UniTask ProcessQueueAsync(CancellationToken cancellationToken)
        {
            // We don't want the queue processing to stop, so don't dispose
            while (!cancellationToken.IsCancellationRequested)
            {
                Item? item = null;
                lock (_filePaths)
                {
                    if (_filePaths.TryDequeue(out var filePath))
                    {
                        item = filePath;
                    }
                }

                // Breath delay between trying to dequeue if not processing
                if (item == null)
                {
                    // While the queue is empty the loop polls every 100 ms of real time.
                    // Cancelling the token throws from here and ends the loop.
                    await UniTask.Delay(100, DelayType.Realtime, cancellationToken: cancellationToken);
                    continue;
                }

                try
                {
                    await ProcessItemAsync(item.Value, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown so the loop stops. Any other failure is logged and
                    // the loop moves on to the next file.
                    throw;
                }
                catch (Exception e)
                {
                    Debug.LogException(new Exception("Exception occurred while opening file", e));
                }

                await UniTask.Yield(cancellationToken);
            }
        }

        private async UniTask ProcessItemAsync(Item item, CancellationToken cancellationToken)
        {
            // Any FileFullyLoadedSignal raised while this item is open completes its source.
            // TrySetResult ignores repeated signals.
            void HandleFileFullyLoaded() => item.CompletionSource.TrySetResult();

            try
            {
                _signalBus.Subscribe<FileFullyLoadedSignal>(HandleFileFullyLoaded);
                _modelLoaderService.openModelByPath(item.FilePath, item.SetModified, async: true);

                // The external cancellation lets Dispose stop this wait even though the completion
                // source itself is still pending.
                await item.CompletionSource.Task.AttachExternalCancellation(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // The item is marked cancelled so that anyone awaiting it is released with a
                // cancellation.
                item.CompletionSource.TrySetCanceled();
                throw;
            }
            catch (Exception e)
            {
                item.CompletionSource.TrySetException(e);
                throw;
            }
            finally
            {
                // Unsubscribing in every outcome keeps a later file's signal from reaching this
                // item's handler.
                _signalBus.TryUnsubscribe<FileFullyLoadedSignal>(HandleFileFullyLoaded);
                lock (_pending)
                {
                    _pending.Remove(item.CompletionSource);
                }
            }
        }

        public void Dispose()
        {
            // This ends ProcessQueueAsync at its next delay, yield or signal wait.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }
    }
}
