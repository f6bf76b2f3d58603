/*
 * A control with an empty placeholder and only BasicControl behavior.
 */
namespace Client.Core.ViewModels.UI
{
    public class Label : BasicControl
    {
        public Label() : base("")
        {

        }
    }
}
