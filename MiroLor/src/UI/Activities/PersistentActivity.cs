using System;
using Android.Content;
using Client.Core.Helpers;

namespace MiroLor.UI.Activities
{
	/// <summary>
	/// Starts an ActivityWithParameters with its parameters and keeps hold of it, so the parameters can be replaced
	/// while it is on screen (AndroidFullScreenAlert). Dispose closes the activity if it is still open.
	/// </summary>
	public class PersistentActivity<TActivity, TParameters> : IDisposable
		where TActivity : ActivityWithParameters<TParameters>
		where TParameters : class
	{
		TParameters parameters;
		int activityId;

		public PersistentActivity(TParameters parameters)
		{
			this.parameters = parameters;
		}

		/// <summary>
		/// Null until the activity has been created.
		/// </summary>
		public TActivity ActivityInstance => activityId == 0 ? null : ActivityWithParameters<TParameters>.GetActivityFromId(activityId) as TActivity;

		public void Show()
		{
			Threads.InvokeToUIThread(() =>
			{
				var intent = new Intent(GFApp.CurrentActivity, typeof(TActivity));
				activityId = ActivityWithParameters<TParameters>.AssignParametersToIntent(intent, parameters);
				GFApp.CurrentActivity.StartActivity(intent);
			});
		}

		public void SetParameters(TParameters parameters)
		{
			this.parameters = parameters;
			Threads.InvokeToUIThread(() => ActivityInstance?.ApplyParameters(parameters));
		}

		public void Dispose()
		{
			Threads.InvokeToUIThread(() =>
			{
				var activity = ActivityInstance;
				if (activity != null && !activity.IsFinishing)
				{
					activity.Finish();
				}
			});
		}
	}
}
