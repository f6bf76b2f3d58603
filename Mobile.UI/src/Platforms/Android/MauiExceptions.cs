namespace Mobile.UI;

/// <summary>
/// One event for every exception nothing else caught: those that end a thread and those of tasks
/// nobody observed.
/// </summary>
public static class MauiExceptions
{
    public static event UnhandledExceptionEventHandler UnhandledException;

    static MauiExceptions()
    {
        AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
        {
            UnhandledException?.Invoke(sender, args);
        };

        // An unobserved task exception is marked observed once it is reported, so it does not
        // end the process.
        TaskScheduler.UnobservedTaskException += (sender, args) =>
        {
            UnhandledException?.Invoke(sender, new UnhandledExceptionEventArgs(args.Exception, false));
            args.SetObserved();
        };
    }
}
