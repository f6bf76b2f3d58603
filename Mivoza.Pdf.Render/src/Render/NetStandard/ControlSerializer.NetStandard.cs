/*
 * Builds PcitureSerializer font objects from PDF font dictionaries: simple fonts through LoadMenu,
 * Type 0 composite fonts through ChangeTemplate and Type 3 fonts through OpenTreeNode. Each path
 * fills the object in a fixed order. First a font program is placed in ExtractDirectory, from an
 * embedded stream, the substitution table, or a name lookup through FunctionToken.SearchServer.
 * Then SetupEncoding maps the 256 single-byte codes to glyph ids, and then SetupWidths or the CID
 * W array builds the width table. The encoding and width steps read ExtractDirectory.DetachBitmap,
 * so they can only run after loading has set it. A PdfFontSubstitution passed in is shared across
 * calls and caches substituted fonts by key in ViewLine.
 */
using System;
using System.IO;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Fonts;
using Mivoza.Pdf.Graphics.Fonts.CMap;
using Mivoza.Pdf.Graphics.Fonts.TrueType;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Services;


namespace Mivoza.Pdf.Render.NetStandard
{
  /// <summary>
  /// Holds only static builders; an instance carries no state.
  /// </summary>
  internal class ControlSerializer
  {
    public ControlSerializer() { }

    /// <summary>
    /// Loads a simple, non-composite font and returns null when no program object was found.
    /// SetupEncoding must run before SetupWidths, because the fallback branch of SetupWidths reads
    /// the ChangeSymbol glyph list that SetupEncoding writes.
    /// </summary>
    internal static PcitureSerializer LoadMenu(PdfCosDictionary fontDictionary, PdfFontSubstitution fontSubstitution)
    {
      // Get font name
      string baseFontName = fontDictionary.GetKeyValueAsString(PdfNames.BaseFont, "");

      // Font descriptor dictionary
      PcitureSerializer option = new PcitureSerializer();

      // A missing or non-dictionary FontDescriptor sends the font straight to the by-name standard
      // lookup, with no embedded stream or substitution tried.
      PdfCosDictionary _FontDescriptor = fontDictionary[PdfNames.FontDescriptor] as PdfCosDictionary;
      if (_FontDescriptor != null)
      {
        // The empty subtype and isCidFont false select the simple-font path; when an embedded
        // stream is found, its own Subtype entry replaces the empty subtype.
        LoadFontDescriptor(option, _FontDescriptor, null, baseFontName, "", false, fontSubstitution);
      }
      else
      {
        LoadStandardFont(option, baseFontName, false);
      }

      // make sure font data is available
      if (option.ExtractDirectory.DetachBitmap == null)
        return null;

      // choose encoding
      SetupEncoding(option, fontDictionary);

      // Device dependent width correction stuff
      SetupWidths(option, fontDictionary);

      return option;
    }

    /// <summary>
    /// Loads a Type 0 composite font. Only the first DescendantFonts entry is read, and only a
    /// CIDFontType0 or CIDFontType2 descendant is accepted; any other shape returns null. The
    /// parent's Encoding and ToUnicode entries are passed on to LoadCidFont.
    /// </summary>
    internal static PcitureSerializer ChangeTemplate(PdfCosDictionary fontDictionary, PdfFontSubstitution fontSubstitution)
    {
      // descendant fonts dictionary
      PdfCosArray _DescendantFonts = fontDictionary[PdfNames.DescendantFonts] as PdfCosArray;
      // Rejecting an empty array here keeps the index 0 below in range.
      if (_DescendantFonts == null || _DescendantFonts.Length == 0)
        return null;

      // descendant fonts dictionary
      PdfCosDictionary _DescendantFontsDictionary = _DescendantFonts[0] as PdfCosDictionary;
      if (_DescendantFontsDictionary == null)
        return null;

      // get font subtype
      string fontSubtype = _DescendantFontsDictionary.GetKeyValueAsString(PdfNames.Subtype, "");

      // check type 0 font sub type 
      if ((fontSubtype != "/CIDFontType0") && (fontSubtype != "/CIDFontType2"))
        return null;

      // Encoding is kept as a general object because it may be a CMap name or a CMap stream;
      // LoadCidFont tests which one it is.
      PdfCosObject _Encoding = fontDictionary[PdfNames.Encoding];
      PdfCosStream _ToUnicodeCMap = fontDictionary[PdfNames.ToUnicode] as PdfCosStream;

      // pdf font
      return LoadCidFont(_DescendantFontsDictionary, _Encoding, _ToUnicodeCMap, fontSubstitution);
    }

