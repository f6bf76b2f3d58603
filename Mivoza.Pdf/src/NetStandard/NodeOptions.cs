using System;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    ///     Instructs obfuscation tools to take the specified actions for an assembly, type or member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Delegate | AttributeTargets.Field |
                    AttributeTargets.Enum | AttributeTargets.Event |
                    AttributeTargets.Interface | AttributeTargets.Method |
                    AttributeTargets.Parameter | AttributeTargets.Property |
                    AttributeTargets.Struct | AttributeTargets.Assembly |
                    AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public class NodeOptions : Attribute
    {
        #region Fields

        /// <summary>
        /// Defaults: a bare attribute excludes the element and its members for the "default"
        /// feature and is removed afterwards. AllowMultiple allows one instance per feature.
        /// Inherited = false keeps derived types from picking it up.
        /// </summary>
        private bool _applyToMembers = true;
        private bool _exclude = true;
        private string _feature = "default";
        private bool _strip = true;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="NodeOptions" /> class.
        /// </summary>
        public NodeOptions()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets a value indicating whether obfuscation should be skipped for this element.
        /// </summary>
        public bool Exclude
        {
            get { return _exclude; }
            set { _exclude = value; }
        }

        /// <summary>
        ///     Gets or sets a comma seperated list of features for which this attribute's value is applicable. The default value
        ///     is "default".
        /// </summary>
        public string Feature
        {
            get { return _feature; }
            set { _feature = value; }
        }

        /// <summary>
        ///     Gets or sets a value to determine whether the <see cref="Exclude" /> property value is applicable for the
        ///     specified elements only or if it should be applied to appropriate code members also...
        /// </summary>
        public bool ApplyToMembers
        {
            get { return _applyToMembers; }
            set { _applyToMembers = value; }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the attribute should be removed after processing.
        /// </summary>
        public bool StripAfterObfuscation
        {
            get { return _strip; }
            set { _strip = value; }
        }

        #endregion
    }
}
