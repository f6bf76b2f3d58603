/*
 * Page view model template: AttachToUIPage binds controls, then listeners, then default values.
 * DetachFromUIPage removes listeners before controls, and Dispose only detaches. Subclasses supply
 * the five steps.
 */
using System;

namespace Client.Core.ViewModels.UI
{
    public abstract class BasicPage : IDisposable
    {
        protected abstract void SetControlDefaultValues();
        protected abstract void AttachUIListeners();
        protected abstract void DetachUIListeners();
        protected abstract void AttachUIControls();
        protected abstract void DetachUIControls();

        public void AttachToUIPage()
        {
            this.AttachUIControls();
            this.AttachUIListeners();
            this.SetControlDefaultValues();
        }
        public void DetachFromUIPage()
        {
            this.DetachUIListeners();
            this.DetachUIControls();
        }

        public void Dispose()
        {
            this.DetachFromUIPage();
        }
    }
}
