/*
 * Renders a text field as an HTML div holding a contenteditable span, positioned and styled with
 * inline CSS from FieldView. The span's text is never part of the render tree. JavaScript
 * functions configure the span after it renders and read or write its text, so Blazor re-renders
 * do not replace what the user is typing. Colours are cached as rgba strings that change on colour
 * events and on focus and blur. Blur reads the edited text and passes it to FieldView.SetValue on
 * a worker thread, and value-change events write text back through setInnerTextForElement.
 */
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using DrabeRia.Common.Contracts.Shared.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Mobile.UI.Common;

namespace Mobile.UI.Pages.FormEditor.FormView.Fields;

public class ContentEditableField : ComponentBase, IDisposable
{
    [Inject]
    private IJSRuntime JS { get; set; }

    [Inject]
    private Client.Core.BusinessLayer.FormManager formManager { get; set; }

    [Parameter]
    public FieldOnPageView FieldView { get; set; }

    /// <summary>
    /// Recaptured on every render. Because a hidden field renders no span, this reference points at
    /// a new element after the field is shown again.
    /// </summary>
    private ElementReference spanElement;
    
    /// <summary>
    /// Set when the field becomes visible, so the next OnAfterRenderAsync configures the new span
    /// and writes its text once the span exists.
    /// </summary>
    private bool applyValueOnNextRender;

    /// <summary>
    /// These hold the current CSS colour strings. BackgroundColor switches to FocusColor while an
    /// unlocked field has focus.
    /// </summary>
    private string BackgroundColor { get; set; }
    private string ForegroundColor { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!FieldView.IsVisible)
            return;

