/*
 * Blazor component code-behind that reflects a form's missing-required-fields state and lets the
 * user jump to one of those fields. At initialization it subscribes to three form events, each of
 * which re-renders the component on the UI thread; a completion that failed because of missing
 * fields also opens the panel. On first render it loads a JavaScript module and hands it a .NET
 * reference, so script can call SetIsOpen, which reports every open or close back to the script.
 * Selecting a field closes the panel, switches to the view holding it, reveals it once that view
 * is ready and highlights it. Disposal removes the handlers and releases the script objects.
 */
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Client.Core.BusinessLayer;

namespace Mobile.UI.Pages.FormEditor;

public partial class MissingRequiredFieldsButton : IAsyncDisposable
{
    private const string MissingFieldsIcon = "<svg width=\"24\" height=\"24\" viewBox=\"0 0 25 26\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">\r\n<path d=\"M12.5 6L21.5933 21H3.40673L12.5 6Z\" fill=\"white\"/>\r\n<path fill-rule=\"evenodd\" clip-rule=\"evenodd\" d=\"M15.3919 1.81787C15.1303 1.2734 14.72 0.813889 14.2085 0.492266C13.6969 0.170643 13.1049 0 12.5005 0C11.8961 0 11.304 0.170643 10.7925 0.492266C10.2809 0.813889 9.87068 1.2734 9.60907 1.81787L0.381106 19.9584C-0.722929 22.1241 0.67218 25 3.27138 25H21.7284C24.3288 25 25.7216 22.1252 24.6198 19.9584L15.3919 1.81787ZM12.5005 7.95598C12.802 7.95598 13.0912 8.0757 13.3045 8.28879C13.5177 8.50188 13.6375 8.79089 13.6375 9.09225V14.7736C13.6375 15.0749 13.5177 15.364 13.3045 15.5771C13.0912 15.7901 12.802 15.9099 12.5005 15.9099C12.1989 15.9099 11.9097 15.7901 11.6965 15.5771C11.4833 15.364 11.3635 15.0749 11.3635 14.7736V9.09225C11.3635 8.79089 11.4833 8.50188 11.6965 8.28879C11.9097 8.0757 12.1989 7.95598 12.5005 7.95598ZM12.5005 17.6143C12.802 17.6143 13.0912 17.734 13.3045 17.9471C13.5177 18.1602 13.6375 18.4492 13.6375 18.7505V19.3187C13.6375 19.62 13.5177 19.909 13.3045 20.1221C13.0912 20.3352 12.802 20.4549 12.5005 20.4549C12.1989 20.4549 11.9097 20.3352 11.6965 20.1221C11.4833 19.909 11.3635 19.62 11.3635 19.3187V18.7505C11.3635 18.4492 11.4833 18.1602 11.6965 17.9471C11.9097 17.734 12.1989 17.6143 12.5005 17.6143Z\" fill=\"#D24D57\"/>\r\n</svg>\r\n";

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    [Parameter] public bool HasClickedComplete { get; set; }
    [Parameter] public Client.Core.BusinessLayer.FormLayer.ViewModels.FormView Form { get; set; } = default!;
    [Parameter] public Action SwitchToFormView { get; set; } = default!;
    [Parameter] public Action SwitchToListView { get; set; } = default!;

    /// <summary>
    /// Changed only through SetIsOpen, so the component and the script instance agree on the panel
    /// state.
    /// </summary>
    private bool isOpen = false;
    private IJSObjectReference _module = default!;
    private IJSObjectReference _instance = default!;
    /// <summary>
    /// Nullable because it exists only after the first render; DisposeAsync disposes it with a null
    /// check.
    /// </summary>
    private DotNetObjectReference<MissingRequiredFieldsButton>? dotNetReference;

    protected override void OnInitialized()
    {
        // DisposeAsync removes these same three handlers, so any handler added here needs a
        // matching removal there.
        Form.OnCompleteFailedBecauseOfMissingRequiredFields += OnCompleteFailedBecauseOfMissingRequiredFields;
        Form.MissingRequiredFields.CollectionChanged += MissingRequiredFields_CollectionChanged;
        Form.OnHighlightedFieldChanged += OnHighlightedFieldChanged;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The module import and initialize call run once; later renders reuse _module and
        // _instance.
        if (firstRender)
        {
            _module = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./formView/missingRequiredFields.js");
            dotNetReference = DotNetObjectReference.Create(this);
            // The script instance receives dotNetReference, which is what lets it call SetIsOpen
            // back on this component.
            _instance = await _module.InvokeAsync<IJSObjectReference>("initialize", dotNetReference);
        }
    }

    [JSInvokable]
    public async Task SetIsOpen(bool open)
    {
        isOpen = open;
        this.StateHasChanged();
        // The script is told of every change, including close requests that came from the script
        // itself.
        if (isOpen)
            await _instance.InvokeVoidAsync("onOpen");
        else
            await _instance.InvokeVoidAsync("onClose");
    }

    private async Task SelectField(RequiredFieldViewPosition viewPosition)
    {
        // The panel closes before navigation so it does not cover the field being revealed.
        await SetIsOpen(false);

        // A page-view position wins over a section-view one; if both are null only the highlight
        // below happens.
        if (viewPosition.FieldOnPageView != null)
        {
            if (Form.CurrentView != Client.Core.BusinessLayer.FormManager.FormViewType.FormView)
                SwitchToFormView();

            // TryWhen is not awaited, so the scroll runs later, once the pan-zoom view reports
            // ready, while this method goes straight on to the highlight.
            WaitHelper.TryWhen(() => FormView.FormView.Current?.IsPanZoomViewReady ?? false, async () =>
            {
                await FormView.FormView.Current.ScrollToFieldView(viewPosition.PageView, viewPosition.FieldOnPageView);
            });
        }
        else if (viewPosition.FieldOnSectionView != null)
        {
            if (Form.CurrentView != Client.Core.BusinessLayer.FormManager.FormViewType.ListView)
                SwitchToListView();

            // Same deferral as above, waiting only until a list view instance exists.
            WaitHelper.TryWhen(() => ListView.ListView.Current != null, () =>
            {
                ListView.ListView.Current.ShowFieldView(viewPosition.TabView, viewPosition.FieldOnSectionView);
            });
        }

        // Runs for every selection, whichever view branch was taken.
        Form.SetHighlightedField(viewPosition);
    }

    private void OnCompleteFailedBecauseOfMissingRequiredFields()
    {
        // The event may be raised outside the UI thread, so opening and re-rendering are
        // dispatched onto it.
        Threads.InvokeToUIThread(async () =>
        {
            await SetIsOpen(true);
            this.StateHasChanged();
        });
    }

    private void MissingRequiredFields_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        Threads.InvokeToUIThread(() =>
        {
            this.StateHasChanged();
        });
    }

    private void OnHighlightedFieldChanged()
    {
        Threads.InvokeToUIThread(() =>
        {
            this.StateHasChanged();
        });
    }

    public async ValueTask DisposeAsync()
    {
        Form.OnCompleteFailedBecauseOfMissingRequiredFields -= OnCompleteFailedBecauseOfMissingRequiredFields;
        Form.MissingRequiredFields.CollectionChanged -= MissingRequiredFields_CollectionChanged;
        Form.OnHighlightedFieldChanged -= OnHighlightedFieldChanged;

        // The script is told to close before its instance is released, and the instance is
        // disposed before the module that created it.
        await _instance.InvokeVoidAsync("onClose");
        await _instance.DisposeAsync();
        await _module.DisposeAsync();
        dotNetReference?.Dispose();
    }
}
