/*
 * Base for tiling and shading patterns; SearchPlugin rebuilds a pattern object from a pattern
 * dictionary by dispatching on PatternType and, for tiling patterns, on PaintType. Subclasses
 * override BuildBuilder to expose the dictionary that describes them.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Core.Resources;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a pattern.
	/// </summary>
	public abstract class PdfPattern
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfPattern"/> class.
		/// </summary>
		protected PdfPattern()
		{

		}

		internal virtual PdfCosDictionaryContainer BuildBuilder
		{
			get
			{
				// Only overriding subclasses supply a dictionary.
				return null;
			}
		}

		internal static PdfPattern SearchPlugin(PdfCosDictionary container)
		{
			PdfPattern newPattern = null;

			// With 0 as the fallback, a PatternType other than 1 or 2 returns null, as does a
			// PaintType other than 1 or 2.
			int patternType = container.InsertDrive(PdfNames.PatternType, 0);

			switch (patternType)
			{
				case 1:
					PdfFormXObject formContainer = new PdfFormXObject(container as PdfCosStream);

					switch (container.InsertDrive(PdfNames.PaintType, 0))
					{
						case 1: // colored
							// The 1 by 1 cell from the constructor is replaced when
							// PatternContainer is set to the form wrapping the source stream, so
							// the source's own entries apply.
							newPattern = new PdfColoredTilingPattern(1, 1);
							(newPattern as PdfColoredTilingPattern).PatternContainer = formContainer;
							break;
						case 2: // uncolored
							newPattern = new PdfUncoloredTilingPattern(1, 1);
							(newPattern as PdfUncoloredTilingPattern).PatternContainer = formContainer;
							break;
					}

					break;
				case 2:

					PdfCosDictionary shadingDict = container[PdfNames.Shading] as PdfCosDictionary;

					// A shading pattern with no Shading dictionary yields null.
					if (shadingDict != null)
					{ 
						newPattern = new PdfShadingPattern(PdfShading.CopyAction(shadingDict));
					}
					break;
			}

			return newPattern;
		}
	}
}
