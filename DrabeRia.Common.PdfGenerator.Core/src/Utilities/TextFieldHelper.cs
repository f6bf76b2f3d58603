/*
 * Turns a stored field value into text for rendering. The first overload reads the ValueDto's
 * Value, treats a missing one as empty and passes it on. Null or empty input yields null for every
 * type. Dropdown values become the matching item's DisplayName, GPS JSON becomes "latitude,
 * longitude", and dates and every other type pass through as they are.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using DrabeRia.Common.Contracts.Template.Dtos;
using DrabeRia.Common.Contracts.Template.Enums;

namespace DrabeRia.Common.PdfGenerator.Core.Utilities
{
    internal class TextFieldHelper
    {
        internal static string GetDisplayText(ValueDto v, FieldDto field, IEnumerable<ItemCollectionDto> itemCollections)
        {
            return GetDisplayText(field.Type, v?.Value ?? "", field.Items, field.ItemCollectionTemplateId, itemCollections);
        }

        internal static string GetDisplayText(FieldType fieldType, string value, IEnumerable<ItemDto> items,
            Guid? itemCollectionTemplateId, IEnumerable<ItemCollectionDto> itemCollections)
        {
            if (!string.IsNullOrEmpty(value))
            {
                switch (fieldType)
                {
                    //lookup the display value based on the value
                    case FieldType.DropDown:

                        ItemDto item;

                        // When a collection template Id is set, only that collection's items are
                        // searched and the field's own items are ignored. No match returns the raw
                        // value.
                        if (itemCollectionTemplateId.HasValue)
                        {
                            item = itemCollections?.FirstOrDefault(x => x.Id == itemCollectionTemplateId.Value)?.Items?.FirstOrDefault(x => x.Value == value);
                        }
                        else
                        {
                            item = items?.FirstOrDefault(x => x.Value == value);
                        }

                        return item?.DisplayName ?? value;
                    case FieldType.GPS:

                        // Text that is not valid JSON makes Newtonsoft throw. A missing coordinate
                        // returns null, not the raw text.
                        var gpsValue = JsonConvert.DeserializeObject<GPSValue>(value);

                        if (gpsValue?.Latitude != null && gpsValue.Longitude != null)
                        {
                            return gpsValue.Latitude + ", " + gpsValue.Longitude;
                        }
                        return null;
                    case FieldType.Date:
                    case FieldType.DateMonthOnly:
                    case FieldType.DateTime:
                        return GetDateDisplayText(value);
                    default:
                        return value;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the stored date text unchanged.
        /// </summary>
        internal static string GetDateDisplayText(string value)
        {
            return value;
        }
    }
}
