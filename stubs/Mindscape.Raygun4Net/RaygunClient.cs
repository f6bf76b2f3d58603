// Stand-in for the Mindscape.Raygun4Net crash-report client (no registry serves its MAUI build):
// it keeps the user and version it is given and sends nothing anywhere.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mindscape.Raygun4Net
{
    public class RaygunIdentifierMessage
    {
        public RaygunIdentifierMessage(string user)
        {
            Identifier = user;
        }

        public string Identifier { get; set; }

        public string Email { get; set; }
    }

    public class RaygunClient
    {
        public RaygunClient(string apiKey)
        {
            ApiKey = apiKey;
        }

        public string ApiKey { get; }

        /// <summary>
        /// The client that Attach made for the app.
        /// </summary>
        public static RaygunClient Current { get; private set; }

        /// <summary>
        /// Makes the app's client; no crash handler is hooked, as nothing is sent.
        /// </summary>
        public static void Attach(string apiKey)
        {
            Current = new RaygunClient(apiKey);
        }

        public string User { get; set; }

        public RaygunIdentifierMessage UserInfo { get; set; }

        public string ApplicationVersion { get; set; }

        /// <summary>
        /// The crash-report service is not reachable here, so the report is dropped.
        /// </summary>
        public void Send(Exception exception, IList<string> tags = null, IDictionary userCustomData = null)
        {
            if (exception == null)
                throw new ArgumentNullException(nameof(exception));
        }
    }
}
