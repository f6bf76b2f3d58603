/*
 * Extracts content from one PDF page: text fragments, plain text, lines, words, search hits,
 * images, visual objects, color spaces, operators and one optional content group. Most methods
 * read the page's Contents entry as an array of streams, feed the decoded streams to a specialised
 * parser with the page's ContentStreamContainer as resources, and then map the parser's
 * coordinates onto the page with PageHelper.RebuildControl. The text methods all start from
 * CopyStream, which yields positioned fragments. ExtractText, ExtractTextLines and SearchText then
 * join or split those fragments with the same line and word gap tests, and ExtractWords is a
 * regular-expression search over that joined text.
 */
using System;
using System.Text;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;
using System.Collections.Generic;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.NetStandard;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using System.Text.RegularExpressions;
using Mivoza.Pdf.Transforms;

namespace Mivoza.Pdf.Content
{
  /// <summary>
  /// Keeps only the page, the Encodings collection and two gap factors between calls; each
  /// extraction call creates its own parser.
  /// </summary>
  public class PdfContentExtractor
  {
    private PdfPage _page = null;
    private PdfEncodingCollection _encodings = null;
    /// <summary>
    /// Fraction of a fragment's TransformedFontSize that the top and bottom edges of two
    /// consecutive fragments must both move vertically before a line break is assumed; with font
    /// size 10 the limit is 3 units.
    /// </summary>
    private double _lineBoundaryWidthFactor = 0.3;
    /// <summary>
    /// Fraction of TransformedFontSize that the horizontal gap between consecutive fragments must
    /// exceed to count as a word break; with font size 10 the limit is 1.28 units. It is also
    /// passed to PdfTextLine.SearchPartition.
    /// </summary>
    private double _wordBoundaryWidthFactor = 0.128;

    /// <summary>
    /// The encoding collection starts empty. Encodings returns this same instance, and the text
    /// methods put it in their parser context, so entries added before a call apply to that call.
    /// </summary>
    public PdfContentExtractor(PdfPage page)
    {
      _page = page;
      _encodings = new PdfEncodingCollection();
    }

    public PdfEncodingCollection Encodings
    {
      get
      {
        return _encodings;
      }
    }

    /// <summary>
    /// Parses each stream of the Contents array separately with a plain PdfContentParser, then
    /// calls HandleEndParsing once after the last stream; nothing is returned or stored.
    /// </summary>
    internal void SearchPartition()
    {
      // A page whose Contents entry is not an array is left unparsed.
      PdfCosArray contentStreams = _page.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;
      if (contentStreams != null)
      {
        PdfContentParser parser = new PdfContentParser(_page);

        for (int i = 0; i < contentStreams.Length; i++)
        {
          PdfCosStream currentContentStream = contentStreams[i] as PdfCosStream;
          if (currentContentStream != null)
          {
            parser.ParseContent(currentContentStream.DecodedStream, false, false);
          }
        }

        parser.HandleEndParsing();
      }
    }

    /// <summary>
    /// Builds one PdfColorSpace per key of the page's /Resources /ColorSpace dictionary, in key
    /// order; if either dictionary is missing the collection is empty. The content streams are not
    /// read, so declared but unused spaces are included as well.
    /// </summary>
    public PdfColorSpaceCollection ExtractColorSpaces()
    {
      List<PdfColorSpace> result = new List<PdfColorSpace>();

      PdfCosDictionary resourcesDictionary = _page.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
      if (resourcesDictionary != null)
      {
        PdfCosDictionary colorSpaceResourcesDictionary = resourcesDictionary[PdfNames.ColorSpace] as PdfCosDictionary;
        if (colorSpaceResourcesDictionary != null)
        {
          foreach (string key in colorSpaceResourcesDictionary.Keys)
          {
            PdfColorSpace colorSpace = PdfColorSpace.CreateFromCosColorSpace(colorSpaceResourcesDictionary[key]);
            result.Add(colorSpace);
          }
        }
      }

      return new PdfColorSpaceCollection(result);
    }

    public PdfVisualObjectCollection ExtractVisualObjects(bool includeImageData)
    {
      return ExtractVisualObjects(includeImageData, false);
    }

    public PdfVisualObjectCollection ExtractVisualObjects(bool includeImageData, bool keepGraphicContainers)
    {
      return ExtractVisualObjects(includeImageData, keepGraphicContainers, new PdfContentExtractionContext());
    }

