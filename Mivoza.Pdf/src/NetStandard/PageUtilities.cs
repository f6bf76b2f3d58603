using System;
using System.Collections.Generic;
using System.Text;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Graphics.Fonts;
using Mivoza.Pdf.Graphics.Fonts.Otf;
using Mivoza.Pdf.Core.Filters;

namespace Mivoza.Pdf.NetStandard
{
    class PageUtilities
    {
        /// <summary>
        /// Converts page space to screen space. The origin moves to the top-left of the crop box
        /// (or the media box when there is none), y points down, and page rotation is undone.
        /// </summary>
        internal static PdfPoint ConvertToVisualPoint(PdfPoint point, PdfPage page)
        {
            PdfStandardRectangle box = page.CropBox;
            if (box == null)
                box = page.MediaBox;

            PdfPoint result = new PdfPoint(point.x, point.y);
            TransformToVisual(result, box.LLX, box.LLY, box.URX, box.URY, page.Rotation);
            return result;
        }

        internal static void TransformToVisual(PdfPoint point, double llx, double lly, double urx, double ury, int rotation)
        {
            double x = 0;
            double y = 0;
            // Any rotation not listed here, including 360, leaves the point at (0,0).
            switch (rotation)
            {
                // For a 0,0,612,792 box, page point (100,700) becomes (100,92).
                case 0:
                    x = point.x - llx;
                    y = ury - point.y;
                    break;
                // Quarter turns swap the axes. -270 is the same turn as 90.
                case 90:
                case -270:
                    x = point.y - lly;
                    y = point.x - llx;
                    break;
                case 180:
                case -180:
                    x = urx - point.x;
                    y = point.y - lly;
                    break;
                case 270:
                case -90:
                    x = ury - point.y;
                    y = urx - point.x;
                    break;
            }

            point.x = x;
            point.y = y;
        }

        internal static PdfPoint ConvertToStandardPoint(PdfPoint point, PdfPage page)
        {
            PdfStandardRectangle box = page.CropBox;
            if (box == null)
                box = page.MediaBox;

            double llx = box.LLX;
            double lly = box.LLY;
            double urx = box.URX;
            double ury = box.URY;
            int rotation = page.Rotation;
            return ConvertToStandardPoint(point, llx, lly, urx, ury, rotation);
        }

        /// <summary>
        /// This is the inverse of TransformToVisual for the same box and rotation. With rotation 0,
        /// (100,92) maps back to (100,700).
        /// </summary>
        internal static PdfPoint ConvertToStandardPoint(PdfPoint point, double llx, double lly, double urx, double ury, int rotation)
        {
            double x = 0;
            double y = 0;
            switch (rotation)
            {
                case 0:
                    x = llx + point.X;
                    y = ury - point.Y;
                    break;
                case 90:
                case -270:
                    x = llx + point.Y;
                    y = lly + point.X;
                    break;
                case 180:
                case -180:
                    x = urx - point.X;
                    y = lly + point.Y;
                    break;
                case 270:
                case -90:
                    x = urx - point.Y;
                    y = ury - point.X;
                    break;
            }

            return new PdfPoint(x, y);
        }

        internal static PdfVisualRectangle ConvertToVisualRectangle(PdfStandardRectangle rect, PdfPage page)
        {
            PdfPoint ll = ConvertToVisualPoint(rect.LL, page);
            PdfPoint ur = ConvertToVisualPoint(rect.UR, page);
            // Rotation can swap the corners, so Min and Abs keep the width and height positive.
            double left = Math.Min(ll.X, ur.X);
            double top = Math.Min(ll.Y, ur.Y);
            double width = Math.Abs(ur.X - ll.X);
            double height = Math.Abs(ur.Y - ll.Y);
            return new PdfVisualRectangle(left, top, width, height);
        }

        internal static PdfStandardRectangle ConvertToStandardRectangle(PdfVisualRectangle rect, PdfPage page)
        {
            // The top-left and bottom-right visual corners are passed as the lower-left and
            // upper-right. Under rotation they need not land in that order.
            PdfPoint ll = ConvertToStandardPoint(new PdfPoint(rect.Left, rect.Top), page);
            PdfPoint ur = ConvertToStandardPoint(new PdfPoint(rect.Left + rect.Width, rect.Top + rect.Height), page);
            return new PdfStandardRectangle(ll.X, ll.Y, ur.X, ur.Y);
        }

