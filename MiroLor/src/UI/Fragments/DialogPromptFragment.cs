/*
 * Shows a dialog with a title, one text box, a positive button and an optional negative button.
 * Subclasses set content to prefill the box and read the entry from promptEditText in their button
 * handlers. The parameterless constructor leaves every setting null, so the values must come from
 * a subclass.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace MiroLor.UI.Fragments
{
    public class DialogPromptFragment : DialogFragment
    {
        protected string content;
        protected string title;
        protected string positiveButtonText;
        protected EventHandler<DialogClickEventArgs> positiveTap;
        protected string negativeButtonText;
        protected EventHandler<DialogClickEventArgs> negativeTap;

        /// <summary>
        /// Assigned in OnCreateDialog and null before it; button handlers read the entered text
        /// from it.
        /// </summary>
        protected EditText promptEditText;

        public DialogPromptFragment(string title, string positiveButtonText, EventHandler<DialogClickEventArgs> positiveTap, string negativeButtonText = null, EventHandler<DialogClickEventArgs> negativeTap = null)
        {
            this.title = title;
            this.positiveButtonText = positiveButtonText;
            this.positiveTap = positiveTap;
            this.negativeButtonText = negativeButtonText;
            this.negativeTap = negativeTap;
        }

        public DialogPromptFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.custom_edit_prompt, null);
            promptEditText = view.FindViewById<EditText>(Resource.Id.promptEditText);
            // Prefilled text puts the cursor at its end; for example, "abc" places the cursor at
            // index 3.
            if (!String.IsNullOrEmpty(content))
            {
                promptEditText.Text = content;
                promptEditText.SetSelection(content.Length);
            }
            else
            {
                promptEditText.Text = string.Empty;
            }
            // The positive button is always set, whereas the negative one below needs both text
            // and a handler.
            AlertDialog.Builder b = new AlertDialog.Builder(Activity)
                .SetTitle(title)
                .SetPositiveButton(positiveButtonText, positiveTap);

            if (negativeButtonText != null && negativeTap != null)
                b.SetNegativeButton(negativeButtonText, negativeTap);
            b.SetView(view);
            return b.Create();
        }
    }
}
