namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>Contains standard structure types and constants.</summary>
	public class PdfStandardStructureTypes
    {
        //standard structure types, Table 333 Standard structure types for grouping elements (PDF 32000-1:2008)

        /// <summary>Grouping element.</summary>
		public const string Document = "Document";

        /// <summary>Grouping element.</summary>
		public const string DocumentFragment = "DocumentFragment";

        /// <summary>Grouping element.</summary>
		public const string Part = "Part";

        /// <summary>Grouping element.</summary>
		public const string Article = "Art";

        /// <summary>Grouping element.</summary>
		public const string Section = "Sect";

        /// <summary>Grouping element.</summary>
		public const string BlockQuote = "BlockQuote";

        /// <summary>Grouping element.</summary>
		public const string Quote = "Quote";

        /// <summary>Grouping element.</summary>
		public const string TableOfContents = "TOC";

        /// <summary>Grouping element.</summary>
		public const string TableOfContentsItem = "TOCI";

        /// <summary>Grouping element.</summary>
		public const string Reference = "Reference";

        /// <summary>Grouping element.</summary>
		public const string Index = "Index";

        /// <summary>Grouping element.</summary>
		public const string NonStructuralElement = "NonStruct";

        /// <summary>Grouping element.</summary>
		public const string Div = "Div";

        //standard structure types, Paragraphlike Elements

        /// <summary>Standard structure type, paragraph structural element.</summary>
		public const string Aside = "Aside";

        /// <summary>Standard structure type, paragraph structural element.</summary>
		public const string Paragraph = "P";

        /// <summary>Standard structure type, paragraph structural element.</summary>
		public const string Heading1 = "H1";

        /// <summary>Standard structure type, paragraph structural element.</summary>
		public const string Heading2 = "H2";

        /// <summary>Standard structure type, paragraph structural element.</summary>
		public const string Heading3 = "H3";

        /// <summary>Standard structure type, paragraph structural element.</summary>
		public const string Heading4 = "H4";

        /// <summary>Standard structure type, paragraph structural element.</summary>
		public const string Heading5 = "H5";

        /// <summary>Standard structure type, paragraph structural element.</summary>
		public const string Heading6 = "H6";

        /// <summary>Standard structure type, paragraph structural element.</summary>
		public const string Heading = "H";

        /// <summary>Standard structure type, paragraph structural element.</summary>
		public const string Title = "Title";

        /// <summary>Standard structure type, paragraph structural element.</summary>
		public const string FENote = "FENote";

        /// <summary>Standard structure type, inline structural element.</summary>
		public const string Subdivision = "Sub";

        /// <summary>Standard structure type, inline structural element.</summary>
		public const string Label = "Lbl";

        /// <summary>Standard structure type, inline structural element.</summary>
		public const string Emphasis = "Em";

        /// <summary>Standard structure type, inline structural element.</summary>
		public const string Strong = "Strong";

        /// <summary>Standard structure type, inline structural element.</summary>
		public const string Span = "Span";

        /// <summary>Standard structure type, inline structural element.</summary>
		public const string Note = "Note";

        /// <summary>Standard structure type, inline structural element.</summary>
		public const string Code = "Code";

        /// <summary>Standard structure type, inline structural element.</summary>
		public const string Link = "Link";

        /// <summary>Standard structure type, inline structural element.</summary>
		public const string Annotation = "Annot";

        /// <summary>Standard structure type, inline structural element.</summary>
		public const string Form = "Form";

        /// <summary>Standard structure type, inline structural element.</summary>
		public const string Ruby = "Ruby";

        /// <summary>Standard structure type, inline structural element.</summary>
		public const string RubyBaseText = "RB";

        /// <summary>Standard structure type, inline structural element.</summary>
		public const string RubyAnnotationText = "RT";

        /// <summary>Standard structure type, inline structural element.</summary>
		public const string RubyPunctuation = "RP";

        /// <summary>Standard structure type, inline structural element.</summary>
		public const string Warichu = "Warichu";

        /// <summary>Standard structure type, inline structural element.</summary>
		public const string WarichuText = "WT";

        /// <summary>Standard structure type, inline structural element.</summary>
		public const string WarichuPunctuation = "WP";

        //standard structure types, List Elements

        /// <summary>Standard structure type, list structural element.</summary>
		public const string List = "L";

        /// <summary>Standard structure type, list structural element.</summary>
		public const string ListItem = "LI";

        /// <summary>Standard structure type, list structural element.</summary>
		public const string ListItemBody = "LBody";

        //standard structure types, Table Elements

        /// <summary>Standard structure type, table structural element.</summary>
		public const string Table = "Table";

        /// <summary>Standard structure type, table structural element.</summary>
		public const string TableRow = "TR";

        /// <summary>Standard structure type, table structural element.</summary>
		public const string TableHeaderCell = "TH";

        /// <summary>Standard structure type, table structural element.</summary>
		public const string TableDataCell = "TD";

        /// <summary>Standard structure type, table structural element.</summary>
		public const string TableHeader = "THead";

        /// <summary>Standard structure type, table structural element.</summary>
		public const string TableBody = "TBody";

        /// <summary>Standard structure type, table structural element.</summary>
		public const string TableFooter = "TFoot";

        /// <summary>Standard structure type, table structural element.</summary>
		public const string Caption = "Caption";

        //standard structure types, Illustration Elements

        /// <summary>Standard structure type, illustration element.</summary>
		public const string Figure = "Figure";

        /// <summary>Standard structure type, illustration element.</summary>
		public const string Formula = "Formula";

        /// <summary>Standard structure type, illustration element.</summary>
		public const string Artifact = "Artifact";
    }
}
