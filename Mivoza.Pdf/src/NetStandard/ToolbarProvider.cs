/*
 * Processes a content stream for Bates-number marked content in one of two modes, chosen by
 * DetachMethod. In collect mode it records the non-empty /Contents string of each BDC properties
 * dictionary whose /Subtype is /BatesN. In that mode it also recurses into form XObjects through
 * child parsers that share formChain, and it skips over inline image data. In removal mode it
 * copies each operator's raw bytes into ShowView, leaving out everything from a /BatesN BDC
 * through its matching EMC. Only the kept operators reach the base handler.
 */
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using System;
using System.Collections.Generic;

namespace Mivoza.Pdf.NetStandard
{
  internal class ToolbarProvider : PdfContentParser
  {
    private bool removeBates;
    /// <summary>
    /// Scratch buffer of 16 KB used to copy operator bytes into firstContents.
    /// </summary>
    private byte[] buf;
    private PdfBlockStream firstContents;
    /// <summary>
    /// Nesting depth inside a /BatesN scope: 0 outside it, 1 after the opening BDC, raised by each
    /// nested BMC or BDC and lowered by each EMC.
    /// </summary>
    private int markedContentDepth;
    /// <summary>
    /// Stream offset of the opening /BatesN BDC, or -1 when no scope is open; only its sign is
    /// tested.
    /// </summary>
    private long markedContentScopeStart;
    private List<String> batesTexts;
    private HashSet<PdfCosStream> formChain;

    internal ToolbarProvider()
    {
      this.batesTexts = new List<String>();
      this.formChain = new HashSet<PdfCosStream>();
      this.firstContents = new PdfBlockStream();
      this.buf = new byte[1024 * 16];
      this.markedContentDepth = 0;
      this.markedContentScopeStart = -1;
    }

    internal bool DetachMethod
    {
      get { return this.removeBates; }
      set { this.removeBates = value; }
    }

    internal PdfBlockStream ShowView
    {
      get { return this.firstContents; }
      set { this.firstContents = value; }
    }

    internal List<String> ClearWindow
    {
      get { return this.batesTexts; }
    }

    public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
    {
      if (this.removeBates == true)
      {
        this.ViewBookmark(op, doubleOperands, objectOperands);
      }
      else
      {
        this.BatchBuildAddin(op, doubleOperands, objectOperands);
      }
    }

