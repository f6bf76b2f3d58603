using System;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using MiroLor.UI.Controls;
using MiroLor.UI.Controls.FormView;
using MiroLor.UI.Fragments;
using MiroLor.UI.Helpers;
using MiroLor.UI.Tools;
using FormViewType = Client.Core.BusinessLayer.FormManager.FormViewType;
using SupportFragment = Android.Support.V4.App.Fragment;
using Result = Android.App.Result;

namespace MiroLor.UI.Activities
{    
    public enum FieldTypeCode
    {
        Signature,
        Image,
        Sketch,     
    }

	public enum ScannerState
	{
		AwaitingBarcode,
		BarcodeManuallyEntered,
		BarcodeScanned
	}

	public interface ILockable
	{
		void Lock(bool locked);
	}

	/// <summary>
	/// Receives the arguments of Activity.OnActivityResult; data can be null when no result intent
	/// was returned.
	/// </summary>
	public interface IActivityResultHandler
	{
		int Id { get; set; }
		void HandleActivityResult(int requestCode, Android.App.Result resultCode, Intent data);
	}

	/// <summary>
	/// The form-filling screen: loads the form the navigation parameters name (a new one from a
	/// template, or an existing one), shows it as pages (FormViewFragment) or as a list of fields
	/// (FieldViewFragment), and offers the form's actions and Complete/Reopen in the bottom menu.
	/// Field editors find their field and the form's calculator through IGetFieldData.
	/// </summary>
	[Activity(Theme = "@style/DrabeRiaMaterial", WindowSoftInputMode = SoftInput.AdjustPan)]
	public class FormEditorActivity : BaseActivity, IGetFieldData, ILockable
	{
		private FormManager formManager;
		private FormMenuHelper menuHelper;
		private FormEditorParams parameters;

		public FormViewModel Form { get; private set; }

		/// <summary>
		/// Decoded page backgrounds, shared by all pages of the form view.
		/// </summary>
		public BitmapCache PageBackgroundCache { get; } = new BitmapCache();

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.FormEditor);
			parameters = Services.Get<NavigationManager>().GetPageParameters(NavigationManager.Page.FormEditor) as FormEditorParams;
			SetupToolbar(parameters?.Title ?? "");

			menuHelper = new FormMenuHelper(this);
			menuHelper.Create();
			menuHelper.Hide();
			menuHelper.formViewBtn.Click += (s, e) => ShowView(FormViewType.FormView);
			menuHelper.fieldViewBtn.Click += (s, e) => ShowView(FormViewType.ListView);
			menuHelper.completeBtn.Click += CompleteClicked;
			menuHelper.actionsBtn.Click += ActionsClicked;

