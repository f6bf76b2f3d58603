using System.IO;

using Mivoza.Pdf.Core.Security;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Pass-through handler: every hook returns or copies its input unchanged, so the object and
    /// generation numbers are ignored.
    /// </summary>
    internal class PassThroughSecurityHandler : PdfSecurityHandler
    {
        public PassThroughSecurityHandler()
        {
        }

        internal override byte[] UnregisterToolbar(byte[] data, int objectNumber, int generationNumber)
        {
            return data;
        }

        internal override byte[] SortPciture(byte[] data, int objectNumber, int generationNumber)
        {
            return data;
        }

        internal override void PrintLine(System.IO.Stream input, System.IO.Stream output, int objectNumber, int generationNumber)
        {
            // Copies in 64 KB chunks until Read returns 0; an empty input writes nothing.
            byte[] bytes = new byte[65536];
            int count;

            while ((count = input.Read(bytes, 0, bytes.Length)) > 0)
            {
                output.Write(bytes, 0, count);
            }
        }

        /// <summary>
        /// Returns the same stream instance rather than a copy, so the caller shares its position.
        /// </summary>
        internal override System.IO.Stream UnregisterToolbar(System.IO.Stream input, int objectNumber, int generationNumber)
        {
            return input;
        }

        internal override System.IO.Stream SortPciture(System.IO.Stream input, int objectNumber, int generationNumber)
        {
            return input;
        }
    }
}
