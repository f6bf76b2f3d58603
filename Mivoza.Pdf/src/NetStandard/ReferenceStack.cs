using System;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// AllowMultiple lets one target carry several instances. Inherited = false keeps derived types
    /// from picking it up.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Enum |
       AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Parameter |
       AttributeTargets.Property | AttributeTargets.Struct, AllowMultiple = true, Inherited = false)]
    public class ReferenceStack : Attribute
    {
        /// <summary>
        /// All three flags default to true and Feature defaults to "default".
        /// </summary>
        private bool _applyToMembers = true;
        private bool _exclude = true;
        private string _feature = "default";
        private bool _strip = true;

        public ReferenceStack() { }

        public bool Exclude
        {
            get { return _exclude; }
            set { _exclude = value; }
        }

        public string Feature
        {
            get { return _feature; }
            set { _feature = value; }
        }

        public bool ApplyToMembers
        {
            get { return _applyToMembers; }
            set { _applyToMembers = value; }
        }

        public bool StripAfterObfuscation
        {
            get { return _strip; }
            set { _strip = value; }
        }
    }
}
