/*
 * Builds an ASN.1 context-specific sequence whose tag is a tag number, with 0x80 optionally added.
 */
namespace Mivoza.Pdf.DigitalSignatures.Asn1 {
    /// <summary>
    /// Provides access to context specific sequence.
    /// </summary>
    public class Asn1ContextSpecificSequence : Asn1Sequence {
        internal Asn1ContextSpecificSequence(int tagNumber, bool addContextFlag = true)
            : base() {
            // For example, tagNumber 3 with the flag gives tag 0x83.
            tag = (Asn1Tag)(addContextFlag == true ? 0x80 + tagNumber : tagNumber);
        }

        internal Asn1ContextSpecificSequence()
            : this(0xA0, false) {

        }

        internal int SplitControl {
            // Keeps the low five bits of the tag, so 0xA3 yields 3.
            get { return ((int)Tag & 0x1F); }
        }
    }
}
