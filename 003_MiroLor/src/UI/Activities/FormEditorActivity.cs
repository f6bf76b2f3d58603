using Android.Graphics;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using Android.Content;
using Android.Runtime;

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
}
