/*
 * Renders a form-editing page that asks the injected FormManager to load a new or existing form on
 * a worker thread, then waits for its OnFormLoaded event and shows only a loader until then. When
 * the loaded form matches the id or template id taken from the navigation parameters, the page
 * keeps it and subscribes to its action and missing-field collections, re-rendering through
 * Threads.InvokeToUIThread when they change. The footer switches between form and list views,
 * opens an action sheet, and completes or reopens the form, hiding those two buttons while the
 * action runs. Dispose detaches the handlers and unloads the form.
 */
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.BusinessLayer.Helpers;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using static Client.Core.BusinessLayer.FormManager;

namespace Mobile.UI.Pages.FormEditor
{
    [Route("/formeditor/{random}")]
    public class FormEditor : ComponentBase, IDisposable
    {
        private const string ScopeAttribute = "b-oesp31z2n0";

        /// <summary>
        /// SVG path markup passed as the Icon of the actions button.
        /// </summary>
        private const string ActionsIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 10c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm12 0c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm-6 0c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"/>";

        /// <summary>
        /// True from a Complete or Reopen click until that action finishes, or until the form's
        /// available actions change. While it is true, neither the Complete nor the Reopen button
        /// renders.
        /// </summary>
        private bool hideCompletedAndReopenButton;
        /// <summary>
        /// Passed to MissingRequiredFieldsButton. Set by Complete, and cleared by Reopen and by
        /// each new Random value.
        /// </summary>
        private bool hasClickedComplete = false;

        /// <summary>
        /// Null until OnFormLoaded accepts the manager's current form. BuildRenderTree shows the
        /// Loader while it is null, and the main and footer builders assume it is set.
        /// </summary>
        private Client.Core.BusinessLayer.FormLayer.ViewModels.FormView form;
        /// <summary>
        /// Only one of templateId and formId is set for each load. OnFormLoaded compares the
        /// manager's current form with whichever one is non-empty and ignores load events for any
        /// other form.
        /// </summary>
        private string templateId;
        private string formId;
        /// <summary>
        /// The last Random value a load was started for. It is null before the first
        /// OnParametersSet, which is how that call knows to subscribe to OnFormLoaded exactly once.
        /// </summary>
        private string random;

        [Parameter]
        public string Random { get; set; }

        [Inject]
        private FormManager formManager { get; set; }

        [Inject]
        private Client.Core.BusinessLayer.NavigationManager navigationManager { get; set; }

        /// <summary>
        /// The header always renders, with a null title while loading. Main and footer each sit
        /// inside their own ErrorBoundary, so an exception in one does not tear down the other. The
        /// sequence numbers are fixed constants and must stay unique per position for Blazor's
        /// diffing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Mobile.UI.Shared.Header>(0);
            builder.AddComponentParameter(1, "Title", form?.Name);
            builder.CloseComponent();

            if (form != null)
            {
                builder.OpenElement(2, "main");
                builder.AddAttribute(3, ScopeAttribute);
                builder.OpenComponent<ErrorBoundary>(4);
                builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildMainContent);
                builder.CloseComponent();
                builder.CloseElement();

                builder.AddMarkupContent(10, "\r\n    ");

                builder.OpenElement(11, "footer");
                builder.AddAttribute(12, ScopeAttribute);
                builder.OpenComponent<ErrorBoundary>(13);
                builder.AddAttribute(14, "ChildContent", (RenderFragment)BuildFooterContent);
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            builder.OpenComponent<Mobile.UI.Components.Loader>(64);
            builder.CloseComponent();
        }

