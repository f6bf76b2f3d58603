/*
 * Shows a form field's choices in a modal, with a search box above a virtualized list and footer
 * buttons below. Typing, or changing the placeholder, asks the Virtualize component to refresh,
 * which calls LoadItems again to filter and page the field's Items. Picking an item, Clear, or
 * Done queues a SendToCalc on a worker thread and closes the modal at once, without waiting for
 * the send to finish. Show opens the modal through ModalService and passes only the FieldView.
 */
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.BusinessLayer.DataSources;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using DrabeRia.Common.Contracts.Shared.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using MudBlazor;
using Mobile.UI.Common;
using Mobile.UI.Components.Modal;

namespace Mobile.UI.Pages.FormEditor.Editors;
public class DropDownModal : ComponentBase
{
	[Parameter]
	public ModalInstance Instance { get; set; } = null!;

	[Parameter]
	public FieldView FieldView { get; set; } = null!;

	[Parameter]
	public Action OnClose { get; set; } = null!;

	[Inject]
	private ModalService modalService { get; set; } = null!;

	[Inject]
	private DataSourceManager dataSourceManager { get; set; } = null!;


	/// <summary>
	/// Captured when the Virtualize component renders and null before that, so the setters below
	/// skip the refresh until the list exists.
	/// </summary>
	private Virtualize<ItemDef>? virtualizeComponent;

	private string? _inputValue;
	/// <summary>
	/// Setting the search text refreshes the list, so LoadItems runs again with the new filter.
	/// </summary>
	private string? InputValue
	{
		get => _inputValue;
		set
		{
			_inputValue = value;
			virtualizeComponent?.RefreshDataAsync();
		}
	}

