using System;

namespace MiroLor.UI.Tools
{
	/// <summary>
	/// The arguments of the bottom drawer and screen-change delegates; their raisers hand no data.
	/// </summary>
	public class BottomDrawerEventArgs : EventArgs
	{
	}

	public class BottomDrawerSlideEventArgs : EventArgs
	{
	}

	public class ScreenChangedEventArgs : EventArgs
	{
	}
}
