/*
 * A control type with an optional placeholder and only BasicControl behavior.
 */
namespace Client.Core.ViewModels.UI
{
    public class PasswordBox : BasicControl
    {
        public PasswordBox(string placeholderText = "") : base(placeholderText)
        {
        }
    }
}
