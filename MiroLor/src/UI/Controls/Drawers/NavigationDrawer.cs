/*
 * Wraps a DrawerLayout and its NavigationView so that choosing a menu item checks it and closes
 * the drawer, and only once the drawer has closed hands navigation or logout to a worker thread.
 * The selection handler stores a one-shot DrawerClosed handler that captures the chosen item id,
 * and that handler removes itself before acting. Open, Close, IsOpen and Toggle drive the same
 * drawer, and Dispose detaches the selection handler attached in the constructor.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace MiroLor.UI.Controls.Drawers
{
    using Android.Support.Design.Widget;
    using Android.Support.V4.Widget;
    using Client.Core.BusinessLayer;
    using Client.Core.Helpers;
    using Client.Core.ServiceAccessLayer;

    public class NavigationDrawer : IDisposable
    {
        DrawerLayout drawerLayout;
        NavigationView navigationView;
        /// <summary>
        /// Pending one-shot DrawerClosed handler, kept so it can be unsubscribed; null when no
        /// selection is waiting for the drawer to close.
        /// </summary>
        EventHandler<DrawerLayout.DrawerClosedEventArgs> drawerClosedHandler;

        public NavigationDrawer(DrawerLayout drawerLayout, NavigationView navigationView)
        {
            if (drawerLayout == null)
            {
                throw new ArgumentNullException(nameof(drawerLayout));
            }
            if (navigationView == null)
            {
                throw new ArgumentNullException(nameof(navigationView));
            }

            this.drawerLayout = drawerLayout;
            this.navigationView = navigationView;

            navigationView.NavigationItemSelected += this.NavigationView_NavigationItemSelected;

        }

        void DrawerLayout_DrawerClosed(object sender, DrawerLayout.DrawerClosedEventArgs e, int menuId)
        {
            // Unsubscribing first means a later close of the drawer by the user does not repeat
            // this navigation.
            this.drawerLayout.DrawerClosed -= this.drawerClosedHandler;
            this.drawerClosedHandler = null;

            // Read so that picking the page already shown does nothing; for example, choosing
            // settings while on Settings starts no navigation.
            var page = Services.Get<NavigationManager>().CurrentPage;

            switch (menuId)
            {
                case Resource.Id.navigation_item_recent:
                    if (page != NavigationManager.Page.Recents)
                    {
                        Threads.InvokeToWorkerThread(() => Services.Get<NavigationManager>().NavigateToRecents());
                    }
                    break;
                case Resource.Id.navigation_item_settings:
                    if (page != NavigationManager.Page.Settings)
                    {
                        Threads.InvokeToWorkerThread(() => Services.Get<NavigationManager>().NavigateToSettings());
                    }
                    break;
                case Resource.Id.navigation_item_forms:
                    if (page != NavigationManager.Page.FormList)
                    {
                        Threads.InvokeToWorkerThread(() => Services.Get<NavigationManager>().NavigateToFormList());
                    }
                    break;
                case Resource.Id.navigation_item_logout:
                    // Logout has no current-page check, so it runs on every selection of this
                    // item.
                    Threads.InvokeToWorkerThread(() => Services.Get<LoginManager>().LogoutFromSettingsButton());
                    break;
            }
        }

        void NavigationView_NavigationItemSelected(object sender, NavigationView.NavigationItemSelectedEventArgs e)
        {
            // Dropping an earlier pending handler means that if two items are chosen before the
            // drawer closes, only the last one acts.
            if (this.drawerClosedHandler != null)
            {
                this.drawerLayout.DrawerClosed -= this.drawerClosedHandler;
            }
            // The lambda captures this selection's item id for use when the close completes.
            this.drawerClosedHandler = (s, events) => DrawerLayout_DrawerClosed(s, events, e.MenuItem.ItemId);
            this.drawerLayout.DrawerClosed += this.drawerClosedHandler;

            e.MenuItem.SetChecked(true);

            // Navigation is deferred to DrawerClosed, so it starts only after the drawer has
            // closed.
            this.drawerLayout.CloseDrawers();
        }

        public void Open()
        {
            this.drawerLayout?.OpenDrawer(this.navigationView);
        }

        public void Close()
        {
            this.drawerLayout?.CloseDrawer(this.navigationView);
        }

        public bool IsOpen
        {
            get
            {
                // Reports false rather than throwing when there is no layout.
                return this.drawerLayout?.IsDrawerOpen(this.navigationView) ?? false;
            }
        }

        public void Toggle()
        {
            if (this.IsOpen)
            {
                this.Close();
            }
            else
            {
                this.Open();
            }
        }

        #region IDisposable Support
        public void Dispose()
        {
            if (this.navigationView != null)
            {
                // Removes the subscription added in the constructor.
                this.navigationView.NavigationItemSelected -= this.NavigationView_NavigationItemSelected;
            }
            
        }
        #endregion
    }
}
