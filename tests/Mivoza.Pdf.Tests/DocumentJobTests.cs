/*
 * Round-trip tests for fixed documents. Each test builds or edits a PDF in memory, saves it, and
 * checks the result in two ways: by loading it back with the library, and by handing the bytes to
 * the external pdftotext or pdfimages tools, which must be on the path. MakeDocument supplies a
 * one-page document with text, vector shapes and a PNG, optionally encrypted. PdfToText extracts
 * its text through a temporary file. The repair tests read the saved bytes as Latin-1 text, splice
 * in a damaged trailer and encode back; Latin-1 maps every byte to one character and back
 * unchanged.
 */
using System;
using System.Diagnostics;
using System.IO;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.Core.Security;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Utilities;

namespace Mivoza.Pdf.Tests
{
    public class DocumentJobTests
    {
        // An 8x8 RGB PNG: red and blue quarters.
        private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAGklEQVR4nGP4z8AAR0jM/wxUlEDmoCqimgQA6TA/wXDrFcoAAAAASUVORK5CYII=";
        // A 2x1 GIF, a red and a blue pixel, with a comment extension "Hello, world" before its image.
        private const string GifWithComment = "R0lGODlhAgABAIAAAP8AAAAA/yH+DEhlbGxvLCB3b3JsZAAsAAAAAAIAAQAAAgJECgA7";

        /// <summary>
        /// Draws the given text in 24-point Helvetica at (50, 50), then a red 2-point line, a green
        /// rectangle and a blue ellipse sharing that pen, an open two-segment path and the PNG. It
        /// saves with the handler given and returns the bytes. ToArray copies them out, so the
        /// stream can be disposed before they are used.
        /// </summary>
        private static byte[] MakeDocument(string text, PdfSecurityHandler securityHandler = null)
        {
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            PdfPageGraphics g = page.Graphics;
            g.DrawString(text, new PdfStandardFont(PdfStandardFontFace.Helvetica, 24), new PdfBrush(new PdfRgbColor(0, 0, 0)), 50, 50);
            PdfPen pen = new PdfPen(new PdfRgbColor(255, 0, 0), 2);
            g.DrawLine(pen, 50, 100, 300, 100);
            g.DrawRectangle(pen, new PdfBrush(new PdfRgbColor(0, 128, 0)), 50, 120, 100, 60);
            g.DrawEllipse(pen, new PdfBrush(new PdfRgbColor(0, 0, 255)), 200, 120, 100, 60);
            PdfPath path = new PdfPath();
            path.StartSubpath(50, 200);
            path.AddLineTo(150, 260);
            path.AddLineTo(250, 200);
            g.DrawPath(pen, path);
            g.DrawImage(new PdfPngImage(new MemoryStream(Convert.FromBase64String(Png))), 350, 120, 80, 80);
            using (MemoryStream stream = new MemoryStream())
            {
                document.Save(stream, securityHandler);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// pdftotext reads from a path, so the bytes go through a temporary file, and the trailing
        /// "-" sends the text to standard output. ArgumentList passes each argument as one item, so
        /// a path with spaces needs no quoting. "-upw" supplies the user password of an encrypted
        /// file.
        /// </summary>
        private static string PdfToText(byte[] pdf, string password = null)
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, pdf);
            ProcessStartInfo info = new ProcessStartInfo("pdftotext") { RedirectStandardOutput = true, RedirectStandardError = true };
            if (password != null)
            {
                info.ArgumentList.Add("-upw");
                info.ArgumentList.Add(password);
            }
            info.ArgumentList.Add(file);
            info.ArgumentList.Add("-");
            using (Process process = Process.Start(info))
            {
                // Output is read to its end before WaitForExit, so the tool cannot stall on a full
                // output pipe while this process waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                File.Delete(file);
                return output;
            }
        }

        [Fact]
        public void NewDocumentWithDrawingSavesAndLoadsBack()
        {
            byte[] pdf = MakeDocument("Hello Mivoza");

            // Load returns the base document type, hence the cast; exactly one page must come
            // back.
            PdfFixedDocument loaded = (PdfFixedDocument)PdfDocument.Load(new MemoryStream(pdf));
            Assert.Single(loaded.Pages);
            Assert.Contains("Hello Mivoza", PdfToText(pdf));
        }

        [Fact]
        public void GifWithACommentIsDrawnWithItsPixels()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add().Graphics.DrawImage(new PdfGifImage(new MemoryStream(Convert.FromBase64String(GifWithComment))), 50, 50, 80, 40);
            string file = Path.GetTempFileName();
            using (FileStream stream = File.Create(file))
            {
                document.Save(stream);
            }

            // pdfimages takes the file and an output prefix. Using the temporary path as both
            // writes each image next to it as prefix-NNN.ppm, the first being -000. The arguments
            // are quoted by hand because this overload takes a single argument string.
            using (Process process = Process.Start("pdfimages", "\"" + file + "\" \"" + file + "\""))
            {
                process.WaitForExit();
            }
            byte[] ppm = File.ReadAllBytes(file + "-000.ppm");
            File.Delete(file);
            File.Delete(file + "-000.ppm");
            // A P6 file is binary RGB after a header of magic, width, height and maximum value.
            // The header must read 2 by 1 at 255, and the last six bytes hold the two pixels at
            // three bytes each, red then blue, so the comment extension shifted nothing.
            Assert.Equal("P6\n2 1\n255\n", System.Text.Encoding.ASCII.GetString(ppm, 0, ppm.Length - 6));
            Assert.Equal(new byte[] { 255, 0, 0, 0, 0, 255 }, ppm[^6..]);
        }

