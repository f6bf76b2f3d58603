using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Client.Core.DataAccessLayer;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Sync;
using Client.Core.ViewModels;

namespace Client.Core.BusinessLayer
{
    /// <summary>
    /// Keeps the template lists the screens bind to: the root list of folders and loose
    /// templates, and the recently used templates. Both are rebuilt whenever a sync brings
    /// templates. Folder view models are kept across rebuilds, so a screen showing a folder sees
    /// its items change.
    /// </summary>
    public class TemplateListManager
    {
        public Database Database => Services.Get<Database>();

        public ObservableRangeCollection<IListItem> AllTemplatesList { get; } = new ObservableRangeCollection<IListItem>();

        public ObservableRangeCollection<TemplateListViewModel> RecentTemplatesList { get; } = new ObservableRangeCollection<TemplateListViewModel>();

        public IEnumerable<TemplateListViewModel> AllTemplatesFlattened => allTemplatesFlattened;

        private List<TemplateListViewModel> allTemplatesFlattened = new List<TemplateListViewModel>();
        private readonly object listLock = new object();
        private readonly OrderTemplateListByNameComparer comparer = new OrderTemplateListByNameComparer();

        /// <summary>
        /// The handler is subscribed before the first load, so a sync that ends during that load
        /// queues another rebuild.
        /// </summary>
        public TemplateListManager()
        {
            Services.Get<SyncManager>().OnSyncStatusUpdateEvent += syncManager_OnSyncStatusUpdateEvent;
            // The recent list is built second because it looks templates up in the flattened list
            // the first step fills.
            Threads.InvokeToWorkerThread(async () =>
            {
                UpdateTemplateList();
                await UpdateRecentTemplateList();
            });
        }

        public void UpdateTemplateList()
        {
            try
            {
                // The database read happens outside the lock; only the list rebuild is serialised.
                var templates = Database.GetAllTemplates().Select(x => new TemplateListViewModel(x)).ToList();
                lock (listLock)
                {
                    var folders = new List<FolderListViewModel>();
                    foreach (var group in templates.Where(x => !string.IsNullOrWhiteSpace(x.Folder)).GroupBy(x => x.Folder))
                    {
                        // An existing folder with the same name is reused, so a screen bound to it
                        // keeps the same instance. Folders with no templates left are dropped,
                        // because only folders found in this pass reach the root list.
                        var folder = AllTemplatesList.OfType<FolderListViewModel>().FirstOrDefault(x => x.Name == group.Key)
                                     ?? new FolderListViewModel { Name = group.Key, Items = new ObservableRangeCollection<IListItem>() };
                        // Folder items have no comparer of their own, so their order comes from
                        // this OrderBy alone.
                        folder.Items.ClearThenAddRange(group.OrderBy(x => x, comparer));
                        folders.Add(folder);
                    }

                    // The list is replaced, not changed in place, so anyone still enumerating the
                    // old list is not disturbed.
                    allTemplatesFlattened = templates;
                    // A folder name of only whitespace counts as no folder. Folders and loose
                    // templates are sorted together in one root list.
                    var rootItems = folders.Cast<IListItem>().Concat(templates.Where(x => string.IsNullOrWhiteSpace(x.Folder)));
                    AllTemplatesList.ClearThenAddRange(rootItems.OrderBy(x => x, comparer));
                }
            }
            catch (Exception e)
            {
                Logger.LogException("error in UpdateTemplateList", e);
            }
        }

        /// <summary>
        /// The recent templates come from RecentItemManager, which applies the licence's limits.
        /// </summary>
        public async Task UpdateRecentTemplateList()
        {
            try
            {
                var recentItems = await Services.Get<RecentItemManager>().UpdateRecentTemplates();
                // A null answer leaves the current recent list unchanged.
                if (recentItems == null)
                {
                    return;
                }

                // The order of recentItems is kept. An id missing from the flattened list is read
                // from the database, and an id missing there too is dropped.
                var recentTemplates = recentItems.Select(x => allTemplatesFlattened.FirstOrDefault(t => t.Id == x.Id)
                                                              ?? CreateListItem(x.Id))
                                                 .Where(x => x != null)
                                                 .ToList();
                RecentTemplatesList.ClearThenAddRange(recentTemplates);
            }
            catch (Exception e)
            {
                Logger.LogException("error in UpdateRecentTemplateList", e);
            }
        }

        public List<IListItem> GetItemsInSelectedFolder(FolderListViewModel folder)
        {
            // A null folder or item list gives an empty list. Otherwise the caller gets a copy,
            // unaffected by later rebuilds.
            return folder?.Items?.ToList() ?? new List<IListItem>();
        }

        private TemplateListViewModel CreateListItem(string templateId)
        {
            var template = Database.GetTemplateById(templateId);
            return template != null ? new TemplateListViewModel(template) : null;
        }

        void syncManager_OnSyncStatusUpdateEvent(SyncStatusUpdateArgs args)
        {
            // A created, updated or deleted Template of any kind triggers a rebuild; null lists
            // count as empty.
            var templatesChanged = (args.CreatedObjects ?? new List<object>()).Concat(args.UpdatedObjects ?? new List<object>())
                .Concat(args.DeletedObjects ?? new List<object>())
                .Any(x => x is Template);
            if (templatesChanged)
            {
                Threads.InvokeToWorkerThread(async () =>
                {
                    UpdateTemplateList();
                    await UpdateRecentTemplateList();
                });
            }
        }
    }
}