	private string? _placeholder;
	/// <summary>
	/// Holds the field's current display text, set in OnInitialized before the list is rendered, so
	/// the refresh in this setter does nothing at that point.
	/// </summary>
	private string? Placeholder
	{
		get => _placeholder;
		set
		{
			_placeholder = value;
			virtualizeComponent?.RefreshDataAsync();
		}
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<Modal>(0);
		builder.AddComponentParameter(1, "Instance", Instance);
		builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(modal =>
		{
			modal.OpenComponent<ModalHeader>(0);
			modal.AddComponentParameter(1, "Instance", Instance);
			modal.AddComponentParameter(2, "Title", FieldView.Name);
			modal.CloseComponent();

			modal.OpenComponent<ModalContent>(3);
			modal.AddComponentParameter(4, "ChildContent", (RenderFragment)BuildContent);
			modal.CloseComponent();

			modal.OpenComponent<ModalFooter>(5);
			modal.AddComponentParameter(6, "ChildContent", (RenderFragment)BuildFooter);
			modal.CloseComponent();
		}));
		builder.CloseComponent();
	}

	private void BuildContent(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "dropdown-modal");

		builder.OpenElement(2, "div");
		builder.AddAttribute(3, "class", "input-wrapper");
		builder.OpenComponent<MudTextField<string>>(4);
		builder.AddComponentParameter(5, "AutoFocus", true);
		builder.AddComponentParameter(6, "Immediate", true);
		builder.AddComponentParameter(7, "Variant", Variant.Outlined);
		builder.AddComponentParameter(8, "Margin", Margin.Dense);
		// A non-empty current value is shown as the hint; otherwise the prompt depends on
		// AllowOther: enter text when free entry is allowed, search when it is not.
		builder.AddComponentParameter(9, "Placeholder", !string.IsNullOrEmpty(Placeholder)
			? Placeholder
			: FieldView.FieldValueViewModel.Field.AllowOther == true
				? JargonManager.DROPDOWN_DATABASE_SELECTORENTER
				: JargonManager.DROPDOWN_DATABASE_SELECTORSEARCH);
		builder.AddComponentParameter(10, "Value", InputValue);
		// With Immediate set, each keystroke raises ValueChanged, so the list is filtered while
		// the user types.
		builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
		{
			InputValue = value;
		}));
		builder.CloseComponent();
		builder.CloseElement();

		builder.OpenElement(12, "div");
		builder.AddAttribute(13, "class", "list-wrapper");
		builder.OpenElement(14, "table");
		builder.OpenComponent<Virtualize<ItemDef>>(15);
		builder.AddComponentParameter(16, "ItemsProvider", (ItemsProviderDelegate<ItemDef>)LoadItems);
		builder.AddComponentParameter(17, "ChildContent", (RenderFragment<ItemDef>)(item => row =>
		{
			row.OpenElement(0, "tr");
			row.AddAttribute(1, "class", "item");
			// Keying rows by Id keeps each row tied to its item when filtering changes which items
			// are at which positions.
			row.SetKey(item.Id);
			row.OpenElement(2, "td");
			row.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ItemClicked(item)));
			row.AddContent(4, item.DisplayName);
			row.CloseElement();
			row.CloseElement();
		}));
		builder.AddComponentReferenceCapture(18, component => virtualizeComponent = (Virtualize<ItemDef>)component);
		builder.CloseComponent();
		builder.CloseElement();
		builder.CloseElement();

		builder.CloseElement();
	}

	private void BuildFooter(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudButton>(0);
		builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearClicked));
		builder.AddComponentParameter(2, "Color", Color.Secondary);
		builder.AddComponentParameter(3, "Variant", Variant.Filled);
		builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, JargonManager.BUTTON_CLEAR)));
		builder.CloseComponent();

		builder.OpenComponent<MudSpacer>(5);
		builder.CloseComponent();

		builder.OpenComponent<MudButton>(6);
		builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClicked));
		builder.AddComponentParameter(8, "Color", Color.Secondary);
		builder.AddComponentParameter(9, "Variant", Variant.Filled);
		builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(text => text.AddContent(0, JargonManager.BUTTON_CANCEL)));
		builder.CloseComponent();

		// Done is offered only when free-text entry is allowed, because it submits the typed text
		// rather than a list item.
		if (FieldView.FieldValueViewModel.Field.AllowOther == true)
		{
			builder.OpenComponent<MudButton>(11);
			builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DoneClicked));
			builder.AddComponentParameter(13, "Color", Color.Primary);
			builder.AddComponentParameter(14, "Variant", Variant.Filled);
			builder.AddComponentParameter(15, "ChildContent", (RenderFragment)(text => text.AddContent(0, JargonManager.BUTTON_DONE)));
			builder.CloseComponent();
		}
	}

	protected override void OnInitialized()
	{
		// A value that is null or not a StringValue gives an empty placeholder.
		Placeholder = (FieldView.Value as StringValue)?.DisplayText ?? "";
	}

	/// <summary>
	/// Resolves ModalService from the static Services locator, because a static method has no
	/// injected members.
	/// </summary>
	public static void Show(FieldView fieldView)
	{
		var modalService = Services.Get<ModalService>();

		modalService.Show(typeof(DropDownModal), new Dictionary<string, object?>
		{
			{ nameof(FieldView), fieldView },
		});
	}

	private void ItemClicked(ItemDef item)
	{
		// The send runs on a worker thread, and the modal closes right after queuing it.
		Threads.InvokeToWorkerThread(async () =>
		{
			await FieldView.FieldValueViewModel.SendToCalc(new CalculationFieldValue(item.Value));
		});

		modalService.Close(Instance);
	}

	private void ClearClicked()
	{
		Threads.InvokeToWorkerThread(async () =>
		{
			// Sending null clears the field's value.
			await FieldView.FieldValueViewModel.SendToCalc(null);
		});

		modalService.Close(Instance);
	}

	private void CancelClicked()
	{
		modalService.Close(Instance);
	}

	private void DoneClicked()
	{
		// Repeats the button's visibility check, so nothing is sent unless free entry is allowed.
		if(FieldView.FieldValueViewModel.Field.AllowOther == true)
		{
			Threads.InvokeToWorkerThread(async () =>
			{
				// Only a null InputValue falls back to the placeholder, so Done without typing
				// resubmits the current text; an empty string is sent as it is.
				await FieldView.FieldValueViewModel.SendToCalc(new CalculationFieldValue(InputValue ?? Placeholder));
			});
		}

		modalService.Close(Instance);
	}

	private async ValueTask<ItemsProviderResult<ItemDef>> LoadItems(ItemsProviderRequest request)
	{
		// The match is a case-sensitive substring test on DisplayName or Value, and an empty
		// search keeps every item. Null Items gives an empty list. The whole list is filtered
		// again for every page request.
		var items = this.FieldView.FieldValueViewModel.Field.Items?
			.Where(x =>
			{
				if (string.IsNullOrEmpty(InputValue))
					return true;
				if (x.DisplayName?.Contains(InputValue) == true)
					return true;
				if (x.Value?.Contains(InputValue) == true)
					return true;
				return false;
			})
			.ToList() ?? new();

		var totalCount = items.Count;
		// Example: with 25 matches, StartIndex 20 and Count 10 give min(10, 5) = 5, so items 20–24
		// are returned. A StartIndex past the end makes count negative, and Take then yields
		// nothing.
		var count = Math.Min(request.Count, totalCount - request.StartIndex);
		var itemsToFetch = items.Skip(request.StartIndex).Take(count);

		// The total is the filtered count, so the scroll height shrinks to fit the matches.
		return new ItemsProviderResult<ItemDef>(itemsToFetch, totalCount);
	}
}
