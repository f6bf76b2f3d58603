/*
 * Translates events from the mobile core into calls on the legacy managers. Emit checks the
 * argument's runtime type in a fixed order, runs the first matching branch, and ignores types it
 * does not recognise. Most branches build a SyncStatusUpdateArgs for one sync stage, fill it with
 * legacy DBOs from ConverterAdapter, and raise SyncManager's status event; some then refresh the
 * form list. The template repository is injected, while the managers are fetched from the service
 * locator each time they are used.
 */
using Mobile.Common.Dbos;
using Mobile.Common.Events;
using Mobile.Core.Data.Repositories;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Sync;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mobile.Core.Adapters
{
    public class EventAdapter : IEventAdapter
    {
        private readonly ITemplateRepository _templateRepository;
        SyncManager _syncManager => Client.Core.Helpers.Services.Get<SyncManager>();
        LoginManager _loginManager => Client.Core.Helpers.Services.Get<LoginManager>();
        FormListManager _formListManager => Client.Core.Helpers.Services.Get<FormListManager>();
        NavigationManager _navigationManager => Client.Core.Helpers.Services.Get<NavigationManager>();

        public EventAdapter( ITemplateRepository templateRepository )
        {
            _templateRepository = templateRepository;
        }

        public void Emit( object args )
        {
            if( args is DeviceRevokedEvent || args is ForceLogoutEvent )
            {
                // Logout is handed to Threads.InvokeToWorkerThread rather than awaited here, and
                // it is flagged as triggered by the console.
                Threads.InvokeToWorkerThread( async () => await _loginManager.TryLogout( logoutByConsole: true ) );
            }
            else if( args is SyncStartedEvent )
            {
                _syncManager.SyncStatus.UpdateSyncStatusStart();
            }
            else if( args is SyncEndedEvent SyncEndedEvent )
            {
                // The event state is cast numerically, so its values must line up with
                // SyncStatusStates.
                _syncManager.SyncStatus.UpdateSyncStatusEnd( (SyncStatusStates)SyncEndedEvent.State, SyncEndedEvent.LastSync );
            }
            else if( args is FeaturesChangedEvent )
            {
                this.HandleFeaturesChanged();
            }
            else if( args is TemplatesChangedEvent templatesChangedEvent )
            {
                this.HandleTemplatesChanged( templatesChangedEvent );
            }
            else if( args is OkToShowUiAfterLoginEvent )
            {
                this.HandleOkToShowUi();
            }
            else if( args is FormsDownloadedEvent formsDownloadedEvent )
            {
                this.HandleFormsDownloaded( formsDownloadedEvent );
            }
            else if( args is FormsUploadedEvent )
            {
                _formListManager.RefreshFormList();
            }
            else if( args is TemplatesDownloadedEvent templatesDownloadedEvent )
            {
                this.HandleTemplatesDownloaded( templatesDownloadedEvent );
            }
            else if( args is TemplateThumbnailDownloadedEvent templateThumbnailDownloadedEvent )
            {
                this.HandleTemplateThumbnailUpdated( templateThumbnailDownloadedEvent );
            }
            else if( args is DataSourcesDownloadedEvent )
            {
                // Raising the event is skipped when nobody is subscribed; the same holds for every
                // status event below.
                _syncManager.OnSyncStatusUpdateEvent?.Invoke( this.MakeLegacyStatusUpdateArgs( SyncStatusUpdateArgs.UpdateStageEnum.EndDownloadDatasources ) );
            }
            else if( args is SyncStatusTextUpdatedEvent syncStatusTextUpdatedEvent )
            {
                this.HandleUpdateSyncStatusText( syncStatusTextUpdatedEvent );
            }
        }

        /// <summary>
        /// Reports a single created object: a legacy Setting converted from an empty SettingDbo, so
        /// its key and value are null.
        /// </summary>
        private void HandleFeaturesChanged()
        {
            var syncArgs = this.MakeLegacyStatusUpdateArgs( SyncStatusUpdateArgs.UpdateStageEnum.EndRetrieveNewData );
            syncArgs.CreatedObjects = new object[] { ConverterAdapter.ToLegacyDbo( new SettingDbo() ) };

            _syncManager.OnSyncStatusUpdateEvent?.Invoke( syncArgs );
        }

        /// <summary>
        /// Adds and updates are converted as given. Deletes carry only ids, so each id is wrapped
        /// in a TemplateDbo holding just that Id, which yields a legacy Template with no name or
        /// thumbnail.
        /// </summary>
        private void HandleTemplatesChanged( TemplatesChangedEvent args )
        {
            var syncArgs = this.MakeLegacyStatusUpdateArgs( SyncStatusUpdateArgs.UpdateStageEnum.EndRetrieveNewData );
            syncArgs.CreatedObjects = ConverterAdapter.ToLegacyDbos( args.Adds );
            syncArgs.UpdatedObjects = ConverterAdapter.ToLegacyDbos( args.Updates );
            syncArgs.DeletedObjects = ConverterAdapter.ToLegacyDbos( args.Deletes?.Select( x => new TemplateDbo
            {
                Id = x
            } ) );

            _syncManager.OnSyncStatusUpdateEvent?.Invoke( syncArgs );
        }

        /// <summary>
        /// Every stored template plus one empty setting is reported as created. The status event is
        /// raised before the tour or landing page opens.
        /// </summary>
        private void HandleOkToShowUi()
        {
            var dbos = _templateRepository.GetAll().ToList<object>();
            dbos.Add( new SettingDbo() ); // Also get client features.
            var syncArgs = this.MakeLegacyStatusUpdateArgs( SyncStatusUpdateArgs.UpdateStageEnum.EndRetrieveNewData );
            syncArgs.CreatedObjects = ConverterAdapter.ToLegacyDbos(dbos).ToList();

            _syncManager.OnSyncStatusUpdateEvent?.Invoke( syncArgs );

            _navigationManager.OpenTourOrLandingPage();
        }

        private void HandleFormsDownloaded( FormsDownloadedEvent args )
        {
            // RecentForms chooses between the recent-forms and all-forms end stages.
            var syncArgs = this.MakeLegacyStatusUpdateArgs( args.RecentForms ? SyncStatusUpdateArgs.UpdateStageEnum.EndDownloadRecentForms : SyncStatusUpdateArgs.UpdateStageEnum.EndDownloadForms );
            // If the event has no ids, this sets UpdatedIds to null and replaces the empty list
            // made by MakeLegacyStatusUpdateArgs.
            syncArgs.UpdatedIds = args.UpdatedIds?.ToList();

            _syncManager.OnSyncStatusUpdateEvent?.Invoke( syncArgs );
            _formListManager.RefreshFormList();
        }

        private void HandleTemplatesDownloaded( TemplatesDownloadedEvent args )
        {
            var syncArgs = this.MakeLegacyStatusUpdateArgs( args.RecentTemplates ? SyncStatusUpdateArgs.UpdateStageEnum.EndDownloadRecentTemplates : SyncStatusUpdateArgs.UpdateStageEnum.EndDownloadTemplates );

            _syncManager.OnSyncStatusUpdateEvent?.Invoke( syncArgs );
            _formListManager.RefreshFormList();
        }

        private void HandleTemplateThumbnailUpdated( TemplateThumbnailDownloadedEvent args )
        {
            var template = _templateRepository.Get( args.TemplateId );
            var syncArgs = this.MakeLegacyStatusUpdateArgs( SyncStatusUpdateArgs.UpdateStageEnum.EndDownloadThumbnails );
            // The fetched template goes through ToLegacyDbos, so it has to be a TemplateDbo to
            // convert.
            syncArgs.UpdatedObjects = ConverterAdapter.ToLegacyDbos( new[] { template } ).ToList();

            _syncManager.OnSyncStatusUpdateEvent?.Invoke( syncArgs );
        }

        private void HandleUpdateSyncStatusText( SyncStatusTextUpdatedEvent args )
        {
            _syncManager.SetSyncStatusText( args.InternationalKey, args.RunningTally, args.TotalCount );
        }

        /// <summary>
        /// Every list starts empty, so each handler sets only the lists it uses and the rest reach
        /// listeners as empty lists.
        /// </summary>
        private SyncStatusUpdateArgs MakeLegacyStatusUpdateArgs( SyncStatusUpdateArgs.UpdateStageEnum stage ) => new()
        {
            UpdateStage = stage,
            CreatedObjects = new List<object>(),
            UpdatedObjects = new List<object>(),
            DeletedObjects = new List<object>(),
            UpdatedIds = new List<Guid>(),
        };
    }
}
