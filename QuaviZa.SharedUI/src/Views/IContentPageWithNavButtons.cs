/*
 * Lets a content page expose a list of navigation-bar buttons.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace QuaviZa.SharedUI.Views
{
    public interface IContentPageWithNavButtons
    {
        List<NavigationBarButton> NavigationBarButtons { get; }
    }
}
