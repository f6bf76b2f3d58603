using System.Collections.Generic;

namespace Mivoza.Pdf.NetStandard
{
   /// <summary>
   /// Font metrics in glyph units (1000 per em), with defaults for any value the source file leaves
   /// out.
   /// </summary>
   internal class AfmFontInfo
   {
      private string fontName;
      private string fullName;
      private string familyName;
      private string weight;
      private double italicAngle;
      private bool isFixedPitch;
      private string characterSet;
      private double[] fontBBox;
      private double underlinePosition;
      private double underlineThickness;
      /// <summary>
      /// Starts as FontSpecific, which makes ListTemplate set the symbolic flag unless a parser
      /// supplies a standard encoding.
      /// </summary>
      private string encodingScheme = "FontSpecific";
      private double capHeight;
      private double xHeight;
      private double ascent;
      private double descent;
      private double stemH;
      private double stemV;
      private Dictionary<int, double> widths;
      private double spaceWidth;
      private double maxWidth;
      private int firstChar;
      private int lastChar;

      internal AfmFontInfo()
      {
         this.fontName = "";
         this.fullName = "";
         this.familyName = "";
         this.weight = "";
         this.italicAngle = 0;
         this.isFixedPitch = false;
         this.characterSet = "";
         // Fallback values used when a font gives none: bounding box order is left, bottom, right,
         // top.
         this.fontBBox = new double[4] { -50, -200, 1000, 900 };
         this.underlinePosition = -100;
         this.underlineThickness = 50;
         this.encodingScheme = "FontSpecific";
         this.capHeight = 700;
         this.xHeight = 480;
         this.ascent = 800;
         this.descent = -200;
         this.stemH = 0;
         this.stemV = 80;
         this.widths = new Dictionary<int, double>();
      }

      internal string FontName
      {
         get { return this.fontName; }
         set { this.fontName = value; }
      }

      internal string FullName
      {
         get { return this.fullName; }
         set { this.fullName = value; }
      }

      internal string FamilyName
      {
         get { return this.familyName; }
         set { this.familyName = value; }
      }

      internal string Weight
      {
         get { return this.weight; }
         set { this.weight = value; }
      }

      internal double ItalicAngle
      {
         get { return this.italicAngle; }
         set { this.italicAngle = value; }
      }

      internal bool IsFixedPitch
      {
         get { return this.isFixedPitch; }
         set { this.isFixedPitch = value; }
      }

      internal string CharacterSet
      {
         get { return this.characterSet; }
         set { this.characterSet = value; }
      }

      internal double[] FontBBox
      {
         get { return this.fontBBox; }
         set { this.fontBBox = value; }
      }

      internal double UnderlinePosition
      {
         get { return this.underlinePosition; }
         set { this.underlinePosition = value; }
      }

      internal double UnderlineThickness
      {
         get { return this.underlineThickness; }
         set { this.underlineThickness = value; }
      }

      internal string EncodingScheme
      {
         get { return this.encodingScheme; }
         set { this.encodingScheme = value; }
      }

      internal double CapHeight
      {
         get { return this.capHeight; }
         set { this.capHeight = value; }
      }

      internal double XHeight
      {
         get { return this.xHeight; }
         set { this.xHeight = value; }
      }

      internal double Ascent
      {
         get { return this.ascent; }
         set { this.ascent = value; }
      }

      internal double Descent
      {
         get { return this.descent; }
         set { this.descent = value; }
      }

      internal double StemH
      {
         get { return this.stemH; }
         set { this.stemH = value; }
      }

      internal double StemV
      {
         get { return this.stemV; }
         set { this.stemV = value; }
      }

      /// <summary>
      /// Maps character code to advance width; only the getter exists, so callers fill the one
      /// shared dictionary.
      /// </summary>
      internal Dictionary<int, double> Widths
      {
         get { return this.widths; }
      }

      /// <summary>
      /// Builds the PDF font descriptor flag word. For example, a fixed-pitch bold font with
      /// FontSpecific encoding gives 0x1 | 0x4 | 0x40000 = 0x40005.
      /// </summary>
      internal int ListTemplate
      {
         get
         {
            int flags = 0;

            if (IsFixedPitch)
            {
               flags |= 0x1;
            }
            // The nonsymbolic bit (0x20) and the symbolic bit (0x4) are set as exclusive
            // alternatives.
            if (this.EncodingScheme == "AdobeStandardEncoding" || this.EncodingScheme == "StandardEncoding")
            {
               flags |= 0x20;
            }
            else
            {
               flags |= 0x4;
            }
            if (this.ItalicAngle < 0)
            {
               flags |= 0x40;
            }
            // A name containing "Caps" or ending in "SC" sets the small-cap bit.
            if (this.FontName.IndexOf("Caps") >= 0 || this.FontName.EndsWith("SC"))
            {
               flags |= 0x20000;
            }
            if (this.Weight == "Bold")
            {
               flags |= 0x40000;
            }
            return flags;
         }
      }

      internal double SpaceWidth
      {
         get { return this.spaceWidth; }
         set { this.spaceWidth = value; }
      }

      internal double MaxWidth
      {
         get { return this.maxWidth; }
         set { this.maxWidth = value; }
      }

      internal int FirstChar
      {
         get { return this.firstChar; }
         set { this.firstChar = value; }
      }

      internal int LastChar
      {
         get { return this.lastChar; }
         set { this.lastChar = value; }
      }
   }
}