    /// <summary>
    /// Copies the descriptor metrics, then picks a program in priority order: an embedded FontFile,
    /// FontFile2 or FontFile3 stream; a substitution mapping for baseFontName; the "/Default"
    /// mapping; and last a standard or system lookup by name. Each found source returns at once, so
    /// no later source is tried.
    /// </summary>
    private static void LoadFontDescriptor(PcitureSerializer font, PdfCosDictionary fontDescriptor, string reserved, string baseFontName, string fontSubtype, bool isCidFont,
      PdfFontSubstitution fontSubstitution)
    {
      // looking for custom font source

      // reset base font name reference coming from parameters
      string _CustomFontName = baseFontName;

      // overwrite base font by an internally known base font name, if stored in the PDF
      if (_CustomFontName == "")
        _CustomFontName = fontDescriptor.GetKeyValueAsString(PdfNames.FontName, "");

      // Flags is truncated to int. SetupEncoding later tests bit value 4 of SearchServer, which is
      // the PDF Symbolic flag.
      font.SearchServer = (int)fontDescriptor.GetKeyValueAsNumber(PdfNames.Flags, 0);
      font.ExitDisk = fontDescriptor.GetKeyValueAsNumber(PdfNames.ItalicAngle, 0);
      font.ClearImage = fontDescriptor.GetKeyValueAsNumber(PdfNames.Ascent, 0);
      font.SortNetwork = fontDescriptor.GetKeyValueAsNumber(PdfNames.Descent, 0);
      font.ClearDatabase = fontDescriptor.GetKeyValueAsNumber(PdfNames.CapHeight, 0);
      font.JoinBitmap = fontDescriptor.GetKeyValueAsNumber(PdfNames.XHeight, 0);
      // Absent entries default to 0. DisposeWindow, the MissingWidth value, later seeds the
      // default width slot in SetupWidths.
      font.DisposeWindow = fontDescriptor.GetKeyValueAsNumber(PdfNames.MissingWidth, 0);

      // look for embeded fonts
      PdfCosStream _FontFile1 = fontDescriptor[PdfNames.FontFile] as PdfCosStream;
      PdfCosStream _FontFile2 = fontDescriptor[PdfNames.FontFile2] as PdfCosStream;
      PdfCosStream _FontFile3 = fontDescriptor[PdfNames.FontFile3] as PdfCosStream;
      // When several keys are present, FontFile wins over FontFile2, and FontFile2 wins over
      // FontFile3.
      PdfCosStream _FontFile = _FontFile1 != null ? _FontFile1 : _FontFile2 != null ? _FontFile2 : _FontFile3;
      if (_FontFile != null)
      {
        // _CustomFontName is passed so that an embedded program still gets the descriptor's
        // FontName when the font dictionary had no BaseFont.
        LoadEmbeddedFont(font, _CustomFontName, fontSubtype, _FontFile, isCidFont);
        return;
      }

      if (fontSubstitution != null)
      {
        // The key is baseFontName as passed in, not _CustomFontName, so a font named only by its
        // descriptor's FontName is looked up under the empty key.
        if (fontSubstitution.Mappings.ContainsKey(baseFontName))
        {
          // ViewLine caches the first font built from each key. A later font with the same key
          // shares that font's ExtractDirectory instead of loading the mapped stream again.
          if (fontSubstitution.ViewLine.ContainsKey(baseFontName))
          {
            // another font with same characteristics already used reuse it
            font.ExtractDirectory = (fontSubstitution.ViewLine[baseFontName]).ExtractDirectory;
            font.SaveStore = false;
          }
          else
          {
            // isEmbedded is false, so SaveStore stays false and SetupEncoding treats the mapped
            // program like any non-embedded font, including the StandardEncoding fallback.
            bool _IsToUnicode = LoadEmbeddedFont(font, _CustomFontName, fontSubtype, fontSubstitution.Mappings[baseFontName], false, isCidFont);
            // The whole font object is cached, but later users copy only its ExtractDirectory and
            // keep their own descriptor metrics.
            fontSubstitution.ViewLine[baseFontName] = font;
          }

          return;
        }
      }

      if (fontSubstitution != null)
      {
        // The same cache-or-load steps as above, keyed by "/Default", apply to any font without
        // its own mapping.
        if (fontSubstitution.Mappings.ContainsKey("/Default"))
        {
          if (fontSubstitution.ViewLine.ContainsKey("/Default"))
          {
            // another font with same characteristics already used reuse it
            font.ExtractDirectory = (fontSubstitution.ViewLine["/Default"]).ExtractDirectory;
            font.SaveStore = false;
          }
          else
          {
            bool _IsToUnicode = LoadEmbeddedFont(font, _CustomFontName, fontSubtype, fontSubstitution.Mappings["/Default"], false, isCidFont);
            fontSubstitution.ViewLine["/Default"] = font;
          }

          return;
        }
      }

      // With no embedded stream and no substitution, a simple font whose name Drive.PublishSymbol
      // accepts goes to LoadStandardFont. CID fonts and all other names go to LoadSystemFont.
      if ((isCidFont == false) && Drive.PublishSymbol(_CustomFontName))
      {
        LoadStandardFont(font, baseFontName, true);
      }
      else
      {
        LoadSystemFont(font, baseFontName, true, isCidFont);
      }
    }

    /// <summary>
    /// Looks a program up by name only, with a null stream and an empty subtype. When a program is
    /// found, its DetachActivity replaces the descriptor Flags in SearchServer, so the symbolic
    /// test in SetupEncoding then follows the found program.
    /// </summary>
    private static void LoadStandardFont(PcitureSerializer font, string baseFontName, bool isSubstitute)
    {
      // Mark non embeded font
      font.SaveStore = false;

      font.ExtractDirectory = FunctionToken.SearchServer(null, "", baseFontName, 0, true, false);

      // Get custom base font
      if (font.ExtractDirectory.DetachBitmap != null)
        font.SearchServer = font.ExtractDirectory.DetachBitmap.DetachActivity;
    }

