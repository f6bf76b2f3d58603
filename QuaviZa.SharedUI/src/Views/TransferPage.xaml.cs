/*
 * Shows a searchable list of transfer targets, grouped by letter, and transfers the form given to
 * the constructor to whichever target is tapped. Each time the page appears, and on each change to
 * the search text, up to 60 targets are fetched on a worker thread. The page then returns to the
 * UI thread to group them into TransferTargetGroup lists and bind them to listView. The template
 * selector uses UserTemplate for employee targets and GroupTemplate for every other item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaviZa.SharedUI.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TransferPage : ContentPage
    {
        FormViewModel form;
		public TransferPage(FormViewModel form)
		{
			InitializeComponent ();
            this.form = form;
            Title = JargonManager.TRANSFER_TITLE;
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // An empty search string reloads the list every time the page appears.
            UpdateList("");
        }

        void UpdateList(string search)
        {
            Threads.InvokeToWorkerThread(async () =>
            {
                var targets = (await Services.Get<FormManager>().GetTransferTargetList(search, 60)).ToList();

                // ItemsSource has to be set on the UI thread, so the fetched results are passed
                // back before binding.
                Threads.InvokeToUIThread(() =>
                {
                    SetList(targets);
                });
            });
        }

        void SetList(List<ITransferTargetViewModel> targets)
        {
            // For example, targets with letters B, A, B become two groups: A with one item, then B
            // with two.
            var list = targets.GroupBy(x => x.GroupByLetter, (transferTarget) => transferTarget, (groupByLetter, transferTarget) => {
                    var transferTargetGroup = new TransferTargetGroup(groupByLetter);
                    transferTargetGroup.AddRange(transferTarget);
                    return transferTargetGroup;
                }).OrderBy(x => x.GroupByLetter).ToList();

            listView.ItemsSource = list;
        }

        void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            var item = e.Item as ITransferTargetViewModel;

            // The transfer runs off the UI thread, and nothing here waits for it.
            Threads.InvokeToWorkerThread(() =>
            {
                Services.Get<FormManager>().TransferForm(form, item);
            });
        }

        void SearchBar_TextChanged(object sender, System.EventArgs e)
        {
            var searchBar = (SearchBar)sender;
            // Every text change starts its own fetch using the current text.
            UpdateList(searchBar.Text);
        }
    }

    public class TransferTargetGroup : List<ITransferTargetViewModel>
    {
        /// <summary>
        /// This is the grouping key the group was built with, and SetList sorts the groups by it.
        /// </summary>
        public string GroupByLetter { get; set; }

        public TransferTargetGroup(string groupByLetter)
        {
            GroupByLetter = groupByLetter;
        }
    }

    public class TransferTargetTemplateSelector : DataTemplateSelector
    {
        public DataTemplate UserTemplate { get; set; }
        public DataTemplate GroupTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Any item that is not an EmployeeTransferTargetViewModel, including null, gets
            // GroupTemplate.
            if (item is EmployeeTransferTargetViewModel)
                return UserTemplate;
            else
                return GroupTemplate;
        }
    }
}
