/*
 * Runs a caller-supplied async download function over a list of inputs, either one input per task
 * or one batch of inputs per task, with at most a configured number of tasks in flight at once.
 * Each call builds one DownloadState sized to the input count and shares it across all of its
 * tasks for progress reporting. TaskRunner.MakeTask wraps each call so that ordinary failures are
 * logged and skipped, while StoppingException and NetworkLostException propagate.
 * TaskRunner.RunTasks awaits a group and surfaces those two in preference to other errors.
 */
using DrabeRia.Common.Utilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Mobile.Core.Exceptions;

namespace Mobile.Core.Helpers;

using static UtilityExtensions;

public class Downloader(IOptions<AppSettings> appSettings, ILogger<Downloader> logger) : IDownloader
{
    private const int _defaultMaxBatchSize = 10;
    private const int _defaultMaxConcurrentDownloads = 5;
    private readonly ILogger _logger = logger;
    /// <summary>
    /// A zero or negative setting falls back to the default, so 0 in settings means 5 concurrent
    /// tasks.
    /// </summary>
    private readonly int _maxConcurrentDownloads = appSettings.Value.MaxConcurrentDownloads > 0 ? appSettings.Value.MaxConcurrentDownloads : _defaultMaxConcurrentDownloads;

    /// <summary>
    /// The same fallback applies here, giving 10. The value is read each time a batch method runs,
    /// both to split the inputs and to spot the short final batch.
    /// </summary>
    public int BatchSize { get; set; } = appSettings.Value.MaxBatchItems > 0 ? appSettings.Value.MaxBatchItems : _defaultMaxBatchSize;

    public async Task<IEnumerable<TResult>> DownloadBatches<TInput, TResult>(string name, IEnumerable<TInput> data,
        Func<IEnumerable<TInput>, DownloadState, Task<IEnumerable<TResult>>> func, CancellationToken cancellationToken = default)
    {
        // Materialises the input once, so its count can size DownloadState and the source is not
        // enumerated again.
        List<TInput> inputs = data.ToList();
        List<TResult> results = [];
        DownloadState state = new(inputs.Count);
        IEnumerable<List<TInput>> batches = inputs.SplitList(BatchSize);
        List<Task<IEnumerable<TResult>>> tasks = [];

        foreach (List<TInput> batch in batches)
        {
            // MakeTask is async, so func is invoked here and not when RunTasks is awaited.
            // RunTasks only waits for the group, which is what caps how many run at once.
            tasks.Add(TaskRunner.MakeTask(name, func, batch, state, _logger));

            cancellationToken.ThrowIfStopping();

            // Keeps queuing until the group holds _maxConcurrentDownloads tasks or this batch is
            // shorter than BatchSize. With 23 inputs, BatchSize 10 and a limit of 5, the batches
            // are 10, 10 and 3, and the short third batch flushes all three tasks.
            if (tasks.Count != _maxConcurrentDownloads && batch.Count >= BatchSize)
            {
                continue;
            }

            // A failed batch comes back from MakeTask as null and is dropped here, so the result
            // holds items only from batches that succeeded.
            foreach (IEnumerable<TResult> result in (await TaskRunner.RunTasks(tasks)).Where(x => x != null))
            {
                results.AddRange(result);
            }

            tasks.Clear();
        }

        // This is needed when every batch is full. With 20 inputs, the two full batches never
        // trigger a flush inside the loop, so they are awaited here.
        if (tasks.Count > 0)
        {
            foreach (IEnumerable<TResult> result in (await TaskRunner.RunTasks(tasks)).Where(x => x != null))
            {
                results.AddRange(result);
            }
        }

        return results;
    }

