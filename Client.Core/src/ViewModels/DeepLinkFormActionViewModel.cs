/*
 * Custom form action that hands its ActionDef and form to
 * CustomActionManager.HandleDeepLinkRequest when executed; the whole ActionDef is kept because the
 * base class stores only its id and name.
 */
using System;
using System.Threading.Tasks;
using DrabeRia.Common.Contracts.Shared.Types;
using Client.Core.FormActions;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;

namespace Client.Core.ViewModels
{
    public class DeepLinkFormActionViewModel : FormActionViewModel
    {
        
        public DeepLinkFormActionViewModel(FormViewModel form, ActionDef action) : base(form, action)
        {
            this.Action = action;            
        }
        private ActionDef Action { get; set; }

        public async override Task Execute(ActionContext context)
        {
            await Services.Get<CustomActionManager>().HandleDeepLinkRequest(this.Action, this.Form);
        }
    }
}
