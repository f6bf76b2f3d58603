/*
 * Keeps two observable lists of at most six recently accessed forms and templates, built by
 * joining recent-item records in the local database with form and template rows. SetFormOpened and
 * SetTemplateUsed first record the access through addItem and then rebuild the matching list.
 * Template use also stores the last-used date in the database and in the template list manager's
 * in-memory copy, then asks that manager to refresh its recent list on a worker thread. Rebuilds
 * replace a list's contents in one ClearThenAddRange call, and errors are logged and return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Client.Core.DataAccessLayer;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using Mobile.Common.Enums;

namespace Client.Core.BusinessLayer
{
	public class RecentItemManager
	{
		/// <summary>
		/// Resolved from the service locator on every access.
		/// </summary>
		public Database Database => Services.Get<Database>();
		
		public ObservableRangeCollection<RecentItemViewModel> RecentForms { get; set; }
        
        [Obsolete("Use TemplateListManager.TemplateListUIView.RecentTemplatesUIList instead")]
		public ObservableRangeCollection<RecentItemViewModel> RecentTemplates { get; set; }

		public RecentItemManager()
		{
			RecentForms = new ObservableRangeCollection<RecentItemViewModel>();
			RecentTemplates = new ObservableRangeCollection<RecentItemViewModel>();
        }

		public async Task<ObservableRangeCollection<RecentItemViewModel>> UpdateRecentForms()
		{
			try
			{
				var recentFormsRet = await Task.Run(() =>
				{
					// Only forms owned by this user are shown; a missing CurrentUser throws, and
					// the catch below logs it.
					var currentUserId = Services.Get<CredentialStore>().CurrentUser.Id.ToString();
					var recentItems = Database.GetRecentItems(RecentItemType.Form);
					// Ids are deduplicated for the query, but recentItems itself may still contain
					// repeated ids.
					var recentFormIds = recentItems.Where(x => x.ItemType == (int)RecentItemType.Form).Select(x => x.Id).Distinct().ToList();
					var forms = Database.GetForms(recentFormIds).ToList();
					// TemplateId is turned into a string to match the template's string Id.
					var recentTemplateIds = forms.Select(x => x.TemplateId.ToString()).Distinct();
                    var templates = Database.GetTemplates(recentTemplateIds);

					// The query is lazy. The Select, the Take(6) and the date parsing run when
					// ClearThenAddRange enumerates the sequence after the await, still inside the
					// try. Take keeps the first six valid items in database order. For example, if
					// ten items come back and eight are valid, the first six of those eight are
					// kept.
					return recentItems.Select(x =>
					{
						var form = forms.FirstOrDefault(f => f.Id == x.Id);
						if (form != null && form.Deleted != true && form.EmployeeId == currentUserId)
						{
							var template = templates.FirstOrDefault(t => t.Id == form.TemplateId.ToString());
							if (template != null)
							{
								// AccessDate is parsed from the string addItem wrote with
								// DateTime.ToString(); both calls use the current culture.
								return new RecentItemViewModel
								{
									Id = x.Id,
									AccessDate = DateTime.Parse(x.AccessDate),
									HasBeenOpened = x.hasBeenOpened,
									Name = form.Name,
									Thumb = template.Thumb,
									ThumbPath = template.ThumbPath,
									AllFilesExist = template.AllFilesExist ?? false
								};
							}
						}
						return null;
					}).Where(i => i != null).Take(6);
				});

				// Sorting newest first happens after the six items are chosen, not before.
				recentFormsRet = recentFormsRet.OrderByDescending(x => x.AccessDate);
				RecentForms.ClearThenAddRange(recentFormsRet);
				return RecentForms;
			}
			catch (Exception e)
			{
				Logger.LogException("error in UpdateRecentForms", e);
				// On failure RecentForms keeps its previous contents.
				return null;
			}
		}

		public async Task<ObservableRangeCollection<RecentItemViewModel>> UpdateRecentTemplates()
		{
			try
			{
                var recentTemplatesRet = await Task.Run(() =>
				{
					var recentItems = Database.GetRecentItems(RecentItemType.Template);
					IEnumerable<Template> templates;
                    // Client is read without a null check here. For trial clients, recent items
                    // are kept only when their id appears among the returned templates.
                    if (Services.Get<CredentialStore>().Client.GetLicense() == LicenseLevel.Trial)
					{
						templates = Database.GetAllTemplates(1); //get all non-hidden templates if license level is trial
						recentItems = recentItems.Where(r => templates.FirstOrDefault(t => t.Id == r.Id) != null); //get only recent items with non-hidden templates
					}
					else
					{
						var recentTemplateIds = recentItems.Where(x => x.ItemType == (int)RecentItemType.Template).Select(x => x.Id).Distinct();
						templates = Database.GetTemplates(recentTemplateIds);
					}

					return recentItems.Select(x =>
					{
							var template = templates.FirstOrDefault(t => t.Id == x.Id);
							// Deleted and HideTemplate are compared with != true, so a null value
							// does not exclude a template.
							if (template != null && template.Deleted != true && template.HideTemplate != true)
							{
								return new RecentItemViewModel
								{
									Id = x.Id,
									AccessDate = DateTime.Parse(x.AccessDate),
									HasBeenOpened = x.hasBeenOpened,
									Name = template.Name,
									Thumb = template.Thumb,
									ThumbPath = template.ThumbPath,									
									AllFilesExist = template.AllFilesExist ?? false
								};
							}

						return null;
					}).Where(i => i != null).Take(6);
				});

				recentTemplatesRet = recentTemplatesRet.OrderByDescending(x => x.AccessDate);
				RecentTemplates.ClearThenAddRange(recentTemplatesRet);
				return RecentTemplates;
			}
			catch (Exception e)
			{
				Logger.LogException("error in UpdateRecentTemplates", e);
				return null;
			}
		}

        public async Task SetTemplateUsed(string id, DateTime dateOpenedOrUpdated, bool hasBeenOpened = true)
        {
            // The access is recorded before the rebuild so the new entry appears in the list.
            await addItem(id, RecentItemType.Template, dateOpenedOrUpdated, hasBeenOpened);
			await UpdateRecentTemplates();
			// The template list refresh is queued, not awaited, so this method can return before
			// it runs.
			Threads.InvokeToWorkerThread(() =>
			{
				Services.Get<TemplateListManager>().UpdateRecentTemplateList();
			});
        }

		public async Task SetFormOpened(string id, DateTime dateOpenedOrUpdated, bool hasBeenOpened = true)
		{
			await addItem(id, RecentItemType.Form, dateOpenedOrUpdated, hasBeenOpened);
			await UpdateRecentForms();
		}

		async Task addItem(string id, RecentItemType type, DateTime dateOpenedOrUpdated, bool hasBeenOpened)
		{
			if (type == RecentItemType.Template)
			{
				// An unknown template id is logged, and the method returns without writing a
				// recent item.
				var template = Database.GetTemplateById(id);

				if (template == null)
				{
					Logger.Log(LogLevel.Error, $"Attempting to set template used date for non-existent id {id}");
					return;
				}

				template.LastUsedDate = dateOpenedOrUpdated;
				Database.InsertOrUpdateTemplate(template);

				// Updates the displayed copy so it matches the database without a full reload.
				var displayTemplate = Services.Get<TemplateListManager>().AllTemplatesFlattened.Where(x => x.Id == id).FirstOrDefault();
				if (displayTemplate != null)
				{
					displayTemplate.LastUsedDate = template.LastUsedDate;
				}
			}

			// The date is stored with DateTime.ToString() and read back with DateTime.Parse in the
			// update methods.
			await Task.Run(() => Database.InsertOrUpdateRecentItem(new RecentItem { Id = id, AccessDate = dateOpenedOrUpdated.ToString(), ItemType = (int)type, hasBeenOpened = hasBeenOpened }));
		}
    }
}
