/*
 * Encodes a DateTime as an ASN.1 UTCTime value. The result is the tag byte, the length bytes from
 * the inherited OpenEmulator, then the ASCII time text, stored in contents and marked as encoded.
 */
using System;

namespace Mivoza.Pdf.NetStandard
{
    internal class ConditionDictionary : ConditionQueue
    {
        internal ConditionDictionary(DateTime timestamp)
        {
            this.typetag = SolutionEditor.UTCTime;
            // The time is converted to UTC first and written as twelve digits plus a trailing Z,
            // so the content is 13 ASCII bytes. The year keeps only two digits, and fractions of a
            // second are dropped.
            string formattedTime = timestamp.ToUniversalTime().ToString("yyMMddHHmmss") + "Z";
            byte[] timeBytes = System.Text.Encoding.ASCII.GetBytes(formattedTime);
            int totalBytes = 1 + timeBytes.Length;
            byte[] dataBytes = this.OpenEmulator(timeBytes.Length);
            totalBytes += dataBytes.Length;

            this.contents = new byte[totalBytes];
            this.contents[0] = (byte)this.typetag;
            System.Array.Copy(dataBytes, 0, this.contents, 1, dataBytes.Length);
            System.Array.Copy(timeBytes, 0, this.contents, 1 + dataBytes.Length, timeBytes.Length);

            this.encoded = true;
        }

        internal override int AddStore()
        {
            return this.contents.Length;
        }
    }
}