    /// <summary>
    /// Uses the same name-only lookup as LoadStandardFont, but passes isCidFont through and keeps
    /// the descriptor flags.
    /// </summary>
    private static void LoadSystemFont(PcitureSerializer font, string baseFontName, bool isSubstitute, bool isCidFont)
    {
      // Mark non embeded font
      font.SaveStore = false;

      font.ExtractDirectory = FunctionToken.SearchServer(null, "", baseFontName, 0, true, isCidFont);
    }

    /// <summary>
    /// The stream dictionary's Subtype, when present, overrides the subtype passed in. The decoded
    /// data then goes to the Stream overload with isEmbedded true, which sets SaveStore.
    /// </summary>
    private static bool LoadEmbeddedFont(PcitureSerializer font, string baseFontName, string fontSubtype, PdfCosStream fontFile, bool isCidFont)
    {
      // Get font subtype
      fontSubtype = fontFile.GetKeyValueAsString(PdfNames.Subtype, fontSubtype);

      // get font stream
      Stream _FontStream = fontFile.DecodedStream;

      // load the font program from the decoded stream
      return LoadEmbeddedFont(font, baseFontName, fontSubtype, _FontStream, true, isCidFont);
    }

    /// <summary>
    /// Saves the stream position before the lookup and restores it afterwards, so a stream held in
    /// the substitution mappings starts at the same place the next time it is read. Returns whether
    /// the lookup produced a non-null ExtractDirectory.
    /// </summary>
    private static bool LoadEmbeddedFont(PcitureSerializer font, string baseFontName, string fontSubtype, Stream fontStream, bool isEmbedded, bool isCidFont)
    {
      // keep track of initial stream position
      long _InitialStreamPosition = fontStream.Position;

      // look for encoding
      font.SaveStore = isEmbedded;
      font.ExtractDirectory = FunctionToken.SearchServer(fontStream, fontSubtype, baseFontName, 0, true, isCidFont);

      // reset stream to initial position
      fontStream.Position = _InitialStreamPosition;

      return font.ExtractDirectory != null;
    }