        /// <summary>
        /// Walks a resource dictionary, and the resources of its form XObjects recursively,
        /// embedding subset OpenType fonts. The resources map serves as a visited set, so a shared
        /// dictionary is handled once.
        /// </summary>
        internal static void MoveToOtherPage(PdfCosDictionary page, Dictionary<PdfCosDictionary, PdfCosDictionary> resources, int inheritedFlags)
        {
            if (resources.ContainsKey(page))
                return;
            // The dictionary is marked before recursing, so a form that leads back to it stops
            // here.
            resources[page] = page;

            PdfCosDictionary pageFont = page[PdfNames.Font] as PdfCosDictionary;
            if (pageFont != null)
            {
                foreach (string key in pageFont.Keys)
                {
                    PdfCosName fname = PdfNames.GetMatchingName(key);
                    PdfCosDictionary font = pageFont[fname] as PdfCosDictionary;
                    if (font != null)
                    {
                        PdfCosTaggedNull ff = font[PdfDocumentResources.OtfFontPropertyCosName] as PdfCosTaggedNull;
                        if (ff != null)
                        {
                            PdfCosNumber num = font[PdfDocumentResources.FlagsPropertyCosName] as PdfCosNumber;
                            if (num != null)
                            {
                                // A font already stamped with these flags was embedded on an
                                // earlier pass and is skipped. The stamp is written at the end of
                                // this block.
                                if (num.Value == inheritedFlags)
                                    continue;
                            }

                            OtfFont otf = ff.InsertAction as OtfFont;
                            if (font.SelectSolution("/Encoding", "") == "/Identity-H")
                                font["/ToUnicode"] = otf.GetBaseFontNameStream();
                            if (otf.IsSubset)
                            {
                                PdfBlockStream subsetprefixStream = new PdfBlockStream();
                                PdfBlockStream fontStream = otf.ExportTrueType(subsetprefixStream);
                                bool donotsubsetfont = otf.DoNotGenerateSubset;

                                string pdfname = font.SelectSolution("/BaseFont", "");
                                if (!donotsubsetfont)
                                {
                                    if (pdfname.IndexOf("+") != -1)
                                    {
                                        // Drops a subset tag. Substring(8) assumes a slash, six
                                        // letters and a plus: "/ABCDEF+Name" becomes "/Name".
                                        pdfname = "/" + pdfname.Substring(8);
                                        font[PdfNames.BaseFont] = new PdfCosName(pdfname);
                                    }
                                }

                                PdfCosDictionary fdesc = font[PdfNames.FontDescriptor] as PdfCosDictionary;

                                if (fdesc == null)
                                {
                                    PdfCosArray ar = font[PdfNames.DescendantFonts] as PdfCosArray;
                                    if (ar != null)
                                    {
                                        // For composite fonts the descriptor sits on the first
                                        // descendant. From here on, font refers to that
                                        // descendant, so the flag stamp below lands on it.
                                        font = ar[0] as PdfCosDictionary;
                                        if (font != null)
                                            fdesc = font[PdfNames.FontDescriptor] as PdfCosDictionary;
                                    }
                                }

                                if (fdesc != null)
                                {
                                    fdesc[PdfNames.FontName] = new PdfCosName(pdfname);
                                    PdfCosStream fstream = new PdfCosStream();
                                    fstream.InternalStream = Filter.QuoteResource(fontStream);
                                    fstream[PdfNames.Filter] = PdfNames.FlateDecode;

                                    // Length1 holds the unencoded length of the TrueType program.
                                    fstream[PdfNames.Length1] = new PdfCosNumber(fontStream.Length);

                                    fdesc[PdfNames.FontFile2] = fstream;

                                    // CIDSet is written only when the export filled the prefix
                                    // stream.
                                    if (subsetprefixStream.Length > 0)
                                    {
                                        PdfCosStream cfstream = new PdfCosStream();
                                        cfstream.InternalStream = Filter.QuoteResource(subsetprefixStream);
                                        cfstream[PdfNames.Filter] = PdfNames.FlateDecode;
                                        fdesc[PdfNames.CIDSet] = cfstream;
                                    }
                                }

                                font[PdfDocumentResources.FlagsPropertyCosName] = new PdfCosNumber(inheritedFlags);
                            }
                        }
                    }
                }
            }

            {
                PdfCosDictionary resPage = page[PdfNames.XObject] as PdfCosDictionary;
                if (resPage != null)
                {
                    string[] keys = resPage.Keys;
                    PdfCosName rname = null;
                    for (int i = 0; i < keys.Length; i++)
                    {
                        rname = PdfNames.GetMatchingName(keys[i]);
                        PdfCosDictionary xo = resPage[rname] as PdfCosDictionary;
                        // iterate only forms
                        if (xo != null)
                        {
                            // Only form XObjects carry their own resources to recurse into.
                            if (xo.SelectSolution("/Subtype", "") == "/Form")
                            {
                                PdfCosDictionary rsObject = xo[PdfNames.Resources] as PdfCosDictionary;
                                if (rsObject != null)
                                    MoveToOtherPage(rsObject, resources, inheritedFlags);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Merges the resource categories of both dictionaries. base2 is copied second, so it wins
        /// on duplicate keys. The ProcSet is always the same fixed list.
        /// </summary>
        internal static PdfCosDictionary CollectResources(PdfCosDictionary base1, PdfCosDictionary base2)
        {
            PdfCosDictionary r = new PdfCosDictionary();
            CollectResources("/Font", r, base1);
            CollectResources("/XObject", r, base1);
            CollectResources("/ExtGState", r, base1);
            CollectResources("/Shading", r, base1);
            CollectResources("/Pattern", r, base1);
            CollectResources("/Properties", r, base1);
            CollectResources("/ColorSpace", r, base1);
            CollectResources("/Font", r, base2);
            CollectResources("/XObject", r, base2);
            CollectResources("/ExtGState", r, base2);
            CollectResources("/Shading", r, base2);
            CollectResources("/Pattern", r, base2);
            CollectResources("/Properties", r, base2);
            CollectResources("/ColorSpace", r, base2);
            PdfCosArray ar = new PdfCosArray();
            ar.Add(new PdfCosName("/Pdf"));
            ar.Add(new PdfCosName("/Text"));
            ar.Add(new PdfCosName("/ImageB"));
            ar.Add(new PdfCosName("/ImageC"));
            r["/ProcSet"] = ar;
            return r;
        }

        private static void CollectResources(string type, PdfCosDictionary dest, PdfCosDictionary source)
        {
            if (source == null)
                return;
            if (source[type]== null)
                return;
            PdfCosName raName = PdfNames.GetMatchingName(type);

            // A category dictionary is created once and then filled from both sources.
            PdfCosDictionary tw = dest[raName] as PdfCosDictionary;
            if (tw == null)
            {
                tw = new PdfCosDictionary();
                dest[type] = tw;
            }

            source = source[raName] as PdfCosDictionary;
            if (source != null)
            {
                foreach (string k in source.Keys)
                    tw[k] = source[k];
            }
        }

        /// <summary>
        /// Looks up an inheritable entry, walking the /Parent chain until it is found. A node that
        /// is its own parent ends the search with null.
        /// </summary>
        internal static PdfCosObject LookForStream(PdfCosDictionary dict, PdfCosName name)
        {
            PdfCosDictionary p = null;
            PdfCosObject o = dict[name];
            if (o == null)
            {
                p = dict[PdfNames.Parent] as PdfCosDictionary;
                HashSet<PdfCosDictionary> visited = new HashSet<PdfCosDictionary>();
                while (p != null)
                {
                    if (!visited.Add(p))
                        break;
                    o = p[name];
                    if (o != null)
                        break;
                    PdfCosDictionary next = p[PdfNames.Parent] as PdfCosDictionary;
                    if (next == p)
                    {
                        o = null;
                        break;
                    }
                    p = next;
                }
            }

            return o;
        }

        internal static PdfCosArray GetMediaBox(PdfCosDictionary dict)
        {
            // The crop box is preferred over the media box, and both may be inherited.
            var cb = LookForStream(dict, PdfNames.CropBox) as PdfCosArray;
            if (cb == null)
                cb =LookForStream(dict, PdfNames.MediaBox) as PdfCosArray;

            return cb;
        }
   
    }
}
