/*
 * Base for platform connectivity checks; the Wi-Fi check returns true unless overridden.
 */
namespace Client.Core.ServiceAccessLayer
{
	public abstract class ConnectionManagerBase
	{
		public abstract bool HasConnection ();

		public virtual bool IsConnectedToWifi() => true;
	}
}
