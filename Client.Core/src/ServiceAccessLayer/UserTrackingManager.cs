/*
 * Sends user identity and usage events to Segment analytics. The constructor subscribes to
 * CredentialStore user changes so that each new current user is identified. Initialize fetches the
 * Segment key from the app configuration on a worker thread and starts the analytics client. The
 * latest identity is kept in _trackIdentity so it can be replayed once initialization completes,
 * while events tracked before then are dropped. IdentifyUser and TrackEvent log and swallow their
 * exceptions.
 */
using System;
using System.Collections.Generic;
using Client.Core.Helpers;
using DrabeRia.Common.Utilities;
using Segment;
using Segment.Model;

namespace Client.Core.ServiceAccessLayer
{
    public class UserTrackingManager : IDisposable
    {
        /// <summary>
        /// Sent as the os property on every tracked event.
        /// </summary>
        private string _os;
        /// <summary>
        /// Last identity built by IdentifyUser, null until then. InitializeAnalytics replays it, so
        /// an identification made before the client exists still reaches analytics.
        /// </summary>
        private TrackingIdentity _trackIdentity;

        public UserTrackingManager(string os)
        {
            _os = os;

            // If no CredentialStore is registered at construction, the handler is never attached
            // and user changes are not followed.
            if (Services.TryGet(out CredentialStore credentialStore))
            {
                credentialStore.OnCurrentUserChanged += OnCurrentUserChanged;
            }
        }

        /// <summary>
        /// Don't like having virtual here, but what you gonna do
        /// </summary>
        public virtual void Initialize()
        {
            try
            {
                // WaitForConfiguration is called on a worker thread rather than on the caller's
                // thread.
                Threads.InvokeToWorkerThread(() =>
                {
                    var mobileAppConfigurationResult = Services.Get<ConfigurationManager>().WaitForConfiguration();
                    // Each failed check throws with a message naming the step that failed, so
                    // analytics is started only with a non-blank key.
                    if (!mobileAppConfigurationResult.Success)
                        throw new Exception($"Error getting configuration: Status={mobileAppConfigurationResult.Result} - Details={mobileAppConfigurationResult.ErrorDetails}");

                    var mobileAppConfiguration = mobileAppConfigurationResult.Configuration;

                    if (mobileAppConfiguration == null)
                        throw new Exception("Error getting SegmentApiKey from Gateway - Configuration was null.  GatewayUrl: " + Services.Get<Uris>().GatewayUrl.ToString());

                    if (string.IsNullOrWhiteSpace(mobileAppConfiguration.SegmentApiKey))
                        throw new Exception("Error getting SegmentApiKey from Gateway - SegmentApiKey was null.  GatewayUrl: " + Services.Get<Uris>().GatewayUrl.ToString());

                    InitializeAnalytics(mobileAppConfiguration.SegmentApiKey);
                });


            }
            catch (Exception ex)
            {
                Logger.LogException("Exception in UserTrackingManager.Initialize", ex);
            }
        }

        /// <summary>
        /// Starts the analytics client in async mode, then replays any identity stored before
        /// initialization.
        /// </summary>
        private void InitializeAnalytics(string segmentApiKey)
        {
            Analytics.Initialize(segmentApiKey, new Config().SetAsync(true));
            if (_trackIdentity != null)
            {
                Analytics.Client.Identify(_trackIdentity.UserId, _trackIdentity.Traits);
            }
        }

