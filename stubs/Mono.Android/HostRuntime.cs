// Stand-in for the part of Android that runs an app's components (ActivityThread, the activity
// manager and the main looper): one main thread with its message queue, the application, the
// activity back stack with each activity's lifecycle (create, start, resume, pause, stop,
// destroy, results, new intents) and the dialogs shown. The stand-in's types call in here
// (StartActivity, Finish, a dialog's Show and Dismiss; fragments are their FragmentManager's);
// a host (stubs/AndroidHost) starts the app with it, reads the screen and raises the user's
// input on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public static class HostRuntime
    {
        static readonly List<Record> stack = new List<Record>();
        static readonly List<object> dialogs = new List<object>();
        static int busy;

        /// <summary>An activity on the back stack, with who started it for which result.</summary>
        sealed class Record
        {
            public Activity Activity;
            public Activity Caller;
            public int RequestCode = -1;
        }

        /// <summary>The manifest's answer for an intent: the activity class that takes it, or null when no activity of the app does.</summary>
        public static Func<Intent, Type> Resolve { get; set; }

        /// <summary>Activity classes declared with launchMode singleTask: a new intent goes to the running one.</summary>
        public static ISet<Type> SingleTask { get; } = new HashSet<Type>();

        /// <summary>Raised for an intent that no activity of the app takes (a browser's VIEW of a web page, a share…).</summary>
        public static event Action<Intent> ExternalIntent;

        /// <summary>Another app's answer to an intent started for a result (the host stands in for that app): its result data, or null when it gives none.</summary>
        public static Func<Intent, Intent> ExternalResult { get; set; }

        /// <summary>Raised on the main thread after an error escaped the app's code there (the app would crash).</summary>
        public static event Action<Exception> Crashed;

        public static Thread MainThread { get; private set; }

        public static Application Application { get; private set; }

        public static Activity Current => stack.Count == 0 ? null : stack[stack.Count - 1].Activity;

        /// <summary>Dialogs and dialog fragments showing, the top one last.</summary>
        public static IReadOnlyList<object> Dialogs => dialogs.ToList();

        /// <summary>True while the main thread has nothing left to do.</summary>
        public static bool Idle => Volatile.Read(ref busy) == 0;

        public static bool IsMainThread => Thread.CurrentThread == MainThread;

        /// <summary>Runs the main looper on a new thread: the application's class is created and its OnCreate called there first.</summary>
        public static void Start(Type applicationClass)
        {
            MainThread = new Thread(() =>
            {
                Looper.PrepareMainLooper();
                SynchronizationContext.SetSynchronizationContext(new MainContext());
                while (true)
                {
                    try
                    {
                        Volatile.Write(ref busy, 1);
                        if (Looper.MainLooper.RunPending() == 0)
                        {
                            Volatile.Write(ref busy, 0);
                            Thread.Sleep(5);
                        }
                        FinishFinishing();
                    }
                    catch (Exception e)
                    {
                        Crashed?.Invoke(e);
                    }
                }
            }) { IsBackground = true, Name = "main" };
            MainThread.Start();
            Post(() =>
            {
                var constructor = applicationClass.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }, null);
                Application = (Application)(constructor != null
                    ? constructor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer })
                    : Activator.CreateInstance(applicationClass));
                Call(Application, "OnCreate");
            });
        }

        /// <summary>Queues work for the main thread, as a Handler on the main looper does.</summary>
        public static void Post(Action action) => new Handler(Looper.MainLooper).Post(action);

        /// <summary>Runs work on the main thread and waits for it; an error in it is thrown here.</summary>
        public static T Run<T>(Func<T> work)
        {
            if (IsMainThread)
                return work();
            using var done = new ManualResetEventSlim();
            T result = default;
            Exception error = null;
            Post(() =>
            {
                try { result = work(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error != null)
                throw new TargetInvocationException(error);
            return result;
        }

        /// <summary>Starts the activity an intent names (or the manifest resolves it to), as Context.StartActivity(ForResult) does.</summary>
        public static void StartActivity(Context from, Intent intent, int requestCode = -1)
        {
            Post(() =>
            {
                var type = Resolve?.Invoke(intent);
                if (type == null)
                {
                    ExternalIntent?.Invoke(intent);
                    if (requestCode >= 0 && from is Activity caller && ExternalResult?.Invoke(intent) is Intent result)
                        Call(caller, "OnActivityResult", requestCode, Result.Ok, result);
                    return;
                }
                var running = stack.FindLastIndex(r => r.Activity.GetType() == type);
                if (running >= 0 && SingleTask.Contains(type))
                {
                    // singleTask: the activities above it finish (only the top one is paused; the stopped ones below it are not resumed on the way), and it gets the intent.
                    while (stack.Count > running + 1)
                        Remove(stack[running + 1], false);
                    var activity = stack[running].Activity;
                    Call(activity, "OnNewIntent", intent);
                    Resume(activity);
                    return;
                }
                var previous = Current;
                if (previous != null)
                    Call(previous, "OnPause");
                var created = (Activity)Activator.CreateInstance(type);
                created.Intent = intent;
                stack.Add(new Record { Activity = created, Caller = from as Activity, RequestCode = requestCode });
                Call(created, "OnCreate", new object[] { null });
                Resume(created);
                if (previous != null)
                    Call(previous, "OnStop");
            });
        }

        /// <summary>Called by Activity.Finish: the activity leaves the stack once the main thread is done with the current message.</summary>
        public static void Finish(Activity activity) => Post(FinishFinishing);

        /// <summary>The back key: the top dialog is cancelled, else the top activity's OnBackPressed runs.</summary>
        public static void Back()
        {
            Post(() =>
            {
                var dialog = dialogs.LastOrDefault();
                if (dialog != null)
                {
                    if (Get(dialog, "Cancelable") is false)
                        return;
                    Call(dialog, "Cancel");
                    DialogDismissed(dialog);
                }
                else if (Current != null)
                {
                    Call(Current, "OnBackPressed");
                }
            });
        }

        /// <summary>Delivers a link as Android does: a VIEW intent to the activity whose filter takes its scheme.</summary>
        public static void OpenLink(string link)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(link));
            intent.AddFlags(ActivityFlags.NewTask);
            StartActivity(Application, intent);
        }

        /// <summary>Called when a dialog (or a dialog fragment's dialog) shows.</summary>
        public static void DialogShown(object dialog)
        {
            if (!dialogs.Contains(dialog))
                dialogs.Add(dialog);
        }

        /// <summary>Called when a dialog is dismissed or cancelled.</summary>
        public static void DialogDismissed(object dialog) => dialogs.Remove(dialog);

        static void Resume(Activity activity)
        {
            Call(activity, "OnStart");
            Call(activity, "OnResume");
            Call(activity, "OnPostResume");
            if (!activity.IsFinishing)
                activity.GetOptionsMenu();
        }

        /// <summary>Finished activities leave the stack: paused, the one below resumed with their result, then stopped and destroyed.</summary>
        static void FinishFinishing()
        {
            foreach (var record in stack.Where(r => r.Activity.IsFinishing).ToList())
                Remove(record, true);
        }

        static void Remove(Record record, bool deliverResult)
        {
            var top = record.Activity == Current;
            if (top)
                Call(record.Activity, "OnPause");
            stack.Remove(record);
            dialogs.RemoveAll(d => Get(d, "Activity") == record.Activity || Get(d, "Context") == record.Activity);
            if (top && Current != null)
            {
                if (deliverResult && record.RequestCode >= 0 && record.Caller == Current)
                    Call(Current, "OnActivityResult", record.RequestCode, record.Activity.ResultCode, record.Activity.ResultData);
                Resume(Current);
            }
            Call(record.Activity, "OnStop");
            Call(record.Activity, "OnDestroy");
        }

        /// <summary>Calls a lifecycle method (public or protected, the most derived override) by name; null when the class has none.</summary>
        public static object Call(object target, string name, params object[] args)
        {
            args ??= new object[] { null };
            var method = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(m => m.Name == name && m.GetParameters().Length == args.Length)
                .FirstOrDefault(m => m.GetParameters().Zip(args, (p, a) => a == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(a)).All(ok => ok));
            try
            {
                return method?.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        static object Get(object target, string property) =>
            target.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(target);

        /// <summary>The main thread's synchronization context: continuations of the app's awaits go back to the main queue.</summary>
        sealed class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => HostRuntime.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Run(() => { d(state); return 0; });

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}

namespace Android.Content
{
    /// <summary>Stand-in for android.content.ActivityNotFoundException: no activity takes the intent.</summary>
    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }
}
