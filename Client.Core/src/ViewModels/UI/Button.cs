/*
 * A plain BasicControl used as a button, starting with empty placeholder text.
 */
namespace Client.Core.ViewModels.UI
{
    public class Button : BasicControl
    {
        public Button() : base("") { }
    }
}
