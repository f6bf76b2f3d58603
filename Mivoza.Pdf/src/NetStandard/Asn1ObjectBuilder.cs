using System.Collections.Generic;
using Mivoza.Pdf.DigitalSignatures.Asn1;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Turns the BER/DER elements BerReader.FindDialog reads from signature contents
    /// into typed ASN.1 objects.
    /// </summary>
    internal static class Asn1ObjectBuilder
    {
        /// <summary>
        /// Typed objects: sequences, sets, context-specific constructed elements, integers,
        /// object identifiers, octet strings and nulls; any other element is kept as its bytes.
        /// </summary>
        internal static void AddObjects(List<BerElement> elements, List<Asn1Object> result)
        {
            for (int i = 0; i < elements.Count; i++)
            {
                result.Add(ToObject(elements[i], true));
            }
        }

        private static Asn1Object ToObject(BerElement element, bool typed)
        {
            // Only the first identifier octet is used, so each comparison sees the class, the
            // constructed bit and the low tag number together.
            int identifier = element.Encoded[0];
            if (element.IsConstructed)
            {
                List<Asn1Object> children;
                Asn1Object container;
                // Asn1Tag.Set is compared against the whole identifier octet.
                if (identifier == (int)Asn1Tag.Set)
                {
                    Asn1Set set = new Asn1Set();
                    children = set.PublishServer;
                    container = set;
                }
                else if ((identifier & 0xC0) == 0x80)
                {
                    Asn1ContextSpecificSequence context = new Asn1ContextSpecificSequence(identifier, false);
                    children = context.PublishServer;
                    container = context;
                }
                else
                {
                    // Every other constructed element, including application and private classes,
                    // becomes a sequence that keeps its own identifier as tag.
                    Asn1Sequence sequence = new Asn1Sequence();
                    sequence.tag = (Asn1Tag)identifier;
                    children = sequence.PublishServer;
                    container = sequence;
                }
                // Children are built recursively with the same typed flag, so the nesting depth of
                // the input sets the recursion depth.
                for (int i = 0; i < element.Children.Count; i++)
                {
                    children.Add(ToObject(element.Children[i], typed));
                }
                return container;
            }

            // The typed flag only affects primitives; AddObjects always passes true.
            if (typed)
            {
                switch (identifier)
                {
                    case (int)Asn1Tag.Integer:
                        return new Asn1Integer(element.Contents);
                    case (int)Asn1Tag.ObjectIdentifier:
                        return new Asn1ObjectIdentifier(element.Contents);
                    case (int)Asn1Tag.OctetString:
                        return new Asn1OctetString(element.Contents);
                    case (int)Asn1Tag.Null:
                        return new Asn1Null();
                }
            }

            // Other primitives keep their full encoding, header included, not just the contents.
            return new Asn1EncodedData(element.Encoded);
        }
    }
}
