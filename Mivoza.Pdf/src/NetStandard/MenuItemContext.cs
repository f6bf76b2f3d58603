/*
 * Converts points and rectangles between PDF page coordinates and a view space whose origin and
 * axes follow the page rotation, and handles resource-dictionary chores. The page bounds come from
 * the crop box, or from the media box when there is no crop box. FindDialog maps page coordinates
 * to view coordinates, and ConnectPage undoes each of its rotation cases; the rectangle helpers
 * build on both. RebuildPath walks a resource tree, writes subset font data stored on font
 * dictionaries into their descriptors, and recurses into form XObjects. DisconnectBuilder merges
 * two resource dictionaries. CopyBuilder resolves keys inherited through the /Parent chain.
 */
using System;
using System.Linq;
using System.Text;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
    internal class MenuItemContext
    {
        internal static PdfPoint FindDialog(PdfPoint point, PdfPage page)
        {
            // The crop box is used when it is set; otherwise the media box supplies the bounds.
            PdfStandardRectangle pageBox = page.CropBox;
            if (pageBox == null)
            {
                pageBox = page.MediaBox;
            }
            double llx = pageBox.LLX;
            double lly = pageBox.LLY;
            double urx = pageBox.URX;
            double ury = pageBox.URY;
            int rotation = page.Rotation;
            // Works on a fresh point so the caller's point is left untouched; the overload below
            // rewrites its argument in place.
            PdfPoint result = new PdfPoint(point.categoryInstance, point.fontEnabled);
            MenuItemContext.FindDialog(result, llx, lly, urx, ury, rotation);
            return result;
        }

        /// <summary>
        /// Rewrites the point in place. With rotation 0 and box 0,0,612,792, the page point
        /// (100,700) becomes (100,92). A rotation that is not one of the listed cases leaves both
        /// coordinates at zero.
        /// </summary>
        internal static void FindDialog(PdfPoint point, double llx, double lly, double urx, double ury, int rotation)
        {
            double x = 0.0;
            double y = 0.0;
            switch (rotation)
            {
                case 0:
                    x = point.categoryInstance - llx;
                    y = ury - point.fontEnabled;
                    break;
                // For 90 the axes swap: view x grows with page y above lly, and view y grows with
                // page x right of llx.
                case 90:
                case -270:
                    x = point.fontEnabled - lly;
                    y = point.categoryInstance - llx;
                    break;
                case 180:
                case -180:
                    x = urx - point.categoryInstance;
                    y = point.fontEnabled - lly;
                    break;
                case 270:
                case -90:
                    x = ury - point.fontEnabled;
                    y = urx - point.categoryInstance;
                    break;
            }
            point.categoryInstance = x;
            point.fontEnabled = y;
        }

        internal static PdfPoint ConnectPage(PdfPoint point, PdfPage page)
        {
            PdfStandardRectangle pageBox = page.CropBox;
            if (pageBox == null)
            {
                pageBox = page.MediaBox;
            }
            double llx = pageBox.LLX;
            double lly = pageBox.LLY;
            double urx = pageBox.URX;
            double ury = pageBox.URY;
            int rotation = page.Rotation;
            return MenuItemContext.ConnectPage(point, llx, lly, urx, ury, rotation);
        }

        /// <summary>
        /// Inverse of FindDialog. Feeding (100,92) back with rotation 0 and the same box gives
        /// 0+100 and 792-92, which is (100,700). Rotation values outside the listed cases return
        /// (0,0).
        /// </summary>
        internal static PdfPoint ConnectPage(PdfPoint point, double llx, double lly, double urx, double ury, int rotation)
        {
            double x = 0.0;
            double y = 0.0;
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

        /// <summary>
        /// Rotation can swap or flip the corners, so left and top take the smaller coordinates and
        /// the size comes from absolute differences. Example: with rotation 0 and box 0,0,612,792,
        /// the corners (100,100) and (200,150) map to (100,692) and (200,642), giving left 100, top
        /// 642, width 100 and height 50.
        /// </summary>
        internal static PdfVisualRectangle CloseAspect(PdfStandardRectangle rectangle, PdfPage page)
        {
            PdfPoint lowerLeft = MenuItemContext.FindDialog(rectangle.LL, page);
            PdfPoint upperRight = MenuItemContext.FindDialog(rectangle.UR, page);
            double left = Math.Min(lowerLeft.X, upperRight.X);
            double top = Math.Min(lowerLeft.Y, upperRight.Y);
            double width = Math.Abs(upperRight.X - lowerLeft.X);
            double height = Math.Abs(upperRight.Y - lowerLeft.Y);
            return new PdfVisualRectangle(left, top, width, height);
        }

        internal static PdfStandardRectangle ProcessView(PdfVisualRectangle rectangle, PdfPage page)
        {
            // The top-left and bottom-right view corners are converted and passed as computed,
            // with no min/max reordering as CloseAspect does.
            PdfPoint topLeft = MenuItemContext.ConnectPage(new PdfPoint(rectangle.Left, rectangle.Top), page);
            PdfPoint bottomRight = MenuItemContext.ConnectPage(new PdfPoint(rectangle.Left + rectangle.Width, rectangle.Top + rectangle.Height), page);
            return new PdfStandardRectangle(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y);
        }

        internal static void RebuildPath(PdfCosDictionary resources)
        {
            // The /SubsetInProgress marker stops re-entry when a form XObject shares or loops back
            // to a resource dictionary that is already being processed. The marker is removed at
            // the end.
            if (resources["/SubsetInProgress"] != null)
            {
                return;
            }
            resources["/SubsetInProgress"] = new PdfCosBoolean(true);
            PdfCosDictionary fonts = resources[PdfNames.Font] as PdfCosDictionary;
            if (fonts != null)
            {
                foreach (string name in fonts.Keys)
                {
                    PdfCosName matchingName = PdfNames.GetMatchingName(name);
                    PdfCosDictionary font = fonts[matchingName] as PdfCosDictionary;
                    if (font != null)
                    {
                        // Only fonts that carry user data under ToolboxSet.userDataCollection are
                        // processed; all other fonts are skipped.
                        DriveEventArgs fontData = font[ToolboxSet.userDataCollection] as DriveEventArgs;
                        if (fontData != null)
                        {
                            DriveSerializer fontSubset = fontData.AllocateNode as DriveSerializer;
                            // Fonts with /Identity-H encoding get a /ToUnicode entry from the
                            // subset object.
                            if (font.SelectSolution("/Encoding", "") == "/Identity-H")
                            {
                                font["/ToUnicode"] = fontSubset.CloseBitmap();
                            }
                            PdfBlockStream fontStream = fontSubset.BatchBuildFile();
                            bool keepFontName = fontSubset.DetachNetwork;
                            PdfBlockStream cidSetStream = fontSubset.ChangeBookmark;
                            string fontName = font.SelectSolution("/BaseFont", "");
                            // When DetachNetwork is false and the name contains a plus sign,
                            // Substring(8) drops the slash, six tag characters and the plus, so
                            // /ABCDEF+Arial becomes /Arial.
                            if (!keepFontName)
                            {
                                if (fontName.IndexOf("+") != -1)
                                {
                                    fontName = "/" + fontName.Substring(8);
                                    font[PdfNames.BaseFont] = new PdfCosName(fontName);
                                }
                            }
                            PdfCosDictionary fontDescriptor = font[PdfNames.FontDescriptor] as PdfCosDictionary;
                            // Composite fonts keep the descriptor on their first descendant font;
                            // the font variable keeps pointing to the top-level font.
                            if (fontDescriptor == null)
                            {
                                PdfCosArray descendantFonts = font[PdfNames.DescendantFonts] as PdfCosArray;
                                if (descendantFonts != null)
                                {
                                    PdfCosDictionary descendantFont = descendantFonts[0] as PdfCosDictionary;
                                    if (descendantFont != null)
                                    {
                                        fontDescriptor = (descendantFont[PdfNames.FontDescriptor] as PdfCosDictionary);
                                    }
                                }
                            }
                            // A font with no descriptor, either on itself or on its first
                            // descendant, still has its user data cleared below but gets no font
                            // file.
                            if (fontDescriptor != null)
                            {
                                // FontName receives the same name that /BaseFont now holds,
                                // whether or not it was stripped.
                                fontDescriptor[PdfNames.FontName] = new PdfCosName(fontName);
                                PdfCosStream fontFile = new PdfCosStream();
                                fontFile.InternalStream = ConditionAttribute.CloneServer(fontStream);
                                // The stream is declared Flate-encoded, and Length1 records the
                                // length of the stream that BatchBuildFile returned.
                                fontFile[PdfNames.Filter] = PdfNames.FlateDecode;
                                fontFile[PdfNames.Length1] = new PdfCosNumber(fontStream.Length);
                                fontDescriptor[PdfNames.FontFile2] = fontFile;
                                // A CIDSet stream is written only when the subset object supplies
                                // one.
                                if (cidSetStream != null)
                                {
                                    PdfCosStream cidSet = new PdfCosStream();
                                    cidSet.InternalStream = ConditionAttribute.CloneServer(cidSetStream);
                                    cidSet[PdfNames.Filter] = PdfNames.FlateDecode;
                                    fontDescriptor[PdfNames.CIDSet] = cidSet;
                                }
                            }
                            // Clearing the user data means a later call finds nothing left to do
                            // for this font.
                            font[ToolboxSet.userDataCollection] = null;
                        }
                    }
                }
            }
            PdfCosDictionary xObjects = resources[PdfNames.XObject] as PdfCosDictionary;
            if (xObjects != null)
            {
                PdfCosName xObjectName = null;
                string[] keys = xObjects.Keys;
                for (int i = 0; i < keys.Length; i++)
                {
                    xObjectName = PdfNames.GetMatchingName(keys[i]);
                    PdfCosDictionary xObject = xObjects[xObjectName] as PdfCosDictionary;
                    if (xObject != null)
                    {
                        // Only form XObjects carry their own resources that need this pass; images
                        // and other subtypes are passed over.
                        if (xObject.SelectSolution("/Subtype", "") == "/Form")
                        {
                            PdfCosDictionary formResources = xObject[PdfNames.Resources] as PdfCosDictionary;
                            if (formResources != null)
                            {
                                MenuItemContext.RebuildPath(formResources);
                            }
                        }
                    }
                }
            }
            resources.HideServer("/SubsetInProgress");
            resources.HideActivator = false;
        }

        /// <summary>
        /// Builds a new resource dictionary category by category. The second dictionary is merged
        /// after the first, so a name present in both ends up with the second dictionary's value.
        /// Either argument may be null. /ProcSet is not merged; it is always set to a fixed
        /// four-name list.
        /// </summary>
        internal static PdfCosDictionary DisconnectBuilder(PdfCosDictionary firstResources, PdfCosDictionary secondResources)
        {
            PdfCosDictionary merged = new PdfCosDictionary();
            MenuItemContext.DisconnectBuilder("/Font", merged, firstResources);
            MenuItemContext.DisconnectBuilder("/XObject", merged, firstResources);
            MenuItemContext.DisconnectBuilder("/ExtGState", merged, firstResources);
            MenuItemContext.DisconnectBuilder("/Shading", merged, firstResources);
            MenuItemContext.DisconnectBuilder("/Pattern", merged, firstResources);
            MenuItemContext.DisconnectBuilder("/Properties", merged, firstResources);
            MenuItemContext.DisconnectBuilder("/ColorSpace", merged, firstResources);
            MenuItemContext.DisconnectBuilder("/Font", merged, secondResources);
            MenuItemContext.DisconnectBuilder("/XObject", merged, secondResources);
            MenuItemContext.DisconnectBuilder("/ExtGState", merged, secondResources);
            MenuItemContext.DisconnectBuilder("/Shading", merged, secondResources);
            MenuItemContext.DisconnectBuilder("/Pattern", merged, secondResources);
            MenuItemContext.DisconnectBuilder("/Properties", merged, secondResources);
            MenuItemContext.DisconnectBuilder("/ColorSpace", merged, secondResources);
            PdfCosArray procSet = new PdfCosArray();
            procSet.Add(new PdfCosName("/Pdf"));
            procSet.Add(new PdfCosName("/Text"));
            procSet.Add(new PdfCosName("/ImageB"));
            procSet.Add(new PdfCosName("/ImageC"));
            merged["/ProcSet"] = procSet;
            return merged;
        }

        /// <summary>
        /// Copies every entry of one resource category from source into target, creating target's
        /// category dictionary on first use. A source without the key adds nothing. A source whose
        /// value under the key is not a dictionary still leaves an empty category in target.
        /// </summary>
        private static void DisconnectBuilder(string key, PdfCosDictionary target, PdfCosDictionary source)
        {
            if (source == null || source[key] == null)
            {
                return;
            }
            PdfCosName matchingName = PdfNames.GetMatchingName(key);
            PdfCosDictionary targetEntries = target[matchingName] as PdfCosDictionary;
            if (targetEntries == null)
            {
                targetEntries = new PdfCosDictionary();
                target[key] = targetEntries;
            }
            source = (source[matchingName] as PdfCosDictionary);
            if (source == null)
            {
                return;
            }
            foreach (string name in source.Keys)
            {
                targetEntries[name] = source[name];
            }
        }

        /// <summary>
        /// Looks up a key and climbs the /Parent links when the dictionary lacks it. Returns the
        /// first value found. Returns null when no ancestor has the key, or when a dictionary names
        /// itself as its own parent.
        /// </summary>
        internal static PdfCosObject CopyBuilder(PdfCosDictionary dictionary, PdfCosName key)
        {
            PdfCosDictionary parent = null;
            PdfCosObject value = dictionary[key];
            if (value == null)
            {
                parent = (dictionary[PdfNames.Parent] as PdfCosDictionary);
                while (parent != null)
                {
                    value = parent[key];
                    if (value != null)
                    {
                        break;
                    }
                    PdfCosDictionary nextParent = parent[PdfNames.Parent] as PdfCosDictionary;
                    if (nextParent == parent)
                    {
                        value = null;
                        break;
                    }
                    parent = nextParent;
                }
            }
            return value;
        }
    }
}
