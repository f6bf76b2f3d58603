/*
 * Holds a fixed table of built-in service accounts, each a GUID plus a display name keyed by
 * SystemUserName, and lets callers test or resolve a GUID against it. IsSystemUser and GetById
 * both scan the table's values by Id rather than using the key, so a caller holding only the GUID
 * can use them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrabeRia.Common.Utilities.Helpers
{
    public static class SystemUserHelper
    {
        /// <summary>
        /// Display names are not unique: WorkflowService, Tools and GenericSystem all show as
        /// "System", so only Id tells those entries apart.
        /// </summary>
        public static readonly IReadOnlyDictionary<SystemUserName, SystemUser> SystemUsers = new Dictionary<SystemUserName, SystemUser>
        {
            {SystemUserName.Api, new SystemUser(Guid.Parse("8e6651c5-9194-4a39-a55e-b22fed9ac8d8"),"API")},
            {SystemUserName.IntegrationHub, new SystemUser(Guid.Parse("54fe80cd-1e5c-49ba-b601-066c858c6a17"), "Workflow")},
            {SystemUserName.TemplateEvents, new SystemUser(Guid.Parse("6a7d9449-ad85-4d43-a060-b1f1672c37e3"), "Template Event")},
            {SystemUserName.WorkflowService, new SystemUser(Guid.Parse("c45d2510-c1a7-4a80-b724-b3b77a89fdb6"), "System")},
            {SystemUserName.Tools, new SystemUser(Guid.Parse("c39ab40a-8cc5-4d9a-bcca-55b3010e0277"), "System")},
            {SystemUserName.SpecialAccess, new SystemUser(Guid.Parse("57a9b34b-6052-4578-a658-4efb2780af7e"), "DrabeRia Administrator")},
            {SystemUserName.GenericSystem, new SystemUser(Guid.Parse("4d702357-b55a-4db9-b899-c3077f58681b"), "System")},
        };

        public static bool IsSystemUser(Guid id)
        {
            return SystemUsers.Values.Any(x => x.Id == id);
        }

        public static SystemUser GetById(Guid id)
        {
            // Returns null when no entry has this id; the ids in the table are all distinct, so at
            // most one entry can match.
            return SystemUsers.Values.FirstOrDefault(x => x.Id == id);
        }
    }

    public class SystemUser
    {
        public Guid Id { get; }
        public string DisplayName { get; }
        public SystemUser(Guid id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }
    }

    public enum SystemUserName
    {
        Api,
        IntegrationHub,
        TemplateEvents,
        WorkflowService,
        Tools,
        SpecialAccess,
        GenericSystem,
    }
}
