/*
 * Feature tests that build a document with the library or from hand-written PDF objects, save it,
 * and check it by reloading or through external tools (pdftotext, pdffonts, pdftoppm, pdfimages,
 * pdfinfo, pdfsig, pdftohtml, all needed on the path), with ZXing reading barcodes back. PdfFile
 * and ContentStream write minimal files whose object 1 is the catalog, LoadContent wraps one
 * content stream in such a file, and GrayTiff and StripTiff write TIFF images byte by byte. Run
 * fails the test on a non-zero exit. RenderGray returns a row-major gray array indexed y * width +
 * x from the top left, one pixel per point at 72 dpi.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Mivoza.Pdf;
using Mivoza.Pdf.Actions;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Destinations;
using Mivoza.Pdf.DigitalSignatures;
using Mivoza.Pdf.FlowDocument;
using Mivoza.Pdf.Forms;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.FormattedContent;
using Mivoza.Pdf.Graphics.Svg;
using Mivoza.Pdf.Graphics.Text;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.Standards;
using Mivoza.Pdf.Transforms;

namespace Mivoza.Pdf.Tests
{
    public class FeatureJobTests
    {
        /// <summary>
        /// Tests using this path need the font installed there; it is read both by path and, in the
        /// GSUB test, as raw bytes that get patched.
        /// </summary>
        const string DejaVu = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        /// <summary>
        /// Writes to a fixed name in the temporary folder, so a rerun overwrites the last output,
        /// and each test passes its own name to keep its files apart.
        /// </summary>
        static string Save(PdfFixedDocument doc, string name)
        {
            string path = Path.Combine(Path.GetTempPath(), "mivoza-" + name + ".pdf");
            using (var fs = File.Create(path)) doc.Save(fs);
            return path;
        }

        // A one-page file whose page draws the given content, with Helvetica as font /F1.
        static PdfFixedDocument LoadContent(string content)
        {
            // The page is 200 x 200 points, and /F1 in its resources lets the content select
            // Helvetica with "/F1 size Tf".
            return new PdfFixedDocument(new MemoryStream(PdfFile(
                "<</Type/Catalog/Pages 2 0 R>>",
                "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 200 200]/Contents 4 0 R/Resources<</Font<</F1<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>>>>>>>",
                ContentStream(content))));
        }

        static string Run(string tool, string args)
        {
            // Both streams are redirected so the tool's error text can go into the failure
            // message.
            var psi = new ProcessStartInfo(tool, args) { RedirectStandardOutput = true, RedirectStandardError = true };
            using var p = Process.Start(psi);
            string output = p.StandardOutput.ReadToEnd();
            string error = p.StandardError.ReadToEnd();
            p.WaitForExit();
            // A non-zero exit fails the test with the tool name and its error output; otherwise
            // the standard output is returned for matching.
            Assert.True(p.ExitCode == 0, tool + ": " + error);
            return output;
        }

        /// <summary>
        /// -layout keeps horizontal placement as runs of spaces, which the flow-table patterns rely
        /// on to find a row's cells on one line.
        /// </summary>
        static string PdfToText(string path) => Run("pdftotext", "-layout \"" + path + "\" -");

        // A PDF file from the bodies of objects 1, 2, ... with object 1 as the catalog.
        static byte[] PdfFile(params string[] objects)
        {
            // Builds the file as text. Each object's offset is the builder's length just before
            // it, which equals its byte offset because ASCII writes one byte per character. For
            // example, "%PDF-1.7\n" is 9 characters, so object 1 starts at offset 9.
            var pdf = new StringBuilder("%PDF-1.7\n");
            var offsets = new int[objects.Length];
            for (int i = 0; i < objects.Length; i++)
            {
                offsets[i] = pdf.Length;
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            // The table has one entry per object plus the free entry for object 0. Each entry is
            // exactly 20 bytes: a 10-digit offset, a space, a 5-digit generation, a space, n, a
            // space and a newline, as the fixed-width format requires.
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            // The trailer's /Size counts object 0 too, and startxref gives the offset of the xref
            // keyword recorded above.
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        /// <summary>
        /// Length counts only the characters of content, which are its bytes under the ASCII
        /// encoding PdfFile uses; the line break before endstream is not part of the data.
        /// </summary>
        static string ContentStream(string content) => "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream";

        // Renders page 1 in 8-bit gray with pdftoppm and returns its pixels.
        static byte[] RenderGray(string path, int dpi, out int width, out int height)
        {
            // ChangeExtension with null drops the extension, and -singlefile makes pdftoppm write
            // prefix.pgm without a page number, which is the name read next.
            string prefix = Path.ChangeExtension(path, null);
            Run("pdftoppm", "-gray -r " + dpi + " -singlefile \"" + path + "\" \"" + prefix + "\"");
            byte[] pgm = File.ReadAllBytes(prefix + ".pgm");
            int pos = 0;
            // Next skips whitespace, then returns the run of non-whitespace characters that
            // follows, leaving pos just past it.
            string Next() { while (char.IsWhiteSpace((char)pgm[pos])) pos++; int s = pos; while (!char.IsWhiteSpace((char)pgm[pos])) pos++; return Encoding.ASCII.GetString(pgm, s, pos - s); }
            Assert.Equal("P5", Next());
            // The P5 header holds width, height and maximum value. The maximum is skipped, and
            // pos++ steps over the single whitespace byte ending the header, so pos lands on the
            // first pixel. Pixels are then taken as one byte each, row by row from the top.
            width = int.Parse(Next()); height = int.Parse(Next()); Next(); pos++;
            byte[] pixels = new byte[width * height];
            Array.Copy(pgm, pos, pixels, 0, pixels.Length);
            return pixels;
        }

        static string Decode(byte[] gray, int width, int height)
        {
            // TryHarder makes the reader search longer; when nothing is found the result is null,
            // and ?. turns that into null text.
            var reader = new ZXing.BarcodeReaderGeneric();
            reader.Options.TryHarder = true;
            var result = reader.Decode(new ZXing.RGBLuminanceSource(gray, width, height, ZXing.RGBLuminanceSource.BitmapFormat.Gray8));
            return result?.Text;
        }

        [Fact]
        public void EmbeddedTrueTypeFontDrawsUnicodeText()
        {
            var doc = new PdfFixedDocument();
            var page = doc.Pages.Add();
            var font = new PdfUnicodeTrueTypeFont(DejaVu, 16, true);
            page.Graphics.DrawString("Grüße Ωμέγα Привет", font, new PdfBrush(new PdfRgbColor(0, 0, 0)), 50, 50);
            string path = Save(doc, "ttf");

            Assert.Contains("Grüße Ωμέγα Привет", PdfToText(path));
            // The pdffonts row must show the font name, the CID TrueType type, the Identity-H
            // encoding, yes in the embedded column, any word in the subset column and yes for a
            // ToUnicode map.
            Assert.Matches(@"DejaVuSans\s+CID TrueType\s+Identity-H\s+yes\s+\w+\s+yes", Run("pdffonts", "\"" + path + "\""));
        }

        [Fact]
        public void StandardFontMeasuresWithAfmWidthsAndDraws()
        {
            // The five widths sum to 2278 units; at size 10 that is 2278 / 1000 × 10 = 22.78
            // points, compared to two decimals.
            var font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
            // Helvetica AFM widths: H 722, e 556, l 222, l 222, o 556.
            Assert.Equal(22.78, PdfTextEngine.MeasureString("Hello", font).Width, 2);

            var doc = new PdfFixedDocument();
            doc.Pages.Add().Graphics.DrawString("Hello standard font", new PdfStandardFont(PdfStandardFontFace.TimesRomanBold, 14), new PdfBrush(new PdfRgbColor(0, 0, 0)), 50, 50);
            Assert.Contains("Hello standard font", PdfToText(Save(doc, "std14")));
        }

        [Fact]
        public void Code39AndQrBarcodesDecodeFromTheRenderedPage()
        {
            var doc = new PdfFixedDocument();
            var page = doc.Pages.Add();
            var code39 = new PdfCode39Barcode("MIVOZA-39");
            // 1.5-point modules become about 3 pixels at the 150 dpi rendering below.
            code39.XDimension = 1.5;
            page.Graphics.DrawBarcode(code39, 40, 40);
            var qr = new PdfQrBarcode { Data = "https://example.org/q?x=15", XDimension = 4 };
            page.Graphics.DrawBarcode(qr, 40, 300);
            string path = Save(doc, "barcodes");

            byte[] gray = RenderGray(path, 150, out int w, out int h);
            // A split 280 points down at 150 dpi is 280 / 72 × 150 = 583.3, truncated to row 583.
            // It falls between the Code 39 drawn at y 40 and the QR code at y 300, so each half
            // holds one barcode. Each half is decoded on its own because the reader returns a
            // single result.
            int split = (int)(280 / 72.0 * 150);
            byte[] top = new byte[w * split], bottom = new byte[w * (h - split)];
            // The pixels are row-major, so the first split rows are the first w × split bytes, and
            // the bottom half is everything after them.
            Array.Copy(gray, top, top.Length);
            Array.Copy(gray, top.Length, bottom, 0, bottom.Length);
            Assert.Equal("MIVOZA-39", Decode(top, w, split));
            Assert.Equal("https://example.org/q?x=15", Decode(bottom, w, h - split));
        }

        // Draws the barcode alone on a page and decodes it as the one format given.
        static string DecodeBarcode(Pdf1DBarcode barcode, string name, ZXing.BarcodeFormat format)
        {
            // Every barcode passed in is drawn with 1.5-point modules at (40, 40) and rendered at
            // 150 dpi. PossibleFormats limits the reader to the one format given.
            // ReturnCodabarStartEnd keeps Codabar's start and stop characters in the decoded text.
            var doc = new PdfFixedDocument();
            barcode.XDimension = 1.5;
            doc.Pages.Add().Graphics.DrawBarcode(barcode, 40, 40);
            byte[] gray = RenderGray(Save(doc, name), 150, out int w, out int h);
            var reader = new ZXing.BarcodeReaderGeneric();
            reader.Options.TryHarder = true;
            reader.Options.PossibleFormats = new[] { format };
            reader.Options.ReturnCodabarStartEnd = true;
            return reader.Decode(new ZXing.RGBLuminanceSource(gray, w, h, ZXing.RGBLuminanceSource.BitmapFormat.Gray8))?.Text;
        }

        [Fact]
        public void Code93Code32AndCodabarBarcodesDecodeFromTheRenderedPage()
        {
            Assert.Equal("A4B", DecodeBarcode(new PdfCode93Barcode("A4B"), "code93", ZXing.BarcodeFormat.CODE_93));
            // 12345678 and its check digit 8, in base 32.
            Assert.Equal("3PRM8N", DecodeBarcode(new PdfCode32Barcode("12345678"), "code32", ZXing.BarcodeFormat.CODE_39));
            // The A and B around the data are the Codabar start and stop characters, kept in the
            // text by the reader option set in DecodeBarcode.
            Assert.Equal("A1234B", DecodeBarcode(new PdfCodabarBarcode("1234"), "codabar", ZXing.BarcodeFormat.CODABAR));
        }

        /// <summary>
        /// The check value 10 is appended as the two digits 1 and 0 after the data, so six digits
        /// come back from four.
        /// </summary>
        [Fact]
        public void MsiBarcodeWhoseCheckValueIsTenDecodes()
        {
            // 6*2 + 3*3 + 2*4 + 1*5 = 34, remainder 1 modulo 11: check value 10.
            Assert.Equal("123610", DecodeBarcode(new PdfMsiPlesseyBarcode("1236"), "msi", ZXing.BarcodeFormat.MSI));
        }

        [Fact]
        public void UspsPicBarcodeOfTwentyOneDigitsIsDrawnWithItsText()
        {
            var doc = new PdfFixedDocument();
            // The data has 21 digits. The expected text has 22, the given digits followed by a 1,
            // printed in groups of four with two left at the end.
            doc.Pages.Add().Graphics.DrawBarcode(new PdfUspsPicBarcode("920550000000000000000"), 40, 40);
            Assert.Contains("9205 5000 0000 0000 0000 01", PdfToText(Save(doc, "uspspic")));
        }

        [Fact]
        public void FormFieldIsFilledExportedAndFlattened()
        {
            var doc = new PdfFixedDocument();
            var page = doc.Pages.Add();
            var field = new PdfTextBoxField("name");
            field.Widgets.Add(new PdfTextBoxWidget { VisualRectangle = new PdfVisualRectangle(50, 50, 200, 20) });
            page.Fields.Add(field);
            field.Text = "Ada Lovelace";

            var xfdf = new MemoryStream();
            // The last argument names the PDF the XFDF refers to. The pattern allows whitespace
            // between the field element and its value element.
            doc.Form.ExportData(xfdf, PdfFormDataFormat.XFDF, "form.pdf");
            Assert.Matches("<field name=\"name\">\\s*<value>Ada Lovelace</value>", Encoding.UTF8.GetString(xfdf.ToArray()));

            // Flattening turns each field into page content and removes it from the form, so
            // pdftotext still finds the text while the reloaded form has no fields.
            doc.Form.FlattenFields();
            string path = Save(doc, "form");
            Assert.Contains("Ada Lovelace", PdfToText(path));
            using var reloaded = File.OpenRead(path);
            Assert.Empty(new PdfFixedDocument(reloaded).Form.Fields);
        }

        [Fact]
        public void PushButtonIconIsDrawnWithoutACaption()
        {
            var doc = new PdfFixedDocument();
            var page = doc.Pages.Add();
            var field = new PdfPushButtonField("logo");
            var widget = new PdfPushButtonWidget { VisualRectangle = new PdfVisualRectangle(50, 50, 40, 40) };
            field.Widgets.Add(widget);
            page.Fields.Add(field);
            var icon = new PdfFormXObject(20, 20);
            icon.Graphics.DrawRectangle(new PdfBrush(new PdfGrayColor(0)), 0, 0, 20, 20);
            widget.Icon = icon;
            widget.IconLayout = PdfPushButtonIconLayout.IconOnly;

            // The 40 x 40 button at (50, 50) spans pixels 50 to 90 at 72 dpi, and a centred 20 x
            // 20 icon spans 60 to 80, so pixel (70, 70) must be darker than 64.
            byte[] gray = RenderGray(Save(doc, "pushbutton-icon"), 72, out int w, out _);
            // The icon stands centred in the button: the button's middle is black.
            Assert.True(gray[70 * w + 70] < 64);
        }

        [Fact]
        public void PushButtonWithAnIconOnlyAndACaptionEndsItsTextBlockAndKeepsItsIconWhenLoaded()
        {
            var doc = new PdfFixedDocument();
            var page = doc.Pages.Add();
            var field = new PdfPushButtonField("logo");
            page.Fields.Add(field);
            // The field's own widget, which has Helvetica as its font.
            var widget = (PdfPushButtonWidget)field.Widgets[0];
            widget.VisualRectangle = new PdfVisualRectangle(50, 50, 40, 40);
            var icon = new PdfFormXObject(20, 20);
            icon.Graphics.DrawRectangle(new PdfBrush(new PdfGrayColor(0)), 0, 0, 20, 20);
            widget.Icon = icon;
            widget.Caption = "Logo";
            widget.IconLayout = PdfPushButtonIconLayout.IconOnly;
            using var stream = File.OpenRead(Save(doc, "pushbutton-icon-caption"));

            var loaded = new PdfFixedDocument(stream);
            // The normal appearance is read from the widget's /AP dictionary in the reloaded file
            // and decoded to its content operators.
            var appearances = (Mivoza.Pdf.Core.Cos.PdfCosDictionary)loaded.Pages[0].Annotations[0].CosDictionary["/AP"];
            var normal = (Mivoza.Pdf.Core.Cos.PdfCosStream)appearances["/N"];
            string content = Encoding.ASCII.GetString(((Mivoza.Pdf.Core.PdfBlockStream)normal.DecodedStream).ToArray());
            // \b keeps BT and ET from matching inside longer tokens. Exactly one of each means the
            // text block opened with the caption is also closed, even though the layout shows only
            // the icon.
            Assert.Equal(1, System.Text.RegularExpressions.Regex.Matches(content, @"\bBT\b").Count);
            Assert.Equal(1, System.Text.RegularExpressions.Regex.Matches(content, @"\bET\b").Count);

            // Redrawn after loading, the button still shows its icon, centred.
            Assert.IsType<PdfPushButtonWidget>(loaded.Pages[0].Annotations[0]).Caption = "New";
            // Pixel (62, 70) lies inside the icon's span of 60 to 80, left of the middle; dark
            // there means the appearance drawn after the caption change still has the icon.
            byte[] gray = RenderGray(Save(loaded, "pushbutton-reloaded"), 72, out int w, out _);
            Assert.True(gray[70 * w + 62] < 64, "pixel " + gray[70 * w + 62]);
        }

        [Fact]
        public void FdfSetAndClearFlagsChangeOnlyTheFlagsTheyName()
        {
            var doc = new PdfFixedDocument();
            var page = doc.Pages.Add();
            var name = new PdfTextBoxField("name");
            name.Widgets.Add(new PdfTextBoxWidget { VisualRectangle = new PdfVisualRectangle(50, 50, 200, 20) });
            var notes = new PdfTextBoxField("notes");
            notes.Widgets.Add(new PdfTextBoxWidget { VisualRectangle = new PdfVisualRectangle(50, 80, 200, 20) });
            var colour = new PdfComboBoxField("colour");
            colour.Widgets.Add(new PdfComboBoxWidget { VisualRectangle = new PdfVisualRectangle(50, 110, 200, 20) });
            var choice = new PdfRadioButtonField("choice");
            page.Fields.Add(name);
            page.Fields.Add(notes);
            page.Fields.Add(colour);
            page.Fields.Add(choice);
            notes.Required = true;
            colour.Editable = true;
            // ClrFf 8192 clears Password, SetFf 4096 sets Multiline, ClrFf 4194304 clears DoNotSpellCheck, ClrFf 33554432 RadiosInUnison.
            string fdf = "%FDF-1.2\n1 0 obj\n<< /FDF << /Fields [ << /T (name) /V (Ada) /ClrFf 8192 >> << /T (notes) /V (Line) /SetFf 4096 >>"
                + " << /T (colour) /ClrFf 4194304 >> << /T (choice) /ClrFf 33554432 >> ] >> >>\nendobj\ntrailer\n<< /Root 1 0 R >>\n%EOF\n";
            // The asserts check both sides. Flags named by ClrFf or SetFf change, while the rest
            // stay as they were: those set before the import (Required, Editable) and those at
            // their defaults (Scroll, SpellCheck).
            doc.Form.ImportData(new MemoryStream(Encoding.ASCII.GetBytes(fdf)), PdfFormDataFormat.FDF);

            Assert.Equal("Ada", name.Text);
            Assert.False(name.Comb);
            Assert.False(name.ReadOnly);
            Assert.True(name.Scroll);
            Assert.True(name.SpellCheck);
            Assert.True(notes.Multiline);
            Assert.True(notes.Required);
            Assert.True(colour.Editable);
            Assert.False(colour.ReadOnly);
            Assert.False(choice.NoToggleToOff);
        }

        [Fact]
        public void FileFlattenKeepsTheTextOfAWidgetWithoutAPageReference()
        {
            var doc = new PdfFixedDocument();
            var field = new PdfTextBoxField("name");
            field.Widgets.Add(new PdfTextBoxWidget { VisualRectangle = new PdfVisualRectangle(50, 50, 200, 20) });
            doc.Pages.Add().Fields.Add(field);
            field.Text = "Ada Lovelace";
            var saved = new MemoryStream();
            doc.Save(saved);
            // A widget's /P is optional: the file is written again without it, every offset kept.
            string pdf = System.Text.RegularExpressions.Regex.Replace(Encoding.Latin1.GetString(saved.ToArray()), @"/P \d+ 0 R", m => new string(' ', m.Length));

            // Each match is replaced by as many spaces as it had characters, so the
            // cross-reference offsets still point at their objects. The pattern needs a space
            // after /P, so /Parent is untouched. Latin-1 keeps binary stream bytes unchanged
            // through the round trip.
            var file = new Mivoza.Pdf.Core.PdfFileEx(new MemoryStream(Encoding.Latin1.GetBytes(pdf)));
            // Flattening works here on the file rather than on a fixed document. The widget can
            // now be tied to its page only through the page's annotation list, and its text must
            // still end up on that page.
            file.FlattenFormFields();
            string path = Path.Combine(Path.GetTempPath(), "mivoza-flatten-nop.pdf");
            file.Save(path);
            Assert.Contains("Ada Lovelace", PdfToText(path));
        }

        [Fact]
        public void ListBoxValueSetByIndexIsTheSelectionSaved()
        {
            var doc = new PdfFixedDocument();
            var field = new PdfListBoxField("colour");
            field.Widgets.Add(new PdfListBoxWidget { VisualRectangle = new PdfVisualRectangle(50, 50, 200, 60) });
            doc.Pages.Add().Fields.Add(field);
            field.Items.Add(new PdfListItem("Red", "red"));
            field.Items.Add(new PdfListItem("Green", "green"));
            field.SelectedIndex = 0;
            // Value is given the index 1 after SelectedIndex 0, and the saved /I and /V must both
            // follow the later assignment, the second item.
            field.Value = 1;
            string pdf = Encoding.ASCII.GetString(File.ReadAllBytes(Save(doc, "listbox")));

            // /I, which a reader takes before /V, holds the index of the value now set.
            Assert.Matches(@"/I \[1\s*\]", pdf);
            Assert.Contains("/V (green)", pdf);
        }

        [Fact]
        public void TextIsExtractedFromALoadedPage()
        {
            var doc = new PdfFixedDocument();
            doc.Pages.Add().Graphics.DrawString("Extract me 42", new PdfStandardFont(PdfStandardFontFace.Helvetica, 12), new PdfBrush(new PdfRgbColor(0, 0, 0)), 50, 50);
            using var stream = File.OpenRead(Save(doc, "extract"));

            var loaded = new PdfFixedDocument(stream);
            Assert.Contains("Extract me 42", new PdfContentExtractor(loaded.Pages[0]).ExtractText());
        }

        [Fact]
        public void SvgRotateAboutACentreTurnsTheShapeInPlace()
        {
            string svg = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"100\" height=\"100\">"
                + "<rect x=\"0\" y=\"0\" width=\"50\" height=\"50\" fill=\"black\" transform=\"rotate(180 50 50)\"/></svg>";
            var drawing = new PdfSvgDrawing(new MemoryStream(Encoding.UTF8.GetBytes(svg)));
            // RenderSvgDrawing fills in the drawing's content before the drawing is placed on the
            // page as a form.
            drawing.RenderSvgDrawing();
            var doc = new PdfFixedDocument();
            doc.Pages.Add().Graphics.DrawFormXObject(drawing, 0, 0, 100, 100);
            // The 100 x 100 drawing at (0, 0) covers pixels 0 to 100 at 72 dpi. rotate(180 50 50)
            // maps (x, y) to (100 - x, 100 - y), so the square from 0 to 50 lands on 50 to 100,
            // and (25, 25) must be lighter than 192.
            byte[] gray = RenderGray(Save(doc, "svg-rotate"), 72, out int w, out int h);
            // Turned half a turn about (50,50), the square moves from the top left to the bottom right.
            Assert.True(gray[75 * w + 75] < 64, "bottom right " + gray[75 * w + 75]);
            Assert.True(gray[25 * w + 25] > 192, "top left " + gray[25 * w + 25]);
        }

        [Fact]
        public void TextIsExtractedWithAFontWhoseDifferencesSitOnMacExpertEncoding()
        {
            // Differences [65/A/B] give codes 65 and 66 the names A and B over the base encoding,
            // so the shown string (AB) has to be extracted through those names, not through the
            // base encoding.
            var loaded = new PdfFixedDocument(new MemoryStream(PdfFile(
                "<</Type/Catalog/Pages 2 0 R>>",
                "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 300 100]/Resources<</Font<</F1 4 0 R>>>>/Contents 5 0 R>>",
                "<</Type/Font/Subtype/Type1/BaseFont/Helvetica/Encoding<</BaseEncoding/MacExpertEncoding/Differences[65/A/B]>>>>",
                ContentStream("BT /F1 12 Tf 10 50 Td (AB) Tj ET"))));
            Assert.Contains("AB", new PdfContentExtractor(loaded.Pages[0]).ExtractText());
        }

        [Fact]
        public void PageWithMoreRestoresThanSavesIsExtractedAndConverted()
        {
            // The two leading Q restore a state that was never saved. Text, image, visual-object
            // and optional-content extraction, and both colour transforms on fresh loads, must all
            // get through this underflow. Besides the three checks, the test passes as long as no
            // call throws; no group named OC1 exists on the page.
            const string content = "Q Q 0.5 g BT /F1 12 Tf 50 100 Td (Restored) Tj ET";
            var extractor = new PdfContentExtractor(LoadContent(content).Pages[0]);
            Assert.Contains("Restored", extractor.ExtractText());
            Assert.Empty(extractor.ExtractImages(false));
            Assert.NotEmpty(extractor.ExtractVisualObjects(false));
            extractor.ExtractOptionalContentGroup("OC1");
            new PdfPageTransformer(LoadContent(content).Pages[0]).ApplyTransform(new PdfConvertToGrayTransform());
            new PdfPageTransformer(LoadContent(content).Pages[0]).ApplyTransform(new PdfConvertToCmykTransform());
        }

        [Fact]
        public void SignatureMadeWithATestCertificateVerifies()
        {
            // A self-signed 2048-bit RSA certificate using SHA-256 and PKCS#1 v1.5 padding, valid
            // from a day before to a day after the current time.
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=Test Signer, E=signer@example.org", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));

            var doc = new PdfFixedDocument();
            var page = doc.Pages.Add();
            page.Graphics.DrawString("Signed page", new PdfStandardFont(PdfStandardFontFace.Helvetica, 12), new PdfBrush(new PdfRgbColor(0, 0, 0)), 50, 50);
            var field = new PdfSignatureField("signature");
            // Only the certificate is set; the signature itself is produced when the document is
            // saved below.
            field.Signature = new PdfCmsDigitalSignature { Certificate = cert };
            page.Fields.Add(field);
            string path = Save(doc, "signed");

            Assert.Contains("Signature Validation: Signature is Valid.", Run("pdfsig", "\"" + path + "\""));
            byte[] pdf = File.ReadAllBytes(path);
            pdf[11] ^= 1; // a byte of the binary header comment, inside the signed range
            File.WriteAllBytes(path, pdf);
            // Flipping the lowest bit of one signed byte leaves the file readable but changes its
            // digest, which pdfsig must report.
            Assert.Contains("Signature Validation: Digest Mismatch.", Run("pdfsig", "\"" + path + "\""));
        }

        [Fact]
        public void LoadedPageConvertedToGrayRendersWithoutColour()
        {
            var doc = new PdfFixedDocument();
            var page = doc.Pages.Add();
            // The page is filled with a strong red. After the gray transform the rendered pixel
            // must have equal R, G and B and be darker than 200, so the fill became a gray instead
            // of turning white or vanishing.
            page.Graphics.DrawRectangle(new PdfBrush(new PdfRgbColor(220, 30, 30)), 0, 0, page.Width, page.Height);
            using var source = File.OpenRead(Save(doc, "colour"));
            var loaded = new PdfFixedDocument(source);
            new PdfPageTransformer(loaded.Pages[0]).ApplyTransform(new PdfConvertToGrayTransform());
            string path = Save(loaded, "gray");

            string prefix = Path.ChangeExtension(path, null);
            // At 10 dpi the page renders small. The last three bytes of the PPM are the
            // bottom-right pixel, read without parsing the header.
            Run("pdftoppm", "-r 10 -singlefile \"" + path + "\" \"" + prefix + "\"");
            byte[] ppm = File.ReadAllBytes(prefix + ".ppm");
            byte rr = ppm[ppm.Length - 3], g = ppm[ppm.Length - 2], b = ppm[ppm.Length - 1];
            Assert.True(rr == g && g == b && rr < 200, $"pixel {rr},{g},{b}");
        }

        [Fact]
        public void PaletteImageOfOddWidthKeepsItsTransparencyRowByRow()
        {
            // 3 x 2 pixels, 4-bit palette with tRNS: the first row transparent, the second opaque black.
            byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAACBAMAAABvWnspAAAABlBMVEUAAAAAAAClZ7nPAAAAAnRSTlMA/1uRIrUAAAAOSURBVHicY2BgYBAUAAAAOAAiSmdFqgAAAABJRU5ErkJggg==");
            var doc = new PdfFixedDocument();
            // 3 x 2 pixels drawn at 30 x 20 points make each image pixel 10 x 10 points. At 72
            // dpi, rows 5 and 15 sample the first and second image rows, and columns 5, 15 and 25
            // each image column. At 4 bits a pixel, a 3-pixel row takes 12 bits and is padded to 2
            // bytes.
            doc.Pages.Add().Graphics.DrawImage(new PdfPngImage(new MemoryStream(png)), 0, 0, 30, 20);
            byte[] gray = RenderGray(Save(doc, "png4"), 72, out int w, out _);
            foreach (int x in new[] { 5, 15, 25 })
            {
                // A transparent pixel shows the white page (255); an opaque black one gives 0.
                Assert.Equal(255, gray[5 * w + x]);
                Assert.Equal(0, gray[15 * w + x]);
            }
        }

        [Fact]
        public void SvgGradientsGivenInPercentOfTheBoxSpanTheShape()
        {
            string svg = "<svg xmlns='http://www.w3.org/2000/svg' width='200' height='100' viewBox='0 0 200 100'><defs>" +
                "<linearGradient id='l' x1='0%' x2='100%'><stop offset='0' stop-color='#000'/><stop offset='1' stop-color='#fff'/></linearGradient>" +
                "<radialGradient id='r' cx='50%' cy='50%' r='50%'><stop offset='0' stop-color='#fff'/><stop offset='1' stop-color='#000'/></radialGradient>" +
                "</defs><rect width='100' height='100' fill='url(#l)'/><rect x='100' width='100' height='100' fill='url(#r)'/></svg>";
            var drawing = new Mivoza.Pdf.Graphics.Svg.PdfSvgDrawing(new MemoryStream(Encoding.UTF8.GetBytes(svg)));
            drawing.RenderSvgDrawing();
            var doc = new PdfFixedDocument();
            doc.Pages.Add().Graphics.DrawFormXObject(drawing, 0, 0, 200, 100);
            // At 72 dpi the 200 x 100 drawing maps one unit to one pixel. The linear gradient runs
            // over x 0 to 100 of its box, so x 3 is near black, x 50 near middle gray even at row
            // 90, and x 97 near white. The radial one is centred at (150, 50) with radius 50, so x
            // 103 and x 197 lie at its edge.
            byte[] gray = RenderGray(Save(doc, "svggradient"), 72, out int w, out _);
            // Black to white from left to right over the first box, at any height.
            Assert.InRange(gray[10 * w + 3], 0, 30);
            Assert.InRange(gray[90 * w + 50], 100, 155);
            Assert.InRange(gray[50 * w + 97], 225, 255);
            // White at the centre of the second box, black at its sides.
            Assert.InRange(gray[50 * w + 150], 225, 255);
            Assert.InRange(gray[50 * w + 103], 0, 30);
            Assert.InRange(gray[50 * w + 197], 0, 30);
        }

        [Fact]
        public void AnnotationDateIsWrittenInTheGregorianCalendarWhateverTheCulture()
        {
            // Under th-TH the default calendar is the Thai Buddhist one, whose year numbers differ
            // from Gregorian ones. A date formatted or parsed with the current culture would
            // therefore come out in another year. The date is set, saved and read back under that
            // culture, read again under the invariant culture, and the original culture is
            // restored in finally whatever happens.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            var doc = new PdfFixedDocument();
            var note = new PdfTextAnnotation { Contents = "Dated", Location = new PdfPoint(100, 100) };
            doc.Pages.Add().Annotations.Add(note);
            try
            {
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("th-TH");
                note.CreationDate = new DateTime(2024, 1, 2, 3, 4, 5);
                using var stream = File.OpenRead(Save(doc, "thai-date"));
                var loaded = new PdfFixedDocument(stream);
                Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), loaded.Pages[0].Annotations[0].CreationDate);
                System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), loaded.Pages[0].Annotations[0].CreationDate);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AnnotationAndBookmarkSurviveSaveAndLoad()
        {
            var doc = new PdfFixedDocument();
            doc.Pages.Add();
            var page = doc.Pages.Add();
            page.Annotations.Add(new PdfTextAnnotation { Contents = "Check this", Location = new PdfPoint(100, 100) });
            doc.Outline.Add(new PdfOutlineItem { Title = "Second page", Destination = new PdfPageDirectDestination { Page = page } });
            string path = Save(doc, "annot");
            // -xml writes the outline as item elements carrying their 1-based target page, -i
            // skips images, -q quiets messages and -stdout sends the XML to standard output.
            Assert.Contains("<item page=\"2\">Second page</item>", Run("pdftohtml", "-xml -stdout -i -q \"" + path + "\""));

            using var stream = File.OpenRead(path);
            var loaded = new PdfFixedDocument(stream);
            var note = Assert.IsType<PdfTextAnnotation>(Assert.Single(loaded.Pages[1].Annotations));
            Assert.Equal("Check this", note.Contents);
            Assert.Equal("Second page", Assert.Single(loaded.Outline).Title);
        }

        [Fact]
        public void AnnotationBordersOverlaysRepliesAndMediaOrderSurviveSaveAndLoad()
        {
            var doc = new PdfFixedDocument();
            var page = doc.Pages.Add();
            var note = new PdfTextAnnotation { Contents = "Question", Location = new PdfPoint(300, 400) };
            var reply = new PdfTextAnnotation { Contents = "Answer", Location = new PdfPoint(300, 400) };
            var square = new PdfSquareAnnotation { VisualRectangle = new PdfVisualRectangle(50, 50, 200, 40) };
            var circle = new PdfCircleAnnotation { VisualRectangle = new PdfVisualRectangle(50, 150, 200, 40) };
            var link = new PdfLinkAnnotation { VisualRectangle = new PdfVisualRectangle(50, 250, 200, 40) };
            var polyline = new PdfPolylineAnnotation();
            var redaction = new PdfRedactionAnnotation { VisualRectangle = new PdfVisualRectangle(300, 50, 100, 50) };
            var media = new PdfRichMediaAnnotation { VisualRectangle = new PdfVisualRectangle(300, 150, 100, 50) };
            // The annotations are added in this order, so after reloading index 1 is the reply, 4
            // the link and 7 the rich media annotation. InReplyTo and the borders are set only
            // after the annotations are on the page.
            foreach (var annotation in new PdfAnnotation[] { note, reply, square, circle, link, polyline, redaction, media }) page.Annotations.Add(annotation);
            reply.InReplyTo = note;
            PdfAnnotationBorder Dashed() => new PdfAnnotationBorder { Color = new PdfRgbColor(0, 0, 0), Width = 2, Style = PdfAnnotationBorderStyle.Dashed, DashPattern = new double[] { 6, 6 } };
            square.Border = Dashed();
            circle.Border = Dashed();
            link.Border = Dashed();
            polyline.Points = new[] { new PdfPoint(50, 351), new PdfPoint(250, 351) };
            polyline.Border = Dashed();
            redaction.OverlayAppearance = new PdfFormXObject(100, 50);
            media.RichMediaContent.Configurations.Add(new PdfRichMediaConfiguration { MediaType = PdfRichMediaType.Video });
            // Video is added and Sound inserted in front of it, so the saved order must be Sound
            // then Video.
            media.RichMediaContent.Configurations.Insert(0, new PdfRichMediaConfiguration { MediaType = PdfRichMediaType.Sound });
            string path = Save(doc, "annot-appearances");

            // The dashed square, circle and polyline are drawn, with columns left blank by the gaps.
            byte[] gray = RenderGray(path, 72, out int w, out _);
            // Blank is true when the 4 pixels from row top downward at column x are all lighter
            // than 200. Columns 130 to 169 are checked along the square's top edge at 50, the
            // circle's at 150 and the polyline's at 349. A 6-on, 6-off dash leaves roughly half of
            // them blank, so 10 to 30 blank columns means a dashed stroke, neither solid nor
            // missing.
            bool Blank(int top, int x) { for (int y = top; y < top + 4; y++) if (gray[y * w + x] <= 200) return false; return true; }
            foreach (int top in new[] { 50, 150, 349 })
                Assert.InRange(System.Linq.Enumerable.Count(System.Linq.Enumerable.Range(130, 40), x => Blank(top, x)), 10, 30);
            // The rollover and down appearances draw the overlay form set after creation.
            Assert.Contains("/OverlayAppearance", Encoding.Latin1.GetString(File.ReadAllBytes(path)));

            using var stream = File.OpenRead(path);
            var annotations = new PdfFixedDocument(stream).Pages[0].Annotations;
            Assert.Equal("Question", Assert.IsType<PdfTextAnnotation>(annotations[1]).InReplyTo?.Contents);
            // A viewer draws a link's border from its BS entry, so the link's own appearance is read back.
            var linkAppearance = (Mivoza.Pdf.Core.Cos.PdfCosStream)annotations[4].NormalAppearance.CosDictionary;
            // "] 0 d" is a dash array set with phase 0, so the link's stored appearance carries
            // the dashed border.
            Assert.Contains("] 0 d", new StreamReader(linkAppearance.DecodedStream).ReadToEnd());
            var configurations = Assert.IsType<PdfRichMediaAnnotation>(annotations[7]).RichMediaContent.Configurations;
            Assert.Equal(new[] { PdfRichMediaType.Sound, PdfRichMediaType.Video }, new[] { configurations[0].MediaType, configurations[1].MediaType });
        }

        [Fact]
        public void CalculationOrderOfALoadedFormTakesRemovalsAndAdditionsInPlace()
        {
            var doc = new PdfFixedDocument();
            var page = doc.Pages.Add();
            foreach (string name in new[] { "a", "b", "c" }) page.Fields.Add(new PdfTextBoxField(name));
            // The calculation order starts as a then b.
            doc.Form.CalculatedFields.Add(doc.Form.Fields["a"]);
            doc.Form.CalculatedFields.Add(doc.Form.Fields["b"]);
            var saved = new MemoryStream();
            doc.Save(saved);

            var loaded = new PdfFixedDocument(saved);
            var order = loaded.Form.CalculatedFields;
            order.RemoveAt(0);
            // The third annotation is the widget of c, the third field added. After RemoveAt(0)
            // drops a and c is added at the end, the reloaded order must be b then c.
            order.Add(Assert.IsType<PdfTextBoxWidget>(loaded.Pages[0].Annotations[2]).Field);
            saved = new MemoryStream();
            loaded.Save(saved);
            Assert.Equal(new[] { "b", "c" }, System.Linq.Enumerable.Select(new PdfFixedDocument(saved).Form.CalculatedFields, f => f.Name));
        }

        [Fact]
        public void FieldWhoseNameStartsWithADigitIsExportedAsXmlAndReadBack()
        {
            var doc = new PdfFixedDocument();
            // An XML element name cannot start with a digit. The export must therefore carry the
            // real name in an xfdf:original attribute, and the import, after the text is cleared
            // and the stream rewound, must map it back to the field.
            var field = new PdfTextBoxField("1st");
            field.Widgets.Add(new PdfTextBoxWidget { VisualRectangle = new PdfVisualRectangle(50, 50, 200, 20) });
            doc.Pages.Add().Fields.Add(field);
            field.Text = "Ada";

            var xml = new MemoryStream();
            doc.Form.ExportData(xml, PdfFormDataFormat.XML, "form.pdf");
            Assert.Contains("xfdf:original=\"1st\"", Encoding.UTF8.GetString(xml.ToArray()));
            field.Text = "";
            xml.Position = 0;
            doc.Form.ImportData(xml, PdfFormDataFormat.XML);
            Assert.Equal("Ada", field.Text);
        }

        [Fact]
        public void JavaScriptActionReadsBackAShortScriptSetAfterALongOne()
        {
            var action = new PdfJavaScriptAction();
            // The first script is longer than the second, so reading back exactly the second shows
            // that no tail of the first remains.
            action.Script = "app.alert('" + new string('x', 80) + "');";
            action.Script = "app.beep(0);";
            Assert.Equal("app.beep(0);", action.Script);
        }

        [Fact]
        public void PdfAOutputCarriesTheIdentificationAndRejectsUnembeddedFonts()
        {
            var doc = new PdfFixedDocument();
            doc.XmpMetadata = new PdfXmpMetadata();
            doc.Pages.Add().Graphics.DrawString("Archive", new PdfUnicodeTrueTypeFont(DejaVu, 12, true), new PdfBrush(new PdfGrayColor(0)), 50, 50);
            string path = Path.Combine(Path.GetTempPath(), "mivoza-pdfa.pdf");
            // pdfinfo -meta prints the XMP packet. The part and conformance may appear either as
            // elements or as attributes, hence the (>|=") alternatives in the patterns.
            PdfAFormatter.Save(doc, path, PdfAFormat.PdfA1b);
            string xmp = Run("pdfinfo", "-meta \"" + path + "\"");
            Assert.Matches(@"pdfaid:part(>|="")1", xmp);
            Assert.Matches(@"pdfaid:conformance(>|="")B", xmp);
            Assert.Contains("Archive", PdfToText(path));

            var plain = new PdfFixedDocument();
            plain.XmpMetadata = new PdfXmpMetadata();
            plain.Pages.Add().Graphics.DrawString("Archive", new PdfStandardFont(PdfStandardFontFace.Helvetica, 12), new PdfBrush(new PdfGrayColor(0)), 50, 50);
            // The standard Helvetica here is not embedded, so saving as PDF/A-1b must throw a
            // PdfAException; ThrowsAny also accepts derived types.
            Assert.ThrowsAny<PdfAException>(() => PdfAFormatter.Save(plain, new MemoryStream(), PdfAFormat.PdfA1b));
        }

        [Fact]
        public void PdfAChecksThePagesUnderAnIntermediatePageTreeNode()
        {
            // The only page sits under an intermediate Pages node, object 3, and uses unembedded
            // Helvetica. The expected throw shows the check reaches pages below the root's direct
            // kids.
            var doc = new PdfFixedDocument(new MemoryStream(PdfFile(
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Pages /Parent 2 0 R /Kids [4 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 3 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 6 0 R >> >> /Contents 5 0 R >>",
                ContentStream("BT /F1 12 Tf 72 700 Td (Archive) Tj ET"),
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>")));
            doc.XmpMetadata = new PdfXmpMetadata();
            Assert.ThrowsAny<PdfAException>(() => PdfAFormatter.Save(doc, new MemoryStream(), PdfAFormat.PdfA1b));
        }

        [Fact]
        public void LoadedStructureTreeWithoutParentTreeTakesAMappedPage()
        {
            // The structure tree root has no /ParentTree. Mapping marked-content id 0 of the page
            // to a new element must give the page /StructParents 0 and write a parent tree. \b
            // keeps 0 from matching the start of a longer number.
            var doc = new PdfFixedDocument(new MemoryStream(PdfFile(
                "<< /Type /Catalog /Pages 2 0 R /StructTreeRoot 5 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R >>",
                ContentStream("/P << /MCID 0 >> BDC 72 700 m 144 700 l S EMC"),
                "<< /Type /StructTreeRoot >>")));
            doc.Pages[0].MapMarkedContentIdentifierToStructureElement(0, new PdfStructureElement("P"));
            string pdf = Encoding.ASCII.GetString(File.ReadAllBytes(Save(doc, "parenttree")));

            Assert.Matches(@"/StructParents 0\b", pdf);
            Assert.Contains("/ParentTree", pdf);
        }

        [Fact]
        public void FlowTableRunsOverTwoPagesWithItsRowsInOrder()
        {
            var flow = new PdfFlowDocument();
            int pagesCreated = 0;
            // PageCreated fires for each page the layout makes; the count is compared with the
            // page count pdfinfo reports.
            flow.PageCreated += (s, e) => pagesCreated++;
            var title = new PdfFormattedContent();
            title.Paragraphs.Add("Inventory of the flow table, laid out by the flow document from the top of the first page over as many pages as its rows need");
            flow.AddContent(new PdfFlowTextContent(title));
            var table = new PdfFlowTableContent();
            table.DefaultCell.Borders = new PdfFlowContentBorders(new PdfPen(new PdfRgbColor(0, 0, 0), 0.5));
            table.DefaultCell.InnerMargins = new PdfFlowContentMargins(3);
            // Two-digit row numbers keep "Row 1" from matching inside "Row 10". The third cell, i
            // × 10, is checked for row 60 as 600.
            for (int i = 1; i <= 60; i++)
                table.Rows.AddRowWithCells("Row " + i.ToString("00"), "Item " + i, i * 10);
            flow.AddContent(table);
            string path = Path.Combine(Path.GetTempPath(), "mivoza-flow.pdf");
            using (var fs = File.Create(path)) flow.Save(fs);

            Assert.Matches(@"Pages:\s+2\b", Run("pdfinfo", "\"" + path + "\""));
            Assert.Equal(2, pagesCreated);
            // pdftotext ends each page with a form feed, so splitting on it gives one string per
            // page.
            string[] pages = PdfToText(path).Split('\f');
            // The title wraps at the right margin and stands above the table.
            Assert.Matches(@"^Inventory of the flow table,[^\n]+\n[^\n]*\bneed\s*\n\s*Row 01\s+Item 1\s+10\s*\n", pages[0]);
            int last = 1;
            // Walks page 0 from Row 01 while the next row is present, checking each row follows
            // the one before; last ends as the final row on page 0.
            while (pages[0].Contains("Row " + (last + 1).ToString("00")))
            {
                Assert.True(pages[0].IndexOf("Row " + last.ToString("00")) < pages[0].IndexOf("Row " + (last + 1).ToString("00")));
                last++;
            }
            // The first page must hold between 30 and 59 rows. The second must not repeat the last
            // of them, must open with the next row, and must end with row 60.
            Assert.InRange(last, 30, 59);
            Assert.DoesNotContain("Row " + last.ToString("00"), pages[1]);
            Assert.Matches(@"^\s*Row " + (last + 1).ToString("00") + @"\s+Item " + (last + 1) + @"\s", pages[1]);
            Assert.Matches(@"Row 60\s+Item 60\s+600", pages[1]);
        }

        [Fact]
        public void MarkedContentTagWithASpaceSurvivesATransform()
        {
            // #20 is the hex escape for a space in a PDF name, so the tag reads back as "/Draft
            // Layer". The transform has to write it escaped again, because a raw space would end
            // the name.
            var doc = LoadContent("/Draft#20Layer BMC 0 0 1 rg 10 10 50 50 re f EMC");
            new PdfPageTransformer(doc.Pages[0]).ApplyTransform(new PdfConvertToGrayTransform());
            using var stream = File.OpenRead(Save(doc, "bmc"));

            var loaded = new PdfFixedDocument(stream);
            var operators = new PdfContentExtractor(loaded.Pages[0]).ExtractContentStreamOperators();
            // Single with a predicate requires exactly one begin-marked-content operator in the
            // reloaded page.
            var bmc = Assert.Single(operators, op => op.Type == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.BeginMarkedContent);
            Assert.Equal("/Draft Layer", Assert.IsType<Mivoza.Pdf.Graphics.Operators.PdfBeginMarkedContentOperator>(bmc).Tag.Value);
        }

        [Fact]
        public void Code128BarcodeEmptiedAfterDataWithAMovedCheckKeyDrawsAsAnEmptyOne()
        {
            // 105 + 2*1 + 99*2 = 305, remainder 99 modulo 103: the check value's key is taken by the data's 99.
            var barcode = new PdfCode128Barcode("0299");
            // Drawing with "0299" first runs the encoding for that data, so anything left from it
            // would show when the emptied barcode is drawn. The two renderings are compared as
            // whole pixel arrays.
            new PdfFixedDocument().Pages.Add().Graphics.DrawBarcode(barcode, 40, 40);
            barcode.Data = "";
            var emptied = new PdfFixedDocument();
            emptied.Pages.Add().Graphics.DrawBarcode(barcode, 40, 40);
            var fresh = new PdfFixedDocument();
            fresh.Pages.Add().Graphics.DrawBarcode(new PdfCode128Barcode(""), 40, 40);

            Assert.Equal(RenderGray(Save(fresh, "code128-fresh"), 72, out _, out _), RenderGray(Save(emptied, "code128-emptied"), 72, out _, out _));
        }

        [Fact]
        public void FunctionShadingOverItsWholeDomainAndCopiedPatternPenPaint()
        {
            var doc = new PdfFixedDocument();
            var page = doc.Pages.Add();
            var shading = new PdfFunctionShading { ColorSpace = new PdfGrayColorSpace() };
            // "{ pop pop 0 }" drops both inputs and returns 0, which is black everywhere in the
            // domain.
            shading.Function = new Mivoza.Pdf.PdfFunctions.PdfPostScriptFunction(Encoding.ASCII.GetBytes("{ pop pop 0 }")) { Domain = new double[] { 0, 2, 0, 2 }, Range = new double[] { 0, 1 } };
            // The domain [0 2] x [0 2], scaled by 50, covers the page's bottom left 100 x 100 points.
            double[] domain = { 0, 2, 0, 2 };
            shading.Domain = domain;
            // Scaling by 50 maps the domain's 0 to 2 onto 0 to 100 points on each axis.
            shading.Matrix = new double[] { 50, 0, 0, 50, 0, 0 };
            page.Graphics.DrawRectangle(new PdfPatternBrush(new PdfPatternColor(new PdfPatternColorSpace(new PdfShadingPattern(shading)))), 0, 0, page.Width, page.Height);
            var tile = new PdfColoredTilingPattern(4, 4);
            tile.Graphics.DrawRectangle(new PdfBrush(new PdfGrayColor(0)), 0, 0, 4, 4);
            var pen = new PdfPatternPen(new PdfPatternColor(new PdfPatternColorSpace(tile)), 10);
            // A copy of the pattern pen strokes the line.
            page.Graphics.DrawLine(new PdfPatternPen(pen), 200, 100, 400, 100);

            byte[] gray = RenderGray(Save(doc, "patterns"), 72, out int w, out int h);
            // Saving must leave the caller's domain array as it was.
            Assert.Equal(new double[] { 0, 2, 0, 2 }, domain);
            // Rows count from the top, so rows h - 75 and h - 20 are 75 and 20 points above the
            // bottom, both inside the shaded corner.
            Assert.True(gray[(h - 75) * w + 75] < 64);
            Assert.True(gray[(h - 20) * w + 20] < 64);
            // The 10-point line from (200, 100) to (400, 100) is stroked with a copy of the
            // pattern pen, so dark at its middle means the copy kept the black tiling pattern.
            Assert.True(gray[100 * w + 300] < 64);
        }

        [Fact]
        public void VerticalFontMetricsListedForConsecutiveCidsMeasureEachGlyph()
        {
            // /W2 gives CIDs 1 and 2 the vertical metrics (w1y vx vy) -1000 250 880 and -500 100 880.
            var loaded = new PdfFixedDocument(new MemoryStream(PdfFile(
                "<</Type/Catalog/Pages 2 0 R>>",
                "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 200 200]/Resources<</Font<</F1 4 0 R>>>>/Contents 5 0 R>>",
                "<</Type/Font/Subtype/Type0/BaseFont/Vert/Encoding/Identity-V/DescendantFonts[<</Type/Font/Subtype/CIDFontType2/BaseFont/Vert"
                    + "/CIDSystemInfo<</Registry(Adobe)/Ordering(Identity)/Supplement 0>>/FontDescriptor<</Type/FontDescriptor/FontName/Vert/Flags 4/Ascent 880/Descent -120>>"
                    + "/W2[1[-1000 250 880 -500 100 880]]>>]>>",
                ContentStream("BT /F1 10 Tf 100 150 Td <00010002> Tj ET"))));
            // /W2 starts at CID 1 and lists w1y, vx and vy for each CID in turn, so CID 2 takes
            // the second triple. The content shows CIDs 1 and 2 at size 10.
            var fragment = Assert.Single(new PdfContentExtractor(loaded.Pages[0]).ExtractTextFragments());
            Assert.Equal(2, fragment.Glyphs.Count);
            // A glyph's box is twice its vx wide: 5 and 2 points at size 10.
            Assert.Equal(5, fragment.Glyphs[0].GlyphCorners[1].X - fragment.Glyphs[0].GlyphCorners[0].X, 3);
            Assert.Equal(2, fragment.Glyphs[1].GlyphCorners[1].X - fragment.Glyphs[1].GlyphCorners[0].X, 3);
        }

        [Fact]
        public void ReadingAStandardFontWithDifferencesLeavesTheFontsWidthsAlone()
        {
            var loaded = new PdfFixedDocument(new MemoryStream(PdfFile(
                "<</Type/Catalog/Pages 2 0 R>>",
                "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 300 100]/Resources<</Font<</F1 4 0 R>>>>/Contents 5 0 R>>",
                "<</Type/Font/Subtype/Type1/BaseFont/Helvetica/Encoding<</BaseEncoding/WinAnsiEncoding/Differences[65/bullet]>>>>",
                ContentStream("BT /F1 12 Tf 10 50 Td (A) Tj ET"))));
            // Extraction runs first and reads the loaded font with its differences, so any change
            // it made to shared Helvetica widths would show in the measurement that follows.
            new PdfContentExtractor(loaded.Pages[0]).ExtractText();
            // Helvetica's A is 667 units wide, 6.67 points at size 10, not the 350 of the bullet code 65 reads as above.
            Assert.Equal(6.67, PdfTextEngine.MeasureString("A", new PdfStandardFont(PdfStandardFontFace.Helvetica, 10)).Width, 3);
        }

        [Fact]
        public void LoadedStructureElementIsFoundByIdentifierWithItsAttributesAndUserProperties()
        {
            var doc = new PdfFixedDocument(new MemoryStream(PdfFile(
                "<</Type/Catalog/Pages 2 0 R/StructTreeRoot 5 0 R>>",
                "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 200 200]/Contents 4 0 R>>",
                ContentStream("0 0 1 rg 10 10 50 50 re f"),
                "<</Type/StructTreeRoot/K 6 0 R/IDTree<</Names[(p1) 6 0 R]>>>>",
                "<</Type/StructElem/S/P/P 5 0 R/ID(p1)/A[<</O/UserProperties/P[<</N(Author)/V(Ann)>>]>> <</O/Layout/Placement/Block>>]>>")));

            // The /IDTree name tree maps p1 to object 6. That element's /A array holds a
            // UserProperties attribute and a Layout attribute.
            PdfStructureElement element = doc.StructureTree.IdentifierMap["p1"];
            Assert.NotNull(element);
            var userProperties = Assert.IsType<PdfUserProperties>(element.Attributes[0]);
            Assert.Equal("Author", Assert.Single(userProperties.Properties).Name);
            // A list attribute and an Editor property are added before saving. After reloading,
            // the attributes must come in the order UserProperties, Layout, List, and the
            // properties Author then Editor.
            element.Attributes.Add(new PdfStandardListAttribute());
            userProperties.Properties.Add(new PdfUserProperty { Name = "Editor" });
            using var stream = File.OpenRead(Save(doc, "idmap"));

            var loaded = new PdfFixedDocument(stream);
            var attributes = loaded.StructureTree.IdentifierMap["p1"].Attributes;
            // Owner reads the /O name of attribute i, leading slash included.
            string Owner(int i) => ((Mivoza.Pdf.Core.Cos.PdfCosName)attributes[i].CosDictionary["/O"]).Value;
            Assert.Equal(3, attributes.Count);
            Assert.Equal(("/UserProperties", "/Layout", "/List"), (Owner(0), Owner(1), Owner(2)));
            var properties = ((PdfUserProperties)attributes[0]).Properties;
            Assert.Equal(2, properties.Count);
            Assert.Equal(("Author", "Editor"), (properties[0].Name, properties[1].Name));
        }

        [Fact]
        public void LoadedRectilinearMeasureKeepsItsFormatsWhenOneIsAdded()
        {
            var doc = new PdfFixedDocument(new MemoryStream(PdfFile(
                "<</Type/Catalog/Pages 2 0 R>>",
                "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 200 200]/Contents 4 0 R/VP[<</Type/Viewport/BBox[0 0 200 200]/Measure<</Type/Measure/Subtype/RL/R(1 in = 1 ft)/X[<</U(ft)/C 1/D 10>>]/D[<</U(ft)/C 1/D 10>>]/A[<</U(sq ft)/C 1/D 10>>]>>>>]>>",
                ContentStream("0 0 1 rg 10 10 50 50 re f"))));

            // The viewport's /Measure of subtype RL loads as a rectilinear measure with X, D and A
            // format arrays and no Y.
            var measure = Assert.IsType<Mivoza.Pdf.Spatial.PdfRectilinearMeasure>(doc.Pages[0].Viewports[0].Measure);
            Assert.Equal("sq ft", Assert.Single(measure.Area).MeasureUnit);
            // Adding a second X format must keep the loaded ft format before it, leave the D
            // formats as they were and not create a Y array.
            measure.X.Add(new Mivoza.Pdf.Spatial.PdfNumberFormat { MeasureUnit = "in", ConversionFactor = 12 });
            using var stream = File.OpenRead(Save(doc, "rlmeasure"));

            var loaded = (Mivoza.Pdf.Spatial.PdfRectilinearMeasure)new PdfFixedDocument(stream).Pages[0].Viewports[0].Measure;
            Assert.Equal(2, loaded.X.Count);
            Assert.Equal(("ft", "in"), (loaded.X[0].MeasureUnit, loaded.X[1].MeasureUnit));
            Assert.Equal("ft", Assert.Single(loaded.Distance).MeasureUnit);
            Assert.Null(loaded.Y);
        }

        [Fact]
        public void IdentifierGivenANewElementFindsItAfterSaving()
        {
            var doc = new PdfFixedDocument(new MemoryStream(PdfFile(
                "<</Type/Catalog/Pages 2 0 R/StructTreeRoot 5 0 R>>",
                "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 200 200]/Contents 4 0 R>>",
                ContentStream("0 0 1 rg 10 10 50 50 re f"),
                "<</Type/StructTreeRoot/K 6 0 R/IDTree<</Names[(p1) 6 0 R]>>>>",
                "<</Type/StructElem/S/P/P 5 0 R/ID(p1)>>")));
            // Assigning through the map replaces the element found under p1; after saving, the
            // identifier must resolve to the new Span element.
            doc.StructureTree.IdentifierMap["p1"] = new PdfStructureElement("Span");
            using var stream = File.OpenRead(Save(doc, "idmap-replaced"));

            Assert.Equal("Span", new PdfFixedDocument(stream).StructureTree.IdentifierMap["p1"].Type);
        }

        [Fact]
        public void LayerOpenedInsideATextObjectOfAScaledPageKeepsItsTextInPlace()
        {
            var doc = new PdfFixedDocument(new MemoryStream(PdfFile(
                "<</Type/Catalog/Pages 2 0 R>>",
                "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 200 200]/Contents 4 0 R/Resources<</Font<</F1<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>>>/Properties<</L1<</Type/OCG/Name(Layer)>>>>>>>>",
                ContentStream("2 0 0 2 0 0 cm BT /F1 12 Tf 10 20 Td /OC /L1 BDC (Layer) Tj EMC ET"))));
            // The layer's marked content opens inside BT, after the page's 2x scale. The extracted
            // group is drawn at the page's full size on a new page.
            var layer = new PdfContentExtractor(doc.Pages[0]).ExtractOptionalContentGroup("Layer");
            var output = new PdfFixedDocument();
            output.Pages.Add().Graphics.DrawFormXObject(layer, 0, 0, 200, 200);
            string path = Save(output, "layer-in-text");

            // Drawn as on the page: at 20, 40 from the bottom left, 24 points high.
            string bbox = Run("pdftotext", "-bbox \"" + path + "\" -");
            // Td 10 20 scaled by 2 puts the word at (20, 40), and 12-point text becomes 24 points
            // high. pdftotext -bbox reports xMin 20.0 only if that placement is kept.
            Assert.Matches(@"<word xMin=""20\.0+"" yMin=""[\d.]+"" xMax=""[\d.]+"" yMax=""[\d.]+"">Layer</word>", bbox);
        }

        [Fact]
        public void FieldNamedAsTheParentOfAnotherKeepsThatFieldInTheTree()
        {
            var doc = new PdfFixedDocument();
            var page = doc.Pages.Add();
            // Adding "a.b" creates a non-terminal "a" with a kid "b" that holds the text. Adding a
            // field named "a" afterwards meets that existing node.
            var child = new PdfTextBoxField("a.b");
            child.Widgets.Add(new PdfTextBoxWidget { VisualRectangle = new PdfVisualRectangle(50, 50, 200, 20) });
            page.Fields.Add(child);
            child.Text = "Kept";
            var parent = new PdfTextBoxField("a");
            parent.Widgets.Add(new PdfTextBoxWidget { VisualRectangle = new PdfVisualRectangle(50, 80, 200, 20) });
            page.Fields.Add(parent);
            using var stream = File.OpenRead(Save(doc, "field-parent-name"));

            // The existing "a" gains the new field's widgets; its kid "b" stays in the form's tree.
            var a = (Mivoza.Pdf.Core.Cos.PdfCosDictionary)((Mivoza.Pdf.Core.Cos.PdfCosArray)new PdfFixedDocument(stream).Form.CosDictionary["/Fields"])[0];
            var kids = (Mivoza.Pdf.Core.Cos.PdfCosArray)a["/Kids"];
            // The first entry of /Fields is a, and one of its kids must still carry the value
            // Kept.
            Assert.Contains(System.Linq.Enumerable.Range(0, kids.Length), i => (kids[i] as Mivoza.Pdf.Core.Cos.PdfCosDictionary)?.GetKeyValueAsString(Mivoza.Pdf.Core.PdfNames.V, "") == "Kept");
        }

        [Fact]
        public void RedactedQuoteOperatorsKeepTheirLineMovesAndSpacing()
        {
            // TL sets 20 points of leading. ' moves to the next line and shows a string; " sets
            // word spacing 3 and character spacing 1, then moves and shows. The redaction area is
            // placed over the Secret words.
            const string content = "BT /F1 12 Tf 20 TL 20 150 Td (Top) Tj (Keep Secret) ' 3 1 (Also Secret) \" (After it) ' ET";
            string Words(PdfFixedDocument doc, string name) => Run("pdftotext", "-bbox \"" + Save(doc, name) + "\" -");
            string before = Words(LoadContent(content), "quotes");
            var redacted = LoadContent(content);
            new Mivoza.Pdf.Redaction.PdfContentRedactor(redacted.Pages[0]).RedactArea(new PdfVisualRectangle(50, 60, 70, 35));
            string after = Words(redacted, "quotes-redacted");

            // Each remaining word's full word element from before, with its box, must appear
            // unchanged after redaction.
            Assert.DoesNotContain(">Secret<", after);
            // The words left stand where they stood: on their own lines, spaced as " set.
            foreach (string word in new[] { "Top", "Keep", "Also", "After", "it" })
                Assert.Contains(System.Text.RegularExpressions.Regex.Match(before, "<word [^>]*>" + word + "</word>").Value, after);
        }

        // A little-endian 8-bit gray TIFF holding data as one strip, or as one tile as large as the image;
        // given a color map (red, green and blue tables), a palette TIFF.
        static byte[] GrayTiff(int width, int height, int compression, bool tiled, byte[] data, ushort[] colorMap = null)
        {
            // Lays the file out as header, data at offset 8, a pad byte when the data length is
            // odd so the IFD starts on a word boundary, the colour map, then the IFD. For 16 x 16
            // with 256 data bytes and no map, the IFD sits at 8 + 256 = 264.
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            int mapLength = colorMap == null ? 0 : colorMap.Length * 2;
            // 0x4949 is "II" for little-endian, 42 is the TIFF magic number, and the IFD offset is
            // computed ahead of writing it.
            w.Write((ushort)0x4949); w.Write((ushort)42); w.Write((uint)(8 + data.Length + data.Length % 2 + mapLength));
            w.Write(data);
            if (data.Length % 2 == 1) w.Write((byte)0);
            if (colorMap != null) foreach (ushort v in colorMap) w.Write(v);
            // 256 width, 257 height, 258 eight bits per sample, 259 compression, 262 photometric 1
            // (black is zero) or 3 (palette). Tags are added in ascending order, as TIFF requires.
            var tags = new System.Collections.Generic.List<(ushort Tag, ushort Type, uint Count, uint Value)> { (256, 4, 1, (uint)width), (257, 4, 1, (uint)height), (258, 3, 1, 8), (259, 3, 1, (uint)compression), (262, 3, 1, colorMap == null ? 1u : 3u) };
            // Strip layout: 273 gives the data offset 8, 278 puts all rows in one strip, and 279
            // gives its byte count.
            if (!tiled) tags.AddRange(new (ushort, ushort, uint, uint)[] { (273, 4, 1, 8), (278, 4, 1, (uint)height), (279, 4, 1, (uint)data.Length) });
            // 320 points at the colour map, 3 × 256 shorts after the padded data.
            if (colorMap != null) tags.Add((320, 3, (uint)colorMap.Length, (uint)(8 + data.Length + data.Length % 2)));
            // Tile layout: 322 and 323 make one tile the size of the image, 324 gives its offset 8
            // and 325 its byte count.
            if (tiled) tags.AddRange(new (ushort, ushort, uint, uint)[] { (322, 3, 1, (uint)width), (323, 3, 1, (uint)height), (324, 4, 1, 8), (325, 4, 1, (uint)data.Length) });
            w.Write((ushort)tags.Count);
            foreach (var t in tags)
            {
                w.Write(t.Tag); w.Write(t.Type); w.Write(t.Count);
                // A single SHORT fits in the 4-byte value field, stored in its first two bytes and
                // padded with zero; every other value, LONGs and the colour-map offset included,
                // is written as 4 bytes.
                if (t.Type == 3 && t.Count == 1) { w.Write((ushort)t.Value); w.Write((ushort)0); } else w.Write(t.Value);
            }
            // A zero next-IFD offset ends the chain after this single directory.
            w.Write(0u);
            return ms.ToArray();
        }

        [Fact]
        public void TiledTiffWithoutStripTagsIsDrawn()
        {
            // Compression 1 is none. The 256 zero bytes make a 16 x 16 black image described by
            // tile tags only, with no strip tags at all.
            byte[] tiff = GrayTiff(16, 16, 1, true, new byte[256]);
            var doc = new PdfFixedDocument();
            doc.Pages.Add().Graphics.DrawImage(new PdfTiffImage(new MemoryStream(tiff)), 10, 10, 16, 16);

            // pdfimages -list must report the image as 16 by 16 in the gray colour space.
            Assert.Matches(@"\b16\s+16\s+gray\b", Run("pdfimages", "-list \"" + Save(doc, "tiled-tiff") + "\""));
        }

        [Fact]
        public void ImageDrawnOnANewPageIsExtractedBeforeSaving()
        {
            var page = new PdfFixedDocument().Pages.Add();
            page.Graphics.DrawString("Some text before the image", new PdfStandardFont(PdfStandardFontFace.Helvetica, 12), new PdfBrush(new PdfRgbColor(0, 0, 0)), 50, 50);
            page.Graphics.DrawImage(new PdfTiffImage(new MemoryStream(GrayTiff(16, 16, 1, false, new byte[256]))), 50, 100, 32, 32);

            // The page is never saved, so the extractor must find the image in the content drawn
            // so far, after the text.
            Assert.Single(new PdfContentExtractor(page).ExtractImages(false));
        }

        [Fact]
        public void LittleEndianPaletteTiffKeepsItsColors()
        {
            // Palette entry 0 is white, each component 255 stored as 0xFF00 (255 shifted up by 8).
            ushort[] colorMap = new ushort[3 * 256];
            // Red fills indices 0 to 255, green 256 to 511 and blue 512 to 767. Only entry 0 is
            // set, and every pixel of the zero data uses it, so the middle of the drawn image must
            // be near white.
            colorMap[0] = colorMap[256] = colorMap[512] = 0xFF00;
            var doc = new PdfFixedDocument();
            doc.Pages.Add().Graphics.DrawImage(new PdfTiffImage(new MemoryStream(GrayTiff(16, 16, 1, false, new byte[256], colorMap))), 0, 0, 100, 100);

            byte[] gray = RenderGray(Save(doc, "palette-tiff"), 72, out int w, out _);
            Assert.True(gray[50 * w + 50] > 250);
        }

        [Fact]
        public void RedactingALoadedPageKeepsWhatWasDrawnUnderItsContent()
        {
            var doc = new PdfFixedDocument();
            var page = doc.Pages.Add();
            var font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 12);
            var brush = new PdfBrush(new PdfRgbColor(0, 0, 0));
            page.Graphics.DrawString("Secret inside", font, brush, 50, 50);
            var stream = new MemoryStream();
            doc.Save(stream);
            stream.Position = 0;
            var loaded = new PdfFixedDocument(stream);
            // Graphics drawn from here on go beneath the loaded content, so the new text precedes
            // the secret line in the page's drawing order.
            loaded.Pages[0].SetGraphicsPosition(PdfPageGraphicsPosition.UnderExistingPageContent);
            loaded.Pages[0].Graphics.DrawString("Drawn underneath", font, brush, 50, 400);
            // The area at (40, 40), 200 x 40, covers the secret line drawn at (50, 50) but not the
            // text at 400. The redaction must remove the one and keep the other.
            new Mivoza.Pdf.Redaction.PdfContentRedactor(loaded.Pages[0]).RedactArea(new PdfVisualRectangle(40, 40, 200, 40), new PdfRgbColor(0, 0, 0));
            string text = PdfToText(Save(loaded, "redact-under"));
            Assert.Contains("Drawn underneath", text);
            Assert.DoesNotContain("Secret", text);
        }

        [Fact]
        public void LoadedRichMediaConfigurationsAreRemovedAndReplacedPastAnEntryThatIsNoDictionary()
        {
            var doc = new PdfFixedDocument(new MemoryStream(PdfFile(
                "<</Type/Catalog/Pages 2 0 R>>",
                "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 200 200]/Annots[4 0 R]>>",
                "<</Type/Annot/Subtype/RichMedia/Rect[10 10 100 100]/RichMediaContent<</Type/RichMediaContent/Configurations[/Unused"
                    + " <</Type/RichMediaConfiguration/Subtype/Video>> <</Type/RichMediaConfiguration/Subtype/Sound>>]>>>>")));
            // The first entry of /Configurations is a name, not a dictionary. The collection
            // counts only the two dictionaries, so index 0 is Video and index 1 is Sound.
            var configurations = ((PdfRichMediaAnnotation)doc.Pages[0].Annotations[0]).RichMediaContent.Configurations;
            Assert.Equal(2, configurations.Count);
            // RemoveAt(0) removes Video and the assignment replaces Sound, so the saved array must
            // hold just the 3D configuration, with the name skipped when indexes are mapped.
            configurations.RemoveAt(0);
            configurations[0] = new PdfRichMediaConfiguration { MediaType = PdfRichMediaType.ThreeD };
            using var stream = File.OpenRead(Save(doc, "richmedia-configurations"));

            var loaded = ((PdfRichMediaAnnotation)new PdfFixedDocument(stream).Pages[0].Annotations[0]).RichMediaContent.Configurations;
            Assert.Equal(PdfRichMediaType.ThreeD, Assert.Single(loaded).MediaType);
        }

        [Fact]
        public void PaletteOverASeparationWithAnRgbAlternateKeepsItsColoursInCmyk()
        {
            // Palette entry 0 is tint 0 (white), entry 1 tint 1 (blue). The upper half is an image of entry 0
            // on the left and entry 1 on the right; the lower half is filled with entry 1.
            const string indexed = "[/Indexed[/Separation/Spot/DeviceRGB<</FunctionType 2/Domain[0 1]/C0[1 1 1]/C1[0 0 1]/N 1>>]1<00FF>]";
            var doc = new PdfFixedDocument(new MemoryStream(PdfFile(
                "<</Type/Catalog/Pages 2 0 R>>",
                "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 100 100]/Resources<</ColorSpace<</CS0" + indexed + ">>/XObject<</Im0 5 0 R>>>>/Contents 4 0 R>>",
                ContentStream("/CS0 cs 1 sc 0 0 100 50 re f q 100 0 0 50 0 50 cm /Im0 Do Q"),
                "<</Type/XObject/Subtype/Image/Width 2/Height 1/BitsPerComponent 8/ColorSpace" + indexed
                    + "/Length 2>>\nstream\n\u0000\u0001\nendstream")));
            new PdfPageTransformer(doc.Pages[0]).ApplyTransform(new PdfConvertToCmykTransform());

            string path = Save(doc, "indexed-separation-cmyk");
            string prefix = Path.ChangeExtension(path, null);
            Run("pdftoppm", "-r 10 -singlefile \"" + path + "\" \"" + prefix + "\"");
            byte[] ppm = File.ReadAllBytes(prefix + ".ppm");
            // At 10 dpi the code takes the 100-point page as 14 pixels square. Pixel counts back
            // from the end of the PPM over 14 × 14 × 3 bytes, so the header need not be parsed.
            int[] Pixel(int row, int column) { int at = ppm.Length - 14 * 14 * 3 + (row * 14 + column) * 3; return new int[] { ppm[at], ppm[at + 1], ppm[at + 2] }; }
            // The image is placed at y 50 to 100, the upper half. Row 3, column 3 is its left
            // pixel (entry 0), row 3, column 10 its right pixel (entry 1), and row 10, column 7
            // lies in the fill below.
            int[] white = Pixel(3, 3), image = Pixel(3, 10), fill = Pixel(10, 7);
            Assert.True(white[0] > 240 && white[1] > 240 && white[2] > 240, "white " + string.Join(",", white));
            Assert.True(image[2] > 100 && image[0] < 100 && image[1] < 150, "image " + string.Join(",", image));
            Assert.True(fill[2] > 100 && fill[0] < 100 && fill[1] < 150, "fill " + string.Join(",", fill));
        }

        [Fact]
        public void LoadedDocumentSavedAsPdfUaDeclaresPdfUaPartOne()
        {
            // The loaded catalog has /Metadata with an empty RDF packet. Saving as PDF/UA-1 must
            // add the pdfuaid part to it, which pdfinfo -meta prints.
            const string xmp = "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\"></rdf:RDF></x:xmpmeta>";
            var doc = new PdfFixedDocument(new MemoryStream(PdfFile(
                "<</Type/Catalog/Pages 2 0 R/Metadata 4 0 R>>",
                "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 200 200]>>",
                "<</Type/Metadata/Subtype/XML/Length " + xmp.Length + ">>\nstream\n" + xmp + "\nendstream")));
            string path = Path.Combine(Path.GetTempPath(), "mivoza-pdfua.pdf");
            PdfUAFormatter.Save(doc, path, PdfUAFormat.PdfUA1);
            Assert.Matches(@"pdfuaid:part(>|="")1", Run("pdfinfo", "-meta \"" + path + "\""));
        }

        [Fact]
        public void ExtractedFieldKeepsItsOwnAdditionalActionOverItsParents()
        {
            byte[] pdf = PdfFile(
                "<</Type/Catalog/Pages 2 0 R/AcroForm<</Fields[4 0 R]>>>>",
                "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 200 200]/Annots[5 0 R]>>",
                "<</T(parent)/FT/Tx/Kids[5 0 R]/AA<</K<</S/JavaScript/JS(parentKey)>>/F<</S/JavaScript/JS(parentFormat)>>>>>>",
                "<</Type/Annot/Subtype/Widget/T(child)/Parent 4 0 R/P 3 0 R/Rect[10 10 100 30]/AA<</K<</S/JavaScript/JS(ownKey)>>>>>>");
            // The parent holds key-press and format actions, while the widget holds only its own
            // key-press action. The extracted field must take the widget's key-press script and
            // fall back to the parent's format script.
            PdfField field = new Mivoza.Pdf.Core.PdfFile(new MemoryStream(pdf)).ExtractPage(0).Fields[0];

            Assert.Equal("ownKey", field.KeyPressAction.Script);
            Assert.Equal("parentFormat", field.FormatAction.Script);
        }


        [Fact]
        public void SvgGradientsSharingATemplateKeepTheirOwnGeometry()
        {
            // Both gradients take their stops from "t"; "a" runs vertically, "b" keeps the template's left to right.
            string svg = "<svg xmlns='http://www.w3.org/2000/svg' xmlns:xlink='http://www.w3.org/1999/xlink' width='200' height='100' viewBox='0 0 200 100'><defs>" +
                "<linearGradient id='t'><stop offset='0' stop-color='#000'/><stop offset='1' stop-color='#fff'/></linearGradient>" +
                "<linearGradient id='a' xlink:href='#t' x1='0' y1='0' x2='0' y2='1'/>" +
                "<linearGradient id='b' xlink:href='#t'/>" +
                "</defs><rect width='100' height='100' fill='url(#a)'/><rect x='100' width='100' height='100' fill='url(#b)'/></svg>";
            var drawing = new PdfSvgDrawing(new MemoryStream(Encoding.UTF8.GetBytes(svg)));
            drawing.RenderSvgDrawing();
            var doc = new PdfFixedDocument();
            doc.Pages.Add().Graphics.DrawFormXObject(drawing, 0, 0, 200, 100);
            byte[] gray = RenderGray(Save(doc, "svg-gradient-template"), 72, out int w, out _);
            // The first box changes from its top to its bottom edge only.
            Assert.InRange(Math.Abs(gray[3 * w + 50] - gray[97 * w + 50]), 200, 255);
            Assert.InRange(Math.Abs(gray[50 * w + 3] - gray[50 * w + 97]), 0, 10);
            // The second box runs black to white from left to right.
            Assert.InRange(gray[50 * w + 103], 0, 30);
            Assert.InRange(gray[50 * w + 197], 225, 255);
        }

        // A little-endian 8-bit TIFF whose image data is given as strips of rowsPerStrip rows each;
        // samples per pixel follow from the photometric interpretation (1 gray, 2 RGB) and alpha.
        static byte[] StripTiff(int width, int height, int rowsPerStrip, int compression, int photometric, bool alpha, params byte[][] strips)
        {
            // Samples per pixel are 3 for RGB (photometric 2) or 1 otherwise, plus 1 for alpha.
            // The IFD offset is first written as 0 and patched at the end once its position is
            // known.
            int samples = (photometric == 2 ? 3 : 1) + (alpha ? 1 : 0);
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write((ushort)0x4949); w.Write((ushort)42); w.Write(0u);
            var offsets = new uint[strips.Length];
            // Each strip's offset is recorded before it is written, and a pad byte keeps the next
            // item on an even offset.
            for (int i = 0; i < strips.Length; i++) { offsets[i] = (uint)ms.Position; w.Write(strips[i]); if (ms.Position % 2 == 1) w.Write((byte)0); }
            // At runs the write and returns where it started. Arrays too large for a tag's value
            // field are written this way before the IFD and referred to by offset.
            uint At(Action write) { uint at = (uint)ms.Position; write(); return at; }
            uint bitsAt = At(() => { for (int i = 0; i < samples; i++) w.Write((ushort)8); });
            uint offsetsAt = At(() => { foreach (uint o in offsets) w.Write(o); });
            uint countsAt = At(() => { foreach (byte[] s in strips) w.Write((uint)s.Length); });
            uint ifd = (uint)ms.Position;
            // With more than one sample, BitsPerSample is an array of shorts stored at bitsAt.
            // With several strips, the offsets and byte counts are arrays too, while a single
            // strip's values go inline. 277 is samples per pixel and 278 rows per strip.
            var tags = new System.Collections.Generic.List<(int Tag, int Type, uint Count, uint Value)> {
                (256, 4, 1, (uint)width), (257, 4, 1, (uint)height),
                samples > 1 ? (258, 3, (uint)samples, bitsAt) : (258, 3, 1, 8),
                (259, 3, 1, (uint)compression), (262, 3, 1, (uint)photometric),
                strips.Length > 1 ? (273, 4, (uint)strips.Length, offsetsAt) : (273, 4, 1, offsets[0]),
                (277, 3, 1, (uint)samples), (278, 4, 1, (uint)rowsPerStrip),
                strips.Length > 1 ? (279, 4, (uint)strips.Length, countsAt) : (279, 4, 1, (uint)strips[0].Length) };
            // ExtraSamples value 2 marks the last sample as unassociated alpha.
            if (alpha) tags.Add((338, 3, 1, 2));
            w.Write((ushort)tags.Count);
            foreach (var t in tags)
            {
                w.Write((ushort)t.Tag); w.Write((ushort)t.Type); w.Write(t.Count);
                if (t.Type == 3 && t.Count == 1) { w.Write((ushort)t.Value); w.Write((ushort)0); } else w.Write(t.Value);
            }
            w.Write(0u);
            // Seeks back to byte 4 and writes the IFD offset over the 0 placeholder.
            ms.Position = 4; w.Write(ifd);
            return ms.ToArray();
        }

        [Fact]
        public void RgbaTiffKeepsTheTransparencyOfAStripAboveAnOpaqueOne()
        {
            // Two strips of two black rows: the upper rows transparent, the lower ones opaque.
            byte[] transparent = new byte[4 * 2 * 4], opaque = new byte[4 * 2 * 4];
            // Each strip holds 4 pixels × 2 rows × 4 samples = 32 bytes. In the opaque strip every
            // fourth byte from index 3, the alpha, is 255, with RGB left at 0, which is black.
            for (int i = 3; i < opaque.Length; i += 4) opaque[i] = 255;
            byte[] tiff = StripTiff(4, 4, 2, 1, 2, true, transparent, opaque);
            var doc = new PdfFixedDocument();
            doc.Pages.Add().Graphics.DrawImage(new PdfTiffImage(new MemoryStream(tiff)), 0, 0, 80, 80);

            byte[] gray = RenderGray(Save(doc, "tiff-alpha-strips"), 72, out int w, out _);
            // Drawn at 80 x 80, each image row is 20 points high. Row 20 lies in the transparent
            // upper strip, showing the white page, and row 60 in the opaque lower strip.
            Assert.True(gray[20 * w + 40] > 250, "upper half " + gray[20 * w + 40]);
            Assert.True(gray[60 * w + 40] < 5, "lower half " + gray[60 * w + 40]);
        }

        [Fact]
        public void ImageConvertedToGrayCmykOrRgbKeepsItsMaskAndSoftMask()
        {
            // Two blue separation images, the upper one with a stencil mask and the lower one with a
            // soft mask: the upper shows only its left pixel, the lower only its right one.
            const string image = "<</Type/XObject/Subtype/Image/Width 2/Height 1/BitsPerComponent 8/ColorSpace[/Separation/Spot/DeviceRGB<</FunctionType 2/Domain[0 1]/C0[0 0 1]/C1[1 1 1]/N 1>>]";
            // Each transform runs on a fresh copy of the file. Both images hold tint 0, which maps
            // to blue through C0.
            foreach (PdfPageTransform transform in new PdfPageTransform[] { new PdfConvertToGrayTransform(), new PdfConvertToCmykTransform(), new PdfConvertToRgbTransform() })
            {
                var doc = new PdfFixedDocument(new MemoryStream(PdfFile(
                    "<</Type/Catalog/Pages 2 0 R>>",
                    "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                    "<</Type/Page/Parent 2 0 R/MediaBox[0 0 100 100]/Resources<</XObject<</Im0 5 0 R/Im1 6 0 R>>>>/Contents 4 0 R>>",
                    ContentStream("q 100 0 0 50 0 50 cm /Im0 Do Q q 100 0 0 50 0 0 cm /Im1 Do Q"),
                    image + "/Mask 7 0 R/Length 2>>\nstream\n\u0000\u0000\nendstream",
                    image + "/SMask 8 0 R/Length 2>>\nstream\n\u0000\u0000\nendstream",
                    "<</Type/XObject/Subtype/Image/Width 2/Height 1/ImageMask true/BitsPerComponent 1/Length 1>>\nstream\n@\nendstream",
                    "<</Type/XObject/Subtype/Image/Width 2/Height 1/ColorSpace/DeviceGray/BitsPerComponent 1/Length 1>>\nstream\n@\nendstream")));
                new PdfPageTransformer(doc.Pages[0]).ApplyTransform(transform);

                // The cm operators place Im0 at y 50 to 100, the upper half, and Im1 at 0 to 50.
                // Rendered from the top, rows 25 and 75 fall in the upper and lower image, and
                // columns 25 and 75 in the left and right pixel.
                byte[] gray = RenderGray(Save(doc, "masked-image-" + transform.GetType().Name), 72, out int w, out _);
                string name = transform.GetType().Name + " ";
                Assert.True(gray[25 * w + 25] < 128 && gray[75 * w + 75] < 128, name + "shown " + gray[25 * w + 25] + "," + gray[75 * w + 75]);
                Assert.True(gray[25 * w + 75] > 240, name + "stencil-masked " + gray[25 * w + 75]);
                Assert.True(gray[75 * w + 25] > 240, name + "soft-masked " + gray[75 * w + 25]);
            }
        }

        [Fact]
        public void LoadedRichMediaActivationKeepsItsConfigurationAndAFlashFileNameSetWithoutContentIsKept()
        {
            var doc = new PdfFixedDocument(new MemoryStream(PdfFile(
                "<</Type/Catalog/Pages 2 0 R>>",
                "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 200 200]/Annots[4 0 R]>>",
                "<</Type/Annot/Subtype/RichMedia/Rect[10 10 100 100]/RichMediaSettings<</Activation<</Condition/PO"
                    + "/Configuration<</Type/RichMediaConfiguration/Subtype/Video>>>>>>>>")));
            var media = (PdfRichMediaAnnotation)doc.Pages[0].Annotations[0];
            // The activation's inline configuration dictionary must read as a Video configuration;
            // if none is found, ?. yields null and the comparison fails.
            Assert.Equal(PdfRichMediaType.Video, media.Settings.MediaActivation.Configuration?.MediaType);
            media.FlashFile = "clips/intro.swf";
            media.FlashPayload = new byte[] { 1, 2, 3 };
            // The getter returns only the part of the set path after its last slash.
            Assert.Equal("intro.swf", media.FlashFile);
            // A second name set after the payload is the one saved and read back.
            media.FlashFile = "movie.swf";
            using var stream = File.OpenRead(Save(doc, "richmedia-flash-file"));

            Assert.Equal("movie.swf", ((PdfRichMediaAnnotation)new PdfFixedDocument(stream).Pages[0].Annotations[0]).FlashFile);
        }

        [Fact]
        public void ChainingClassRuleSubstitutesAGlyphCoveredPastTheNumberOfClassSets()
        {
            // DejaVu Sans with its GSUB replaced: liga runs a chaining context lookup (format 2) whose coverage
            // holds A, B and a (glyphs 36, 37, 68), all of class 1 of two class sets, and whose class 1 rule
            // steps the glyph on by one (lookup 2); then a ligature of x x into x (glyph 91), so the run shortens.
            ushort[] gsub = {
                1, 0, 10, 12, 28, 0, 1, 0x6C69, 0x6761, 8, 0, 2, 0, 1, 3, 8, 74, 106,
                6, 0, 1, 8, 2, 32, 0, 42, 0, 2, 0, 16, 1, 4, 0, 1, 0, 1, 0, 2, 1, 3, 36, 37, 68, 2, 2, 36, 37, 1, 68, 68, 1,
                4, 0, 1, 8, 1, 8, 1, 14, 1, 1, 91, 1, 4, 91, 2, 91,
                1, 0, 1, 8, 1, 6, 1, 1, 3, 36, 37, 68 };
            byte[] font = File.ReadAllBytes(DejaVu);
            // The sfnt table directory starts at byte 12 with 16-byte records, tag first, and the
            // loop walks them until GSUB. The table offset is the big-endian 32-bit value 8 bytes
            // into that record.
            int table = 12;
            while (Encoding.ASCII.GetString(font, table, 4) != "GSUB") table += 16;
            int at = font[table + 8] << 24 | font[table + 9] << 16 | font[table + 10] << 8 | font[table + 11];
            // The words are written big-endian over the start of the old GSUB table in place, so
            // they must fit within it; the directory entry is left as it was.
            for (int i = 0; i < gsub.Length; i++) { font[at + 2 * i] = (byte)(gsub[i] >> 8); font[at + 2 * i + 1] = (byte)gsub[i]; }
            var doc = new PdfFixedDocument();
            var features = new PdfTrueTypeFontFeatures { EnableStandardLigatures = true };
            // EnableStandardLigatures turns on the liga feature that the replaced table defines.
            doc.Pages.Add().Graphics.DrawString("axx b", new PdfUnicodeTrueTypeFont(new MemoryStream(font), 16, true, features), new PdfBrush(new PdfRgbColor(0, 0, 0)), 50, 50);

            // In "axx b", a (glyph 68) is covered and stepped on to 69, drawn as b, and the two x
            // glyphs join into one. The final b, glyph 69, is not in the coverage and stays,
            // giving "bx b".
            Assert.Contains("bx b", PdfToText(Save(doc, "chaining-class-rule")));
        }
    }
}
