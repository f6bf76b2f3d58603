/*
 * Android log manager that forwards exceptions to Raygun, tagged with the platform name and "MAUI"
 * and enriched with client and user IDs and the current navigation page. SetMetaInfo should run
 * before sending so the IDs and Raygun's user identity are filled in. The client is static and
 * shared by all instances.
 */
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Mindscape.Raygun4Net;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System;
using Microsoft.Maui.Networking;
using Mobile.UI.Platforms.Android.Common;

namespace Mobile.UI.Common.Managers
{
    public class UILogManager : LogManager
    {
        private static readonly RaygunClient raygunClient;

        /// <summary>
        /// Creates the single shared client once per process.
        /// </summary>
        static UILogManager()
        {
            raygunClient = new RaygunClient("YOUR_RAYGUN_API_KEY");
        }

        /// <summary>
        /// Stores the IDs on inherited properties used by GetCustomData. Raygun identifies the user
        /// by userId and records the username as the email.
        /// </summary>
        public override void SetMetaInfo(string userId, string username, string clientId, string appVersion)
        {
            ClientId = clientId;
            UserId = userId;
            Username = username;
            raygunClient.UserInfo = new RaygunIdentifierMessage(userId)
            {
                Email = username,
            };
            raygunClient.ApplicationVersion = appVersion;
        }

        /// <summary>
        /// ClientId and UserId are always included. Page and PageParameters are added only when a
        /// NavigationManager is registered. Any failure during that lookup is swallowed, so the
        /// report is still sent with the IDs.
        /// </summary>
        private Dictionary<string, string> GetCustomData()
        {
            Dictionary<string, string> data = new()
            {
                { "ClientId", ClientId },
                { "UserId", UserId }
            };

            try
            {
                NavigationManager navMgr;
                if (Client.Core.Helpers.Services.TryGet<NavigationManager>(out navMgr))
                {
                    data.Add("Page", navMgr.CurrentPage.ToString());
                    var pageParams = navMgr.GetPageParameters(navMgr.CurrentPage);
                    if (pageParams != null)
                        data.Add("PageParameters", JsonConvert.SerializeObject(pageParams));
                }
            }
            catch { }

            return data;
        }

        /// <summary>
        /// Failures to send go to the device console and are never rethrown, so logging cannot
        /// raise a new exception.
        /// </summary>
        public override void SendExceptionLogToLoggingService(Exception ex)
        {
            try
            {
                raygunClient.Send(ex, [ DeviceInfo.Platform.ToString(), "MAUI" ], GetCustomData());
            }
            catch (Exception e)
            {
                LogToDeviceConsole("Raygun Exception: " + JargonManager.ExceptionToString(e), LogLevel.Error);
            }
        }

        public override void SendExceptionLogToLoggingService(string message, Exception ex)
        {
            try
            {
                // The message becomes the outer exception's message, and the original exception
                // becomes its InnerException.
                raygunClient.Send(new Exception(message, ex), [ DeviceInfo.Platform.ToString(),  "MAUI"], GetCustomData());
            }
            catch (Exception e)
            {
                LogToDeviceConsole("Raygun Exception: " + JargonManager.ExceptionToString(e), LogLevel.Error);
            }
        }
    }
}
