/*
 * Plain data object carrying two string properties, TemplateProperty and WebViewProperty, each
 * tagged with a short DataMember name.
 */
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class ActionMappingDef
    {
        [DataMember(Name="fp", EmitDefaultValue=false)]
        public virtual string TemplateProperty { get; set; }

        [DataMember(Name="wvp", EmitDefaultValue = false)]
        public virtual string WebViewProperty { get; set; }

    }

}
