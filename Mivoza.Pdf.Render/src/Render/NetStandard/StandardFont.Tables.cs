namespace Mivoza.Pdf.Render.NetStandard
{
    internal partial class StandardFont : FontProgram
    {
        /// <summary>
        /// Static fields are shared by every StandardFont in the process, so writing one after setup
        /// changes it for all pages, including ones rendered at the same time. None has an
        /// initializer in this declaration, so each stays null until assigned.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, int> courierNames;
        private static int[] courierWidths;
        private static byte[][] courierOutlines;
        private static System.Collections.Generic.Dictionary<string, int> courierBoldNames;
        private static int[] courierBoldWidths;
        private static byte[][] courierBoldOutlines;
        private static System.Collections.Generic.Dictionary<string, int> courierBoldObliqueNames;
        private static int[] courierBoldObliqueWidths;
        private static byte[][] courierBoldObliqueOutlines;
        private static System.Collections.Generic.Dictionary<string, int> courierObliqueNames;
        private static int[] courierObliqueWidths;
        private static byte[][] courierObliqueOutlines;
        /// <summary>
        /// This is the only static table of string arrays. The surrounding fields repeat as groups
        /// of a name map, an int array and a byte table.
        /// </summary>
        private static string[][] aliasGroups;
        /// <summary>
        /// These three are instance fields, so each StandardFont holds its own map, byte table and
        /// encoding record array instead of sharing them.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, int> currentNames;
        private byte[][] currentOutlines;
        private Mivoza.Pdf.Graphics.Fonts.Otf.OtfEncodingRecordTable[] encodingRecords;
        private static System.Collections.Generic.Dictionary<string, int> helveticaNames;
        private static int[] helveticaWidths;
        private static byte[][] helveticaOutlines;
        private static System.Collections.Generic.Dictionary<string, int> helveticaBoldNames;
        private static int[] helveticaBoldWidths;
        private static byte[][] helveticaBoldOutlines;
        private static System.Collections.Generic.Dictionary<string, int> helveticaBoldObliqueNames;
        private static int[] helveticaBoldObliqueWidths;
        private static byte[][] helveticaBoldObliqueOutlines;
        private static System.Collections.Generic.Dictionary<string, int> helveticaObliqueNames;
        private static int[] helveticaObliqueWidths;
        private static byte[][] helveticaObliqueOutlines;
        private static System.Collections.Generic.Dictionary<string, int> symbolNames;
        private static int[] symbolWidths;
        private static byte[][] symbolOutlines;
        private static System.Collections.Generic.Dictionary<string, int> timesRomanNames;
        private static int[] timesRomanWidths;
        private static byte[][] timesRomanOutlines;
        private static System.Collections.Generic.Dictionary<string, int> timesBoldNames;
        private static int[] timesBoldWidths;
        private static byte[][] timesBoldOutlines;
        private static System.Collections.Generic.Dictionary<string, int> timesBoldItalicNames;
        private static int[] timesBoldItalicWidths;
        private static byte[][] timesBoldItalicOutlines;
        private static System.Collections.Generic.Dictionary<string, int> timesItalicNames;
        private static int[] timesItalicWidths;
        private static byte[][] timesItalicOutlines;
        private static System.Collections.Generic.Dictionary<string, int> zapfDingbatsNames;
        private static int[] zapfDingbatsWidths;
        private static byte[][] zapfDingbatsOutlines;
    }
}
