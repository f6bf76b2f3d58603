namespace MiroLor.UI.Layouts.FormView
{
	/// <summary>
	/// Declaration order gives OffScreen 0, TempOnScreen 1 and OnScreen 2; InitialLoadFling (3)
	/// marks a page that is on screen while the pages are flung, which loads nothing yet.
	/// </summary>
	public enum PageVisibilityStates
	{
		OffScreen,
		TempOnScreen,
		OnScreen,
		InitialLoadFling
	}
}