        /// <summary>
        /// The user id sent is the Id of the credential store's current user. When there is no
        /// current user, the call throws and the exception is logged.
        /// </summary>
        public void IdentifyUser(Guid userId, string name, string email, string username, string phone, DateTime? createdDate, bool? isAdmin, Guid clientId)
        {
            try
            {
                var credentialStore = Services.Get<CredentialStore>();
                if (credentialStore.CurrentUser == null)
                    throw new Exception("Error in UserTrackingManager.IdentifyUser - CurrentUser was null");

                var formattedUserId = credentialStore.CurrentUser.Id.ToString();


                // Trait keys are fixed lower-case names; usagedataid carries the clientId argument
                // as a string.
                var traits = new Traits();
                traits.Add("name", name);
                traits.Add("email", email);
                traits.Add("username", username);
                traits.Add("phone", "fullName");
                traits.Add("usagedataid", clientId.ToString());

                var trackIdentity = new TrackingIdentity(formattedUserId, traits);

                //We always store this even if we haven't been initialized yet
                //We should always intialize in the background thread, and the, but just in case, we only identify ourselves in track if we are initialized
                _trackIdentity = trackIdentity;
                if (IsInitialized())
                {
                    Analytics.Client.Identify(trackIdentity.UserId, trackIdentity.Traits);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("Exception in UserTrackingManager.IdentifyUser", ex);
            }
        }

        /// <summary>
        /// Events are dropped, not queued, before initialization. Caller properties are copied into
        /// a Segment Properties object, and source "Mobile" and os are added to every event.
        /// </summary>
        public void TrackEvent(UserTrackingEvent trackingEvent, Dictionary<string, object> properties = null)
        {
            try
            {
                var credentialStore = Services.Get<CredentialStore>();
                if (credentialStore.CurrentUser == null)
                    throw new Exception("Error in UserTrackingManager.TrackEvent - CurrentUser was null");

                var segmentProps = ConvertToProperties(properties);

                var formattedUserId = credentialStore.CurrentUser.Id.ToString();

                segmentProps.Add("source", "Mobile");
                segmentProps.Add("os", _os);

                // The event name is the friendly string, so an enum value without a mapping yields
                // an empty name.
                var trackingEventData = new TrackingEvent(formattedUserId, trackingEvent.ToFriendlyString(), segmentProps);

                if (IsInitialized())
                {
                    Analytics.Client.Track(trackingEventData.UserId, trackingEventData.UserTrackingEvent, trackingEventData.Properties);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("Exception in UserTrackingManager - TrackEvent", ex);
            }
        }

        /// <summary>
        /// Builds the name as "First Last", e.g. Ann and Lee give "Ann Lee", and passes Username as
        /// both the email and the username.
        /// </summary>
        private void OnCurrentUserChanged()
        {
            var credentialStore = Services.Get<CredentialStore>();
            if (credentialStore.CurrentUser != null)
            {
                IdentifyUser(credentialStore.CurrentUser.Id,
                    string.Format("{0} {1}", credentialStore.CurrentUser.FirstName, credentialStore.CurrentUser.LastName),
                    credentialStore.CurrentUser.Username, credentialStore.CurrentUser.Username, credentialStore.CurrentUser.PhoneNumber, null, null, credentialStore.Client.Id);
            }
        }

        /// <summary>
        /// Detaches the user-change handler and disposes the shared analytics client if one was
        /// started.
        /// </summary>
        public void Dispose()
        {
            if (Services.TryGet(out CredentialStore credentialStore))
            {
                credentialStore.OnCurrentUserChanged -= OnCurrentUserChanged;
            }

            Analytics.Client?.Dispose();
        }
       
        /// <summary>
        /// Null input yields an empty Properties, so callers can always add the fixed keys.
        /// </summary>
        Properties ConvertToProperties(Dictionary<string, object> properties)
        {
            Properties props = new Properties();
            if (properties == null)
                return props;

            foreach (var prop in properties)
            {
                props.Add(prop.Key, prop.Value);
            }
            return props;
        }

        /// <summary>
        /// Initialization is judged by the static Analytics.Client, so it reflects any
        /// initialization in the process, not only this instance's.
        /// </summary>
        private bool IsInitialized()
        {
            return Analytics.Client != null;
        }

        /// <summary>
        /// Immutable user id and traits pair, kept in _trackIdentity for replay after
        /// initialization.
        /// </summary>
        private class TrackingIdentity
        {

            public TrackingIdentity(string userId, Traits traits)
            {
                UserId = userId;
                Traits = traits;
            }

            public string UserId { get; private set; }
            public string ClientId { get; private set; }
            public Traits Traits { get; private set; }
        }

        /// <summary>
        /// Holds the arguments of one Track call.
        /// </summary>
        private class TrackingEvent
        {
            public TrackingEvent(string userId, string userTrackingEvent, Properties properties)
            {
                UserId = userId;
                UserTrackingEvent = userTrackingEvent;
                Properties = properties;
            }

            public string UserId { get; private set; }
            public string UserTrackingEvent { get; private set; }
            public Properties Properties { get; private set; }
        }
    }

    public static class UserTrackingEventExtensions
    {
        /// <summary>
        /// These are the exact strings sent as event names, so changing one changes how that event
        /// appears in analytics.
        /// </summary>
        public static string ToFriendlyString(this UserTrackingEvent me)
        {
            switch (me)
            {
                case UserTrackingEvent.PdfSaved:
                    return "PDF Saved";
                case UserTrackingEvent.FormCompleted:
                    return "Form Completed";
                case UserTrackingEvent.FormReopened:
                    return "Form Reopened";
                case UserTrackingEvent.FormTransferred:
                    return "Form Transferred";
                case UserTrackingEvent.FormCopied:
                    return "Form Copied";
                case UserTrackingEvent.NewFormStarted:
                    return "New Form Started";
                case UserTrackingEvent.EmailSent:
                    return "Email Sent";
                case UserTrackingEvent.AccountCreated:
                    return "Account Created";
                case UserTrackingEvent.FormOwnershipTransfered:
                    return "Form Ownership Transfered";
                case UserTrackingEvent.FileAttachmentFieldOpened:
                    return "File Attachment Field Opened";
                case UserTrackingEvent.FileAttachmentUploaded:
                    return "File Attachment Uploaded";
                case UserTrackingEvent.AttachmentRemoved:
                    return "Attachment Removed";
                case UserTrackingEvent.AttachmentAccessed:
                    return "Attachment Accessed";
                case UserTrackingEvent.MaxFileSizeExceeded:
                    return "Error Triggered: File Size Exceeds Limit";
                case UserTrackingEvent.MaxFileCountExceeded:
                    return "Error Triggered: Max Number of Files Reached";
                case UserTrackingEvent.FileTypeNotAllowed:
                    return "Error Triggered: File Type Not Allowed";
                case UserTrackingEvent.ESignSignatureSaved:
                    return "eSign Signature is Saved to an Account";
                case UserTrackingEvent.ESignInitialsSaved:
                    return "eSign Initials Saved to an Account";
                case UserTrackingEvent.ESignFieldFilled:
                    return "eSign Field Filled";
                case UserTrackingEvent.ESignFieldCleared:
                    return "eSign Field is Cleared of Signature";
                case UserTrackingEvent.MobileTourFormSkipped:
                    return "Mobile Tour Form Skipped";
                case UserTrackingEvent.MobileTourRelaunched:
                    return "Mobile Tour Relaunched";
                case UserTrackingEvent.MobileTourEmptyStateClicked:
                    return "Mobile Tour Empty State Clicked";
                case UserTrackingEvent.AudioFieldOpened:
                    return "Audio Capture Field - Opened";
                case UserTrackingEvent.AudioFieldCaptured:
                    return "Audio Capture Field - Audio Captured";
                default:
                    return string.Empty;
            }
        }
    }
}
