/*
 * Data-contract employee record under one-letter keys plus a soft-delete flag. Because every
 * member has EmitDefaultValue false, a Guid.Empty Id and null strings are left out of the output.
 */
using System;
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class EmployeeDef
    {
        [DataMember(Name = "i", EmitDefaultValue = false)]
        public Guid Id { get; set; }

        [DataMember(Name = "u", EmitDefaultValue = false)]
        public string Username { get; set; }

        [DataMember(Name = "f", EmitDefaultValue = false)]
        public string FirstName { get; set; }

        [DataMember(Name = "l", EmitDefaultValue = false)]
        public string LastName { get; set; }

        [DataMember(Name = "p", EmitDefaultValue = false)]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// The serializer uses the field directly; the setter maps anything but true to null, so
        /// "d" appears only for deleted employees.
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
