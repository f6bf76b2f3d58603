/*
 * Builds PDF Type 3 fonts whose glyphs are small content streams, either drawn by the caller or
 * converted one at a time from a TrueType/OpenType font. PdfType3Font keeps its font dictionary in
 * SelectConfig, including a 256-entry Differences encoding whose glyph names match the CharProcs
 * keys. PdfType3GlyphCollection writes each added glyph's stream into CharProcs under that same
 * name. CreateGlyphFromUnicodeCodePoint looks up a glyph, stores its advance in Widths, renders it
 * from colour layers, a bitmap, SVG or outline data into a PdfType3Glyph, and adds it to the
 * collection. EnableTextCopy builds the ToUnicode map from whatever glyphs exist when it is
 * called.
 */
using System;
using System.IO;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics;

public class PdfType3Font : PdfFont
{
    /// <summary>
    /// Integer table tags used as keys into ProcessXmlFile.TableTags to detect which colour-glyph
    /// tables the font carries.
    /// </summary>
    private const int ColrTableTag = 1129270354;
    private const int CpalTableTag = 1129333068;
    private const int CblcTableTag = 1128418371;
    private const int CbdtTableTag = 1128416340;
    private const int SvgTableTag = 1398163232;

    /// <summary>
    /// Set only by the TrueType constructor. CreateGlyphFromUnicodeCodePoint reads it unguarded, so
    /// that method needs a font built from a PdfTrueTypeFont.
    /// </summary>
    private PdfTrueTypeFont trueTypeFont;
    private PdfType3GlyphCollection glyphs;

    public PdfType3Font() : this("Unknown")
    {
    }

    public PdfType3Font(string name)
    {
        // A null, empty or whitespace-only name falls back to "Unknown".
        if (name == null || string.IsNullOrEmpty(name.Trim()))
        {
            name = "Unknown";
        }

        this.SelectConfig = new PdfCosDictionaryContainer();
        this.SelectConfig[PdfNames.Name] = new PdfCosName("/" + name);
        this.SelectConfig[PdfNames.Type] = PdfNames.Font;
        this.SelectConfig[PdfNames.Subtype] = PdfNames.Type3;
        this.SelectConfig[PdfNames.FirstChar] = new PdfCosNumber(0);
        this.SelectConfig[PdfNames.LastChar] = new PdfCosNumber(255);
        // One zero width per code 0..255, matching the default FirstChar 0 and LastChar 255, so
        // width index = code - FirstChar.
        this.SelectConfig[PdfNames.Widths] = new PdfCosArray(new double[256]);
        this.FontBBox = new PdfStandardRectangle(0, 0, 0, 0);
        // The identity matrix means glyph units equal text space units. The TrueType constructor
        // replaces it with a 0.001 scale.
        this.FontMatrix = new PdfMatrix(1, 0, 0, 1, 0, 0);
        this.SelectConfig[PdfNames.Encoding] = this.CreateEncoding();
        // CharProcs must exist before the glyph collection is created, because the collection
        // grabs this dictionary in its constructor.
        this.SelectConfig[PdfNames.CharProcs] = new PdfCosDictionaryContainer();

        this.glyphs = new PdfType3GlyphCollection(this);
    }

    public PdfType3Font(PdfTrueTypeFont font) : this("Unknown")
    {
        if (font == null)
        {
            throw new ArgumentNullException("font");
        }

        this.trueTypeFont = font;
        // The name object is copied from the TrueType font's dictionary, replacing the "Unknown"
        // name set by the chained constructor.
        this.SelectConfig[PdfNames.Name] = font.SelectConfig[PdfNames.Name];

        PdfCosDictionary fontDescriptor = font.SelectConfig[PdfNames.FontDescriptor] as PdfCosDictionary;
        // A composite font keeps its descriptor on the first descendant font, so that is searched
        // when the top-level dictionary has none. If neither has one, FontBBox stays the zero
        // rectangle set by the chained constructor.
        if (fontDescriptor == null)
        {
            PdfCosArray descendantFonts = font.SelectConfig[PdfNames.DescendantFonts] as PdfCosArray;
            if (descendantFonts != null)
            {
                PdfCosDictionary descendantFont = descendantFonts[0] as PdfCosDictionary;
                if (descendantFont != null)
                {
                    fontDescriptor = (descendantFont[PdfNames.FontDescriptor] as PdfCosDictionary);
                }
            }
        }

        if (fontDescriptor != null)
        {
            this.SelectConfig[PdfNames.FontBBox] = fontDescriptor[PdfNames.FontBBox];
        }

        // Glyph coordinates are in font units, 1000 per text space unit, so an advance of 600 maps
        // to 0.6.
        this.FontMatrix = new PdfMatrix(0.001, 0, 0,0.001, 0, 0);
    }

