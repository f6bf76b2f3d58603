using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using Microsoft.JSInterop;
using System.Linq;
using AsyncAwaitBestPractices;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Mobile.Common.Enums;
using Mobile.Common;

namespace Mobile.UI.Components;

/// <summary>
/// Streams local images into web view elements through the JS function setImage. At most
/// _parallelLimit workers drain the queue.
/// </summary>
internal class StreamedImageHelper
{
    /// <summary>
    /// Keyed by element id. Queuing the same element again before a worker takes it replaces the
    /// location, so only the latest is sent.
    /// </summary>
    static ConcurrentDictionary<string, string> _queue = [];
    static int _parallelLimit = 1;
    static int _processCount = 0;
    static object lockObj = new();

    static IJSRuntime JS;

    internal static void QueueImage(string imageElementId, string imageLocation, IJSRuntime jsRuntime)
    {


        // The runtime from the most recent call is used for every later send.
        JS = jsRuntime;

        _queue[imageElementId] = imageLocation;

        lock (lockObj)
        {
            // Decide to start processing items.
            if (_processCount < _parallelLimit)
            {
                // The count is raised inside the lock before the worker starts, so concurrent
                // callers cannot exceed the limit.
                _processCount++;
                Threads.InvokeToWorkerThread(ProcessNextItem);
            }
        }
    }

    public static void Cancel(string imageElementId)
    {
        // This has no effect once a worker has already removed the item.
        _queue.TryRemove(imageElementId, out _);
    }

    // Each worker processes items in a loop until there are no more items.
    static async Task ProcessNextItem()
    {
        var fileManager = Services.Get<FileManager>();
        while (true)
        {
            // The worker decides to stop under the lock in which QueueImage decides to start one,
            // so an item queued as the worker stops finds the count lowered and starts a worker.
            lock (lockObj)
            {
                if (_queue.Count == 0)
                {
                    _processCount--;
                    return;
                }
            }
            // Grab an item.
            var item = _queue.First();
            // Remove fails if Cancel took the key after First. The loop then simply moves on.
            if (_queue.Remove(item.Key, out var imageLocation))
            {
                try
                {
                    var imagePath = await fileManager.GetFullFilePath(imageLocation, GfDirectory.Files);

                    var imageFile = File.OpenRead(imagePath);
                    var dotnetImageStream = new DotNetStreamReference(imageFile);

                    // This is fire-and-forget, so the worker can open the next file before this
                    // one is sent.
                    Threads.InvokeToUIThread(async () =>
                    {
                        await JS.InvokeVoidAsync("setImage", item.Key, dotnetImageStream);
                    });

                }
                catch(FileNotFoundException)
                {
                    //Do nothing, we just want to ignore this file
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
        }
    }

    /// <summary>
    /// Unlike the queue, this does not catch exceptions; a missing file propagates to the caller.
    /// </summary>
    public static async Task<string> LoadImageIntoMemory(string imageLocation, IJSRuntime jsRuntime)
    {
        var fileManager = Services.Get<FileManager>();
        var imagePath = await fileManager.GetFullFilePath(imageLocation, GfDirectory.Files);
        var dotnetImageStream = new DotNetStreamReference(File.OpenRead(imagePath));

        return await jsRuntime.InvokeAsync<string>("loadImageIntoMemory", dotnetImageStream);
    }

    public static async Task CleanupImageFromMemory(string url, IJSRuntime jsRuntime)
    {

        await jsRuntime.InvokeAsync<string>("cleanupImageFromMemory", url);
    }
}
