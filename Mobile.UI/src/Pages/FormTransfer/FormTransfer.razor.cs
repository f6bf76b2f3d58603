/*
 * Lets the user pick a user or group to transfer a form to. OnInitialized reads the form from the
 * navigation parameters and calls SetItems. SetItems fetches targets on a worker thread, filters
 * them by the two switches, sorts them by name, pairs each with an icon, and then asks the UI
 * thread to re-render. The search box and both switches trigger SetItems again. Tapping a row
 * opens a confirmation alert: yes transfers the form, no clears that row's "clicked" class.
 * SetItems replaces _listItems and _elementReferences together, and rendering reads both of them.
 */
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Mobile.UI.Shared;
using MudBlazor;
using NavigationManager = Client.Core.BusinessLayer.NavigationManager;

namespace Mobile.UI.Pages.FormTransfer;

[Route("/formtransfer")]
public class FormTransfer : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute on each rendered element so that this component's isolated
    /// CSS selectors match; it must equal the scope of the page's stylesheet.
    /// </summary>
    private const string CssScope = "b-jvatbwme2v";

    /// <summary>
    /// SVG markup passed to the search field as its start adornment icon.
    /// </summary>
    private const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";

    [Inject] private IJSRuntime JS { get; set; }
    [Inject] private FormManager formManager { get; set; }
    [Inject] private NavigationManager navigationManager { get; set; }
    
    /// <summary>
    /// Holds one slot per list row. SetItems sizes it to the row count, render captures fill it,
    /// and row click handlers read it by index.
    /// </summary>
    private ElementReference[] _elementReferences;
    private FormViewModel _form;
    /// <summary>
    /// Starts empty, so a render before the first fetch completes shows the no-results message.
    /// </summary>
    private IEnumerable<ListItem> _listItems = new List<ListItem>();
    private string _searchText = string.Empty;
    private bool _showUsers = true;
    private bool _showGroups = true;
    
    /// <summary>
    /// Setting the property refetches the list; writing _showUsers directly would not.
    /// </summary>
    private bool ShowUsers
    {
        get => _showUsers;
        set
        {
            _showUsers = value;
            SetItems();
        }
    }

    private bool ShowGroups
    {
        get => _showGroups;
        set
        {
            _showGroups = value;
            SetItems();
        }
    }

    /// <summary>
    /// The Header reads _form.Name, so OnInitialized must set _form before the first render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Header>(0);
        builder.AddComponentParameter(1, "Title", _form.Name);
        builder.CloseComponent();

        builder.OpenElement(2, "main");
        builder.AddAttribute(3, CssScope);
        builder.OpenComponent<ErrorBoundary>(4);
        // The content sits inside the ErrorBoundary, so a render exception there is caught by the
        // boundary while the Header still renders.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildContent);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "filter-wrapper");
        builder.AddAttribute(2, CssScope);

        builder.OpenComponent<MudTextField<string>>(3);
        builder.AddComponentParameter(4, "Variant", Variant.Outlined);
        builder.AddComponentParameter(5, "Margin", Margin.Dense);
        builder.AddComponentParameter(6, "Adornment", Adornment.Start);
        builder.AddComponentParameter(7, "AdornmentIcon", SearchIcon);
        // With Immediate set, ValueChanged fires on every keystroke and only stores the text.
        // SetItems runs once typing pauses for 500 ms.
        builder.AddComponentParameter(8, "Immediate", true);
        builder.AddComponentParameter(9, "DebounceInterval", 500d);
        builder.AddComponentParameter(10, "OnDebounceIntervalElapsed", EventCallback.Factory.Create<string>(this, SetItems));
        builder.AddComponentParameter(11, "Value", _searchText);
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _searchText = value; }));
        builder.CloseComponent();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "options");
        builder.AddAttribute(15, CssScope);

        builder.OpenComponent<MudSwitch<bool>>(16);
        builder.AddComponentParameter(17, "Label", JargonManager.TRANSFER_FILTERUSERS);
        builder.AddComponentParameter(18, "Color", Color.Primary);
        builder.AddComponentParameter(19, "Value", ShowUsers);
        builder.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { ShowUsers = value; }));
        builder.CloseComponent();

        builder.OpenComponent<MudSwitch<bool>>(21);
        builder.AddComponentParameter(22, "Label", JargonManager.TRANSFER_FILTERGROUPS);
        builder.AddComponentParameter(23, "Color", Color.Primary);
        builder.AddComponentParameter(24, "Value", ShowGroups);
        builder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { ShowGroups = value; }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        // With no rows, only the message is rendered and the list container is skipped.
        if (!_listItems.Any())
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "none");
            builder.AddAttribute(28, CssScope);
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, CssScope);
            builder.AddContent(31, JargonManager.TRANSFER_NORESULTS);
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "list");
        builder.AddAttribute(34, CssScope);
        // Each row's click and capture lambdas capture their own i, so they always address that
        // row's slot in _elementReferences.
        foreach (var (item, i) in _listItems.Select((listItem, index) => (listItem, index)))
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "item use-clicked");
            // Passes this row's captured element so the No branch of Select can remove its
            // "clicked" class.
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(item.Item, _elementReferences[i])));
            builder.AddAttribute(38, CssScope);
            builder.AddElementReferenceCapture(39, element => _elementReferences[i] = element);

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "icon");
            builder.AddAttribute(42, CssScope);
            builder.OpenComponent<MudIcon>(43);
            builder.AddComponentParameter(44, "Icon", item.Icon);
            builder.AddComponentParameter(45, "Size", Size.Small);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "content");
            builder.AddAttribute(48, CssScope);
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "name");
            builder.AddAttribute(51, CssScope);
            builder.AddContent(52, item.Item.Name);
            builder.CloseElement();
            // Only employee targets get the second line showing Username; other targets show just
            // the name.
            if (item.Item is EmployeeTransferTargetViewModel employee)
            {
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "email");
                builder.AddAttribute(55, CssScope);
                builder.AddContent(56, employee.Username);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Cast with as, so these parameters are expected to be FormTransferParams carrying the
        // form to transfer.
        var formParams = navigationManager.GetPageParameters(NavigationManager.Page.FormTransfer) as FormTransferParams;
        
        _form = formParams.Form;
        
        SetItems();
    }

    /// <summary>
    /// Reads _searchText, _showUsers and _showGroups when the worker runs, so each call reflects
    /// the latest filter state.
    /// </summary>
    private void SetItems()
    {
        Threads.InvokeToWorkerThread(async () =>
        {
            // Requests at most 1000 targets matching the current search text.
            var formTargets = await formManager.GetTransferTargetList(_searchText, 1000);
            // Each switch removes only its own type. With both off, only targets that are neither
            // employees nor groups remain.
            if (!_showUsers)
                formTargets = formTargets.Where(x => x is not EmployeeTransferTargetViewModel);

            if (!_showGroups)
                formTargets = formTargets.Where(x => x is not GroupTransferTargetViewModel);
            
            // _listItems keeps the query unmaterialized, so Count below and each render enumerate
            // it again and rebuild the ListItem objects.
            _listItems = formTargets
                .OrderBy(x => x.Name)
                .Select(x => new ListItem
                {
                    Item = x,
                    Icon = x is EmployeeTransferTargetViewModel
                        ? "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>"
                        : "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 11c1.66 0 2.99-1.34 2.99-3S17.66 5 16 5c-1.66 0-3 1.34-3 3s1.34 3 3 3zm-8 0c1.66 0 2.99-1.34 2.99-3S9.66 5 8 5C6.34 5 5 6.34 5 8s1.34 3 3 3zm0 2c-2.33 0-7 1.17-7 3.5V19h14v-2.5c0-2.33-4.67-3.5-7-3.5zm8 0c-.29 0-.62.02-.97.05 1.16.84 1.97 1.97 1.97 3.45V19h6v-2.5c0-2.33-4.67-3.5-7-3.5z\"/>"
                });
            
            // Sizing the array to the row count keeps every render index i within bounds.
            _elementReferences = new ElementReference[_listItems.Count()];
            
            // Called through the UI thread because this code runs on a worker thread.
            Threads.InvokeToUIThread(StateHasChanged);
        });
    }

    /// <summary>
    /// Pairs a transfer target with the SVG icon markup for its type: employees get one icon, and
    /// every other target gets the other.
    /// </summary>
    private class ListItem
    {
        public string Icon { get; set; }
        public ITransferTargetViewModel Item { get; set; }
    }
    
    /// <summary>
    /// Shows a confirmation with the target's name formatted into TRANSFER_CONFIRM. Yes runs
    /// formManager.TransferForm for _form and the target on a worker thread.
    /// </summary>
    private void Select(ITransferTargetViewModel item, ElementReference element)
    {
        EncapsulatedSingleton<Alert>.SingletonInstance.Show(null, string.Format(JargonManager.TRANSFER_CONFIRM, item.Name),
            JargonManager.BUTTON_YES, () =>
            {
                Threads.InvokeToWorkerThread(async () =>
                {
                    await formManager.TransferForm(_form, item);
                });
            },
            JargonManager.BUTTON_NO, () =>
            {
                // No calls the JS function removeClass to drop "clicked" from the tapped row.
                JS.InvokeVoidAsync("removeClass", element, "clicked");
            },
            null, true, false);
    }
}
