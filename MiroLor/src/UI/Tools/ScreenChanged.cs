/*
 * Handler type for screen change events. Preserve stops the linker from removing it.
 */
using Android.Runtime;

namespace MiroLor.UI.Tools
{
	[Preserve]
	public delegate void ScreenChangedEventHandler(object sender, ScreenChangedEventArgs e);
}