    /// <summary>
    /// Writes resources, encodings and both flags into context.SearchPlugin, so a context reused
    /// across calls carries the most recent settings. Returns an empty collection when Contents is
    /// not an array.
    /// </summary>
    public PdfVisualObjectCollection ExtractVisualObjects(bool includeImageData, bool keepGraphicContainers, PdfContentExtractionContext context)
    {
      if (context == null)
      {
        throw new ArgumentNullException("context");
      }

      PdfVisualObjectCollection result = new PdfVisualObjectCollection(new List<PdfVisualObject>());

      PdfCosArray contentStreams = _page.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;
      if (contentStreams != null)
      {
        VisualObjectParser visualObjectsParser = new VisualObjectParser(_page, -1);
        context.SearchPlugin.Resources = _page.ContentStreamContainer;
        context.SearchPlugin.Encodings = _encodings;
        // includeImageData goes to ShowServer and keepGraphicContainers to CopyCondition on the
        // plugin.
        context.SearchPlugin.ShowServer = includeImageData;
        context.SearchPlugin.CopyCondition = keepGraphicContainers;
        visualObjectsParser.Context = context.SearchPlugin;

        // All streams are joined into one buffer and parsed in a single pass, because a page's
        // content forms one sequence that may be split at any token boundary between streams. The
        // newline after each stream keeps the last token of one stream from running into the first
        // token of the next.
        PdfBlockStream combinedContent = new PdfBlockStream();
        for (int i = 0; i < contentStreams.Length; i++)
        {
          PdfCosStream currentContentStream = contentStreams[i] as PdfCosStream;
          if (currentContentStream != null)
          {
            currentContentStream.DecodedStream.WriteTo(combinedContent);
            combinedContent.WriteByte((byte)'\n');
          }
        }

        // Writing left the position at the end, so the buffer is rewound before parsing.
        combinedContent.Position = 0;
        visualObjectsParser.ParseContent(combinedContent, true, true);
        // UpdateAspect rewrites the parsed objects in place into page coordinates before they are
        // wrapped.
        UpdateAspect(visualObjectsParser.VisualObjects);

        result = new PdfVisualObjectCollection(visualObjectsParser.VisualObjects);
      }

      return result;
    }

    /// <summary>
    /// Rewrites every corner or point of each visual object through PageHelper.RebuildControl for
    /// this page, and recurses into form XObjects so nested objects are mapped too. Object types
    /// other than image, form, text and path are left unchanged.
    /// </summary>
    private void UpdateAspect(IList<PdfVisualObject> visualObjects)
    {
      for (int i = 0; i < visualObjects.Count; i++)
      {
        if (visualObjects[i].Type == PdfVisualObjectType.Image)
        {
          PdfImageVisualObject image = visualObjects[i] as PdfImageVisualObject;
          for (int j = 0; j < image.Image.ImageCorners.Length; j++)
          {
            image.Image.ImageCorners[j] = PageHelper.RebuildControl(image.Image.ImageCorners[j], _page);
          }
        }
        else if (visualObjects[i].Type == PdfVisualObjectType.FormXObject)
        {
          PdfFormXObjectVisualObject formXObject = visualObjects[i] as PdfFormXObjectVisualObject;
          for (int j = 0; j < formXObject.FormXObjectCorners.Length; j++)
          {
            formXObject.FormXObjectCorners[j] = PageHelper.RebuildControl(formXObject.FormXObjectCorners[j], _page);
          }

          UpdateAspect(formXObject.VisualObjects);
        }
        else if (visualObjects[i].Type == PdfVisualObjectType.Text)
        {
          PdfTextFragment textFragment = (visualObjects[i] as PdfTextVisualObject).TextFragment;
          for (int j = 0; j < textFragment.Glyphs.Count; j++)
          {
            PdfTextGlyph currentGlyph = textFragment.Glyphs[j];
            for (int k = 0; k < currentGlyph.GlyphCorners.Length; k++)
            {
              currentGlyph.GlyphCorners[k] = PageHelper.RebuildControl(currentGlyph.GlyphCorners[k], _page);
            }
          }

          // After its glyphs are mapped, a fragment's outline is rebuilt from them: corners 0 and
          // 3 come from the first glyph and corners 1 and 2 from the last. A fragment with no
          // glyphs keeps its old corners.
          if (textFragment.Glyphs.Count > 0)
          {
            textFragment.FragmentCorners[0] = textFragment.Glyphs[0].GlyphCorners[0];
            textFragment.FragmentCorners[1] = textFragment.Glyphs[textFragment.Glyphs.Count - 1].GlyphCorners[1];
            textFragment.FragmentCorners[2] = textFragment.Glyphs[textFragment.Glyphs.Count - 1].GlyphCorners[2];
            textFragment.FragmentCorners[3] = textFragment.Glyphs[0].GlyphCorners[3];
          }
        }
        else if (visualObjects[i].Type == PdfVisualObjectType.Path)
        {
          PdfPathVisualObject path = visualObjects[i] as PdfPathVisualObject;
          for (int j = 0; j < path.PathItems.Count; j++)
          {
            if (path.PathItems[j].Points != null)
            {
              for (int k = 0; k < path.PathItems[j].Points.Length; k++)
              {
                path.PathItems[j].Points[k] = PageHelper.RebuildControl(path.PathItems[j].Points[k], _page);
              }
            }

            // Mapping can swap which of a rectangle's points is smaller, so points 0 and 1 are
            // reordered into minimum and maximum: (10,50) and (30,20) become (10,20) and (30,50).
            // This reads Points[0] and Points[1], so a rectangle item needs at least two points.
            if (path.PathItems[j].Type == PdfPathItemType.Rectangle)
            {
              PdfPoint topLeft = new PdfPoint(Math.Min(path.PathItems[j].Points[0].X, path.PathItems[j].Points[1].X), Math.Min(path.PathItems[j].Points[0].Y, path.PathItems[j].Points[1].Y));
              PdfPoint bottomRight = new PdfPoint(Math.Max(path.PathItems[j].Points[0].X, path.PathItems[j].Points[1].X), Math.Max(path.PathItems[j].Points[0].Y, path.PathItems[j].Points[1].Y));
              path.PathItems[j].Points[0] = topLeft;
              path.PathItems[j].Points[1] = bottomRight;
            }
          }
        }
      }
    }

