/*
 * Binds a checkbox to a FieldOnSectionView's CheckboxValue. Reads go straight to the current
 * value, and writes send a new value from a worker thread. Either field event triggers a re-render
 * on the UI thread until Dispose unsubscribes.
 */
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;

namespace Mobile.UI.Pages.FormEditor.ListView.Fields;

public partial class CheckBoxField : ComponentBase, IDisposable
{
    [Parameter] public FieldOnSectionView FieldView { get; set; }

    /// <summary>
    /// The setter stores nothing locally, so the shown state follows FieldView.Value once the field
    /// changes it.
    /// </summary>
    private bool IsChecked
    {
        get => (FieldView.Value as CheckboxValue).IsChecked;
        set
        {
            Threads.InvokeToWorkerThread(async () =>
            {
                await FieldView.SetValue(new CheckboxValue() { IsChecked = value });
            });
        }
    }

    protected override void OnInitialized()
    {
        FieldView.OnValueChanged += ApplyStateChange;
        FieldView.OnIsLockedChanged += ApplyStateChange;
    }

    private void ApplyStateChange()
    {
        Threads.InvokeToUIThread(StateHasChanged);
    }

    public void Dispose()
    {
        FieldView.OnValueChanged -= ApplyStateChange;
        FieldView.OnIsLockedChanged -= ApplyStateChange;
    }
}
