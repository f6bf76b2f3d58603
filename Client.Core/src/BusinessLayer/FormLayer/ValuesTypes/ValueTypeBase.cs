/*
 * Converts between a form field's view model and typed value objects, choosing the conversion from
 * the field's type. ParseValue reads the field into a GPS, image, sketch, signature, e-signature,
 * checkbox, date, file-attachment, audio or string value, and awaits file path lookups for
 * sketches, signatures and e-signatures. SetValue goes the other way, writing a value back through
 * the view model's setters or sending it to the calculation layer with SendToCalc. Field types
 * without their own case are treated as plain strings in both directions.
 */
using System;
using System.Threading.Tasks;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using Client.Core.ViewModels.Helpers;
using Newtonsoft.Json;

namespace Client.Core.BusinessLayer.FormLayer.ValuesTypes
{
    // ReSharper disable RedundantNameQualifier
    public abstract class ValueTypeBase
    {
        public static async Task<ValueTypeBase> ParseValue(FieldValueViewModel fieldValueViewModel)
        {
            if (fieldValueViewModel == null) throw new ArgumentNullException(nameof(fieldValueViewModel));

            switch (fieldValueViewModel.Field.Type)
            {
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.GPS:
                    // Each property is read through ?., so a field with no stored GPS data still
                    // yields a GpsValue with null coordinates and only DisplayText set.
                    var gpsValue = fieldValueViewModel.GetGPSValue();
                    return new GpsValue()
                    {
                        Accuracy = gpsValue?.Accuracy,
                        AttachmentId = gpsValue?.AttachmentId,
                        FileId = gpsValue?.FileId.GetGuidOrNull(),
                        Error = gpsValue?.Error,
                        Latitude = gpsValue?.Latitude,
                        Longitude = gpsValue?.Longitude,
                        DisplayText = fieldValueViewModel.DisplayText
                    };
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.Image:
                    var imageValue = fieldValueViewModel.GetImageValue();
                    // AttachmentId is converted to its string form only when present; otherwise it
                    // stays null.
                    return new ImageValue
                    {
                        AttachmentId = imageValue != null && imageValue.AttachmentId.HasValue
                            ? imageValue.AttachmentId.Value.ToString() : null,
                        FileId = imageValue?.FileId
                    };
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.Sketch:
                    // The file paths are resolved before the stored value is read. Either can be
                    // null, and the null-conditional reads then leave the matching properties
                    // null.
                    var sketchPathValue = await fieldValueViewModel.GetSketchFilePaths();
                    var sketchValue = fieldValueViewModel.GetSketchValue();
                    return new SketchValue()
                    {
                        Value = sketchValue?.Value,
                        AttachmentId = sketchValue?.AttachmentId,
                        FileId = sketchValue?.FileId.GetGuidOrNull(),
                        DrawAttachmentId = sketchValue?.DrawAttachmentId,
                        DrawFileId = sketchValue?.DrawFileId.GetGuidOrNull(),
                        AttachmentFullFilePath = sketchPathValue?.AttachmentFullFilePath,
                        DrawAttachmentFullFilePath = sketchPathValue?.DrawAttachmentFullFilePath
                    };
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.Signature:
                    var signatureFilePath = await fieldValueViewModel.GetSignatureFilePath();
                    var signatureValue = fieldValueViewModel.GetSignatureJson();
                    // Value keeps the raw signature text that SignatureDrawing parses into lines,
                    // while FileId and FilePath come from the JSON form and the file lookup.
                    return new SignatureValue()
                    {
                        Value = fieldValueViewModel.Value,
                        DisplayText = fieldValueViewModel.DisplayText,
                        FileId = signatureValue?.FileId,
                        FilePath = signatureFilePath
                    };
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.eSignature:
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.eSignatureInitials:
                    var esignValue = fieldValueViewModel.GetESignJson();
                    // Covers both eSignature and initials. The file path is looked up only when
                    // the JSON is present, with empty strings passed as the two further arguments.
                    return new ESignValue()
                    {
                        Value = fieldValueViewModel.Value,
                        DisplayText = fieldValueViewModel.DisplayText,
                        FileId = esignValue?.FileId,
                        FilePath = (esignValue != null)
                            ? await Services.Get<FileManager>()
                                .GetFilePathForLocalOrRemoteFile(esignValue.FileId, "", "")
                            : null
                    };
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.CheckBox:
                    var isChecked = fieldValueViewModel.IsChecked();
                    return new CheckboxValue
                    {
                        IsChecked = isChecked
                    };
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.CheckBoxGroup:
                    System.Collections.Generic.Dictionary<Guid, bool?> checkBoxValues =
                        new System.Collections.Generic.Dictionary<Guid, bool?>();
                    // Each group item adds one entry keyed by its Id, so item Ids must be distinct
                    // because Dictionary.Add throws on a repeated key. With no items, the
                    // dictionary stays empty.
                    if (fieldValueViewModel is {Field.Items: not null})
                    {
                        foreach (var dt in fieldValueViewModel.Field.Items)
                        {
                            checkBoxValues.Add(dt.Id, fieldValueViewModel.IsChecked(dt.Id));
                        }
                    }

                    return new CheckboxGroupValue
                    {
                        DisplayText = fieldValueViewModel.DisplayText,
                        IsCheckedDictionary = checkBoxValues
                    };
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.AutoNumber:
                    // While the number is pending, only PlaceholderText is set, so Value and
                    // DisplayText stay null.
                    if (fieldValueViewModel.IsPendingAutoNumber)
                    {
                        return new StringValue()
                        {
                            PlaceholderText = JargonManager.AUTONUMBER_PENDING
                        };
                    }
                    return new StringValue()
                    {
                        Value = fieldValueViewModel.Value,
                        DisplayText = fieldValueViewModel.DisplayText
                    };
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.Date:
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.Time:
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.DateTime:
                    return new DateValue()
                    {
                        DisplayText = fieldValueViewModel.GetDateDisplayText(),
                        DateTimeValue = fieldValueViewModel.GetDateValue(),
                    };
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.FileAttachment:
                    return new FileAttachmentValue()
                    {
                        FileAttachments = fieldValueViewModel.GetFileAttachmentValue()
                    };
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.Audio:
                    var audioValue = fieldValueViewModel.GetAudioValue();
                    return new AudioValue()
                    {
                        Name = audioValue?.Name,
                        Length = audioValue?.Length,
                        FileId = audioValue?.FileId,
                        Size = audioValue?.Size,
                        Type = audioValue?.Type,
                        TimeStamp = audioValue?.TimeStamp
                    };
                // Any field type not named above is read as plain text.
                default:
                    {
                        return new StringValue()
                        {
                            Value = fieldValueViewModel.Value,
                            DisplayText = fieldValueViewModel.DisplayText
                        };
                    }
            }
        }

