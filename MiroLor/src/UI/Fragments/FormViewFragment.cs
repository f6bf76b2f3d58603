/*
 * Hosts a FormViewMainLayout that draws the template's pages and the form's values for the
 * FormEditorActivity. OnCreateView builds and loads the canvas, and Lock forwards editor locking
 * to it. While resumed, the fragment listens for PropertyChanged on every page, so a Visible
 * change reaches the canvas through PageVisibleUpdated on the UI thread.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using MiroLor.UI.Activities;
using MiroLor.UI.Layouts.FormView;
using System.Linq;
using System.ComponentModel;

namespace MiroLor.UI.Fragments
{
    /// <summary>
    /// Draw the form view as defined by the template
    /// </summary>
    public class FormViewFragment : Fragment, ILockable
    {
        private int baseId = 1;

        private FormViewMainLayout currentCanvas;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var activity = Activity as FormEditorActivity;
            currentCanvas = new FormViewMainLayout(Activity);
            // The canvas gets the fixed Id baseId + 1, which is 2.
            currentCanvas.Id = baseId + 1;
            currentCanvas.LoadTemplateAndForm(activity.Form.Template, activity.Form);
            return currentCanvas;
        }

        /// <summary>
        /// View is the canvas returned by OnCreateView, so the cast holds once the view exists.
        /// </summary>
        public void Lock(bool locked)
        {
            ((FormViewMainLayout)View).LockEditor(locked);
        }

        public override void OnResume()
        {
            base.OnResume();

            var activity = Activity as FormEditorActivity;
            if (activity?.Form?.Template != null)
            {
                // The Cast throws if any page is not a PageViewModel; OnPause walks the same pages
                // to detach.
                foreach (var page in activity.Form.Template.Pages.Cast<PageViewModel>())
                {
                    page.PropertyChanged += Page_PropertyChanged;
                }
            }
        }

        public override void OnPause()
        {
            base.OnPause();

            var activity = Activity as FormEditorActivity;
            if (activity?.Form?.Template != null)
            {
                foreach (var page in activity.Form.Template.Pages.Cast<PageViewModel>())
                {
                    page.PropertyChanged -= Page_PropertyChanged;
                }
            }
        }

        void Page_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var page = (PageViewModel)sender;

            if (e.PropertyName == "Visible" && this.currentCanvas != null)
            {
                // The canvas update is moved to the UI thread, since Android views may be changed
                // only there, and the page that raised the event is passed on.
                Threads.InvokeToUIThread(() =>
                {
                    this.currentCanvas.PageVisibleUpdated(page);
                });
            }
        }
    }
}
