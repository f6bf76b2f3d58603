/*
 * Lists the fifteen standard text annotation icon names as constants and tests whether a string is
 * one of them.
 */
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Annotations
{
  /// <summary>
  /// Defines a collection of standard names for annotations of type <see cref="PdfTextAnnotation"/>.
  /// </summary>
  public class PdfTextAnnotationName
  {
    public const string Comment = "Comment";
    public const string Check = "Check";
    public const string Circle = "Circle";
    public const string Cross = "Cross";
    public const string Help = "Help";
    public const string Insert = "Insert";
    public const string Key = "Key";
    public const string NewParagraph = "NewParagraph";
    public const string Note = "Note";
    public const string Paragraph = "Paragraph";
    public const string RightArrow = "RightArrow";
    public const string RightPointer = "RightPointer";
    public const string Star = "Star";
    public const string UpArrow = "UpArrow";
    public const string UpLeftArrow = "UpLeftArrow";

    /// <summary>
    /// Returns true only for an exact, case-sensitive match with one of the fifteen constants,
    /// which carry no leading slash, so "/Note" or "note" returns false. A null string falls to the
    /// default case and also returns false.
    /// </summary>
    internal static bool RebuildControl(string titleControl)
    {
      switch (titleControl)
      {
        case Comment:
        case Check:
        case Circle:
        case Cross:
        case Help:
        case Insert:
        case Key:
        case NewParagraph:
        case Note:
        case Paragraph:
        case RightArrow:
        case RightPointer:
        case Star:
        case UpArrow:
        case UpLeftArrow:
          return true;
        default:
          return false;
      }
    }
  }
}
