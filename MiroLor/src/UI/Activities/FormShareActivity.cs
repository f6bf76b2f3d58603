/*
 * Lets the user pick a page range for a form and then save or share it as a PDF. The range comes
 * from either a selected print configuration in the list or the text typed into the pages field.
 * Focusing the pages field clears any list selection, so at most one source is in effect at a
 * time. The save and share toolbar buttons first check their permission group. When the permission
 * is already held they share at once; otherwise the matching request code is handled later in
 * OnRequestPermissionsResult.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using DrabeRia.Common.Contracts.Shared.Types;
using MiroLor.Common;
using MiroLor.UI.Adapters;
using Plugin.FilePicker;
using static Client.Core.BusinessLayer.FormManager;

namespace MiroLor.UI.Activities
{
    [Activity(
        Theme = "@style/DrabeRiaMaterial",
        WindowSoftInputMode = SoftInput.AdjustResize,
        ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class FormShareActivity : BaseActivity
    {
        /// <summary>
        /// Navigation parameters for the Share page; SetupView reads the form, its name and its
        /// print configurations from here.
        /// </summary>
        ShareFormParams parms;
        public EditText pages;
        public RecyclerView printConfigs;
        TextView printConfigs_Title;
        PrintConfigsAdapter printConfigsAdapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var subView = LayoutInflater.Inflate(Resource.Layout.form_share_view, null);
            SetContentView(subView);
            SetupToolbar(JargonManager.FORM_SHARE, Resource.Menu.form_share_menu, false);
            AddSubcontentView(Resource.Id.contentView, Resource.Layout.form_share_subview);
        }

        protected override void SetupView()
        {
            // The cast uses `as`, so parameters of another type give null, and the dereference on
            // the next line would then throw.
            parms = Services.Get<NavigationManager>().GetPageParameters(NavigationManager.Page.Share) as ShareFormParams;
            printConfigsAdapter = new PrintConfigsAdapter(parms.Form.Template.PrintConfigs, this);

            printConfigs = subContentView.FindViewById<RecyclerView>(Resource.Id.PrintConfigsList);
            printConfigs.SetLayoutManager(new LinearLayoutManager(this));
            printConfigs.AddItemDecoration(new DividerItemDecoration(this, LinearLayout.Vertical));

            pages = subContentView.FindViewById<EditText>(Resource.Id.PagesToPrint);
            printConfigs_Title = subContentView.FindViewById<TextView>(Resource.Id.PrintConfigsTitle);

            pages.Hint = JargonManager.FORM_SHARE_HELPERTEXT_ENTERRANGE;
            subContentView.FindViewById<TextView>(Resource.Id.FormShare_Heading).Text = parms.Form.Name;
            subContentView.FindViewById<TextView>(Resource.Id.FormShare_Desc).Text = JargonManager.FORM_SHARE_HELPERTEXT_DESC;
            subContentView.FindViewById<TextView>(Resource.Id.FormShare_Csv).Text = JargonManager.FORM_SHARE_HELPERTEXT_CSV;
            subContentView.FindViewById<TextView>(Resource.Id.PrintConfigsTitle).Text = JargonManager.FORM_SHARE_PRINTCONFIG;

            // With no print configurations, the title and list are removed from layout (Gone), and
            // the range typed in the pages field is the only source.
            if (parms.Form.Template.PrintConfigs != null && parms.Form.Template.PrintConfigs.Count > 0)
            {
                printConfigs_Title.Text = JargonManager.FORM_SHARE_PRINTCONFIG;
                printConfigs.SetAdapter(printConfigsAdapter);
                printConfigs_Title.Visibility = ViewStates.Visible;
                printConfigs.Visibility = ViewStates.Visible;
            }
            else
            {
                printConfigs_Title.Visibility = ViewStates.Gone;
                printConfigs.Visibility = ViewStates.Gone;
            }
            // Focus goes to the list rather than the pages field, whose focus handler clears any
            // print-config selection.
            printConfigs.RequestFocus();
        }

        /// <summary>
        /// The handler is attached here and detached in ActivityOnPause, so each resume adds it
        /// exactly once and it never fires twice.
        /// </summary>
        protected override void ActivityOnResume()
        {
            if (pages != null)
                pages.FocusChange += Pages_FocusChange;
        }

        void Pages_FocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
        {
            // A selection of -1 means no print configuration is chosen, so there is nothing to
            // clear.
            if (pages.HasFocus && printConfigsAdapter.itemSelected != -1)
            {
                printConfigsAdapter.ClearSelections();
            }
        }

        protected override void ActivityOnPause()
        {
            if (pages != null)
                pages.FocusChange -= Pages_FocusChange;
        }

        private void ShareFile(bool isDownload)
        {
            // A chosen configuration takes priority over the typed text. For example, with
            // itemSelected at 1, the pages string of PrintConfigs[1] is used and the EditText is
            // ignored.
            string pagesToPrint = printConfigsAdapter.itemSelected > -1 ?
                parms.Form.Template.PrintConfigs[printConfigsAdapter.itemSelected].pages : pages.Text;

            // The PDF is generated and shared off the UI thread; isDownload selects between saving
            // (true) and sharing (false).
            Threads.InvokeToWorkerThread(() => { Services.Get<FormManager>().SharePdf(this, parms.Form, pagesToPrint, isDownload); });
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            switch (requestCode)
            {
                // Codes 3 and 4 are the ones OnOptionsItemSelected passes to HasPermissions for
                // download and share. Any other code is ignored.
                case 3:
                    if (AndroidPermissions.AcceptedPermissions(this, AndroidPermissions.FormShare_Download_Group, grantResults))
                    {
                        ShareFile(true);
                    }
                    break;
                case 4:
                    if (AndroidPermissions.AcceptedPermissions(this, AndroidPermissions.FormShare_Share_Group, grantResults))
                    {
                        ShareFile(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Actions for the toolbar items
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.saveButton:
                    // Shares immediately only if the permission is already held. Otherwise code 3
                    // comes back through OnRequestPermissionsResult, which then calls
                    // ShareFile(true).
                    if (AndroidPermissions.HasPermissions(this, AndroidPermissions.FormShare_Download_Group, 3))
                    {
                        ShareFile(true);
                    }
                    break;
                case Resource.Id.shareButton:
                    if (AndroidPermissions.HasPermissions(this, AndroidPermissions.FormShare_Share_Group, 4))
                    {
                        ShareFile(false);
                    }
                    break;
            }
            // The base handler still runs for every item, including the two handled here.
            return base.OnOptionsItemSelected(item);
        }
    }
}