    internal void BatchBuildAddin(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
    {
      if (op == PdfContentStreamOperatorType.DisplayXObject)
      {
        PdfCosName registryObj = objectOperands[0] as PdfCosName;
        PdfCosStream xObj = this.FindXObjectInResources(this.context as PdfCosDictionary, registryObj);
        if (xObj != null)
        {
          string subType = xObj.SelectSolution("/Subtype", "");
          if (subType == "/Form" && !this.formChain.Contains(xObj))
          {
            // The child gathers into its own lists and its own ShowView; only its Bates texts are
            // copied back.
            ToolbarProvider parser = new ToolbarProvider();
            parser.formChain = this.formChain;
            // Adding the form before its parse and removing it in finally skips self-referencing
            // forms while still allowing repeated separate uses.
            this.formChain.Add(xObj);
            xObj[PdfNames.Parent] = this.context as PdfCosDictionary;

            try
            {
              parser.Context = xObj;
              parser.DetachMethod = this.removeBates;
              parser.ParseContent(xObj.DecodedStream, false, true);
            }
            finally
            {
              this.formChain.Remove(xObj);
            }

            xObj[PdfNames.Parent] = null;

            for (int i = 0; i < parser.ClearWindow.Count; i++)
            {
              this.batesTexts.Add(parser.ClearWindow[i]);
            }
          }
        }
      }
      else if (op == PdfContentStreamOperatorType.BeginImage)
      {
        // Collect mode has to step over inline image data itself. After the BI dictionary is read,
        // one separator byte after ID is consumed, plus the LF of a CR LF pair, and then bytes are
        // scanned up to EI.
        this.timerMap.ProcessControl(this.workBuffer, 0, 0);

        int offset = this.timerMap.ClearDialog.ReadByte();
        if (offset == '\r')
        {
          if (this.timerMap.ClearDialog.Peek() == '\n')
          {
            offset = this.timerMap.ClearDialog.ReadByte();
          }
        }

        int back = 0;
        while (offset != -1)
        {
          // EI ends the scan only when followed by whitespace and preceded by whitespace, '>' or
          // '~'; e.g. the bytes "A>EI\n" stop the scan with the stream just after the I.
          if (offset == 'E')
          {
            offset = this.timerMap.ClearDialog.ReadByte();
            if (offset == 'I')
            {
              if (AddinCollection.IsWhiteSpaceCharacter(this.timerMap.ClearDialog.Peek()) == true)
              {
                if (AddinCollection.IsWhiteSpaceCharacter(back) == true || back == '>' || back == '~')
                {
                  break;
                }
              }
            }
          }
          back = offset;
          offset = this.timerMap.ClearDialog.ReadByte();
        }
      }
      else if (op == PdfContentStreamOperatorType.BeginMarkedContentPropertyList)
      {
        // The properties dictionary is BDC's second operand; a name operand referring to a
        // resource fails the cast and is ignored.
        if (objectOperands.Count > 1)
        {
          PdfCosDictionary propsObj = objectOperands[1] as PdfCosDictionary;
          if (propsObj != null)
          {
            string type = propsObj.SelectSolution("/Subtype", "");
            if (type == "/BatesN")
            {
              string name = propsObj.SelectSolution("/Contents", "");
              if (name != "")
                this.batesTexts.Add(name);
            }
          }
        }
      }
    }

    internal void ViewBookmark(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
    {
      // Span of the current operator between the parser's start and end indices, captured before
      // the stream is repositioned below.
      long length = this.operatorEndIndex - this.operatorStartIndex;

      if (op == PdfContentStreamOperatorType.BeginMarkedContentPropertyList)
      {
        // Inside a scope, any BDC only deepens nesting so that its EMC is matched; outside a
        // scope, only a /BatesN BDC opens one.
        if (this.markedContentDepth > 0)
        {
          this.markedContentDepth++;
        }
        else
        {
          if (objectOperands.Count > 1)
          {
            PdfCosDictionary propsObj = objectOperands[1] as PdfCosDictionary;
            if (propsObj != null)
            {
              string type = propsObj.SelectSolution("/Subtype", "");
              if (type == "/BatesN")
              {
                this.markedContentDepth++;
                this.markedContentScopeStart = this.operatorStartIndex;
              }
            }
          }
        }
      }
      else if (op == PdfContentStreamOperatorType.BeginMarkedContent)
      {
        // A BMC outside a scope leaves depth at 0 and is copied.
        if (this.markedContentDepth > 0)
        {
          this.markedContentDepth++;
        }
      }
      else if (op == PdfContentStreamOperatorType.EndMarkedContent)
      {
        if (this.markedContentDepth > 0)
        {
          this.markedContentDepth--;
        }
      }

      // Example: a /BatesN BDC takes depth to 1 and a Tj inside is dropped; a BMC makes it 2 and
      // an EMC 1. The final EMC returns depth to 0, but because a scope start is recorded it is
      // dropped as well and the start is reset to -1. An EMC outside any scope is copied as usual.
      if (this.markedContentDepth == 0)
      {
        if (op != PdfContentStreamOperatorType.EndMarkedContent || (op == PdfContentStreamOperatorType.EndMarkedContent && this.markedContentScopeStart < 0))
        {
          // Dropped operators never reach the base handler, so whatever it would do with them is
          // not applied.
          base.HandleOperator(op, doubleOperands, objectOperands);

          // Rewinds to the operator start and copies its bytes in chunks no larger than buf; after
          // a full copy the stream is back at the operator end.
          this.timerMap.ClearDialog.Position = this.operatorStartIndex;
          while (length > 0)
          {
            int max = (int)Math.Min(length, this.buf.Length);
            max = this.timerMap.ClearDialog.Read(this.buf, 0, max);
            this.firstContents.Write(this.buf, 0, max);
            length -= max;
          }
        }

        if (op == PdfContentStreamOperatorType.EndMarkedContent && this.markedContentScopeStart >= 0)
        {
          this.markedContentScopeStart = -1;
        }
      }
    }
  }
}
