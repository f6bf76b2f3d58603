/*
 * A modal lets the user pick a form field's value from a data source's autocomplete options,
 * filtered by the text typed into a search box. Each change to InputValue starts RefreshItems,
 * which queries DataSourceManager on a worker thread. Back on the UI thread it stores the results
 * in Items and asks the Virtualize list to fetch them again page by page through LoadItems. A
 * response is dropped if the search text has changed since its query began. The footer buttons
 * close the modal through ModalService: a row click sends that row's text to the field's
 * calculation, Clear sends null, and Done sends the typed text when the field allows other values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DrabeRia.Common.Contracts.Shared;
using DrabeRia.Common.Contracts.Shared.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using MudBlazor;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Calculation;
using Mobile.UI.Common;
using Mobile.UI.Components;
using Mobile.UI.Components.Modal;
using Client.Core.BusinessLayer.DataSources;
using Client.Core.ServiceAccessLayer.WebServices;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;


namespace Mobile.UI.Pages.FormEditor.Editors
{
    public class DatabaseModal : ComponentBase
    {
        /// <summary>
        /// Added as a bare attribute to each element this component renders itself, so styles
        /// scoped to this component match them; child components such as MudTextField don't receive
        /// it here.
        /// </summary>
        private const string CssScope = "b-7nth1ibsxd";

        /// <summary>
        /// Assigned by the reference capture in the render tree; RefreshItems calls
        /// RefreshDataAsync on it so the list asks LoadItems again after Items is replaced.
        /// </summary>
        private Virtualize<string> virtualizeComponent;
        [Inject] private ModalService modalService { get; set; }
        [Inject] private DataSourceManager dataSourceManager { get; set; }

        /// <summary>
        /// Each successful query replaces the whole list rather than merging with it; Virtualize
        /// reads it only through LoadItems.
        /// </summary>
        private List<string> Items { get; set; } = new ();
        /// <summary>
        /// Starts true because OnInitialized starts a query at once; while true, the Loader is
        /// rendered below the table.
        /// </summary>
        bool loading = true;
        /// <summary>
        /// Holds the data source error text after a failed query, and is cleared at the start of
        /// each new one; only GetNoResultsMessage reads it.
        /// </summary>
        private string errorMessage = "";
        private string _inputValue;
        private string InputValue
        {
            get => _inputValue;
            // Every assignment starts a new query, even when the value is the same as before.
            set
            {
                _inputValue = value;
                RefreshItems();
            }
        }
        [Parameter] public ModalInstance Instance { get; set; }
        [Parameter] public FieldView FieldView { get; set; }
        [Parameter] public Action OnClose { get; set; }

        /// <summary>
        /// Sequence numbers are fixed constants per position, which Blazor's diffing relies on; a
        /// new element needs its own unused number rather than a renumbering of the existing ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Mobile.UI.Components.Modal.Modal>(0);
            builder.AddAttribute(1, "Instance", Instance);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(modal =>
            {
                modal.OpenComponent<ModalHeader>(3);
                modal.AddAttribute(4, "Instance", Instance);
                modal.AddAttribute(5, "Title", FieldView.Name);
                modal.CloseComponent();

                modal.OpenComponent<ModalContent>(6);
                modal.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(8, "div");
                    content.AddAttribute(9, "class", "database-modal");
                    content.AddAttribute(10, CssScope);

                    content.OpenElement(11, "div");
                    content.AddAttribute(12, "class", "input-wrapper");
                    content.AddAttribute(13, CssScope);
                    content.OpenComponent<MudTextField<string>>(14);
                    content.AddAttribute(15, "AutoFocus", true);
                    content.AddAttribute(16, "Immediate", true);
                    content.AddAttribute(17, "Variant", Variant.Outlined);
                    content.AddAttribute(18, "Margin", Margin.Dense);
                    // When the field accepts values outside the list, the prompt asks the user to
                    // enter a value; otherwise it asks them to search.
                    content.AddAttribute(19, "Placeholder", FieldView.FieldValueViewModel.Field.AllowOther == true
                        ? JargonManager.DROPDOWN_DATABASE_SELECTORENTER
                        : JargonManager.DROPDOWN_DATABASE_SELECTORSEARCH);
                    content.AddAttribute(20, "Value", InputValue);
                    // With Immediate set, each keystroke reaches the InputValue setter and so
                    // starts its own query.
                    content.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => InputValue = value));
                    content.CloseComponent();
                    content.CloseElement();

                    content.OpenElement(22, "div");
                    content.AddAttribute(23, "class", "list-wrapper");
                    content.AddAttribute(24, CssScope);

                    content.OpenElement(25, "div");
                    content.AddAttribute(26, "class", "error-message");
                    content.AddAttribute(27, CssScope);
                    // The text is empty unless the last query failed and the field does not allow
                    // other values.
                    content.AddContent(28, GetNoResultsMessage());
                    content.CloseElement();

                    content.OpenElement(29, "table");
                    content.AddAttribute(30, CssScope);
                    content.OpenComponent<Virtualize<string>>(31);
                    // An ItemsProvider is used instead of a fixed item list, so Virtualize asks
                    // only for the visible window and sees new Items only after RefreshDataAsync.
                    content.AddAttribute(32, "ItemsProvider", (ItemsProviderDelegate<string>)LoadItems);
                    content.AddAttribute(33, "ChildContent", (RenderFragment<string>)(item => row =>
                    {
                        row.OpenElement(34, "tr");
                        row.AddAttribute(35, "class", "item");
                        row.AddAttribute(36, CssScope);
                        // Rows are keyed by their text, so on a refresh Blazor matches rows by
                        // value rather than by position.
                        row.SetKey(item);
                        row.OpenElement(37, "td");
                        row.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ItemClicked(item)));
                        row.AddAttribute(39, CssScope);
                        row.AddContent(40, item);
                        row.CloseElement();
                        row.CloseElement();
                    }));
                    content.AddComponentReferenceCapture(41, reference => virtualizeComponent = (Virtualize<string>)reference);
                    content.CloseComponent();
                    content.CloseElement();

                    // The Loader sits inside list-wrapper after the table, so earlier results stay
                    // visible while a query runs.
                    if (loading)
                    {
                        content.OpenComponent<Loader>(42);
                        content.CloseComponent();
                    }

                    content.CloseElement();
                    content.CloseElement();
                }));
                modal.CloseComponent();

                modal.OpenComponent<ModalFooter>(43);
                modal.AddAttribute(44, "ChildContent", (RenderFragment)(footer =>
                {
                    footer.OpenComponent<MudButton>(45);
                    footer.AddAttribute(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearClicked));
                    footer.AddAttribute(47, "Color", Color.Secondary);
                    footer.AddAttribute(48, "Variant", Variant.Filled);
                    footer.AddAttribute(49, "ChildContent", (RenderFragment)(text => text.AddContent(50, JargonManager.BUTTON_CLEAR)));
                    footer.CloseComponent();

                    footer.OpenComponent<MudSpacer>(51);
                    footer.CloseComponent();

                    footer.OpenComponent<MudButton>(52);
                    footer.AddAttribute(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClicked));
                    footer.AddAttribute(54, "Color", Color.Secondary);
                    footer.AddAttribute(55, "Variant", Variant.Filled);
                    footer.AddAttribute(56, "ChildContent", (RenderFragment)(text => text.AddContent(57, JargonManager.BUTTON_CANCEL)));
                    footer.CloseComponent();

                    // Done exists only for fields that allow other values; without it, the only
                    // ways out are a row click, Clear or Cancel.
                    if (FieldView.FieldValueViewModel.Field.AllowOther == true)
                    {
                        footer.OpenComponent<MudButton>(58);
                        footer.AddAttribute(59, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DoneClicked));
                        footer.AddAttribute(60, "Color", Color.Primary);
                        footer.AddAttribute(61, "Variant", Variant.Filled);
                        footer.AddAttribute(62, "ChildContent", (RenderFragment)(text => text.AddContent(63, JargonManager.BUTTON_DONE)));
                        footer.CloseComponent();
                    }
                }));
                modal.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            // The box is seeded from the current value only when it is a StringValue; this
            // assignment already starts one query through the setter.
            InputValue = (FieldView.Value as StringValue)?.DisplayText ?? "";
            // This second query for the same text skips RefreshDataAsync and StateHasChanged,
            // because the Virtualize reference is only assigned once the first render has
            // happened.
            RefreshItems(preventStateUpdate: true);
        }


        public static void Show(FieldView fieldView)
        {
            // Only FieldView is passed as a parameter here.
            var modalService = Services.Get<ModalService>();
            modalService.Show(typeof(DatabaseModal),
                new Dictionary<string, object>()
                {
                    {"FieldView", fieldView}
                });
        }

        private void ItemClicked(string item)
        {
            // SendToCalc runs on a worker thread and is not awaited, so the modal closes without
            // waiting for the calculation.
            Threads.InvokeToWorkerThread(async () =>
            {
                await FieldView.FieldValueViewModel.SendToCalc(new CalculationFieldValue(item));    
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
            // This repeats the footer's condition; without it, Done would only close the modal.
            if (FieldView.FieldValueViewModel.Field.AllowOther == true)
            {
                Threads.InvokeToWorkerThread(async () =>
                {
                    // This commits the raw typed text, which need not match any listed option.
                    await FieldView.FieldValueViewModel.SendToCalc(new CalculationFieldValue(InputValue));    
                });
            }

            modalService.Close(Instance);
        }

        private void RefreshItems(bool preventStateUpdate = false)
        {
            loading = true;
            errorMessage = "";

            // The text is captured now and compared with InputValue later. Example: typing "ab"
            // then "abc" starts two queries. If the "ab" result comes back last, "ab" != "abc", so
            // it is ignored and loading stays true until the "abc" result arrives.
            var query = InputValue;
            Threads.InvokeToWorkerThread(async () =>
            {
                List<string> result = null;
                bool failed = false;
                try
                {
                    // This asks for at most 500 options matching the text, using the field's data
                    // source, filter, display column and calculator.
                    result = await dataSourceManager.GetAutoCompleteOptions(query,  FieldView.FieldValueViewModel.Field.DataSource, FieldView.FieldValueViewModel.Field.Filter, FieldView.FieldValueViewModel.Field.DisplayColumn, 500, FieldView.FieldValueViewModel.Calculator);
                }
                catch (DataSourceException)
                {
                    // Only DataSourceException is caught. A failure leaves Items untouched, so the
                    // previous options stay listed below the error message.
                    failed = true;
                }

                Threads.InvokeToUIThread(async () =>
                {
                    // Only the query for the current text may replace the shown results.
                    if (query != InputValue) return;
                    loading = false;
                    if (failed)
                    {
                        // If the jargon text is null, the message falls back to empty, so no error
                        // text is shown.
                        errorMessage = JargonManager.SYNC_DATASOURCENOTFOUND ?? "";
                    }
                    else
                    {
                        Items = result;
                    }

                    // The initial call stops here: the fields are updated and the first render
                    // shows them, with no explicit refresh.
                    if (preventStateUpdate) return;
                    await virtualizeComponent.RefreshDataAsync();
                    StateHasChanged();
                });
            });
        }
        
        private async ValueTask<ItemsProviderResult<string>> LoadItems(ItemsProviderRequest request)
        {
            // The method returns the slice of Items for the requested window, together with the
            // total count. Example: 30 items, StartIndex 20, Count 15 gives Math.Min(15, 10) = 10,
            // so items 20 to 29 are returned with a total of 30.
            var numItems = Items.Count;

            var numCharacters = Math.Min(request.Count, numItems - request.StartIndex);

            var items = Items.Skip(request.StartIndex).Take(numCharacters);

            return new ItemsProviderResult<string>(items, numItems);
        }
        
        private string GetNoResultsMessage()
        {
            // For fields that allow other values, no message is shown even after a failure, since
            // Done can still save the typed text.
            if (FieldView.FieldValueViewModel.Field.AllowOther == true)
            {
                return "";
            }
            else if (!String.IsNullOrEmpty(errorMessage))
            {
                return errorMessage;
            }
            else
            {
                return "";
            }
        }
    }
}
