using System;

namespace QuaviZa.SharedUI.Views
{
    /// <summary>
    /// A button a content page asks its platform host to show in the navigation bar
    /// (see IContentPageWithNavButtons).
    /// </summary>
    public class NavigationBarButton
    {
        public string Title { get; set; }

        public Action Handler { get; set; }
    }
}
