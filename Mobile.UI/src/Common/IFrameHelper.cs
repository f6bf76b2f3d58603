/*
 * JavaScript calls NotificationFromIFrame, and each data string is raised through the static
 * ReceivedMessage event with a null sender.
 */
using Microsoft.JSInterop;

namespace Mobile.UI.Common;
public class IFrameHelper
{
	public class IFrameMessageEventArgs : EventArgs
	{
		public string? Data{ get; set; }
	}

	public static event EventHandler<IFrameMessageEventArgs>? ReceivedMessage;

	[JSInvokable]
	public static Task NotificationFromIFrame(string data)
	{
		ReceivedMessage?.Invoke(null, new IFrameMessageEventArgs(){ Data = data });

		return Task.CompletedTask;
	}
}
