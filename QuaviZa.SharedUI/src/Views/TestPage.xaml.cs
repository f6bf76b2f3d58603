/*
 * Code-behind for a compiled XAML page. Its click handler navigates to the device test page
 * through the NavigationManager fetched from the shared service locator.
 */
using System;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaviZa.SharedUI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
       
    public partial class TestPage : ContentPage
    {
        public TestPage()
        {
            InitializeComponent();
        }

        void Handle_Clicked(object sender, EventArgs e)
        {
            Services.Get<NavigationManager>().GoToPage(NavigationManager.Page.DeviceTest, false);
        }

    }
}
