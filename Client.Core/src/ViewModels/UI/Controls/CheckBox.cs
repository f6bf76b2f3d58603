/*
 * Keeps a checked flag mirrored onto the attached uiControl, copies changes made in the UI back,
 * and reports them through OnIsCheckedChanged.
 */
using System;

namespace Client.Core.ViewModels.UI.Controls
{
    public class CheckBox : BasicControl
    {
        private bool isChecked;
        public Action<CheckBox, bool> OnIsCheckedChanged;
        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }

            set
            {
                // The setter updates the UI but does not itself invoke OnIsCheckedChanged; only
                // changes coming from the UI control do.
                this.isChecked = value;

                if (this.HasAttachedControl)
                {
                    this.uiControl.IsChecked = value;
                }
            }
        }

        public CheckBox() : base("")
        {

        }

        public override void InitializeUIControl()
        {
            base.InitializeUIControl();

            // A value set before attachment is pushed to the new control before its change event
            // is subscribed.
            this.uiControl.IsChecked = this.isChecked;
            this.uiControl.OnIsCheckedChanged += this.OnUiIsCheckedChanged;
        }
        public override void ShutdownUIControl()
        {
            this.uiControl.OnIsCheckedChanged -= this.OnUiIsCheckedChanged;
            base.ShutdownUIControl();
        }

        private void OnUiIsCheckedChanged()
        {
            // The field is updated from the control first, so handlers see the new IsChecked.
            this.isChecked = this.uiControl.IsChecked;
            OnIsCheckedChanged?.Invoke(this, this.IsChecked);
        }
    }
}
