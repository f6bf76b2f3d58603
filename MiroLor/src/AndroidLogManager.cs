/*
 * Adapts the shared logging base to Android: console lines go to logcat, and exception reports go
 * to the current Raygun client. Setting the user name also sets the Raygun user, so later reports
 * carry it. A failed report to Raygun is caught and written to the console instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Mindscape.Raygun4Net;

namespace MiroLor
{
    /// <summary>
    /// Sends log lines to logcat under the tag "draberia" and sends exceptions to Raygun, tagged
    /// "Android".
    /// </summary>
    public class AndroidLogManager : LogManager
    {
        private string username;
        public override string Username
        {
            get { return username; }
            // The Raygun user is updated along with the field, so both stay in step; only this
            // class or derived ones can set it.
            protected set { username = value; RaygunClient.Current.User = value; }
        }

        /// <summary>
        /// Calls that give no level are written to logcat as errors.
        /// </summary>
        public override void LogToDeviceConsole(string message, LogLevel logLevel = LogLevel.Error)
        {
            switch (logLevel)
            {
                // Critical has no matching logcat level, so it is logged as Error. Levels not listed
                // here are dropped.
                case LogLevel.Critical:
                    Android.Util.Log.Error("draberia", message);
                    break;
                case LogLevel.Error:
                    Android.Util.Log.Error("draberia", message);
                    break;
                case LogLevel.Warning:
                    Android.Util.Log.Warn("draberia", message);
                    break;
                case LogLevel.Info:
                    Android.Util.Log.Info("draberia", message);
                    break;
                case LogLevel.Debug:
                    Android.Util.Log.Debug("draberia", message);
                    break;
            }
        }

        public override void SendExceptionLogToLoggingService(Exception ex)
        {
            try
            {
                RaygunClient.Current.Send(ex, new List<string> { "Android" } );
            }
            catch ( Exception exc ) 
            {
                // No level is passed, so this goes to logcat at the default Error level.
                LogToDeviceConsole( "Raygun Exception: " + JargonManager.ExceptionToString( exc ) );
            }
        }

        public override void SendExceptionLogToLoggingService(string message, Exception ex)
        {
            try
            {

                // The message travels as Raygun custom data under the key "Message", next to the
                // same "Android" tag.
                IDictionary customData = new Dictionary<string, string> { { "Message", message } };

                RaygunClient.Current.Send(ex, new List<string> { "Android" }, customData);
            }
            catch (Exception exc)
            {
                LogToDeviceConsole("Raygun Exception: " + JargonManager.ExceptionToString(exc));
            }
        }
    }
}