        private void BuildMainContent(RenderTreeBuilder builder)
        {
            // With the form view selected but no downloaded template, neither branch matches and
            // main stays empty. OnFormLoaded shows an error for that case.
            if (form.CurrentView == FormViewType.FormView && form.TemplateDownloaded)
            {
                builder.OpenComponent<Mobile.UI.Pages.FormEditor.FormView.FormView>(6);
                builder.AddComponentParameter(7, "DocumentView", form.DocumentView);
                builder.CloseComponent();
            }
            else if (form.CurrentView == FormViewType.ListView)
            {
                builder.OpenComponent<Mobile.UI.Pages.FormEditor.ListView.ListView>(8);
                builder.AddComponentParameter(9, "DataLayoutView", form.DataLayoutView);
                builder.CloseComponent();
            }
        }

        private void BuildFooterContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "left");
            builder.AddAttribute(17, ScopeAttribute);

            // The view-switch buttons appear only for forms with more than one view. Each button's
            // image uses the "_selected" variant when its view is the current one.
            if (form.HasMultipleViews)
            {
                builder.OpenComponent<MudBlazor.MudIconButton>(18);
                builder.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SwitchToFormView));
                builder.AddAttribute(20, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(21, "img");
                    content.AddAttribute(22, "src", form.CurrentView == FormViewType.FormView ? "images/formEditor_formview_selected.svg" : "images/formEditor_formview.svg");
                    content.AddAttribute(23, ScopeAttribute);
                    content.CloseElement();
                }));
                builder.CloseComponent();

                builder.AddMarkupContent(24, "\r\n                ");

                builder.OpenComponent<MudBlazor.MudIconButton>(25);
                builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SwitchToListView));
                builder.AddAttribute(27, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(28, "img");
                    content.AddAttribute(29, "src", form.CurrentView == FormViewType.ListView ? "images/formEditor_listview_selected.svg" : "images/formEditor_listview.svg");
                    content.AddAttribute(30, ScopeAttribute);
                    content.CloseElement();
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();

            builder.AddMarkupContent(31, "\r\n        ");

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "middle");
            builder.AddAttribute(34, ScopeAttribute);
            builder.OpenElement(35, "button");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ActionsClicked));
            builder.AddAttribute(37, "class", "actions-button");
            builder.AddAttribute(38, ScopeAttribute);
            builder.OpenComponent<MudBlazor.MudIcon>(39);
            builder.AddComponentParameter(40, "Icon", ActionsIcon);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(41, "\r\n        ");

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "right");
            builder.AddAttribute(44, ScopeAttribute);

            // Receives the view switchers as plain Actions, so it can change the view itself.
            builder.OpenComponent<MissingRequiredFieldsButton>(45);
            builder.AddComponentParameter(46, "Form", form);
            builder.AddComponentParameter(47, "HasClickedComplete", hasClickedComplete);
            builder.AddComponentParameter(48, "SwitchToFormView", new Action(SwitchToFormView));
            builder.AddComponentParameter(49, "SwitchToListView", new Action(SwitchToListView));
            builder.CloseComponent();

            // Complete takes precedence over Reopen when both are allowed, and neither shows while
            // a Complete or Reopen action is running.
            if (!hideCompletedAndReopenButton && AvailableActionHelper.CanCompleteForm(form.GetSourceForm()))
            {
                builder.OpenComponent<MudBlazor.MudButton>(50);
                builder.AddComponentParameter(51, "Size", MudBlazor.Size.Small);
                builder.AddComponentParameter(52, "Color", MudBlazor.Color.Primary);
                builder.AddComponentParameter(53, "Variant", MudBlazor.Variant.Filled);
                builder.AddComponentParameter(54, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CompleteClicked));
                builder.AddAttribute(55, "ChildContent", (RenderFragment)(content => content.AddContent(56, JargonManager.BUTTON_COMPLETE)));
                builder.CloseComponent();
            }
            else if (!hideCompletedAndReopenButton && AvailableActionHelper.CanReopenForm(form.GetSourceForm()))
            {
                builder.OpenComponent<MudBlazor.MudButton>(57);
                builder.AddComponentParameter(58, "Size", MudBlazor.Size.Small);
                builder.AddComponentParameter(59, "Color", MudBlazor.Color.Primary);
                builder.AddComponentParameter(60, "Variant", MudBlazor.Variant.Filled);
                builder.AddComponentParameter(61, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ReopenClicked));
                builder.AddAttribute(62, "ChildContent", (RenderFragment)(content => content.AddContent(63, JargonManager.BUTTON_REOPEN)));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Blazor calls this on every parameter set, but only a changed Random starts a load. For
        /// example, going from /formeditor/a to /formeditor/b gives "b" != "a", so all state is
        /// cleared, form becomes null (the Loader shows), and a new load starts. Its result arrives
        /// later through OnFormLoaded.
        /// </summary>
        protected override void OnParametersSet()
        {

            if (random == null)
            {
                formManager.OnFormLoaded += OnFormLoaded;
            }

            if (Random != random)
            {
                hasClickedComplete = false;
                hideCompletedAndReopenButton = false;
                form = null;
                formId = null;
                templateId = null;

                var parameters = navigationManager.GetPageParameters(Client.Core.BusinessLayer.NavigationManager.Page.FormEditor) as FormEditorParams;

                // The page parameters decide the load: a new form is loaded from a template id,
                // otherwise an existing form from its id, and the initial values are passed either
                // way.
                if (parameters.IsNewForm)
                {
                    templateId = parameters.TemplateId;
                    Threads.InvokeToWorkerThread(async () => await formManager.LoadNewForm(parameters.TemplateId, parameters.InitialValues));
                }
                else
                {
                    formId = parameters.FormId;
                    Threads.InvokeToWorkerThread(async () => await formManager.LoadExistingForm(parameters.FormId, parameters.InitialValues));
                }

                // Recorded only after the load has been started, so a later call with the same
                // Random does not start it again.
                random = Random;
            }
        }

        /// <summary>
        /// Called after each load the manager finishes. It may report a form other than the one
        /// this page asked for, which the id and template checks filter out.
        /// </summary>
        private void OnFormLoaded()
        {
            // A null current form means the load failed. The page unsubscribes, shows the load
            // exception's message (or the generic download error), and goes back when OK is
            // pressed.
            if (formManager.CurrentForm == null)
            {
                formManager.OnFormLoaded -= OnFormLoaded;

                Alert.SingletonInstance.Show("", formManager.LoadException?.Message ?? JargonManager.FORM_DOWNLOADERROR, JargonManager.BUTTON_OK, () =>
                {
                    navigationManager.GoToPreviousScreen(false);
                });

                return;
            }

            if (!string.IsNullOrEmpty(formId))
            {
                if (formId != formManager.CurrentForm.Id.ToString()) return;
            }
            else
            {
                if (templateId != formManager.CurrentForm.TemplateId.ToString()) return;
            }

            form = formManager.CurrentForm;

            // These subscriptions are removed in Dispose. OnFormLoaded adds them again each time
            // it accepts a form.
            form.AvailableFormActions.CollectionChanged += AvailableFormActions_CollectionChanged;
            form.MissingRequiredFields.CollectionChanged += MissingRequiredFields_CollectionChanged;

            // The form opened in form view but its template is missing. After the alert, the page
            // falls back to list view if the form has one, otherwise it leaves the page. The
            // re-render below still runs either way.
            if (form.CurrentView == FormViewType.FormView && !form.TemplateDownloaded)
            {
                Alert.SingletonInstance.Show("", JargonManager.FORM_DOWNLOADERROR, JargonManager.BUTTON_OK, () =>
                {
                    if (form.HasMultipleViews)
                        Threads.InvokeToUIThread(() => SwitchToListView());
                    else
                        navigationManager.GoToPreviousScreen(false);
                });
            }

            Threads.InvokeToUIThread(() => StateHasChanged());
        }

        /// <summary>
        /// Any change to the available actions re-shows Complete or Reopen, as far as the new
        /// actions allow them.
        /// </summary>
        private void AvailableFormActions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            hideCompletedAndReopenButton = false;
            Threads.InvokeToUIThread(() => StateHasChanged());
        }

        private void MissingRequiredFields_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Threads.InvokeToUIThread(() => StateHasChanged());
        }

        /// <summary>
        /// The first destructive action becomes the sheet's destructive button, and the rest are
        /// listed by name. The chosen text is matched back by name, so Cancel or dismissing the
        /// sheet finds no action and does nothing. If two actions share a name, the first one wins.
        /// </summary>
        private async Task ActionsClicked()
        {
            var result = await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayActionSheet(
                        JargonManager.TITLE_FORMACTIONS,
                        JargonManager.BUTTON_CANCEL,
                        form.AvailableFormActions.FirstOrDefault(x => x.IsDestructive)?.Name,
                        form.AvailableFormActions.Where(x => !x.IsDestructive).Select(x => x.Name).ToArray());

            var action = form.AvailableFormActions.FirstOrDefault(x => x.Name == result);

            if (action != null)
                Threads.InvokeToWorkerThread(async () => await action.Execute(new ActionContext()));
        }

        /// <summary>
        /// Stores the choice on the form and also passes it to the manager as the preferred view
        /// type.
        /// </summary>
        private void SetCurrentView(FormViewType viewType)
        {
            form.CurrentView = viewType;
            formManager.SetPreferredFormViewType(viewType);
        }

        private void SwitchToFormView()
        {
            // Form view cannot be shown without a downloaded template, so the page shows the
            // download error and keeps the current view.
            if (!form.TemplateDownloaded)
                Alert.SingletonInstance.Show("", JargonManager.FORM_DOWNLOADERROR, JargonManager.BUTTON_OK);
            else
            {
                SetCurrentView(FormViewType.FormView);
                StateHasChanged();
            }
        }

        private void SwitchToListView()
        {
            SetCurrentView(FormViewType.ListView);
            StateHasChanged();
        }

        /// <summary>
        /// Both buttons are hidden at once, so a second click cannot start another Complete. The
        /// action is built from the source form rather than taken from AvailableFormActions. Once
        /// it finishes on the worker thread, the buttons are re-shown and the page re-renders.
        /// </summary>
        private void CompleteClicked()
        {
            hasClickedComplete = true;
            hideCompletedAndReopenButton = true;
            var action = new FormActionViewModel(form.GetSourceForm(), FormActionViewModel.FormActionTypes.Complete);
            Threads.InvokeToWorkerThread(async () => 
            {
                await action.Execute(new ActionContext());

                hideCompletedAndReopenButton = false;
                Threads.InvokeToUIThread(() => StateHasChanged());
            });
        }

        /// <summary>
        /// Works like CompleteClicked, but also clears hasClickedComplete so the missing-fields
        /// button drops its completed state.
        /// </summary>
        private void ReopenClicked()
        {
            hasClickedComplete = false;
            hideCompletedAndReopenButton = true;
            var action = new FormActionViewModel(form.GetSourceForm(), FormActionViewModel.FormActionTypes.Reopen);
            Threads.InvokeToWorkerThread(async () =>
            {
                await action.Execute(new ActionContext());
                hideCompletedAndReopenButton = false;
                Threads.InvokeToUIThread(() => StateHasChanged());
            });
        }
        
        public void Dispose()
        {
            // The form is null if it never loaded, so the handlers are only detached when there is
            // a form.
            if (form?.AvailableFormActions != null)
            {
                form.AvailableFormActions.CollectionChanged -= AvailableFormActions_CollectionChanged;
                form.MissingRequiredFields.CollectionChanged -= MissingRequiredFields_CollectionChanged;
            }

            // Called even when no form was accepted, so any load the manager holds is released.
            formManager.UnloadForm();
            formManager.OnFormLoaded -= OnFormLoaded;
        }
    }
}
