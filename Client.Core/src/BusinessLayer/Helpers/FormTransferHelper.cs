/*
 * Reassigns a form to an employee or a group, appends a transfer history entry and marks the form
 * for update.
 */
using System;
using System.Collections.Generic;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Shared.Types;

namespace Client.Core.BusinessLayer.Helpers
{
    public class FormTransferHelper
    {
        public FormViewModel TransferForm(FormViewModel form, Guid? destId, TransferType transferType)
        {
            if (form.TransferHistory == null)
            {
                form.TransferHistory = new List<TransferHistoryDef>();
            }
            // The entry is written before the owner fields change, so SourceId captures the
            // previous owner, with employee taking precedence over group; the history list is
            // created on first use.
            form.TransferHistory.Add(new TransferHistoryDef
            {
                SourceId = (form.EmployeeId ?? form.GroupId),
                DestId = destId,
                Date = Dates.Format(DateTimeOffset.UtcNow),
                Type = (int)transferType
            });
            // Exactly one owner field is set afterwards, and the other is cleared.
            if (transferType == TransferType.Employee)
            {
                form.EmployeeId = destId;
                form.GroupId = null;
            }
            else
            {
                form.EmployeeId = null;
                form.GroupId = destId;
            }
            form.LastUpdatedDate = Dates.Format(DateTimeOffset.UtcNow);
            form.Operation = Operations.Update;
            return form;
        }

        public enum TransferType
        {
            Employee,
            Group
        }
    }
}
