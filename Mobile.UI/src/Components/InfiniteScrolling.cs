/*
 * Renders a growing list of templated items followed by a 1px sentinel div. After the first render
 * it imports a JavaScript module and passes it the sentinel and a .NET reference, so script can
 * call LoadMoreItems. Each load asks ItemsProvider for a page more than is shown and re-renders
 * with the count it returns. Disposal releases the script instance, the module and the .NET
 * reference.
 */
#nullable disable
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Mobile.UI.Components;

public class InfiniteScrolling : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JSRuntime { get; set; }

    /// <summary>
    /// Receives the requested item count and returns how many items are actually available. The
    /// result becomes VisibleItems.
    /// </summary>
    [Parameter] public Func<int, int> ItemsProvider { get; set; }
    [Parameter] public int PageSize { get; set; }
    [Parameter] public RenderFragment<int> ItemTemplate { get; set; }
    [Parameter] public RenderFragment<int> FooterTemplate { get; set; }

    public int VisibleItems = 0;

    ElementReference _lastItemIndicator;
    DotNetObjectReference<InfiniteScrolling> _currentComponentReference;
    IJSObjectReference _module;
    IJSObjectReference _instance;

    bool _loading = false;
    CancellationTokenSource _loadItemsCts;

    [JSInvokable]
    public void LoadMoreItems()
    {
        // Ignores a call that arrives while another load is still running.
        if (_loading)
            return;

        _loading = true;

        try
        {
            if (_loadItemsCts == null)
                _loadItemsCts = new CancellationTokenSource();

            StateHasChanged();

            try
            {
                // With VisibleItems 20 and PageSize 10, the provider is asked for 30. If it
                // returns 25, the list shows 25 items.
                VisibleItems = ItemsProvider(VisibleItems + PageSize);
            }
            catch (OperationCanceledException ex) when (ex.CancellationToken == _loadItemsCts.Token) { }
        }
        finally
        {
            _loading = false;
        }

        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Max ensures at least PageSize items render before any load. With VisibleItems 0 and
        // PageSize 10, indices 0 through 9 render.
        for (int i = 0; i < Math.Max(VisibleItems, PageSize); i++)
        {
            builder.AddContent(0, ItemTemplate(i));
        }
        // Sentinel after the last item. Its reference is captured so the script can watch it.
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "style", "height:1px");
        builder.AddElementReferenceCapture(3, __value => _lastItemIndicator = __value);
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Runs only on the first render, because the sentinel reference is filled in only
            // after the element exists.
            _module = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./infinite-scrolling.js");
            _currentComponentReference = DotNetObjectReference.Create(this);

            _instance = await _module.InvokeAsync<IJSObjectReference>("initialize", _lastItemIndicator, _currentComponentReference);
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_loadItemsCts != null)
        {
            _loadItemsCts.Dispose();
            _loadItemsCts = null;
        }

        if (_instance != null)
        {
            // Tells the script instance to dispose before its handle is released.
            await _instance.InvokeVoidAsync("dispose");
            await _instance.DisposeAsync();
            _instance = null;
        }

        if (_module != null)
        {
            await _module.DisposeAsync();
        }

        _currentComponentReference?.Dispose();
    }
}