			formManager = Services.Get<FormManager>();
			formManager.OnFormLoaded += OnFormLoaded;
			var p = parameters;
			Threads.InvokeToWorkerThread(async () =>
			{
				if (p?.IsNewForm == true)
					await formManager.LoadNewForm(p.TemplateId, p.InitialValues);
				else
					await formManager.LoadExistingForm(p?.FormId, p?.InitialValues);
			});
		}

		private void OnFormLoaded()
		{
			var current = formManager.CurrentForm;
			if (current == null)
			{
				formManager.OnFormLoaded -= OnFormLoaded;
				EncapsulatedSingleton<Alert>.SingletonInstance.Show("", formManager.LoadException?.Message ?? JargonManager.FORM_DOWNLOADERROR, JargonManager.BUTTON_OK, () =>
				{
					Services.Get<NavigationManager>().GoToPreviousScreen(false);
				});
				return;
			}

			Threads.InvokeToUIThread(() =>
			{
				Form = current.GetSourceForm();
				Title = Form.Name;
				// Complete and Reopen change the form's actions: the editor is locked while the form is completed.
				Form.AvailableFormActions.CollectionChanged += (s, e) => Threads.InvokeToUIThread(() => { menuHelper.Show(Form); Lock(Form.CompletedDate != null); });
				menuHelper.Show(Form);
				ShowView(current.CurrentView);
			});
		}

		/// <summary>
		/// The page layout needs the template's pages and pictures; without them only the list
		/// is offered.
		/// </summary>
		private void ShowView(FormViewType viewType)
		{
			var current = formManager.CurrentForm;
			if (current == null)
				return;
			if (viewType == FormViewType.FormView && !current.TemplateDownloaded)
			{
				EncapsulatedSingleton<Alert>.SingletonInstance.Show("", JargonManager.FORM_DOWNLOADERROR, JargonManager.BUTTON_OK);
				if (!current.HasMultipleViews)
					return;
				viewType = FormViewType.ListView;
			}

			current.CurrentView = viewType;
			formManager.SetPreferredFormViewType(viewType);
			SupportFragment fragment = viewType == FormViewType.FormView ? new FormViewFragment() : new FieldViewFragment();
			SupportFragmentManager.BeginTransaction()
				.Replace(Resource.Id.FormEditorContent, fragment)
				.Commit();
			SupportFragmentManager.ExecutePendingTransactions();
			Lock(Form.CompletedDate != null);
			menuHelper.SwitchViewType(viewType);
		}

		/// <summary>
		/// A field still being typed in is committed first (CommitFocused): the action starts once
		/// its text is in the form.
		/// </summary>
		private void CompleteClicked(object sender, EventArgs e)
		{
			HideKeyboard();
			var form = Form;
			if (form == null)
				return;
			var type = form.CompletedDate == null ? FormActionViewModel.FormActionTypes.Complete : FormActionViewModel.FormActionTypes.Reopen;
			var action = new FormActionViewModel(form, type);
			void Run() => Threads.InvokeToWorkerThread(async () =>
			{
				await action.Execute(new ActionContext());
				Threads.InvokeToUIThread(() => menuHelper.Show(form));
			});
			if (!CommitFocused(Run))
				Run();
		}

		/// <summary>
		/// Takes the focus away, which makes a text box being typed in (the page's editor, or the
		/// list's box, whose parent carries its field as Tag) commit its text. Text that differs from
		/// the field's value is calculated into the form on a worker thread, which then raises
		/// FormValuesUpdated: committed runs then, and this answers true. An unchanged box, or
		/// anything else focused, commits no change and raises no event: this answers false.
		/// </summary>
		private bool CommitFocused(Action committed)
		{
			var focused = CurrentFocus;
			var field = (focused as TextMegaViewHelper.TextMegaViewHelperEditText)?.DrawPosition.value ?? ((focused?.Parent as View)?.Tag as BaseField)?.DataLayoutPosition.FieldValue;
			var commits = focused is EditText box && field != null && box.Text != field.Value;
			if (commits)
			{
				var calculator = Form.Calculator;
				void Committed(FormViewModel form) { calculator.FormValuesUpdated -= Committed; committed(); }
				calculator.FormValuesUpdated += Committed;
			}
			focused?.ClearFocus();
			return commits;
		}

		private void ActionsClicked(object sender, EventArgs e)
		{
			var actions = Form?.AvailableFormActions?.ToList();
			if (actions == null || actions.Count == 0)
				return;
			new AlertDialog.Builder(this)
				.SetTitle(JargonManager.TITLE_FORMACTIONS)
				.SetItems(actions.Select(x => x.Name).ToArray(), (s, args) =>
				{
					var action = actions[args.Which];
					Threads.InvokeToWorkerThread(async () => await action.Execute(new ActionContext()));
				})
				.SetNegativeButton(JargonManager.BUTTON_CANCEL, (s, args) => { })
				.Show();
		}

		public void Lock(bool locked)
		{
			var fragment = SupportFragmentManager.FindFragmentById(Resource.Id.FormEditorContent) as ILockable;
			fragment?.Lock(locked);
		}

		public FieldValueViewModel GetFieldFromName(string fieldName)
		{
			FieldValueViewModel value = null;
			Form?.ValuesMap?.TryGetValue(fieldName, out value);
			return value;
		}

		public CalculationRunner GetCalculator()
		{
			return Form?.Calculator;
		}

		/// <summary>
		/// Results come back under the request code ActivityRouter mapped: the barcode scanner's
		/// fields go to their fields; a picture goes to the view whose id was the code (a
		/// MegaView, or the view of a list-view field, which carries its field as Tag), which finds
		/// the field.
		/// </summary>
		protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			var viewId = ActivityRouter.GetMappedCode(requestCode, true);
			if (viewId == -1 || data == null)
				return;
			if (viewId == BarcodeScanFragmentActivity.BARCODE_SCAN_REQUEST_CODE)
			{
				if (resultCode == Result.Ok)
					await BarcodeHelper.ActivityResultFunc(this, data);
				return;
			}
			var view = FindViewById(viewId);
			var handler = view as IActivityResultHandler ?? view?.Tag as IActivityResultHandler;
			handler?.HandleActivityResult(viewId, resultCode, data);
			// An open sketch takes the picture it asked for as its background.
			FragmentManager.FindFragmentByTag("SketchDialogFragment")?.OnActivityResult(requestCode, resultCode, data);
		}

		/// <summary>
		/// Leaving the editor saves the form and sends it to the server. A field still being typed
		/// in is committed (CommitFocused); its text is calculated into the form on a worker thread
		/// after that, so the form is saved and sent again once the calculation has updated it.
		/// </summary>
		protected override void OnPause()
		{
			base.OnPause();
			if (Form != null)
			{
				CommitFocused(() => formManager.Save(Form, true));
				formManager.Save(Form, true);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (formManager != null)
			{
				formManager.OnFormLoaded -= OnFormLoaded;
				if (IsFinishing)
					formManager.UnloadForm();
			}
			PageBackgroundCache.Clear();
		}
	}
}