    public async Task DownloadBatches<TInput>(string name, IEnumerable<TInput> data, Func<IEnumerable<TInput>, DownloadState, Task> func, CancellationToken cancellationToken = default)
    {
        List<TInput> inputs = data.ToList();
        DownloadState state = new(inputs.Count);
        IEnumerable<List<TInput>> batches = inputs.SplitList(BatchSize);
        List<Task> tasks = [];

        foreach (List<TInput> batch in batches)
        {
            tasks.Add(TaskRunner.MakeTask(name, func, batch, state, _logger));

            cancellationToken.ThrowIfStopping();

            if (tasks.Count != _maxConcurrentDownloads && batch.Count >= BatchSize)
            {
                continue;
            }

            // Uses the same grouping rule as the result-returning overload. Failures are only
            // logged, so nothing is collected.
            await TaskRunner.RunTasks(tasks);
            tasks.Clear();
        }

        if (tasks.Count > 0)
        {
            await TaskRunner.RunTasks(tasks);
        }
    }

    public async Task<IEnumerable<TResult>> Download<TInput, TResult>(string name, IEnumerable<TInput> data,
        Func<TInput, DownloadState, Task<TResult>> func, CancellationToken cancellationToken = default)
    {
        List<TInput> inputs = data.ToList();
        List<TResult> results = [];
        DownloadState state = new(inputs.Count);
        // Typed as object? because the single-input MakeTask returns Task<object?>, which lets a
        // failed item yield null without TResult having to be nullable.
        List<Task<object?>> tasks = [];
        int count = 0;

        foreach (TInput input in inputs)
        {
            tasks.Add(TaskRunner.MakeTask(name, func, input, state, _logger));

            cancellationToken.ThrowIfStopping();
            count++;

            // Flushes when the group is full or the last input has been queued, so no trailing
            // await is needed. With 12 inputs and a limit of 5, groups of 5, 5 and 2 are awaited.
            if (tasks.Count != _maxConcurrentDownloads && count != inputs.Count)
            {
                continue;
            }

            // Null entries are skipped, whether they come from a logged failure or from func
            // returning null, so the result can be shorter than the input.
            foreach (object? result in (await TaskRunner.RunTasks(tasks)).Where(x => x != null))
            {
                results.Add((TResult)result!);
            }

            tasks.Clear();
        }

        return results;
    }

    public async Task Download<TInput>(string name, IEnumerable<TInput> data, Func<TInput, DownloadState, Task> func, CancellationToken cancellationToken = default)
    {
        List<TInput> inputs = data.ToList();
        DownloadState state = new(inputs.Count);
        List<Task> tasks = [];
        int count = 0;

        foreach (TInput input in inputs)
        {
            tasks.Add(TaskRunner.MakeTask(name, func, input, state, _logger));
            cancellationToken.ThrowIfStopping();
            count++;

            if (tasks.Count != _maxConcurrentDownloads && count != inputs.Count)
            {
                continue;
            }

            await TaskRunner.RunTasks(tasks);
            tasks.Clear();
        }
    }
}

/// <summary>
/// Wraps single download calls and awaits groups of them, separating errors that abort the whole
/// download from errors that only skip an input.
/// </summary>
public static class TaskRunner
{
    public static async Task<IEnumerable<TResult>> MakeTask<TInput, TResult>(string name, Func<IEnumerable<TInput>, DownloadState, Task<IEnumerable<TResult>>> func, IEnumerable<TInput> inputs,
        DownloadState state, ILogger? logger)
    {
        try
        {
            return await func(inputs, state);
        }
        catch (Exception x) when (x is StoppingException or NetworkLostException)
        {
            // Stop and network-loss errors are rethrown so that RunTasks can abort the group with
            // them.
            throw;
        }
        catch (Exception x)
        {
            // Any other failure is logged with the inputs serialised by ToJson and then swallowed.
            // Returning null marks the batch as failed, and DownloadBatches filters it out.
            logger.LogWrappedError($"Error downloading batch for '{name}'", $"Inputs = {inputs.ToJson()}", x);
            return null!;
        }
    }

