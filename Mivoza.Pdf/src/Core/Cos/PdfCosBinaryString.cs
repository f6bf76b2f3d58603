/*
 * Wraps a raw byte array as a COS string that prints and saves as uppercase hexadecimal between
 * delimiters. ToString shows the stored bytes as they are, while Save writes whatever the save
 * context's security handler returns for them.
 */
using System;
using System.Text;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Core.Cos
{
    public class PdfCosBinaryString : PdfCosObject
    {
        /// <summary>
        /// May be null. Both ToString and Save then write only an empty pair of delimiters.
        /// </summary>
        private byte[] data;

        public PdfCosBinaryString()
        {
            wrapperInstance = PdfCosObjectType.String;
        }

        public PdfCosBinaryString(byte[] value)
            : this()
        {
            data = value;
        }

        public byte[] Value
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (data != null)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    StringBuilder stringBuilder2 = stringBuilder.AppendFormat("{0:X02}", data[i]);
                }
            }
            return "<" + stringBuilder.ToString() + ">";
        }

        /// <summary>
        /// The bytes go through the save context's SecurityHandler with the object number first. The hex
        /// is written from what that returns, not from the raw data.
        /// </summary>
        internal override void Save(PdfSaveContext saveContext, long objectNumber)
        {
            string text = "0123456789ABCDEF";
            int num = 0;
            byte[] value = saveContext.SecurityHandler.UnregisterToolbar(data, (int)objectNumber, 0);
            saveContext.Stream.WriteByte(60);
            // A null result from the handler writes just the two delimiter bytes.
            if (value != null)
            {
                // Each byte becomes two digits, high nibble first, so 0x5C gives "5C".
                for (int i = 0; i < value.Length; i++)
                {
                    num = ((value[i] >> 4) & 0xF);
                    saveContext.Stream.WriteByte((byte)text[num]);
                    num = (value[i] & 0xF);
                    saveContext.Stream.WriteByte((byte)text[num]);
                }
            }
            saveContext.Stream.WriteByte(62);
        }

        /// <summary>
        /// Returns false for every input, itself included, so arrays or dictionaries that hold a
        /// binary string never match logically.
        /// </summary>
        protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            return false;
        }

        /// <summary>
        /// The copy holds the same byte array reference, so a byte changed through one is seen
        /// through the other.
        /// </summary>
        internal override PdfCosObject ViewAssistant()
        {
            return new PdfCosBinaryString(data);
        }
    }
}
