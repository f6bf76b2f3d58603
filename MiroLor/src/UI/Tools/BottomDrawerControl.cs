/*
 * Delegate types for bottom drawer events and slide events, and the drawer's three positions.
 */
namespace MiroLor.UI.Tools
{
	public delegate void BottomDrawerEventHandler(object sender, BottomDrawerEventArgs args);
	public delegate void BottomDrawerSlideEventHandler(object sender, BottomDrawerSlideEventArgs args);
	public enum SlideState
	{
		Expanded,
		Collapsed,
		Anchored,
	}
}