    internal PdfTrueTypeFont HideActivator
    {
        get
        {
            return this.trueTypeFont;
        }
    }

    public PdfType3GlyphCollection Glyphs
    {
        get
        {
            return this.glyphs;
        }
    }

    public byte FirstChar
    {
        get
        {
            // The stored number is truncated to a byte, so a value above 255 wraps.
            return (byte)this.SelectConfig.InsertDrive(PdfNames.FirstChar, 0);
        }
        set
        {
            this.SelectConfig[PdfNames.FirstChar] = new PdfCosNumber(value);
        }
    }

    public byte LastChar
    {
        get
        {
            return (byte)this.SelectConfig.InsertDrive(PdfNames.LastChar, 255);
        }
        set
        {
            this.SelectConfig[PdfNames.LastChar] = new PdfCosNumber(value);
        }
    }

    public double[] Widths
    {
        get
        {
            double[] widths = null;
            PdfCosArray pdfCosArray = this.SelectConfig[PdfNames.Widths] as PdfCosArray;
            if (pdfCosArray != null)
            {
                widths = pdfCosArray.ReplaceContext();
            }
            return widths;
        }
        set
        {
            if (value == null)
            {
                throw new ArgumentNullException("Widths");
            }
            this.SelectConfig[PdfNames.Widths] = new PdfCosArray(value);
        }
    }

    public PdfStandardRectangle FontBBox
    {
        get
        {
            PdfStandardRectangle result = null;
            PdfCosArray pdfCosArray = this.SelectConfig[PdfNames.FontBBox] as PdfCosArray;
            if (pdfCosArray != null)
            {
                if (pdfCosArray.Length >= 4)
                {
                    result = new PdfStandardRectangle(pdfCosArray);
                }
            }
            return result;
        }
        set
        {
            if (value == null)
            {
                throw new ArgumentNullException("FontBBox");
            }
            // The rectangle's array is stored directly, not a copy of its values.
            this.SelectConfig[PdfNames.FontBBox] = value.Array;
        }
    }

    public PdfMatrix FontMatrix
    {
        get
        {
            PdfMatrix result = null;
            PdfCosArray pdfCosArray = this.SelectConfig[PdfNames.FontMatrix] as PdfCosArray;
            if (pdfCosArray != null)
            {
                if (pdfCosArray.Length >= 6)
                {
                    // An array with fewer than six numbers makes the getter return null, and the
                    // same applies to FontBBox with fewer than four.
                    result = new PdfMatrix(pdfCosArray.ReplaceContext());
                }
            }
            return result;
        }
        set
        {
            if (value == null)
            {
                throw new ArgumentNullException("FontMatrix");
            }
            this.SelectConfig[PdfNames.FontMatrix] = new PdfCosArray(new double[]
            {
                value.M11,
                value.M12,
                value.M21,
                value.M22,
                value.TX,
                value.TY
            });
        }
    }

    /// <summary>
    /// Differences starts at code 0 and gives every code a name of two lowercase hex digits, for
    /// example 65 becomes /41 and 255 becomes /ff. These are the same names the glyph collection
    /// uses as CharProcs keys.
    /// </summary>
    private PdfCosDictionaryContainer CreateEncoding()
    {
        PdfCosDictionaryContainer pdfCosDictionaryContainer = new PdfCosDictionaryContainer();
        pdfCosDictionaryContainer[PdfNames.Type] = PdfNames.Encoding;
        PdfCosArray pdfCosArray = new PdfCosArray();
        pdfCosArray.Add(new PdfCosNumber(0));
        for (int i = 0; i < 256; i++)
        {
            string value = i.ToString("x02");
            pdfCosArray.Add(new PdfCosName("/" + value));
        }
        pdfCosDictionaryContainer[PdfNames.Differences] = pdfCosArray;
        return pdfCosDictionaryContainer;
    }

