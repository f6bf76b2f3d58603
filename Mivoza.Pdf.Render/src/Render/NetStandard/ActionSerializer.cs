/*
 * Fills count bytes of buffer, starting at offset, with value, one element at a time; a count of
 * zero or less writes nothing.
 */
using System.Runtime;
using System.Security;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Render.NetStandard
{
    class ActionSerializer
    {
        public ActionSerializer()
        {
        }

        internal static void RebuildControl(byte[] buffer, int offset, byte value, int count)
        {
            for (int i = 0; i < count; i++)
            {
                buffer[offset + i] = value;
            }
        }
    }
}