    /// <summary>
    /// Builds ResolveTextFile, a 256-entry table from single-byte code to glyph id, and leaves the
    /// matching 256 glyph names in DetachBitmap.ChangeSymbol. It picks a cmap, builds a name list
    /// from the Encoding entry, and converts names to ids by a method chosen from the subtype.
    /// Last, it gives a default name to each code that has a glyph but no name.
    /// </summary>
    private static void SetupEncoding(PcitureSerializer font, PdfCosDictionary fontDictionary)
    {
      DockingPaneScope _PdfFont = font.ExtractDirectory.DetachBitmap;
      int _Index = 0;

      // A symbolic flag allows the (3,0) cmap below and blocks the StandardEncoding fallbacks.
      bool _MicrosoftSymbolCmap = ((font.SearchServer & 0x04) == 0x04);

      // if font contains a Microsoft symbol font cmap, use it only
      EncodingRecord _PickedCmap = null;
      // The first cmap record is the default when no record matches below.
      if (_PdfFont.BatchBuildTreeNode != null) _PickedCmap = _PdfFont.BatchBuildTreeNode[0];

      AddinService _FontType = _PdfFont.DisableSelection;

      // if no default cmap found
      _Index = 0;
      // The loop does not stop at a match, so a later matching record replaces an earlier one. For
      // idLength programs, (1,0), (3,1) and, when symbolic, (3,0) all qualify; records (3,1) then
      // (1,0) therefore end with (1,0).
      while (_PdfFont.BatchBuildTreeNode != null && _Index < _PdfFont.BatchBuildTreeNode.Length)
      {
        EncodingRecord _Cmap = _PdfFont.BatchBuildTreeNode[_Index];
        if (_FontType == AddinService.parentGenerator)
        {
          // For parentGenerator programs, only records with PlatformID 7 are picked.
          if (_Cmap.PlatformID == 7)
          {
            _PickedCmap = _Cmap;
          }
        }
        else if (_FontType == AddinService.idLength)
        {
          if (_Cmap.PlatformID == 1 && _Cmap.EncodingID == 0)
          {
            _PickedCmap = _Cmap;
          }
          else if (_Cmap.PlatformID == 3 && _Cmap.EncodingID == 1)
          {
            _PickedCmap = _Cmap;
          }
          else if (_MicrosoftSymbolCmap == true)
          {
            if (_Cmap.PlatformID == 3 && _Cmap.EncodingID == 0)
            {
              _PickedCmap = _Cmap;
            }
          }
        }
        _Index++;
      }

      if (_PickedCmap != null)
      {
        // ClearTemplate is read again below by the idLength branch to choose how names become ids.
        _PdfFont.ClearTemplate = _PickedCmap;
      }

      int _GlyphName = 0;
      // _GlyphId starts as zeros and _GlyphList as nulls. When no branch below assigns a list,
      // every code keeps a null name.
      ushort[] _GlyphId = new ushort[256];
      string[] _GlyphList = new string[256];

      // A name value selects a whole named table from WindowTable. A dictionary may give a
      // BaseEncoding plus Differences; with no Encoding at all, the list comes from the program or
      // a fallback.
      PdfCosName _Encoding1 = fontDictionary[PdfNames.Encoding] as PdfCosName;
      if (_Encoding1 != null)
      {
        // Named encoding
        _GlyphList = WindowTable.ReplaceBookmark(_Encoding1.Value);
      }
      else
      {
        PdfCosDictionary _Encoding2 = fontDictionary[PdfNames.Encoding] as PdfCosDictionary;
        if (_Encoding2 != null)
        {
          PdfCosName _Encoding3 = _Encoding2[PdfNames.BaseEncoding] as PdfCosName;
          if (_Encoding3 != null)
          {
            _GlyphList = WindowTable.ReplaceBookmark(_Encoding3.Value);
          }
          else if ((font.SaveStore == false) && (_MicrosoftSymbolCmap == false))
          {
            // A dictionary without BaseEncoding starts from StandardEncoding only for a
            // non-embedded, non-symbolic font; otherwise only Differences fill the empty list.
            _GlyphList = WindowTable.ReplaceBookmark("/StandardEncoding");
          }

          PdfCosArray _Encoding4 = _Encoding2[PdfNames.Differences] as PdfCosArray;
          if (_Encoding4 != null)
          {
            // Encoding difference are defined
            for (_Index = 0; _Index < _Encoding4.Length; _Index++)
            {
              // Differences alternates start codes and names: a number resets the current code,
              // and each name fills that code and moves to the next. Example: [32 /space /exclam
              // 65 /A] sets 32 to "space", 33 to "exclam" and 65 to "A".
              PdfCosNumber _Encoding5 = _Encoding4[_Index] as PdfCosNumber;
              if (_Encoding5 != null)
              {
                _GlyphName = (int)_Encoding5.Value;
              }

              PdfCosName _Encoding6 = _Encoding4[_Index] as PdfCosName;
              // Codes outside 0..255 are skipped, so names after an out-of-range start number are
              // dropped until a valid number appears.
              if (_Encoding6 != null && _GlyphName >= 0 && _GlyphName < _GlyphList.Length)
              {
                // Substring(1) drops the leading slash. A bare "/" is skipped without advancing
                // the code, because the increment sits inside this test.
                if (_Encoding6.Value.Length > 1)
                {
                  _GlyphList[_GlyphName++] = _Encoding6.Value.Substring(1);
                }
              }
            }
          }
        }
        else
        {
          // With no Encoding entry, an embedded parentGenerator program supplies its own list
          // through DatabaseConverter.ChangeSymbol. A non-embedded, non-symbolic font uses
          // StandardEncoding. Other fonts take the Symbol or ZapfDingbats table when ChangeMemory
          // names one, and otherwise keep the empty list.
          if ((font.SaveStore == true) && (font.ExtractDirectory.DetachBitmap.DisableSelection == AddinService.parentGenerator))
          {
            _GlyphList = (_PdfFont as DatabaseConverter).ChangeSymbol;
          }
          else if ((font.SaveStore == false) && (_MicrosoftSymbolCmap == false))
          {
            _GlyphList = WindowTable.ReplaceBookmark("/StandardEncoding");
          }
          else
          {
            if (font.ExtractDirectory.DetachBitmap.ChangeMemory == "Symbol")
            {
              _GlyphList = WindowTable.ReplaceBookmark("/Symbol");
            }
            else if (font.ExtractDirectory.DetachBitmap.ChangeMemory == "ZapfDingbats")
            {
              _GlyphList = WindowTable.ReplaceBookmark("/ZapfDingbats");
            }
          }
        }
      }

      // ChangeSymbol is set here and again at the end, after unnamed codes with glyphs have
      // received default names.
      _PdfFont.ChangeSymbol = _GlyphList;

      // Each code first gets FormatResource of its raw value; the branches below overwrite only
      // codes that have a name.
      for (_Index = 0; _Index < 256; _Index++)
      {
        _GlyphId[_Index] = (ushort)_PdfFont.FormatResource(_Index);
      }

      // The font dictionary's Subtype overrides the program's own type when choosing how names
      // become ids. An unmatched subtype, such as /Type3, keeps the program's type.
      AddinService _SubtypeImplementation = _FontType;

      // on a embeded true type font, cmap index 0 need to be used as is
      switch (fontDictionary.GetKeyValueAsString(PdfNames.Subtype, ""))
      {
        case "/Type1":
          _SubtypeImplementation = AddinService.parentGenerator;
          // A Type1 program of XmlFileInvoker kind supplies its own method through DeleteDatabase.
          if (_PdfFont is XmlFileInvoker) _SubtypeImplementation = ((XmlFileInvoker)_PdfFont).DeleteDatabase;
          break;
        case "/MMType1": _SubtypeImplementation = AddinService.parentGenerator; break;
        // A /TrueType font whose program is a Drive or BitmapEventArgs object is mapped by glyph
        // name; any other program is mapped through its cmap.
        case "/TrueType": if (_PdfFont is Drive || _PdfFont is BitmapEventArgs) _SubtypeImplementation = AddinService.parentGenerator; else _SubtypeImplementation = AddinService.idLength; break;
        case "/CIDFontType0": _SubtypeImplementation = AddinService.parentGenerator; break;
        case "/CIDFontType2": _SubtypeImplementation = AddinService.idLength; break;
      }

      // parentGenerator fonts look up each named code by glyph name through ReplaceTemplate.
      if (_SubtypeImplementation == AddinService.parentGenerator)
      {
        for (_Index = 0; _Index < 256; _Index++)
        {
          if (_GlyphList[_Index] != null)
          {
            _GlyphId[_Index] = (ushort)_PdfFont.ReplaceTemplate(_GlyphList[_Index]);
          }
        }
      }
      else if (_SubtypeImplementation == AddinService.idLength)
      {
        // For a platform 3 cmap on a non-symbolic font, each name goes through the Adobe Glyph
        // List to a Unicode value and then through FormatResource. A name the list lacks gives id
        // 0. Example: "A" gives 0x41, so FormatResource(65) supplies its id.
        if ((_MicrosoftSymbolCmap == false) && (_PdfFont.ClearTemplate != null) && (_PdfFont.ClearTemplate.PlatformID == 3))
        {
          for (_Index = 0; _Index < 256; _Index++)
          {
            if (_GlyphList[_Index] != null)
            {
              int _Unicode = PdfAdobeGlyphList.LookupGlyphCode(_GlyphList[_Index]);
              if (_Unicode == 0)
                _GlyphId[_Index] = 0;
              else
                _GlyphId[_Index] = (ushort)_PdfFont.FormatResource(_Unicode);
            }
          }
        }
        else if ((_MicrosoftSymbolCmap == false) && (_PdfFont.ClearTemplate != null) && (_PdfFont.ClearTemplate.PlatformID == 1))
        {
          for (_Index = 0; _Index < 256; _Index++)
          {
            if (_GlyphList[_Index] != null)
            {
              // get unicode from single byte char code
              _GlyphName = Array.IndexOf(WindowTable.parentGenerator, _GlyphList[_Index]);

              // no glyph
              if (_GlyphName <= 0)
              {
                // AGL extended subset, unicode as name => try unicode form name
                _GlyphId[_Index] = (ushort)_PdfFont.ReplaceTemplate(_GlyphList[_Index]);
              }
              else
              {
                // For a platform 1 cmap, the name's position in WindowTable.parentGenerator is the
                // code passed to FormatResource. A name that is absent (IndexOf gives -1) or at
                // position 0 is looked up by name through ReplaceTemplate instead.
                _GlyphId[_Index] = (ushort)_PdfFont.FormatResource(_GlyphName);
              }
            }
          }
        }
        else if (_PdfFont.ClearTemplate == null || _PdfFont.ClearTemplate.Encoding != PdfFontEncoding.SoftString)
        {
          // In the remaining cases, the glyph name is tried first and the raw code is used when
          // the name gives 0. When the picked cmap's Encoding is SoftString, this loop is skipped
          // and the raw-code ids stay.
          for (_Index = 0; _Index < 256; _Index++)
          {
            if (_GlyphList[_Index] != null)
            {
              _GlyphId[_Index] = (ushort)_PdfFont.ReplaceTemplate(_GlyphList[_Index]);

              if (_GlyphId[_Index] == 0)
              {
                _GlyphId[_Index] = (ushort)_PdfFont.FormatResource(_Index);
              }
            }
          }
        }
      }

      // if new encoding chart not corresponding
      // to device font name list
      // set it to default
      for (_Index = 0; _Index < 256; _Index++)
      {
        // A code that has a nonzero glyph id but no name takes its name from
        // WindowTable.childKeywords.
        if ((_GlyphId[_Index] != 0) && (_GlyphList[_Index] == null))
        {
          _GlyphList[_Index] = WindowTable.childKeywords[_Index];
        }
      }

      _PdfFont.ChangeSymbol = _GlyphList;

      font.ResolveTextFile = _GlyphId;
      // This is the one-byte counterpart of the ClearImage(true, 2) call that LoadCidFont makes
      // for Identity-H.
      font.TestStream = WindowProvider.ClearImage(true, 1);
    }

