/*
 * Walks a page or form content stream and collects a PdfVisualImage for each image XObject and
 * inline image it meets. It keeps its own graphics-state stack through q, Q and cm, so each
 * image's corners can be mapped from the unit square by the current transformation matrix. A child
 * LineSerializer parses each form XObject, starting from the current state. The child shares the
 * formChain set to skip forms already being parsed, and its images are appended to this list
 * afterwards. Callers set FreeMenuItem before parsing to choose full decoding or dictionary values
 * only.
 */
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Imaging;
using System.Collections.Generic;

namespace Mivoza.Pdf.NetStandard
{
  internal class LineSerializer : PdfContentParser
  {
    /// <summary>
    /// When true, image XObjects are decoded through PdfImageDecoder; the flag is also passed to
    /// HandleInlineImage and copied into child parsers.
    /// </summary>
    private bool decodeImages;
    private List<PdfVisualImage> images;
    /// <summary>
    /// Form streams being parsed on the current recursion path; nested child parsers share this
    /// same set object.
    /// </summary>
    private HashSet<PdfCosStream> formChain;

    internal LineSerializer()
    {
      this.images = new List<PdfVisualImage>();
      this.formChain = new HashSet<PdfCosStream>();
    }

    /// <summary>
    /// Used for form XObjects, so the child starts from the drawing state in force where the form
    /// was invoked.
    /// </summary>
    internal LineSerializer(PdfGraphicsState initialState)
      : base(initialState)
    {
      this.images = new List<PdfVisualImage>();
      this.formChain = new HashSet<PdfCosStream>();
    }

    internal bool FreeMenuItem
    {
      get { return this.decodeImages; }
      set { this.decodeImages = value; }
    }

    /// <summary>
    /// Returns the live list rather than a copy, so a parent can read a child's images once the
    /// child has parsed.
    /// </summary>
    internal List<PdfVisualImage> ViewDatabase
    {
      get { return this.images; }
    }



    public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
    {
      if (op == PdfContentStreamOperatorType.SaveGraphicsState)
      {
        // q pushes a new state built from the top one, so changes made inside a q...Q pair are
        // dropped by the matching pop.
        PdfGraphicsState s = this.graphicsState.Peek();
        this.graphicsState.Push(new PdfGraphicsState(s));
      }

      else if (op == PdfContentStreamOperatorType.RestoreGraphicsState)
      {
        PdfGraphicsState s = this.graphicsState.Pop();
      }

      else if (op == PdfContentStreamOperatorType.ConcatenateMatrix)
      {
        // The six matrix values come from indices 1 through 6 of doubleOperands and are multiplied
        // into the top state's CTM in place.
        PdfMatrix m = new PdfMatrix(doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4], doubleOperands[5], doubleOperands[6]);
        this.graphicsState.Peek().CTM.Multiply(m);
      }

