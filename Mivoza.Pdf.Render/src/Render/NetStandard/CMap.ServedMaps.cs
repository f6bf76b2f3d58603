using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal partial class CMap
    {
        /// <summary>
        /// Reads a predefined CMap from the Adobe CMap resources served on this machine: the
        /// folder named by MIVOZA_PDF_CMAP_DIR, by default poppler-data's /usr/share/poppler/cMap,
        /// holds them as &lt;Registry-Ordering&gt;/&lt;name&gt;.
        /// </summary>
        private static CMap LoadServed(string ordering, string name)
        {
            string folder = Environment.GetEnvironmentVariable("MIVOZA_PDF_CMAP_DIR");
            if (string.IsNullOrEmpty(folder))
                folder = "/usr/share/poppler/cMap";

            PdfCosStream cmapStream = new PdfCosStream();
            using (FileStream file = File.OpenRead(Path.Combine(folder, ordering, name)))
                cmapStream.InternalStream = new PdfBlockStream(file);

            CMap result = TestStream(cmapStream);
            result.CopyStream = name;
            return result;
        }

        private static CMap SortPciture() { return LoadServed("Adobe-GB1", "Adobe-GB1-UCS2"); }
        private static CMap GenerateDomain() { return LoadServed("Adobe-CNS1", "UniCNS-UTF16-H"); }
        private static CMap ProcessXmlFile() { return LoadServed("Adobe-Japan1", "UniJIS-UTF16-H"); }
        private static CMap CloseActivator() { return LoadServed("Adobe-Japan1", "Adobe-Japan1-UCS2"); }
        private static CMap DeployClient() { return LoadServed("Adobe-Korea1", "Adobe-Korea1-UCS2"); }
        private static CMap FormatDrive() { return LoadServed("Adobe-Japan1", "83pv-RKSJ-H"); }
        private static CMap PrintLine() { return LoadServed("Adobe-Japan1", "90ms-RKSJ-H"); }
        private static CMap AttachTreeNode() { return LoadServed("Adobe-Korea1", "KSCpc-EUC-H"); }
        private static CMap ToggleSelection() { return LoadServed("Adobe-Korea1", "KSCms-UHC-H"); }
        private static CMap ViewSymbol() { return LoadServed("Adobe-Japan1", "90msp-RKSJ-H"); }
        private static CMap SelectConfig() { return LoadServed("Adobe-GB1", "UniGB-UCS2-H"); }
        private static CMap ListResource() { return LoadServed("Adobe-Korea1", "UniKS-UCS2-H"); }
        private static CMap FreeConfig() { return LoadServed("Adobe-CNS1", "UniCNS-UCS2-H"); }
        private static CMap RemovePlugin() { return LoadServed("Adobe-GB1", "UniGB-UTF16-H"); }
        private static CMap ExtractDeployment() { return LoadServed("Adobe-Korea1", "UniKS-UTF16-H"); }
        private static CMap DisconnectOptions() { return LoadServed("Adobe-GB1", "GBK-EUC-H"); }
        private static CMap PublishDirectory() { return LoadServed("Adobe-Korea1", "KSC-EUC-H"); }
        private static CMap DeployReference() { return LoadServed("Adobe-GB1", "GBK2K-H"); }
        private static CMap UnregisterToolbar() { return LoadServed("Adobe-CNS1", "Adobe-CNS1-UCS2"); }
    }
}