    /// <summary>
    /// Simple fonts use widths as given; Type 3 fonts call the overload with their own scale.
    /// </summary>
    private static void SetupWidths(PcitureSerializer font, PdfCosDictionary fontDictionary)
    {
      SetupWidths(font, fontDictionary, 1.0D);
    }

    /// <summary>
    /// Builds ResolveDirectory as flat triples of first code, last code and width. With a Widths
    /// array, each code from FirstChar gets its own triple. Without one, the default width becomes
    /// 1000 and Drive.DisposeFunction builds the table from BaseFont and the glyph list.
    /// </summary>
    private static void SetupWidths(PcitureSerializer font, PdfCosDictionary fontDictionary, double widthScale)
    {
      // Slot 2 of RegisterClient holds the default width; it takes the descriptor MissingWidth,
      // truncated to ushort.
      font.RegisterClient[2] = (ushort)font.DisposeWindow;

      PdfCosArray _Width = fontDictionary[PdfNames.Widths] as PdfCosArray;

      if (_Width != null)
      {
        // get simple font required parameters	
        int _FirstChar = (int)fontDictionary.GetKeyValueAsNumber(PdfNames.FirstChar, 0);
        // A negative FirstChar, a LastChar above 255 or a reversed pair collapses the range to
        // code 0 alone, giving one triple.
        int _LastChar = (int)fontDictionary.GetKeyValueAsNumber(PdfNames.LastChar, 0);

        // file is so corrupted that it prevents even to produce error messages ...
        if (_FirstChar < 0 || _LastChar > 255 || _FirstChar > _LastChar)
          _LastChar = _FirstChar = 0;

        // predefined width for missing glyph	
        ushort _MissingWidth = 0;

        // create widths array
        font.ResolveDirectory = new ushort[3 * (_LastChar - _FirstChar + 1)];

        // set specific char width
        int _MaxItem = _LastChar - _FirstChar + 1;
        // Only as many codes as Widths holds are filled, and the remaining triples stay 0,0,0.
        // Example: FirstChar 32, LastChar 34 and Widths [250 333] give 32,32,250 33,33,333 0,0,0.
        if (_MaxItem > _Width.Length)
          _MaxItem = _Width.Length;

        for (int _Index = 0; _Index < (_MaxItem); _Index++)
        {
          // Each width is multiplied by widthScale before truncation to ushort; for simple fonts
          // the scale is 1.
          _MissingWidth = (ushort)(_Width.GetElementAsNumber(_Index) * widthScale);

          font.ResolveDirectory[3 * _Index + 0] = (ushort)(_Index + _FirstChar);
          font.ResolveDirectory[3 * _Index + 1] = (ushort)(_Index + _FirstChar);
          font.ResolveDirectory[3 * _Index + 2] = _MissingWidth;
        }
      }
      else
      {
        // default width for the whole char range
        font.RegisterClient = new ushort[] {
          0, 0xffff, 1000
        };

        // get simple font required parameters	
        // None standard font, need to get font name
        string fontName = fontDictionary.GetKeyValueAsString(PdfNames.BaseFont, "");

        // create widths array
        font.ResolveDirectory = Drive.DisposeFunction(fontName, font.ExtractDirectory.DetachBitmap.ChangeSymbol);
      }
    }

