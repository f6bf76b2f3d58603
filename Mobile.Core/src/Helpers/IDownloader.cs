/*
 * Declares a downloader that applies an async callback to inputs, either in groups or one input at
 * a time. Every callback also receives a DownloadState. Overloads differ in whether results are
 * collected, and all accept a cancellation token. BatchSize is settable.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mobile.Core.Helpers;

public interface IDownloader
{
    int BatchSize { get; set; }

    Task<IEnumerable<TResult>> DownloadBatches<TInput, TResult>(string name, IEnumerable<TInput> inputs, Func<IEnumerable<TInput>, DownloadState, Task<IEnumerable<TResult>>> func, CancellationToken cancellationToken = default);
    Task DownloadBatches<TInput>(string name, IEnumerable<TInput> inputs, Func<IEnumerable<TInput>, DownloadState, Task> func, CancellationToken cancellationToken = default);
    Task<IEnumerable<TResult>> Download<TInput, TResult>(string name, IEnumerable<TInput> inputs, Func<TInput, DownloadState, Task<TResult>> func, CancellationToken cancellationToken = default);
    Task Download<TInput>(string name, IEnumerable<TInput> inputs, Func<TInput, DownloadState, Task> func, CancellationToken cancellationToken = default);
}
