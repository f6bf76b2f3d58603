/*
 * Maps core navigation requests onto Blazor routes for the mobile app. GoToPageOnPlatform moves to
 * the UI thread and closes every open modal through ModalService before navigating to the page's
 * route. Pages with no case are ignored once the modals are closed. UriHelper is a static Blazor
 * NavigationManager that must be assigned before any navigation, while deep links go to the MAUI
 * launcher instead. The content-page, rename, pin-code and unlock hooks do nothing here.
 */
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.ApplicationModel;
using MudBlazor;
using System;
using System.Threading.Tasks;

namespace Mobile.UI.Common.Managers
{
    public class UINavigationManager : Client.Core.BusinessLayer.NavigationManager
    {
        /// <summary>
        /// Shared by every instance; it must be set before any navigation call, or NavigateTo runs
        /// on null.
        /// </summary>
        public static Microsoft.AspNetCore.Components.NavigationManager UriHelper { get; set; }

        public override async Task LaunchDeepLink(string url)
        {
            // The bool result of TryOpenAsync is discarded, so a URL that cannot be opened passes
            // without notice.
            await Microsoft.Maui.ApplicationModel.Launcher.Default.TryOpenAsync(url);
        }

        protected override void GoToPageOnPlatform(Page page, bool exitAnimation = false)
        {
            // Routing runs on the UI thread, and closing modals first keeps a dialog from
            // remaining over the new page.
            Threads.InvokeToUIThread(new Action(() =>
            {
                Services.Get<ModalService>().CloseAll();
                switch (page)
                {
                    case Page.Login:
                        // The arguments are forceLoad false and replace true, so each move
                        // replaces the current history entry instead of adding one.
                        UriHelper.NavigateTo("login", false, true);
                        break;
                    case Page.Syncing:
                        UriHelper.NavigateTo("loginsync", false, true);
                        break;
                    case Page.Tour:
                        UriHelper.NavigateTo("tour", false, true);
                        break;
                    case Page.TourNewSignup:
                        UriHelper.NavigateTo("newsignup", false, true);
                        break;
                    case Page.TourGettingStarted:
                        UriHelper.NavigateTo("gettingstarted", false, true);
                        break;
                    case Page.TourComplete:
                        UriHelper.NavigateTo("tourcomplete", false, true);
                        break;
                    case Page.CoBranding:
                        UriHelper.NavigateTo("cobranding", false, true);
                        break;
                    case Page.FormList:
                        UriHelper.NavigateTo("forms", false, true);
                        break;
                    case Page.Recents:
                        UriHelper.NavigateTo("recents", false, true);
                        break;

                    case Page.TemplateList:
                        UriHelper.NavigateTo("templates", false, true);
                        break;
                    case Page.TemplateListInFolder:
                        UriHelper.NavigateTo("templatesinfolder", false, true);
                        break;

                    case Page.Settings:
                        UriHelper.NavigateTo($"settings", false, true);
                        break;
                    case Page.FormEditor:
                        // A new Guid on each call gives every editor visit a distinct route.
                        UriHelper.NavigateTo($"formeditor/{Guid.NewGuid()}", false, true);
                        break;
                    case Page.Notifications:
                        UriHelper.NavigateTo($"notifications", false, true);
                        break;
                    case Page.Search:
                        UriHelper.NavigateTo($"search", false, true);
                        break;

                    case Page.FormDetails:
                        UriHelper.NavigateTo($"formdetails", false, true);
                        break;
                    case Page.FormTransfer:
                        UriHelper.NavigateTo($"formtransfer", false, true);
                        break;
                    case Page.Share:
                        UriHelper.NavigateTo($"formshare", false, true);
                        break;
                }
            }));
        }

        public override void NavigateToPreSignup()
        {
            // Uses the same route as Page.Login, but leaves any open modals in place.
            Threads.InvokeToUIThread(() =>
            {
                UriHelper.NavigateTo("login", false, true);
            });
        }

        public override void NavigateToFormRename(object sender, FormViewModel form)
        {
        }

        public override void NavigateToFormSetPinCode(Func<Task> pincodeSet)
        {
        }

        public override void NavigateToUnlockForm()
        {
        }

        protected override void GoToContentPage(Page page, bool exitAnimation = false)
        {
        }

        /// <summary>
        /// No page is ever treated as a content page.
        /// </summary>
        protected override bool IsContentPage(Page page)
        {
            return false;
        }
    }
}
