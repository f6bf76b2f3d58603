/*
 * Reads, overwrites and syncs the user's settings, signature and initials.
 */
using DrabeRia.Common.Contracts.Shared.Types;
using Mobile.Common.Dbos;
using System.Threading;
using System.Threading.Tasks;

namespace Mobile.Common.Services
{
    public interface IUserSettingsService
    {
        UserSettingsDbSetting GetUserSettings();

        void OverwriteUserSettings(UserSettings settings);

        /// <summary>
        /// Overloads bind by static type, so a variable typed as UserSettingsDbSetting reaches this
        /// one rather than the base-type overload.
        /// </summary>
        void OverwriteUserSettings(UserSettingsDbSetting settings); // All this for date time stuff :(

        void SaveNewSignature(SavedSignature signature);

        void SaveNewInitials(SavedSignature initials);

        Task<int> DownloadUserSettings(CancellationToken cancellationToken);

        Task UploadUserSettings(CancellationToken cancellationToken = default);
    }
}
