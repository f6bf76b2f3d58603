/*
 * Holds one cmap encoding record: the platform ID, encoding ID and subtable offset read by
 * ListWindow. It also holds the format, language and code-to-glyph map that OtfCmapTable fills in
 * when it parses the subtable. ListWindow also derives a PdfFontEncoding from the two IDs through
 * SelectBuilder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Mivoza.Pdf.Core.Encodings;
using System.ComponentModel;

namespace Mivoza.Pdf.Graphics.Fonts.Otf
{
    /// <summary>
    /// <para>This table has the information for an encoding of a font.
    /// The organization of an encoding table will depend on its format.
    /// </para>
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class OtfEncodingRecordTable : OtfTable
    {
        /// <summary>
        /// <para>Platform ID.
        /// </para>
        /// </summary>
        /// <remarks>
        /// <value>Unsigned 2-byte integer.</value>
        /// </remarks>
        private UInt16 platformID;

        /// <summary>
        /// <para>Platform-specific encoding.
        /// </para>
        /// </summary>
        /// <remarks>
        /// <value>Unsigned 2-byte integer.</value>
        /// </remarks>
        private UInt16 encodingID;

        /// <summary>
        /// <para>Byte offset from beginning of table to the subtable for this encoding.
        /// </para>
        /// </summary>
        /// <remarks>
        /// <value>Unsigned 4-byte integer.</value>
        /// </remarks>
        private UInt32 subtableOffset;

        /// <summary>
        /// <para>Format number of the subtable.
        /// </para>
        /// </summary>
        /// <remarks>
        /// <value>Unsigned 2-byte integer.</value>
        /// </remarks>
        private UInt16 subtableformat;

        /// <summary>
        /// <para>Language of the subtable.
        /// </para>
        /// </summary>
        /// <remarks>
        /// <value>Unsigned 2-byte integer.</value>
        /// </remarks>
        private UInt16 language;

        /// <summary>
        /// <para>This is the encoding.
        /// </para>
        /// </summary>
        private PdfFontEncoding encoding;

        /// <summary>
        /// <para>Encoding map.
        /// </para>
        /// </summary>
        private Dictionary<Int32, Int32> encodingMap;

        /// <summary>
        /// The map is created empty here so the cmap parser can add entries straight away.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public OtfEncodingRecordTable()
        {
            encodingMap = new Dictionary<int, int>();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public UInt16 PlatformID

        {
            get { return platformID; }

            set { platformID = value; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public UInt16 EncodingID

        {
            get { return encodingID; }

            set { encodingID = value; }
        }

        /// <summary>
        /// OtfCmapTable adds this offset to the cmap table's start position, not to the start of
        /// the stream.
        /// </summary>
        internal UInt32 FreeWindow

        {
            get { return subtableOffset; }

            set { subtableOffset = value; }
        }

        internal UInt16 ReduceDialog

        {
            get { return subtableformat; }

            set { subtableformat = value; }
        }

        internal UInt16 DetachPath

        {
            get { return language; }

            set { language = value; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfFontEncoding Encoding

        {
            get { return encoding; }

            set { encoding = value; }
        }

        /// <summary>
        /// Keys are character codes and values are glyph IDs; formats up to 6 write 16-bit codes,
        /// while format 12 can write larger ones.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Dictionary<Int32, Int32> EncodingMap

        {
            get { return encodingMap; }

            set { encodingMap = value; }
        }

        /// <summary>
        /// Reads the platform ID, encoding ID and subtable offset, in that order, from the current
        /// position and leaves the stream just past them. The bounds check runs only when length is
        /// positive.
        /// </summary>
        internal static OtfEncodingRecordTable ListWindow(Stream stream, Int32 length)
        {
            Int64 start = stream.Position;

            OtfEncodingRecordTable record = new OtfEncodingRecordTable();
            if (length > 0)
            {
                record.IsValid = start + length <= stream.Length;
            }

            record.platformID = DisposeBitmap(stream, ref record.isValid);
            record.encodingID = DisposeBitmap(stream, ref record.isValid);
            record.subtableOffset = SortToolbox(stream, ref record.isValid);

            record.Encoding = SelectBuilder(record.platformID, record.encodingID);

            return record;
        }

        /// <summary>
        /// Maps an ID pair to a PdfFontEncoding, returning None for any pair not listed. Platform 0
        /// gives Unicode for every encoding ID of -1 or more, platform 1 gives MacRoman only for ID
        /// 0, and platform 2 matches only ID -1.
        /// </summary>
        internal static PdfFontEncoding SelectBuilder(Int32 platformId, Int32 encodingId)
        {
            // ISO platform
            if (platformId == 2)
            {
                if (encodingId == -1)
                {
                    return PdfFontEncoding.Unicode;
                }
            }

            // Unicode platform
            if (platformId == 0)
            {
                if (encodingId == -1 || encodingId >= 0)
                {
                    return PdfFontEncoding.Unicode;
                }
            }

            // MacOS platform

            if (platformId == 1)
            {
                if (encodingId == 0)
                {
                    return PdfFontEncoding.MacRoman;
                }
            }

            // Microsoft platform

            if (platformId == 3)
            {
                // On platform 3, ID 0 gives the symbol encoding, IDs 1 and 10 both give Unicode,
                // and 2 through 6 select ShiftJis, GB2312, Big5, Wansung and Johab.
                if (encodingId == 0)
                {
                    return PdfFontEncoding.MicrosoftSymbol;
                }
            }

            if (platformId == 3)
            {
                if (encodingId == 10)
                {
                    return PdfFontEncoding.Unicode;
                }
            }

            if (platformId == 3)
            {
                if (encodingId == 1)
                {
                    return PdfFontEncoding.Unicode;
                }
            }

            if (platformId == 3)
            {
                if (encodingId == 2)
                {
                    return PdfFontEncoding.ShiftJis;
                }
            }

            if (platformId == 3)
            {
                if (encodingId == 3)
                {
                    return PdfFontEncoding.GB2312;
                }
            }

            if (platformId == 3)
            {
                if (encodingId == 4)
                {
                    return PdfFontEncoding.Big5;
                }
            }

            if (platformId == 3)
            {
                if (encodingId == 5)
                {
                    return PdfFontEncoding.Wansung;
                }
            }

            if (platformId == 3)
            {
                if (encodingId == 6)
                {
                    return PdfFontEncoding.Johab;
                }
            }

            return PdfFontEncoding.None;
        }
    }
}
