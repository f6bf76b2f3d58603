/*
 * Turns server resource-change records into local database objects and into account setting and
 * feature dictionaries during sync. Each single-change converter first parses the change's
 * resource ID as a GUID, then deserializes its loose Data payload into a typed change detail
 * through TryGetData. On any failure it logs and returns null, except ToDataSourceDbo, which
 * always builds an object. The plural converters wrap these in lazy LINQ projections, so parsing
 * and error logging happen only when the result is enumerated, and again on each enumeration. A
 * row's LastUpdatedDate comes from the change time stamp unless the payload supplies its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrabeRia.Common.Contracts.Converters.Template;
using DrabeRia.Common.Utilities;
using Microsoft.Extensions.Logging;
using Mobile.Common;
using Mobile.Common.Dbos;
using Mobile.Common.Models;
using Mobile.Core.Data.Dtos;
using Newtonsoft.Json;

namespace Mobile.Core.Sync
{
    public static class ResourceChangeExtensions
    {
        /// <summary>
        /// Merges all changes into one settings map. A change with missing or malformed data adds
        /// an empty dictionary, so it contributes no keys and does not fail the whole batch.
        /// </summary>
        public static IDictionary<string,object> ToAccountSettings(this IEnumerable<ResourceChangeDto> changes, ILogger logger)
        {
            var dictionaries = new List<IDictionary<string, object>>();
            foreach (var resourceChange in changes)
            {
                dictionaries.Add(resourceChange.ToDictionary(logger));
            }
            // Each change is flattened into one dictionary. When two changes carry the same
            // setting key, the later value wins.
            return dictionaries.SelectMany(x => x).GroupBy(x => x.Key).ToDictionary(g => g.Key, g => g.Last().Value);
        }

        /// <summary>
        /// Features come from a single change; on missing or invalid data the result is an empty
        /// dictionary, never null.
        /// </summary>
        public static IDictionary<string,object> ToAccountFeatures(this ResourceChangeDto change, ILogger logger)
        {
            return change.ToDictionary(logger);
        }

        public static FormDbo ToFormDbo(this ResourceChangeDto change, ILogger logger)
        {
            // A bad ID or payload ends here with null, which ToFormDbos filters out.
            if (change.TryGetData<FormChangeDto>(logger, out var data, out var id) == false) return null;

            // A missing TemplateVersionId falls back to the default value of its type rather than
            // staying null.
            var dbo = new FormDbo
            {
                Id = id,
                Name = data.Name,
                TemplateId = data.TemplateId,
                TemplateVersionId = data.TemplateVersionId ?? default,
            };
            // CompletedDate stays null when the payload has none; otherwise it goes through
            // SpecifyAsUtcKind before ToDbDate, while LastUpdatedDate always takes the change's
            // own time stamp.
            dbo.CompletedDate = data.CompletedDate?.SpecifyAsUtcKind().ToDbDate();
            dbo.LastUpdatedDate = change.TimeStamp.ToDbDate();
            return dbo;
        }

        public static IEnumerable<FormDbo> ToFormDbos(this IEnumerable<ResourceChangeDto> changes, ILogger logger)
        {
            // Select is deferred, so each enumeration reparses every change; Where drops the
            // changes that failed to convert.
            return changes.Select(x => x.ToFormDbo(logger)).Where(x => x != null);
        }

        public static TemplateDbo ToTemplateDbo(this ResourceChangeDto change, ILogger logger)
        {
            if (change.TryGetData<TemplateChangeDto>(logger, out var data, out var id) == false) return null;

            return new TemplateDbo
            {
                Id = id,
                Name = data.Name,
                VersionId = data.VersionId,
                FolderId = data.FolderId,
                FileId = data.FileId,
                SyncLevel = data.SyncLevel,
                LastUpdatedDate = change.TimeStamp.ToDbDate()
            };
        }

        public static IEnumerable<TemplateDbo> ToTemplateDbos(this IEnumerable<ResourceChangeDto> changes, ILogger logger)
        {
            return changes.Select(x => x.ToTemplateDbo(logger)).Where(x => x != null);
        }

        public static TagDbo ToTagDbo(this ResourceChangeDto change, ILogger logger)
        {
            if (change.TryGetData<TagChangeDto>(logger, out var data, out var id) == false) return null;

            return new TagDbo
            {
                Id = id,
                Name = data.Name,
                LastUpdatedDate = change.TimeStamp.ToDbDate()
            };
        }

        public static IEnumerable<TagDbo> ToTagDbos(this IEnumerable<ResourceChangeDto> changes, ILogger logger)
        {
            // Unlike the form and template lists, failed conversions are not filtered here, so the
            // sequence can hold null entries for changes with a bad ID or payload.
            return changes.Select(x => x.ToTagDbo(logger));
        }

        public static FolderDbo ToFolderDbo(this ResourceChangeDto change, ILogger logger)
        {
            if (change.TryGetData<FolderChangeDto>(logger, out var data, out var id) == false) return null;

            return new FolderDbo
            {
                Id = id,
                Name = data.Name,
                LastUpdatedDate = change.TimeStamp.ToDbDate()
            };
        }

        public static IEnumerable<FolderDbo> ToFolderDbos(this IEnumerable<ResourceChangeDto> changes, ILogger logger)
        {
            // As with ToTagDbos, null results for failed changes pass through unfiltered.
            return changes.Select(x => x.ToFolderDbo(logger));
        }

        public static UserDbo ToUserDbo(this ResourceChangeDto change, ILogger logger)
        {
            if (change.TryGetData<UserChangeDto>(logger, out var data, out var id) == false) return null;

            return new UserDbo
            {
                Id = id,
                UserName = data.UserName,
                FirstName = data.FirstName,
                LastName = data.LastName,
                PhoneNumber = data.PhoneNumber,
                LastUpdatedDate = change.TimeStamp.ToDbDate()
            };
        }

        public static IEnumerable<UserDbo> ToUserDbos(this IEnumerable<ResourceChangeDto> changes, ILogger logger)
        {
            // Null results for failed changes pass through unfiltered.
            return changes.Select(x => x.ToUserDbo(logger));
        }

        public static GroupDbo ToGroupDbo(this ResourceChangeDto change, ILogger logger)
        {
            if (change.TryGetData<GroupChangeDto>(logger, out var data, out var id) == false) return null;

            return new GroupDbo
            {
                Id = id,
                Name = data.Name,
                LastUpdatedDate = change.TimeStamp.ToDbDate()
            };
        }

        public static IEnumerable<GroupDbo> ToGroupDbos(this IEnumerable<ResourceChangeDto> changes, ILogger logger)
        {
            // Null results for failed changes pass through unfiltered.
            return changes.Select(x => x.ToGroupDbo(logger));
        }

        public static ItemCollectionDbo ToItemCollectionDbo(this ResourceChangeDto change, ILogger logger)
        {
            // Item collections need no payload, so only the resource ID is checked.
            if (change.TryGetId(logger, out var id) == false) return null;

            return new ItemCollectionDbo
            {
                Id = id,
                LastUpdatedDate = change.TimeStamp.ToDbDate()
            };
        }

        public static IEnumerable<ItemCollectionDbo> ToItemCollectionDbos(this IEnumerable<ResourceChangeDto> changes,
            ILogger logger)
        {
            return changes.Select(x => x.ToItemCollectionDbo(logger));
        }

        public static DataSourceDbo ToDataSourceDbo(this ResourceChangeDto change, ILogger logger)
        {
            // The result of TryGetData is ignored. A bad ID leaves id as Guid.Empty and data null,
            // and a good ID with a bad payload keeps the id with null data, so an object is always
            // returned.
            change.TryGetData<DataSourceChangeDto>(logger, out var data, out var id);
            var rowsSyncDate = data?.LastRowDate?.SpecifyAsUtcKind().ToDbDate();
            // Prefers the payload's own LastUpdatedDate and falls back to the change time stamp;
            // for example, a payload without LastUpdatedDate on a change stamped T gives T.
            var lastUpdatedDate = (data?.LastUpdatedDate?.SpecifyAsUtcKind().ToDbDate() ?? change.TimeStamp.ToDbDate());
            return new DataSourceDbo
            {
                Id = id,
                LastUpdatedDate = lastUpdatedDate,
                RowsSyncDate = rowsSyncDate,
                NewBlobAvailable = data?.NewBlobAvailable ?? false
            };
        }

        public static IEnumerable<DataSourceDbo> ToDataSourceDbos(this IEnumerable<ResourceChangeDto> changes, ILogger logger)
        {
            return changes.Select(x => x.ToDataSourceDbo(logger)).Where(x => x != null);
        }

        public static bool TryGetId(this ResourceChangeDto change, ILogger logger, out Guid id)
        {
            // On failure Guid.TryParse sets id to Guid.Empty, so callers get that value alongside
            // false.
            if (Guid.TryParse(change.ResourceId, out id) == false)
            {
                logger?.LogWrappedError($"Error in change resource ({change.ResourceType}): ID not a GUID",
                    $"Resource ID {change.ResourceId}");
                return false;
            }

            return true;
        }

        public static bool TryGetData<T>(this ResourceChangeDto change, ILogger logger, out T data, out Guid id)
            where T : class, IResourceChangeDetail
        {
            data = default;
            // The ID is validated first; the payload is only deserialized when the ID parses, and
            // data stays null otherwise.
            if (TryGetId(change, logger, out id) == false) return false;

            return TryGetData(change, logger, out data);
        }

        public static bool TryGetData<T>(this ResourceChangeDto change, ILogger logger, out T data)
            where T : class, IResourceChangeDetail
        {
            data = default;
            // change itself may be null here, and that is reported the same way as missing data.
            if (change?.Data == null)
            {
                logger?.LogWrappedError($"Error in resource change ({typeof(T).Name}): no data",
                    $"Resource ID {change?.ResourceId}");
                return false;
            }

            try
            {
                // Data is serialized back to JSON and read into T, a round trip that converts the
                // loosely typed payload into the concrete detail class.
                var json = change.Data.ToJsonNoFormatting();
                data = json.FromJson<T>();
                return true;
            }
            catch (JsonException ex)
            {
                // Only JsonException is caught; any other exception from the conversion reaches
                // the caller.
                logger?.LogWrappedError($"Error in resource change ({typeof(T).Name}): invalid JSON",
                    $"Resource ID {change.ResourceId}", ex);
                return false;
            }
        }

        /// <summary>
        /// Private helper behind the settings and features converters. Unlike TryGetData, it reads
        /// change.Data without a null check on change itself, and it returns an empty dictionary
        /// instead of null on any logged failure.
        /// </summary>
        static IDictionary<string, object> ToDictionary(this ResourceChangeDto change, ILogger logger)
        {
            if (change.Data == null)
            {
                logger?.LogWrappedError($"Error in {change.ResourceType} resource change: no data", $"Resource ID {change.ResourceId}");
                return new Dictionary<string, object>();
            }
            try
            {
                return change.Data.ToJsonNoFormatting().FromJson<Dictionary<string, object>>();
            }
            catch (JsonException ex)
            {
                logger?.LogWrappedError($"Error in {change.ResourceType} resource change: invalid JSON", $"Resource ID {change.ResourceId}", ex);
                return new Dictionary<string, object>();
            }
        }
    }
}
