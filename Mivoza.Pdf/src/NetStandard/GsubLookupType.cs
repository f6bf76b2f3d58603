using System;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Lookup type numbers used by the type switches and names.
    /// </summary>
    internal class GsubLookupType
    {
        internal const ushort Single = 1;
        internal const ushort Multiple = 2;
        internal const ushort Alternate = 3;
        internal const ushort Ligature = 4;
        internal const ushort Context = 5;
        internal const ushort ChainingContext = 6;
        internal const ushort ExtensionSubstitution = 7;
        internal const ushort ReverseChainingContextSingle = 8;

        public GsubLookupType()
        {
        }
    }
}
