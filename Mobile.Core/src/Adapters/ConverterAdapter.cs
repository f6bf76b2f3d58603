/*
 * Static conversions in both directions between the mobile-side DBOs and DTOs and the legacy
 * Client.Core types. Forms and templates are stored as JSON strings: the ToValue overloads
 * serialize outgoing objects, and ToFormDto and ToTemplateDto deserialize stored rows. The
 * remaining methods map client settings, device registration, file folders and a few DBO kinds
 * onto their legacy counterparts. No method keeps state between calls, so callers may use them in
 * any order.
 */
using Mobile.Common.Enums;
using Client.Core.DataAccessLayer;
using Client.Core.ServiceAccessLayer;
using DrabeRia.Common.Contracts.Converters.Template;
using DrabeRia.Common.Contracts.Shared.Types;
using DrabeRia.Common.Contracts.Template.Dtos;
using DrabeRia.Common.Utilities;
using Mobile.Core.Data.Dtos;
using Mobile.Common;
using Mobile.Common.Dbos;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mobile.Core.Adapters
{
    public static class ConverterAdapter
    {
        public static EmployeeDef ToEmployeeDef( UserDbo dbo ) => new()
        {
            Id = dbo.Id,
            Username = dbo.UserName,
            FirstName = dbo.FirstName,
            LastName = dbo.LastName,
            PhoneNumber = dbo.PhoneNumber
        };

        /// <summary>
        /// Returns null when the row has no stored JSON. Otherwise the JSON is read as a FormDef,
        /// and the row's own columns (operation, name, dates, flags) overwrite what the JSON held,
        /// so the columns win when the two differ.
        /// </summary>
        public static FormDto ToFormDto( FormDbo dbo )
        {
            if( dbo.Value is null )
            {
                return null;
            }

            var dto = dbo.Value.FromJson<FormDef>();
            dto.Operation = dbo.Operation;
            dto.Name = dbo.Name;
            dto.CompletedDate = dbo.CompletedDate;
            dto.Deleted = dbo.Deleted;
            dto.ManualNameOverride = dbo.ManualNameOverride;
            dto.LastUpdatedDate = dbo.LastUpdatedDate;

            return dto.ConvertToFormDto();
        }

        public static FormDto ToFormDto( Client.Core.DataAccessLayer.Form form )
        {
            return form.ToDef().ConvertToFormDto();
        }

        /// <summary>
        /// Converts the DTO back to a FormDef, rewrites its dates with ToDbDate, and serializes it
        /// without null properties.
        /// </summary>
        public static string ToValue( FormDto dto )
        {
            var def = dto.ConvertToFormDef();

            def.CreatedDate = dto.CreatedDate?.ToDbDate();
            def.LastUpdatedDate = dto.LastUpdatedDate?.ToDbDate();
            def.CompletedDate = dto.CompletedDate?.ToDbDate();

            // Each history entry takes its date from the DTO entry at the same index. Both lists
            // must therefore share order, and the DTO list must have at least as many entries, or
            // the indexing fails.
            if( def.TransferHistory != null )
            {
                def.TransferHistory = def.TransferHistory
                    .Select( ( history, index ) =>
                    {
                        history.Date = dto.TransferHistory[index].Date.ToDbDate();
                        return history;
                    } ).ToList();
            }

            return def.ToJsonNoNulls();
        }

        public static string ToValue( TemplateDto dto ) => dto.ToJsonNoNulls();
        /// <summary>
        /// The ValueIsDto flag tells which JSON shape the row holds: a TemplateDto stored as is, or
        /// a TemplateDef that must be converted. A null Value yields null.
        /// </summary>
        public static TemplateDto ToTemplateDto( this TemplateVersionDbo version )
        {
            if( version.Value is null )
            {
                return null;
            }
            else if( version.ValueIsDto )
            {
                return version.Value.FromJson<TemplateDto>();
            }
            else
            {
                return version.Value.FromJson<TemplateDef>().ConvertToTemplateDto();
            }
        }

        /// <summary>
        /// The minimal and full variants differ only in UpdateRequired: a minimally filled template
        /// is marked as needing an update (true), and a fully filled one is not (false).
        /// </summary>
        public static void FillLegacyPropertiesForMinimal( this TemplateDbo dbo )
        {
            dbo.UpdateRequired = true;
        }

        public static void FillLegacyPropertiesForFull( this TemplateDbo dbo )
        {
            dbo.UpdateRequired = false;
        }

        /// <summary>
        /// A null Deleted on the DTO is stored as false.
        /// </summary>
        public static void FillLegacyDboProperties( TemplateVersionDbo dbo, TemplateDto dto )
        {
            dbo.Deleted = dto.Deleted.GetValueOrDefault();
        }

        /// <summary>
        /// Wraps the single DTO in an array so the collection converter can be reused, then
        /// serializes its one result.
        /// </summary>
        public static string ToValue( ItemCollectionDto dto ) => new[] { dto }.ConvertToItemCollectionDefs().First().ToJsonNoNulls();

        public static string ToValue( UserDbo user ) => new EmployeeDef
        {
            Id = user.Id,
            Username = user.UserName,
            FirstName = user.FirstName,
            LastName = user.LastName,
            PhoneNumber = user.PhoneNumber,
        }.ToJson();

        /// <summary>
        /// Keys go through ToProperCase. Boolean values become "True" or "False", null values stay
        /// null, and any other value uses ToString. If two keys come out the same after conversion,
        /// Dictionary.Add throws ArgumentException.
        /// </summary>
        public static IDictionary<string, string> FormatSettings( IDictionary<string, object> settings )
        {
            var newSettings = new Dictionary<string, string>();
            foreach( var entry in settings )
            {
                var newKey = entry.Key.ToProperCase();
                var newValue = entry.Value is bool ? ToBoolString( ( bool ) entry.Value ) : entry.Value?.ToString();

                newSettings.Add( newKey, newValue );
            }
            return newSettings;
        }

        /// <summary>
        /// Keys are handled as in the object overload, and every value goes through ToBoolString.
        /// </summary>
        public static IDictionary<string, string> FormatSettings( IDictionary<string, bool> settings )
        {
            var newSettings = new Dictionary<string, string>();
            foreach( var entry in settings )
            {
                var newKey = entry.Key.ToProperCase();
                var newValue = ToBoolString( entry.Value );

                newSettings.Add( newKey, newValue );
            }
            return newSettings;
        }

        public static string ToBoolString( bool value ) => value ? "True" : "False";

        public static string GetFilename( FileDbo file ) => file.Location;
        /// <summary>
        /// The Guid is formatted in its default 36-character hyphenated form and followed by
        /// "-thumb.png".
        /// </summary>
        public static string ToThumnailFilename( this Guid fileId ) => $"{fileId}-thumb.png";

        /// <summary>
        /// The id comes in separately because the DTO does not carry one. AttachFilesMaxSize falls
        /// back to 10 when the feature is missing.
        /// </summary>
        public static ClientDef ToLegacyClient( Guid clientId, ClientDto client )
        {
            if( !client.Features.TryGetFeature( "AttachFilesMaxSize", out int maxSize ) )
            {
                maxSize = 10;
            }
            // The return value is ignored, so InactivityTimeout takes whatever TryGetFeature
            // leaves in the out parameter when the feature is absent.
            client.Features.TryGetFeature( "InactivityTimeout", out int inactivityTimeout );

            return new ClientDef()
            {
                Id = clientId,
                Subscription = client.Subscription,
                SyncTimer = client.SyncTimer,
                TrialEndDate = client.TrialEndDate,
                BrandingImageUrl = client.BrandingImageUrl,
                InactivityTimeout = inactivityTimeout,
                AttachFilesMaxSize = maxSize,
                Locale = client.Locale,
                Features = client.Features
            };
        }

        /// <summary>
        /// Reverse of ToLegacyClient, read from legacy JSON. The id, inactivity timeout and
        /// attachment size limit are not copied to the DTO.
        /// </summary>
        public static ClientDto ToClient( string legacyClientJson )
        {
            var legacyClient = legacyClientJson.FromJson<ClientDef>();
            return new ClientDto
            {
                Subscription = legacyClient.Subscription,
                TrialEndDate = legacyClient.TrialEndDate,
                BrandingImageUrl = legacyClient.BrandingImageUrl,
                Locale = legacyClient.Locale,
                SyncTimer = legacyClient.SyncTimer,
                Features = legacyClient.Features
            };
        }

        /// <summary>
        /// A null OtherDevices list stays null instead of becoming empty.
        /// </summary>
        public static DeviceRegistrationResult ToLegacyDeviceRegistration( MaxDevicesDto dto ) => new()
        {
            MaxRegisteredDevices = dto.MaxRegisteredDevices,
            DeviceRegistered = dto.DeviceRegistered,
            OtherDevices = dto.OtherDevices?.Select( x => ToLegacyDevice( x ) ).ToList()
        };

        public static DeviceDef ToLegacyDevice( OtherDeviceDto dto ) => new()
        {
            Id = dto.DeviceId,
            Name = dto.Name,
            Model = dto.Model
        };

        /// <summary>
        /// Only TemplateDbo and SettingDbo have a legacy form. A template's Guid id becomes a
        /// string, and its thumbnail bytes and path are copied. Any other type throws
        /// ArgumentException naming that type.
        /// </summary>
        public static object ToLegacyDbo( object dbo )
        {
            if( dbo is TemplateDbo tvdbo )
            {
                return new Client.Core.DataAccessLayer.Template() 
                { 
                    Id = tvdbo.Id.ToString(),
                    Name = tvdbo.Name,
                    Thumb = tvdbo.Thumb,
                    ThumbPath = tvdbo.ThumbPath
                };
            }
            else if( dbo is SettingDbo setting )
            {
                return new Client.Core.DataAccessLayer.Setting()
                {
                    Key = setting.Key,
                    Value = setting.Value
                };
            }
            else
            {
                throw new ArgumentException( "No DBO translation for type " + dbo.GetType().Name );
            }
        }

        /// <summary>
        /// ToList runs the conversion at once, so a single unsupported item throws for the whole
        /// sequence before anything is returned.
        /// </summary>
        public static IList<object> ToLegacyDbos( IEnumerable<object> items ) => items.Select( x => ConverterAdapter.ToLegacyDbo( x ) ).ToList();

        /// <summary>
        /// Logs and Unknown have no legacy directory and throw.
        /// </summary>
        public static GfDirectory ToLegacyFileFolder( FileSystemFolder folder )
        {
            switch( folder )
            {
                case FileSystemFolder.Files:
                    return GfDirectory.Files;
                case FileSystemFolder.Database:
                    return GfDirectory.Database;
                case FileSystemFolder.Temp:
                    return GfDirectory.Temp;
                default:
                    throw new ArgumentException( "Invalid file system folder: Unknown" );
            }
        }
    }
}
