/*
 * Text prompt for the sketch tool. It is prefilled with the current text, and on OK it passes the
 * edited text to a callback. Cancel does nothing beyond closing.
 */
using Android.Content;
using Android.OS;
using Android.Widget;
using Client.Core.BusinessLayer;
using System;

namespace MiroLor.UI.Fragments
{
    public class SketchTextToolPromptFragment : DialogPromptFragment
    {
        private Action<string> doneAction;

        /// <summary>
        /// Leaves the title, buttons and callback unset.
        /// </summary>
        public SketchTextToolPromptFragment() { }
        public SketchTextToolPromptFragment(string currentText, Action<string> doneAction) {
            this.content = currentText;
            this.doneAction = doneAction;
            this.title = JargonManager.SKETCH_ENTERTEXT;
            this.positiveButtonText = JargonManager.BUTTON_OK;
            // Reads the box when OK is tapped, so the callback gets the edited text rather than
            // the starting text.
            this.positiveTap = (s, e) => { doneAction(this.promptEditText.Text); };
            this.negativeButtonText = JargonManager.BUTTON_CANCEL;
            this.negativeTap = (s, e) => { return; };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }


    }
}
