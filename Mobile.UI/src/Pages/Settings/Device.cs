using System.Threading.Tasks;

using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

namespace Mobile.UI.Pages.Settings {
    /// <summary>
    /// Device and app tab: the app version and the environment it talks to, and a button that
    /// starts the tour again.
    /// </summary>
    public class Device : ComponentBase {
        [Inject] private DeviceManager deviceManager { get; set; }
        [Inject] private Client.Core.BusinessLayer.NavigationManager navigationManager { get; set; }
        [Inject] private UserTrackingManager userTrackingManager { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "content");
            RenderRow(builder, 2, JargonManager.SETTINGS_VERSION, deviceManager.GetAppVersion());
            // EnvironmentInfo may be null. The row then shows an empty value.
            RenderRow(builder, 3, JargonManager.SETTINGS_ENVIRONMENT, EnvironmentInfoManager.EnvironmentInfo?.Environment);

            builder.OpenComponent<MudButton>(4);
            builder.AddComponentParameter(5, "Variant", Variant.Filled);
            builder.AddComponentParameter(6, "Color", MudBlazor.Color.Primary);
            builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RetakeTourClicked));
            // The fragment builds with its own sequence numbering, so 9 does not clash with the
            // numbers around it.
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(9, JargonManager.SETTINGS_DEVICE_RETAKETOUR)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private static void RenderRow(RenderTreeBuilder builder, int sequence, string title, string value) {
            // The region takes the caller's sequence and restarts the inner numbers at 0, so
            // several rows can share 0 to 7. Each caller's sequence must be unique among the
            // frames around it.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "title");
            builder.AddContent(4, title);
            builder.CloseElement();
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "setting");
            builder.AddContent(7, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RetakeTourClicked() {
            // Both calls run on a worker thread and the click handler does not wait. Tracking is
            // called before navigation.
            Threads.InvokeToWorkerThread(() => {
                userTrackingManager.TrackEvent(UserTrackingEvent.MobileTourRelaunched);
                navigationManager.NavigateToTour();
            });
        }
    }
}
