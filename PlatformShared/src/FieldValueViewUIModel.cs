/*
 * Re-raises each PropertyChanged notification of the base view model as PropertyChangedOnUI
 * through Threads.RunOnUIThread; the constructor subscribes and Dispose unsubscribes.
 */
using System;
using System.ComponentModel;
using Client.Core.Helpers;
using Client.Core.ViewModels;

namespace PlatformShared
{
public class FieldValueViewUIModel : FieldValueViewModel, IDisposable
{
    public event PropertyChangedEventHandler PropertyChangedOnUI;

    public FieldValueViewUIModel()
    {
        PropertyChanged += ChangePropertyOnUIThread;
    }

    private void ChangePropertyOnUIThread(object sender, PropertyChangedEventArgs e)
    {
        // The original event args are passed on unchanged, so UI listeners see the same property
        // name.
        Threads.RunOnUIThread(() => PropertyChangedOnUI?.Invoke(this, e));
    }

    public void Dispose()
    {
        PropertyChanged -= ChangePropertyOnUIThread;
    }
}
}
