/*
 * Parses a content stream and records whether it uses the DeviceRGB, DeviceCMYK or DeviceGray
 * colour spaces, either by name or through the RGB, CMYK and gray colour operators. Each Form
 * XObject it draws is parsed by a new ProjectSite, and that parser's flags are merged into this
 * one. Inline image data is skipped byte by byte. Each flag can only change from false to true.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics.Operators;

namespace Mivoza.Pdf.NetStandard
{
    internal class ProjectSite : PdfContentParser
    {
        internal ProjectSite()
        {
        }

        internal bool AddDevice => _addDevice;

        internal bool EnablePane => _enablePane;

        internal bool ChangeServer => _changeServer;

        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            if (op == PdfContentStreamOperatorType.DisplayXObject)
            {
                var name = objectOperands[0] as PdfCosName;
                var xOject = FindXObjectInResources(context as PdfCosDictionary, name);

                if (xOject != null && xOject.AttachPciture("/Subtype", "") == "/Form")
                {
                    var parser = new ProjectSite();
                    // Parent points at the enclosing context only while the child parses, and is
                    // set to null once parsing ends.
                    xOject[PdfNames.Parent] = context as PdfCosDictionary;
                    parser.Context = xOject;
                    parser.ParseContent(xOject.DecodedStream, false, true);
                    xOject[PdfNames.Parent] = null;

                    // Merging with OR means a colour space used in any nested form also marks this
                    // stream.
                    _addDevice = _addDevice || parser.AddDevice;
                    _enablePane = _enablePane || parser.EnablePane;
                    _changeServer = _changeServer || parser.ChangeServer;
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginImage)
            {
                // The loop below then reads bytes from filters until it finds the end marker or
                // the data runs out.
                var dictionary = propStoreEnabled.QuoteActivity(workBuffer, 0L, 0);
                var filters = propStoreEnabled.UnregisterStream;

                int ch;
                int lastCh;

                ch = filters.ReadByte();

                // When 13 is followed by 10, both bytes are consumed together, so the first byte
                // the loop examines is the 10.
                if (ch == 13)
                    if (filters.Peek() == 10)
                        ch = filters.ReadByte();

                lastCh = 0;

                while (ch != -1)
                {
                    // The scan stops only on 69 followed by 73, where the next byte passes
                    // ResourceStream.ViewLine and the previous byte passes it or is 62 or 126; a
                    // 69, 73 pair that fails these tests is treated as data.
                    if (ch == 69)
                    {
                        ch = filters.ReadByte();

                        if (ch == 73)
                        {
                            if (ResourceStream.ViewLine(filters.Peek()))
                            {
                                if (ResourceStream.ViewLine(lastCh) || lastCh == 62 || lastCh == 126)
                                    break;
                            }
                        }
                    }

                    lastCh = ch;
                    ch = filters.ReadByte();
                }
            }
            else if (op == PdfContentStreamOperatorType.SetStrokeColorSpace)
            {
                var colorSpaceName = objectOperands[0] as PdfCosName;
                // The same test is used for stroke and fill, and a name other than the three
                // device spaces leaves every flag unchanged.
                _addDevice = _addDevice || colorSpaceName.Value == "/DeviceRGB";
                _enablePane = _enablePane || colorSpaceName.Value == "/DeviceCMYK";
                _changeServer = _changeServer || colorSpaceName.Value == "/DeviceGray";
            }
            else if (op == PdfContentStreamOperatorType.SetFillColorSpace)
            {
                var colorSpaceName = objectOperands[0] as PdfCosName;
                _addDevice = _addDevice || colorSpaceName.Value == "/DeviceRGB";
                _enablePane = _enablePane || colorSpaceName.Value == "/DeviceCMYK";
                _changeServer = _changeServer || colorSpaceName.Value == "/DeviceGray";
            }
            else if (op == PdfContentStreamOperatorType.SetRgbStroke || op == PdfContentStreamOperatorType.SetRgbFill)
            {
                // Colour-setting operators mark their device space directly, without checking any
                // operand.
                _addDevice = true;
            }
            else if (op == PdfContentStreamOperatorType.SetCmykStroke || op == PdfContentStreamOperatorType.SetCmykFill)
            {
                _enablePane = true;
            }
            else if (op == PdfContentStreamOperatorType.SetGrayStroke || op == PdfContentStreamOperatorType.SetGrayFill)
            {
                _changeServer = true;
            }
        }

        /// <summary>
        /// These flags start false, and the properties above let an enclosing parser read them once
        /// parsing is done.
        /// </summary>
        private bool _addDevice;
        private bool _enablePane;
        private bool _changeServer;
    }
}