        builder.OpenElement(0, "div");
        // The padding follows the CSS shorthand order: top, right, bottom, left.
        builder.AddAttribute(1, "style",
            $"left:{FieldView.Position.X.ToInvariantCultureString()}px;" +
            $"top:{FieldView.Position.Y.ToInvariantCultureString()}px;" +
            $"width:{FieldView.Position.W.ToInvariantCultureString()}px;" +
            $"height:{FieldView.Position.H.ToInvariantCultureString()}px;" +
            $"background:{BackgroundColor};" +
            $"padding:{FieldView.Padding.Top.ToInvariantCultureString()}px {FieldView.Padding.Right.ToInvariantCultureString()}px {FieldView.Padding.Bottom.ToInvariantCultureString()}px {FieldView.Padding.Left.ToInvariantCultureString()}px;" +
            $"text-align:{FieldView.Alignment};");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
        builder.AddAttribute(4, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocus));
        builder.AddAttribute(5, "style",
            $"color:{ForegroundColor};" +
            $"font-size:{FieldView.FontSize.ToInvariantCultureString()}px;" +
            $"font-family:{FieldView.FontName};" +
            $"text-align:{FieldView.Alignment};");
        // A locked field is not editable. Otherwise plaintext-only allows typing but no rich
        // formatting.
        builder.AddAttribute(6, "contenteditable", FieldView.IsLocked ? "false" : "plaintext-only");
        builder.AddAttribute(7, "enterkeyhint", "next");
        builder.AddAttribute(8, "inputmode", KeyboardService.GetHtmlInputMode(FieldView.Keyboard));
        builder.AddAttribute(9, "tabindex", FieldView.TabIndex);
        // The JS calls below need this reference, so they can run only after a render has captured
        // it.
        builder.AddElementReferenceCapture(10, value => spanElement = value);
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        FieldView.OnValueChanged += OnValueChanged;
        FieldView.OnBackgroundColorChanged += OnBackgroundColorChanged;
        FieldView.OnForegroundColorChanged += OnForegroundColorChanged;
        FieldView.OnIsVisibleChanged += OnIsVisibleChanged;
        FieldView.OnIsLockedChanged += StateHasChangedUIThread;
        
        // Both colour strings are seeded before the first render builds the style attributes.
        BackgroundColor = FieldView.BackgroundColor.ToRgbaString();
        ForegroundColor = FieldView.ForegroundColor.ToRgbaString();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // On first render, or after reappearing, the span is fresh, so it is configured and then
        // filled. For example, a field hidden then shown sets the flag, re-renders, and takes this
        // branch. If the flag is set while the field is not visible, the else branch only writes
        // the text.
        if ((firstRender || applyValueOnNextRender) && FieldView.IsVisible)
        {
            applyValueOnNextRender = false;
            // Null when no field follows in Tab order; the JS side then receives null.
            var nextTabIndex = FieldView.GetNextField(NextFieldType.Tab)?.TabIndex;
                
            await JS.InvokeVoidAsync("configureContentEditable", 
                spanElement, 
                FieldView.FieldType == FieldType.Time, 
                nextTabIndex,
                FieldView.CharacterLimit);
            
            await ApplyValue();
        }
        else if (applyValueOnNextRender)
        {
            applyValueOnNextRender = false;
            await ApplyValue();
        }
    }
    
    private void OnValueChanged()
    {
        // Writing the text is a JS interop call, so it runs inside the Threads.InvokeToUIThread
        // callback.
        Threads.InvokeToUIThread(async () =>
        {
            await ApplyValue();
        });
    }

    protected async Task ApplyValue()
    {
        var value = FieldView.Value as StringValue;
        // A missing value or display text clears the span to an empty string.
        var displayText = value?.DisplayText ?? "";
        await JS.InvokeVoidAsync("setInnerTextForElement", spanElement, displayText);
    }
    
    protected void OnIsVisibleChanged()
    {
        if (FieldView.IsVisible)
        {
            // Only a change to visible needs the span set up again. Either way a re-render is
            // requested so the div appears or disappears.
            applyValueOnNextRender = true;
        }
        Threads.InvokeToUIThread(StateHasChanged);
    }

    protected void StateHasChangedUIThread()
    {
        Threads.InvokeToUIThread(StateHasChanged);
    }

    void OnBackgroundColorChanged()
    {
        Threads.InvokeToUIThread(() =>
        {
            BackgroundColor = FieldView.BackgroundColor.ToRgbaString();
            StateHasChanged();
        });
    }

    void OnForegroundColorChanged()
    {
        Threads.InvokeToUIThread(() =>
        {
            ForegroundColor = FieldView.ForegroundColor.ToRgbaString();
            StateHasChanged();
        });
    }

    void OnFocus(FocusEventArgs e)
    {
        if (!FieldView.IsLocked)
        {
            // Blazor re-renders after an event callback completes, so the focus colour appears
            // without an explicit StateHasChanged.
            BackgroundColor = FieldView.FocusColor.ToRgbaString();
        }
    }

    async Task OnBlur(FocusEventArgs e)
    {
        // The normal background is restored even for locked fields, which never took the focus
        // colour.
        BackgroundColor = FieldView.BackgroundColor.ToRgbaString();

        if (!FieldView.IsLocked)
        {
            var newValue = await JS.InvokeAsync<string>("getInnerTextForElementAndScrollToStart", spanElement);
            
            // Line breaks are removed. For example, "ab" + Environment.NewLine + "cd" becomes
            // "abcd", keeping the value on one line.
            newValue = newValue.Replace(Environment.NewLine, "");
            
            // The span already shows the typed text. SetValue runs on a worker thread without
            // being awaited, and its result reaches the span only through OnValueChanged.
            Threads.InvokeToWorkerThread(async () =>
            {
                await FieldView.SetValue(new StringValue(newValue));
            });
        }
    }

    public void Dispose()
    {
        // Each handler attached in OnInitialized is removed here with the same delegate.
        FieldView.OnValueChanged -= OnValueChanged;
        FieldView.OnBackgroundColorChanged -= OnBackgroundColorChanged;
        FieldView.OnForegroundColorChanged -= OnForegroundColorChanged;
        FieldView.OnIsVisibleChanged -= OnIsVisibleChanged;
        FieldView.OnIsLockedChanged -= StateHasChangedUIThread;
    }
}
