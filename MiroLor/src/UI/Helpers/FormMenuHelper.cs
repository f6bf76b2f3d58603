/*
 * Manages the bottom menu bar of the form editor screen: it finds the bar's views, sets their
 * icons, switches icons between list and page views, and shows or hides the bar. Create must run
 * first, because every other method uses the view fields it fills. The activity passed in is cast
 * to FormEditorActivity; for any other type the field is null and Create throws
 * NullReferenceException. Show(form) sets the complete or reopen button and the view-switch
 * buttons from the form's state, then reveals the bar.
 */
using System;
using Android.App;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Helpers;
using Client.Core.ViewModels;
using MiroLor.UI.Activities;

namespace MiroLor.UI.Helpers
{
    /// <summary>
	/// Class FormMenuHelper.
	/// </summary>
    public class FormMenuHelper
    {
        private FormEditorActivity activity;
        
		/// <summary>
		/// The bottom menu
		/// </summary>
		public LinearLayout bottomMenu;
		/// <summary>
		/// The actions button
		/// </summary>
		public ImageView actionsBtn;
		/// <summary>
		/// The field view button
		/// </summary>
		public ImageView fieldViewBtn;
		/// <summary>
		/// The form view button
		/// </summary>
		public ImageView formViewBtn;
		/// <summary>
		/// The complete button
		/// </summary>
		public TextView completeBtn;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:MiroLor.UI.Helpers.FormMenuHelper"/> class.
		/// </summary>
		/// <param name="activity">Activity.</param>
		public FormMenuHelper(Activity activity)
        {
            // The as-cast yields null rather than throwing when the activity is not a
            // FormEditorActivity.
            this.activity = activity as FormEditorActivity;
        }

		/// <summary>
		/// Create this instance.
		/// </summary>
		public void Create()
        {
			bottomMenu = activity.FindViewById<LinearLayout>(Resource.Id.BottomMenu);
			actionsBtn = activity.FindViewById<ImageView>(Resource.Id.MoreButton);
            bottomMenu = activity.FindViewById<LinearLayout>(Resource.Id.BottomMenu);
            formViewBtn = activity.FindViewById<ImageView>(Resource.Id.BottomBtnFormView);
            fieldViewBtn = activity.FindViewById<ImageView>(Resource.Id.BottomBtnFormModeView);
            completeBtn = activity.FindViewById<TextView>(Resource.Id.CompleteSwitch);

			formViewBtn.SetImageResource(Resource.Drawable.grid_icon);
			fieldViewBtn.SetImageResource(Resource.Drawable.field_form_icon);

			// Devices below API 22 get the smaller actions icon.
			if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.LollipopMr1)
			{
				actionsBtn.SetImageResource(Resource.Drawable.actions_icon_small);
			}
			else
			{
				actionsBtn.SetImageResource(Resource.Drawable.actions_icon);
			}
		}

		/// <summary>
		/// Switchs the type of the view.
		/// </summary>
		/// <param name="viewType">View type.</param>
		public void SwitchViewType(Client.Core.BusinessLayer.FormManager.FormViewType viewType)
        {
            // In list view the page icon replaces the field icon. In any other view type the grid
            // icon is shown as selected.
            if(viewType == Client.Core.BusinessLayer.FormManager.FormViewType.ListView)
            {
				formViewBtn.SetImageResource(Resource.Drawable.grid_icon);
				fieldViewBtn.SetImageResource(Resource.Drawable.page_form_icon);
            }
            else
            {
				formViewBtn.SetImageResource(Resource.Drawable.grid_icon_selected);
				fieldViewBtn.SetImageResource(Resource.Drawable.field_form_icon);
            }
        }

		/// <summary>
		/// Hide this instance.
		/// </summary>
		public void Hide()
        {
            bottomMenu.Visibility = Android.Views.ViewStates.Gone;
        }

		/// <summary>
		/// Show this instance.
		/// </summary>
		public void Show()
        {
            // Only animates when the bar is not already visible, so repeated calls don't replay
            // the slide-in.
            if (bottomMenu.Visibility != Android.Views.ViewStates.Visible)
            {
                // Elevation is set only on API 22 and above, matching the icon check in Create.
                if(Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.LollipopMr1)
                {
					bottomMenu.Elevation = 6;
                }
                bottomMenu.Visibility = Android.Views.ViewStates.Visible;
                var anim = Android.Views.Animations.AnimationUtils.LoadAnimation(GFApp.CurrentActivity, Resource.Animation.abc_slide_in_bottom);
				bottomMenu.StartAnimation(anim);
            }
        }

		/// <summary>
		/// Show the specified form.
		/// </summary>
		/// <param name="form">Form.</param>
		public void Show(FormViewModel form)
        {
            // In locked mode the complete button and view buttons are left unchanged and only the
            // bar is shown.
            if(!form.LockedMode)
            {
                // An incomplete form offers Complete and a completed one offers Reopen. In each
                // case the button is hidden, but keeps its space, when the action isn't allowed.
                if(form.CompletedDate == null)
                {
                    if(AvailableActionHelper.CanCompleteForm(form))
                    {
                        completeBtn.Text = JargonManager.BUTTON_COMPLETE;
                        completeBtn.Visibility = Android.Views.ViewStates.Visible;
                    }
                    else
                    {
                        completeBtn.Visibility = Android.Views.ViewStates.Invisible;
                    }
                }
                else if(form.CompletedDate != null)
                {
                    if(AvailableActionHelper.CanReopenForm(form))
                    {
                        completeBtn.Text = JargonManager.BUTTON_REOPEN;
                        completeBtn.Visibility = Android.Views.ViewStates.Visible;
                    }
                    else
                    {
                        completeBtn.Visibility = Android.Views.ViewStates.Invisible;
                    }
                }

                // Without at least one page and at least one data layout, the view-switch buttons
                // are hidden; nothing in this class makes them visible again.
                if(form.Template.Pages.Count < 1 || form.Template.DataLayouts.Count < 1)
                {
                    formViewBtn.Visibility = Android.Views.ViewStates.Invisible;
                    fieldViewBtn.Visibility = Android.Views.ViewStates.Invisible;
                }
            }
            // Runs in every case, including locked mode.
            this.Show();
        }

    }
}