    /// <summary>
    /// Images are collected stream by stream, with HandleEndParsing after the last, and then every
    /// corner of each image is mapped to page coordinates. Returns an empty collection when
    /// Contents is not an array.
    /// </summary>
    public PdfVisualImageCollection ExtractImages(bool includeImageData)
    {
      PdfVisualImageCollection result = new PdfVisualImageCollection(new List<PdfVisualImage>());

      PdfCosArray contentStreams = _page.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;
      if (contentStreams != null)
      {
        ImageCollectingParser imageExtractor = new ImageCollectingParser(_page);
        imageExtractor.IncludeImageData = includeImageData;
        imageExtractor.Context = _page.ContentStreamContainer;

        for (int i = 0; i < contentStreams.Length; i++)
        {
          PdfCosStream currentContentStream = contentStreams[i] as PdfCosStream;
          if (currentContentStream != null)
          {
            imageExtractor.ParseContent(currentContentStream.DecodedStream, false, false);
          }
        }

        imageExtractor.HandleEndParsing();

        for (int i = 0; i < imageExtractor.Images.Count; i++)
        {
          for (int j = 0; j < imageExtractor.Images[i].ImageCorners.Length; j++)
          {
            imageExtractor.Images[i].ImageCorners[j] = PageHelper.RebuildControl(imageExtractor.Images[i].ImageCorners[j], _page);
          }
        }

        result = new PdfVisualImageCollection(imageExtractor.Images);
      }

      return result;
    }

