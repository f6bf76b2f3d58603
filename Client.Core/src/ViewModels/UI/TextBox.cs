/*
 * A control with an optional placeholder and only BasicControl behavior.
 */
namespace Client.Core.ViewModels.UI
{
    public class TextBox : BasicControl
    {
        public TextBox(string placeholderText = "") : base(placeholderText)
        {
        }
    }
}
