/*
 * Tokenizes a PDF content stream and passes each operator, with the operands gathered since the
 * previous operator, to a virtual HandleOperator that derived classes override. ParseContent
 * drives the loop: numbers go into a counted double array, and names, strings, arrays and
 * dictionaries go into an object list, with both emptied after each operator call. The protected
 * helpers check operand counts and apply single operators to a PdfGraphicsState, covering colour,
 * line, text-matrix and text-state settings. HandleInlineImage reads an inline image and moves the
 * shared object parser past its data. That parser exists only while ParseContent runs, so
 * HandleInlineImage works only from inside a HandleOperator callback.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Graphics.Text;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Base parser whose own code only tokenizes and keeps operand buffers; what each operator does
    /// is decided by overrides of HandleOperator and HandleEndParsing.
    /// </summary>
    public class PdfContentParser
            {
           /// <summary>
           /// Container handed in by the constructors and kept for derived classes; the tokenizing
           /// loop itself does not read it.
           /// </summary>
           protected PdfContentStreamContainer contentStreamContainer;
 
           /// <summary>
           /// Graphics-state stack; each constructor seeds it with exactly one entry, and
           /// BuildXmlFile replaces the whole stack with a single given state.
           /// </summary>
           protected Stack<PdfGraphicsState> graphicsState;
           /// <summary>
           /// Object parser over the stream currently being parsed; ParseContent creates it at the
           /// start and sets it back to null at the end, and HandleInlineImage reads image data
           /// through it.
           /// </summary>
           internal PdfObjectParser nameAvailable;
           /// <summary>
           /// Set by Stop and read once per token by ParseContent; volatile so a Stop call from
           /// another thread is seen by the running loop.
           /// </summary>
           volatile bool stopRequested = false;
           /// <summary>
           /// Opaque object exposed through Context; this class only stores it.
           /// </summary>
           protected object context;
           /// <summary>
           /// Stream positions around the current operator: when an operator keyword is read, the
           /// start takes the previous end and the end takes the position just after the keyword,
           /// so the pair spans from after the previous operator to after this one.
           /// </summary>
           protected long operatorStartIndex = 0;
           protected long operatorEndIndex = 0;
         
 
           /// <summary>
           /// Non-numeric operands (names, strings, arrays, dictionaries) collected since the last
           /// operator; the list object is reused and cleared after every HandleOperator call.
           /// </summary>
           List<PdfCosObject> operandObjects = new List<PdfCosObject>();
         
           /// <summary>
           /// Counted buffer of numeric operands: slot 0 holds the count and slots 1 to 256 hold
           /// the values, so at most 256 numbers can precede one operator.
           /// </summary>
           double[] numericOperands = new double[257];
           /// <summary>
           /// Scratch buffer that every token is read into; it is reused for the next token, so
           /// anything kept from it must be copied out first.
           /// </summary>
           protected byte[] workBuffer = new byte[1048576];
        
           [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
           public PdfContentParser(PdfContentStreamContainer contentStreamContainer)
           {
                  // The stack starts with one fresh state, so a handler can look at the top entry
                  // before any save operator has run.
                  this.graphicsState = new Stack<PdfGraphicsState>();
                  this.graphicsState.Push(new PdfGraphicsState());
                  this.numericOperands[0] = 0;
                  this.contentStreamContainer = contentStreamContainer;
           }
        
           [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
           public PdfContentParser(PdfContentStreamContainer contentStreamContainer, PdfGraphicsState initialGraphicsState)
           {
                  this.graphicsState = new Stack<PdfGraphicsState>();
                  // Pushes a new state built from the given one, so the caller's object is not
                  // itself the one placed on the stack.
                  this.graphicsState.Push(new PdfGraphicsState(initialGraphicsState));
                  this.numericOperands[0] = 0;
                  this.contentStreamContainer = contentStreamContainer;
           }
 
           /// <summary>
           /// Caller-supplied object kept for derived handlers; get and set only store and return
           /// it.
           /// </summary>
           [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
           public object Context { get { return context; } set { context = value; } }

           /// <summary>
           /// Reads tokens until end of stream, end of file or a Stop request, collecting operands
           /// and calling HandleOperator at each operator keyword. Passing false for
           /// clearOperandsList keeps operands left from an earlier call, so they join the first
           /// operator of this stream. HandleEndParsing runs only when notifyEndParsing is true and
           /// no stop was requested. An invalid token throws PdfInvalidPageContentException, and so
           /// does a 257th number before one operator.
           /// </summary>
           [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
           public void ParseContent(PdfStream stream, bool clearOperandsList, bool notifyEndParsing)
           {
                  int currentSectorSize = 0;
                  bool isContentEnd = false;
         
                  // Positions are relative to this stream, so they restart at zero for each call.
                  operatorStartIndex = operatorEndIndex = 0;
 
                  // Resetting slot 0 to zero is enough to empty the numeric buffer; older values
                  // beyond the count are overwritten as new numbers arrive.
                  if (clearOperandsList)
                  {
                           this.operandObjects.Clear();
                           this.numericOperands[0] = 0;
                  }
 
                  PdfCosObject operand = null;
 
                  // A new object parser is made for each call and is shared with HandleInlineImage
                  // through the field.
                  nameAvailable = new PdfObjectParser(stream);
 
                  while (isContentEnd == false)
                  {
                           // Checked before each token, so a Stop takes effect after the current
                           // token and its operator call finish. Nothing in this method clears the
                           // flag, so after a Stop any later call returns at once.
                           if (stopRequested == true)
                           {
                                  break;
                           }
 
                           PdfObjectTokenType tokenType;
                           // The return value is the token's byte length in workBuffer, and a
                           // negative value marks an unreadable token.
                           currentSectorSize = nameAvailable.Tokenizer.ReadToken(workBuffer, out tokenType);
 
                           if (currentSectorSize < 0)
                           {
                                  // Rereads up to 32 bytes starting 16 bytes before the current
                                  // position (clamped at 0) and puts them into the exception
                                  // message as UTF-8 text. This moves the stream position, but the
                                  // method throws right after.
                                  long position = stream.Position - 16;
                                  if(position < 0)
                                  {
                                    position = 0;
                                  }
                                  // Fewer than 32 bytes may be read near the end of the stream;
                                  // the decode uses bytesRead, so only real bytes appear in the
                                  // message.
                                  byte[] newBuffer = new byte[32];
                                  stream.Position = position;
                                  int bytesRead = stream.Read(newBuffer, 0, newBuffer.Length);
                                  string str = System.Text.Encoding.UTF8.GetString(newBuffer, 0, bytesRead);
 
                                  throw new PdfInvalidPageContentException("Invalid token in page content stream.\r\n" + str);
                           }
 
                           switch (tokenType)
                           {
                                  // Either token ends the loop normally, so HandleEndParsing may
                                  // still run below.
                                  case PdfObjectTokenType.EndStream:
                                  case PdfObjectTokenType.EndOfFile:
                                         {
                                                isContentEnd = true;
                                                break;
                                         }
 
                                  case PdfObjectTokenType.ArrayStart:
                                         {
                                                // The start token has been consumed, and the object
                                                // parser reads the rest of the array or dictionary,
                                                // using workBuffer as scratch.
                                                operand = nameAvailable.ReadArray(workBuffer, 0L, 0);
                                                this.operandObjects.Add(operand);
                                                break;
                                         }
 
                                  case PdfObjectTokenType.DictionaryStart:
                                         {
                                                operand = nameAvailable.ReadDictionary(workBuffer, 0L, 0);
                                                this.operandObjects.Add(operand);
                                                break;
                                         }
 
                                  case PdfObjectTokenType.Name:
                                         {
                                                // The token bytes hold the name without its slash,
                                                // so "/" is added before the lookup; a token "F1" is
                                                // looked up as "/F1".
                                                string str = @"/" + WinAnsiEncoding.DeployMenuItem.DisconnectServer(workBuffer, 0, currentSectorSize);
                                                operand = PdfNames.GetMatchingName(str);
 
                                                this.operandObjects.Add(operand);
                                                break;
                                         }
 
                                  case PdfObjectTokenType.Integer:
                                  case PdfObjectTokenType.Real:
                                         {
                                                // With the count at 255 the test is 256 >= 257,
                                                // which is false, so the 256th number is stored in
                                                // slot 256; with the count at 256 the test is true
                                                // and the 257th number throws.
                                                if ((int)numericOperands[0] + 1 >= numericOperands.Length)
                                                {
                                                       throw new PdfInvalidPageContentException("Too many operands in page content stream.");
                                                }
 
                                                // Count first, then store: the first number after an
                                                // operator goes to slot 1, the second to slot 2, and
                                                // so on.
                                                numericOperands[0]++;
                                                numericOperands[(int)numericOperands[0]] = PdfValueConverter.ParseNumber(workBuffer, 0, currentSectorSize);
 
                                                break;
                                         }
 
                                  case PdfObjectTokenType.String:
                                         {
                                                // The bytes are copied because workBuffer is
                                                // overwritten by the next token.
                                                byte[] data = new byte[currentSectorSize];
                                                Array.Copy(workBuffer, data, currentSectorSize);
                 
                                                operand = new PdfCosString();
                                                (operand as PdfCosString).BinaryValue = data;
                                                this.operandObjects.Add(operand);
 
                                                break;
                                         }
 
                                  case PdfObjectTokenType.OtherKeyword:
                                         {
                                                // For "1 0 0 1 72 700 cm" the start becomes the end
                                                // of the previous operator and the end becomes the
                                                // position just after "cm".
                                                operatorStartIndex = operatorEndIndex;
                                                operatorEndIndex = stream.Position;
                                                // Maps the keyword bytes to an operator type; the
                                                // result is passed on without checks, so handlers
                                                // decide what an unknown keyword means.
                                                PdfContentStreamOperatorType op = PdfContentStreamOperator.RebuildReference(workBuffer, currentSectorSize);
 
                                                // Both buffers are passed by reference and are reset
                                                // right after this call, so a handler must copy any
                                                // operand it keeps past its return.
                                                this.HandleOperator(op, numericOperands, operandObjects);
                                                // Numbers and other objects sit in separate buffers,
                                                // so a handler sees how many of each came before the
                                                // operator but not how they were interleaved.
                                                this.operandObjects.Clear();
                                                numericOperands[0] = 0;
 
                                                break;
                                         }
                           }
                  }
 
 
                  // A stopped parse skips the end notification, even when the caller asked for it.
                  if (notifyEndParsing && stopRequested == false)
                  {
                           HandleEndParsing();
                  }
 
                  // Clearing the field means HandleInlineImage can only read image data while this
                  // method is running.
                  nameAvailable = null;
           }
        
           /// <summary>
           /// Called once for each operator keyword. doubleOperands[0] is the count of numbers in
           /// slots 1 onward, and objectOperands holds the other operands in the order they were
           /// read. The base version does nothing.
           /// </summary>
           [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
           public virtual void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
           {
                  // Must be implemented in derived class
           }
 
           /// <summary>
           /// Called after the token loop when ParseContent was asked to notify and was not
           /// stopped.
           /// </summary>
           [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
           public virtual void HandleEndParsing()
           {
                  // Can be implemented in derived class
           }
 
           /// <summary>
           /// Only sets the flag; the loop sees it before reading its next token.
           /// </summary>
           [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
           public void Stop()
           {
                  stopRequested = true;
           }
 
           /// <summary>
           /// Drops every saved state and leaves the given object as the only entry, so a later
           /// restore operator that pops would find nothing saved beneath it.
           /// </summary>
           internal void BuildXmlFile(PdfGraphicsState state)
           {
                  graphicsState.Clear();
                  this.graphicsState.Push(state);
           }
 
           /// <summary>
           /// Returns false only for the listed operators when the operand counts or types differ
           /// from what each expects; any operator not listed is accepted. For "1 0 0 1 72 700 Tm"
           /// the count is 6 with no objects, so SetTextMatrix passes. For "/F1 12 Tf" the count is
           /// 1 with one name, so SetTextFontAndSize passes.
           /// </summary>
           protected bool IsValidOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
           {
                  bool result = true;
 
                  switch (op)
                  {
                         case PdfContentStreamOperatorType.SetFlatnessTolerance:
                         case PdfContentStreamOperatorType.SetLineCap:
                         case PdfContentStreamOperatorType.SetLineJoin:
                         case PdfContentStreamOperatorType.SetLineWidth:
                         case PdfContentStreamOperatorType.SetMiterLimit:
                         case PdfContentStreamOperatorType.SetCharacterSpacing:
                         case PdfContentStreamOperatorType.SetGrayFill:
                         case PdfContentStreamOperatorType.SetGrayStroke:
                         case PdfContentStreamOperatorType.SetTextLeading:
                         case PdfContentStreamOperatorType.SetTextRendering:
                         case PdfContentStreamOperatorType.SetTextRise:
                         case PdfContentStreamOperatorType.SetWordSpacing:
                                // Each of these takes exactly one number and nothing else, so "2
                                // w" passes and "w" or "1 2 w" fails.
                                result = doubleOperands[0] == 1 && objectOperands.Count == 0;
                                break;
 
                         case PdfContentStreamOperatorType.SetCmykFill:
                         case PdfContentStreamOperatorType.SetCmykStroke:
                         case PdfContentStreamOperatorType.Rectangle:
                         case PdfContentStreamOperatorType.VCurveTo:
                         case PdfContentStreamOperatorType.YCurveTo:
                                result = doubleOperands[0] == 4 && objectOperands.Count == 0;
                                break;
 
                         case PdfContentStreamOperatorType.LineTo:
                         case PdfContentStreamOperatorType.MoveTo:
                         case PdfContentStreamOperatorType.MoveTextPosition:
                         case PdfContentStreamOperatorType.MoveTextPositionSetLeading:
                                result = doubleOperands[0] == 2 && objectOperands.Count == 0;
                                break;
 
                         case PdfContentStreamOperatorType.SetRgbFill:
                         case PdfContentStreamOperatorType.SetRgbStroke:
                                result = doubleOperands[0] == 3 && objectOperands.Count == 0;
                                break;
 
                         case PdfContentStreamOperatorType.CCurveTo:
                         case PdfContentStreamOperatorType.ConcatenateMatrix:
                         case PdfContentStreamOperatorType.SetTextMatrix:
                                 result = doubleOperands[0] == 6 && objectOperands.Count == 0;
                                break;
 
                         case PdfContentStreamOperatorType.ShowText:
                                // Each show-text check also tests the object's type, so a string
                                // passed where an array is expected, or the reverse, is rejected.
                                result = doubleOperands[0] == 0 && objectOperands.Count == 1 && objectOperands[0] is PdfCosString;
                                break;
 
                         case PdfContentStreamOperatorType.ShowText2:
                                result = doubleOperands[0] == 0 && objectOperands.Count == 1 && objectOperands[0] is PdfCosArray;
                                break;
 
                         case PdfContentStreamOperatorType.ShowText3:
                                result = doubleOperands[0] == 0 && objectOperands.Count == 1 && objectOperands[0] is PdfCosString;
                                break;
 
                         case PdfContentStreamOperatorType.ShowText4:
                                 // This case alone expects two numbers before the string, for
                                 // example "0 0 (abc)".
                                 result = doubleOperands[0] == 2 && objectOperands.Count == 1 && objectOperands[0] is PdfCosString;
                                break;
 
                         case PdfContentStreamOperatorType.SetTextHorizontalScaling:
                                result = doubleOperands[0] == 1 && objectOperands.Count == 0;
                                break;
 
                         case PdfContentStreamOperatorType.SetTextFontAndSize:
                                result = doubleOperands[0] == 1 && objectOperands.Count == 1 && objectOperands[0] is PdfCosName;
                                break;
 
                         case PdfContentStreamOperatorType.DisplayXObject:
                         case PdfContentStreamOperatorType.SetFillColorSpace:
                         case PdfContentStreamOperatorType.SetGraphicsState:
                         case PdfContentStreamOperatorType.SetStrokeColorSpace:
                         case PdfContentStreamOperatorType.SetShading:
                                result = doubleOperands[0] == 0 && objectOperands.Count == 1 && objectOperands[0] is PdfCosName;
                                break;
                  }
 
                  return result;
           }
 
           /// <summary>
           /// Slots 1 to 6 are the six matrix values a, b, c, d, e and f. The current
           /// transformation matrix is changed in place through Multiply rather than replaced.
           /// </summary>
           protected void HandleConcatenateMatrix(PdfGraphicsState gs, double[] doubleOperands)
           {
                  PdfMatrix matrix = new PdfMatrix(doubleOperands[1], doubleOperands[2], doubleOperands[3],
                         doubleOperands[4], doubleOperands[5], doubleOperands[6]);
 
                  gs.CTM.Multiply(matrix);
           }
        
           /// <summary>
           /// Records the name first, then looks it up with SaveEditor. When an object is found and
           /// converted, device types get their canonical name and a starting colour. When nothing
           /// is found, only the name "/Pattern" builds a pattern space, and any other name leaves
           /// the previous StrokeColorSpace in place beside the new ID.
           /// </summary>
           protected void HandleSetStrokeColorSpace(PdfGraphicsState gs, PdfCosDictionary container, PdfCosName colorSpaceID)
           {
                  // This keeps the operand name, such as "/CS0", unless a device type below
                  // replaces it.
                  gs.StrokeColorSpaceID = colorSpaceID.Value;
                  // The returned object is what CreateFromCosColorSpace converts; a null return
                  // sends control to the else branch.
                  PdfCosObject colorSpace = PdfContentStreamContainer.SaveEditor(container, PdfNames.ColorSpace, colorSpaceID);
 
                  if (colorSpace != null)
                  {
                         gs.StrokeColorSpace = PdfColorSpace.CreateFromCosColorSpace(colorSpace);
 
                         // If the conversion gives null, StrokeColorSpace is left null and no
                         // starting colour is set.
                         if (gs.StrokeColorSpace != null)
                         {
                                gs.StrokeColorSpace.SearchOutline = colorSpaceID.Value;
 
                                switch (gs.StrokeColorSpace.Type)
                                {
                                       // The name is replaced with the device name, and the colour
                                       // array length matches the component count: 3 zeros for
                                       // RGB, 1 zero for gray, and {0, 0, 0, 1} for CMYK.
                                       case PdfColorSpaceType.Rgb:
                                              {
                                                     gs.StrokeColorSpaceID = "/DeviceRGB";
                                                     gs.StrokeColor = new double[3];
                                                     break;
                                              }
 
                                       case PdfColorSpaceType.Cmyk:
                                              {
                                                     gs.StrokeColorSpaceID = "/DeviceCMYK";
                                                     // Setting K to 1 with C, M and Y at 0 starts CMYK at
                                                     // black, in line with the zero arrays used for RGB
                                                     // and gray.
                                                     gs.StrokeColor = new double[4] { 0, 0, 0, 1 };
 
                                                     break;
                                              }
 
                                       case PdfColorSpaceType.Gray:
                                              {
                                                     gs.StrokeColorSpaceID = "/DeviceGray";
                                                     gs.StrokeColor = new double[1];
 
                                                     break;
                                              }
 
                                       // The indexed space is initialised but no starting colour
                                       // is set here, so StrokeColor keeps its earlier value.
                                       case PdfColorSpaceType.Indexed:
                                              {
                                                     (gs.StrokeColorSpace as PdfIndexedColorSpace).Init();
                                                     break;
                                              }
 
                                       // The colour length follows the ICC space's alternate type;
                                       // any other alternate type leaves StrokeColor unchanged.
                                       case PdfColorSpaceType.IccBased:
                                              {
                                                     PdfIccColorSpace iccColorSpace = gs.StrokeColorSpace as PdfIccColorSpace;
 
                                                     if (iccColorSpace.AlternateColorSpace.Type == PdfColorSpaceType.Rgb)
                                                     {
                                                            gs.StrokeColor = new double[3];
                                                     }
 
                                                     else if (iccColorSpace.AlternateColorSpace.Type == PdfColorSpaceType.Cmyk)
                                                     {
                                                            gs.StrokeColor = new double[4] { 0, 0, 0, 1 };
                                                     }
 
                                                     else if (iccColorSpace.AlternateColorSpace.Type == PdfColorSpaceType.Gray)
                                                     {
                                                            gs.StrokeColor = new double[1];
                                                     }
 
                                                     break;
                                              }
 
                                       // Only the pattern marker is set; StrokeColor is not
                                       // changed.
                                       case PdfColorSpaceType.Pattern:
                                              {
                                                     gs.StrokePatternColorID = "/Pattern";
                                                     break;
                                              }
                                }
                         }
                  }
 
                  else
                  {
                         // The plain "/Pattern" name still gets a pattern space, built with no
                         // pattern attached, when the lookup returns null.
                         if (colorSpaceID.Value == "/Pattern")
                         {
                                gs.StrokePatternColorID = "/Pattern";
                                gs.StrokeColorSpace = new PdfPatternColorSpace((PdfPattern)null);
                                gs.StrokeColorSpace.SearchOutline = colorSpaceID.Value;
                         }
                  }
           }
 
           /// <summary>
           /// Works the same way as HandleSetStrokeColorSpace, but sets the fill fields
           /// (FillColorSpaceID, FillColorSpace, FillColor, FillPatternColorID).
           /// </summary>
           protected void HandleSetFillColorSpace(PdfGraphicsState gs, PdfCosDictionary container, PdfCosName colorSpaceID)
           {
                  gs.FillColorSpaceID = colorSpaceID.Value;
                  PdfCosObject colorSpace = PdfContentStreamContainer.SaveEditor(container, PdfNames.ColorSpace, colorSpaceID);
 
                  if (colorSpace != null)
                  {
                         gs.FillColorSpace = PdfColorSpace.CreateFromCosColorSpace(colorSpace);
 
                         if (gs.FillColorSpace != null)
                         {
                                gs.FillColorSpace.SearchOutline = colorSpaceID.Value;
                                switch (gs.FillColorSpace.Type)
                                {
                                       case PdfColorSpaceType.Rgb:
                                              {
                                                     gs.FillColorSpaceID = "/DeviceRGB";
                                                     gs.FillColor = new double[3];
                                                     break;
                                              }
 
                                       case PdfColorSpaceType.Cmyk:
                                              {
                                                     gs.FillColorSpaceID = "/DeviceCMYK";
                                                     gs.FillColor = new double[4] { 0, 0, 0, 1 };
 
                                                     break;
                                              }
 
                                       case PdfColorSpaceType.Gray:
                                              {
                                                     gs.FillColorSpaceID = "/DeviceGray";
                                                     gs.FillColor = new double[1];
 
                                                     break;
                                              }
 
                                       case PdfColorSpaceType.Indexed:
                                              {
                                                     (gs.FillColorSpace as PdfIndexedColorSpace).Init();
                                                     break;
                                              }
 
                                       case PdfColorSpaceType.IccBased:
                                              {
                                                     PdfIccColorSpace iccColorSpace = gs.FillColorSpace as PdfIccColorSpace;
 
                                                     if (iccColorSpace.AlternateColorSpace.Type == PdfColorSpaceType.Rgb)
                                                     {
                                                            gs.FillColor = new double[3];
                                                     }
 
                                                     else if (iccColorSpace.AlternateColorSpace.Type == PdfColorSpaceType.Cmyk)
                                                     {
                                                            gs.FillColor = new double[4] { 0, 0, 0, 1 };
                                                     }
 
                                                     else if (iccColorSpace.AlternateColorSpace.Type == PdfColorSpaceType.Gray)
                                                     {
                                                            gs.FillColor = new double[1];
                                                     }
                                                     break;
                                              }
 
                                       case PdfColorSpaceType.Pattern:
                                              {
                                                     gs.FillPatternColorID = "/Pattern";
                                                     break;
                                              }
                                }
                         }
                  }
                  else
                  {
                         if (colorSpaceID.Value == "/Pattern")
                         {
                                gs.FillPatternColorID = "/Pattern";
                                gs.FillColorSpace = new PdfPatternColorSpace((PdfPattern)null);
                                gs.FillColorSpace.SearchOutline = colorSpaceID.Value;
                         }
                  }
           }
        

           /// <summary>
           /// Clears the pattern marker, then copies as many numbers as were given; "0.5 0.2 0.1
           /// SC" gives a stroke colour {0.5, 0.2, 0.1}.
           /// </summary>
           protected void HandleSetStrokeColor(PdfGraphicsState gs, double[] operands)
           {
                  gs.StrokePatternColorID = "";
                  // The array length comes from the operand count, not from the current colour
                  // space's component count.
                  gs.StrokeColor = new double[(int)operands[0]];
                  Array.Copy(operands, 1, gs.StrokeColor, 0, gs.StrokeColor.Length);
           }
 
           protected void HandleSetFillColor(PdfGraphicsState gs, double[] operands)
           {
                  gs.FillPatternColorID = "";
                  gs.FillColor = new double[(int)operands[0]];
                  Array.Copy(operands, 1, gs.FillColor, 0, gs.FillColor.Length);
           }
        
           /// <summary>
           /// The colour-space name and object are replaced before the colour is copied, so "1 0 0
           /// RG" leaves an RGB stroke space with colour {1, 0, 0}.
           /// </summary>
           protected void HandleSetRgbStroke(PdfGraphicsState gs, double[] operands)
           {
                  gs.StrokeColorSpaceID = "/DeviceRGB";
                  gs.StrokeColorSpace = new PdfRgbColorSpace();
                  gs.StrokeColor = new double[(int)operands[0]];
                  Array.Copy(operands, 1, gs.StrokeColor, 0, gs.StrokeColor.Length);
           }
        
           protected void HandleSetRgbFill(PdfGraphicsState gs, double[] operands)
           {
                  gs.FillColorSpaceID = "/DeviceRGB";
                  gs.FillColorSpace = new PdfRgbColorSpace();
                  gs.FillColor = new double[(int)operands[0]];
                  Array.Copy(operands, 1, gs.FillColor, 0, gs.FillColor.Length);
           }
 
           protected void HandleSetCmykStroke(PdfGraphicsState gs, double[] operands)
           {
                  gs.StrokeColorSpaceID = "/DeviceCMYK";
                  gs.StrokeColorSpace = new PdfCmykColorSpace();
                  gs.StrokeColor = new double[(int)operands[0]];
                  Array.Copy(operands, 1, gs.StrokeColor, 0, gs.StrokeColor.Length);
           }
        
           protected void HandleSetCmykFill(PdfGraphicsState gs, double[] operands)
           {
                  gs.FillColorSpaceID = "/DeviceCMYK";
                  gs.FillColorSpace = new PdfCmykColorSpace();
                  gs.FillColor = new double[(int)operands[0]];
                  Array.Copy(operands, 1, gs.FillColor, 0, gs.FillColor.Length);
           }
        
           protected void HandleSetGrayStroke(PdfGraphicsState gs, double[] operands)
           {
                  gs.StrokeColorSpaceID = "/DeviceGray";
                  gs.StrokeColorSpace = new PdfGrayColorSpace();
                  gs.StrokeColor = new double[(int)operands[0]];
                  Array.Copy(operands, 1, gs.StrokeColor, 0, gs.StrokeColor.Length);
           }
        
           protected void HandleSetGrayFill(PdfGraphicsState gs, double[] operands)
           {
                  gs.FillColorSpaceID = "/DeviceGray";
                  gs.FillColorSpace = new PdfGrayColorSpace();
                  gs.FillColor = new double[(int)operands[0]];
                  Array.Copy(operands, 1, gs.FillColor, 0, gs.FillColor.Length);
           }
 
           /// <summary>
           /// Each single-value setter reads slot 1, the first number before the operator;
           /// IsValidOperator is the check that exactly one was given.
           /// </summary>
           protected void HandleSetLineWidth(PdfGraphicsState gs, double[] operands)
           {
                  gs.LineWidth = operands[1];
           }
        
           protected void HandleSetLineCap(PdfGraphicsState gs, double[] operands)
           {
                  // A cast from double to the enum type truncates toward zero, so 1.0 becomes the
                  // value 1.
                  gs.LineCap = (PdfLineCap)operands[1];
           }
        
           protected void HandleSetLineJoin(PdfGraphicsState gs, double[] operands)
           {
                  gs.LineJoin = (PdfLineJoin)operands[1];
           }
        
           /// <summary>
           /// For "[3 2] 0 d" the phase becomes 0 and the pattern {3, 2}. With no number the phase
           /// is left unchanged, and with no object the pattern is left unchanged.
           /// </summary>
           protected void HandleSetLineDashPattern(PdfGraphicsState gs, double[] operands, List<PdfCosObject> objectOperands)
           {
                  // Slot 0 is the count, so the phase is read only when at least one number was
                  // given.
                  if (operands[0] > 0)
                  {
                         gs.DashPhase = operands[1];
                  }
 
                  if (objectOperands.Count > 0)
                  {
                         // Each element is read as a number through GetElementAsNumber, so the
                         // pattern length matches the array length.
                         PdfCosArray cosArray = objectOperands[0] as PdfCosArray;
                         double[] dashPattern = new double[cosArray.Length];
 
                         for (int i = 0; i < dashPattern.Length; i++)
                         {
                                dashPattern[i] = cosArray.GetElementAsNumber(i);
                         }
 
                         gs.DashPattern = dashPattern;
                  }
           }
        
           /// <summary>
           /// Both text matrices are replaced with fresh default-constructed matrices at the start
           /// of a text object.
           /// </summary>
           protected void HandleBeginText(PdfGraphicsState gs)
           {
                  gs.Tm = new PdfMatrix();
                  gs.Tlm = new PdfMatrix();
           }
        
           /// <summary>
           /// Slots 1 to 6 give a new text matrix, and the line matrix is set as a separate matrix
           /// built from it.
           /// </summary>
           protected void HandleSetTextMatrix(PdfGraphicsState gs, double[] operands)
           {
                  gs.Tm = new PdfMatrix(operands[1], operands[2], operands[3], operands[4], operands[5], operands[6]);
                  // A separate object is used so that Translate calls on Tm do not change Tlm
                  // through a shared reference.
                  gs.Tlm = new PdfMatrix(gs.Tm);
           }
        
           protected void HandleMoveTextPosition(PdfGraphicsState gs, double[] operands)
           {
                  // Tm is translated in place by the two numbers, then Tlm is rebuilt from the
                  // result so both match the start of the new line.
                  gs.Tm.Translate(operands[1], operands[2]);
                  gs.Tlm = new PdfMatrix(gs.Tm);
           }
        
           protected void HandleMoveTextPositionSetLeading(PdfGraphicsState gs, double[] operands)
           {
                  this.HandleMoveTextPosition(gs, operands);
                  // The leading is the negated y offset, so "0 -14 TD" moves by (0, -14) and sets
                  // the leading to 14.
                  gs.TextLeading = -operands[2];
           }
        
           protected void HandleMoveStartNextTextLine(PdfGraphicsState gs)
           {
                  // Moves by (0, -TextLeading); with a leading of 14 this is the same move as "0
                  // -14 Td".
                  gs.Tm.Translate(0, -gs.TextLeading);
                  gs.Tlm = new PdfMatrix(gs.Tm);
           }
        
           protected void HandleSetCharacterSpacing(PdfGraphicsState gs, double[] operands)
           {
                  gs.CharacterSpacing = operands[1];
           }
        
           protected void HandleSetWordSpacing(PdfGraphicsState gs, double[] operands)
           {
                  gs.WordSpacing = operands[1];
           }
        
           protected void HandleSetTextHorizontalScaling(PdfGraphicsState gs, double[] operands)
           {
                  // The operand is a percentage and is stored as a factor, so 100 becomes 1.0 and
                  // 50 becomes 0.5.
                  gs.HorizontalScaling = operands[1] / 100;
           }
        
           protected void HandleSetTextLeading(PdfGraphicsState gs, double[] operands)
           {
                  gs.TextLeading = operands[1];
           }
        
           protected void HandleSetTextRendering(PdfGraphicsState gs, double[] operands)
           {
                  // The number is cast straight to the rendering-mode enum, so it is truncated
                  // toward zero.
                  gs.TextRenderingMode = (PdfTextRenderingMode)operands[1];
           }
        
           protected void HandleSetTextRise(PdfGraphicsState gs, double[] operands)
           {
                  gs.TextRise = operands[1];
           }
        
           /// <summary>
           /// Reads an inline image at the object parser's current position: it reads the
           /// dictionary if none is given, skips the line end after the data marker, and expands
           /// the abbreviated keys into a stream dictionary. Then it either decodes the data or
           /// skips it by computed size, and scans forward to the closing "EI". It returns the
           /// decoded image, or null when decodeImageData is false.
           /// </summary>
           protected PdfVisualImage HandleInlineImage(PdfContentStreamContainer container, PdfCosDictionary imageDictionary, bool decodeImageData, PdfImageDecoderContext imageDecoderContext)
           {
                  // With no dictionary given, the key and value pairs are read from the stream
                  // starting at the current position.
                  if (imageDictionary == null)
                  {
                         imageDictionary = nameAvailable.ReadDictionary(workBuffer, 0L, 0);
                  }
 
                  // searchRange first holds the peeked byte and then the last byte consumed, so
                  // the scan loop below starts from the right place.
                  int searchRange = nameAvailable.Stream.Peek();
 
                  if (searchRange == '\r' || searchRange == '\n' || searchRange == ' ')
                  {
                         nameAvailable.Stream.ReadByte();
                         int nextCode = nameAvailable.Stream.Peek();
 
                         // One whitespace byte is always consumed. A CR followed by LF consumes
                         // both, and a space followed by CR consumes the CR and also an LF if one
                         // follows; any other next byte is left as image data.
                         if (searchRange == '\r' && nextCode == '\n')
                         {
                                searchRange = nameAvailable.Stream.ReadByte();
                         }
                         else if (searchRange == ' ' && nextCode == '\r')
                         {
                                // The CR after the space is consumed before the LF is checked.
                                nameAvailable.Stream.ReadByte();
                                nextCode = nameAvailable.Stream.Peek();
                                if (nextCode == '\n')
                                {
                                       searchRange = nameAvailable.Stream.ReadByte();
                                }
                         }
                  }
 
                  // Later renames and the colour-space swap act on the PdfCosStream returned by
                  // FreeResource.
                  PdfCosStream dictionary = imageDictionary.FreeResource();
 
                  // Each abbreviated key is copied to its full name and then set to null. If both
                  // forms are present, the abbreviated value wins.
                  if (dictionary[PdfNames.CS] != null)
                  {
                         dictionary[PdfNames.ColorSpace] = dictionary[PdfNames.CS];
                         dictionary[PdfNames.CS] = null;
                  }
 
                  // Only a name is looked up in the container; an array colour space is left as
                  // written.
                  PdfCosName colorSpaceID = dictionary[PdfNames.ColorSpace] as PdfCosName;
 
                  if (colorSpaceID != null)
                  {
                         // When the container resolves the name, the dictionary holds the resolved
                         // object; otherwise the name stays.
                         PdfCosObject colorSpace = container.GetColorSpaceResource(colorSpaceID);
 
                         if (colorSpace != null)
                         {
                                dictionary[PdfNames.ColorSpace] = colorSpace;
                         }
                  }
 
 
                  // The same rename is applied to Width, Height, BitsPerComponent, Decode,
                  // ImageMask, DecodeParms and Filter.
                  if (dictionary[PdfNames.W] != null)
                  {
                         dictionary[PdfNames.Width] = dictionary[PdfNames.W];
                         dictionary[PdfNames.W] = null;
                  }
                  if (dictionary[PdfNames.H] != null)
                  {
                         dictionary[PdfNames.Height] = dictionary[PdfNames.H];
                         dictionary[PdfNames.H] = null;
                  }
                  if (dictionary["/BPC"] != null)
                  {
                         dictionary[PdfNames.BitsPerComponent] = dictionary["/BPC"];
                         dictionary["/BPC"] = null;
                  }
                  if (dictionary[PdfNames.D] != null)
                  {
                         dictionary[PdfNames.Decode] = dictionary[PdfNames.D];
                         dictionary[PdfNames.D] = null;
                  }
                  if (dictionary["/IM"] != null)
                  {
                         dictionary[PdfNames.ImageMask] = dictionary["/IM"];
                         dictionary["/IM"] = null;
                  }
                  if (dictionary[PdfNames.DP] != null)
                  {
                         dictionary[PdfNames.DecodeParms] = dictionary[PdfNames.DP];
                         dictionary[PdfNames.DP] = null;
                  }
                  if (dictionary[PdfNames.F] != null)
                  {
                         dictionary[PdfNames.Filter] = dictionary[PdfNames.F];
                         dictionary[PdfNames.F] = null;
                  }
 
                  int lastSearchCode = 0;
                  PdfVisualImage image = null;
 
                  // Decoding reads straight from the content stream, so the stream position after
                  // decoding decides where the search for "EI" begins.
                  if (decodeImageData)
                  {
                         // Pointing the image stream at the content stream lets the decoder read
                         // the bytes that follow the dictionary.
                         dictionary.InternalStream = nameAvailable.Stream;
 
                         dictionary.EnableReference = true;
 
                         // If the decoder leaves the position unchanged, the stream is moved
                         // forward by the decoded image's stream length instead.
                         long oldPosition = nameAvailable.Stream.Position;
                         image = PdfImageDecoder.Decode(dictionary, true, true, false, imageDecoderContext);
                         long newPosition = nameAvailable.Stream.Position;
 
                         if (oldPosition == newPosition)
                         {
                                nameAvailable.Stream.Position += image.ImageStream.Length;
                         }
 
                         // A peeked 'I' is treated as the second letter of "EI": searchRange is
                         // set to 'E' and the previous byte to a space, so the loop's first
                         // ReadByte returns that 'I' and the end test can pass at once.
                         searchRange = nameAvailable.Stream.Peek();
 
                         if (searchRange == 'I')
                         {
                                searchRange = 'E';
                                lastSearchCode = ' ';
                         }
                         else if (searchRange == 'E')
                         {
                                // A peeked 'E' is consumed and a space is recorded as the byte
                                // before it, so the loop reads the following byte and checks for
                                // 'I'.
                                lastSearchCode = ' ';
                                nameAvailable.Stream.ReadByte();
                         }
                  }
                  else if (dictionary[PdfNames.Filter] == null)
                  {
                         // Without decoding and without a filter, the data is raw, so its size can
                         // be computed and skipped before scanning.
                         int width = dictionary.InsertDrive(PdfNames.Width, 0);
                         int height = dictionary.InsertDrive(PdfNames.Height, 0);
                         int bitsPerComponent = dictionary.InsertDrive(PdfNames.BitsPerComponent, 0);
                         int colorComponentCount = 1;
 
                         // One colour component is used when the dictionary has no ColorSpace
                         // entry.
                         if (dictionary[PdfNames.ColorSpace] != null)
                         {
                                colorComponentCount = PdfColorSpace.CreateFromCosColorSpace(dictionary[PdfNames.ColorSpace]).ColorComponentCount;
                         }
 
                         int rowByteCount = 0;
 
                         // Only 1 and 8 bits per component set a row size; any other depth leaves
                         // it 0, so nothing is skipped and the byte scan alone finds "EI".
                         switch (bitsPerComponent)
                         {
                                case 1:
                                       {
                                              // Rows are padded to whole bytes: a width of 10
                                              // gives (10 + 7) / 8 = 2 bytes per row, and 5 rows
                                              // skip 10 bytes.
                                              rowByteCount = (width + 7) / 8;
                                              break;
                                       }
                                case 8:
                                       {
                                              // At 8 bits each component is one byte, so an RGB
                                              // image 10 wide has 30 bytes per row.
                                              rowByteCount = width * colorComponentCount;
                                              break;
                                       }
                         }
 
                         // The stream position is moved past height times row bytes, straight to
                         // where the end marker should be.
                         nameAvailable.Stream.Position += height * rowByteCount;
 
                         // The space acts as the byte before the first scanned byte, so an "EI"
                         // right after the skipped data can be accepted.
                         searchRange = ' ';
                  }
 
 
                  // The scan runs until end of stream (-1) or until an accepted "EI". If the data
                  // is filtered and not decoded, it starts at the byte left after the line-end
                  // handling.
                  while (searchRange != -1)
                  {
                         // An 'E' is followed by reading the next byte; if that byte is 'I', the
                         // bytes around the pair decide whether it ends the image.
                         if (searchRange == 'E')
                         {
                                searchRange = nameAvailable.Stream.ReadByte();
 
                                if (searchRange == 'I')
                                {
                                       int y = nameAvailable.Stream.Peek();
 
                                       // The byte after 'I' is only peeked, not consumed, and must
                                       // be whitespace other than 0.
                                       if (PdfSyntaxHelper.IsWhitespace(y) && y!=0)
                                       {
                                              // The byte before 'E' must be whitespace or one of
                                              // the byte values 62 or 126. This lets an "EI" that
                                              // happens to appear inside image data be passed
                                              // over.
                                              if (PdfSyntaxHelper.IsWhitespace(lastSearchCode) || lastSearchCode == 62 || lastSearchCode == 126)
                                              {
                                                     break;
                                              }
                                       }
                                }
                         }
 
                         lastSearchCode = searchRange;
                         searchRange = nameAvailable.Stream.ReadByte();
                  }
 
                  // After a break the stream sits just past the 'I' of "EI", so the next token
                  // read by ParseContent starts with the whitespace after it.
                  return image;
           }
    }
}