    /// <summary>
    /// Runs OptionalContentExtractor over each stream with the given group name, and the parser
    /// gathers the output into its OutputStream. Returns null when Contents is not an array or when
    /// nothing was written.
    /// </summary>
    public PdfPageOptionalContent ExtractOptionalContentGroup(string ocgName)
    {
      PdfPageOptionalContent result = null;

      PdfCosArray contentStreams = _page.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;
      if (contentStreams != null)
      {
        OptionalContentExtractor contentParser = new OptionalContentExtractor(_page);
        contentParser.AllocateDialog = ocgName;
        contentParser.Context = _page.ContentStreamContainer;

        for (int i = 0; i < contentStreams.Length; i++)
        {
          PdfCosStream currentContentStream = contentStreams[i] as PdfCosStream;
          if (currentContentStream != null)
          {
            contentParser.ParseContent(currentContentStream.DecodedStream, false, false);
          }
        }

        contentParser.HandleEndParsing();

        // The output is rewound and passed through Filter.QuoteResource to become the new stream's
        // data, and the stream's Filter entry is set to FlateDecode.
        if (contentParser.OutputStream.Length > 0)
        {
          contentParser.OutputStream.Position = 0;
          PdfCosStream cosNewContentStream = new PdfCosStream();
          cosNewContentStream.InternalStream = Filter.QuoteResource(contentParser.OutputStream);
          cosNewContentStream[PdfNames.Filter] = PdfNames.FlateDecode;

          // The result is a page-like dictionary holding the new content and the parser's
          // resources, with the page's MediaBox, CropBox and Rotate entries copied unchanged, so
          // the group keeps the page's geometry.
          result = new PdfPageOptionalContent(new PdfCosDictionary() 
          { [PdfNames.Contents] = cosNewContentStream, 
            [PdfNames.Resources] = contentParser.Resources, 
            [PdfNames.MediaBox] = _page.ContentStreamContainer[PdfNames.MediaBox], 
            [PdfNames.CropBox] = _page.ContentStreamContainer[PdfNames.CropBox], 
            [PdfNames.Rotate] =_page.ContentStreamContainer[PdfNames.Rotate] });
        }
      }

      return result;
    }

    public PdfTextFragmentCollection ExtractTextFragments()
    {
      return ExtractTextFragments(new PdfContentExtractionContext());
    }

    public PdfTextFragmentCollection ExtractTextFragments(PdfContentExtractionContext context)
    {
      if (context == null)
      {
        throw new ArgumentNullException("context");
      }

      return CopyStream<TextFragmentExtractionParser>(context);
    }

    /// <summary>
    /// Shared text pipeline. T must be TextFragmentParser or a subclass, otherwise the cast through
    /// object throws InvalidCastException. It writes the page's resources and encodings into
    /// context.BuildBuilder and parses all streams as one joined buffer. When
    /// VisualExtractionBounds is set, the bounds and page first go through PageHelper.SearchPlugin,
    /// and afterwards fragments left with no glyphs are dropped. Glyph corners are then mapped
    /// using the crop box, or the media box if there is none, and the page rotation.
    /// </summary>
    private PdfTextFragmentCollection CopyStream<T>(PdfContentExtractionContext context) where T : new()
    {
      PdfTextFragmentCollection result = new PdfTextFragmentCollection(new List<PdfTextFragment>());
      PdfCosArray contentStreams = _page.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;
      if (contentStreams != null)
      {
        if (context.BuildBuilder.Options != null)
        {
          if (context.BuildBuilder.Options.VisualExtractionBounds != null)
          {
            context.BuildBuilder.Options.SearchPlugin = PageHelper.SearchPlugin(context.BuildBuilder.Options.VisualExtractionBounds, _page);
          }
        }
        TextFragmentParser textParser = (TextFragmentParser)(object)new T();
        textParser.SetContentStreamContainer(_page);
        context.BuildBuilder.Resources = _page.ContentStreamContainer;
        context.BuildBuilder.Encodings = _encodings;
        ((PdfContentParser)textParser).Context = context.BuildBuilder;

        // Same joining as in ExtractVisualObjects, for the same token-boundary reason.
        PdfBlockStream combinedContent = new PdfBlockStream();
        for (int i = 0; i < contentStreams.Length; i++)
        {
          PdfCosStream currentContentStream = contentStreams[i] as PdfCosStream;
          if (currentContentStream != null)
          {
            currentContentStream.DecodedStream.WriteTo(combinedContent);
            combinedContent.WriteByte((byte)'\n');
          }
        }

        combinedContent.Position = 0;
        ((PdfContentParser)textParser).ParseContent(combinedContent, true, true);

        if (context.BuildBuilder.Options != null)
        {
          if (context.BuildBuilder.Options.VisualExtractionBounds != null)
          {
            // Walks backwards so that RemoveAt does not shift fragments still waiting to be
            // checked.
            for (int i = textParser.Fragments.Count - 1; i >= 0; i--)
            {
              if (textParser.Fragments[i].Glyphs.Count == 0)
              {
                textParser.Fragments.RemoveAt(i);
              }
            }
          }
        }

        result = new PdfTextFragmentCollection(textParser.Fragments);
        PdfStandardRectangle cropBox = _page.CropBox;
        if (cropBox == null)
        {
          cropBox = _page.MediaBox;
        }
        int rotation = _page.Rotation;
        double minX = cropBox.LLX;
        double minY = cropBox.LLY;
        double maxX = cropBox.URX;
        double maxY = cropBox.URY;

        for (int i = 0; i < result.Count; i++)
        {
          PdfTextFragment fragment = result[i];
          for (int j = 0; j < fragment.Glyphs.Count; j++)
          {
            PdfTextGlyph glyph = fragment.Glyphs[j];
            // Both the glyph outline and its typographic outline go to RebuildControl with the box
            // bounds and rotation.
            for (int k = 0; k < glyph.GlyphCorners.Length; k++)
            {
              PageHelper.RebuildControl(glyph.GlyphCorners[k], minX, minY, maxX, maxY, rotation);
              PageHelper.RebuildControl(glyph.TypographicGlyphCorners[k], minX, minY, maxX, maxY, rotation);
            }
          }

          // Called once per fragment, after all its glyphs have been processed.
          fragment.ShowServer();
        }
      }

      return result;
    }

