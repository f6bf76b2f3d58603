/*
 * Shows alert dialogs with a single text field on the UI thread, for renaming a form or changing a
 * profile's first name, last name or phone number. Only one dialog exists at a time in a static
 * field: every show closes the previous one through HideDialogs, and the button handlers find the
 * text field through that field when clicked. A rename hands the new name to FormManager on a
 * worker thread; a profile edit loads settings while the UI thread waits, sets one field and
 * raises ProfileUpdated. Blank or whitespace input changes nothing, but the dialog still closes.
 */
using System;
using Android.App;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using MiroLor;
using Java.Util;
using Android.Support.V7.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Android.OS;
using Android.Runtime;
using Application = Android.App.Application;
using Android.Views.InputMethods;

namespace MiroLor
{
    public class GenericEditDialog
    {
        /// <summary>
        /// Raised with typeof(GenericEditDialog) as sender after a profile field has been set;
        /// being static, it keeps every subscriber referenced until it unsubscribes.
        /// </summary>
        public static EventHandler ProfileUpdated;

        /// <summary>
        /// The one open dialog, or null when none is shown; button handlers read it when clicked,
        /// not when built.
        /// </summary>
        static AlertDialog dialog;

        public static void ShowRenameFormDialog(FormViewModel form)
        {
            Threads.InvokeToUIThread(() =>
            {
                try
                {                   

                    // Closes any open dialog first so the static field only ever refers to the one
                    // being built.
                    HideDialogs();
                    dialog = new AlertDialog.Builder(GFApp.CurrentActivity, Resource.Style.GFDialogStyle)
                    .SetTitle(JargonManager.RenameForm_Title)
                    .SetView (Resource.Layout.rename_form_layout)
                    .SetPositiveButton(JargonManager.BUTTON_DONE, (s, ev) => 
                    {
                        var text = dialog.FindViewById<EditText>(Resource.Id.editText);

                        if (!string.IsNullOrWhiteSpace(text.Text))
                        {
                            // The rename runs without being awaited here, so the dialog closes
                            // before the update ends.
                            Threads.InvokeToWorkerThread(async () =>
                            {
                                await Services.Get<FormManager>().UpdateFormName(form, text.Text);
                            });
                        }

                        HideDialogs();
                    })
                    .SetNegativeButton(JargonManager.BUTTON_CANCEL, (s, e) =>
                    {
                        HideDialogs();
                    })
                    .Create();

                    // The layout given to SetView is only inflated once the dialog is shown, so
                    // SetupDialog must come after Show to find the text field.
                    dialog.Show();

                    SetupDialog(form.Name, JargonManager.FORM_EDITFORMNAME);
                }
                catch (Exception e)
                {
                    Logger.LogException("Rename Dialog creation failed", e);
                    // A failed build leaves no dialog behind for later handlers to use.
                    dialog = null;
                }
            });
        }

        public static void ShowUpdateFirstNameDialog(string firstName)
        {
            ShowUpdateProfileDialog(firstName, JargonManager.SETTINGS_FIRSTNAME);
        }

        public static void ShowUpdateLasttNameDialog(string lastName)
        {
            ShowUpdateProfileDialog(lastName, JargonManager.SETTINGS_LASTNAME);
        }

        public static void ShowUpdatePhoneNumberDialog(string phoneNumber)
        {
            ShowUpdateProfileDialog(phoneNumber, JargonManager.SETTINGS_PHONENUMBER);
        }

        /// <summary>
        /// profileType is both the title suffix and the field selector; any value other than the
        /// first or last name label writes PhoneNumber.
        /// </summary>
        static void ShowUpdateProfileDialog(string currentValue, string profileType)
        {
            Threads.InvokeToUIThread(() =>
            {
                try
                {
                    HideDialogs();
                    dialog = new AlertDialog.Builder(GFApp.CurrentActivity, Resource.Style.GFDialogStyle)
                       .SetTitle($"{JargonManager.UPGRADE_UPDATE} {profileType}")
                       .SetView(Resource.Layout.rename_form_layout)
                       .SetPositiveButton(JargonManager.UPGRADE_UPDATE,
                                          (s, ev) =>
                                          {
                                              var text = dialog.FindViewById<EditText>(Resource.Id.editText);
                                              if (!string.IsNullOrWhiteSpace(text.Text))
                                              {
                                                  SettingsViewModel settings = null;

                                                  // Blocks the UI thread while the settings are
                                                  // loaded, using a 1000 argument. If the load does
                                                  // not complete, settings stays null and no value
                                                  // is written.
                                                  Threads.WaitOnWorkerThread(async (c) =>
                                                  {
                                                      settings = await Services.Get<SettingsManager>().GetSettings();
                                                  }, 1000);

                                                  if (settings == null)
                                                  {
                                                      HideDialogs();
                                                      return;
                                                  }


                                                  // The field is chosen by comparing the display label
                                                  // passed in.
                                                  if (profileType == JargonManager.SETTINGS_FIRSTNAME)
                                                  {
                                                      settings.FirstName = text.Text;
                                                  }
                                                  else if (profileType == JargonManager.SETTINGS_LASTNAME)
                                                  {
                                                      settings.LastName = text.Text;
                                                  }
                                                  else
                                                  {
                                                      settings.PhoneNumber = text.Text;
                                                  }

                                                  // Raised only after the field is set, so handlers
                                                  // see the new value on the loaded settings.
                                                  ProfileUpdated?.Invoke(typeof(GenericEditDialog), new EventArgs());

                                                  HideDialogs();
                                              }
                                          })
                       .SetNegativeButton(JargonManager.BUTTON_CANCEL,
                                          (s, e) =>
                                          {
                                              HideDialogs();
                                          })
                       .Create();

                    dialog.Show();

                    SetupDialog(currentValue, profileType);
                }
                catch (Exception e)
                {
                    Logger.LogException("update Dialog creation failed", e);
                    dialog = null;
                }
            });
        }

        /// <summary>
        /// Needs the dialog already shown; fills in the current value and the hint, then forces the
        /// soft keyboard up.
        /// </summary>
        static void SetupDialog(string editText, string hint)
        {
            var text = dialog.FindViewById<EditText>(Resource.Id.editText);
            text.Visibility = ViewStates.Visible;
            text.Hint = hint;
            text.Text = editText;

            var imm = Application.Context.GetSystemService(Context.InputMethodService) as InputMethodManager;
            imm.ShowSoftInput(text, ShowFlags.Forced);
            imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
        }

        static void HideKeyboard()
        {
            // The keyboard is hidden only when a view in the dialog has focus, since its window
            // token is needed.
            if (dialog?.CurrentFocus != null)
            {
                var imm = Application.Context.GetSystemService(Context.InputMethodService) as InputMethodManager;
                imm.HideSoftInputFromWindow(dialog.CurrentFocus.WindowToken, 0);
            }
        }

        /// <summary>
        /// Errors from hiding the keyboard or dismissing are swallowed, and finally always clears
        /// the field so the next show starts with no dialog.
        /// </summary>
        static void HideDialogs()
        {
            try
            {
                HideKeyboard();
                dialog?.Dismiss();
            }
            catch (Exception){}
            finally
            {
                dialog = null;
            }
        }
    }
}