    /// <summary>
    /// Builds a composite font. Returns null when the descendant has no font descriptor or the
    /// font no usable Encoding.
    /// </summary>
    private static PcitureSerializer LoadCidFont(PdfCosDictionary cidFont, PdfCosObject encoding, PdfCosStream toUnicode, PdfFontSubstitution fontSubstitution)
    {
      PcitureSerializer _Font = new PcitureSerializer();

      // Font descriptor dictionary
      PdfCosDictionary _FontDescriptor = cidFont[PdfNames.FontDescriptor] as PdfCosDictionary;
      if (_FontDescriptor == null)
        return null;

      // Registry and Ordering are joined with a hyphen, so "Adobe" and "Japan1" give
      // "Adobe-Japan1", which the switch below uses to pick a UCS-2 map. Without CIDSystemInfo the
      // string stays empty and matches no case.
      string registrySupplement = "";

      PdfCosDictionary _CIDSystemInfo = cidFont[PdfNames.CIDSystemInfo] as PdfCosDictionary;
      if (_CIDSystemInfo != null)
      {
        string _Registry = _CIDSystemInfo.GetKeyValueAsString(PdfNames.Registry, "");
        string _Ordering = _CIDSystemInfo.GetKeyValueAsString(PdfNames.Ordering, "");

        registrySupplement = _Registry + "-" + _Ordering;
      }

      // predefined encoding cmap name
      PdfCosName _Encoding = encoding as PdfCosName;
      if (_Encoding != null)
      {
        // Identity-H and Identity-V both pass 2 and differ only in the boolean; any other name
        // goes to JoinBitmap as a predefined map.
        if (_Encoding.Value == "/Identity-H")
        {
          _Font.TestStream = WindowProvider.ClearImage(true, 2);
        }
        else if (_Encoding.Value == "/Identity-V")
        {
          _Font.TestStream = WindowProvider.ClearImage(false, 2);
        }
        else
        {
          _Font.TestStream = WindowProvider.JoinBitmap(_Encoding.Value);
        }
      }

      // or embeded cmap stream
      else if (encoding is PdfCosStream)
      {
        // An embedded CMap named GB-EUC-H is replaced by the predefined GBK-EUC-H map, and
        // DLIdent-H gets the same reader as Identity-H.
        PdfCosName _CMap = ((PdfCosDictionary)(encoding as PdfCosStream))[PdfNames.CMapName] as PdfCosName;
        if (_CMap != null)
        {
          if (_CMap.Value == "/GB-EUC-H")
          {
            _Font.TestStream = WindowProvider.JoinBitmap("/GBK-EUC-H");
          }
          else if (_CMap.Value == "/DLIdent-H")
          {
            _Font.TestStream = WindowProvider.ClearImage(true, 2);
          }
          else
          {
            // Any other named CMap stream is parsed from its own data.
            _Font.TestStream = WindowProvider.SortNetwork((encoding as PdfCosStream));
          }
        }
        else
        {
          // A stream without a CMapName is parsed from its own data too.
          _Font.TestStream = WindowProvider.SortNetwork((encoding as PdfCosStream));
        }
      }

      // get font type
      string _Subtype = cidFont.GetKeyValueAsString(PdfNames.Subtype, "");

      // base font name will be overwritten to get descendant base font name
      LoadFontDescriptor(_Font, _FontDescriptor, "", cidFont.GetKeyValueAsString(PdfNames.BaseFont, ""), _Subtype, true, fontSubstitution);

      // LoadFontDescriptor has already set ExtractDirectory at this point, so the program type can
      // be read; TestStream from the Encoding step is left unchanged by it.
      DockingPaneScope _PdfFont = _Font.ExtractDirectory.DetachBitmap;

      AddinService _FontType = _PdfFont.DisableSelection;

      // if font has a CIDToGIDMap mapping stream
      // use it to map cid to glyph id along the selected cmap
      PdfCosStream _CIDToGIDMap = cidFont[PdfNames.CIDToGIDMap] as PdfCosStream;
      // CIDToGIDMap holds big-endian two-byte glyph ids indexed by CID, so a 10-byte stream gives
      // 5 entries. Halving the length drops an odd trailing byte.
      if (_CIDToGIDMap != null)
      {
        // get mapping data
        PdfStream _MapStream = _CIDToGIDMap.DecodedStream;

        // allocate glyph map table
        _Font.ResolveTextFile = new ushort[_MapStream.Length / 2];


        // get each cid to glyph mapping
        for (int p = 0; p < _Font.ResolveTextFile.Length; p++)
        {
          // C# evaluates operands left to right, so the first byte read becomes the high byte.
          _Font.ResolveTextFile[p] = (ushort)((_MapStream.ReadByte() << 8) + _MapStream.ReadByte());
        }
      }
      // else if they are no custom font
      else if (_Font.SaveStore == false)
      {
        // check UCS-2 related encoding CMaps
        _PdfFont.ViewConnection();

        // Only a non-embedded font without a map stream reaches this switch. A Registry-Ordering
        // pair not listed here leaves UpdateComponent unset.
        switch (registrySupplement)
        {
          case "Adobe-CNS1": _Font.UpdateComponent = WindowProvider.JoinBitmap("/Adobe-CNS1-UCS2"); break;
          case "Adobe-GB1": _Font.UpdateComponent = WindowProvider.JoinBitmap("/Adobe-GB1-UCS2"); break;
          case "Adobe-Japan1": _Font.UpdateComponent = WindowProvider.JoinBitmap("/Adobe-Japan1-UCS2"); break;
          case "Adobe-Japan2": _Font.UpdateComponent = WindowProvider.JoinBitmap("/Adobe-Japan2-UCS2"); break;
          case "Adobe-Korea1": _Font.UpdateComponent = WindowProvider.JoinBitmap("/Adobe-Korea1-UCS2"); break;
        }
      }

      // TestStream comes from the Encoding handling above. A font with no usable Encoding can't
      // read its codes and is not loaded.
      if (_Font.TestStream == null)
        return null;

      // DetachOutline takes its value from the CMap object only after the null check above has
      // passed.
      _Font.DetachOutline = _Font.TestStream.DetachBitmap;

      // if cid to GID has not been mapped
      // look for cmap table in truetype font
      if (_FontType == AddinService.idLength || _FontType == AddinService.previousKeywords)
      {
        // For idLength or previousKeywords programs, the map stream is read again through
        // PdfNumberReader.ReadUShort into a table of the same length, which replaces the one built
        // above.
        _CIDToGIDMap = (cidFont[PdfNames.CIDToGIDMap] as PdfCosStream);
        if (_CIDToGIDMap != null)
        {
          byte[] _Buffer = new byte[64];
          PdfStream _DataStream = _CIDToGIDMap.DecodedStream;

          _Font.ResolveTextFile = new ushort[_DataStream.Length / 2];
          for (int p = 0; p < _Font.ResolveTextFile.Length; p++)
          {
            _Font.ResolveTextFile[p] = PdfNumberReader.ReadUShort(_DataStream, _Buffer);
          }
        }
      }

      // get device dependent glyph widths
      ushort _MissingWidth = (ushort)cidFont.GetKeyValueAsNumber(PdfNames.DW, 1000);
      // DW defaults to 1000. The single triple (0, 0xFFFF, DW) gives every CID a fallback width.
      _Font.RegisterClient = new ushort[]
      {
        0,0xffff,_MissingWidth // default values
      };

      // look for width
      PdfCosArray _Width = cidFont[PdfNames.W] as PdfCosArray;
      // W mixes two forms: "c [w1 w2 ...]" gives consecutive CIDs from c one width each, and
      // "cfirst clast w" gives one width to a whole range. Both become (min, max, width) triples
      // in _Widths, placed by start CID.
      if (_Width != null)
      {
        ushort _MinCid;
        ushort _MaxCid;
        ushort _GlyphWidth;

        int _WidthsCursor;
        int _MaxItem;

        int _Index;
        PdfCosArray _SubItem = null;

        // setting up chars custom widths builder
        System.Collections.Generic.List<ushort> _Widths = new System.Collections.Generic.List<ushort>();
        int _SegmentStart = 0;

        _MaxItem = _Width.Length;
        for (_Index = 0; _Index < _MaxItem; _Index++)
        {
          // incomplete trailing entry
          if (_Index + 1 >= _MaxItem)
            break;

          // An entry missing its second element ends the parse, as the check above does.
          _MinCid = (ushort)_Width.GetElementAsNumber(_Index);
          _SubItem = _Width[_Index + 1] as PdfCosArray;

          _SegmentStart = _Widths.Count;
          // Scans back over trailing triples whose start CID is above _MinCid, so an out-of-order
          // entry is inserted before them. Example: after 10,10,500 is stored, an entry starting
          // at 5 moves _SegmentStart from 3 to 0.
          for (_WidthsCursor = _Widths.Count - 3; _WidthsCursor >= 0; _WidthsCursor -= 3)
          {
            if (_MinCid >= _Widths[_WidthsCursor])
              break;

            _SegmentStart = _WidthsCursor;
          }

          // range or single item element form
          if (_SubItem != null)
          {
            // single items array form
            int _SubItemMaxItem = _SubItem.Length;
            for (int p = 0; p < _SubItemMaxItem; p++)
            {
              _GlyphWidth = (ushort)_SubItem.GetElementAsNumber(p);

              // Each array width becomes its own one-CID triple. Example: 120 [400 410] adds
              // 120,120,400 and 121,121,410.
              _Widths.Insert(_SegmentStart++, (ushort)(_MinCid + p));
              _Widths.Insert(_SegmentStart++, (ushort)(_MinCid + p));
              _Widths.Insert(_SegmentStart++, _GlyphWidth);
            }

            // skip item header {%i ..]
            _Index += 1;
          }
          else
          {
            // cid range form
            if (_Index + 2 >= _MaxItem)
              break;

            // Example: 200 300 1000 adds the triple 200,300,1000, then two more elements are
            // skipped besides the loop's own step.
            _MaxCid = (ushort)_Width.GetElementAsNumber(_Index + 1);
            _GlyphWidth = (ushort)_Width.GetElementAsNumber(_Index + 2);

            _Widths.Insert(_SegmentStart++, _MinCid);            // min cid
            _Widths.Insert(_SegmentStart++, _MaxCid);            // max cid
            _Widths.Insert(_SegmentStart++, _GlyphWidth); 			  // width of glyphs

            // skip item header [%i %i # .. ]
            _Index += 2;
          }
        }

        // add first default cid width
        if (_Widths.Count > 0)
        {
          // When the first triple does not start at CID 0, a 0,0,0 triple is put in front.
          if (_Widths[0] != 0)
          {
            _Widths.InsertRange(0, new ushort[] {
              0,0,0
            });
          }
        }

        // An empty W array still sets ResolveDirectory to an empty array, while RegisterClient
        // keeps DW.
        _Font.ResolveDirectory = _Widths.ToArray();
      }

      return _Font;
    }