    /// <summary>
    /// Maps each glyph's code byte to its code point. If two glyphs share a code, the later one in
    /// the collection wins.
    /// </summary>
    internal PdfCosStream SortPath()
    {
        var dictionary = new System.Collections.Generic.Dictionary<int, int[]>();
        for (int i = 0; i < this.glyphs.Count; i++)
        {
            dictionary[this.glyphs[i].ExitClient] = new[] { this.glyphs[i].HideServer };
        }
        return PdfFont.DeployReference(dictionary);
    }

    internal override bool SplitSelection
    {
        get
        {
            return true;
        }
    }

    internal override double TestStream
    {
        get
        {
            return this.Size;
        }
    }

    internal override double DeployMenuItem
    {
        get
        {
            return this.Size;
        }
    }
    internal override byte[] SelectAssembly(string text, bool option)
    {
        // The text from SortPciture is wrapped in parentheses, PDF literal-string delimiters,
        // before being encoded with WinAnsiEncoding.DeployMenuItem.
        text = "(" + SortPciture(text) + ")";
        return WinAnsiEncoding.DeployMenuItem.SortConnection(text);
    }

    public override double GetCharWidth(char charCode)
    {
        double result = 0.0;
        int index = (byte)charCode - (int)this.FirstChar;
        if (index >= 0 && (byte)charCode <= (int)this.LastChar)
        {
            double[] widths = this.Widths;
            if (index < widths.Length)
            {
                result = widths[index];
            }
        }
        // Width is converted to thousandths of text space through the matrix's X scale. For
        // example, a width of 600 with the 0.001 matrix gives 600 * 0.001 * 1000 = 600.
        PdfPoint scaleFactor = this.FontMatrix.GetScaleFactor();
        return result * scaleFactor.X * 1000.0;
    }

    public void EnableTextCopy()
    {
        // The map is a snapshot of the current glyphs, so glyphs added after this call are not
        // covered until it is called again.
        PdfCosStream pdfCosStream = this.SortPath();
        this.SelectConfig[PdfNames.ToUnicode] = pdfCosStream;
    }

    public void CreateGlyphFromUnicodeCodePoint(byte characterCode, int codePoint)
    {
        this.CreateGlyphFromUnicodeCodePoint(characterCode, codePoint, true);
    }

