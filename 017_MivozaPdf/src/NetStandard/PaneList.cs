using System;
using System.Collections.Generic;
using Mivoza.Pdf.DigitalSignatures.Asn1;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Reads BER/DER data (signature contents, certificate extensions) into ASN.1 elements.
    /// Reading stops at the end of the data or at a zero identifier octet, the padding after a
    /// signature's contents.
    /// </summary>
    internal static class PaneList
    {
        /// <summary>
        /// Reads the elements into a tree, down to maxDepth levels of constructed elements.
        /// </summary>
        internal static List<AssistantList> RebuildControl(byte[] data, int maxDepth)
        {
            int position = 0;
            return ReadElements(data, ref position, data.Length, maxDepth, false);
        }

        /// <summary>
        /// Turns the tree into typed elements: sequences, sets, context-specific constructed
        /// elements, integers, object identifiers, octet strings and nulls; any other element is
        /// kept as its encoded bytes.
        /// </summary>
        internal static void SearchPlugin(List<AssistantList> nodes, List<Asn1Object> result)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                result.Add(ToObject(nodes[i], true));
            }
        }

        /// <summary>
        /// Reads the elements with every primitive element kept as its encoded bytes, as the
        /// extension readers look at them.
        /// </summary>
        internal static List<Asn1Object> BuildBuilder(byte[] data)
        {
            List<Asn1Object> result = new List<Asn1Object>();
            List<AssistantList> nodes = RebuildControl(data, 999);
            for (int i = 0; i < nodes.Count; i++)
            {
                result.Add(ToObject(nodes[i], false));
            }
            return result;
        }

        private static Asn1Object ToObject(AssistantList node, bool typed)
        {
            if (node.Children != null)
            {
                List<Asn1Object> children;
                Asn1Object container;
                if (node.Tag == (int)Asn1Tag.Set)
                {
                    Asn1Set set = new Asn1Set();
                    children = set.PublishServer;
                    container = set;
                }
                else if ((node.Tag & 0xC0) == 0x80)
                {
                    Asn1ContextSpecificSequence context = new Asn1ContextSpecificSequence(node.Tag, false);
                    children = context.PublishServer;
                    container = context;
                }
                else
                {
                    Asn1Sequence sequence = new Asn1Sequence();
                    sequence.tag = (Asn1Tag)node.Tag;
                    children = sequence.PublishServer;
                    container = sequence;
                }
                for (int i = 0; i < node.Children.Count; i++)
                {
                    children.Add(ToObject(node.Children[i], typed));
                }
                return container;
            }

            if (typed)
            {
                switch (node.Tag)
                {
                    case (int)Asn1Tag.Integer:
                        return new Asn1Integer(node.Contents);
                    case (int)Asn1Tag.ObjectIdentifier:
                        return new Asn1ObjectIdentifier(node.Contents);
                    case (int)Asn1Tag.OctetString:
                        return new Asn1OctetString(node.Contents);
                    case (int)Asn1Tag.Null:
                        return new Asn1Null();
                }
            }

            return new Asn1EncodedData(node.Encoded);
        }

        private static List<AssistantList> ReadElements(byte[] data, ref int position, int end, int depth, bool indefinite)
        {
            List<AssistantList> elements = new List<AssistantList>();
            while (position < end)
            {
                if (data[position] == 0)
                {
                    // End-of-contents of an indefinite length, or the zero padding at the end.
                    if (indefinite && position + 1 < end && data[position + 1] == 0)
                    {
                        position += 2;
                    }
                    break;
                }

                AssistantList element = ReadElement(data, ref position, end, depth);
                if (element == null)
                {
                    break;
                }
                elements.Add(element);
            }
            return elements;
        }

        private static AssistantList ReadElement(byte[] data, ref int position, int end, int depth)
        {
            int start = position;
            int tag = data[position++];
            if ((tag & 0x1F) == 0x1F)
            {
                // High tag numbers continue while the high bit is set.
                while (position < end && (data[position] & 0x80) != 0)
                {
                    position++;
                }
                position++;
            }
            if (position >= end)
            {
                return null;
            }

            int lengthByte = data[position++];
            int length = -1;
            if (lengthByte < 0x80)
            {
                length = lengthByte;
            }
            else if (lengthByte > 0x80)
            {
                int count = lengthByte & 0x7F;
                if (count > 4 || position + count > end)
                {
                    return null;
                }
                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | data[position++];
                }
            }

            AssistantList element = new AssistantList();
            element.Tag = tag;
            element.ContentOffset = position - start;

            if (length >= 0)
            {
                if (length > end - position)
                {
                    return null;
                }
                if ((tag & 0x20) != 0 && depth > 0)
                {
                    int childPosition = position;
                    element.Children = ReadElements(data, ref childPosition, position + length, depth - 1, false);
                }
                position += length;
                element.ContentLength = length;
            }
            else
            {
                // Indefinite length: only a constructed element may have one.
                if ((tag & 0x20) == 0)
                {
                    return null;
                }
                element.Children = ReadElements(data, ref position, end, depth - 1, true);
                element.ContentLength = Math.Max(0, position - start - element.ContentOffset - 2);
            }

            element.Encoded = new byte[position - start];
            Array.Copy(data, start, element.Encoded, 0, element.Encoded.Length);
            return element;
        }
    }
}