      else if (op == PdfContentStreamOperatorType.DisplayXObject)
      {
        PdfCosName registryObj = objectOperands[0] as PdfCosName;
        PdfCosStream xObj = this.FindXObjectInResources(this.context as PdfCosDictionary, registryObj);
        if (xObj != null)
        {
					PdfGraphicsState state = this.graphicsState.Peek();
					string subType = xObj.SelectSolution("/Subtype", "");
					if (subType == "/Image")
					{
						PdfVisualImage image = null;
						if (this.decodeImages == true)
						{
							image = PdfImageDecoder.Decode(xObj, false, true, null);
						}
						else
						{
							image = new PdfVisualImage();
							// Without decoding, values missing from the dictionary keep defaults:
							// 0 bits per component, no color space and not a mask.
							image.BitsPerComponent = xObj.InsertDrive(PdfNames.BitsPerComponent, 0);
							PdfCosObject registry = xObj[PdfNames.ColorSpace];
							if (registry != null)
							{
								image.ColorSpace = PdfColorSpace.CreateFromCosColorSpace(registry);
							}
							image.IsImageMask = xObj.GetKeyValueAsBool(PdfNames.ImageMask, false);
							image.CosStream = xObj;
						}

						image.ImageID = registryObj.Value;
						// An image fills the unit square in its own space, so transforming the
						// four corners by the CTM gives its placement; e.g. CTM [200 0 0 100 50
						// 50] maps (1,1) to (250,150).
						PdfPoint[] points = new PdfPoint[] { new PdfPoint(0, 0),new PdfPoint(1, 0),new PdfPoint(1, 1),new PdfPoint(0, 1)};

						state.CTM.TransformPoints(points);

						image.ImageCorners = points;

						image.Width = xObj.InsertDrive("/Width", 0);
						image.Height = xObj.InsertDrive("/Height", 0);

						// DPI compares pixel count with displayed size at 72 units per inch; e.g.
						// 300 pixels shown across 150 units gives 144. A zero display size leaves
						// the DPI untouched rather than dividing by zero.
						if (image.DisplayWidth != 0)
						{
							image.DpiX = image.Width * 72 / image.DisplayWidth;
						}

						if (image.DisplayHeight != 0)
						{
							image.DpiY = image.Height * 72 / image.DisplayHeight;
						}

						this.images.Add(image);
					}
					else if (subType == "/Form" && !this.formChain.Contains(xObj))
					{
						// A form is parsed only when it is not already in formChain, which stops a
						// form that draws itself, directly or through nested forms, from recursing
						// without end. When /Matrix is present, it is multiplied into a new state
						// built from the current one.
						PdfCosArray matrix = xObj[PdfNames.Matrix] as PdfCosArray;
						if (matrix != null)
						{
							PdfMatrix innerMatrix = new PdfMatrix(matrix.ReplaceContext());
							state = new PdfGraphicsState(state);
							state.CTM.Multiply(innerMatrix);
						}
						LineSerializer cparser = new LineSerializer(state);
						// The shared set lets nested children see every form on the path; removing
						// the entry in finally lets later, separate uses of the same form still be
						// parsed.
						cparser.formChain = this.formChain;
						this.formChain.Add(xObj);
						// The form's /Parent points at this parser's context during the child
						// parse and is reset to null afterwards.
						xObj[PdfNames.Parent] = this.context as PdfCosDictionary;
						try
						{
							cparser.Context = xObj;
							cparser.FreeMenuItem = this.decodeImages;
							cparser.ParseContent(xObj.DecodedStream, false, true);
						}
						finally
						{
							this.formChain.Remove(xObj);
						}
						xObj[PdfNames.Parent] = null;

						// Child images are appended once the whole form is parsed, so they sit
						// after the images drawn earlier in the outer stream.
						for (int i = 0; i < cparser.ViewDatabase.Count; i++)
						{
							this.images.Add(cparser.ViewDatabase[i]);
						}
					}
				}
			}

      else if (op == PdfContentStreamOperatorType.BeginImage)
      {
        // Reads the inline image dictionary that sits between BI and ID.
        PdfCosDictionary props = this.timerMap.ProcessControl(this.workBuffer, 0, 0);

        PdfVisualImage image = new PdfVisualImage();
        image.ImageID = null;
        PdfPoint[] points = new PdfPoint[] { new PdfPoint(0, 0),new PdfPoint(1, 0),new PdfPoint(1, 1),new PdfPoint(0, 1)};

        this.graphicsState.Peek().CTM.TransformPoints(points);

        image.ImageCorners = points;

        // Inline images may use the short keys /W, /H, /CS and /BPC; a zero or missing full key
        // falls back to the short one.
        image.Width = props.InsertDrive("/Width", 0);
        if (image.Width == 0)
        {
          image.Width = props.InsertDrive("/W", 0);
        }

        image.Height = props.InsertDrive("/Height", 0);
        if (image.Height == 0)
        {
          image.Height = props.InsertDrive("/H", 0);
        }


        if (image.DisplayWidth != 0)
        {
          image.DpiX = image.Width * 72 / image.DisplayWidth;
        }

        if (image.DisplayHeight != 0)
        {
          image.DpiY = image.Height * 72 / image.DisplayHeight;
        }

        // One byte after ID is consumed as its separator, plus the LF of a CR LF pair, so
        // HandleInlineImage starts at the first data byte.
        if (this.timerMap.ClearDialog.ReadByte() == '\r')
        {
          if (this.timerMap.ClearDialog.Peek() == '\n')
          {
            int br = this.timerMap.ClearDialog.ReadByte();
          }
        }

        // If HandleInlineImage returns an image, its stream, color space and bit depth are taken;
        // otherwise color space and bit depth come from the dictionary and ImageStream stays
        // unset.
        PdfVisualImage i = this.HandleInlineImage(new PdfContentStreamContainer(this.context as PdfCosDictionaryContainer), props, this.decodeImages);

        if (i != null)
        {
          image.ImageStream = i.ImageStream;
          image.ColorSpace = i.ColorSpace;
          image.BitsPerComponent = i.BitsPerComponent;
        }
        else
        {

          PdfCosObject registry = props[PdfNames.ColorSpace];
          if (registry == null)
          {
            registry = props["/CS"];
          }

          if (registry != null)
          {
            image.ColorSpace = PdfColorSpace.CreateFromCosColorSpace(registry);
          }

          image.BitsPerComponent = props.InsertDrive(PdfNames.BitsPerComponent, 0);
          if (image.BitsPerComponent == 0)
          {
            image.BitsPerComponent = props.InsertDrive("/BPC", 0);
          }

        }

        this.images.Add(image);

      }


    }
  }
}
