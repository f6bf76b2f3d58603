/*
 * Parses an Adobe Font Metrics text stream into a MenuItemInvoker in three passes over its lines.
 * The first pass reads header keys up to StartCharMetrics. The second reads a C and WX pair on
 * each line until EndCharMetrics, tracking the width of code 32, the lowest and highest codes and
 * the largest width. The third only skips ahead to EndFontMetrics. An empty stream, a wrong first
 * tag, or a stream that ends before any of the three markers throws an Exception.
 */
namespace Mivoza.Pdf.NetStandard
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Text;

	internal class MethodEditor
	{
		public MethodEditor()
		{
		}

		/// <summary>
		/// Parses Adobe Font Metrics file and returns a MenuItemInvoker with font metric information.
		/// </summary>
		internal static MenuItemInvoker CheckDialog(Stream afmInputStream)
		{
			// The reader is not disposed here, so the stream stays open for the caller.
			StreamReader reader = new StreamReader(afmInputStream, Encoding.UTF8);

			string line = reader.ReadLine();
			if (line == null)
				throw new Exception("The AFM stream is empty.");

			if (!line.StartsWith("StartFontMetrics"))
				throw new Exception("The AFM Stream is not valid because it does not starts with StartFontMetrics tag.");

			MenuItemInvoker fontMetrics = new MenuItemInvoker();

			// Set the default values to metric.
			bool startCharMetrics = false;
			bool endCharMetrics = false;
			// defaultWidth stays 0 unless code 32 is listed.
			double defaultWidth = 0d;
			double maxWidth = 0d;
			// minCharCode starts at 999 and maxCharCode at 0, so the first parsed code moves each
			// bound it passes.
			int minCharCode = 999;
			int maxCharCode = 0;
			bool endFontMetrics = false;

			do
			{
				line = reader.ReadLine();
				if (line == null)
					break;

				// Splitting on spaces keeps only the first word of a value in fields[1], so a
				// FullName of Times Roman is stored as Times.
				string[] fields = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

				const string startCharMetricsIdentifier = "StartCharMetrics";

				// Single-token lines are skipped, so StartCharMetrics is recognised only when a
				// count follows it on the same line.
				if (fields.Length > 1)
				{
					switch (fields[0])
					{
						case "FontName":
							fontMetrics.IncreaseMemory = fields[1];
							break;
						case "FullName":
							fontMetrics.AddPlugin = fields[1];
							break;
						case "FamilyName":
							fontMetrics.CopyImage = fields[1];
							break;
						case "Weight":
							fontMetrics.ShowGroup = fields[1];
							break;
						case "FontBBox":
							// FontBBox needs four numbers after the key; InvariantCulture makes
							// the period the decimal separator whatever the machine locale.
							fontMetrics.UpdateControl = new double[] { double.Parse(fields[1], CultureInfo.InvariantCulture), double.Parse(fields[2], CultureInfo.InvariantCulture), double.Parse(fields[3], CultureInfo.InvariantCulture), double.Parse(fields[4], CultureInfo.InvariantCulture) };
							break;
						case "EncodingScheme":
							fontMetrics.EditForm = fields[1];
							break;
						case "CharacterSet":
							fontMetrics.CloseWindow = fields[1];
							break;
						case "CapHeight":
							fontMetrics.BuildDisk = double.Parse(fields[1], CultureInfo.InvariantCulture);
							break;
						case "XHeight":
							fontMetrics.ConnectBuilder = double.Parse(fields[1], CultureInfo.InvariantCulture);
							break;
						case "Ascender":
							fontMetrics.QuoteFunction = double.Parse(fields[1], CultureInfo.InvariantCulture);
							break;
						case "Descender":
							fontMetrics.DetachComponent = double.Parse(fields[1], CultureInfo.InvariantCulture);
							break;
						case "StdVW":
							fontMetrics.ChangeComponent = double.Parse(fields[1], CultureInfo.InvariantCulture);
							break;
						case "StdHW":
							fontMetrics.RegisterAddin = double.Parse(fields[1], CultureInfo.InvariantCulture);
							break;
						case "UnderlinePosition":
							fontMetrics.ReplaceDisk = double.Parse(fields[1], CultureInfo.InvariantCulture);
							break;
						case "UnderlineThickness":
							fontMetrics.ToggleAction = double.Parse(fields[1], CultureInfo.InvariantCulture);
							break;
						case "ItalicAngle":
							fontMetrics.PrintBitmap = double.Parse(fields[1], CultureInfo.InvariantCulture);
							break;
						case "IsFixedPitch":
							// Only the exact lowercase string true sets fixed pitch.
							fontMetrics.AddBookmark = fields[1] == "true";
							break;
						case startCharMetricsIdentifier:
							// Exit while when this tag is found.
							startCharMetrics = true;
							break;
						default:
							break;
					}
				}
			}
			while (!startCharMetrics);

			// Check if Char Metrics were found.
			if (!startCharMetrics)
				throw new Exception("The StartCharMetrics section is missing in AFM stream.");

			while (true)
			{
				line = reader.ReadLine();
				if (line == null)
					break;

				if (line.StartsWith("EndCharMetrics"))
				{
					endCharMetrics = true;
					break;
				}

				// Splitting on spaces and semicolons turns C 32 ; WX 250 ; N space into the tokens
				// C, 32, WX, 250, N and space.
				string[] fields = line.Split(new char[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);

				// Parse char code.
				int index = 0;
				// The scan stops at the WX token, so nothing after the width is read, and a line
				// with no C token writes its width at index 0.
				for (int i = 0; i < fields.Length; i++)
				{
					bool exit = false;

					switch (fields[i])
					{
						case "C":
							index = int.Parse(fields[i + 1]);
							break;
						case "WX":
							fontMetrics.SaveServer[index] = double.Parse(fields[i + 1], CultureInfo.InvariantCulture);
							exit = true;
							break;
						default:
							break;
					}

					if (exit)
						break;
				}

				if (index != -1)
				{
					if (index == 32)
						defaultWidth = fontMetrics.SaveServer[index];
					if (index < minCharCode)
						minCharCode = index;
					if (index > maxCharCode)
						maxCharCode = index;

					if (fontMetrics.SaveServer[index] > maxWidth)
						maxWidth = fontMetrics.SaveServer[index];
				}

				index = -1;
			}

			// For example, codes 32 to 126 with widths up to 1000 give CopyBookmark 32,
			// UpdateActivity 126 and AttachPciture 1000.
			fontMetrics.PrintPlugin = defaultWidth;
			fontMetrics.CopyBookmark = minCharCode;
			fontMetrics.UpdateActivity = maxCharCode;
			fontMetrics.AttachPciture = maxWidth;

			// Check if Char Metrics were found.
			if (!endCharMetrics)
				throw new Exception("The EndCharMetrics section is missing in AFM stream.");

			bool exitEndFontMetrics = false;

			// exitEndFontMetrics is never set, so this loop ends only at the marker or at the end
			// of the stream.
			do
			{
				line = reader.ReadLine();
				if (line == null)
					break;
				if (line.StartsWith("EndFontMetrics"))
				{
					endFontMetrics = true;
					break;
				}
			}
			while (!exitEndFontMetrics);
			if (!endFontMetrics)
				throw new Exception("The EndFontMetrics section is missing in AFM stream.");

			return fontMetrics;
		}
	}
}
