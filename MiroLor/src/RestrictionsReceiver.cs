/*
 * Turns a restrictions-changed broadcast into a managed event: OnReceive reads the app's current
 * managed restrictions, takes the "UserEmail" string and raises RestrictionsChanged with the
 * context as sender.
 */
using System;
using Android.Content;
using Android.OS;

namespace MiroLor
{
	public class RestrictionsChangedEventArgs : EventArgs
	{
		public string RestrictionKey { get; private set; }
		public Object Value { get; private set; }

		public RestrictionsChangedEventArgs(string restrictionKey, Object value)
		{
			this.RestrictionKey = restrictionKey;
			this.Value = value;
		}
	}

	public class RestrictionsReceiver : BroadcastReceiver
	{
		public EventHandler<RestrictionsChangedEventArgs> RestrictionsChanged;

		public override void OnReceive(Context context, Intent intent)
		{
			var restrictionsMngr = context.GetSystemService(Context.RestrictionsService) as Android.Content.RestrictionsManager;
			var appRestrictions = restrictionsMngr.ApplicationRestrictions;

			var key = "UserEmail";
			// Bundle.GetString returns null when the key is absent, so Value can be null.
			var e = new RestrictionsChangedEventArgs(key, appRestrictions.GetString(key));

			// No event is raised when no handler is attached.
			if (this.RestrictionsChanged != null)
				this.RestrictionsChanged(context, e);
		}
	}
}
