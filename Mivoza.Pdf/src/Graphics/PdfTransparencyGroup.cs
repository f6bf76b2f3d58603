using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Resources;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a transparency group.
	/// </summary>
	public class PdfTransparencyGroup : PdfGroupXObject
	{
		PdfColorSpace colorSpace;

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfTransparencyGroup"/> class.
		/// </summary>
		public PdfTransparencyGroup()
		{
			// Sets the group subtype S to Transparency.
			this.cosGroup[PdfNames.S] = PdfNames.Transparency;
		}

		/// <summary>
		/// Wraps an existing group dictionary and reads its CS entry as the blending color space,
		/// if present.
		/// </summary>
		internal PdfTransparencyGroup(PdfCosDictionary groupDictionary) : base(groupDictionary)
		{
			PdfCosObject colorSpaceSrc = groupDictionary[PdfNames.CS];

			if (colorSpaceSrc != null)
				this.colorSpace = PdfColorSpace.CreateFromCosColorSpace(colorSpaceSrc);

		}

		/// <summary>
		/// Gets or sets the transparency group blending color space.
		/// </summary>
		/// <value>
		/// The blending color space.
		/// </value>
		public PdfColorSpace ColorSpace
		{
			get
			{
				return colorSpace;
			}
			set
			{
				colorSpace = value;

				// A null value removes the CS entry, so the group falls back to the default
				// blending space.
				if(colorSpace != null)
					this.cosGroup[PdfNames.CS] = colorSpace.SplitSelection;
				else
					this.cosGroup[PdfNames.CS] = null;

			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether transparency group is isolated.
		/// </summary>
		/// <remarks>
		/// In an isolated group, objects are composited against a fully transparent initial backdrop.
		/// In a nonisolated group, they are composited against the group's backdrop.
		/// </remarks>
		/// <value>
		///   <c>true</c> if group is isolated; otherwise, <c>false</c>.
		/// </value>
		public bool Isolated
		{
			get
			{
				return this.cosGroup.GetKeyValueAsBool(PdfNames.I, false);
			}
			set
			{
				this.cosGroup[PdfNames.I] = new PdfCosBoolean(value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether group performs knockout compositing.
		/// </summary>
		/// <remarks>
		/// In a knockout group, objects are composited with the initial backdrop rather than with one another.
		/// In a non-knockout group, they are composited with whatever is underneath the group
		/// as determined by each object's blend mode and opacity.
		/// </remarks>
		/// <value>
		///   <c>true</c> if performs knockout compositing; otherwise, <c>false</c>.
		/// </value>
		public bool Knockout
		{
			get
			{
				// An absent K entry reads as false.
				return this.cosGroup.GetKeyValueAsBool(PdfNames.K, false);
			}
			set
			{
				this.cosGroup[PdfNames.K] = new PdfCosBoolean(value);
			}
		}
	}
}
