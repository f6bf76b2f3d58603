/*
 * Holds ExtGStateMerger items in an internal, sealed list type.
 */
namespace Mivoza.Pdf.NetStandard
{
    internal sealed class StreamLayout : System.Collections.Generic.List<ExtGStateMerger>
    {
        /// <summary>
        /// A new instance starts as an empty list.
        /// </summary>
        internal StreamLayout(Mivoza.Pdf.DigitalSignatures.Asn1.Asn1Object space)
        {
        }
    }
}
