/*
 * Data-contract record pairing a JargonKey with a Value and a Language under one-letter keys, plus
 * a soft-delete flag. Null strings and a Guid.Empty id are omitted.
 */
using System;
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class JargonExceptionDef
    {
        [DataMember(Name = "i", EmitDefaultValue = false)]
        public Guid Id { get; set; }

        [DataMember(Name = "k", EmitDefaultValue = false)]
        public string JargonKey { get; set; }

        [DataMember(Name = "v", EmitDefaultValue = false)]
        public string Value { get; set; }

        [DataMember(Name = "l", EmitDefaultValue = false)]
        public string Language { get; set; }

        /// <summary>
        /// The field carries the DataMember; the setter turns false and null into null, so only
        /// true is ever emitted as "d".
        /// </summary>
        [DataMember(Name = "d", EmitDefaultValue = false)]
        private bool? _deleted = null;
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
    }
}