    public void CreateGlyphFromUnicodeCodePoint(byte characterCode, int codePoint, bool coloredGlyph)
    {
        int glyphIndex = this.trueTypeFont.ProcessXmlFile.GetGlyphIndex(codePoint, this.trueTypeFont.fontHeader);
        // A code point the font cannot map (index -1) adds no glyph and changes no width.
        if (glyphIndex != -1)
        {
            double advanceWidth = (double)this.trueTypeFont.ListResource(glyphIndex);

            int index = (int)characterCode - (int)this.FirstChar;
            // The advance is stored in font units and is written only when the code falls inside
            // FirstChar..LastChar and inside the Widths array.
            if (index >= 0 && (int)characterCode <= (int)this.LastChar)
            {
                PdfCosArray pdfCosArray = this.SelectConfig[PdfNames.Widths] as PdfCosArray;
                if (index < pdfCosArray.Length)
                {
                    pdfCosArray[index] = new PdfCosNumber(advanceWidth);
                }
            }


            // The glyph's bounding box is the whole font's bounding box, not a per-glyph one.
            PdfType3Glyph t3Glyph = new PdfType3Glyph(characterCode, codePoint, new PdfSize(advanceWidth,0), this.trueTypeFont.Metrics.BoundingBox, coloredGlyph);
            bool done = false;

            // Sources are tried in a fixed order: COLR with CPAL, then CBLC with CBDT, then SVG.
            // Only the first table set that is present is tried, and if it draws nothing the plain
            // outline is used.
            if (coloredGlyph)
            {
                if (this.trueTypeFont.ProcessXmlFile.TableTags.ContainsKey(ColrTableTag) && this.trueTypeFont.ProcessXmlFile.TableTags.ContainsKey(CpalTableTag))
                {
                    // color font (requires COLR and CPAL in font).
                    var palette = this.trueTypeFont.ProcessXmlFile.TableTags[CpalTableTag] as OtfCpalTable;
                    var colorLayers = this.trueTypeFont.ProcessXmlFile.TableTags[ColrTableTag] as OtfColrTable;
                    OtfColrBaseGlyphRecord layers;
                    if (colorLayers.BaseGlyphRecords.TryGetValue((ushort)glyphIndex, out layers))
                    {
                        // Flips the y axis so outline coordinates from GetGlyphGeometry come out
                        // upright in PDF space.
                        t3Glyph.Graphics.ScaleTransform(1, -1); // fit, flip from screen to pdf typing

                        // The base glyph's layers are a consecutive run of LayerCount records
                        // starting at FirstLayerIndex, painted in that order so later layers cover
                        // earlier ones.
                        for (int layerIndex = 0; layerIndex < layers.LayerCount; layerIndex++)
                        {
                            OtfColrLayerRecord layer = colorLayers.LayerRecords[layerIndex + layers.FirstLayerIndex];

                            var glyphPath = this.trueTypeFont.ProcessXmlFile.GetGlyphGeometry(layer.GlyphId);
                            if (glyphPath != null)
                            {
                                // An out-of-range palette index falls back to 255, which decodes
                                // below to opaque black (alpha 0xFF, other bytes 0).
                                uint layerColor = layer.PaletteIndex < palette.ColorRecords.Length ? (uint)palette.ColorRecords[layer.PaletteIndex] : 255;
                                // The low byte is alpha. The three bytes above it, from bits 8, 16
                                // and 24, become the RGB arguments in that order.
                                var layerAlpha = layerColor & 0xFF;
                                if (layerAlpha != 0xFF)
                                {
                                    // The save/restore pair keeps a partial fill alpha from
                                    // applying to the layers drawn after this one.
                                    t3Glyph.Graphics.SaveGraphicsState();
                                    var extendedState = new PdfExtendedGraphicState();
                                    extendedState.FillAlpha = (double)layerAlpha / 255.0;
                                    t3Glyph.Graphics.SetExtendedGraphicState(extendedState);
                                }
                                t3Glyph.Graphics.DrawPath(new PdfBrush(new PdfRgbColor((byte)(layerColor >> 8), (byte)(layerColor >> 16), (byte)(layerColor >> 24))), glyphPath);
                                if (layerAlpha != 0xFF)
                                {
                                    t3Glyph.Graphics.RestoreGraphicsState();
                                }
                                done = true;
                            }
                        }
                    }
                }
                else if (this.trueTypeFont.ProcessXmlFile.TableTags.ContainsKey(CblcTableTag) && this.trueTypeFont.ProcessXmlFile.TableTags.ContainsKey(CbdtTableTag))
                {
                    var bitmapLocations = this.trueTypeFont.ProcessXmlFile.TableTags[CblcTableTag] as OtfCblcTable;
                    var bitmapData = this.trueTypeFont.ProcessXmlFile.TableTags[CbdtTableTag] as OtfCbdtTable;
                    uint key;
                    ushort subKey;
                    // CBLC locates the glyph's image, and key/subKey pass that location to CBDT to
                    // fetch the bytes.
                    bitmapLocations.FindGlyphImage((ushort)glyphIndex, out key, out subKey);

                    OtfSmallGlyphMetrics bmp1;
                    OtfBigGlyphMetrics bmp2;
                    var data = bitmapData.GetGlyphImage(key, subKey, out bmp1, out bmp2);

                    if (data != null)
                    {
                        double px = 0, py = 0, pw = 0, ph = 0, vx = 0;
                        // One of the two metrics outputs supplies the numbers. If neither is set,
                        // all stay 0 and the square fallback below is used.
                        if (bmp1 != null)
                        {
                            px = bmp1.Advance;
                            py = bmp1.Width;
                            pw = bmp1.Height;
                            ph = bmp1.BearingX;
                            vx = bmp1.BearingY;
                        }
                        else if (bmp2 != null)
                        {
                            px = bmp2.HoriAdvance;
                            py = bmp2.Width;
                            pw = bmp2.Height;
                            ph = bmp2.HoriBearingX;
                            vx = bmp2.HoriBearingY;
                        }

                        var image = new PdfPngImage(new MemoryStream(data));

                        // The font-level Resources dictionary is created once and shared by every
                        // bitmap glyph, so the image can be referenced from each glyph stream.
                        var resources = this.SelectConfig[PdfNames.Resources] as PdfCosDictionary;
                        if (resources == null)
                        {
                            resources = new PdfCosDictionary();
                            this.SelectConfig[PdfNames.Resources] = resources;
                        }
                        t3Glyph.ContentStreamContainer[PdfNames.Resources] = resources;

                        if (py == 0)
                        {
                            // With py 0, the image is drawn as an advanceWidth square placed just
                            // below the baseline.
                            t3Glyph.Graphics.DrawImage(image, 0, -advanceWidth, advanceWidth, advanceWidth);
                        }
                        else
                        {
                            // Scales the bitmap so its px units span advanceWidth. For example,
                            // advanceWidth 1000, px 136, py 136, pw 128, ph 0, vx 101 gives
                            // offsetX 0, sizeX 1000, sizeY ≈ 941.2 and offsetY ≈ 742.6.
                            var paintOffsetX = advanceWidth * ph / px;
                            var renderSizeX = advanceWidth * py / px;
                            var renderSizeY = renderSizeX * pw / py;
                            var paintOffsetY =  renderSizeY * vx / pw; 
                            t3Glyph.Graphics.DrawImage(image, paintOffsetX, -paintOffsetY, renderSizeX, renderSizeY);
                        }
                        done = true;
                    }
                }
                else if (this.trueTypeFont.ProcessXmlFile.TableTags.ContainsKey(SvgTableTag))
                {
                    // svg
                    var svg = this.trueTypeFont.ProcessXmlFile.TableTags[SvgTableTag] as OtfSvgTable;
                    var data = svg.GetSvgDocument((ushort)glyphIndex);
                    if (data != null)
                    {
                        t3Glyph.Graphics.ScaleTransform(1, -1); // fit, flip from screen to pdf typing
                        var drawing = new Mivoza.Pdf.Graphics.Svg.PdfSvgDrawing(new MemoryStream(data));
                        // The SVG is rendered into its own drawing, then that drawing's content
                        // bytes are appended to the glyph's stream after the d0/d1 header. The
                        // source stream is rewound first so the copy starts at its beginning.
                        drawing.RenderSvgDrawing(glyphIndex);
                        drawing.Graphics.SearchPlugin.InternalStream.Position = 0;
                        drawing.Graphics.SearchPlugin.InternalStream.WriteTo(t3Glyph.Graphics.SearchPlugin.InternalStream);
                        done = true;
                    }

                }
            }

            // Reached when coloredGlyph is false, when no colour tables exist, or when the chosen
            // colour source produced nothing. A glyph with no outline, such as a space, keeps an
            // empty body but is still added.
            if (!done)
            {
                // glyf
                var glyphPath = this.trueTypeFont.ProcessXmlFile.GetGlyphGeometry(glyphIndex);
                if (glyphPath != null)
                {
                    t3Glyph.Graphics.ScaleTransform(1, -1); // fit, flip from screen to pdf coordinate system
                    t3Glyph.Graphics.DrawPath(new PdfBrush(), glyphPath);
                }
            }


            // Drawing must be finished before this call. The glyph is added afterwards, which
            // registers its stream in CharProcs.
            t3Glyph.Graphics.CompressAndClose();
            this.glyphs.Add(t3Glyph);

        }
    }
}

