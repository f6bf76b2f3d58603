/*
 * Holds one action definition: an id and name, an ActionType, a general Url plus separate Android,
 * iOS, Windows and web URLs, HP measure settings, a list of ActionMappingDef entries and an
 * optional workflow id. It carries no serialization attributes or logic, so a serializer with
 * default settings sees the property names exactly as written.
 */
using System;
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class ActionDef
    {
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

        public virtual ActionType ActionType
        {
            get;
            set;
        }

        public virtual string Url
        {
            get;
            set;
        }

        public virtual string AndroidUrl
        {
            get;
            set;
        }

        public virtual string iOSUrl
        {
            get;
            set;
        }

        public virtual string WindowsUrl
        {
            get;
            set;
        }

        public virtual string WebUrl
        {
            get;
            set;
        }

        public virtual string HPMeasureOption
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so an action without a measure field holds null here rather than Guid.Empty.
        /// </summary>
        public virtual Guid? HPMeasureFieldId
        {
            get;
            set;
        }

        public virtual List<ActionMappingDef> Mapping
        {
            get;
            set;
        }

        public virtual Guid? WorkflowId
        {
            get;
            set;
        }
    }
}
