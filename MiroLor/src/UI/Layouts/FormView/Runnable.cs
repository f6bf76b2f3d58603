/*
 * Wraps a .NET Action as a Java runnable so it can be posted to Android views; a null Action does
 * nothing.
 */
using Android.Runtime;
using System;

namespace MiroLor.UI.Layouts.FormView
{
    public class Runnable : Java.Lang.Object, Java.Lang.IRunnable
    {
        public System.Action Action { get; set; }

        public void Run()
        {
            this.Action?.Invoke();
        }
    }
}
