/*
 * SketchField keeps two image paths taken from the field's SketchValue and renders from them
 * together with FieldView.IsLocked. OnInitialized subscribes to the field's value and lock events
 * and loads the paths before the first render. A value change reloads the paths and re-renders on
 * the UI thread, while a lock change only re-renders. Dispose removes both handlers.
 */
using System;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Mobile.UI.Components;
using Mobile.UI.Pages.FormEditor.Editors.Sketch;

namespace Mobile.UI.Pages.FormEditor.ListView.Fields;

/// <summary>
/// Shows the sketch's background image with its drawing layer on top, and a button that opens the
/// sketch editor while the field is unlocked.
/// </summary>
public class SketchField : ComponentBase, IDisposable
{
    [Parameter]
    public FieldOnSectionView FieldView { get; set; }

    /// <summary>
    /// Null when there is no SketchValue or its id is unset, and BuildRenderTree then leaves that
    /// layer out.
    /// </summary>
    private string? backgroundImageLocation { get; set; }
    private string? drawImageLocation { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sketch-field");
        if (backgroundImageLocation != null)
        {
            builder.OpenComponent<StreamedImage>(2);
            builder.AddComponentParameter(3, "ImageLocation", backgroundImageLocation);
            builder.AddComponentParameter(4, "Style", "max-height: 240px;max-width: 100%;");
            builder.CloseComponent();
        }
        if (drawImageLocation != null)
        {
            builder.OpenComponent<StreamedImage>(5);
            builder.AddComponentParameter(6, "ImageLocation", drawImageLocation);
            // Only when a background is present is the drawing placed absolutely at the top-left,
            // over it. Without a background the drawing is laid out normally.
            builder.AddComponentParameter(7, "Style", "max-height: 240px;max-width: 100%;" + (backgroundImageLocation != null ? "position: absolute;left: 0;top: 0;" : ""));
            builder.CloseComponent();
        }
        builder.CloseElement();

        // IsLocked is read on every render, so a lock change needs only StateHasChanged.
        if (!FieldView.IsLocked)
        {
            builder.OpenElement(8, "div");
            builder.OpenComponent<MudButton>(9);
            builder.AddComponentParameter(10, "Variant", Variant.Text);
            builder.AddComponentParameter(11, "Color", MudBlazor.Color.Primary);
            builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSketchClicked));
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(content => content.AddContent(14, JargonManager.FIELDTYPE_SKETCH)));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    protected override void OnInitialized()
    {
        FieldView.OnValueChanged += OnValueChanged;
        FieldView.OnIsLockedChanged += ApplyStateChange;

        ApplyValue();
    }

    /// <summary>
    /// The value event may be raised off the UI thread, so the paths are changed and rendered
    /// there.
    /// </summary>
    private void OnValueChanged() => Threads.InvokeToUIThread(() =>
    {
        ApplyValue();
        StateHasChanged();
    });

    private void ApplyValue()
    {
        // The as cast gives null for a null or non-sketch value, which clears both paths.
        var sketchValue = FieldView.Value as SketchValue;
        // Each layer depends only on its own id, as in the form view.
        backgroundImageLocation = sketchValue?.FileId == null ? null : sketchValue.AttachmentFullFilePath;
        drawImageLocation = sketchValue?.DrawFileId == null ? null : sketchValue.DrawAttachmentFullFilePath;
    }

    private void ApplyStateChange() => Threads.InvokeToUIThread(StateHasChanged);

    private void OpenSketchClicked()
    {
        // The lock is checked again because it can change after the button was rendered.
        if (FieldView.IsLocked) return;

        SketchModal.Show(FieldView);
    }

    public void Dispose()
    {
        FieldView.OnValueChanged -= OnValueChanged;
        FieldView.OnIsLockedChanged -= ApplyStateChange;
    }
}