    #region Type3 Fonts support

    /// <summary>
    /// Builds a Type 3 font: the program object comes from a "/Type3" lookup with no stream or
    /// name, and its matrix, box and glyph procedures come from the dictionary. Widths are scaled
    /// by 1000 times the matrix's first element, so a FontMatrix of [0.001 0 0 0.001 0 0] gives
    /// scale 1. With 0.01, a width of 50 becomes 500.
    /// </summary>
    internal static PcitureSerializer OpenTreeNode(PdfCosDictionary fontDictionary)
    {
      // Get font name
      string baseFontName = fontDictionary.GetKeyValueAsString(PdfNames.BaseFont, "");

      PcitureSerializer option = new PcitureSerializer();
      option.ExtractDirectory = FunctionToken.SearchServer(null, "/Type3", "", 0, false, false);

      // set device dependent font matrix
      AssistantOptions _Type3Font = option.ExtractDirectory.DetachBitmap as AssistantOptions;

      PdfCosArray _FontMatrix = fontDictionary[PdfNames.FontMatrix] as PdfCosArray;
      // Only a six-element FontMatrix replaces ReduceStub. Otherwise the program object's own
      // matrix stays and is used for the box and the width scale below.
      if (_FontMatrix != null && _FontMatrix.Length == 6)
      {
        double[] _DeviceMatrix = DatabaseType.ChangeTemplate(_FontMatrix);
        _Type3Font.ReduceStub = new PdfMatrix(_DeviceMatrix[0], _DeviceMatrix[1], _DeviceMatrix[2], _DeviceMatrix[3], _DeviceMatrix[4], _DeviceMatrix[5]);
      }

      // set device dependent font bounding box
      PdfCosArray _FontBBox = fontDictionary[PdfNames.FontBBox] as PdfCosArray;
      if (_FontBBox != null)
      {
        // A FontBBox without four elements leaves DisposePage as the program object had it. Either
        // way, the box is then transformed by ReduceStub.
        if (_FontBBox.Length == 4)
          _Type3Font.DisposePage = DatabaseType.ChangeTemplate(_FontBBox);
      }

      _Type3Font.DisposePage = _Type3Font.ReduceStub.TransformRectangle(_Type3Font.DisposePage[0], _Type3Font.DisposePage[1], _Type3Font.DisposePage[2], _Type3Font.DisposePage[3]);

      // choose encoding
      SetupEncoding(option, fontDictionary);

      // Device dependent width correction stuff
      SetupWidths(option, fontDictionary, (_Type3Font.ReduceStub.M11 * 1000));

      PdfCosDictionary _CharProcs = fontDictionary[PdfNames.CharProcs] as PdfCosDictionary;
      // CopyPciture runs after the encoding and width setup, and only when CharProcs is a
      // dictionary.
      if (_CharProcs != null)
        _Type3Font.CopyPciture(_CharProcs);

      return option;
    }

    #endregion
  }
}
