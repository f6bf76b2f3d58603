/*
 * Custom form action that defers its work: Execute stores a queued form action in the local
 * database and tells the user by toast, rather than running the action right away.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DrabeRia.Common.Contracts.Shared.Types;
using Client.Core.FormActions;
using Client.Core.Helpers;
using Client.Core.BusinessLayer;
using Client.Core.DataLayer;

namespace Client.Core.ViewModels
{
    public class WorkflowTriggerFormActionViewModel : FormActionViewModel
    {
        
        public WorkflowTriggerFormActionViewModel(FormViewModel form, ActionDef action) : base(form, action)
        {
            this.Action = action;            
        }
        private ActionDef Action { get; set; }

        /// <summary>
        /// Each run queues a new entry with a fresh Guid, the form's id and the action id. It needs
        /// Form to be non-null, which the form-based constructor provides. No await occurs, so it
        /// returns an already completed task.
        /// </summary>
        public override Task Execute(ActionContext context)
        {
            //Queue the Form Action
            Services.Get<Database>().AddQueuedFormAction(new DataAccessLayer.QueuedFormAction() { Id = Guid.NewGuid(), FormId = this.Form.Id, ActionId = this.Action.Id });

            //NOTIFY THE USER THAT THIS IS HAPPENING
            Services.Get<NotificationManager>().ShowToast(JargonManager.FORM_ACTION, string.Format(JargonManager.FORM_ACTION_QUEUED, this.Action.Name));

            return Task.CompletedTask;
        }
    }
}