        /// <summary>
        /// The value is cast with as to the class that matches the field type. A value of any other
        /// class becomes null, and each branch below handles that null in its own way.
        /// </summary>
        public static async Task SetValue(ValueTypeBase value, FieldValueViewModel fieldValueViewModel)
        {
            switch (fieldValueViewModel.Field.Type)
            {
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.GPS:
                    var gp = value as GpsValue;
                    await fieldValueViewModel.SetGPSValue(gp?.Latitude, gp?.Longitude, gp?.Accuracy, gp?.AttachmentId);
                    break;
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.Image:
                    var im = value as ImageValue;
                    await fieldValueViewModel.SendToCalc( new CalculationFieldValue(im?.AttachmentId));
                    break;
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.Sketch:
                    var sk = value as SketchValue;
                    // The whole SketchValue is serialized to JSON as the calculation value. A null
                    // value serializes to the text null.
                    await fieldValueViewModel.SendToCalc(new CalculationFieldValue(JsonConvert.SerializeObject(sk)));
                    break;
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.CheckBox:
                    var ch = value as CheckboxValue;
                    await fieldValueViewModel.SetChecked(ch?.IsChecked);
                    break;
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.CheckBoxGroup:
                    var chb = value as CheckboxGroupValue;
                    // Nothing is written when the value is not a group value or has no dictionary;
                    // only the error is logged.
                    if (chb?.IsCheckedDictionary == null)
                    {
                        Logger.Log(LogLevel.Error, "Invalid check box group value");
                        break;
                    }
                    // Items are set one at a time, each awaited before the next, and only items
                    // present in the dictionary are touched.
                    foreach (var keyValuePair in chb.IsCheckedDictionary)
                    {
                        await fieldValueViewModel.SetCheckedInGroup(keyValuePair.Key, keyValuePair.Value);
                    }

                    break;
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.AutoNumber:
                    // The incoming value is ignored and a new number is generated instead.
                    await fieldValueViewModel.GenerateAutoNumber();
                    break;
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.Date:
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.Time:
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.DateTime:
                    var dv = value as DateValue;
                    // There are three outcomes. A DateValue with a date sets that date. No
                    // DateValue at all, on a field with UseCurrent, sets the local current time.
                    // Anything else, including a DateValue whose date is null, clears the field
                    // with an empty string.
                    if (dv != null && dv.DateTimeValue != null)
                    {
                        await fieldValueViewModel.SetDateValue(dv.DateTimeValue.Value);
                    }
                    else if (dv == null && fieldValueViewModel.Field.UseCurrent.Equals(true))
                    {
                        await fieldValueViewModel.SetDateValue(DateTimeOffset.Now);
                    }
                    else
                    {
                        await fieldValueViewModel.SendToCalc(new CalculationFieldValue(String.Empty));
                    }
                    break;
                case DrabeRia.Common.Contracts.Shared.Types.FieldType.FileAttachment:
                    var fa = value as FileAttachmentValue;
                    // The attachment list goes to calculation as JSON, or as an empty string when
                    // there is none.
                    await fieldValueViewModel.SendToCalc(new CalculationFieldValue(fa?.FileAttachments != null ? JsonConvert.SerializeObject(fa.FileAttachments) : string.Empty));
                    break;
                // Signature, eSignature, eSignatureInitials and Audio fields have no case here and
                // land in this branch, where they are read as StringValue. A value that is not a
                // StringValue sends null.
                default:
                    var sv = value as StringValue;
                    await fieldValueViewModel.SendToCalc(new CalculationFieldValue(sv?.Value));
                    break;
            }
        }
    }
    // ReSharper restore RedundantNameQualifier
}
