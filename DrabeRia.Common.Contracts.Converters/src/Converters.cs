using System.Collections.Generic;
using DrabeRia.Common.Contracts.Template.Dtos;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using DrabeRia.Common.Contracts.Shared.Types;

namespace DrabeRia.Common.Contracts.Converters.Template
{
    public static class Converters
    {
        /// <summary>
        /// Converts a TemplateDef to Dto
        /// </summary>
        /// <typeparam name="TemplateDto"></typeparam>
        /// <returns></returns>
        public static TemplateDto ConvertToTemplateDto(this TemplateDef templateDef)
        {
            return ConvertToDto<TemplateDto>(templateDef);
        }

        /// <summary>
        /// Converts a FormDef to Dto
        /// </summary>
        /// <typeparam name="FormDto"></typeparam>
        /// <returns></returns>
        public static FormDto ConvertToFormDto(this FormDef formDef)
        {
            var formDto = ConvertToDto<FormDto>(formDef);

            // The definition stores the owner as EmployeeId while clients see UserId, so the copy
            // by name cannot map it.
            formDto.UserId = formDef.EmployeeId;
            // A form counts as deleted only when Deleted is true; its deletion date is then taken
            // from the last update, since the definition holds no separate deletion timestamp.
            formDto.DeletedDate = formDef.Deleted != true ? null : formDto.LastUpdatedDate;

            return formDto;
        }

        /// <summary>
        /// Converts a list of itemCollectionDef, to list of Dtos
        /// </summary>
        /// <typeparam name="ItemCollectionDto"></typeparam>
        /// <returns></returns>
        public static IEnumerable<ItemCollectionDto> ConvertToItemCollectionDtos(
            this IEnumerable<ItemCollectionDef> itemCollectionDefs)
        {
            return ConvertToDto<IEnumerable<ItemCollectionDto>>(itemCollectionDefs);
        }

        /// <summary>
        /// Converts a TemplateDto to Type
        /// </summary>
        /// <typeparam name="TemplateDef"></typeparam>
        /// <returns></returns>
        public static TemplateDef ConvertToTemplateDef(this TemplateDto templateDto)
        {
            return ConvertToDef<TemplateDef>(templateDto);
        }

        /// <summary>
        /// Converts a FormDto to Definition
        /// </summary>
        /// <typeparam name="FormDef"></typeparam>
        /// <returns></returns>
        public static FormDef ConvertToFormDef(this FormDto formDto)
        {
            var formDef = ConvertToDef<FormDef>(formDto);

            // Maps UserId back to EmployeeId, which the name-based JSON copy skips.
            formDef.EmployeeId = formDto.UserId;
            // Any deletion date marks the form deleted; a null date clears the flag.
            formDef.Deleted = formDto.DeletedDate.HasValue;

            return formDef;
        }

        /// <summary>
        /// Converts a list of itemCollectionDto, to list of Types
        /// </summary>
        /// <typeparam name="ItemCollectionDef"></typeparam>
        /// <returns></returns>
        public static IEnumerable<ItemCollectionDef> ConvertToItemCollectionDefs(
            this IEnumerable<ItemCollectionDto> itemCollectionDtos)
        {
            return ConvertToDef<IEnumerable<ItemCollectionDef>>(itemCollectionDtos);
        }

        private static T ConvertToDto<T>(object value) where T : class
        {
            // The settings apply to serialization here, so outgoing names are camel-cased and
            // reference loops are dropped before reading into T.
            var result = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value,
                new JsonSerializerSettings
                {
                    ContractResolver = new IgnoreDataMemberNameResolver(),
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                }));

            // Dates are normalised only on the way to clients; definitions built by ConvertToDef
            // keep whatever kind JSON produced.
            result.SetDatesAsUtc();
            return result;
        }

        private static T ConvertToDef<T>(object value)
        {
            // Here the settings apply to deserialization, so incoming camel-cased names are
            // matched back to the definition properties.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value),
                new JsonSerializerSettings
                {
                    ContractResolver = new IgnoreDataMemberNameResolver(),
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                });
        }
    }
}
