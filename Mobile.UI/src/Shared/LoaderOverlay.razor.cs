/*
 * Shows a dark full-screen overlay with a spinner. Any code can show or hide it by calling two
 * static delegates, which pass the change to the UI thread before setting isVisible and
 * re-rendering. The delegates point at the latest initialized instance and are cleared when it is
 * disposed.
 */
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Mobile.UI.Shared;

public class LoaderOverlay : ComponentBase, IDisposable
{
    public static Action ShowLoaderOverlay;
    public static Action HideLoaderOverlay;
    private bool isVisible;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudOverlay>(0);
        builder.AddAttribute(1, nameof(MudOverlay.DarkBackground), true);
        builder.AddAttribute(2, nameof(MudOverlay.Visible), isVisible);
        // Keeps isVisible in step when the overlay reports a change of its own.
        builder.AddAttribute(3, nameof(MudOverlay.VisibleChanged), EventCallback.Factory.Create<bool>(this, value => isVisible = value));
        builder.AddAttribute(4, nameof(MudOverlay.ChildContent), (RenderFragment)(content =>
        {
            content.OpenComponent<MudProgressCircular>(5);
            content.AddAttribute(6, nameof(MudProgressCircular.Color), MudBlazor.Color.Secondary);
            content.AddAttribute(7, nameof(MudProgressCircular.Indeterminate), true);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // StateHasChanged has to run on the renderer's thread, so callers on worker threads go
        // through InvokeToUIThread.
        ShowLoaderOverlay = () => Threads.InvokeToUIThread(Show);
        HideLoaderOverlay = () => Threads.InvokeToUIThread(Hide);
    }

    private void Show()
    {
        isVisible = true;
        StateHasChanged();
    }

    private void Hide()
    {
        isVisible = false;
        StateHasChanged();
    }

    public void Dispose()
    {
        // Once disposed, the delegates are null, so callers must check them before invoking.
        ShowLoaderOverlay = null;
        HideLoaderOverlay = null;
    }
}
