/*
 * Reads a three-segment font stream and concatenates the segment payloads into one PdfBlockStream.
 * Each segment begins with a 128 marker byte, a type byte (expected 1, 2, 1) and a four-byte
 * length. The declared lengths are returned through sectionLengths.
 */
using Mivoza.Pdf.Core;
using System;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
   internal class SymbolFactory
   {
      public SymbolFactory()
      {
      }

      internal static PdfBlockStream FindDialog(Stream stream, out int[] sectionLengths)
      {
         // Lengths and positions are handled as int, so streams over int.MaxValue bytes overflow
         // this cast.
         int streamLength = (int)stream.Length;
         int sectionLength = 0;

         PdfBlockStream result = new PdfBlockStream();
         sectionLengths = new int[3];
         byte[] sectionTypes = new byte[] { 1, 2, 1 };
         for (int section = 0; section < 3; section++)
         {
            //128
            if (stream.ReadByte() != 128)
            {
               throw new Exception("Section " + section.ToString() + " identifier is invalid in PDF stream");
            }

            if (stream.ReadByte() != sectionTypes[section])
            {
               throw new Exception("Section " + section.ToString() + " type is invalid in PFB stream");
            }

            // Length is assembled low byte first, e.g. bytes 0x10 0x27 0x00 0x00 give 10000.
            sectionLength = stream.ReadByte();
            sectionLength += stream.ReadByte() << 8;
            sectionLength += stream.ReadByte() << 16;
            sectionLength += stream.ReadByte() << 24;
            sectionLengths[section] = sectionLength;
            int count = sectionLength;

            if (section == 2)
            {
               // The third payload ignores its declared length and takes what remains: total
               // length minus 18 header bytes (three 6-byte headers) minus the first two payloads.
               count = streamLength - 18 - sectionLengths[0] - sectionLengths[1];
            }

            // Rejects negative lengths and any length that would run past the end of the stream.
            if (count < 0 || count > streamLength - stream.Position)
            {
               throw new Exception("Section " + section.ToString() + " length is invalid in PFB stream");
            }

            byte[] font = new byte[count];
            stream.Read(font, 0, font.Length);
            result.Write(font, 0, count);
         }

         return result;
      }
   }
}
