/*
 * Shows the recent-activity page under two routes: a header, then either a strip of recent
 * templates or an onboarding empty state, then a virtualized list of recent forms, then a footer.
 * The template and form data come from injected list managers, and the page subscribes to their
 * observable collections in OnInitialized and unsubscribes in Dispose. Collection changes can
 * arrive off the UI thread, so the handlers marshal back before re-rendering. Form changes also
 * make the Virtualize component query LoadForms again, which slices the manager's recent forms to
 * the requested window. Clicks hand navigation and form actions to worker threads.
 */
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Mobile.UI.Components;
using Mobile.UI.Shared;
using MudBlazor;
using NavigationManager = Client.Core.BusinessLayer.NavigationManager;

namespace Mobile.UI.Pages.Recents
{
    [Route("/recents")]
    [Route("/forms")]
    public class RecentsList : ComponentBase, IDisposable
    {    
        #region [ Injected Properties] 
        [Inject]
        private UserTrackingManager userTrackingManager { get; set; }
        [Inject]
        private NavigationManager navigationManager { get; set; }
        #endregion

        #region [ Fields ]
        /// <summary>
        /// Captured during render of the Virtualize component; it is null until the forms list has
        /// rendered once, so FormCollectionChanged skips the reload until the forms list has been
        /// rendered.
        /// </summary>
        private Microsoft.AspNetCore.Components.Web.Virtualization.Virtualize<FormListViewModel> virtualizeComponent;

        #endregion

        #region [ Injects ]
        [Inject]
        private TemplateListManager templateListManager { get; set; }

        [Inject]
        private FormListManager formListManager { get; set; }

        [Inject]
        private FormManager formManager { get; set; }
        #endregion

        #region [ Rendering ]
        /// <summary>
        /// Lays out the header, main and footer, with the main body wrapped in an ErrorBoundary so
        /// that an exception thrown while rendering RenderContent shows in place of the body
        /// instead of failing the whole page. Sequence numbers are fixed constants, distinct for
        /// each call site, so the renderer's diff can match frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Header>(0);
            builder.AddComponentParameter(1, "Title", JargonManager.TITLE_RECENT_ACTIVITY);
            builder.CloseComponent();

            builder.OpenElement(3, "main");
            builder.AddAttribute(4, "class", "recents-list");
            builder.OpenComponent<ErrorBoundary>(6);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderContent);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<FooterNav>(113);
            builder.CloseComponent();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            // If either list is still null, the managers have not produced data yet, so only the
            // loader is drawn and nothing below it is rendered.
            if (formListManager.RecentForms == null || templateListManager.RecentTemplatesList == null)
            {
                builder.OpenComponent<Loader>(8);
                builder.CloseComponent();
                return;
            }

            // There are three outcomes: any recent templates show the strip; no templates at all
            // shows the onboarding empty state; templates that exist but none recent show neither.
            // The forms section follows in every case.
            if (templateListManager.RecentTemplatesList.Count > 0)
                RenderTemplates(builder);
            else if (templateListManager.AllTemplatesList.Count <= 0)
                RenderEmptyState(builder);

