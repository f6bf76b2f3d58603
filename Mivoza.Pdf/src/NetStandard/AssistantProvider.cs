/*
 * Builds the encoded form of an ASN.1 object identifier from a dotted string. The result is the
 * tag byte, then the length bytes that the inherited OpenEmulator returns for the content size,
 * then the arc bytes. It is stored in contents and marked as encoded, so AddStore reports the full
 * size.
 */
using System;
using System.Collections.Generic;

namespace Mivoza.Pdf.NetStandard
{
    internal class AssistantProvider : ConditionQueue
    {
        internal AssistantProvider(string oid)
        {
            this.typetag = SolutionEditor.OID;
            string[] oidbytes = oid.Split('.');
            List<byte> lst = new List<byte>();
            // The first two arcs share one byte, 40 * first + second, so "1.2" gives 42. Fewer
            // than two arcs throws IndexOutOfRangeException, and a non-numeric arc throws
            // FormatException from int.Parse.
            lst.Add((byte)(40 * int.Parse(oidbytes[0]) + int.Parse(oidbytes[1])));
            for (int i = 2; i < oidbytes.Length; i++)
            {
                int olen = lst.Count;
                int id = int.Parse(oidbytes[i]);
                byte ofs = 0x00;
                // Each later arc goes out in base 128, most significant group first, with the high
                // bit set on every byte but the last. Digits are inserted at olen, so 840 gives 72
                // first and then 0x86 in front of it, yielding 0x86 0x48.
                while (id > 127)
                {
                    lst.Insert(olen, (byte)(ofs + id % 128));
                    if (ofs == 0)
                    {
                        ofs = 0x80;
                    }
                    id /= 0x80;
                }
                lst.Insert(olen, (byte)(ofs + id));
            }
            // The length bytes are computed before the tag is inserted, so they count only the arc
            // bytes.
            byte[] add_bytes = this.OpenEmulator(lst.Count);
            lst.Insert(0, (byte)this.typetag);
            lst.InsertRange(1, add_bytes);
            this.contents = lst.ToArray();

            this.encoded = true;
        }

        internal override int AddStore()
        {
            return this.contents.Length;
        }
    }
}
