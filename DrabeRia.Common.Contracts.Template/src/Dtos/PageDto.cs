/*
 * Describes one template page and the drawn content placed on it. PageDto carries the page's
 * identity, its number, size and file references, plus three kinds of content: drawn elements as
 * BasicElement, field placements as FieldPositionDto, and formulas. Both classes implement IHasId
 * and hold Guid ids. The classes only hold data; nothing here sorts, validates or links the lists.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Template.Dtos
{
	/// <summary>
	/// One template page; Width and Height are ints, while drawn elements use doubles.
	/// </summary>
	public class PageDto : IHasId
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public int Number { get; set; }
		/// <summary>
		/// FileId and OriginalPdfFileId are non-nullable Guids, so they always hold some value; the
		/// two background ids are nullable and may be absent.
		/// </summary>
		public Guid FileId { get; set; }
		public Guid? BackgroundFileId { get; set; }
		public Guid OriginalPdfFileId { get; set; }
		public Guid? BackgroundPdfFileId { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public int? MinimumValues { get; set; }
		public IList<BasicElement> Elements { get; set; }
		/// <summary>
		/// Each FieldPositionDto also carries its own PageId; nothing in this class checks that it
		/// matches Id.
		/// </summary>
		public IList<FieldPositionDto> FieldPositions { get; set; }
		public FormulaBag Formulas { get; set; }
		/// <summary>
		/// Nullable, so an unset value (null) stays distinct from an explicit false.
		/// </summary>
		public bool? Visible { get; set; }
	}

	/// <summary>
	/// A drawn shape, text or image on a page; nearly every member is nullable so absent drawing
	/// properties stay absent when serialized.
	/// </summary>
	public class BasicElement : IHasId
	{
		public double? AngleOfRotation { get; set; }
		public double? BorderRadiusX { get; set; }
		public double? BorderRadiusY { get; set; }
		/// <summary>
		/// Columns and Rows are plain ints and read 0 when never set, unlike the nullable double
		/// TableRows.
		/// </summary>
		public int Columns { get; set; }
		public double? CropBottom { get; set; }
		public double? CropLeft { get; set; }
		public double? CropRight { get; set; }
		public double? CropTop { get; set; }
		public string Description { get; set; }
		public string FileName { get; set; }
		public Guid? FileId { get; set; }
		public string FillColor { get; set; }
		public double? FillOpacity { get; set; }
		public bool? FlipX { get; set; }
		public bool? FlipY { get; set; }
		public string FontColor { get; set; }
		public string FontFamily { get; set; }
		public double? FontSize { get; set; }
		public string FontStyleItalic { get; set; }
		public string FontStyleUnderline { get; set; }
		public string FontStyleWeight { get; set; }
		public double? Height { get; set; }
		public string HorizontalTextAlign { get; set; }
		public Guid Id { get; set; }
		public bool? IsLocked { get; set; }
		public string Name { get; set; }
		public double? Radius { get; set; }
		public int Rows { get; set; }
		public double? ScaleX { get; set; }
		public double? ScaleY { get; set; }
		public double? SkewX { get; set; }
		public double? SkewY { get; set; }
		public string StrokeColor { get; set; }
		/// <summary>
		/// Being a nullable sequence, a null value and an empty dash list are two different states.
		/// </summary>
		public IEnumerable<double> StrokeDashArray { get; set; }
		public double? StrokeDashOffset { get; set; }
		public double? StrokeWidth { get; set; }
		public TableMetadata TableMetadata { get; set; }
		public double? TableRows { get; set; }
		public string Text { get; set; }
		/// <summary>
		/// Stored as a double, not an enum.
		/// </summary>
		public double? Type { get; set; }
		public string VerticalTextAlign { get; set; }
		public double? Width { get; set; }
		public double? X { get; set; }
		public double? Y { get; set; }
		public double? Version { get; set; }
	}
}