    public string ExtractText()
    {
      return ExtractText(new PdfContentExtractionContext());
    }

    /// <summary>
    /// Joins the fragment texts in content order; returns an empty string for a page without
    /// fragments.
    /// </summary>
    public string ExtractText(PdfContentExtractionContext context)
    {
      if (context == null)
      {
        throw new ArgumentNullException("context");
      }

      StringBuilder result = new StringBuilder();
      PdfTextFragmentCollection fragments = CopyStream<TextFragmentParser>(context);
      for (int i = 0; i < fragments.Count; i++)
      {
        if (i > 0)
        {
          // A line break needs the top-left (corner 0) and the bottom-left (corner 3) Y values
          // both to differ from the previous fragment's by more than 0.3 times the font size.
          // Otherwise a space is added when the horizontal gap exceeds 0.128 times the font size.
          // With font size 10, Y 700 against 686 on both corners differs by 14, which is over 3,
          // so "\r\n" is added. Equal Y with left X 105 against a previous right X of 103 gives a
          // gap of 2, over 1.28, so a space is added. Because of Math.Abs, overlapping fragments
          // also count as having a gap.
          if (Math.Abs(fragments[i - 1].FragmentCorners[0].Y - fragments[i].FragmentCorners[0].Y) > fragments[i].TransformedFontSize * _lineBoundaryWidthFactor && Math.Abs(fragments[i - 1].FragmentCorners[3].Y - fragments[i].FragmentCorners[3].Y) > fragments[i].TransformedFontSize * _lineBoundaryWidthFactor)
          {
            result.Append("\r\n");
          }
          else if (Math.Abs(fragments[i].FragmentCorners[0].X - fragments[i - 1].FragmentCorners[2].X) > fragments[i].TransformedFontSize * _wordBoundaryWidthFactor)
          {
            // The length test comes first so that an empty fragment also gets the space and
            // Text[0] is never read on it.
            if (fragments[i].Text.Length == 0 || fragments[i].Text[0] != ' ')
            {
              result.Append(" ");
            }
          }
        }
        result.Append(fragments[i].Text);
      }

      return result.ToString();
    }

    public PdfTextLineCollection ExtractTextLines()
    {
      return ExtractTextLines(new PdfContentExtractionContext());
    }

    /// <summary>
    /// Groups consecutive fragments into lines with the same vertical test as ExtractText. At each
    /// break, the fragments collected so far become a line, and that line's SearchPartition
    /// receives the word gap factor.
    /// </summary>
    public PdfTextLineCollection ExtractTextLines(PdfContentExtractionContext context)
    {
      if (context == null)
      {
        throw new ArgumentNullException("context");
      }

      List<PdfTextLine> textLines = new List<PdfTextLine>();
      List<PdfTextFragment> textFragments = new List<PdfTextFragment>();
      PdfTextFragmentCollection fragments = CopyStream<TextFragmentParser>(context);
      for (int i = 0; i < fragments.Count; i++)
      {
        if (i > 0)
        {
          if (Math.Abs(fragments[i - 1].FragmentCorners[0].Y - fragments[i].FragmentCorners[0].Y) > fragments[i].TransformedFontSize * _lineBoundaryWidthFactor && Math.Abs(fragments[i - 1].FragmentCorners[3].Y - fragments[i].FragmentCorners[3].Y) > fragments[i].TransformedFontSize * _lineBoundaryWidthFactor)
          {
            PdfTextLine line = new PdfTextLine();
            line.TextFragments = new PdfTextFragmentCollection(textFragments);
            line.SearchPartition(_wordBoundaryWidthFactor);
            textLines.Add(line);
            textFragments = new List<PdfTextFragment>();
          }
        }

        textFragments.Add(fragments[i]);
      }

      // The last run has no break after it, so it is closed here; a page without fragments yields
      // no lines.
      if (textFragments.Count > 0)
      {
        PdfTextLine line = new PdfTextLine();
        line.TextFragments = new PdfTextFragmentCollection(textFragments);
        line.SearchPartition(_wordBoundaryWidthFactor);
        textLines.Add(line);
      }

      return new PdfTextLineCollection(textLines);
    }

