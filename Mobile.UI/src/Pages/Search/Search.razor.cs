/*
 * Renders a search page that filters either forms or templates through the injected SearchManager,
 * which holds the search term, the selected option, the include-remote flag and both result
 * collections. Typing is debounced by 300 ms, and each debounced text refreshes the lists only
 * while remote search is off; with it on, a search button triggers the refresh instead. The page
 * listens to both result collections and to the manager's begin and end events, refreshing the
 * matching Virtualize list and a busy overlay from those handlers. Dispose removes the same four
 * subscriptions that OnInitialized adds. Tapping a row navigates, and a form row's more button
 * opens a native action sheet.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Maui.Controls;
using Mobile.UI.Components;
using Mobile.UI.Shared;
using MudBlazor;

namespace Mobile.UI.Pages.Search;

/// <summary>
/// Markup is built by hand in BuildRenderTree. Every integer passed to the builder is a sequence
/// number that Blazor's diffing uses to match frames between renders, so each call site keeps its
/// own fixed number, and new calls need numbers not already used.
/// </summary>
[Route("/search")]
public class Search : ComponentBase, IDisposable
{
    /// <summary>
    /// Attribute added to every element so that this page's scoped stylesheet rules match. The same
    /// attribute is also written inside the raw markup strings below, so both places must change
    /// together.
    /// </summary>
    private const string CssScope = "b-u6lzjl6ale";
    /// <summary>
    /// SVG inner markup handed as-is to MudBlazor icon parameters.
    /// </summary>
    private const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
    private const string MoreIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 8c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"/>";
    private const string DownloadIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M19,9h-4V3H9v6H5l7,7L19,9z\"/></g>";
    /// <summary>
    /// Shown beneath a list whose result collection is empty.
    /// </summary>
    private const string EmptyStateMarkup = "<div class=\"empty-state\" b-u6lzjl6ale><img src=\"images/empty-state-search.png\" b-u6lzjl6ale></div>";

    [Inject]
    private SearchManager searchManager { get; set; }
    /// <summary>
    /// The type is fully qualified because Microsoft.AspNetCore.Components, imported above, also
    /// defines a NavigationManager.
    /// </summary>
    [Inject]
    private Client.Core.BusinessLayer.NavigationManager navigationManager { get; set; }

    /// <summary>
    /// Filled in by reference capture when the matching list renders and null before that, which is
    /// why the collection handlers check it before refreshing.
    /// </summary>
    private Virtualize<FormListViewModel> formListVirtualizeComponent;
    private Virtualize<TemplateListViewModel> templateListVirtualizeComponent;

    /// <summary>
    /// True while a remote search runs, and bound to the overlay's Visible parameter.
    /// </summary>
    private bool searchInProgress = false;
    /// <summary>
    /// The value is kept in the SearchManager rather than on the page, so the chosen option belongs
    /// to the manager and outlives this component.
    /// </summary>
    private SearchManager.SearchOptions SelectedOption
    {
        get => searchManager.SelectedSearchOption;
        set => searchManager.SetSearchOption(value);
    }
    /// <summary>
    /// Local copy of the text box value, seeded from the manager's SelectedSearchTerm in
    /// OnInitialized and read by the search button.
    /// </summary>
    private string SearchValue { get; set; }
    /// <summary>
    /// Reads and writes go straight to the manager, which also reads the flag when a search begins.
    /// </summary>
    private bool IncludeRemote
    {
        get => searchManager.IncludeRemote;
        set => searchManager.IncludeRemote = value;
    }

    /// <summary>
    /// The page content sits inside an ErrorBoundary, so an exception thrown while rendering it
    /// shows the boundary's error content under the header instead of leaving the page.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Header>(0);
        builder.AddComponentParameter(1, "Title", JargonManager.LABEL_SEARCH);
        builder.CloseComponent();
        builder.OpenElement(3, "main");
        builder.AddAttribute(4, CssScope);
        builder.OpenComponent<ErrorBoundary>(5);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildPageContent);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws four blocks in order: the search box with an optional button, the Forms/Templates
    /// toggle, the include-remote switch for form search, and the result list with its overlay.
    /// </summary>
    private void BuildPageContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "search-wrapper");
        builder.AddAttribute(9, CssScope);
        builder.OpenComponent<MudTextField<string>>(10);
        // OnDebounceIntervalElapsed fires only after typing pauses for 300 ms, so a burst of
        // keystrokes yields one call to HandleIntervalElapsed.
        builder.AddComponentParameter(11, "DebounceInterval", 300d);
        builder.AddComponentParameter(12, "OnDebounceIntervalElapsed", EventCallback.Factory.Create<string>(this, HandleIntervalElapsed));
        builder.AddComponentParameter(13, "Adornment", Adornment.Start);
        builder.AddComponentParameter(14, "Margin", Margin.Dense);
        // Focus is taken only when no term is carried over, so returning with a saved term does
        // not refocus the box.
        builder.AddComponentParameter(15, "AutoFocus", string.IsNullOrEmpty(SearchValue));
        builder.AddComponentParameter(16, "Clearable", true);
        builder.AddComponentParameter(17, "AdornmentIcon", SearchIcon);
        builder.AddComponentParameter(18, "AdornmentColor", MudBlazor.Color.Inherit);
        builder.AddComponentParameter(19, "Value", SearchValue);
        builder.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SearchValue = value));
        builder.CloseComponent();
        // With remote search on, debounced typing does nothing (see HandleIntervalElapsed), so
        // this button is the only way to start a search.
        if (IncludeRemote)
        {
            builder.OpenComponent<MudButton>(21);
            builder.AddComponentParameter(22, "Color", MudBlazor.Color.Primary);
            builder.AddComponentParameter(23, "Variant", Variant.Filled);
            builder.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchClicked));
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(26, JargonManager.BUTTON_SEARCH);
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "toggle-wrapper");
        builder.AddAttribute(30, CssScope);
        builder.OpenComponent<MudButtonGroup>(31);
        builder.AddComponentParameter(32, "OverrideStyles", false);
        builder.AddAttribute(33, "ChildContent", (RenderFragment)(groupBuilder =>
        {
            groupBuilder.OpenComponent<MudButton>(34);
            groupBuilder.AddComponentParameter(35, "Size", MudBlazor.Size.Small);
            groupBuilder.AddComponentParameter(36, "Color", MudBlazor.Color.Primary);
            // Filled marks the active option and Outlined marks the other, so the pair reads as a
            // toggle.
            groupBuilder.AddComponentParameter(37, "Variant", SelectedOption == SearchManager.SearchOptions.Forms ? Variant.Filled : Variant.Outlined);
            groupBuilder.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SetSearchForms));
            groupBuilder.AddAttribute(39, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(40, JargonManager.TITLE_FORMS);
            }));
            groupBuilder.CloseComponent();
            groupBuilder.OpenComponent<MudButton>(42);
            groupBuilder.AddComponentParameter(43, "Size", MudBlazor.Size.Small);
            groupBuilder.AddComponentParameter(44, "Color", MudBlazor.Color.Primary);
            groupBuilder.AddComponentParameter(45, "Variant", SelectedOption == SearchManager.SearchOptions.Templates ? Variant.Filled : Variant.Outlined);
            groupBuilder.AddComponentParameter(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SetSearchTemplates));
            groupBuilder.AddAttribute(47, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(48, JargonManager.TITLE_TEMPLATES);
            }));
            groupBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // The switch is offered only in form mode. In template mode IncludeRemote keeps its last
        // value, and that value still controls both the search button and debounced searching.
        if (SelectedOption == SearchManager.SearchOptions.Forms)
        {
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "include-remote-wrapper");
            builder.AddAttribute(51, CssScope);
            builder.OpenComponent<MudSwitch<bool>>(52);
            builder.AddComponentParameter(53, "Label", JargonManager.SEARCH_INCLUDEREMOTE);
            builder.AddComponentParameter(54, "Color", MudBlazor.Color.Primary);
            builder.AddComponentParameter(55, "Value", IncludeRemote);
            builder.AddComponentParameter(56, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => IncludeRemote = value));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "list-wrapper");
        builder.AddAttribute(59, CssScope);
        if (SelectedOption == SearchManager.SearchOptions.Forms)
        {
            builder.OpenComponent<Virtualize<FormListViewModel>>(60);
            // Virtualize asks LoadFormItems only for the visible window plus 4 overscan rows on
            // each side, using 50 px as the estimated row height to size the scroll area.
            builder.AddComponentParameter(61, "ItemsProvider", new ItemsProviderDelegate<FormListViewModel>(LoadFormItems));
            builder.AddComponentParameter(62, "ItemSize", 50f);
            builder.AddComponentParameter(63, "OverscanCount", 4);
            builder.AddComponentParameter(64, "ItemContent", (RenderFragment<FormListViewModel>)(item => itemBuilder => BuildFormItem(itemBuilder, item)));
            builder.AddComponentReferenceCapture(96, component => formListVirtualizeComponent = (Virtualize<FormListViewModel>)component);
            builder.CloseComponent();
            // Re-evaluated on each render, and the collection handlers call StateHasChanged, so
            // the empty state appears and disappears as results change.
            if (searchManager.FormSearchResults.Count == 0)
            {
                builder.AddMarkupContent(97, EmptyStateMarkup);
            }
        }
        else if (SelectedOption == SearchManager.SearchOptions.Templates)
        {
            builder.OpenComponent<Virtualize<TemplateListViewModel>>(98);
            builder.AddComponentParameter(99, "ItemsProvider", new ItemsProviderDelegate<TemplateListViewModel>(LoadTemplateItems));
            builder.AddComponentParameter(100, "ItemSize", 60f);
            builder.AddComponentParameter(101, "OverscanCount", 4);
            builder.AddComponentParameter(102, "ItemContent", (RenderFragment<TemplateListViewModel>)(item => itemBuilder => BuildTemplateItem(itemBuilder, item)));
            builder.AddComponentReferenceCapture(124, component => templateListVirtualizeComponent = (Virtualize<TemplateListViewModel>)component);
            builder.CloseComponent();
            if (searchManager.TemplateSearchResults.Count == 0)
            {
                builder.AddMarkupContent(125, EmptyStateMarkup);
            }
        }
        // Absolute places the overlay over the list wrapper only, not the search box or toggles,
        // while a remote search runs.
        builder.OpenComponent<MudOverlay>(126);
        builder.AddComponentParameter(127, "LightBackground", true);
        builder.AddComponentParameter(128, "Absolute", true);
        builder.AddComponentParameter(129, "Visible", searchInProgress);
        // The overlay can hide itself, so its VisibleChanged writes back to keep searchInProgress
        // in step.
        builder.AddComponentParameter(130, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => searchInProgress = value));
        builder.AddAttribute(131, "ChildContent", (RenderFragment)(overlayBuilder =>
        {
            overlayBuilder.OpenComponent<MudProgressCircular>(132);
            overlayBuilder.AddComponentParameter(133, "Color", MudBlazor.Color.Secondary);
            overlayBuilder.AddComponentParameter(134, "Indeterminate", true);
            overlayBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders one form row: a status icon, the name and status text, and a more button that opens
    /// the actions sheet.
    /// </summary>
    private void BuildFormItem(RenderTreeBuilder builder, FormListViewModel item)
    {
        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "class", "form-item use-clicked");
        builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FormClicked(item)));
        builder.AddAttribute(68, CssScope);
        // Keying by Id lets Blazor keep each row's element when results are reordered or replaced,
        // instead of reusing rows by position.
        builder.SetKey(item.Id);
        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "icon");
        builder.AddAttribute(71, CssScope);
        // The first matching state wins: a RevisionId means sync, then Completed, then a
        // TransferDate, otherwise draft. For example, a completed form that also has a RevisionId
        // shows the sync icon.
        if (item.RevisionId != null)
        {
            builder.AddMarkupContent(72, "<img src=\"/images/form-status-sync.svg\" b-u6lzjl6ale>");
        }
        else if (item.Completed)
        {
            builder.AddMarkupContent(73, "<img src=\"/images/form-status-completed.svg\" b-u6lzjl6ale>");
        }
        else if (item.TransferDate != null)
        {
            builder.AddMarkupContent(74, "<img src=\"/images/form-status-transfer.svg\" b-u6lzjl6ale>");
        }
        else
        {
            builder.AddMarkupContent(75, "<img src=\"/images/form-status-draft.svg\" b-u6lzjl6ale>");
        }
        builder.CloseElement();
        builder.OpenElement(77, "div");
        builder.AddAttribute(78, "class", "content");
        builder.AddAttribute(79, CssScope);
        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "name");
        builder.AddAttribute(82, CssScope);
        builder.AddContent(83, item.Name);
        builder.CloseElement();
        builder.OpenElement(85, "div");
        builder.AddAttribute(86, "class", "status");
        builder.AddAttribute(87, CssScope);
        builder.AddContent(88, item.Status);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(90, "div");
        builder.AddAttribute(91, "class", "action");
        builder.AddAttribute(92, CssScope);
        builder.OpenComponent<MudIconButton>(93);
        builder.AddComponentParameter(94, "Icon", MoreIcon);
        builder.AddComponentParameter(95, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FormActionsClicked(item)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders one template row: a thumbnail, the name, and a download marker when the template's
    /// files are not all present.
    /// </summary>
    private void BuildTemplateItem(RenderTreeBuilder builder, TemplateListViewModel item)
    {
        builder.OpenElement(103, "div");
        builder.AddAttribute(104, "class", "template-item use-clicked");
        builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TemplateClicked(item)));
        builder.AddAttribute(106, CssScope);
        builder.OpenElement(107, "div");
        builder.AddAttribute(108, "class", "thumbnail");
        builder.AddAttribute(109, CssScope);
        // A null or empty ThumbPath falls back to the bundled placeholder image; otherwise
        // StreamedImage loads the path.
        if (string.IsNullOrEmpty(item.ThumbPath))
        {
            builder.AddMarkupContent(110, "<img src=\"images/thumbnail.png\" b-u6lzjl6ale>");
        }
        else
        {
            builder.OpenComponent<StreamedImage>(111);
            builder.AddComponentParameter(112, "ImageLocation", item.ThumbPath);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.OpenElement(114, "div");
        builder.AddAttribute(115, "class", "content");
        builder.AddAttribute(116, CssScope);
        builder.AddContent(117, item.Name);
        builder.CloseElement();
        // The download icon is only a visual cue; tapping the row still goes through
        // TemplateClicked.
        if (!item.AllFilesExist)
        {
            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "download-icon");
            builder.AddAttribute(120, CssScope);
            builder.OpenComponent<MudIcon>(121);
            builder.AddComponentParameter(122, "Icon", DownloadIcon);
            builder.AddComponentParameter(123, "Size", MudBlazor.Size.Small);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// These four subscriptions must be matched by the removals in Dispose.
    /// </summary>
    protected override void OnInitialized()
    {
        searchManager.FormSearchResults.CollectionChanged += Forms_CollectionChanged;
        searchManager.TemplateSearchResults.CollectionChanged += Templates_CollectionChanged;

        searchManager.OnSearchBegin += SearchManager_OnSearchBegin;
        searchManager.OnSearchEnd += SearchManager_OnSearchEnd;

        // Restores the manager's last term into the box. This also decides AutoFocus on the first
        // render.
        SearchValue = searchManager.SelectedSearchTerm;
    }

    /// <summary>
    /// Receives the text once typing has paused. It only searches while IncludeRemote is false,
    /// because remote searches wait for the button.
    /// </summary>
    void HandleIntervalElapsed(string debouncedText)
    {
        if (IncludeRemote == false)
        {
            // The refresh is handed to Threads.InvokeToWorkerThread and not awaited here, so the
            // handler returns at once; results arrive through the collection events.
            Threads.InvokeToWorkerThread(async () =>
            {
                await searchManager.RefreshSearchLists(debouncedText);
            });
        }
    }

    /// <summary>
    /// Searches with the current SearchValue, the text box's bound value, rather than a debounced
    /// argument.
    /// </summary>
    private void SearchClicked()
    {
        Threads.InvokeToWorkerThread(async () =>
        {
            await searchManager.RefreshSearchLists(SearchValue);
        });
    }

    /// <summary>
    /// Switching the option changes which list and switch BuildPageContent draws; the button's
    /// EventCallback re-renders the page afterwards.
    /// </summary>
    private void SetSearchForms()
    {
        SelectedOption = SearchManager.SearchOptions.Forms;
    }

    private void SetSearchTemplates()
    {
        SelectedOption = SearchManager.SearchOptions.Templates;
    }

    /// <summary>
    /// Each change to the form results is passed through Threads.InvokeToUIThread before touching
    /// the component. RefreshDataAsync makes Virtualize call LoadFormItems again, and
    /// StateHasChanged then re-checks the empty state.
    /// </summary>
    private void Forms_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        Threads.InvokeToUIThread(async () =>
        {
            if (formListVirtualizeComponent != null)
            {
                await formListVirtualizeComponent.RefreshDataAsync();
            }
            StateHasChanged();
        });
    }

    /// <summary>
    /// Same as Forms_CollectionChanged, but for the template list and LoadTemplateItems.
    /// </summary>
    private void Templates_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        Threads.InvokeToUIThread(async () =>
        {
            if (templateListVirtualizeComponent != null)
            {
                await templateListVirtualizeComponent.RefreshDataAsync();
            }
            StateHasChanged();
        });
    }

    /// <summary>
    /// The overlay is shown only for remote searches; local searches run without it.
    /// </summary>
    private void SearchManager_OnSearchBegin(object sender, EventArgs e)
    {
        if (searchManager.IncludeRemote == true)
        {
            searchInProgress = true;
            Threads.InvokeToUIThread(StateHasChanged);
        }
    }

    /// <summary>
    /// The flag is cleared and the page re-rendered only if the begin handler set it, so local
    /// searches cause no extra render here.
    /// </summary>
    private void SearchManager_OnSearchEnd(object sender, EventArgs e)
    {
        if (searchInProgress == true)
        {
            searchInProgress = false;
            Threads.InvokeToUIThread(StateHasChanged);
        }
    }

    /// <summary>
    /// Pages the form results for Virtualize. The list is copied on each call, and the full count
    /// is returned so the scroll area matches all results.
    /// </summary>
    private ValueTask<ItemsProviderResult<FormListViewModel>> LoadFormItems(ItemsProviderRequest request)
    {
        int totalItems = searchManager.FormSearchResults.Count();
        // Example: with 10 results, StartIndex 8 and Count 5, this gives min(5, 2) = 2, so items 8
        // and 9 are returned. If StartIndex is past the end, the count is negative and Take
        // returns nothing.
        int numItems = Math.Min(request.Count, totalItems - request.StartIndex);
        return ValueTask.FromResult(new ItemsProviderResult<FormListViewModel>(
            searchManager.FormSearchResults.ToList().Skip(request.StartIndex).Take(numItems).ToList(),
            totalItems));
    }

    /// <summary>
    /// Navigation goes through Threads.InvokeToWorkerThread, and the form's Name is passed together
    /// with its Id.
    /// </summary>
    private void FormClicked(FormListViewModel form)
    {
        Threads.InvokeToWorkerThread(() =>
        {
            navigationManager.NavigateToForm(form.Id, form.Name);
        });
    }

    /// <summary>
    /// Opens a native action sheet. Only the first destructive action fills the sheet's destruction
    /// slot; every non-destructive action is listed as a button. The awaited result is the text of
    /// the button tapped.
    /// </summary>
    private async Task FormActionsClicked(FormListViewModel form)
    {
        string actionResult = await Application.Current.MainPage.DisplayActionSheet(
            JargonManager.TITLE_FORMACTIONS,
            JargonManager.BUTTON_CANCEL,
            form.AvailableFormActions.FirstOrDefault(x => x.IsDestructive == true)?.Name,
            form.AvailableFormActions.Where(x => x.IsDestructive == false).Select(x => x.Name).ToArray());
        // The tapped text is matched back to an action by Name. Text that matches no action, such
        // as the cancel label, runs nothing, and when names repeat the first action wins.
        FormActionViewModel action = form.AvailableFormActions.FirstOrDefault(x => x.Name == actionResult);
        if(action != null)
        {
            Threads.InvokeToWorkerThread(async () =>
            {
                // Each run gets a fresh ActionContext, and the action is not awaited by this
                // method.
                await action.Execute(new ActionContext());
            });
        }
    }

    /// <summary>
    /// Same paging arithmetic as LoadFormItems. Each element is converted with as, so an element
    /// that is not a TemplateListViewModel becomes null in the page.
    /// </summary>
    private ValueTask<ItemsProviderResult<TemplateListViewModel>> LoadTemplateItems(ItemsProviderRequest request)
    {
        int totalItems = searchManager.TemplateSearchResults.Count();
        int numItems = Math.Min(request.Count, totalItems - request.StartIndex);
        return ValueTask.FromResult(new ItemsProviderResult<TemplateListViewModel>(
            searchManager.TemplateSearchResults.ToList().Skip(request.StartIndex).Take(numItems).Select(x => x as TemplateListViewModel).ToList(),
            totalItems));
    }

    /// <summary>
    /// Tapping a template opens a new form built from the template's Id, through the worker-thread
    /// helper.
    /// </summary>
    private void TemplateClicked(TemplateListViewModel template)
    {
        Threads.InvokeToWorkerThread(() =>
        {
            navigationManager.NavigateToNewForm(template.Id);
        });
    }

    /// <summary>
    /// Removes exactly the handlers added in OnInitialized. Without this, the manager's collections
    /// and events would keep calling into this component after it is gone.
    /// </summary>
    public void Dispose()
    {
        searchManager.FormSearchResults.CollectionChanged -= Forms_CollectionChanged;
        searchManager.TemplateSearchResults.CollectionChanged -= Templates_CollectionChanged;

        searchManager.OnSearchBegin -= SearchManager_OnSearchBegin;
        searchManager.OnSearchEnd -= SearchManager_OnSearchEnd;
    }
}
