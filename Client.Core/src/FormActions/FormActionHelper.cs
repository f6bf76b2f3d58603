/*
 * Turns an action definition into the form action view model for its action type, bound to the
 * given form, so callers can handle every action through the base view model.
 */
using DrabeRia.Common.Contracts.Shared.Types;
using Client.Core.ViewModels;

namespace Client.Core.FormActions
{
    public class FormActionHelper
    {
        public static FormActionViewModel ConvertToViewModel(ActionDef action, FormViewModel form)
        {
            FormActionViewModel model = null;
            switch (action.ActionType)
            {
                case ActionType.WebView:
                    model = new WebViewFormActionViewModel(form, action);
                    break;
                case ActionType.DeepLink:
                    model = new DeepLinkFormActionViewModel(form, action);
                    break;
                case ActionType.WorkflowTrigger:
                    model = new WorkflowTriggerFormActionViewModel(form, action);
                    break;
            }
            // An action type outside the three cases leaves model null, so callers must expect a
            // null result.
            return model;
        }
    }
}
