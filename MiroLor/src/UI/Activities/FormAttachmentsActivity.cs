/*
 * Shows the attachments of one form in a list and lets the user sort them, open one or add a new
 * one. SetupView takes the form id from the navigation parameters into a placeholder view model.
 * Each resume subscribes to the file service's list event and requests the list on a worker
 * thread. SetViewModel then swaps in the received model and rebuilds the list. Sorting, clicks and
 * adding all act on the current view model, and the handlers added on resume are removed on pause.
 */
using System;
using System.Linq;
using Android.App;
using Android.OS;

using Android.Views;
using Android.Content;
using Android.Content.PM;
using Android.Widget;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Files;
using MiroLor.Core.ServiceAccessLayer.Attachments;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer.Files.FileManagementModels;
using MiroLor.Common;
using MiroLor.UI.Adapters;
using Client.Core;


namespace MiroLor.UI.Activities
{
    [Activity(Theme = "@style/DrabeRiaMaterial",
              ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class FormAttachmentsActivity : BaseActivity
    {
        /// <summary>
        /// Holds the form id from the start and, once the service replies, the received
        /// attachments. List positions index into its Attachments.
        /// </summary>
        FileAttachmentsListViewModel _viewModel;

        ListView attachmentsList;

        LinearLayout _emptylist;


        // onCreate
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.FormAttachments);
            SetupToolbar(JargonManager.FORM_ATTACHMENTS_TITLE, Resource.Menu.FormAttachments, false);
        }


        /// <summary>
        /// Uses the form id that SetupView stored in _viewModel. Subscribing here and unsubscribing
        /// in ActivityOnPause keeps one handler per resume, so each reply is handled once.
        /// </summary>
        protected override void ActivityOnResume()
        {
            attachmentsList.ItemClick += Item_Click;

            Services.Get<FileManagementService>().OnAttachedFilesListReceived += SetViewModel;

            // The request runs off the UI thread, and its result comes back through
            // OnAttachedFilesListReceived, which is subscribed just above.
            Threads.InvokeToWorkerThread(()=>{
                Services.Get<FileManagementService>().GetFileAttachmentsListViewModel (_viewModel.FormId);
            });
        }

        // Setup view pre binding
        protected override void SetupView()
        {
            // The placeholder model carries only the form id until the list received from the
            // service replaces it.
            FormAttachmentsParams Params = Services.Get<NavigationManager>().GetPageParameters(NavigationManager.Page.FormAttachments) as FormAttachmentsParams;

            _viewModel = new FileAttachmentsListViewModel();
            _viewModel.FormId = Params.FormId;

            attachmentsList = FindViewById<ListView>(Resource.Id.attachmentsList);


            FindViewById<TextView>(Resource.Id.inboxemptytext).Text = JargonManager.FORM_ATTACHMENTS_EMPTYLIST;

            _emptylist = FindViewById<LinearLayout>(Resource.Id.inboxempty);

            _emptylist.Visibility = ViewStates.Gone;
        }


        protected override void ActivityOnPause()
        {
            attachmentsList.ItemClick -= Item_Click;

            Services.Get<FileManagementService>().OnAttachedFilesListReceived -= SetViewModel;

        }

        /// <summary>
        /// Resumes an add that was waiting on the permission request started from the menu. This
        /// happens only when the request code matches and AcceptedPermissions reports the results
        /// as accepted; any other result does nothing.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode == AndroidPermissions.Request_FileManagement_Add &&
               (AndroidPermissions.AcceptedPermissions(this, AndroidPermissions.FileManagement_Add_Group, grantResults, AndroidPermissions.Location_Group)))
            {
                AddNewAttachment();

            }
        }

        void AddNewAttachment()
        {
            Threads.InvokeToWorkerThread(() =>
                Services.Get<FileManagementService>().AddNewAttachment(_viewModel.FormId));
        }

        /// <summary>
        /// The add goes ahead at once only when HasPermissions reports the permissions granted;
        /// otherwise it depends on OnRequestPermissionsResult. Each sort replaces Attachments with
        /// a new ordered list and rebuilds the adapter, so later clicks index into the sorted
        /// order.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.FormAttachments_AddButton:

                    if (AndroidPermissions.HasPermissions(this, AndroidPermissions.FileManagement_Add_Group, AndroidPermissions.Request_FileManagement_Add))
                    {
                        AddNewAttachment();
                    }

                    break;

                case Resource.Id.FormAttachments_SortNewest:

                    _viewModel.Attachments = _viewModel.Attachments.OrderByDescending(x => x.CreatedDate).ToList();
                    UpdateAttachmentsListUI();

                    break;

                case Resource.Id.FormAttachments_SortOldest:

                    _viewModel.Attachments = _viewModel.Attachments.OrderBy(x => x.CreatedDate).ToList();
                    UpdateAttachmentsListUI();

                    break;

                case Resource.Id.FormAttachments_SortZA:

                    _viewModel.Attachments = _viewModel.Attachments.OrderByDescending(x => x.Name).ToList();
                    UpdateAttachmentsListUI();

                    break;

                case Resource.Id.FormAttachments_SortAZ:

                    _viewModel.Attachments = _viewModel.Attachments.OrderBy(x => x.Name).ToList();
                    UpdateAttachmentsListUI();

                    break;

            }
            // Every item, handled or not, is also passed to the base implementation, and its
            // result is returned.
            return base.OnOptionsItemSelected(item);


        }




        void Item_Click(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The item is read on the UI thread before navigation is queued to a worker, so the
            // position matches the list as shown.
            FileModel item = _viewModel.Attachments[e.Position];
            Threads.InvokeToWorkerThread(()=> {
                Services.Get<NavigationManager>().NavigateToFormAttachmentsInfo(_viewModel.FormId, item.Id.ToString(),false);
            });
        }

        void SetViewModel(FileAttachmentsListViewModel model)
        {
            // The reply comes from a request made on a worker thread, so the model swap and the
            // view updates are marshalled to the UI thread. The whole model is replaced, including
            // FormId, and the add button shows only when IsEditable is true.
            Threads.InvokeToUIThread(() =>
            {
                _viewModel = model;

                MenuToolbar.Menu.FindItem(Resource.Id.FormAttachments_AddButton).SetVisible(_viewModel.IsEditable);

                UpdateAttachmentsListUI();
            });

        }

        void UpdateAttachmentsListUI()
        {

            try
            {
                if (_viewModel.Attachments.Count > 0)
                {
                    _emptylist.Visibility = ViewStates.Gone;
                    // The adapter is replaced on every update; with an empty list it is replaced
                    // by an empty one behind the empty-list message.
                    attachmentsList.Adapter = new FormAttachmentsAdapter(this, _viewModel.Attachments);
                }
                else
                {
                    attachmentsList.Adapter = new FormAttachmentsAdapter(this, _viewModel.Attachments);
                    _emptylist.Visibility = ViewStates.Visible;
                }
            }

            catch (Exception ex)
            {

                // Any exception while building the adapter shows the empty-list view and an error
                // alert carrying the exception text.
                _emptylist.Visibility = ViewStates.Visible;
                EncapsulatedSingleton<Alert>.SingletonInstance.ShowError(JargonManager.FORM_ATTACHMENTS_ERROR_TITLE, JargonManager.FORM_ATTACHMENTS_ERROR_MSG, ex.ToString(), null);
            }
        }
    }


}