            RenderForms(builder);
        }

        private void RenderTemplates(RenderTreeBuilder builder)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "templates");

            // Iterates over a copy so the loop does not walk the live collection, which other
            // threads may change during rendering.
            foreach (var template in templateListManager.RecentTemplatesList.ToList())
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "template-item");
                // Each click callback closes over the template from its own iteration.
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TemplateClicked(template)));

                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "image-container");
                builder.OpenElement(19, "div");
                // A template whose files are missing gets the extra not-downloaded class and the
                // small icon added below.
                builder.AddAttribute(20, "class", "image-wrapper" + (template.AllFilesExist ? "" : " not-downloaded"));

                // Without a thumbnail path, a bundled placeholder image is used; otherwise the
                // image is streamed from ThumbPath.
                if (string.IsNullOrEmpty(template.ThumbPath))
                {
                    builder.AddMarkupContent(22, "<img src=\"images/thumbnail.png\">");
                }
                else
                {
                    builder.OpenComponent<StreamedImage>(23);
                    builder.AddComponentParameter(24, "ImageLocation", template.ThumbPath);
                    builder.CloseComponent();
                }

                if (!template.AllFilesExist)
                {
                    builder.OpenComponent<MudIcon>(25);
                    builder.AddComponentParameter(26, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M19,9h-4V3H9v6H5l7,7L19,9z\"/></g>");
                    builder.AddComponentParameter(27, "Size", Size.Small);
                    builder.AddComponentParameter(28, "Class", "download-icon");
                    builder.CloseComponent();
                }

                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "template-name");
                builder.AddContent(33, template.Name);
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Renders onboarding content for when no templates exist at all; its button leads to the
        /// template list through BuildTemplateClicked.
        /// </summary>
        private void RenderEmptyState(RenderTreeBuilder builder)
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "empty-state");

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "empty-state-label");
            builder.AddContent(40, JargonManager.FORMS_EMPTYSTATE_MESSAGE_RECENT);
            builder.CloseElement();

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "button-container");
            builder.OpenComponent<MudButton>(45);
            builder.AddComponentParameter(46, "Class", "build-template-button");
            builder.AddComponentParameter(47, "Variant", Variant.Filled);
            builder.AddComponentParameter(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BuildTemplateClicked));
            builder.AddAttribute(49, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(50, JargonManager.TEMPLATES_EMPTYSTATE_BUTTON1)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(51, "<img src=\"images/select-template-team-icon.svg\">");

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "empty-state-sublabel1");
            builder.AddContent(55, JargonManager.ONBOARDING_WELCOME_BUILDFORM_MESSAGE1);
            builder.CloseElement();

            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "empty-state-sublabel2");
            builder.AddContent(60, JargonManager.TEMPLATES_EMPTYSTATE_SUBLABEL);
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderForms(RenderTreeBuilder builder)
        {
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "forms");

            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "group-header");
            builder.AddContent(67, JargonManager.TITLE_FORMS);
            builder.CloseElement();

            // No recent forms is no activity; the Virtualize below is then empty.
            if (formListManager.RecentFormsCount == 0)
            {
                builder.OpenElement(68, "div");
                builder.AddAttribute(69, "class", "empty-form-container");
                builder.AddMarkupContent(71, "<div class=\"icon\"><img src=\"/images/empty-state-forms.svg\"></div>");
                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "empty-message");
                builder.AddContent(75, JargonManager.FORM_EMPTYSTATE_NOACTIVITY);
                builder.CloseElement();
                builder.CloseElement();
            }

            // The Virtualize pulls rows on demand through LoadForms instead of receiving a
            // collection, and renders each row with RenderFormItem. ItemSize 50 is its estimate of
            // one row's height in pixels, used to size spacers before rows are measured.
            builder.OpenComponent<Virtualize<FormListViewModel>>(76);
            builder.AddComponentParameter(77, "ItemsProvider", new ItemsProviderDelegate<FormListViewModel>(LoadForms));
            builder.AddComponentParameter(78, "ItemSize", 50f);
            builder.AddComponentParameter(79, "ItemContent", (RenderFragment<FormListViewModel>)(form => itemBuilder => RenderFormItem(itemBuilder, form)));
            // Stores the rendered instance so FormCollectionChanged can ask it to fetch again.
            builder.AddComponentReferenceCapture(111, component => virtualizeComponent = (Virtualize<FormListViewModel>)component);
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void RenderFormItem(RenderTreeBuilder builder, FormListViewModel form)
        {
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "item use-clicked");
            builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FormClicked(form)));
            // Keying by Id lets the renderer keep each row's element with its form when a refresh
            // shifts items within the window.
            builder.SetKey(form.Id);

            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "icon");
            // The status icon follows a precedence: a RevisionId wins over Completed, Completed
            // wins over TransferDate, and anything else counts as a draft. For example, a
            // completed form that also has a RevisionId shows the sync icon.
            if (form.RevisionId != null)
                builder.AddMarkupContent(87, "<img src=\"/images/form-status-sync.svg\">");
            else if (form.Completed)
                builder.AddMarkupContent(88, "<img src=\"/images/form-status-completed.svg\">");
            else if (form.TransferDate != null)
                builder.AddMarkupContent(89, "<img src=\"/images/form-status-transfer.svg\">");
            else
                builder.AddMarkupContent(90, "<img src=\"/images/form-status-draft.svg\">");
            builder.CloseElement();

            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "content");
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "name");
            builder.AddContent(98, form.Name);
            builder.CloseElement();
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "status");
            builder.AddContent(103, form.Status);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "action");
            builder.OpenComponent<MudIconButton>(108);
            builder.AddComponentParameter(109, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 8c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"/>");
            builder.AddComponentParameter(110, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FormActionsClicked(form)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
        #endregion

        #region [ Events ]
        /// <summary>
        /// The handlers are attached before the refresh starts, so any change the refresh makes to
        /// either collection reaches this page. The refresh itself runs on a worker thread.
        /// </summary>
        protected override void OnInitialized()
        {
            templateListManager.RecentTemplatesList.CollectionChanged += this.TemplateCollectionChanged;
            formListManager.RecentForms.CollectionChanged += this.FormCollectionChanged;
            Threads.InvokeToWorkerThread(() => formListManager.RefreshFormList());
        }
        #endregion

        #region [ Methods ]

        /// <summary>
        /// A re-render is enough here because the template strip reads RecentTemplatesList
        /// directly; StateHasChanged must run on the UI thread, hence the marshal.
        /// </summary>
        private void TemplateCollectionChanged(object? sender, EventArgs e)
        {
            Threads.InvokeToUIThread(() => { StateHasChanged(); });
        }

        private void FormCollectionChanged(object? sender, EventArgs e)
        {
         
            // RefreshDataAsync makes the Virtualize call LoadForms again for its current window.
            // StateHasChanged afterwards redraws the rest of the page, such as the no-activity
            // message tied to RecentFormsCount.
            Threads.InvokeToUIThread(async () =>
            {
                if (virtualizeComponent != null)
                    await virtualizeComponent.RefreshDataAsync();
                StateHasChanged();
            });
        }

        /// <summary>
        /// Answers one window request from the Virtualize. The count is clamped to what remains
        /// after StartIndex, and the total lets the Virtualize size its scroll area. For example,
        /// with 120 forms, StartIndex 100 and Count 30, numItems is 20 and forms 100 to 119 are
        /// returned. If StartIndex lies beyond the total, numItems goes negative and Take returns
        /// no items.
        /// </summary>
        private async ValueTask<Microsoft.AspNetCore.Components.Web.Virtualization.ItemsProviderResult<FormListViewModel>> LoadForms(Microsoft.AspNetCore.Components.Web.Virtualization.ItemsProviderRequest request)
        {
            var totalCount = formListManager.RecentFormsCount;

            var numItems = Math.Min(request.Count, totalCount - request.StartIndex);

            var items = formListManager.RecentForms.ToList().Skip(request.StartIndex).Take(numItems).ToList();

            return new Microsoft.AspNetCore.Components.Web.Virtualization.ItemsProviderResult<FormListViewModel>(items, totalCount);
        }

        /// <summary>
        /// Navigation to a new form built from this template runs on a worker thread.
        /// </summary>
        private void TemplateClicked(TemplateListViewModel template)
        {
            Threads.InvokeToWorkerThread(() => navigationManager.NavigateToNewForm(template.Id));
        }

        private void FormClicked(FormListViewModel form)
        {
            Threads.InvokeToWorkerThread(() => navigationManager.NavigateToForm(form.Id, form.Name, false));
        }

        /// <summary>
        /// Shows a native action sheet with only the first destructive action, if there is one, as
        /// the destruction button and every non-destructive action as a regular button. The chosen
        /// label is mapped back to an action by name, with the first match winning; when no action
        /// has the returned label, nothing runs. A matched action executes on a worker thread with
        /// a fresh ActionContext.
        /// </summary>
        private async Task FormActionsClicked(FormListViewModel form)
        {
            var deleteFormAction = form.AvailableFormActions.FirstOrDefault(x => x.IsDestructive);
            var response = await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayActionSheet(JargonManager.TITLE_FORMACTIONS, JargonManager.BUTTON_CANCEL, deleteFormAction?.Name, form.AvailableFormActions.Where(x => !x.IsDestructive).Select(x => x.Name).ToArray());
            
            var action = form.AvailableFormActions.FirstOrDefault(x => x.Name == response);
            if(action!= null)
                Threads.InvokeToWorkerThread(async () => await action.Execute(new ActionContext()));
        }
        /// <summary>
        /// Records the empty-state click for tracking before moving to the template list page.
        /// </summary>
        private void BuildTemplateClicked()
        {
            userTrackingManager.TrackEvent(UserTrackingEvent.MobileTourEmptyStateClicked, null);
            navigationManager.GoToPage(NavigationManager.Page.TemplateList);
        }

        #endregion

        #region [ Destructor ]
        /// <summary>
        /// Detaches both handlers. While they stay attached, the collections' events hold
        /// references to this component and would keep calling it after it leaves the page.
        /// </summary>
        public void Dispose()
        {
            templateListManager.RecentTemplatesList.CollectionChanged -= this.TemplateCollectionChanged;
            formListManager.RecentForms.CollectionChanged -= this.FormCollectionChanged;
        }
        #endregion
    }   
}