public class PdfType3Glyph : PdfContentStreamContainer
{
    private byte code;
    private int unicodeCodePoint;
    private PdfGraphics graphics;
    private PdfSize size;

    public PdfType3Glyph(byte code) : this(code, (PdfSize)null)
    {
    }

    public PdfType3Glyph(byte code, PdfSize size) : this(code, size, null)
    {
    }

    public PdfType3Glyph(byte code, PdfSize size, PdfStandardRectangle bbox) : this(code, size, bbox, false)
    {
    }

    /// <summary>
    /// Public constructors reuse the code byte as the code point, so code 0x41 maps to code point
    /// 65 in the ToUnicode map.
    /// </summary>
    public PdfType3Glyph(byte code, PdfSize size, PdfStandardRectangle bbox, bool coloredGlyph) : this((byte)code, (int)code, size, bbox, coloredGlyph)
    {
    }

    internal PdfType3Glyph(byte code, int unicodeCodePoint, PdfSize size, PdfStandardRectangle bbox, bool coloredGlyph) : base(new PdfCosStream())
    {
        this.code = code;
        this.unicodeCodePoint = unicodeCodePoint;
        if (size == null)
        {
            size = new PdfSize(0, 0);
        }
        this.size = size;
        if (bbox == null)
        {
            bbox = new PdfStandardRectangle();
        }
        this.graphics = new PdfGraphics(this);
        // The graphics object writes straight into this glyph's own content stream, so everything
        // drawn lands after the header written below.
        this.graphics.SearchPlugin = (this.contentStreamContainer as PdfCosStream);
        this.graphics.SearchPlugin.InternalStream = new PdfBlockStream();

        // A coloured glyph begins with "width 0 d0", meaning it sets its own colours. Otherwise it
        // writes "width 0 llx lly urx ury d1", meaning a shape-only glyph painted in the current
        // text colour.
        if (coloredGlyph)
        {
            PdfTokenWriter.WriteNumbers(this.graphics.SearchPlugin.InternalStream, new double[]
            {
                size.Width
            });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, " 0 d0\n");
        }
        else
        {
            PdfTokenWriter.WriteNumbers(this.graphics.SearchPlugin.InternalStream, new double[]
            {
                size.Width,
                0.0,
                bbox.LLX,
                bbox.LLY,
                bbox.URX,
                bbox.URY
            });
            PdfTokenWriter.ConnectPage(this.graphics.SearchPlugin.InternalStream, " d1\n");
        }

