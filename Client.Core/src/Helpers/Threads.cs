/*
 * Static helpers that move work between the UI thread and background threads and check which
 * thread is running. UI dispatch goes through a delegate the platform supplies via Configure.
 * InvokeToUIThread throws until Configure is called, and RunOnUIThread and WaitOnUIThread reach it
 * when called off the UI thread. Thread identity comes from a registered DeviceManager; with none
 * registered, every thread counts as a worker. The Wait methods block until the work ends or the
 * timeout passes and rethrow its exception with the original stack. Failures of work dispatched by
 * the Invoke methods are only logged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;
using Client.Core.ServiceAccessLayer;

namespace Client.Core.Helpers
{
    public class Threads
    {
        public const string NOT_UI_THREAD_EXCEPTION = "EnsureIsUIThread determined that this process was NOT running on a UI thread.";
        public const string NOT_WORKER_THREAD_EXCEPTION = "EnsureIsWorkerThread determined that this process was NOT running on a worker thread.";

        /// <summary>
        /// Holds the platform's UI dispatcher; null until Configure and again after
        /// ClearConfiguration.
        /// </summary>
        private static Action<Action> internalInvokeToUIThread;

        public static int CurrentThreadId => Environment.CurrentManagedThreadId;

        /// <summary>
        /// Falls back to false when no DeviceManager is registered.
        /// </summary>
        public static bool IsUIThread => Services.TryGet<DeviceManager>(out DeviceManager deviceManager) ? deviceManager.IsUIThread : default(bool);

        public static void Configure(Action<Action> invokeToUIThread)
        {
            internalInvokeToUIThread = invokeToUIThread;
        }

        public static void ClearConfiguration()
        {
            internalInvokeToUIThread = null;
        }

        public static void EnsureIsUIThread()
        {
            if (!IsUIThread)
                throw new InvalidThreadException(Threads.NOT_UI_THREAD_EXCEPTION);
        }

        public static void EnsureIsWorkerThread()
        {
            if (IsUIThread)
                throw new InvalidThreadException(Threads.NOT_WORKER_THREAD_EXCEPTION);
        }

        public static void InvokeToUIThread(Action action)
        {
            if (internalInvokeToUIThread == null)
            {
                throw new NullReferenceException("Configure() method must be called to set invokeToUIThread");
            }

            // A null action is ignored only after the configuration check, so an unconfigured call
            // still throws.
            if (action == null)
            {
                return;
            }

            if (IsUIThread)
            {
                action();
                return;
            }

            // The caller's stack is captured before dispatch, because the action later runs on the
            // UI thread from a different stack; it is logged together with any exception the
            // action throws.
            var sourceCallerStackException = new CustomStackTraceException("InvokeToUIThread source caller stack", DeviceManager.StackTrace);

            Action invokeAction = () =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // Rewraps the captured caller stack under the action's message so the log
                    // shows both.
                    sourceCallerStackException = new CustomStackTraceException(e.Message, sourceCallerStackException.StackTrace);
                    Logger.LogException(new AggregateException(e, sourceCallerStackException));
                }
            };
            internalInvokeToUIThread(invokeAction);
        }

        public static void RunOnUIThread(Action action)
        {
            if (IsUIThread)
            {
                action?.Invoke();
                return;
            }
            InvokeToUIThread(action);
        }

        public static bool WaitOnUIThread(Func<Task> asyncTask, int timeout)
        {
            if (asyncTask == null) return true;
            if (IsUIThread)
            {
                // Waiting here would block the UI thread itself, so the task is only started and
                // true is returned at once; its completion and errors are not observed.
                asyncTask();
                return true;
            }

            Exception exception = null;
            var tcs = new TaskCompletionSource<bool>();


            Threads.InvokeToUIThread(async () =>
            {
                try
                {
                    await asyncTask();
                }
                catch (Exception e)
                {
                    exception = e;
                }

                tcs.SetResult(true);
            });

            // Timeout is in milliseconds and -1 waits forever; on timeout this returns false while
            // the task keeps running, and a later exception is not rethrown.
            var completed =tcs.Task.Wait(timeout);

            if (exception != null)
            {
                // Rethrows on the caller's thread, keeping the original stack trace.
                ExceptionDispatchInfo.Capture(exception).Throw();
            }

            return completed;
        }

        public static bool WaitOnUIThread(Action action, int timeout)
        {
            if (action == null) return true;

            // Task.Delay(0) only gives the lambda an await; the action itself runs synchronously
            // on the UI thread.
            return WaitOnUIThread(async () =>
            {
                action?.Invoke();
                await Task.Delay(0);
            }, timeout);
        }

        public static void InvokeToWorkerThread(Func<Task> asyncTask)
        {
            if (asyncTask == null)
            {
                return;
            }
            var sourceCallerStackException = new CustomStackTraceException("InvokeToWorkerThread source caller stack", DeviceManager.StackTrace);
            // LongRunning asks for a dedicated thread; the returned task is discarded, so failures
            // surface only in the log.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    // A thread reported as the UI thread fails here, and asyncTask is logged
                    // instead of run.
                    EnsureIsWorkerThread();
                    await asyncTask();
                }
                catch (Exception e)
                {
                    Logger.LogException(new AggregateException(e, sourceCallerStackException));
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        public static void InvokeToWorkerThread(Action action)
        {
            if (action == null) return;

            InvokeToWorkerThread(async () =>
            {
                action?.Invoke();
                await Task.Delay(0);
            });
        }

        public static void RunOnWorkerThread(Action action)
        {
            // Off the UI thread the action runs inline and synchronously; otherwise it is queued
            // and this returns at once.
            if (!IsUIThread)
            {
                action?.Invoke();
                return;
            }
            InvokeToWorkerThread(action);
        }

        public static bool WaitOnWorkerThread(Action<CancellationToken> action, int timeout, CancellationTokenSource cancelTokenSource = null)
        {
            if (action == null) return true;

            return WaitOnWorkerThread(async cancelToken =>
            {
                action?.Invoke(cancelToken);
                await Task.Delay(0);
            }, timeout, cancelTokenSource);
        }

        public static bool WaitOnWorkerThread(Func<CancellationToken, Task> asyncTask, int timeout = Timeout.Infinite, CancellationTokenSource cancelTokenSource = null)
        {
            if (asyncTask == null) return true;

            // A local source is made so the method can still cancel the work on timeout.
            if (cancelTokenSource == null)
            {
                cancelTokenSource = new CancellationTokenSource();
            }

            Exception exception = null;

            var completed = new ManualResetEvent(false);

            // If cancelTokenSource is already cancelled, the lambda never runs and completed is
            // never set, so the call waits out the full timeout and returns false.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    await asyncTask(cancelTokenSource.Token);
                }
                catch (Exception e)
                {
                    exception = e;
                }

                completed.Set();
            }, cancelTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            var result = completed.WaitOne(timeout);

            if (exception != null)
            {
                ExceptionDispatchInfo.Capture(exception).Throw();
            }

            // On timeout the token is cancelled so cooperative work can stop; the work is not
            // waited on further and a later exception is not reported.
            if (!result)
            {
                cancelTokenSource.Cancel();
                return false;
            }

            return true;
        }
    }
}