    public static async Task MakeTask<TInput>(string name, Func<IEnumerable<TInput>, DownloadState, Task> func, IEnumerable<TInput> inputs,
        DownloadState state, ILogger? logger)
    {
        try
        {
            await func(inputs, state);
        }
        catch (Exception x) when (x is StoppingException or NetworkLostException)
        {
            throw;
        }
        catch (Exception x)
        {
            // Logged and swallowed, so one failing batch does not stop the others in its group.
            logger.LogWrappedError($"Error downloading batch for '{name}'", $"Inputs = {inputs.ToJson()}", x);
        }
    }

    public static async Task<object?> MakeTask<TInput, TResult>(string name, Func<TInput, DownloadState, Task<TResult>> func, TInput input, DownloadState state, ILogger? logger)
    {
        try
        {
            return await func(input, state);
        }
        catch (Exception x) when (x is StoppingException or NetworkLostException)
        {
            throw;
        }
        catch (Exception x)
        {
            // The input is logged in its string form, and the null return is filtered out by
            // Download.
            logger.LogWrappedError($"Error downloading for '{name}'", $"Input = {input}", x);
            return null!;
        }
    }

    public static async Task MakeTask<T>(string name, Func<T, DownloadState, Task> func, T input, DownloadState state, ILogger logger)
    {
        try
        {
            await func(input, state);
        }
        catch (Exception x) when (x is StoppingException or NetworkLostException)
        {
            throw;
        }
        catch (Exception x)
        {
            logger.LogWrappedError($"Error downloading for '{name}'", $"Input = {input}", x);
        }
    }

    public static async Task<IEnumerable<T>[]> RunTasks<T>(IList<Task<IEnumerable<T>>> tasks)
    {
        Task<IEnumerable<T>[]>? allTasks = null;
        try
        {
            allTasks = Task.WhenAll(tasks);
            // Awaiting WhenAll rethrows only the first failure, so the catch reads the aggregate
            // on allTasks to see every failure.
            return await allTasks;
        }
        catch
        {
            // NetworkLostException takes precedence over StoppingException even when another task
            // failed first, and any other error is rethrown as caught. If WhenAll itself threw,
            // allTasks stays null and the original exception is rethrown.
            Exception? networkLost = allTasks?.Exception?.InnerExceptions?.FirstOrDefault(x => x is NetworkLostException);
            if (networkLost != null)
            {
                throw networkLost;
            }

            Exception? stopping = allTasks?.Exception?.InnerExceptions?.FirstOrDefault(x => x is StoppingException);
            if (stopping != null)
            {
                throw stopping;
            }

            throw;
        }
    }

    public static async Task<object?[]> RunTasks(IList<Task<object?>> tasks)
    {
        Task<object?[]>? allTasks = null;
        try
        {
            allTasks = Task.WhenAll(tasks);
            // Same precedence rules as the sequence overload, used by the per-input Download.
            return await allTasks;
        }
        catch
        {
            Exception? networkLost = allTasks?.Exception?.InnerExceptions?.FirstOrDefault(x => x is NetworkLostException);
            if (networkLost != null)
            {
                throw networkLost;
            }

            Exception? stopping = allTasks?.Exception?.InnerExceptions?.FirstOrDefault(x => x is StoppingException);
            if (stopping != null)
            {
                throw stopping;
            }

            throw;
        }
    }

    public static async Task RunTasks(IList<Task> tasks)
    {
        Task? allTasks = null;
        try
        {
            allTasks = Task.WhenAll(tasks);
            // Same precedence rules, used by both overloads that return no results.
            await allTasks;
        }
        catch
        {
            Exception? networkLost = allTasks?.Exception?.InnerExceptions?.FirstOrDefault(x => x is NetworkLostException);
            if (networkLost != null)
            {
                throw networkLost;
            }

            Exception? stopping = allTasks?.Exception?.InnerExceptions?.FirstOrDefault(x => x is StoppingException);
            if (stopping != null)
            {
                throw stopping;
            }

            throw;
        }
    }
}
