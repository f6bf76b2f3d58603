/*
 * Displays an image form field. It reads the field's ImageValue, resolves it to a file path, and
 * renders either that image or, while the field is unlocked, a set-image button. Initialization
 * subscribes to the field view's value and lock events and loads the path once. Both handlers
 * return to the UI thread before re-rendering, and Dispose removes the same two handlers. Picking
 * an image goes through ImagePickerHelper, which writes the chosen file into the field's value
 * view model.
 */
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer.Files.FileManagementModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Mobile.UI.Common;
using Mobile.UI.Pages.FormEditor.Editors;
using System;
using System.Threading.Tasks;
using Client.Core.DataAccessLayer;
using System.IO;
using Client.Core.BusinessLayer.Calculation;
using Mobile.UI.Components;

namespace Mobile.UI.Pages.FormEditor.ListView.Fields;

public class ImageField : ComponentBase, IDisposable
{
    [Parameter]
    public FieldOnSectionView FieldView { get; set; }

    /// <summary>
    /// This is null when the value is not an ImageValue, and the render tree uses it to choose
    /// between showing the picture and showing the button.
    /// </summary>
    private string? imageLocation { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (imageLocation != null)
        {
            builder.OpenComponent<StreamedImage>(0);
            builder.AddComponentParameter(1, "ImageLocation", imageLocation);
            builder.AddComponentParameter(2, "Style", " max-height: 240px;max-width: 100%;");
            builder.CloseComponent();
        }
        else if (!FieldView.IsLocked)
        {
            // Once an image is shown, the button is not rendered, so a locked field with no image
            // renders nothing at all.
            builder.OpenElement(3, "div");
            builder.OpenComponent<MudButton>(4);
            builder.AddComponentParameter(5, "Variant", Variant.Text);
            builder.AddComponentParameter(6, "Color", MudBlazor.Color.Primary);
            builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SetImageClicked));
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(9, JargonManager.IMAGE_SETIMAGE)));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        FieldView.OnValueChanged += OnValueChanged;
        FieldView.OnIsLockedChanged += ApplyStateChange;

        await ApplyValueAsync();
    }

    /// <summary>
    /// Value events may arrive off the UI thread, so both the path lookup and StateHasChanged are
    /// sent through Threads.InvokeToUIThread.
    /// </summary>
    private void OnValueChanged() => Threads.InvokeToUIThread(async () =>
    {
        await ApplyValueAsync();
        StateHasChanged();
    });

    private async Task ApplyValueAsync()
    {
        ImageValue? imageValue = FieldView.Value as ImageValue;
        imageLocation = imageValue != null ? await imageValue.GetFilePath() : null;
    }

    private void ApplyStateChange() => Threads.InvokeToUIThread(StateHasChanged);

    private async Task SetImageClicked()
    {
        // The button is hidden while locked, but the lock can change between render and click, so
        // it is checked again here.
        if(FieldView.IsLocked) return;

        // The second argument tells the picker whether the field already holds a stored file id,
        // and the third runs SendToCalc(null) on a worker thread.
        await ImagePickerHelper.ShowImagePicker(
            (result, imageFromCamera) => ImagePickerHelper.OnSelectImageFieldFile(
                FieldView.FieldValueViewModel, 
                result,
                async (file) =>
                {
                    await FieldView.FieldValueViewModel.SetImageValue(file);
                }, 
                imageFromCamera),
            (FieldView.Value as ImageValue)?.FileId != null,
            () => Threads.InvokeToWorkerThread(async () => await FieldView.FieldValueViewModel.SendToCalc(null)));
    }

    public void Dispose()
    {
        FieldView.OnValueChanged -= OnValueChanged;
        FieldView.OnIsLockedChanged -= ApplyStateChange;
    }
}