    public PdfTextWordCollection ExtractWords()
    {
      return ExtractWords(new PdfContentExtractionContext());
    }

    /// <summary>
    /// Words are regular-expression matches of non-whitespace runs bounded by word boundaries in
    /// the joined page text. When VisualExtractionBounds is set, only words inside those bounds are
    /// kept.
    /// </summary>
    public PdfTextWordCollection ExtractWords(PdfContentExtractionContext context)
    {
      if (context == null)
      {
        throw new ArgumentNullException("context");
      }

      PdfTextExtractionOptions aux = context.TextExtractionOptions;
      // TextExtractionOptions is cleared for the search and put back afterwards, so on normal
      // return the caller's context is as it was.
      context.TextExtractionOptions = null;
      PdfTextSearchResultCollection searchResult = SearchText(@"(\b[^\s]+\b)", PdfTextSearchOptions.RegExSearch, context);
      context.TextExtractionOptions = aux;

      List<PdfTextWord> words = new List<PdfTextWord>();
      for (int i = 0; i < searchResult.Count; i++)
      {
        PdfTextWord word = new PdfTextWord(searchResult[i].Text);
        word.TextFragments = searchResult[i].TextFragments;
        words.Add(word);
      }

      if (context.TextExtractionOptions != null)
      {
        if (context.TextExtractionOptions.VisualExtractionBounds != null)
        {
          PdfVisualRectangle bounds = context.TextExtractionOptions.VisualExtractionBounds;
          int cornerCountApproval = 0;

          // Loops backwards so that RemoveAt leaves the indices still to visit intact. Without
          // IncludePartialMatches a word survives only when exactly four of its corners lie in the
          // bounds. With it, the first corner inside ends the count and the word is kept. A word
          // with no corner inside is removed either way.
          for (int i = words.Count - 1; i >= 0; i--)
          {
            cornerCountApproval = 0;
            PdfPoint[] wordCorners = words[i].WordCorners;
            for (int j = 0; j < wordCorners.Length; j++)
            {
              if (bounds.IsPointInRectangle(wordCorners[j]))
              {
                cornerCountApproval++;
                if (context.TextExtractionOptions.IncludePartialMatches == true)
                {
                  break;
                }
              }
            }

            if (cornerCountApproval > 0)
            {
              if (context.TextExtractionOptions.IncludePartialMatches == true)
              {
                continue;
              }
            }

            if (cornerCountApproval != 4)
            {
              words.RemoveAt(i);
            }
          }
        }
      }

      return new PdfTextWordCollection(words);
    }

    /// <summary>
    /// Runs a PdfPageTransformer over the page with an OperatorCollectingTransform and returns the
    /// operators it gathered in TestStream.
    /// </summary>
    public PdfContentStreamOperatorCollection ExtractContentStreamOperators()
    {
      OperatorCollectingTransform operatorStore = new OperatorCollectingTransform();
      PdfPageTransformer transformer = new PdfPageTransformer(_page);
      transformer.ApplyTransform(operatorStore);
      return operatorStore.TestStream;
    }

    /// <summary>
    /// Defaults to a plain case-insensitive search.
    /// </summary>
    public PdfTextSearchResultCollection SearchText(string text)
    {
      return SearchText(text, PdfTextSearchOptions.CaseInsensitiveSearch);
    }

    public PdfTextSearchResultCollection SearchText(string text, PdfTextSearchOptions searchOptions)
    {
      return SearchText(text, searchOptions, new PdfContentExtractionContext());
    }

