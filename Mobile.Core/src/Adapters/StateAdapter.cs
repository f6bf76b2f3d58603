/*
 * Reports the current form's id from FormManager, resolved on each access; null when no form is
 * current.
 */
using System;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;

namespace Mobile.Core.Adapters;

public class StateAdapter : IStateAdapter
{
    private FormManager _formManager => Client.Core.Helpers.Services.Get<FormManager>();
    
    public Guid? FormIdBeingEdited
    {
        get 
        {
            return _formManager.CurrentForm?.Id;
        }
    }
}
