/*
 * Holds a PDF string as text (uriMap), raw bytes (syncObjectSet), or both, and writes it as a
 * parenthesized literal string. Save prefers the bytes when present and otherwise encodes the text
 * with PdfValueConverter.EncodeTextString. It passes the result through the context's security
 * handler and hands it to ConnectComponent for escaping. Setting Value drops any bytes so that the
 * text becomes the sole source, while the bytes can be set internally without touching the text.
 */
namespace Mivoza.Pdf.Core.Cos
{

    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using Mivoza.Pdf.NetStandard;

    /// <summary>
    /// Represents a PDF COS string object.
    /// </summary>
    public class PdfCosString : PdfCosObject
    {
        #region Fields

        /// <summary>
        /// Text form; ToString returns it directly, so it is null for a string built only from
        /// bytes.
        /// </summary>
        private string uriMap;
        /// <summary>
        /// Raw bytes; when non-null they take precedence over the text on save.
        /// </summary>
        private byte[] syncObjectSet;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfCosString"/> class.
        /// </summary>
        public PdfCosString()
        {
            // Each constructor chains here, so every instance is tagged as a String object.
            this.wrapperInstance = PdfCosObjectType.String;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfCosString"/> class.
        /// </summary>
        /// <param name="value">The string value.</param>
        public PdfCosString(string value)
            : this()
        {
            this.uriMap = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfCosString"/> class.
        /// </summary>
        /// <param name="value">The binary value.</param>
        internal PdfCosString(byte[] value) : this()
        {
            this.syncObjectSet = value;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the string this <see cref="PdfCosString"/> value.
        /// </summary>
        public string Value
        {
            get
            {
                return this.uriMap;
            }
            set
            {
                this.uriMap = value;
                // Clearing the bytes keeps Save from writing old binary content in place of the
                // new text.
                this.syncObjectSet = null;
                this.RemoveDisk();
            }
        }

        /// <summary>
        /// Gets or sets the binary value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte[] BinaryValue
        {
            get { return this.syncObjectSet; }
            // Setting bytes leaves the text unchanged, so Value may then differ from what Save
            // writes.
            internal set { this.syncObjectSet = value; }
        }

        #endregion

        #region Methods and implementation

        public override string ToString()
        {
            return this.uriMap;
        }

        internal override void Save(PdfSaveContext saveContext, long objectNumber)
        {
            // The text is encoded first and then discarded when bytes exist; for example, text "A"
            // with bytes {0x41, 0x42} writes the two bytes.
            byte[] bytes = PdfValueConverter.EncodeTextString(this.uriMap);
            if(this.syncObjectSet != null)
            {
                bytes = this.syncObjectSet;
            }
            // When no bytes result, encryption is skipped and ConnectComponent writes an empty
            // literal "()".
            if(bytes != null)
            {
                // Encryption uses the passed object number with generation 0, whatever security
                // handler the context holds.
                bytes = saveContext.SecurityHandler.UnregisterToolbar(bytes, (int)objectNumber, 0);
            }

            this.ConnectComponent( saveContext.Stream,bytes);
        }

        /// <summary>
        /// Writes bytes as a literal string: each line feed, carriage return, tab, backspace, form
        /// feed, backslash or parenthesis becomes a backslash escape, and every other byte,
        /// non-ASCII included, is copied as is. For example, the bytes a, (, b and a line feed
        /// become (a\(b\n).
        /// </summary>
        internal void ConnectComponent(Stream stream, byte[] bytes)
        {
            stream.WriteByte((byte)'(');
            if(bytes != null)
            {
                for(int i = 0; i < bytes.Length; i++)
                {
                    if(bytes[i] == '\n')
                    {
                        stream.WriteByte((byte)'\\');
                        stream.WriteByte((byte)'n');
                    }
                    else if(bytes[i] == 0x0D)
                    {
                        stream.WriteByte((byte)'\\');
                        stream.WriteByte((byte)'r');
                    }
                    else if(bytes[i] == '\t')
                    {
                        stream.WriteByte((byte)'\\');
                        stream.WriteByte((byte)'t');
                    }
                    else if(bytes[i] == '\b')
                    {
                        stream.WriteByte((byte)'\\');
                        stream.WriteByte((byte)'b');
                    }
                    else if(bytes[i] == '\f')
                    {
                        stream.WriteByte((byte)'\\');
                        stream.WriteByte((byte)'f');
                    }
                    else if(bytes[i] == '\\')
                    {
                        stream.WriteByte((byte)'\\');
                        stream.WriteByte((byte)'\\');
                    }
                    else if(bytes[i] == '(')
                    {
                        stream.WriteByte((byte)'\\');
                        stream.WriteByte((byte)'(');
                    }
                    else if(bytes[i] == ')')
                    {
                        stream.WriteByte((byte)'\\');
                        stream.WriteByte((byte)')');
                    }
                    else
                    {
                        stream.WriteByte(bytes[i]);
                    }
                }
            }
            stream.WriteByte((byte)')');
        }

        #endregion

        /// <summary>
        /// Text uses ordinal string equality, so two strings with null text and null bytes match,
        /// while one with bytes and one without never do.
        /// </summary>
        protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            PdfCosString str = objectToMatch as PdfCosString;
            if(str == null)
            {
                return false;
            }


            // Matching compares both the text values and the binary content.
            return str.Value == this.Value
                && (this.syncObjectSet == null ? str.syncObjectSet == null : str.syncObjectSet != null && this.syncObjectSet.SequenceEqual(str.syncObjectSet));
        }

        /// <summary>
        /// Cloning the array means later edits to one instance's bytes do not show up in the other.
        /// </summary>
        internal override PdfCosObject ViewAssistant()
        {
            // The copy carries the text value and a copy of any binary content.
            return new PdfCosString(this.uriMap) { syncObjectSet = this.syncObjectSet == null ? null : (byte[])this.syncObjectSet.Clone() };
        }
    }
}