    /// <summary>
    /// Joins fragment text as ExtractText does, except that a line break becomes one space, or
    /// nothing when IgnoreNewLineSpace is set. It records each fragment's start offset and maps
    /// every match back to fragments and glyphs. Each result holds sub-fragments cut to the matched
    /// glyphs, which may span several fragments. Throws for a null or empty search text.
    /// </summary>
    public PdfTextSearchResultCollection SearchText(string text, PdfTextSearchOptions searchOptions, PdfContentExtractionContext context)
    {
      if (context == null)
      {
        throw new ArgumentNullException("context");
      }

      if (text == null || text.Length == 0)
      {
        throw new ArgumentException("text cannot be null or empty");
      }

      List<PdfTextSearchResult> result = new List<PdfTextSearchResult>();
      StringBuilder extractedText = new StringBuilder();
      PdfTextFragmentCollection textFragments = ExtractTextFragments(context);
      // Start offset of each fragment in extractedText, plus one extra slot for an end marker.
      int[] textFragmentCumPosition = new int[textFragments.Count + 1];
      for (int i = 0; i < textFragments.Count; i++)
      {
        if (i > 0)
        {
          if (Math.Abs(textFragments[i - 1].FragmentCorners[0].Y - textFragments[i].FragmentCorners[0].Y) > textFragments[i].TransformedFontSize * _lineBoundaryWidthFactor && Math.Abs(textFragments[i - 1].FragmentCorners[3].Y - textFragments[i].FragmentCorners[3].Y) > textFragments[i].TransformedFontSize * _lineBoundaryWidthFactor)
          {
            if ((searchOptions & PdfTextSearchOptions.IgnoreNewLineSpace) == 0)
            {
              extractedText.Append(" ");
            }
          }
          else if (Math.Abs(textFragments[i].FragmentCorners[0].X - textFragments[i - 1].FragmentCorners[2].X) > textFragments[i].TransformedFontSize * _wordBoundaryWidthFactor)
          {
            if (textFragments[i].Text.Length == 0 || textFragments[i].Text[0] != ' ')
            {
              extractedText.Append(" ");
            }
          }
        }

        textFragmentCumPosition[i] = extractedText.Length;
        extractedText.Append(textFragments[i].Text);
      }

      // End marker so that the scan below stops no later than the last fragment for any match
      // starting before this offset.
      textFragmentCumPosition[textFragments.Count] = 999999999;
      string copyExtractedText = extractedText.ToString();
      List<string> matches = new List<string>();
      List<int> matchIndexes = new List<int>();
      CopyAction(copyExtractedText, text, searchOptions, matches, matchIndexes);

      int indexToEval = 0;
      int textFragmentsPosition = 0;
      int glyphArrayPosition = 0;
      string textToFind = "";

      for (int i = 0; i < matches.Count; i++)
      {
        indexToEval = matchIndexes[i];
        // For a plain search the match is the search string as CopyAction stored it, lowercased
        // unless the search is case-sensitive, so the result text can differ in case from the page
        // text.
        text = matches[i];
        textToFind = text.ToLower();
        // Finds the first fragment starting after the match index and steps back one. With "Hello"
        // at 0 and "World" at 6 (a space was inserted), index 7 stops at slot 2 and resolves to
        // fragment 1, offset 1.
        for (textFragmentsPosition = 0; indexToEval >= textFragmentCumPosition[textFragmentsPosition]; textFragmentsPosition++) { }

        textFragmentsPosition = textFragmentsPosition - 1;
        indexToEval = indexToEval - textFragmentCumPosition[textFragmentsPosition];
        // When a fragment's glyph count differs from its text length, glyphs do not each hold one
        // character. The offset is then turned into a glyph index by appending glyph texts until
        // their length reaches it. Otherwise glyph and character indices are the same.
        if (textFragments[textFragmentsPosition].Glyphs.Count != textFragments[textFragmentsPosition].Text.Length && indexToEval > 0)
        {
          StringBuilder tempUnderlier = new StringBuilder();
          PdfTextGlyphCollection glyphArray = textFragments[textFragmentsPosition].Glyphs;
          glyphArrayPosition = 0;
          for (glyphArrayPosition = 0; glyphArrayPosition < glyphArray.Count; glyphArrayPosition++)
          {
            if (indexToEval <= tempUnderlier.Length)
            {
              break;
            }

            tempUnderlier.Append(glyphArray[glyphArrayPosition].Text);
          }
        }
        else
        {
          glyphArrayPosition = indexToEval;
        }

        int startGlyph = glyphArrayPosition;
        int currentItem = 0;
        List<PdfTextFragment> resultingTextFragments = new List<PdfTextFragment>();
        // Consumes glyphs until the match is used up. Each glyph's text is looked up in the
        // lowercased match from the current position. A multi-character glyph that is not found is
        // shortened from its end until it is found or one character remains. Because IndexOf may
        // skip ahead, the spaces inserted between fragments, which have no glyph, are passed over.
        while (currentItem < text.Length && glyphArrayPosition < textFragments[textFragmentsPosition].Glyphs.Count)
        {
          string currentChar = textFragments[textFragmentsPosition].Glyphs[glyphArrayPosition].Text.ToLower();
          int index = textToFind.IndexOf(currentChar, currentItem, StringComparison.OrdinalIgnoreCase);
          while (index == -1 && currentChar.Length > 1)
          {
            currentChar = currentChar.Substring(0, currentChar.Length - 1);
            index = textToFind.IndexOf(currentChar, currentItem, StringComparison.OrdinalIgnoreCase);
          }

          currentItem = index + currentChar.Length;
          glyphArrayPosition = glyphArrayPosition + 1;
          // When the run leaves a fragment, the glyphs consumed so far are cut from it with
          // AllocateAspect, and matching continues at glyph 0 of the next fragment.
          if (glyphArrayPosition >= textFragments[textFragmentsPosition].Glyphs.Count)
          {
            PdfTextFragment textFragment = textFragments[textFragmentsPosition].AllocateAspect(startGlyph, glyphArrayPosition - startGlyph);
            resultingTextFragments.Add(textFragment);
            textFragmentsPosition = textFragmentsPosition + 1;
            startGlyph = 0;
            glyphArrayPosition = 0;
          }
        }

        // Cuts the rest of the match from the fragment where consumption stopped, but only if at
        // least one glyph was consumed there.
        if (startGlyph != glyphArrayPosition)
        {
          PdfTextFragment textFragment = textFragments[textFragmentsPosition].AllocateAspect(startGlyph, glyphArrayPosition - startGlyph);
          resultingTextFragments.Add(textFragment);
        }

        // If no glyph was consumed at all, the whole fragment at the current position is used for
        // the match.
        if (resultingTextFragments.Count == 0)
        {
          resultingTextFragments.Add(textFragments[textFragmentsPosition]);
        }

        PdfTextSearchResult searchResult = new PdfTextSearchResult(text);
        searchResult.TextFragments = new PdfTextFragmentCollection(resultingTextFragments);
        result.Add(searchResult);
      }

      return new PdfTextSearchResultCollection(result);
    }

