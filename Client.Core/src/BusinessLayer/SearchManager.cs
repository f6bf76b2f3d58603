using System;
using System.Linq;
using System.Threading.Tasks;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;

namespace Client.Core.BusinessLayer
{
    /// <summary>
    /// Searches forms and templates by name on the device and, when IncludeRemote is on, forms on
    /// the server too. The results, the term and the chosen tab are kept here so a search screen
    /// shows them again when it is reopened.
    /// </summary>
    public class SearchManager
    {
        public enum SearchOptions
        {
            Forms,
            Templates
        }

        private const int MAX_LOCAL_RESULTS = 25;

        public Database Database => Services.Get<Database>();

        public ObservableRangeCollection<FormListViewModel> FormSearchResults { get; } = new ObservableRangeCollection<FormListViewModel>();

        public ObservableRangeCollection<IListItem> TemplateSearchResults { get; } = new ObservableRangeCollection<IListItem>();

        public bool IncludeRemote { get; set; }

        public string SelectedSearchTerm { get; private set; }

        public SearchOptions SelectedSearchOption { get; private set; }

        public event EventHandler OnSearchBegin;

        public event EventHandler OnSearchEnd;

        public void SetSearchOption(SearchOptions option)
        {
            SelectedSearchOption = option;
        }

        public async Task RefreshSearchLists(string searchText)
        {
            SelectedSearchTerm = searchText;
            Services.Get<FormListManager>().savedSearchTerm = searchText;
            OnSearchBegin?.Invoke(this, EventArgs.Empty);
            try
            {
                if (string.IsNullOrWhiteSpace(searchText))
                {
                    FormSearchResults.ClearThenAddRange(Enumerable.Empty<FormListViewModel>());
                    TemplateSearchResults.ClearThenAddRange(Enumerable.Empty<IListItem>());
                    return;
                }

                var templates = await Task.Run(() => Database.SearchTemplates(searchText, MAX_LOCAL_RESULTS).Select(x => new TemplateListViewModel(x)).ToList());
                TemplateSearchResults.ClearThenAddRange(templates);

                var currentUserId = Services.Get<CredentialStore>().CurrentUser?.Id.ToString();
                var localForms = await Task.Run(() => Database.SearchForms(searchText, MAX_LOCAL_RESULTS, FormListManager.SortByOptions.LastUpdatedDate).ToList());
                var results = Services.Get<FormListManager>().CreateListItems(localForms, currentUserId);

                if (IncludeRemote)
                {
                    // FormManager asks the server only when connected and the licence allows it;
                    // forms not yet on the device open through a download.
                    var serverResults = await Services.Get<FormManager>().SearchForms(searchText);
                    foreach (var serverForm in serverResults.Where(x => !x.Downloaded && results.All(r => r.Id != x.Id)))
                    {
                        results.Add(new FormListViewModel(currentUserId) { Id = serverForm.Id, Name = serverForm.Name });
                    }
                }

                FormSearchResults.ClearThenAddRange(results);
            }
            catch (Exception e)
            {
                Logger.LogException("error in RefreshSearchLists", e);
            }
            finally
            {
                OnSearchEnd?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
