/*
 * Converts between PDF page coordinates and a top-left-origin view of the page, and prepares
 * resource dictionaries for output. The point conversions use the page's crop box, or its media
 * box when there is no crop box, together with the page rotation. The rectangle methods apply
 * these conversions to two corners each. AddStore walks font and form resources recursively to
 * embed subset fonts, UnregisterResource merges two resource dictionaries, and ReplaceBookmark
 * looks a key up through the /Parent chain.
 */
using System;
using System.Text;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
    internal class SolutionContext
    {
        internal static PdfPoint LoadMenu(PdfPoint point, PdfPage page)
        {
            PdfStandardRectangle media_box = page.CropBox;
            if (media_box == null)
            {
                media_box = page.MediaBox;
            }
            // Works on a copy, so the caller's point is left unchanged.
            PdfPoint result = new PdfPoint(point.X, point.Y);
            LoadMenu(result, media_box.LLX, media_box.LLY, media_box.URX, media_box.URY, page.Rotation);
            return result;
        }

        internal static void LoadMenu(PdfPoint point, double llx, double lly, double urx, double ury, int rotation)
        {
            double x = 0;
            double y = 0;

            // Maps a page-space point into the view for each rotation. With rotation 0 and box (0,
            // 0, 612, 792), the point (100, 700) becomes (100, 92). Rotations other than the eight
            // listed leave the result at (0, 0).
            switch (rotation)
            {
                case 0: // no rotation.
                    x = point.X - llx;
                    y = ury - point.Y;
                    break;

                case 90:
                case -270:
                    x = point.Y - lly;
                    y = point.X - llx;
                    break;

                case 180:
                case -180:
                    x = urx - point.X;
                    y = point.Y - lly;
                    break;

                case 270:
                case -90:
                    x = ury - point.Y;
                    y = urx - point.X;
                    break;
            }

            point.X = x;
            point.Y = y;
        }

        internal static PdfPoint ChangeTemplate(PdfPoint point, PdfPage page)
        {
            PdfStandardRectangle media_box = page.CropBox;
            if (media_box == null)
            {
                media_box = page.MediaBox;
            }
            double llx = media_box.LLX;
            double lly = media_box.LLY;
            double urx = media_box.URX;
            double ury = media_box.URY;
            int page_rotation = page.Rotation;

            return ChangeTemplate(point, llx, lly, urx, ury, page_rotation);
        }

        internal static PdfPoint ChangeTemplate(PdfPoint point, double llx, double lly, double urx, double ury, int rotation)
        {
            double x = 0;
            double y = 0;

            // Undoes LoadMenu for each listed rotation. For rotation 90, LoadMenu gives (Y − lly,
            // X − llx), and this maps that back to (X, Y). With rotation 0 and box (0, 0, 612,
            // 792), (100, 92) returns to (100, 700). Other rotations give (0, 0).
            switch (rotation)
            {
                case 0: // no rotation.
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

        internal static PdfVisualRectangle ViewLine(PdfStandardRectangle rectangle, PdfPage page)
        {
            PdfPoint pdf_point1 = LoadMenu(rectangle.LL, page);
            PdfPoint pdf_point2 = LoadMenu(rectangle.UR, page);

            // Under rotation the converted corners can swap sides, so left and top take the
            // smaller coordinates and the size takes the absolute differences.
            double left = Math.Min(pdf_point1.X, pdf_point2.X);
            double top = Math.Min(pdf_point1.Y, pdf_point2.Y);
            double width = Math.Abs(pdf_point2.X - pdf_point1.X);
            double height = Math.Abs(pdf_point2.Y - pdf_point1.Y);

            return new PdfVisualRectangle(left, top, width, height);
        }

        internal static PdfStandardRectangle UnregisterStream(PdfVisualRectangle rectangle, PdfPage page)
        {
            // The view's bottom-left corner (Left, Top + Height) and top-right corner (Left +
            // Width, Top) become the new rectangle's corners. With rotation 0 and box (0, 0, 612,
            // 792), the view rectangle (100, 92, 50, 20) gives (100, 680, 150, 700).
            PdfPoint pdf_point1 = ChangeTemplate(new PdfPoint(rectangle.Left, rectangle.Top + rectangle.Height), page);
            PdfPoint pdf_point2 = ChangeTemplate(new PdfPoint(rectangle.Left + rectangle.Width, rectangle.Top), page);

            return new PdfStandardRectangle(pdf_point1.X, pdf_point1.Y, pdf_point2.X, pdf_point2.Y);
        }

        internal static void AddStore(PdfCosDictionary resourceDictionary)
        {
            // The marker makes recursion through form XObjects that reach this same dictionary
            // again return at once instead of processing it twice.
            if (resourceDictionary["/SubsetInProgress"] != null)
                return; // already in progress.

            resourceDictionary["/SubsetInProgress"] = (PdfCosObject)new PdfCosBoolean(true);

            // process font resources.
            PdfCosDictionary font_resource_container = resourceDictionary[PdfNames.Font] as PdfCosDictionary;
            if (font_resource_container != null)
            {
                foreach (string font_resource_id in font_resource_container.Keys)
                {
                    PdfCosName name = PdfNames.GetMatchingName(font_resource_id);
                    PdfCosDictionary font_resource = font_resource_container[name] as PdfCosDictionary;
                    if (font_resource != null)
                    {
                        // Only fonts carrying the temporary /XFPDF:P entry with subsetting state
                        // are rewritten; other fonts are left as they are.
                        ControlToken font_subset = font_resource["/XFPDF:P"] as ControlToken;
                        if (font_subset != null)
                        {
                            DiskTable subset_font = font_subset.RebuildNetwork as DiskTable;

                            string encoding = font_resource.SelectSolution("/Encoding", "");
                            // Identity-H fonts get a /ToUnicode table built from the subset.
                            if (encoding == "/Identity-H")
                            {
                                font_resource["/ToUnicode"] = (PdfCosObject)subset_font.DeployLine(); // unicode mapping table.
                            }

                            PdfBlockStream subset_data = subset_font.ResolveDirectory();
                            bool has_unicode = subset_font.SaveStore;
                            PdfBlockStream full_font_data = subset_font.ReduceSymbol;
                            string font_base = font_resource.SelectSolution("/BaseFont", "");

                            // Without the unicode flag, a prefixed name loses its first seven
                            // characters after the slash, so "/ABCDEF+Helvetica" becomes
                            // "/Helvetica".
                            if (has_unicode == false && font_base.IndexOf("+") != -1)
                            {
                                font_base = "/" + font_base.Substring(8); // remove previous font subset tag.
                                font_resource[PdfNames.BaseFont] = (PdfCosObject)new PdfCosName(font_base);
                            }

                            PdfCosDictionary font_descriptor = font_resource[PdfNames.FontDescriptor] as PdfCosDictionary;
                            // Composite fonts keep their descriptor on the first descendant font,
                            // so that descriptor is used when the font itself has none.
                            if (font_descriptor == null)
                            {
                                PdfCosArray descendant_fonts = font_resource[PdfNames.DescendantFonts] as PdfCosArray;
                                if (descendant_fonts != null)
                                {
                                    // The descendant is held in its own variable, so the marker
                                    // removal below still clears it on the top-level font.
                                    PdfCosDictionary descendant_font = descendant_fonts[0] as PdfCosDictionary;
                                    if (descendant_font != null)
                                    {
                                        font_descriptor = descendant_font[PdfNames.FontDescriptor] as PdfCosDictionary;
                                    }
                                }
                            }

                            if (font_descriptor != null)
                            {
                                // The descriptor's /FontName is set to the possibly shortened base
                                // name, so the two agree.
                                font_descriptor[PdfNames.FontName] = (PdfCosObject)new PdfCosName(font_base);
                                PdfCosStream subset_font_stream = new PdfCosStream();
                                // The subset is Flate-compressed into a new /FontFile2 stream, and
                                // /Length1 records the length of the uncompressed data, which PDF
                                // uses as the length of the decoded TrueType program.
                                subset_font_stream.InternalStream = QueueFactory.QuoteActivity(subset_data);
                                subset_font_stream[PdfNames.Filter] = (PdfCosObject)PdfNames.FlateDecode;
                                subset_font_stream[PdfNames.Length1] = (PdfCosObject)new PdfCosNumber(subset_data.Length);
                                font_descriptor[PdfNames.FontFile2] = (PdfCosObject)subset_font_stream;
                            }

                            font_resource["/XFPDF:P"] = null; // remove temporary subsetting data.
                        }
                    }
                }
            }

            // process xobject form resources.
            PdfCosDictionary xobject_resource_container = resourceDictionary[PdfNames.XObject] as PdfCosDictionary;
            if (xobject_resource_container != null)
            {
                // Form XObjects carry their own resources, so each one is processed recursively
                // under the same marker scheme.
                string[] xobject_resource_names = xobject_resource_container.Keys;
                PdfCosName name = null;

                for (int n = 0; n < xobject_resource_names.Length; n++)
                {
                    name = PdfNames.GetMatchingName(xobject_resource_names[n]);
                    PdfCosDictionary xobject_resource = xobject_resource_container[name] as PdfCosDictionary;
                    if (xobject_resource != null)
                    {
                        if (xobject_resource.SelectSolution("/Subtype", "") == "/Form")
                        {
                            PdfCosDictionary resources = xobject_resource[PdfNames.Resources] as PdfCosDictionary;
                            if (resources != null)
                            {
                                AddStore(resources);
                            }
                        }
                    }
                }
            }

            // Removing the marker lets later calls process this dictionary again.
            resourceDictionary.HideServer("/SubsetInProgress");
            resourceDictionary.HideActivator = false;
        }

        internal static PdfCosDictionary UnregisterResource(PdfCosDictionary firstResources, PdfCosDictionary secondResources)
        {
            PdfCosDictionary merged = new PdfCosDictionary();

            // The first dictionary is copied before the second, so where both define the same name
            // in a category, such as /F1 under /Font, the second one's entry overwrites the first.
            UnregisterResource("/Font", merged, firstResources);
            UnregisterResource("/XObject", merged, firstResources);
            UnregisterResource("/ExtGState", merged, firstResources);
            UnregisterResource("/Shading", merged, firstResources);
            UnregisterResource("/Pattern", merged, firstResources);
            UnregisterResource("/Properties", merged, firstResources);
            UnregisterResource("/ColorSpace", merged, firstResources);

            UnregisterResource("/Font", merged, secondResources);
            UnregisterResource("/XObject", merged, secondResources);
            UnregisterResource("/ExtGState", merged, secondResources);
            UnregisterResource("/Shading", merged, secondResources);
            UnregisterResource("/Pattern", merged, secondResources);
            UnregisterResource("/Properties", merged, secondResources);
            UnregisterResource("/ColorSpace", merged, secondResources);

            // A fixed /ProcSet array is written whatever the inputs are.
            PdfCosArray procset = new PdfCosArray();
            procset.Add(new PdfCosName("/Pdf"));
            procset.Add(new PdfCosName("/Text"));
            procset.Add(new PdfCosName("/ImageB"));
            procset.Add(new PdfCosName("/ImageC"));
            merged["/ProcSet"] = (PdfCosObject)procset;

            return merged;
        }

        private static void UnregisterResource(string resourceType, PdfCosDictionary merged, PdfCosDictionary source)
        {
            // Does nothing when the source is null or lacks the category. Otherwise the merged
            // category is created on first use, and every key of the source category is written
            // into it. A category value that is not a dictionary still creates an empty merged
            // category.
            if (source == null || source[resourceType] == null)
                return;

            PdfCosName name = PdfNames.GetMatchingName(resourceType);
            PdfCosDictionary merged_type = merged[name] as PdfCosDictionary;
            if (merged_type == null)
            {
                merged_type = new PdfCosDictionary();
                merged[resourceType] = (PdfCosObject)merged_type;
            }

            PdfCosDictionary source_type = source[name] as PdfCosDictionary;
            if (source_type != null)
            {
                foreach (string key in source_type.Keys)
                {
                    merged_type[key] = source_type[key];
                }
            }
        }

        internal static PdfCosObject ReplaceBookmark(PdfCosDictionary node, PdfCosName key)
        {
            // Looks the key up on the node and then on each /Parent in turn, as PDF page trees
            // inherit attributes such as /Resources. The first value found wins, and the result is
            // null when no ancestor has the key.
            PdfCosObject look_for = node[key];
            if (look_for == null)
            {
                PdfCosDictionary tree_object = node[PdfNames.Parent] as PdfCosDictionary;
                while (tree_object != null)
                {
                    look_for = tree_object[key];
                    if (look_for != null)
                    {
                        break;
                    }
                    else
                    {
                        PdfCosDictionary temp_object = tree_object[PdfNames.Parent] as PdfCosDictionary;
                        // A node that names itself as its parent ends the search with null instead
                        // of looping.
                        if (temp_object == tree_object)
                        {
                            look_for = null;
                            break;
                        }
                        tree_object = temp_object;
                    }
                }
            }

            return look_for;
        }
    }
}