    /// <summary>
    /// Fills matches and matchIndexes in parallel with each hit of search in input, in order of
    /// position.
    /// </summary>
    private void CopyAction(string input, string search, PdfTextSearchOptions searchOption, List<string> matches, List<int> matchIndexes)
    {
      // Regex path: the pattern uses no options, so the case and whole-word flags are not applied,
      // and the match text and index come directly from each Match.
      if ((searchOption & PdfTextSearchOptions.RegExSearch) == PdfTextSearchOptions.RegExSearch)
      {
        Regex regex = new Regex(search, RegexOptions.None);
        MatchCollection matchCollection = regex.Matches(input);
        for (int i = 0; i < matchCollection.Count; i++)
        {
          matches.Add(matchCollection[i].Value);
          matchIndexes.Add(matchCollection[i].Index);
        }
      }
      else
      {
        // Plain path: both strings are lowercased unless CaseSensitiveSearch is set.
        if ((searchOption & PdfTextSearchOptions.CaseSensitiveSearch) == 0)
        {
          input = input.ToLower();
          search = search.ToLower();
        }

        int nextIndex = input.IndexOf(search);
        bool match = true;
        while (nextIndex != -1)
        {
          match = true;
          // Whole-word check: the characters just before and after the hit must not be letters or
          // digits, and the start or end of the text counts as a boundary.
          if ((searchOption & PdfTextSearchOptions.WholeWordSearch) == PdfTextSearchOptions.WholeWordSearch)
          {
            if (nextIndex > 0)
            {
              match = match && !Char.IsLetterOrDigit(input[nextIndex - 1]);
            }

            if (nextIndex + search.Length < input.Length)
            {
              match = match && !Char.IsLetterOrDigit(input[nextIndex + search.Length]);
            }
          }

          if (match)
          {
            // The stored match is the search string, not the slice of the page text.
            matches.Add(search);
            matchIndexes.Add(nextIndex);
          }

          // The search resumes after the hit's end, so overlapping hits are skipped: "aa" in "aaa"
          // yields only index 0.
          nextIndex = input.IndexOf(search, nextIndex + search.Length);
        }
      }
    }
  }
}
