/*
 * Extends a form definition with its template, a name-keyed map of field values and view state.
 * SetFieldValues builds that map from the template's fields, fills it from existing values, adds
 * table cell values, and reports duplicate names. It then walks every page: it sets the scaling
 * size, numbers the positions with one running tab index, sets their colours and focus callbacks,
 * and links data layout positions to their values. LoadValues goes the other way and writes the
 * map back into Values. FieldPositions is cached the first time it is read, so read it only after
 * SetFieldValues has created the table cell positions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.BusinessLayer.Helpers;
using Client.Core.DataAccessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using DrabeRia.Common.Contracts.Shared.Types;

namespace Client.Core.ViewModels;

public class FormViewModel : FormDef, INotifyPropertyChanged
{
    public DeviceType DeviceType { get; set; }
    public TemplateViewModel Template { get; set; }
    public Dictionary<string, FieldValueViewModel> ValuesMap { get; set; }
    public CalculationRunner Calculator { get; set; }

    public ObservableRangeCollection<FormActionViewModel> AvailableFormActions { get; set; }

    public FormViewModel()
    {
        AvailableFormActions = new ObservableRangeCollection<FormActionViewModel>();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged(string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Overridden so that renaming raises PropertyChanged for bindings.
    /// </summary>
    public override string Name
    {
        get => base.Name;
        set
        {
            base.Name = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    /// <summary>
    /// Rebuilds Values from the map and skips RowValue entries. ValuesMap must already be set by
    /// SetFieldValues.
    /// </summary>
    public void LoadValues()
    {
        // An entry is kept if it has a non-zero Operation, a non-blank value, or at least one row.
        // A value of "   " with no operation and no rows is dropped.
        Values = ValuesMap.Values
            .Where(x => x is not RowValue)
            .Select(x => x.Load())
            .Where(x => x.Operation != null && x.Operation != 0 || !string.IsNullOrWhiteSpace(x.Value) || x.Rows != null && x.Rows.Count > 0)
            .ToList<ValueDef>();
    }

    private bool _lockedMode;
    public bool LockedMode
    {
        get => _lockedMode;
        internal set
        {
            _lockedMode = value; OnPropertyChanged(nameof(LockedMode));
        }
    }

    private FieldPositionViewModel[] fieldPositions;
    public FieldPositionViewModel[] FieldPositions
    {
        get
        {
            // Only a null cache triggers the build, so later changes to the template or table
            // positions are not picked up.
            if (fieldPositions == null)
            {
                if (Template == null || Template.Pages == null)
                {
                    fieldPositions = [];
                }
                else
                {
                    // Cast throws if any page position is not a FieldPositionViewModel.
                    var allPositions = Template.Pages.Where(x => x.FieldPositions != null).SelectMany(x=>x.FieldPositions).Cast<FieldPositionViewModel>();
                    var tablePositions = allPositions.Where(x => x.TablePositions != null).SelectMany(x => x.TablePositions);
                    var nonTableFieldPositions = allPositions.Where(x => x.Field.Type != FieldType.Table);
                    // Table fields are swapped for their cell positions. The result lists
                    // non-table positions in page order first, then every table cell.
                    fieldPositions = nonTableFieldPositions.Concat(tablePositions).ToArray();
                }
            }
            return fieldPositions;
        }
    }

    /// <summary>
    /// Template and Template.DataLayoutVMs must be non-null. The map is replaced on every call, and
    /// positions are renumbered from 0.
    /// </summary>
    public async Task SetFieldValues(Dictionary<Guid, ValueDef> existingValues = null, Action<int?, Func<FieldPositionViewModel, int?>> focusNextField = null)
    {
        var currentTabIndex = 0;
        ValuesMap = new Dictionary<string, FieldValueViewModel>();
        var duplicateFields = new List<string>();

        if (Template.Fields != null)
        {
            foreach (Field field in Template.Fields)
            {
                var fieldValue = new FieldValueViewModel { FieldId = field.Id, Field = field, ParentForm = this };
                if (existingValues != null && existingValues.ContainsKey(field.Id))
                {
                    // Existing values are matched by field id and are copied only when they carry
                    // a value or rows.
                    if (existingValues[field.Id].Value != null || existingValues[field.Id].Rows != null)
                    {
                        fieldValue.Value = existingValues[field.Id].Value;
                        fieldValue.DateTimeValue = existingValues[field.Id].DateTimeValue;
                        fieldValue.TimeValue = existingValues[field.Id].TimeValue;
                        fieldValue.Operation = existingValues[field.Id].Operation;
                        fieldValue.RevisionId = existingValues[field.Id].RevisionId;

                        fieldValue.Latitude = existingValues[field.Id].Latitude;
                        fieldValue.Longitude = existingValues[field.Id].Longitude;

                        if (existingValues[field.Id].Rows != null)
                        {
                            // Copies the rows into a new list, so adding or removing rows here
                            // does not change the caller's list.
                            fieldValue.Rows = new List<RowDef>(existingValues[field.Id].Rows);
                        }
                    }
                }

                // The first field with a given name keeps the key; later fields with that name are
                // only collected for the error message.
                if (!ValuesMap.ContainsKey(field.Name))
                {
                    ValuesMap.Add(field.Name, fieldValue);
                    if (field.Type == FieldType.Table)
                    {
                        var tableValues = fieldValue.GetTableValues();
                        foreach (var tableValue in tableValues)
                        {
                            // Table cell values are added under their own keys, and a key that
                            // already exists keeps its first value.
                            if (!ValuesMap.ContainsKey(tableValue.Key))
                            {
                                ValuesMap.Add(tableValue.Key, tableValue.Value);
                            }
                        }
                    }
                }
                else
                {
                    duplicateFields.Add(field.Name);
                }
            }
        }

        if (duplicateFields.Count > 0)
        {
            // Shows one error that lists every duplicate name, one per line.
            EncapsulatedSingleton<Alert>.SingletonInstance.ShowError("", string.Format(JargonManager.MSG_DUPLICATEFIELDERROR, (string.Join("\n", duplicateFields))));
        }

        var defaultMaxPageSize = Services.Get<DeviceManager>().GetMaxPageSize();

        if (Template.Pages != null)
        {
            foreach (PageViewModel page in Template.Pages)
            {
                // Pages are awaited one after another, so each page's scale size is set before its
                // positions are processed.
                await SetMaxPageSizeForScaling(page, defaultMaxPageSize);

                if (page.FieldPositions != null)
                {
                    // Visits positions in their stored tab order, then renumbers them
                    // consecutively across all pages. If page one has indexes 5 and 2, they become
                    // 1 and 0, and the first position on page two gets 2.
                    foreach (FieldPositionViewModel fieldPosition in page.FieldPositions.OrderBy(x => x.TabIndex))
                    {
                        // A position whose field name has no entry in the map gets no value,
                        // colours or index.
                        if (ValuesMap.ContainsKey(fieldPosition.Field.Name))
                        {
                            fieldPosition.ScaleRatio = page.ScaleRatio;
                            // Colours that are not valid are replaced with fixed defaults for the
                            // background, text and focus colours.
                            fieldPosition.BackgroundColor = FormLayoutHelper.EnsureValidColor(fieldPosition.BackgroundColor, "#FFFF99");
                            fieldPosition.Color = FormLayoutHelper.EnsureValidColor(fieldPosition.Color, "#000000");
                            fieldPosition.FocusColor = FormLayoutHelper.EnsureValidColor(fieldPosition.FocusColor, "#C0FFFF");
                            fieldPosition.FieldValue = ValuesMap[fieldPosition.Field.Name];

                            if (page.BackgroundImageFile != null)
                            {
                                fieldPosition.PageBackgroundFileId = page.BackgroundImageFile.Id;
                            }

                            fieldPosition.FormId = Id.ToString();

                            fieldPosition.TabIndex = currentTabIndex++;
                            fieldPosition.ReturnIndex = fieldPosition.TabIndex;
                            fieldPosition.FocusNextReturnField = () => focusNextField(fieldPosition.ReturnIndex, x => x.ReturnIndex);
                            fieldPosition.FocusNextTabField = () => focusNextField(fieldPosition.TabIndex, x => x.TabIndex);
                            // Negating the indexes lets the same next-field search move backwards:
                            // from index 4, the next value after -4 is -3, which is index 3.
                            fieldPosition.FocusPreviousTabField = () => focusNextField(-fieldPosition.TabIndex, x => -x.TabIndex);

                            if (fieldPosition.Field.Type == FieldType.Table)
                            {
                                // currentTabIndex is passed by ref, so the table's cells continue
                                // the running numbering.
                                fieldPosition.TablePositions = FormLayoutHelper.CreateTablePositions(fieldPosition, ref currentTabIndex, focusNextField);
                            }
                        }
                    }
                }
            }
        }

        foreach (var layout in Template.DataLayoutVMs)
        {
            foreach (var section in layout.DataLayoutTabVMs)
            {
                foreach (var data in section.DataLayoutSections)
                {
                    // Iterates over a snapshot so that removing items from DataLayoutPositions
                    // does not break the loop.
                    foreach (var item in data.DataLayoutPositions.ToList())
                    {
                        // Layout positions with no field are removed from the layout.
                        if (item.Field == null)
                        {
                            data.DataLayoutPositions.Remove(item);
                        }
                        else if (ValuesMap.ContainsKey(item.Field.Name))
                        {
                            item.FieldValue = ValuesMap[item.Field.Name];
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the larger side of the page's background image. A 1200 by 1600 image gives 1600;
    /// missing or unparsable sizes count as 0.
    /// </summary>
    private static async Task SetMaxPageSizeForScaling(PageViewModel p, int defaultMaxPageSize)
    {
        var backgroundImage = p.BackgroundImageFile;
        try
        {
            if (backgroundImage != null)
            {
                var fullFilePath = await Services.Get<FileManager>().GetFullFilePath(backgroundImage.Location, GfDirectory.Files);
                var metadata = await Services.Get<FileManager>().GetFileMetadata(fullFilePath);
                var width = int.TryParse(metadata.ContainsKey("width") ? metadata["width"] : string.Empty, out int outValue) ? outValue : 0;
                var height = int.TryParse(metadata.ContainsKey("height") ? metadata["height"] : string.Empty, out outValue) ? outValue : 0;
                p.MaxPageSize = Math.Max(width, height);
            }
        }
        catch (Exception ex)
        {
            Logger.Log(LogLevel.Error, ex.Message);
        }
        // With no background image, the default replaces any size that was set earlier.
        if (p.MaxPageSize == 0 || backgroundImage == null)
        {
            p.MaxPageSize = defaultMaxPageSize;
        }
    }
}
