using System.Collections.Generic;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Page helpers: visual (reader) and standard (PDF user space) coordinates, inherited page
	/// entries and page resources. PageUtilities holds the same helpers under other names;
	/// these members hand on to it.
	/// </summary>
	internal static class PageHelper
	{
		/// <summary>
		/// Standard point to visual point on page.
		/// </summary>
		internal static PdfPoint RebuildControl(PdfPoint point, PdfPage page)
		{
			return PageUtilities.ConvertToVisualPoint(point, page);
		}

		/// <summary>
		/// Turns point, in place, from standard to visual coordinates of the box with the rotation.
		/// </summary>
		internal static void RebuildControl(PdfPoint point, double llx, double lly, double urx, double ury, int rotation)
		{
			PageUtilities.TransformToVisual(point, llx, lly, urx, ury, rotation);
		}

		/// <summary>
		/// Visual point to standard point on page.
		/// </summary>
		internal static PdfPoint UpdateRegistry(PdfPoint point, PdfPage page)
		{
			return PageUtilities.ConvertToStandardPoint(point, page);
		}

		internal static PdfPoint UpdateRegistry(PdfPoint point, double llx, double lly, double urx, double ury, int rotation)
		{
			return PageUtilities.ConvertToStandardPoint(point, llx, lly, urx, ury, rotation);
		}

		/// <summary>
		/// Standard rectangle to visual rectangle on page.
		/// </summary>
		internal static PdfVisualRectangle BuildBuilder(PdfStandardRectangle rectangle, PdfPage page)
		{
			return PageUtilities.ConvertToVisualRectangle(rectangle, page);
		}

		/// <summary>
		/// Visual rectangle to standard rectangle on page.
		/// </summary>
		internal static PdfStandardRectangle SearchPlugin(PdfVisualRectangle rectangle, PdfPage page)
		{
			return PageUtilities.ConvertToStandardRectangle(rectangle, page);
		}

		/// <summary>
		/// The entry key of a page dictionary, inherited through /Parent when the page lacks it.
		/// </summary>
		internal static PdfCosObject CopyStream(PdfCosDictionary dictionary, PdfCosName key)
		{
			return PageUtilities.LookForStream(dictionary, key);
		}

		/// <summary>
		/// The crop box of a page dictionary, or its media box when it has none.
		/// </summary>
		internal static PdfCosArray CopyAction(PdfCosDictionary dictionary)
		{
			return PageUtilities.GetMediaBox(dictionary);
		}

		/// <summary>
		/// Resources holding the categories of both dictionaries.
		/// </summary>
		internal static PdfCosDictionary UpdateAspect(PdfCosDictionary firstResources, PdfCosDictionary secondResources)
		{
			return PageUtilities.CollectResources(firstResources, secondResources);
		}

		/// <summary>
		/// Embeds the OpenType fonts used in resources and in the resources of their form XObjects.
		/// </summary>
		internal static void SearchPartition(PdfCosDictionary resources, Dictionary<PdfCosDictionary, PdfCosDictionary> visited, int flags)
		{
			PageUtilities.MoveToOtherPage(resources, visited, flags);
		}
	}
}
