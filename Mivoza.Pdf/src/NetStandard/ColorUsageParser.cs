using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Scans content for colour operators and records whether RGB, CMYK or gray colour is used,
    /// descending into form XObjects.
    /// </summary>
    class ColorUsageParser : PdfContentParser
    {
        bool _hasRgbOps;
        bool _hasCmykOps;
        bool _hasGrayOps;
        /// <summary>
        /// Forms currently being parsed on this call path; child parsers share this list so a form
        /// that draws itself is not reparsed forever.
        /// </summary>
        List<PdfCosStream> _activeForms = new List<PdfCosStream>();

        internal ColorUsageParser(PdfContentStreamContainer contentStreamContainer) : base(contentStreamContainer) { }
        internal bool HasRgbOps { get { return _hasRgbOps; } }
        internal bool HasCmykOps { get { return _hasCmykOps; } }
        internal bool HasGrayOps { get { return _hasGrayOps; } }

        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands,
            List<PdfCosObject> objectOperands)
        {
            if (op == PdfContentStreamOperatorType.DisplayXObject)
            {
                PdfCosName name = objectOperands[0] as PdfCosName;
                PdfCosStream xObject = PdfContentStreamContainer.SaveEditor(context as PdfCosDictionary, PdfNames.XObject, name) as PdfCosStream;
                if (xObject != null)
                {
                    // Only forms are recursed into; a form already on the active path is skipped
                    // to stop cycles.
                    if (xObject.SelectSolution("/Subtype", "") == "/Form" && !_activeForms.Exists(f => ReferenceEquals(f, xObject)))
                    {
                        PdfFormXObject formXObject = new PdfFormXObject(xObject);

                        ColorUsageParser parser = new ColorUsageParser(formXObject);
                        parser._activeForms = _activeForms;

                        _activeForms.Add(xObject);
                        // Parent is set for the duration of the nested parse and cleared
                        // afterwards, so names the form lacks can resolve through the caller's
                        // resources.
                        xObject[PdfNames.Parent] = context as PdfCosDictionary;
                        parser.Context = xObject;
                        parser.ParseContent(xObject.DecodedStream, false, true);
                        xObject[PdfNames.Parent] = null;
                        // Removing the last entry matches the Add above because nested parses pop
                        // their own entries first.
                        _activeForms.RemoveAt(_activeForms.Count - 1);

                        // Flags only ever turn on, so a form's colour usage adds to the caller's.
                        _hasRgbOps = _hasRgbOps || parser.HasRgbOps;
                        _hasCmykOps = _hasCmykOps || parser.HasCmykOps;
                        _hasGrayOps = _hasGrayOps || parser.HasGrayOps;
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginImage)
            {
                PdfCosDictionary imageDictionary = nameAvailable.ReadDictionary(workBuffer, 0L, 0);

                // A carriage return followed by a line feed counts as one separator before the
                // inline image data.
                int curChar = nameAvailable.Stream.ReadByte();
                if (curChar == 13)
                {
                    if (nameAvailable.Stream.Peek() == 10)
                    {
                        curChar = nameAvailable.Stream.ReadByte();
                    }
                }

                // Inline data is skipped byte by byte until an end marker is found whose
                // neighbours both pass the delimiter test; the previous byte may also be one of
                // two specific bytes.
                int prevChar = 0;
                while (curChar != -1)
                {
                    if (curChar == 69)
                    {
                        curChar = nameAvailable.Stream.ReadByte();
                        if (curChar == 73)
                        {
                            if (PdfSyntaxHelper.IsWhitespace(nameAvailable.Stream.Peek()))
                            {
                                if (PdfSyntaxHelper.IsWhitespace(prevChar) || prevChar == 62 || prevChar == 126)
                                {
                                    return;
                                }
                            }
                        }
                    }

                    prevChar = curChar;
                    curChar = nameAvailable.Stream.ReadByte();
                }
            }
            else if (op == PdfContentStreamOperatorType.SetStrokeColorSpace)
            {
                // Only device colour spaces set by name are counted; other named spaces leave all
                // flags unchanged.
                PdfCosName cs = objectOperands[0] as PdfCosName;
                _hasRgbOps = _hasRgbOps || cs.Value == "/DeviceRGB";
                _hasCmykOps = _hasCmykOps || cs.Value == "/DeviceCMYK";
                _hasGrayOps = _hasGrayOps || cs.Value == "/DeviceGray";
            }
            else if (op == PdfContentStreamOperatorType.SetFillColorSpace)
            {
                PdfCosName cs = objectOperands[0] as PdfCosName;
                _hasRgbOps = _hasRgbOps || cs.Value == "/DeviceRGB";
                _hasCmykOps = _hasCmykOps || cs.Value == "/DeviceCMYK";
                _hasGrayOps = _hasGrayOps || cs.Value == "/DeviceGray";
            }
            else if (op == PdfContentStreamOperatorType.SetRgbStroke ||
                     op == PdfContentStreamOperatorType.SetRgbFill)
            {
                _hasRgbOps = true;
            }
            else if (op == PdfContentStreamOperatorType.SetCmykStroke ||
                     op == PdfContentStreamOperatorType.SetCmykFill)
            {
                _hasCmykOps = true;
            }
            else if (op == PdfContentStreamOperatorType.SetGrayStroke ||
                     op == PdfContentStreamOperatorType.SetGrayFill)
            {
                _hasGrayOps = true;
            }
        }
    }
}
