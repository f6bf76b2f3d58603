/*
 * Keeps the user's settings, including a saved signature and initials, as one JSON setting under
 * "UserSettings", and syncs that signature and those initials with the "AccountService" profile
 * endpoints. A local signature or initials save stamps SignatureUpdatedDate or
 * InitialsUpdatedDate, and a set date marks a pending upload. A set date also blocks the download
 * from replacing local data. Reads and writes through this class fill in a null SavedSignatures
 * first, so callers can assign its members directly. Both sync methods re-read the stored settings
 * after awaiting the network, so edits made while a request is in flight are not overwritten.
 */
using System.Threading.Tasks;
using DrabeRia.Common.Contracts.Shared.Types;
using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Common.Events;
using Mobile.Common.Services;
using Mobile.Core.Clients;
using Mobile.Core.Data.Dtos;
using Mobile.Core.Data.Repositories;
using System;
using System.Threading;
using Client.Core.BusinessLayer;
using DrabeRia.Common.Contracts.Template.Enums;
using DrabeRia.Common.Utilities;
using Mobile.Core.Exceptions;

namespace Mobile.Core.Services
{
    public class UserSettingsService : IUserSettingsService
    {
        private readonly ILogger _logger;
        private readonly ISettingsRepository _settingsRepository;
        private readonly IApimClient _apimClient;
        private readonly IEventBroker _eventBroker;
        
        public UserSettingsService(ILogger<UserSettingsService> logger, 
            ISettingsRepository settingsRepository,
            IApimClient apimClient, 
            IEventBroker eventBroker)
        {
            _logger = logger;
            _settingsRepository = settingsRepository;
            _apimClient = apimClient;
            _eventBroker = eventBroker;
        }
        
        /// <summary>
        /// Returns the stored settings, or a new instance when nothing is stored. The new instance
        /// is not saved here; it is written only when a caller passes it to OverwriteUserSettings.
        /// </summary>
        public UserSettingsDbSetting GetUserSettings()
        {
            var settings = _settingsRepository.GetJsonSetting<UserSettingsDbSetting>("UserSettings") ?? new UserSettingsDbSetting();

            if (settings.SavedSignatures == null)
            {
                settings.SavedSignatures = new SavedSignatures();
            }

            return settings;
        }

        /// <summary>
        /// Writes the UserSettings object under the same "UserSettings" key that GetUserSettings
        /// reads back as UserSettingsDbSetting.
        /// </summary>
        public void OverwriteUserSettings(UserSettings settings)
        {
            if (settings.SavedSignatures == null)
            {
                settings.SavedSignatures = new SavedSignatures();
            }
            
            _settingsRepository.SaveJsonSetting("UserSettings", settings);
        }

        public void OverwriteUserSettings(UserSettingsDbSetting settings)
        {
            if (settings.SavedSignatures == null)
            {
                settings.SavedSignatures = new SavedSignatures();
            }
            
            _settingsRepository.SaveJsonSetting("UserSettings", settings);
        }

        /// <summary>
        /// Read-modify-write of the whole setting: replaces the signature and stamps the current
        /// UTC time, which marks it pending for UploadUserSettings.
        /// </summary>
        public void SaveNewSignature(SavedSignature signature)
        {
            var settings = GetUserSettings();
            
            settings.SavedSignatures.Signature = signature;
            settings.SignatureUpdatedDate = DateTime.UtcNow;
            
            OverwriteUserSettings(settings);
        }

        /// <summary>
        /// Same read-modify-write as SaveNewSignature, but for the initials and their own
        /// timestamp.
        /// </summary>
        public void SaveNewInitials(SavedSignature initials)
        {
            var settings = GetUserSettings();
            
            settings.SavedSignatures.Initials = initials;
            settings.InitialsUpdatedDate = DateTime.UtcNow;
            
            OverwriteUserSettings(settings);
        }

