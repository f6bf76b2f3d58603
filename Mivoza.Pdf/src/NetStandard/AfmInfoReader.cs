using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Mivoza.Pdf.NetStandard
{
   internal class AfmInfoReader
   {
      public AfmInfoReader()
      {
      }

      /// <summary>
      /// Parses a text metric stream that must start with StartFontMetrics and contain
      /// StartCharMetrics, EndCharMetrics and EndFontMetrics, in that order.
      /// </summary>
      internal static AfmFontInfo Parse(Stream stream)
      {
         StreamReader textReader = new StreamReader(stream, Encoding.UTF8);
         string line = textReader.ReadLine();

         if (line == null)
         {
            throw new Exception("The AFM stream is empty.");
         }

         if (!line.StartsWith("StartFontMetrics"))
         {
            throw new Exception("The AFM Stream is not valid because it does not starts with StartFontMetrics tag.");
         }

         AfmFontInfo info = new AfmFontInfo();

         bool charMetricsStarted = false;
         // Header keys are read only up to StartCharMetrics; later keys of this kind are ignored.
         do
         {
            line = textReader.ReadLine();

            if (line == null)
            {
               break;
            }

            string[] Params = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // Lines with a key and no value are skipped. FontBBox still needs four values, or the
            // index throws.
            if (Params.Length > 1)
            {
               string param = Params[0];

               switch (param)
               {
                  case "FontName":
                     info.FontName = Params[1];
                     break;
                  case "FullName":
                     info.FullName = Params[1];
                     break;
                  case "FamilyName":
                     info.FamilyName = Params[1];
                     break;
                  case "Weight":
                     info.Weight = Params[1];
                     break;
                  case "FontBBox":
                     // Values are parsed with the invariant culture, as the format always uses a period.
                     info.FontBBox = new double[] { Double.Parse(Params[1], CultureInfo.InvariantCulture), Double.Parse(Params[2], CultureInfo.InvariantCulture), Double.Parse(Params[3], CultureInfo.InvariantCulture), Double.Parse(Params[4], CultureInfo.InvariantCulture) };
                     break;
                  case "EncodingScheme":
                     info.EncodingScheme = Params[1];
                     break;
                  case "CharacterSet":
                     info.CharacterSet = Params[1];
                     break;
                  case "CapHeight":
                     info.CapHeight = Double.Parse(Params[1], CultureInfo.InvariantCulture);
                     break;
                  case "XHeight":
                     info.XHeight = Double.Parse(Params[1], CultureInfo.InvariantCulture);
                     break;
                  case "Ascender":
                     info.Ascent = Double.Parse(Params[1], CultureInfo.InvariantCulture);
                     break;
                  case "Descender":
                     info.Descent = Double.Parse(Params[1], CultureInfo.InvariantCulture);
                     break;
                  case "StdHW":
                     info.StemH = Double.Parse(Params[1], CultureInfo.InvariantCulture);
                     break;
                  case "StdVW":
                     info.StemV = Double.Parse(Params[1], CultureInfo.InvariantCulture);
                     break;
                  case "UnderlinePosition":
                     info.UnderlinePosition = Double.Parse(Params[1], CultureInfo.InvariantCulture);
                     break;
                  case "UnderlineThickness":
                     info.UnderlineThickness = Double.Parse(Params[1], CultureInfo.InvariantCulture);
                     break;
                  case "ItalicAngle":
                     info.ItalicAngle = Double.Parse(Params[1], CultureInfo.InvariantCulture);
                     break;
                  case "IsFixedPitch":
                     // Only the exact lowercase "true" counts as fixed pitch.
                     info.IsFixedPitch = Params[1] == "true";
                     break;
                  case "StartCharMetrics":
                     charMetricsStarted = true;
                     break;
                  default:
                     break;
               }
            }
         } while (!charMetricsStarted);

         if (!charMetricsStarted)
         {
            throw new Exception("The StartCharMetrics section is missing in AFM stream.");
         }

         bool charMetricssEnded = false;

         double spaceWidth = 0;
         double widestWidth = 0;
         // Starts above any real code, so the first parsed code becomes firstChar. If no line has
         // a code, firstChar stays 999 and lastChar 0.
         int firstChar = 999;
         int lastChar = 0;
         int position = -1;

         while ((line = textReader.ReadLine()) != null)
         {
            if (line.StartsWith("EndCharMetrics"))
            {
               charMetricssEnded = true;
               break;
            }

            // Splitting on semicolons too turns "C 32 ; WX 250 ; N space ;" into tokens, so each
            // key is followed by its value.
            string[] Params = line.Split(new char[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);

            // Resetting to -1 here means a line without "C" is skipped by the check below.
            position = -1;

            for (int i = 0; i < Params.Length; i++)
            {
               bool breakLoop = false;

               string param = Params[i];

               switch (param)
               {
                  case "C":
                     // Codes of -1 (unencoded glyphs) are stored too and can lower firstChar to
                     // -1.
                     position = int.Parse(Params[i + 1]);
                     break;
                  case "WX":
                     // Scanning stops at the first WX, so the line's code must come before its
                     // width.
                     info.Widths[position] = Double.Parse(Params[i + 1], CultureInfo.InvariantCulture);
                     breakLoop = true;
                     break;
                  default:
                     break;
               }

               if (breakLoop)
               {
                  break;
               }
            }

            if (position != -1)
            {
               // Code 0x20 is the space character; its width becomes SpaceWidth.
               if (position == 0x20)
               {
                  spaceWidth = info.Widths[position];
               }

               if (position < firstChar)
               {
                  firstChar = position;
               }

               if (position > lastChar)
               {
                  lastChar = position;
               }

               if (info.Widths[position] > widestWidth)
               {
                  widestWidth = info.Widths[position];
               }
            }

            position = -1;
         }

         // These values are stored before the EndCharMetrics check, but the info object is
         // discarded if that check throws.
         info.SpaceWidth = spaceWidth;
         info.FirstChar = firstChar;
         info.LastChar = lastChar;
         info.MaxWidth = widestWidth;

         if (!charMetricssEnded)
         {
            throw new Exception("The EndCharMetrics section is missing in AFM stream.");
         }

         bool fontMetricsEnded = false;

         while ((line = textReader.ReadLine()) != null)
         {
            if (line.StartsWith("EndFontMetrics"))
            {
               fontMetricsEnded = true;
               break;
            }
         }

         if (!fontMetricsEnded)
         {
            throw new Exception("The EndFontMetrics section is missing in AFM stream.");
         }

         return info;
      }
   }
}