        // Runs WritePageRotationTransform with rotation 0 over a box of the glyph's width and
        // height before any caller drawing.
        PdfOperatorWriter.WritePageRotationTransform(this.graphics.SearchPlugin.InternalStream, 0.0, 0.0, size.Width, size.Height, 0);
    }

    internal byte ExitClient
    {
        get
        {
            return this.code;
        }
    }

    internal int HideServer
    {
        get
        {
            return this.unicodeCodePoint;
        }
    }

    public PdfGraphics Graphics
    {
        get
        {
            return this.graphics;
        }
    }

    public PdfSize Size
    {
        get
        {
            return this.size;
        }
    }
}

public class PdfType3GlyphCollection : System.Collections.ObjectModel.Collection<PdfType3Glyph>
{
    private PdfType3Font font;
    private PdfCosDictionary charProcs;

    internal PdfType3GlyphCollection(PdfType3Font font)
    {
        this.font = font;
        // Holds the CharProcs dictionary created by the font constructor, so every change to the
        // list is mirrored there.
        this.charProcs = (font.SelectConfig[PdfNames.CharProcs] as PdfCosDictionary);
    }

    protected override void InsertItem(int index, PdfType3Glyph newItem)
    {
        base.InsertItem(index, newItem);

        // Keys use the same two-digit hex name as the font's Differences array, for example code
        // 10 becomes /0a, which ties each code to its stream. Glyphs sharing a code share one key,
        // and the last one added wins.
        string text = string.Format("/{0:x02}", newItem.ExitClient);
        this.charProcs[text] = newItem.ContentStreamContainer;
    }

    protected override void SetItem(int index, PdfType3Glyph newItem)
    {
        base.SetItem(index, newItem);

        string text = string.Format("/{0:x02}", newItem.ExitClient);
        this.charProcs[text] = newItem.ContentStreamContainer;
    }

    protected override void RemoveItem(int index)
    {
        // The glyph is read before removal because its code is needed to build the key. Removing
        // one of several glyphs with the same code still deletes that shared key.
        PdfType3Glyph pdfType3Glyph = base[index];
        base.RemoveItem(index);

        string key = string.Format("/{0:x02}", pdfType3Glyph.ExitClient);
        this.charProcs.HideServer(key);
    }

    protected override void ClearItems()
    {
        base.ClearItems();

        // Clears charProcs.DeleteDisk at the same time as the list, so the glyph entries are
        // cleared along with the glyphs.
        this.charProcs.DeleteDisk.Clear();
    }
}
