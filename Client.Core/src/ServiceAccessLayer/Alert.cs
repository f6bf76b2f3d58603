/*
 * Keeps one modal alert per app as a singleton, holding its text, button labels and callbacks,
 * while platform subclasses draw it through the device hooks, which do nothing by default. Show
 * stores every field and then calls ShowOnDevice. Button handlers pass their callback to the
 * worker thread and hide the alert when HideOnButtonClick is set. ShowError logs the error and
 * adds two ways to see the hidden details: a long press that expands the current message, and, in
 * development, a button that opens a new alert.
 */
using System;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;

namespace Client.Core.ServiceAccessLayer
{
	public abstract class Alert : EncapsulatedSingleton<Alert>
	{
		#region Properties

		/// <summary>
		/// Implemented by each platform subclass to report whether its native alert is visible;
		/// IsShowing exposes it.
		/// </summary>
		protected abstract bool IsShowingOnDevice { get; }

        public bool IsShowing
		{
			get { return IsShowingOnDevice; }
		}

		private string message;
		/// <summary>
		/// The setter passes every change to UpdateMessageOnDevice, so the long-press handler in
		/// ShowError can replace the text of an alert already on screen. Show also sets it before
		/// ShowOnDevice, so the hook runs even before anything is visible.
		/// </summary>
		public virtual string Message
		{
			get 
			{
				return message; 
			}
			set 
			{ 
				message = value;
				UpdateMessageOnDevice ();
			}
		}
		public string Title { get; private set; }
		public string ErrorDetails { get; private set; }
		public string PrimaryButtonText { get; private set; }
		public string SecondaryButtonText { get; private set; }
		public Action PrimaryAction { get; private set; }
		public Action SecondaryAction { get; private set; }
		public Action LongPressAction { get; private set; }
		public bool HideOnButtonClick { get; private set; }
		/// <summary>
		/// Read by subclasses when laying out content; set by Show and turned on by the ShowError
		/// long-press handler.
		/// </summary>
		protected bool useScrollingForContent { get; private set; }

		#endregion

		#region Methods

		/// <summary>
		/// A visible alert is hidden first, so only one shows at a time. Every button and callback
		/// field is overwritten, including with null defaults, so none carries over from an earlier
		/// call; ErrorDetails is not touched here.
		/// </summary>
		public void Show (string title, string message, string primaryButtonText, Action primaryAction = null, string secondaryButtonText = null, Action secondaryAction = null, Action longPressAction = null, bool hideOnButtonClick = true, bool useScrollingForContent = false)
		{
			if (IsShowing) Hide ();

			Title = title;
			Message = message;
			PrimaryButtonText = primaryButtonText;
			PrimaryAction = primaryAction;
			SecondaryButtonText = secondaryButtonText;
			SecondaryAction = secondaryAction;
			LongPressAction = longPressAction;
			HideOnButtonClick = hideOnButtonClick;
			this.useScrollingForContent = useScrollingForContent;

			ShowOnDevice ();
		}

		public void Hide ()
		{
			HideOnDevice ();
		}

		/// <summary>
		/// The callback runs on the worker thread, so the hide below does not wait for it to
		/// finish.
		/// </summary>
		public void OnPrimaryButtonClick ()
		{
			Threads.InvokeToWorkerThread (PrimaryAction);
			if (HideOnButtonClick) Hide ();
		}

		public void OnSecondaryButtonClick ()
		{
			Threads.InvokeToWorkerThread (SecondaryAction);
			if (HideOnButtonClick) Hide ();
		}

		/// <summary>
		/// Unlike the button handlers, a long press never hides the alert.
		/// </summary>
		public void OnLongPress ()
		{
			Threads.InvokeToWorkerThread (LongPressAction);
		}

		/// <summary>
		/// Shows the generic error text to the user and keeps the exception text as the hidden
		/// details.
		/// </summary>
		public void ShowException (string title, Exception e, Action primaryButtonAction = null)
		{
			ShowError (title, JargonManager.ERROR_GENERIC, JargonManager.ExceptionToString (e), primaryButtonAction);
		}

		public void ShowException (string title, string endUserErrorMessage, Exception e, Action primaryButtonAction = null)
		{
			ShowError (title, endUserErrorMessage, JargonManager.ExceptionToString (e), primaryButtonAction);
		}

		/// <summary>
		/// Outside development the secondary button text stays empty and its action null, so only
		/// the long press can reveal hiddenErrorDetails.
		/// </summary>
		public void ShowError (string title, string endUserErrorMessage, string hiddenErrorDetails = null, Action primaryButtonAction = null)
		{
			Logger.Log(LogLevel.Error, endUserErrorMessage + " - " + hiddenErrorDetails);
				
			ErrorDetails = hiddenErrorDetails;

			// Captures both strings, and setting Message refreshes the visible alert through
			// UpdateMessageOnDevice with scrolling turned on.
			Action longPressAction = () =>
				{
					useScrollingForContent = true;
					Message = endUserErrorMessage + "\n\r" +  "\n\r" + hiddenErrorDetails ;
				};

			var secondaryButtonText = "";
			Action secondaryAction = null;
			if (IsDevelopment)
			{
				secondaryButtonText = "Show details";
				secondaryAction = () => 
				{
						Threads.InvokeToUIThread (() =>
							{
								// Calling Show again replaces the error alert, with scrolling and
								// no secondary button, instead of stacking a second one.
								Alert.SingletonInstance.Show (title, endUserErrorMessage + "\n\r" +  "\n\r" + hiddenErrorDetails, JargonManager.BUTTON_OK, primaryButtonAction, useScrollingForContent: true);
							}
						);
				};
			}
				

			Show (title: title, message: endUserErrorMessage, primaryButtonText: JargonManager.BUTTON_OK, primaryAction: primaryButtonAction, secondaryButtonText: secondaryButtonText, secondaryAction: secondaryAction, longPressAction: longPressAction);
		}
			

		#endregion

		#region Subroutines

		/// <summary>
		/// Decides whether ShowError adds the details button; subclasses can override the
		/// environment check.
		/// </summary>
		public virtual bool IsDevelopment
		{
			get { return EnvironmentInfoManager.IsDevelopment; }
		}

		/// <summary>
		/// Default hooks do nothing; platform subclasses override them to show, hide or refresh the
		/// native alert.
		/// </summary>
		protected virtual void ShowOnDevice ()
		{
		}

		protected virtual void HideOnDevice ()
		{
		}

		protected virtual void UpdateMessageOnDevice()
		{
		}


		#endregion
	}
}
