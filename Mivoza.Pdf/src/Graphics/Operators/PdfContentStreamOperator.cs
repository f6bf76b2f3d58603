/*
 * Keeps one static table from operator type to the text of its code, built once in the static
 * constructor and only read afterwards, so all instances share it. A subclass writes its operands
 * and then calls the base ProcessPackage, which appends the code from that table through the token
 * writer. The static helpers run the other direction for parsing: they pack the characters or
 * bytes of a code into an integer and cast it to an operator type. UncheckCommand looks up the
 * code for a type without needing an instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    /// <summary>
    /// Base type for content-stream instructions; it maps each operator type to its code and writes
    /// that code last.
    /// </summary>
    public class PdfContentStreamOperator
    {
        /// <summary>
        /// Every operator type that gets written or passed to OpCode needs an entry here; a missing
        /// type throws KeyNotFoundException.
        /// </summary>
        private static Dictionary<PdfContentStreamOperatorType, string> opCodes;

        /// <summary>
        /// Stays null until the library assigns it through the internal setter; code that
        /// dereferences Context, such as the form lookup in the Do operator, fails while it is
        /// null.
        /// </summary>
        private PdfContentStreamContainer context;

        /// <summary>
        /// This is the key into opCodes, so it alone decides which code text ProcessPackage and
        /// OpCode produce.
        /// </summary>
        private PdfContentStreamOperatorType type;

        /// <summary>
        /// The runtime runs this once, before the first use of the type, so the table is complete
        /// before any lookup. The entries are assigned through the indexer, so a repeated key would
        /// replace the earlier code instead of throwing.
        /// </summary>
        static PdfContentStreamOperator()
        {
            opCodes = new Dictionary<PdfContentStreamOperatorType, string>();
            opCodes[PdfContentStreamOperatorType.CloseFillNonZeroStroke] = "b";
            opCodes[PdfContentStreamOperatorType.FillNonZeroStroke] = "B";
            // Codes that differ only by case or a trailing star are separate entries. Their packed
            // values differ too: "b" is 0x62, "B" is 0x42 and "b*" is 0x62*256 + 0x2A = 0x622A.
            opCodes[PdfContentStreamOperatorType.CloseFillEvenOddStroke] = "b*";
            opCodes[PdfContentStreamOperatorType.FillEvenOddStroke] = "B*";
            opCodes[PdfContentStreamOperatorType.BeginMarkedContentPropertyList] = "BDC";
            opCodes[PdfContentStreamOperatorType.BeginImage] = "BI";
            opCodes[PdfContentStreamOperatorType.BeginMarkedContent] = "BMC";
            opCodes[PdfContentStreamOperatorType.BeginText] = "BT";
            opCodes[PdfContentStreamOperatorType.BeginCompatibilitySection] = "BX";
            opCodes[PdfContentStreamOperatorType.CCurveTo] = "c";
            opCodes[PdfContentStreamOperatorType.ConcatenateMatrix] = "cm";
            opCodes[PdfContentStreamOperatorType.SetFillColorSpace] = "cs";
            opCodes[PdfContentStreamOperatorType.SetStrokeColorSpace] = "CS";
            opCodes[PdfContentStreamOperatorType.SetLineDashPattern] = "d";
            opCodes[PdfContentStreamOperatorType.SetType3GlyphWidth] = "d0";
            opCodes[PdfContentStreamOperatorType.SetType3GlyphWidthAndBoundingBox] = "d1";
            opCodes[PdfContentStreamOperatorType.DisplayXObject] = "Do";
            opCodes[PdfContentStreamOperatorType.DefineMarkedContentPropertyList] = "DP";
            opCodes[PdfContentStreamOperatorType.EndImage] = "EI";
            opCodes[PdfContentStreamOperatorType.EndMarkedContent] = "EMC";
            opCodes[PdfContentStreamOperatorType.EndText] = "ET";
            opCodes[PdfContentStreamOperatorType.EndCompatibilitySection] = "EX";
            opCodes[PdfContentStreamOperatorType.FillNonZero] = "f";
            opCodes[PdfContentStreamOperatorType.FillNonZero2] = "F";
            opCodes[PdfContentStreamOperatorType.FillOddEven] = "f*";
            opCodes[PdfContentStreamOperatorType.SetGrayFill] = "g";
            opCodes[PdfContentStreamOperatorType.SetGrayStroke] = "G";
            opCodes[PdfContentStreamOperatorType.SetGraphicsState] = "gs";
            opCodes[PdfContentStreamOperatorType.CloseSubpath] = "h";
            opCodes[PdfContentStreamOperatorType.SetFlatnessTolerance] = "i";
            opCodes[PdfContentStreamOperatorType.BeginImageData] = "ID";
            opCodes[PdfContentStreamOperatorType.SetLineJoin] = "j";
            opCodes[PdfContentStreamOperatorType.SetLineCap] = "J";
            opCodes[PdfContentStreamOperatorType.SetCmykFill] = "k";
            opCodes[PdfContentStreamOperatorType.SetCmykStroke] = "K";
            opCodes[PdfContentStreamOperatorType.LineTo] = "l";
            opCodes[PdfContentStreamOperatorType.MoveTo] = "m";
            opCodes[PdfContentStreamOperatorType.SetMiterLimit] = "M";
            opCodes[PdfContentStreamOperatorType.DefineMarkedContent] = "MP";
            opCodes[PdfContentStreamOperatorType.EndPath] = "n";
            opCodes[PdfContentStreamOperatorType.SaveGraphicsState] = "q";
            opCodes[PdfContentStreamOperatorType.RestoreGraphicsState] = "Q";
            opCodes[PdfContentStreamOperatorType.Rectangle] = "re";
            opCodes[PdfContentStreamOperatorType.SetRgbFill] = "rg";
            opCodes[PdfContentStreamOperatorType.SetRgbStroke] = "RG";
            opCodes[PdfContentStreamOperatorType.SetRenderingIntent] = "ri";
            opCodes[PdfContentStreamOperatorType.CloseStroke] = "s";
            opCodes[PdfContentStreamOperatorType.Stroke] = "S";
            opCodes[PdfContentStreamOperatorType.SetFillColor] = "sc";
            opCodes[PdfContentStreamOperatorType.SetStrokeColor] = "SC";
            opCodes[PdfContentStreamOperatorType.SetFillColorN] = "scn";
            opCodes[PdfContentStreamOperatorType.SetStrokeColorN] = "SCN";
            opCodes[PdfContentStreamOperatorType.SetShading] = "sh";
            opCodes[PdfContentStreamOperatorType.MoveStartNextTextLine] = "T*";
            opCodes[PdfContentStreamOperatorType.SetCharacterSpacing] = "Tc";
            opCodes[PdfContentStreamOperatorType.MoveTextPosition] = "Td";
            opCodes[PdfContentStreamOperatorType.MoveTextPositionSetLeading] = "TD";
            opCodes[PdfContentStreamOperatorType.SetTextFontAndSize] = "Tf";
            opCodes[PdfContentStreamOperatorType.ShowText] = "Tj";
            opCodes[PdfContentStreamOperatorType.ShowText2] = "TJ";
            opCodes[PdfContentStreamOperatorType.SetTextLeading] = "TL";
            opCodes[PdfContentStreamOperatorType.SetTextMatrix] = "Tm";
            opCodes[PdfContentStreamOperatorType.SetTextRendering] = "Tr";
            opCodes[PdfContentStreamOperatorType.SetTextRise] = "Ts";
            opCodes[PdfContentStreamOperatorType.SetWordSpacing] = "Tw";
            opCodes[PdfContentStreamOperatorType.SetTextHorizontalScaling] = "Tz";
            opCodes[PdfContentStreamOperatorType.VCurveTo] = "v";
            opCodes[PdfContentStreamOperatorType.SetLineWidth] = "w";
            opCodes[PdfContentStreamOperatorType.SetClipNonZero] = "W";
            opCodes[PdfContentStreamOperatorType.SetClipEvenOdd] = "W*";
            opCodes[PdfContentStreamOperatorType.YCurveTo] = "y";
            // The two quote codes are one character each, so they pack to a single byte: 0x27 for
            // the apostrophe and 0x22 for the double quote.
            opCodes[PdfContentStreamOperatorType.ShowText3] = "'";
            opCodes[PdfContentStreamOperatorType.ShowText4] = "\"";
        }

        /// <summary>
        /// Subclasses pass their own fixed type here. Nothing checks the type against the table, so
        /// an unmapped type only fails later, at OpCode or ProcessPackage.
        /// </summary>
        public PdfContentStreamOperator(PdfContentStreamOperatorType type)
        {
            this.type = type;
        }

        public PdfContentStreamContainer Context
        {
            get 
            { 
                return context;
            }
            // Only the library sets the container, and FormXObject lookup depends on it being set.
            internal set 
            { 
                context = value;
            }
        }

        public PdfContentStreamOperatorType Type
        {
            get 
            { 
                return type;
            }
            // Changing the type changes the code written, but a subclass still writes the operands
            // of its own operator.
            set 
            { 
                type = value; 
            }
        }

        /// <summary>
        /// This reads the same table as ProcessPackage, so it returns exactly the text that follows
        /// the operands in the output.
        /// </summary>
        public string OpCode
        {
            get
            {
                return opCodes[type];
            }
        }

        /// <summary>
        /// The base version writes only the code. An override writes its operands first and then
        /// calls this method.
        /// </summary>
        internal virtual void ProcessPackage(Stream stream)
        {
            // The code is written after the operands, since subclasses call this last.
            PdfTokenWriter.ConnectPage(stream, opCodes[type]);
        }

        /// <summary>
        /// Packs the code's characters big-endian into an int, one byte per character; for example
        /// "cm" gives 0x63*256 + 0x6D = 0x636D.
        /// </summary>
        internal static PdfContentStreamOperatorType ClearProject(string opCode)
        {
            // The loop runs from the last character to the first, so the last character lands in
            // the lowest byte. For example, "BDC" gives 0x42*65536 + 0x44*256 + 0x43 = 0x424443.
            int value = 0;
            int multiplier = 1;
            
            // A code of four characters or more overflows int, because the multiplier reaches
            // 256^4. The cast also assumes the enum values use this same packing.
            for (int i = opCode.Length - 1; i >= 0; i--)
            {
                // The char converts to its UTF-16 value. A value above 0xFF does not fit in one
                // byte, so it adds into the next higher position.
                value += opCode[i] * multiplier;
                multiplier *= 256;
            }

            // The cast does not check that the value is a defined member, so an unknown code
            // yields an undefined enum value rather than an exception.
            return (PdfContentStreamOperatorType)value;
        }

        /// <summary>
        /// This is the same lookup as OpCode, but for any type and without an instance; a type that
        /// has no entry in the table throws KeyNotFoundException.
        /// </summary>
        internal static string UncheckCommand(PdfContentStreamOperatorType operatorType)
        {
            return opCodes[operatorType];
        }

        /// <summary>
        /// Same packing as ClearProject, but over the first length bytes of a raw buffer, so no
        /// string has to be built while parsing.
        /// </summary>
        internal static PdfContentStreamOperatorType RebuildReference(byte[] buffer, int length)
        {
            // Only indexes below length are read, so bytes left past length in a reused buffer are
            // ignored. For example, a buffer holding "Tj" with length 2 gives 0x54*256 + 0x6A =
            // 0x546A.
            int value = 0;
            int multiplier = 1;

            for (int i = length - 1; i >= 0; i--)
            {
                // Each byte is in the range 0 to 255, so it fills exactly one position, and the
                // result matches ClearProject for the same characters.
                value += buffer[i] * multiplier;
                multiplier *= 256;
            }

            return (PdfContentStreamOperatorType)value;
        }
    }
}
