/*
 * Pairs a Guid identifier with a formula string, with no serialization attributes.
 */
using System;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class AutoTag
    {
        public Guid Id { get; set; }

        public string Formula { get; set; }
    }
}
