/*
 * Shows the sync tab, which has four parts. A switch is bound to the auto-sync-only-on-Wi-Fi
 * setting, and a status row shows a colored dot with the current status title. A button starts a
 * manual sync, and the status details appear below. Settings load asynchronously in
 * OnInitializedAsync, and nothing renders until they arrive. Status text and color are read from
 * the static SyncStatus.Detail on every render. The component subscribes to
 * SyncStatus.SyncStatusUpdate after loading, re-renders on each event, and Dispose removes that
 * handler.
 */
using System;
using System.Threading.Tasks;

using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer.Sync;
using Client.Core.ViewModels;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

namespace Mobile.UI.Pages.Settings {
    public class Sync : ComponentBase, IDisposable {
        private const string ScopeId = "b-zw66579t45";

        [Inject] private SyncManager syncManager { get; set; }
        [Inject] private SettingsManager settingsManager { get; set; }

        /// <summary>
        /// Null until GetSettings completes, and BuildRenderTree checks it before reading any
        /// setting.
        /// </summary>
        private SettingsViewModel _settings;

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            // The first render can run while OnInitializedAsync is still awaiting, so an empty
            // tree is returned then. When initialization completes, the next render fills the tree
            // in.
            if (_settings == null) {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "content");
            builder.AddAttribute(2, ScopeId);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row");
            builder.AddAttribute(5, ScopeId);
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "title");
            builder.AddAttribute(8, ScopeId);
            builder.AddContent(9, JargonManager.SETTINGS_SYNCONLY_WIFI);
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n            ");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "setting");
            builder.AddAttribute(13, ScopeId);
            builder.OpenComponent<MudSwitch<bool>>(14);
            builder.AddComponentParameter(15, "Color", MudBlazor.Color.Primary);
            builder.AddComponentParameter(16, "Class", "sync-switch");
            builder.AddComponentParameter(17, "Value", _settings.AutoSyncOnlyOnWifi);
            // Only the in-memory view model is updated here. Because this component is the
            // callback's receiver, it re-renders afterwards and the switch receives the new Value.
            builder.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => {
                _settings.AutoSyncOnlyOnWifi = value;
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Fixed markup for an empty row whose scope attribute is written inline, so it will
            // not follow a change to ScopeId.
            builder.AddMarkupContent(19, "\r\n        <div class=\"row\" b-zw66579t45></div>\r\n        ");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "row");
            builder.AddAttribute(22, ScopeId);
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "title");
            builder.AddAttribute(25, ScopeId);
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "status-header");
            builder.AddAttribute(28, ScopeId);
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "status-dot");
            // SyncStatusColor returns a hex string, which is inlined into the style attribute on
            // each render.
            builder.AddAttribute(31, "style", "background-color:" + SyncStatusColor() + ";");
            builder.AddAttribute(32, ScopeId);
            builder.CloseElement();
            builder.AddMarkupContent(33, "\r\n                    ");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "status-title");
            builder.AddAttribute(36, ScopeId);
            builder.AddContent(37, SyncStatus.Detail.MsgTitle);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(38, "\r\n            ");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "setting");
            builder.AddAttribute(41, ScopeId);
            builder.OpenElement(42, "button");
            builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SyncClicked));
            builder.AddAttribute(44, ScopeId);
            builder.AddContent(45, JargonManager.BUTTON_SYNCNOW);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(46, "\r\n        ");

            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "row");
            builder.AddAttribute(49, ScopeId);
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "title");
            builder.AddAttribute(52, ScopeId);
            builder.AddContent(53, SyncStatus.Detail.MsgDetails);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync() {
            // Awaited before subscribing, so the update handler is attached only once settings
            // exist.
            _settings = await settingsManager.GetSettings();

            // The event is static, so without the unsubscribe in Dispose it would keep this
            // component reachable and keep calling StateHasChanged on it.
            SyncStatus.SyncStatusUpdate += SyncStatusUpdate;
        }

        private void SyncStatusUpdate() {
            // StateHasChanged is handed to Threads.InvokeToUIThread rather than called on whatever
            // thread raised the event.
            Threads.InvokeToUIThread(() => {
                StateHasChanged();
            });
        }

        private void SyncClicked() {
            // The sync is started through Threads.InvokeToWorkerThread, so the click handler
            // returns at once. Later status changes reach the view through SyncStatusUpdate
            // events.
            Threads.InvokeToWorkerThread(() => {
                syncManager.StartBackgroundSync(SyncManager.SyncType.Manual, true);
            });
        }

        /// <summary>
        /// SyncFail is red, SyncOffline and SyncWiFiOnly are orange, SyncInProgress is yellow, and any other state, including
        /// ones added later, shows the primary teal.
        /// </summary>
        private string SyncStatusColor() {
            // Reads the shared static status at render time, so the dot changes only when
            // something triggers a re-render, such as SyncStatusUpdate.
            switch (SyncStatus.Detail.Status) {
                case SyncStatusStates.SyncFail:
                    return "#d24d57";  // errorStatusColor
                case SyncStatusStates.SyncOffline:
                case SyncStatusStates.SyncWiFiOnly:
                    return "#ff7a47";  // warningStatusColor
                case SyncStatusStates.SyncInProgress:
                    return "#f7da61";  // secondStatusColor
                default:
                    return "#29d6c7";  // priStatusColor
            }
        }

        public void Dispose() {
            // Removing the same method group detaches the handler that OnInitializedAsync added.
            SyncStatus.SyncStatusUpdate -= SyncStatusUpdate;
        }
    }
}
