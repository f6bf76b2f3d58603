/*
 * Builds an alert dialog from settings stored on the fragment: title, message, up to three buttons
 * with handlers, an optional icon, an optional custom view and a cancel flag. The setters must all
 * run before OnCreateDialog, because once it marks the dialog created each setter throws.
 * OnCreateDialog shows the message in an inflated layout unless a custom view was given. It adds
 * only the buttons that have both text and a handler, and passes the built dialog to the
 * after-create callback before returning it.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;

namespace MiroLor.UI.Fragments
{
    public class DialogAlertFragment :  DialogFragment
    {
        string title;
        string message;

        protected string positiveButtonText;
        protected EventHandler<DialogClickEventArgs> positiveTap;
        protected string negativeButtonText;
        protected EventHandler<DialogClickEventArgs> negativeTap;
        protected string neutralButtonText;
        protected EventHandler<DialogClickEventArgs> neutralTap;

        View view = null;
        AlertIcon icon;
        bool cancelable;
        private Action<Dialog> afterCreate;
        
        /// <summary>
        /// Set just before the dialog is built; every setter checks it and throws once it is true.
        /// </summary>
        bool dialogCreated;

        public DialogAlertFragment(string title, string message, AlertIcon icon = AlertIcon.None)
        {
            this.title = title;
            this.message = message;
            this.icon = icon;
        }

        public DialogAlertFragment()
        {
        }
        
        public void SetPositiveButton(string buttonText, EventHandler<DialogClickEventArgs> handler)
        {

            if (dialogCreated)
                throw new Exception("Dialog already created");

            this.positiveButtonText = buttonText;
            this.positiveTap = handler;
        }

        public void SetNegativeButton(string buttonText, EventHandler<DialogClickEventArgs> handler)
        {
            if (dialogCreated)
                throw new Exception("Dialog already created");

            this.negativeButtonText = buttonText;
            this.negativeTap = handler;
        }

        public void SetNeutralButton(string buttonText, EventHandler<DialogClickEventArgs> handler)
        {

            if (dialogCreated)
                throw new Exception("Dialog already created");

            this.neutralButtonText = buttonText;
            this.neutralTap = handler;
        }

        public void SetIcon(AlertIcon icon)
        {
            if (dialogCreated)
                throw new Exception("Dialog already created");

            this.icon = icon;
        }

        public void SetView(View view)
        {
            if (dialogCreated)
                throw new Exception("Dialog already created");

            this.view = view;
        }

        /// <summary>
        /// True turns on both SetCancelable and SetCanceledOnTouchOutside on the built dialog;
        /// false leaves both at the dialog's defaults.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancelable)
        {
            if (dialogCreated)
                throw new Exception("Dialog already created");

            this.cancelable = cancelable;
        }

        /// <summary>
        /// The callback receives the dialog right after Create, before the cancel settings are
        /// applied.
        /// </summary>
        public void SetAfterCreate(Action<Dialog> afterCreateDialog)
        {
            if (dialogCreated)
                throw new Exception("Dialog already created");

            this.afterCreate = afterCreateDialog;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {  
            var myView = Activity.LayoutInflater.Inflate(Resource.Layout.custom_message_fragment, null);
            myView.FindViewById<TextView>(Resource.Id.messageTextView).Text = message;

            AlertDialog.Builder b = new AlertDialog.Builder(Activity)
                .SetTitle(title);

            // A button appears only when both its text and its handler are set; missing either one
            // leaves it out.
            if (positiveButtonText != null && positiveTap != null)
                b.SetPositiveButton(positiveButtonText, positiveTap);

            if (neutralButtonText != null && neutralTap != null)
                b.SetNeutralButton(neutralButtonText, neutralTap);

            if (negativeButtonText != null && negativeTap != null)
                b.SetNegativeButton(negativeButtonText, negativeTap);

            // AlertIcon.None adds no icon.
            if (icon == AlertIcon.Info)
                b.SetIcon(Resource.Drawable.Info);

            if (icon == AlertIcon.Warning)
                b.SetIcon(Resource.Drawable.Warning);

            // A custom view replaces the message layout, so the message text is not shown in that
            // case.
            if(view == null)
                b.SetView(myView);
            else
                b.SetView(view);

            dialogCreated = true;

            var builder = b.Create();

            // The callback can change the dialog before it is returned to the fragment.
            if (afterCreate != null)
                afterCreate(builder);

            if(cancelable)
            {
                builder.SetCancelable(true);
                builder.SetCanceledOnTouchOutside(true);
            }

            return builder;
        }

        public enum AlertIcon
        {
            None,
            Info,
            Warning
        }
    }
}