        [Fact]
        public void PageTakenFromALoadedFileKeepsItsContentAfterTheSourceIsClosed()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            // The source stream is disposed before the overlay is drawn and the document saved.
            // Finding both words afterwards shows the extracted page no longer reads from that
            // stream.
            using (MemoryStream source = new MemoryStream(MakeDocument("Background")))
            {
                document.Pages.Add(new PdfFile(source).ExtractPage(0));
            }
            document.Pages[0].Graphics.DrawString("Overlay", new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 18), new PdfBrush(new PdfRgbColor(0, 0, 200)), 50, 300);
            MemoryStream stream = new MemoryStream();
            document.Save(stream);

            string text = PdfToText(stream.ToArray());
            Assert.Contains("Background", text);
            Assert.Contains("Overlay", text);
        }

        [Fact]
        public void XmpMetadataIsSavedAndReadBack()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add();
            document.XmpMetadata = new PdfXmpMetadata() { Metadata = "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\"><rdf:Description rdf:about=\"\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><dc:format>application/pdf</dc:format><dc:source>form-42</dc:source></rdf:Description></rdf:RDF></x:xmpmeta>" };
            MemoryStream stream = new MemoryStream();
            document.Save(stream);

            PdfFixedDocument loaded = (PdfFixedDocument)PdfDocument.Load(new MemoryStream(stream.ToArray()));
            // The dc:source value is the marker searched for after loading. Finding it shows the
            // packet's content was written and read back, not just an empty metadata object.
            Assert.Contains("form-42", loaded.XmpMetadata.Metadata);
        }

        [Fact]
        public void MergerJoinsThePagesOfTwoDocuments()
        {
            PdfMerger merger = new PdfMerger();
            merger.AppendFile(new MemoryStream(MakeDocument("First")));
            merger.AppendFile(new MemoryStream(MakeDocument("Second")));
            MemoryStream output = new MemoryStream();
            merger.Save(output);

            byte[] pdf = output.ToArray();
            PdfFixedDocument merged = (PdfFixedDocument)PdfDocument.Load(new MemoryStream(pdf));
            Assert.Equal(2, merged.Pages.Count);
            // Neither file has named destinations, scripts or attachments, so no empty name trees are added.
            Assert.Null(merged.CosDictionary[PdfNames.Names]);
            string text = PdfToText(pdf);
            // The first file's text must come before the second's, so pages keep the order the
            // files were appended in. The whole text is passed as the failure message.
            Assert.True(text.IndexOf("First") >= 0 && text.IndexOf("Second") > text.IndexOf("First"), text);
        }

        [Fact]
        public void EncryptedDocumentOpensOnlyWithItsPassword()
        {
            byte[] pdf = MakeDocument("Secret text", new PdfAesSecurityHandler() { UserPassword = "user", OwnerPassword = "owner" });

            // The user password opens the file both for the library and for pdftotext, while a
            // wrong one must raise the invalid-password exception instead of returning a document.
            Assert.Single(((PdfFixedDocument)PdfDocument.Load(new MemoryStream(pdf), "user")).Pages);
            Assert.Contains("Secret text", PdfToText(pdf, "user"));
            Assert.Throws<PdfInvalidPasswordException>(() => PdfDocument.Load(new MemoryStream(pdf), "wrong"));
        }

        [Fact]
        public void FileWhoseTrailerPointsItsXrefStreamBackAtItsOwnXrefIsRepaired()
        {
            string text = System.Text.Encoding.Latin1.GetString(MakeDocument("Looped"));
            // The 9 skips the word startxref. What follows, trimmed of its line break, starts with
            // the byte offset of the cross-reference section, and only its first line is kept.
            string startXref = text.Substring(text.LastIndexOf("startxref") + 9).Trim().Split('\n', '\r')[0];
            int trailer = text.LastIndexOf("trailer");
            // Every "<<" from the last trailer on gains /XRefStm with that same offset, so the
            // trailer names its own cross-reference table as a stream. Offsets before the trailer
            // are unchanged, and loading must still return one page.
            text = text.Substring(0, trailer) + text.Substring(trailer).Replace("<<", "<< /XRefStm " + startXref + " ");

            Assert.Single(((PdfFixedDocument)PdfDocument.Load(new MemoryStream(System.Text.Encoding.Latin1.GetBytes(text)))).Pages);
        }

        [Fact]
        public void RepairScanGoesOnPastATrailerThatDoesNotParse()
        {
            string text = System.Text.Encoding.Latin1.GetString(MakeDocument("Repaired"));
            int trailer = text.LastIndexOf("trailer");
            // A bogus trailer whose dictionary holds a bare number is placed before the real one.
            // The cross-reference table keeps its offset, so the first trailer after it is the one
            // that fails to parse, and the scan has to reach the real trailer to find the page.
            text = text.Substring(0, trailer) + "trailer\n<< 1 >>\n" + text.Substring(trailer);

            Assert.Single(((PdfFixedDocument)PdfDocument.Load(new MemoryStream(System.Text.Encoding.Latin1.GetBytes(text)))).Pages);
        }
    }
}
