/*
 * Walks BER-encoded bytes (tag, length, contents) one element at a time. ParseElements copies each
 * element's full encoding into a BerElement. For a constructed element, it re-parses the contents
 * into that element's children until a depth limit is reached. ParseObjects walks a window of one
 * shared array. It maps SEQUENCE, SET and constructed context-specific elements to container nodes
 * whose children are parsed from the same array, and keeps every other element as raw encoded
 * bytes. Both walks stop silently at the first truncated or out-of-range header and keep the
 * elements already added.
 */
using Mivoza.Pdf.DigitalSignatures.Asn1;

namespace Mivoza.Pdf.NetStandard
{
    internal class BerReader
    {
        public BerReader()
        {
        }

        /// <summary>
        /// A depth of 0 yields an empty list, and 1 parses only the top level with no children.
        /// Each extra level allows one more level of nesting.
        /// </summary>
        internal static System.Collections.Generic.List<BerElement> ParseElements(byte[] categoryInstance, int fontEnabled)
        {
            System.Collections.Generic.List<BerElement> list = new System.Collections.Generic.List<BerElement>();
            ParseElements(categoryInstance, list, 0, fontEnabled);
            return list;
        }


        /// <summary>
        /// The third argument is the current depth and the fourth is the limit. i walks the input
        /// and i2 marks the start of the current element, so i - i2 is first the identifier length
        /// and later the full encoded length.
        /// </summary>
        private static void ParseElements(byte[] categoryInstance, System.Collections.Generic.List<BerElement> fontEnabled, int userDataCollection, int rootId)
        {
            // if this is max level of subtags
            // then return;
            if (userDataCollection >= rootId) return;


            int i = 0;
            int i2 = 0;
            while (i < categoryInstance.Length)
            {
                // Bit 0x20 of the first identifier byte marks a constructed element, whose
                // contents are themselves BER elements.
                bool bVal0 = (categoryInstance[i] & 0x20) != 0;

                // When the low five bits are all set, the tag number continues in the following
                // bytes. Each of those bytes has bit 0x80 set except the last. The loop stops on
                // that last byte and the step below moves past it.
                if ((categoryInstance[i] & 0x1F) == 0x1F)
                {
                    do
                    {
                        i++;
                    } while ((i < categoryInstance.Length) && ((categoryInstance[i] & 0x80) != 0));
                }

                i = i + 1;

                if (i >= categoryInstance.Length) return;

                // The tag id is the identifier bytes read as one big-endian integer, e.g. 0x30
                // gives 48 and 0x9F 0x1F gives 0x9F1F.
                int tagIdFromPos = ReadBigEndianInt(categoryInstance, i2, i - i2);

                bool bVal1 = (categoryInstance[i] & 0x80) != 0;
                // With bit 0x80 set, the low five bits count the length bytes that follow, and
                // parsing stops if those bytes run past the input. Otherwise the byte itself is
                // the length. E.g. 0x82 0x01 0x00 gives 256 and 0x05 gives 5.
                if (bVal1 && (categoryInstance[i] & 0x1F) > categoryInstance.Length - i - 1) return;
                int tagLen = bVal1 ? ReadBigEndianInt(categoryInstance, i + 1, categoryInstance[i] & 0x1F) : categoryInstance[i];
                i = bVal1 ? i + (categoryInstance[i] & 0x1F) + 1 : i + 1;

                // A negative length comes from integer overflow in ReadBigEndianInt. Both that
                // case and contents longer than the remaining input end the walk.
                if (tagLen < 0 || tagLen > categoryInstance.Length - i) return;

                i = i + tagLen;

                byte[] buffer2 = new byte[i - i2];
                System.Array.Copy(categoryInstance, i2, buffer2, 0, i - i2);

                // The third argument, i - tagLen - i2, is the header length, i.e. where the
                // contents begin within buffer2.
                BerElement tag = new BerElement(tagIdFromPos, tagLen, i - tagLen - i2, buffer2);

                fontEnabled.Add(tag);

                // The child walk gets tag.Contents rather than the parent array, so its offsets
                // start at zero again.
                if (bVal0) ParseElements(tag.Contents, tag.Children, userDataCollection + 1, rootId);

                i2 = i;
            }
        }


        /// <summary>
        /// Folds count bytes from the start index into an int, most significant byte first; e.g.
        /// 0x01 0x02 gives 258. Zero bytes give 0. Four bytes with a high first byte, or more than
        /// four bytes, can overflow and go negative.
        /// </summary>
        private static int ReadBigEndianInt(byte[] categoryInstance, int fontEnabled, int userDataCollection)
        {
            int value = 0;

            for (int i = 0; i < userDataCollection; i++)
            {
                value = (value << 8) | categoryInstance[fontEnabled + i];
            }

            return value;
        }


