/*
 * Answers permission and feature questions from two dictionaries loaded from the local database,
 * plus feature flags carried on the credential store's client object. The constructor subscribes
 * to sync status updates and to the event broker's permissions-changed event, and both paths call
 * Refresh, as construction itself does. Refresh reloads the dictionaries on a background task, so
 * they may still be null right after construction, and lookups then return false. Permission
 * lookups try the permissions dictionary first and then settings, while feature lookups use
 * settings only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Client.Core.DataAccessLayer;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Sync;
using DrabeRia.Common.Contracts.Shared.Types;
using Mobile.Common.Enums;
using Mobile.Common.Events;

namespace Client.Core.BusinessLayer
{
    public class PermissionManager
    {
        public PermissionManager()
        {
            Services.Get<SyncManager>().OnSyncStatusUpdateEvent += syncManager_OnSyncStatusUpdateEvent;
            // Any PermissionsChangedEvent triggers a reload, whatever its contents.
            Services.Get<IEventBroker>().Subscribe<PermissionsChangedEvent>(x=> Refresh());
            // Refresh is not awaited, so the constructor returns before any data is loaded.
            Refresh();
        }

        private IDictionary<string, string> _settings;
        private IDictionary<string, bool> _permissions;
        /// <summary>
        /// Contains compares exact runtime types, so a sync object only triggers a reload when its
        /// type is exactly Setting or Permission.
        /// </summary>
        readonly IEnumerable<Type> _refreshableSyncTypes = new List<Type> { typeof(Setting), typeof(Permission) };
        /// <summary>
        /// Features in this array are refused for trial-licensed clients before settings are
        /// consulted.
        /// </summary>
        private readonly Feature[] _basicFeatures = new[]
        {
            Feature.MergeFormsIntoPdf
        };
        public virtual bool HasPermission(Permissions permission)
        {
            // An entry in the permissions dictionary wins even when settings holds a different
            // value for the same name.
            if (_permissions != null && _permissions.ContainsKey(permission.ToString()))
            {
                return _permissions[permission.ToString()];
            }
            // A settings value counts only if it parses as a boolean, so "yes" or a missing key
            // falls through to false.
            if (_settings != null && _settings.ContainsKey(permission.ToString()) && bool.TryParse(_settings[permission.ToString()], out bool hasPermission))
            {
                return hasPermission;
            }
            return false;
        }

        public virtual bool CanUse(Feature feature)
        {
            // If Client is null, the null-conditional yields null, which never equals Trial, so
            // the trial gate is skipped.
            if (Services.Get<CredentialStore>().Client?.GetLicense() == LicenseLevel.Trial && _basicFeatures.Contains(feature))
            {
                return false;
            }
            if (_settings != null && _settings.ContainsKey(feature.ToString()) && bool.TryParse(_settings[feature.ToString()], out bool enabled))
            {
                return enabled;
            }
            return false;
        }

        public bool CanIUse(string clientFeature, bool defaultValue)
        {
            var cd = Services.Get<CredentialStore>().Client;
            var features = cd?.Features;

            if (
                features != null && 
                features.ContainsKey(clientFeature)
            )
            {
                // A direct unboxing cast, so the stored value must be a boxed bool.
                var valueAsBool = (bool)features[clientFeature];

                return valueAsBool;
            }

            return defaultValue;
        }

        public T GetClientFeatureFlagValue<T>(string clientFeature)
        {
            var cd = Services.Get<CredentialStore>().Client;
            var features = cd?.Features;

            if (features != null && features.ContainsKey(clientFeature))
            {
                try {
                    // Convert.ChangeType can turn, for example, a stored long into an int. Only
                    // InvalidCastException is caught here, and it is logged before the type's
                    // default is returned.
                    return (T)Convert.ChangeType(features[clientFeature], typeof(T));
                 } 
                catch (InvalidCastException) {
                    Logger.Log(LogLevel.Error, "Error converting client feature flag " + clientFeature + " to type " + typeof(T).Name);
                    return default(T);
                }
            }

            return default(T);
        }

        public bool AppFeatureCanIUse(AppFeatures feature)
        {
            switch (feature)
            {
                case AppFeatures.DynamsoftBarcode:
                    var device = Services.Get<DeviceManager>();
                    // The barcode feature needs both a mobile platform and the client flag, which
                    // defaults to off.
                    var isIosOrAndroid = device.Platform == Platform.iOS || device.Platform == Platform.Android;

                    return isIosOrAndroid && CanIUse("DynamsoftBarcode", false);
                default:
                    return false;
            }
        }

        public virtual void Refresh()
        {
            // Both assignments run on a thread-pool thread without being awaited, so readers can
            // briefly see new permissions alongside the old settings.
            Task.Run(() =>
            {
                _permissions = Services.Get<Database>().GetPermissions();
                _settings = Services.Get<Database>().GetSettings();
            });
        }

        void syncManager_OnSyncStatusUpdateEvent(SyncStatusUpdateArgs args)
        {
            // Only the stage after new data has been retrieved is examined.
            if (args.UpdateStage != SyncStatusUpdateArgs.UpdateStageEnum.EndRetrieveNewData)
            {
                return;
            }

            // For a null entry, x?.GetType() yields null, which never matches the type list.
            bool refreshFeatures = args.CreatedObjects.Any(x => _refreshableSyncTypes.Contains(x?.GetType())) ||
                                   args.UpdatedObjects.Any(x => _refreshableSyncTypes.Contains(x?.GetType())) ||
                                   args.DeletedObjects.Any(x => _refreshableSyncTypes.Contains(x?.GetType()));
            if (refreshFeatures)
            {
                Refresh();
            }
        }
    }
}