        /// <summary>
        /// Returns 1 when the profile signature and initials were applied locally, and 0 for a
        /// skip, a discarded result or a logged failure.
        /// </summary>
        public async Task<int> DownloadUserSettings(CancellationToken cancellationToken)
        {
            var settings = GetUserSettings();
            
            // Proceeds only when a download is flagged and no local edit is pending. For example,
            // DownloadRequired true with SignatureUpdatedDate set returns 0, so an unsent local
            // signature is kept.
            if (!settings.DownloadRequired || settings.SignatureUpdatedDate != null || settings.InitialsUpdatedDate != null)
            {
                return 0;
            }
            
            if (settings.SavedSignatures == null)
            {
                settings.SavedSignatures = new SavedSignatures();
            }
            
            try
            {
                var profile = await _apimClient.Get<UserProfileDto>("AccountService", "profile", cancellationToken);

                // Re-reads after the await because a signature or initials may have been saved
                // during the request. In that case the downloaded profile is dropped and
                // DownloadRequired stays true.
                settings = GetUserSettings();
                if (settings.SignatureUpdatedDate != null || settings.InitialsUpdatedDate != null)
                {
                    return 0;
                }

                // Both values are copied together, even when the profile holds nulls. A null
                // profile or profile.SavedSignatures throws here, lands in the general catch and
                // returns 0.
                settings.SavedSignatures.Signature = profile.SavedSignatures.Signature;
                settings.SavedSignatures.Initials = profile.SavedSignatures.Initials;

                // Clearing the flag makes later calls return 0 at the first check until something
                // sets it again.
                settings.DownloadRequired = false;

                OverwriteUserSettings(settings);
                
                return 1;
            }
            catch (StoppingException)
            {
                // Stopping and network-lost exceptions are rethrown so the caller sees them
                // unlogged.
                throw;
            }
            catch (NetworkLostException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Any other failure is logged and counted as nothing downloaded. DownloadRequired
                // is left true, so a later call tries again.
                _logger.LogWrappedError("Error downloading user profile", e);
                return 0;
            }
        }

        /// <summary>
        /// Signature and initials go as two separate PUTs to the same path, told apart by Type.
        /// Each is sent only when its date is set.
        /// </summary>
        public async Task UploadUserSettings(CancellationToken cancellationToken = default)
        {
            var settings = GetUserSettings();
            
            var changed = false;
            // Dates are captured before any await. They are used at the end to tell whether a new
            // edit arrived while the uploads ran.
            var signatureDate = settings.SignatureUpdatedDate;
            var initialsDate = settings.InitialsUpdatedDate;
            
            if (settings.SignatureUpdatedDate != null)
            {
                _eventBroker.UpdateSyncText(JargonManager.SYNC_SAVINGEMPLOYEE);
                
                try
                {
                    await _apimClient.Put("AccountService", "profile/signature",
                        new UploadSignatureDto { Type = SignatureType.Signature, Signature = settings.SavedSignatures.Signature }, cancellationToken);
                
                    settings.SignatureUpdatedDate = null;
                    changed = true;
                }
                catch (HttpException e)
                {
                    // The failure is logged and swallowed, and the date stays set so a later call
                    // retries. The initials upload is still attempted. Exceptions other than
                    // HttpException propagate and skip the final save.
                    _logger.LogWrappedError("Error uploading new signature to profile endpoint.", e);
                }
            }
            
            if (settings.InitialsUpdatedDate != null)
            {
                _eventBroker.UpdateSyncText(JargonManager.SYNC_SAVINGEMPLOYEE);
                
                try
                {
                    await _apimClient.Put("AccountService", "profile/signature",
                        new UploadSignatureDto { Type = SignatureType.Initials, Signature = settings.SavedSignatures.Initials }, cancellationToken);

                    settings.InitialsUpdatedDate = null;
                    changed = true;
                }
                catch (HttpException e)
                {
                    _logger.LogWrappedError("Error uploading new initials to profile endpoint.", e);
                }
            }

            // When neither upload succeeded, nothing is written.
            if (changed)
            {
                // Clears a date on a fresh copy only if it still equals the snapshot. Example: the
                // snapshot holds T1, the user saves a new signature at T2 during the PUT, so
                // current holds T2 ≠ T1. That date stays set and the newer signature is sent on
                // the next upload.
                var current = GetUserSettings();
                if (settings.SignatureUpdatedDate == null && current.SignatureUpdatedDate == signatureDate)
                {
                    current.SignatureUpdatedDate = null;
                }
                if (settings.InitialsUpdatedDate == null && current.InitialsUpdatedDate == initialsDate)
                {
                    current.InitialsUpdatedDate = null;
                }
                OverwriteUserSettings(current);
            }
        }
    }
}
