using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Sync;
using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Converters.Template;
using DrabeRia.Common.Contracts.Shared.Types;
using DrabeRia.Common.Contracts.Template.Dtos;
using Mobile.Common;
using Mobile.Common.Models;
using Mobile.Common.Services;
using Newtonsoft.Json;

namespace Client.Core.BusinessLayer
{
    /// <summary>
    /// Turns a stored template into the view model a form is built on: the definition is read
    /// into the client's own page, field and layout classes, each of which finds its field and its
    /// template through a shared context, and the template's page files are looked up or fetched.
    /// </summary>
    public class TemplateManager
    {
        public Database Database => Services.Get<Database>();

        /// <summary>
        /// A template that is not on the device, or only in its short form, is downloaded first.
        /// waitForPdf waits for the page files; otherwise missing files are fetched in the
        /// background unless skipImages is set.
        /// </summary>
        public async Task<TemplateViewModel> GetTemplate(string templateId, bool waitForPdf = false, bool skipImages = false, Guid? templateVersionId = null)
        {
            var template = Database.GetTemplateById(templateId, templateVersionId);
            if (template == null || template.UpdateRequired || string.IsNullOrWhiteSpace(template.Value))
            {
                if (Services.Get<ISyncService>().UseNewSync())
                {
                    var versionId = templateVersionId ?? (Guid.TryParse(template?.VersionId, out var stored) ? stored : Guid.Empty);
                    await Services.Get<ITemplateService>().DownloadFullTemplates(new[] { new TemplateVersionId(Guid.Parse(templateId), versionId) });
                }
                else
                {
                    await Services.Get<SyncManager>().DownloadTemplate(templateId, templateVersionId?.ToString());
                }
                template = Database.GetTemplateById(templateId, templateVersionId);
                if (template == null || string.IsNullOrWhiteSpace(template.Value))
                {
                    throw new Exception("Couldn't download template " + templateId);
                }
            }

            var value = template.Value;
            if (template.ValueIsDto)
            {
                value = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<TemplateDto>(value).ConvertToTemplateDef());
            }

            var entities = new List<object>();
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new SimpleConverter<TemplateDef, TemplateViewModel>(entities));
            settings.Converters.Add(new SimpleConverter<PageDef, PageViewModel>(entities));
            settings.Converters.Add(new SimpleConverter<FieldDef, Field>(entities));
            settings.Converters.Add(new SimpleConverter<FieldPositionDef, FieldPositionViewModel>(entities));
            settings.Converters.Add(new SimpleConverter<DataLayoutDef, DataLayout>(entities));
            settings.Converters.Add(new SimpleConverter<DataLayoutTabDef, DataLayoutTab>(entities));
            settings.Converters.Add(new SimpleConverter<DataLayoutSectionDef, DataLayoutSection>(entities));
            settings.Converters.Add(new SimpleConverter<DataLayoutPositionDef, DataLayoutPosition>(entities));
            var templateViewModel = JsonConvert.DeserializeObject<TemplateViewModel>(value, settings);

            // Positions find their field by the field's id, pages find the template among the
            // values.
            var context = new Dictionary<object, object> { { templateViewModel.Id, templateViewModel } };
            foreach (var field in entities.OfType<Field>())
            {
                field.Template = templateViewModel;
                context[field.Id] = field;
            }
            foreach (var needsContext in entities.OfType<INeedsContext>())
            {
                needsContext.Context = context;
            }

            if (waitForPdf)
            {
                await LoadTemplateFiles(templateViewModel);
            }
            else
            {
                templateViewModel.FileIdsToFiles = GetFilesForTemplate(templateViewModel);
                templateViewModel.AllFilesExist = template.AllFilesExist ?? false;
                if (!templateViewModel.AllFilesExist && !skipImages)
                {
                    Threads.InvokeToWorkerThread(async () => await LoadTemplateFiles(templateViewModel));
                }
            }

            return templateViewModel;
        }

        /// <summary>
        /// The local files of the template's page images and page PDFs, by file id; files not on
        /// the device are left out.
        /// </summary>
        public Dictionary<string, DataAccessLayer.File> GetFilesForTemplate(TemplateDef template)
        {
            var result = new Dictionary<string, DataAccessLayer.File>();
            foreach (var page in template.Pages ?? new List<PageDef>())
            {
                foreach (var fileId in new[] { page.FileId, page.OriginalPdfFileId })
                {
                    var key = fileId.ToString();
                    if (fileId == Guid.Empty || result.ContainsKey(key))
                    {
                        continue;
                    }
                    var file = Database.GetFileById(key);
                    if (file != null)
                    {
                        result.Add(key, file);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Downloads the page files that are missing and records whether all are now present. The
        /// files are listed before the template is marked downloaded: a form page drawn once it is
        /// marked finds its background among them.
        /// </summary>
        public async Task LoadTemplateFiles(TemplateViewModel template)
        {
            var allFilesExist = await Services.Get<FileManager>().LoadTemplateFiles(template);
            template.FileIdsToFiles = GetFilesForTemplate(template);
            template.AllFilesExist = allFilesExist;
            Database.SetTemplateFilesDownloaded(template.Id.ToString(), template.AllFilesExist);
        }

        /// <summary>
        /// The item collections the template's fields and list-view positions take their items
        /// from; collections not on the device are left out.
        /// </summary>
        public List<ItemCollectionDef> GetItemCollectionsForTemplate(TemplateDef template)
        {
            var ids = (template.Fields ?? new List<FieldDef>()).Select(x => x.ItemCollectionTemplateId)
                .Concat((template.DataLayouts ?? new List<DataLayoutDef>())
                    .SelectMany(x => x.DataLayoutTabs ?? new List<DataLayoutTabDef>())
                    .SelectMany(x => x.Sections ?? new List<DataLayoutSectionDef>())
                    .SelectMany(x => x.Positions ?? new List<DataLayoutPositionDef>())
                    .Select(x => x.ItemCollectionTemplateId))
                .Where(x => x.HasValue)
                .Distinct();

            return ids.Select(x => Database.GetItemCollectionById(x.Value.ToString())?.ToDef())
                .Where(x => x != null)
                .ToList();
        }
    }
}
