/*
 * Displays a signature form field as either a stored image or vector strokes built from the value,
 * plus an open-signature button whenever the field is unlocked. Initialization subscribes to the
 * field view's value and lock events and applies the current value synchronously. Both handlers
 * move to the UI thread before re-rendering, and Dispose detaches them. Editing happens in
 * SignatureModal, which receives the whole field view.
 */
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.Drawing;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Mobile.UI.Components;
using Mobile.UI.Components.SVG;
using Mobile.UI.Pages.FormEditor.Editors;
using System;
using System.Collections.Generic;

namespace Mobile.UI.Pages.FormEditor.ListView.Fields;

public class SignatureField : ComponentBase, IDisposable
{
    [Parameter]
    public FieldOnSectionView FieldView { get; set; }

    private string? imageLocation { get; set; }
    /// <summary>
    /// These are strokes built from the signature's Value. They stay null whenever imageLocation is
    /// set, so at most one of the two previews is rendered.
    /// </summary>
    private IEnumerable<Shape>? shapes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (imageLocation != null)
        {
            builder.OpenComponent<StreamedImage>(0);
            builder.AddComponentParameter(1, "ImageLocation", imageLocation);
            builder.AddComponentParameter(2, "Style", "max-height: 240px;max-width: 100%;");
            builder.CloseComponent();
        }
        else if (shapes != null)
        {
            builder.OpenComponent<ShapeRenderer>(3);
            builder.AddComponentParameter(4, "Shapes", shapes);
            builder.CloseComponent();
        }

        // Unlike the image field, the button is rendered independently of the preview, so an
        // existing signature can be opened again.
        if (!FieldView.IsLocked)
        {
            builder.OpenElement(5, "div");
            builder.OpenComponent<MudButton>(6);
            builder.AddComponentParameter(7, "Variant", Variant.Text);
            builder.AddComponentParameter(8, "Color", MudBlazor.Color.Primary);
            builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSignatureClicked));
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(content => content.AddContent(11, JargonManager.SIGNATURE_OPENSIGNATURE)));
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

    private void OnValueChanged() => Threads.InvokeToUIThread(() =>
    {
        ApplyValue();
        StateHasChanged();
    });

    private void ApplyValue()
    {
        SignatureValue? signatureValue = FieldView.Value as SignatureValue;
        // A stored file takes precedence over stroke data: with FileId set, the file path is shown
        // even if Value is non-empty. With neither present, both previews stay null and only the
        // button, if unlocked, appears.
        if (signatureValue.FileId != null)
        {
            imageLocation = signatureValue.FilePath;
            shapes = null;
        }
        else if (!string.IsNullOrEmpty(signatureValue.Value))
        {
            imageLocation = null;
            // Strokes are rebuilt from the field view on every value change, passing a scale of
            // 1f.
            shapes = SignatureDrawing.GetDrawingLines(FieldView, 1f);
        }
        else
        {
            imageLocation = null;
            shapes = null;
        }
    }

    private void ApplyStateChange() => Threads.InvokeToUIThread(StateHasChanged);

    private void OpenSignatureClicked()
    {
        // This is re-checked because the lock may change after the button was rendered.
        if(FieldView.IsLocked) return;

        SignatureModal.Show(FieldView);
    }

    public void Dispose()
    {
        FieldView.OnValueChanged -= OnValueChanged;
        FieldView.OnIsLockedChanged -= ApplyStateChange;
    }
}
