/*
 * Wraps a COS dictionary and exposes its F entry as a ToolbarAttribute, which the constructor
 * builds only when F holds a stream; setting UnregisterStream keeps the wrapper and the F entry in
 * step.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    internal class GroupSettings
    {
        private PdfCosDictionary _spin;
        private ToolbarAttribute table;

        internal GroupSettings()
        {
            _spin = new PdfCosDictionary();
        }

        internal GroupSettings(PdfCosDictionary spin)
        {
            _spin = spin;

            if (spin[PdfNames.F] is PdfCosStream)
                table = new ToolbarAttribute((PdfCosStream)spin[PdfNames.F]);
        }

        internal PdfCosDictionary ViewLine => _spin;

        internal ToolbarAttribute UnregisterStream
        {
            get
            {
                return table;
            }

            set
            {
                table = value;

                // A null value removes the stream from F instead of leaving the old one in the
                // dictionary.
                if (table != null)
                    _spin[PdfNames.F] = table.ChangeTemplate;
                else
                    _spin[PdfNames.F] = null;
            }
        }
    }
}
