/*
 * Edits a FieldOnSectionView's checkbox-group value either as independent checkboxes or, when the
 * field's MultiSelect is not true, as a single radio choice. Each value change rebuilds a list of
 * checked option ids on the UI thread and re-renders. User edits go to the field from a worker
 * thread, one option at a time. Dispose removes the handlers added in OnInitialized.
 */
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;

namespace Mobile.UI.Pages.FormEditor.ListView.Fields;

public partial class CheckBoxGroupField : ComponentBase, IDisposable
{
    [Parameter] public FieldOnSectionView FieldView { get; set; }

    /// <summary>
    /// Cache of checked ids that ApplyValue clears and refills; edits never write to it.
    /// </summary>
    private List<Guid> SelectedIds = new List<Guid>();

    private bool multiSelect = false;
    private Guid radioSelectedOption;

    private CheckboxGroupValue Value => FieldView.Value as CheckboxGroupValue;

    private Guid RadioSelectedOption
    {
        get => radioSelectedOption;

        set
        {
            // Stored locally right away, and the worker call marks only the chosen id as checked.
            radioSelectedOption = value;
            Threads.InvokeToWorkerThread(async () =>
            {
                await FieldView.SetCheckedForCheckBoxGroup(value, true);
            });
        }
    }

    protected override void OnInitialized()
    {
        FieldView.OnValueChanged += OnValueChanged;
        FieldView.OnIsLockedChanged += ApplyStateChange;

        // A null MultiSelect counts as false, so the group uses single selection.
        multiSelect = FieldView.FieldValueViewModel.Field.MultiSelect.GetValueOrDefault();

        ApplyValue();
    }

    private void OnValueChanged()
    {
        Threads.InvokeToUIThread(() =>
        {
            ApplyValue();
            StateHasChanged();
        });
    }

    private void ApplyValue()
    {
        SelectedIds.Clear();

        foreach (var val in Value.IsCheckedDictionary)
        {
            if(val.Value.GetValueOrDefault())
            {
                SelectedIds.Add(val.Key);
            }
        }

        if(!multiSelect)
        {
            // Writes the backing field, not the property, so reapplying a value does not send it
            // back to the field. With no checked entry this gives Guid.Empty.
            radioSelectedOption = SelectedIds.FirstOrDefault();
        }
    }

    private void ApplyStateChange()
    {
        Threads.InvokeToUIThread(StateHasChanged);
    }

    private void CheckBoxCheckedChanged(Guid itemId, bool isChecked)
    {
        Threads.InvokeToWorkerThread(async () =>
        {
            await FieldView.SetCheckedForCheckBoxGroup(itemId, isChecked);
        });
    }

    public void Dispose()
    {
        FieldView.OnValueChanged -= OnValueChanged;
        FieldView.OnIsLockedChanged -= ApplyStateChange;
    }
}
