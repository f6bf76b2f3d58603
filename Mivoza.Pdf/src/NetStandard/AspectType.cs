/*
 * Runs byte arrays through an XmlFileFactory engine and then collects what the engine still holds.
 * The constructor passes enable, data and settings to the engine and, when enable is true, feeds
 * the whole data array once and discards the output. ConnectPage asks the engine for an output
 * size before each pass, CloseAspect drains the remainder, and ProcessView joins both results into
 * one array.
 */
using System;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    internal class AspectType
    {
        private XmlFileFactory _engine;

        public AspectType(bool enable, byte[] settings, byte[] data)
        {
            _engine = new XmlFileFactory();
            _engine.DisconnectBuilder(enable, data, settings);
            if (enable)
            {
                var initialOutput = ConnectPage(data, 0, data.Length);
            }
        }

        internal byte[] ConnectPage(byte[] data)
        {
            return ConnectPage(data, 0, data.Length);
        }

        internal byte[] ConnectPage(byte[] data, int offset, int count)
        {
            var outputSize = _engine.CloneServer(count);
            byte[] output = null;
            // If CloneServer reports zero or less, output stays null and the method returns null.
            if (outputSize > 0)
            {
                output = new byte[outputSize];
            }
            else
            {
                outputSize = 0;
            }

            var written = _engine.DeployProject(data, offset, count, output, 0);
            return output;
        }

        internal byte[] CloseAspect()
        {
            var buffer = new byte[_engine.CopyBuilder(0)];
            int read;

            read = _engine.LoadMemory(buffer, 0);

            // If LoadMemory fills only part of the buffer, the unused tail is cut off; for
            // example, a 10-byte buffer with 7 bytes read returns a 7-byte copy.
            if (read != buffer.Length)
            {
                var trimmed = new byte[read];
                Array.Copy(buffer, 0, trimmed, 0, read);
                return trimmed;
            }
            return buffer;
        }

        internal byte[] ProcessView(byte[] data)
        {
            using (var ms = new MemoryStream())
            {
                var output = ConnectPage(data, 0, data.Length);
                if (output != null)
                {
                    if (output.Length > 0)
                    {
                        ms.Write(output, 0, output.Length);
                    }
                }
                // Any exception from CloseAspect is swallowed, so the result then holds only the
                // ConnectPage bytes.
                try
                {
                    var remaining = CloseAspect();
                    ms.Write(remaining, 0, remaining.Length);
                }
                catch
                {
                }
                return ms.ToArray();
            }
        }
    }
}
