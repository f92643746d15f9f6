/*
 * Downloads queued images one at a time on a single background task, fetching each pending URI
 * once and handing the result to every callback registered for it meanwhile. Add records callbacks
 * in InQueue and enqueues only new URIs; RunLoop starts the worker when none is running, and the
 * worker stops once the queue is empty. All state is static, so every instance shares one queue,
 * one callback map and the data source from the newest constructor. AddLock guards the map and the
 * queue's emptiness check, Lock guards starting the worker.
 */
using CyveTix.DataSources.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveTix.App.DataSources
{
    public class ImageProcessor
    {
        /// <summary>
        /// One entry per pending URI, holding the callback of the first request for it.
        /// </summary>
        private static readonly ConcurrentQueue<ProcessImage> ImageQueue = new ConcurrentQueue<ProcessImage>();
        /// <summary>
        /// Every callback waiting on each pending URI, the first one included.
        /// </summary>
        private static readonly Dictionary<Uri, List<Action<byte[]>>> InQueue = new Dictionary<Uri, List<Action<byte[]>>>();
        private static readonly object Lock = new object();
        private static readonly object AddLock = new object();

        private static IBaseImageDataSource _imageDataSource;
        /// <summary>
        /// The running worker, or null once it has found the queue empty.
        /// </summary>
        private static Task _currentTask;

        public ImageProcessor(IBaseImageDataSource imageDataSource)
        {
            _imageDataSource = imageDataSource;
        }

        /// <summary>
        /// Drops all pending URIs and callbacks; a download already running still finishes and,
        /// finding no map entry, calls only its own first callback.
        /// </summary>
        public void Clear()
        {
            lock (AddLock)
            {
                InQueue.Clear();

                while (!ImageQueue.IsEmpty)
                {
                    ImageQueue.TryDequeue(out _);
                }
            }
        }

        /// <summary>
        /// A URI already pending only gains a callback and starts no new download; the Uri itself
        /// is the dictionary key.
        /// </summary>
        public void Add(Uri imageUri, Action<byte[]> imageLoaded)
        {
            lock (AddLock)
            {
                if (InQueue.ContainsKey(imageUri))
                {
                    InQueue[imageUri].Add(imageLoaded);
                    return;
                }

                InQueue.Add(imageUri, new List<Action<byte[]>> { imageLoaded });
                ImageQueue.Enqueue(new ProcessImage
                {
                    ImageUri = imageUri,
                    ImageLoaded = imageLoaded
                });

                // Called while holding AddLock, so the worker can't decide the queue is empty
                // between this enqueue and the running check.
                RunLoop();
            }
        }

        /// <summary>
        /// The outer check skips the lock when a worker is already running; the inner one under
        /// Lock keeps two callers from both starting one.
        /// </summary>
        private static void RunLoop()
        {
            if (_currentTask != null && !_currentTask.IsCompleted)
                return;

            lock (Lock)
            {
                if (_currentTask != null && !_currentTask.IsCompleted)
                    return;

                _currentTask = Task.Run(async () =>
                {
                    while (true)
                    {
                        lock (AddLock)
                        {
                            // Sharing AddLock with Add means a URI enqueued concurrently is either
                            // seen here, or Add finds no running worker and starts a new one.
                            if (ImageQueue.IsEmpty)
                            {
                                _currentTask = null;
                                return;
                            }
                        }

                        // On a failed dequeue, looping back lets the empty check decide whether to
                        // stop.
                        if (!ImageQueue.TryDequeue(out var item))
                            continue;

                        // Callbacks receive whatever GetImageAsync returns, null included; a
                        // failed download gives null and the loop goes on.
                        byte[] image = null;
                        try
                        {
                            image = await _imageDataSource.GetImageAsync(item.ImageUri);
                        }
                        catch (Exception) { }
                        var handled = false;

                        List<Action<byte[]>> callbacks;
                        // Removing the entry under AddLock means any Add after this point queues a
                        // fresh download instead of joining a list already being delivered.
                        lock (AddLock)
                        {
                            if (InQueue.TryGetValue(item.ImageUri, out callbacks))
                                InQueue.Remove(item.ImageUri);
                        }

                        if (callbacks != null)
                        {
                            foreach (var callback in callbacks)
                            {
                                callback.Invoke(image);

                                // The first callback is also in the map list, so it is marked
                                // handled there; the fallback below fires only when the entry was
                                // gone, as after Clear.
                                if (callback.Equals(item.ImageLoaded))
                                {
                                    handled = true;
                                }
                            }
                        }

                        if (!handled)
                        {
                            item.ImageLoaded.Invoke(image);
                        }
                    }
                });
            }
        }
    }
}
