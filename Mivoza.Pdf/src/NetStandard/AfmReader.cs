namespace Mivoza.Pdf.NetStandard
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Defines a LoadScope that provides constant context for new instances of the LoadScope class.
    /// </summary>
    internal class AfmReader
    {
        /// <summary>
        /// Load a scope from an AFM stream.
        /// </summary>
        /// <param name="afmStream">the AFM stream to load scope from</param>
        /// <returns>the loaded scope</returns>
        internal static Type1FontMetrics Load(Stream afmStream)
        {
            // The reader is never disposed, so the caller's stream is left open after loading.
            StreamReader reader = new StreamReader(afmStream, Encoding.UTF8);
            string line = reader.ReadLine();

            if (line == null)
            {
                throw new Exception("The AFM stream is empty.");
            }

            // The first line must begin with StartFontMetrics; an empty stream has already thrown
            // above.
            if (line.StartsWith("StartFontMetrics") == false)
            {
                throw new Exception("The AFM Stream is not valid because it does not starts with StartFontMetrics tag.");
            }

            var metrics = new Type1FontMetrics();

            // Header section: key/value lines are read until StartCharMetrics. Lines with fewer
            // than two tokens and unknown keys are ignored, and a repeated key overwrites the
            // earlier value.
            bool startFound = false;
            do
            {
                line = reader.ReadLine();
                // Running out of lines leaves startFound false, which throws below.
                if (line == null)
                {
                    break;
                }

                // Values are split on spaces and only tokens[1] is stored, so a value of several
                // words keeps just its first word.
                var tokens = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (tokens.Length > 1)
                {
                    switch (tokens[0])
                    {
                        case "FontName":
                            metrics.FontName = tokens[1];
                            break;

                        case "FullName":
                            metrics.FaceName = tokens[1];
                            break;

                        case "FamilyName":
                            metrics.FamilyName = tokens[1];
                            break;

                        case "Weight":
                            metrics.Weight = tokens[1];
                            break;

                        case "FontBBox":
                            // FontBBox needs four numbers after the key; fewer throws
                            // IndexOutOfRangeException. All numbers are parsed with the invariant
                            // culture, so "." is the decimal point whatever the current culture.
                            metrics.FontBBox = new double[] { double.Parse(tokens[1], CultureInfo.InvariantCulture), double.Parse(tokens[2], CultureInfo.InvariantCulture), double.Parse(tokens[3], CultureInfo.InvariantCulture), double.Parse(tokens[4], CultureInfo.InvariantCulture) };
                            break;

                        case "EncodingScheme":
                            metrics.EncodingScheme = tokens[1];
                            break;

                        case "CharacterSet":
                            metrics.CharacterSet = tokens[1];
                            break;

                        case "Ascender":
                            metrics.Ascender = double.Parse(tokens[1], CultureInfo.InvariantCulture);
                            break;

                        case "Descender":
                            metrics.Descender = double.Parse(tokens[1], CultureInfo.InvariantCulture);
                            break;

                        case "XHeight":
                            metrics.XHeight = double.Parse(tokens[1], CultureInfo.InvariantCulture);
                            break;

                        case "CapHeight":
                            metrics.CapHeight = double.Parse(tokens[1], CultureInfo.InvariantCulture);
                            break;

                        case "ItalicAngle":
                            metrics.ItalicAngle = double.Parse(tokens[1], CultureInfo.InvariantCulture);
                            break;

                        case "IsFixedPitch":
                            // Only the exact lowercase word "true" sets the flag.
                            metrics.IsFixedPitch = tokens[1] == "true";
                            break;

                        case "StdHW":
                            metrics.StdHW = double.Parse(tokens[1], CultureInfo.InvariantCulture);
                            break;

                        case "StdVW":
                            metrics.StdVW = double.Parse(tokens[1], CultureInfo.InvariantCulture);
                            break;

                        case "UnderlinePosition":
                            metrics.UnderlinePosition = double.Parse(tokens[1], CultureInfo.InvariantCulture);
                            break;

                        case "UnderlineThickness":
                            metrics.UnderlineThickness = double.Parse(tokens[1], CultureInfo.InvariantCulture);
                            break;

                        case "StartCharMetrics":
                            startFound = true;
                            break;
                    }
                }
            }
            while (startFound == false);

            if (startFound == false)
            {
                throw new Exception("The StartCharMetrics section is missing in AFM stream.");
            }

            // Character metrics lines look like "C 65 ; WX 722 ; N A ; B ..." and are split on
            // both spaces and semicolons.
            bool endCharMetricsFound = false;
            double maxWidth = 0;
            double wdithSpace = 0;
            // firstChar starts high so the first code read lowers it. With no character lines,
            // FirstChar stays 999 and LastChar stays 0.
            int firstChar = 999;
            int lastChar = 0;
            int idx = -1;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.StartsWith("EndCharMetrics"))
                {
                    endCharMetricsFound = true;
                    break;
                }

                var vars = line.Split(new char[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);
                // A line with WX but no C stores its width at index 0.
                idx = 0;

                // Scanning stops at the first WX, so C has to come before WX for the width to land
                // on that code.
                for (int i = 0; i < vars.Length; i++)
                {
                    bool widthFound = false;

                    switch (vars[i])
                    {
                        case "C":
                            idx = int.Parse(vars[i + 1]);
                            break;

                        case "WX":
                            metrics.WidthsCache[idx] = double.Parse(vars[i + 1], CultureInfo.InvariantCulture);
                            widthFound = true;
                            break;
                    }

                    if (widthFound)
                    {
                        break;
                    }
                }

                if (idx != -1)
                {
                    if (idx == 32)
                    {
                        wdithSpace = metrics.WidthsCache[idx];
                    }

                    if (idx < firstChar)
                    {
                        firstChar = idx;
                    }

                    if (idx > lastChar)
                    {
                        lastChar = idx;
                    }

                    // maxWidth starts at 0, so negative widths never become the maximum.
                    if (metrics.WidthsCache[idx] > maxWidth)
                    {
                        maxWidth = metrics.WidthsCache[idx];
                    }
                }

                idx = -1;
            }

            // AvgWidth takes the width of code 32, the space, or 0 when code 32 is not listed.
            metrics.AvgWidth = wdithSpace;
            metrics.FirstChar = firstChar;
            metrics.LastChar = lastChar;
            metrics.MaxWidth = maxWidth;

            if (endCharMetricsFound == false)
            {
                throw new Exception("The EndCharMetrics section is missing in AFM stream.");
            }

            bool endFontMetricsFound = false;

            // Everything between EndCharMetrics and EndFontMetrics, such as kerning data, is
            // skipped.
            while ((line = reader.ReadLine()) != null)
            {
                if (line.StartsWith("EndFontMetrics"))
                {
                    endFontMetricsFound = true;
                    break;
                }
            }

            if (endFontMetricsFound == false)
            {
                throw new Exception("The EndFontMetrics section is missing in AFM stream.");
            }

            return metrics;
        }
    }
}
