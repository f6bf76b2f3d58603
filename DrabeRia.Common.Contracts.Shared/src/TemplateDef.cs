/*
 * Template record extending DefModel: identity and version, default form names, visibility, print
 * and PDF settings, fields, pages, data layouts, actions, folder, files, sync level, identifier
 * field, auto tags and named functions. Deleted follows the same rule as the data-contract types
 * and stores only true, though here _deleted carries no DataMember.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class TemplateDef : DefModel
    {
        /// <summary>
        /// Backing field for Deleted; it holds true or null and never false, because the setter
        /// collapses every other value to null.
        /// </summary>
        private bool? _deleted = null;

        public virtual Guid Id
        {
            get;
            set;
        }

        public virtual string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Both VersionId and VersionNumber are nullable, so either one can be absent.
        /// </summary>
        public virtual Guid? VersionId
        {
            get;
            set;
        }

        public int? VersionNumber { get; set; }

        public virtual string DefaultFormName
        {
            get;
            set;
        }

        public virtual string RawDefaultFormName
        {
            get;
            set;
        }

        public virtual bool HideTemplate
        {
            get;
            set;
        }

        public virtual List<PrintConfigDef> PrintConfigs
        {
            get;
            set;
        }

        public virtual bool PdfExportUseVisible
        {
            get;
            set;
        }

        public virtual Guid FileId
        {
            get;
            set;
        }

        public virtual List<FieldDef> Fields
        {
            get;
            set;
        }

        public virtual List<PageDef> Pages
        {
            get;
            set;
        }

        public virtual List<DataLayoutDef> DataLayouts
        {
            get;
            set;
        }

        public virtual List<ActionDef> Actions
        {
            get;
            set;
        }

        public virtual string FolderName
        {
            get;
            set;
        }

        public virtual Guid? FolderId
        {
            get;
            set;
        }

        public virtual List<FileDef> Files
        {
            get;
            set;
        }

        public virtual int SyncLevel
        {
            get;
            set;
        }

        [DataMember(Name = "lu", EmitDefaultValue = false)]
        public virtual string LastUpdatedDate { get; set; }

        public virtual Guid? IdentifierFieldId
        {
            get;
            set;
        }

        /// <summary>
        /// Assigning false clears the flag: after Deleted = false, reading Deleted gives null.
        /// </summary>
        public virtual bool? Deleted
        {
            get { return _deleted; }
            set
            {
                if (value == true)
                {
                    _deleted = true;
                }
                else
                {
                    _deleted = null;
                }
            }
        }

        /// <summary>
        /// Uses the member name "SchemaVersion" as its key, and a value of 0 counts as a default.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int SchemaVersion { get; set; }

        /// <summary>
        /// Both lists stay null unless assigned.
        /// </summary>
        public IList<AutoTag> AutoTags { get; set; }
        public IList<NamedFunction> NamedFunctions { get; set; }

        public string RequiredBackgroundColor { get; set; }
    }
}
