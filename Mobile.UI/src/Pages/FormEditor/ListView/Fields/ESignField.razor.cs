/*
 * Shows the signature image of a FieldOnSectionView's ESignValue and opens a signature modal when
 * tapped. The image path is refreshed on the UI thread whenever the value changes, and lock
 * changes only re-render. A tap on an unlocked field calls TapESignField on a worker thread with a
 * callback that shows ESignModal for this field.
 */
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Mobile.UI.Components;

namespace Mobile.UI.Pages.FormEditor.ListView.Fields;

public partial class ESignField : ComponentBase, IDisposable
{
    [Parameter] public FieldOnSectionView FieldView { get; set; }

    private string imageLocation { get; set; }

    protected override void OnInitialized()
    {
        FieldView.OnValueChanged += OnValueChanged;
        FieldView.OnIsLockedChanged += ApplyStateChange;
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
        var value = FieldView.Value as ESignValue;
        // The path is used only when the value has a FileId, so a FilePath without one leaves no
        // image.
        imageLocation = value.FileId != null ? value.FilePath : null;
    }

    private void ApplyStateChange()
    {
        Threads.InvokeToUIThread(StateHasChanged);
    }

    private void OpenSignatureClicked()
    {
        if (FieldView.IsLocked) { return; }

        Threads.InvokeToWorkerThread(async () =>
        {
            await FieldView.FieldValueViewModel.TapESignField(() =>
            {
                // TapESignField decides whether and when this callback runs.
                Mobile.UI.Pages.FormEditor.Editors.ESignModal.Show(FieldView);
            });
        });
    }

    public void Dispose()
    {
        FieldView.OnValueChanged -= OnValueChanged;
        FieldView.OnIsLockedChanged -= ApplyStateChange;
    }
}
