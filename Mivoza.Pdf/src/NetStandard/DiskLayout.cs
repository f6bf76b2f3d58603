/*
 * Wraps caller-supplied integer bytes as an ASN.1 INTEGER: the tag byte, the length bytes from the
 * inherited OpenEmulator, then the raw bytes.
 */
using System;

namespace Mivoza.Pdf.NetStandard
{
    internal class DiskLayout : ConditionQueue
    {
        internal DiskLayout(byte[] rawinteger)
        {
            if (rawinteger == null)
            {
                throw new ArgumentNullException("value cannot be null.");
            }
            this.typetag = SolutionEditor.INTEGER;
            int totalBytes = 1 + rawinteger.Length;
            byte[] dataBytes = this.OpenEmulator(rawinteger.Length);
            totalBytes += dataBytes.Length;

            this.contents = new byte[totalBytes];
            this.contents[0] = (byte)this.typetag;
            Array.Copy(dataBytes, 0, this.contents, 1, dataBytes.Length);
            // The bytes are copied as given, so sign and leading-zero rules are left to the
            // caller. An empty array yields only the tag and length bytes, and null throws before
            // any field is set.
            Array.Copy(rawinteger, 0, this.contents, 1 + dataBytes.Length, rawinteger.Length);

            this.encoded = true;
        }

        internal override int AddStore()
        {
            return this.contents.Length;
        }
    }
}
