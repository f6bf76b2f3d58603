/*
 * Converts points and rectangles between a page's native PDF space and a rotated, top-down visual
 * space, writes pending font subset data into resource dictionaries, merges resource dictionaries
 * and looks up keys inherited through /Parent links. The page-based overloads take the crop box,
 * or the media box when no crop box is set, plus the page rotation, and pass the four edges to the
 * edge-based overloads that hold the formulas. HideDisk and ClearDialog build on those point
 * mappings to map whole rectangles in each direction. The helpers are static, and the only state
 * they share is a marker key placed on a resource dictionary while EditClient walks it.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Instances carry no state; every helper below is static.
    /// </summary>
    internal class AddinSerializer
    {
        public AddinSerializer()
        {
        }

        /// <summary>
        /// Maps a native point to visual coordinates without changing the caller's point: it copies
        /// lastNames and childUrl into a new PdfPoint and lets the five-argument overload rewrite
        /// that copy in place.
        /// </summary>
        internal static PdfPoint CheckDialog(PdfPoint point, PdfPage page)
        {
            PdfStandardRectangle box = page.CropBox;

            // A page without a crop box falls back to its media box, so both conversion directions
            // measure against the same edges.
            if (box == null)
            {
                box = page.MediaBox;
            }

            PdfPoint result = new PdfPoint(point.lastNames, point.childUrl);
            CheckDialog(result, box.LLX, box.LLY, box.URX, box.URY, page.Rotation);

            return result;
        }

        /// <summary>
        /// Rewrites lastNames and childUrl in place as offsets from the box edges for the given
        /// rotation; for rotation 0 with box 0,0,612,792, a point at 100,700 becomes 100,92,
        /// measured from the left and the top. A rotation other than 0, ±90, ±180 or ±270 matches
        /// no branch and leaves the point at 0,0.
        /// </summary>
        internal static void CheckDialog(PdfPoint point, double left, double bottom, double right, double top, int rotation)
        {
            double x = 0d;
            double y = 0d;

            // The equivalent angles 90 and -270 share one branch; here the axes swap, so the
            // visual x comes from the native distance above the bottom edge.
            if (rotation == -270 || rotation == 90)
            {
                x = point.childUrl - bottom; //x
                y = point.lastNames - left; //y
            }

            else if (rotation == -180 || rotation == 180)
            {
                x = right - point.lastNames; //x
                y = point.childUrl - bottom; //y
            }

            else if (rotation == -90 || rotation == 270)
            {
                x = top - point.childUrl; //x
                y = right - point.lastNames; //y
            }

            else if (rotation == 0)
            {
                //0 rotation
                x = point.lastNames - left; //x
                y = top - point.childUrl; //y
            }

            point.lastNames = x;
            point.childUrl = y;
        }

        /// <summary>
        /// Maps a visual point back to native page space, reading the same box and rotation as the
        /// page overload of CheckDialog.
        /// </summary>
        internal static PdfPoint OpenDockingPane(PdfPoint point, PdfPage page)
        {
            PdfStandardRectangle box = page.CropBox;

            if (box == null)
            {
                box = page.MediaBox;
            }
            double left = box.LLX;
            double bottom = box.LLY;
            double right = box.URX;
            double top = box.URY;
            int rotation = page.Rotation;

            return OpenDockingPane(point, left, bottom, right, top, rotation);
        }

        /// <summary>
        /// Returns a new point; its formulas undo those of the five-argument CheckDialog branch by
        /// branch, so rotation 0 with box 0,0,612,792 takes 100,92 back to 100,700. Unlisted
        /// rotations give 0,0 here as well.
        /// </summary>
        internal static PdfPoint OpenDockingPane(PdfPoint point, double left, double bottom, double right, double top, int rotation)
        {
            double x = 0d;
            double y = 0d;

            if (rotation == -270 || rotation == 90)
            {
                x = left + point.Y; //x
                y = bottom + point.X; //y
            }

            else if (rotation == -180 || rotation == 180)
            {
                x = right - point.X; //x
                y = bottom + point.Y; //y
            }

            else if (rotation == -90 || rotation == 270)
            {
                x = right - point.Y; //x
                y = top - point.X; //y
            }

            else if (rotation == 0)
            {
                //0 rotation
                x = left + point.X; //x
                y = top - point.Y; //y
            }

            return new PdfPoint(x, y);
        }

        /// <summary>
        /// Maps both native corners to visual space and rebuilds the rectangle from them. Because
        /// rotation and the top-down flip can move either corner to any side, the minimum
        /// coordinates give the top-left and absolute differences give the size. For example, at
        /// rotation 0 with box top 792, LL 100,100 and UR 200,300 map to 100,692 and 200,492,
        /// giving left 100, top 492, width 100, height 200.
        /// </summary>
        internal static PdfVisualRectangle HideDisk(PdfStandardRectangle rectangle, PdfPage page)
        {
            PdfPoint lowerLeft = CheckDialog(rectangle.LL, page);
            PdfPoint upperRight = CheckDialog(rectangle.UR, page);

            double left = Math.Min(lowerLeft.X, upperRight.X);
            double top = Math.Min(lowerLeft.Y, upperRight.Y);

            double width = Math.Abs(upperRight.X - lowerLeft.X);
            double height = Math.Abs(upperRight.Y - lowerLeft.Y);

            return new PdfVisualRectangle(left, top, width, height);
        }

        /// <summary>
        /// The visual bottom-left and top-right corners map to the native lower-left and
        /// upper-right only for rotation 0. For other rotations the corners are passed in the order
        /// produced.
        /// </summary>
        internal static PdfStandardRectangle ClearDialog(PdfVisualRectangle rectangle, PdfPage page)
        {
            // Top plus Height is the visual bottom, so at rotation 0 the rectangle 100,492,100,200
            // on a page with top 792 gives native corners 100,100 and 200,300.
            PdfPoint ll = OpenDockingPane(new PdfPoint(rectangle.Left, rectangle.Top + rectangle.Height), page);
            PdfPoint ur = OpenDockingPane(new PdfPoint(rectangle.Left + rectangle.Width, rectangle.Top), page);

            return new PdfStandardRectangle(ll.X, ll.Y, ur.X, ur.Y);
        }

        /// <summary>
        /// Writes the results of pending font subsetting into a resource dictionary and into the
        /// resources of form XObjects reached from it. The /SubsetInProgress marker is set on entry
        /// and removed on exit, so a form whose resources lead back to a dictionary still being
        /// walked returns at once instead of recursing without end.
        /// </summary>
        internal static void EditClient(PdfCosDictionary resources)
        {
            if (resources["/SubsetInProgress"] != null) return;

            resources["/SubsetInProgress"] = new PdfCosBoolean(true);

            PdfCosDictionary fonts = resources[PdfNames.Font] as PdfCosDictionary;

            if (fonts != null)
            {
                foreach (string fontKey in fonts.Keys)
                {
                    PdfCosName fontKeyName = PdfNames.GetMatchingName(fontKey);

                    PdfCosDictionary font = fonts[fontKeyName] as PdfCosDictionary;

                    if (font != null)
                    {
                        // Only fonts carrying an ActivatorSite under
                        // ConditionSerializer.queryToken are pending; all other fonts are left as
                        // they are.
                        ActivatorSite subsetInfo = font[ConditionSerializer.queryToken] as ActivatorSite;

                        if (subsetInfo != null)
                        {
                            FunctionTable subsetter = subsetInfo.RegisterConnection as FunctionTable;

                            // Fonts with Identity-H encoding get a /ToUnicode entry built by the
                            // subsetter.
                            if (font.SelectSolution("/Encoding", "") == "/Identity-H")
                            {
                                font["/ToUnicode"] = subsetter.ConnectBuilder();
                            }

                            PdfBlockStream fontData = subsetter.BuildDisk();
                            bool keepBaseFontName = subsetter.ShowGroup;
                            PdfBlockStream cidSet = subsetter.ToggleAction;

                            string baseFontName = font.SelectSolution("/BaseFont", ""); // [FontName]

                            // Unless the subsetter asks to keep it, a name containing a plus loses
                            // its prefix: Substring(8) drops the leading slash, six tag characters
                            // and the plus, and the slash is put back, so /ABCDEF+Arial becomes
                            // /Arial.
                            if (!keepBaseFontName)
                            {
                                if (baseFontName.IndexOf("+") != -1)
                                {
                                    baseFontName = "/" + baseFontName.Substring(8);
                                    font[PdfNames.BaseFont] = new PdfCosName(baseFontName);
                                }
                            }

                            // A simple font holds its descriptor directly; for a Type0 font the
                            // descriptor is taken from the first entry of /DescendantFonts.
                            PdfCosDictionary fontDescriptor = font[PdfNames.FontDescriptor] as PdfCosDictionary;

                            if (fontDescriptor == null)
                            {
                                //Type0 font
                                PdfCosArray descendantFonts = font[PdfNames.DescendantFonts] as PdfCosArray;

                                if (descendantFonts != null)
                                {
                                    PdfCosDictionary descendantFont = descendantFonts[0] as PdfCosDictionary;

                                    if (descendantFont != null)
                                    {
                                        fontDescriptor = descendantFont[PdfNames.FontDescriptor] as PdfCosDictionary;
                                    }
                                }
                            }

                            if (fontDescriptor != null)
                            {
                                // The descriptor's /FontName gets the same name as /BaseFont,
                                // whether or not the tag was stripped above.
                                fontDescriptor[PdfNames.FontName] = new PdfCosName(baseFontName);
                                // The font program goes into /FontFile2 through
                                // MemoryLoader.ProcessControl and is marked FlateDecode, while
                                // /Length1 records the length of fontData as handed to that call.
                                PdfCosStream fontFile = new PdfCosStream();
                                fontFile.InternalStream = MemoryLoader.ProcessControl(fontData);
                                fontFile[PdfNames.Filter] = PdfNames.FlateDecode;
                                fontFile[PdfNames.Length1] = new PdfCosNumber(fontData.Length);
                                fontDescriptor[PdfNames.FontFile2] = fontFile;

                                // A /CIDSet stream is written only when the subsetter supplies
                                // one.
                                if (cidSet != null)
                                {
                                    PdfCosStream cidSetStream = new PdfCosStream();
                                    cidSetStream.InternalStream = MemoryLoader.ProcessControl(cidSet);
                                    cidSetStream[PdfNames.Filter] = PdfNames.FlateDecode;
                                    fontDescriptor[PdfNames.CIDSet] = cidSetStream;
                                }
                            }

                            // The subsetting entry is cleared last, after its data has been
                            // written into the font.
                            font[ConditionSerializer.queryToken] = null;
                        }
                    }
                }
            }

            // Form XObjects may carry their own resources with pending fonts, so each one is
            // processed recursively; other subtypes are skipped.
            PdfCosDictionary xObjects = resources[PdfNames.XObject] as PdfCosDictionary;

            if (xObjects != null)
            {
                string[] keys = xObjects.Keys;
                PdfCosName xObjectName = null;
                for (int i = 0; i < keys.Length; i++)
                {
                    xObjectName = PdfNames.GetMatchingName(keys[i]);

                    PdfCosDictionary xObject = xObjects[xObjectName] as PdfCosDictionary;

                    if (xObject != null)
                    {
                        if (xObject.SelectSolution("/Subtype", "") == "/Form")
                        {
                            PdfCosDictionary xObjectResources = xObject[PdfNames.Resources] as PdfCosDictionary;

                            if (xObjectResources != null)
                            {
                                EditClient(xObjectResources);
                            }
                        }
                    }
                }
            }

            // The marker is removed once the walk finishes, so a later call can process this
            // dictionary again.
            resources.HideServer("/SubsetInProgress");
            resources.HideActivator = false;
        }

        /// <summary>
        /// Builds a new resource dictionary from seven categories of both inputs, copying first
        /// before second so an entry in second replaces one in first with the same key. Other keys
        /// are not carried over, and /ProcSet is always set to the fixed list /Pdf, /Text, /ImageB,
        /// /ImageC. Either input may be null.
        /// </summary>
        internal static PdfCosDictionary RegisterFunction(PdfCosDictionary first, PdfCosDictionary second)
        {
            PdfCosDictionary merged = new PdfCosDictionary();

            RegisterFunction("/Font", merged, first);
            RegisterFunction("/XObject", merged, first);
            RegisterFunction("/ExtGState", merged, first);
            RegisterFunction("/Shading", merged, first);
            RegisterFunction("/Pattern", merged, first);
            RegisterFunction("/Properties", merged, first);
            RegisterFunction("/ColorSpace", merged, first);

            RegisterFunction("/Font", merged, second);
            RegisterFunction("/XObject", merged, second);
            RegisterFunction("/ExtGState", merged, second);
            RegisterFunction("/Shading", merged, second);
            RegisterFunction("/Pattern", merged, second);
            RegisterFunction("/Properties", merged, second);
            RegisterFunction("/ColorSpace", merged, second);

            PdfCosArray procSet = new PdfCosArray();

            procSet.Add(new PdfCosName("/Pdf"));
            procSet.Add(new PdfCosName("/Text"));
            procSet.Add(new PdfCosName("/ImageB"));
            procSet.Add(new PdfCosName("/ImageC"));

            merged["/ProcSet"] = procSet;

            return merged;
        }

        /// <summary>
        /// Merges one category of source into target, creating the target's category dictionary
        /// when it is absent; nothing happens when source is null or lacks the category.
        /// </summary>
        private static void RegisterFunction(string category, PdfCosDictionary target, PdfCosDictionary source)
        {
            if (source == null || source[category] == null) return;

            PdfCosName categoryName = PdfNames.GetMatchingName(category);

            PdfCosDictionary targetCategory = target[categoryName] as PdfCosDictionary;
            if (targetCategory == null)
            {
                targetCategory = new PdfCosDictionary();
                target[category] = targetCategory;
            }

            // If the source category is not a dictionary, the category created above stays empty.
            source = source[categoryName] as PdfCosDictionary;
            if (source != null)
            {
                foreach (string key in source.Keys)
                {
                    targetCategory[key] = source[key];
                }
            }
        }

        /// <summary>
        /// Resolves a key that may be inherited: it returns the node's own value, else the nearest
        /// value found up the /Parent chain, else null.
        /// </summary>
        internal static PdfCosObject RegisterBookmark(PdfCosDictionary node, PdfCosName key)
        {
            PdfCosDictionary parent = null;
            PdfCosObject value = node[key];

            if (value == null)
            {
                parent = node[PdfNames.Parent] as PdfCosDictionary;
                while (parent != null)
                {
                    value = parent[key];
                    if (value != null)
                    {
                        break;
                    }

                    PdfCosDictionary grandParent = parent[PdfNames.Parent] as PdfCosDictionary;
                    // A parent whose /Parent is itself ends the walk with null.
                    if (grandParent == parent)
                    {
                        value = null;
                        break;
                    }
                    parent = grandParent;
                }
            }

            return value;
        }
    }
}