        /// <summary>
        /// Parses the whole array as one window into a new list.
        /// </summary>
        internal static System.Collections.Generic.List<Asn1Object> ParseObjects(byte[] categoryInstance)
        {
            System.Collections.Generic.List<Asn1Object> list = new System.Collections.Generic.List<Asn1Object>();

            ParseObjects(categoryInstance, 0, categoryInstance.Length, list);

            return list;
        }


        /// <summary>
        /// Same walk as ParseElements, limited to the window from offset for length bytes (clamped to
        /// the buffer end), but builds typed nodes instead of raw slices and always recurses fully.
        /// </summary>
        internal static void ParseObjects(byte[] categoryInstance, int fontEnabled, int userDataCollection, System.Collections.Generic.List<Asn1Object> rootId)
        {
            // i1 walks the window, i2 marks the start of the current element and ib holds the last
            // identifier byte read.
            int i1 = fontEnabled;
            int i2 = fontEnabled;
            int ib = 0;
            int end = fontEnabled + userDataCollection;

            // Clamping keeps a length that runs past the array from indexing out of bounds; bytes
            // beyond the window are never read.
            if (end > categoryInstance.Length) end = categoryInstance.Length;

            while (i1 < end)
            {
                bool bVal0 = (categoryInstance[i1] & 0x20) != 0;

                if ((categoryInstance[i1] & 0x1F) == 0x1F)
                {
                    do
                    {
                        // Unlike ParseElements, a multi-byte tag number that reaches the window
                        // end stops the walk at once.
                        if (i1 + 1 >= end) return;
                        ib = categoryInstance[++i1];
                    } while ((ib & 0x80) != 0);
                }

                i1 = i1 + 1;

                if (i1 >= end) return;

                BerTag tagId = (BerTag)ReadBigEndianInt(categoryInstance, i2, i1 - i2);

                // The constructed bit is cleared so the switch compares the tag without it.
                if (bVal0) tagId &= ~(BerTag)0x20;

                bool bVal1 = (categoryInstance[i1] & 0x80) != 0;

                int tagLen;

                if (bVal1)
                {
                    if ((categoryInstance[i1] & 0x1F) > end - i1 - 1) return;
                    tagLen = ReadBigEndianInt(categoryInstance, i1 + 1, categoryInstance[i1] & 0x1F);
                }
                else
                {
                    tagLen = categoryInstance[i1];
                }

                i1 = bVal1 ? i1 + (categoryInstance[i1] & 0x1F) + 1 : i1 + 1;

                if (tagLen < 0 || tagLen > end - i1) return;

                // iTemp keeps the start of the contents, and i1 moves past them so the next
                // iteration starts at the following element.
                int iTemp = i1;
                i1 = i1 + tagLen;

                switch (tagId)
                {
                    case BerTag.Sequence:
                        {
                            Asn1Sequence array = new Asn1Sequence();
                            rootId.Add(array);
                            // Children are parsed from the same array within the contents window,
                            // without copying. A primitive encoding leaves the container empty.
                            if (bVal0) ParseObjects(categoryInstance, iTemp, tagLen, array.PublishServer);
                        }
                        break;
                    case BerTag.Set:
                        {
                            Asn1Set dictionary = new Asn1Set();
                            rootId.Add(dictionary);
                            if (bVal0) ParseObjects(categoryInstance, iTemp, tagLen, dictionary.PublishServer);
                        }
                        break;
                    default:

                        // Bit 0x80 of the identifier marks the context-specific class. For a
                        // constructed element, the low four bits become its tag number, e.g. 0xA3
                        // gives 3.
                        if (bVal0 && ((tagId & (BerTag)0x80) == (BerTag)0x80))
                        {
                            Asn1ContextSpecificSequence ctag = new Asn1ContextSpecificSequence((int)tagId & (int)0x0F);
                            rootId.Add(ctag);
                            ParseObjects(categoryInstance, iTemp, tagLen, ctag.PublishServer);
                        }
                        else
                        {
                            // Every other element, including primitive context-specific ones,
                            // keeps its full encoding (header and contents) from i2 to i1.
                            byte[] buffer2 = new byte[i1 - i2];
                            System.Array.Copy(categoryInstance, i2, buffer2, 0, i1 - i2);

                            Asn1EncodedData cTag = new Asn1EncodedData(buffer2);
                            rootId.Add(cTag);
                        }

                        break;
                }

                i2 = i1;
            }
        }
    }
}
