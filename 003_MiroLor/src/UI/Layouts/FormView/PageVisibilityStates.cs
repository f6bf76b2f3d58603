namespace MiroLor.UI.Layouts.FormView
{
	/// <summary>
	/// Declaration order gives OffScreen 0, TempOnScreen 1 and OnScreen 2.
	/// </summary>
	public enum PageVisibilityStates
	{
		OffScreen,
		TempOnScreen,
		OnScreen
	}
}
