namespace MiroLor.UI.Controls.FormView
{
    /// <summary>
    /// The mark a checked checkbox position shows, by the position's DisplayType number.
    /// </summary>
    public enum DisplayType
    {
        CHECKMARK = 1,
        X = 2,
        O = 3,
        OVAL = 4,
        CHECKMARK_OVAL = 5
    }
}
