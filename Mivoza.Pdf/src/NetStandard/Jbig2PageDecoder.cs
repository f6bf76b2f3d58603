using JBig2Decoder.NETStandard;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Decodes the page of a JBIG2 context (see Jbig2Context) and hands it out.
	/// </summary>
	internal class Jbig2PageDecoder
	{
		/// <summary>
		/// Decodes the context's data with its global segments; the number of pages decoded
		/// (0 or 1).
		/// </summary>
		internal static int DecodePage(Jbig2Context context)
		{
			JBIG2StreamDecoder decoder = new JBIG2StreamDecoder();
			if (context.Globals != null && context.Globals.Data.Length > 0)
			{
				decoder.SetGlobalData(context.Globals.Data.ToArray());
			}
			int width;
			int height;
			try
			{
				decoder.DecodeJBIG2(context.Data.ToArray(), out width, out height);
			}
			catch (System.IndexOutOfRangeException)
			{
				// The decoder runs past the data when bytes follow the last segment it reads
				// (such as the end-of-block code of MMR data); the page it built is kept.
			}
			PageInformationSegment pageSegment = decoder.FindPageSegement(1);
			context.Page = pageSegment == null ? null : pageSegment.GetPageBitmap();
			return context.Page == null ? 0 : 1;
		}

		/// <summary>
		/// The decoded page: packed rows of 1-bit pixels, 1 for black.
		/// </summary>
		internal static Jbig2Page GetPage(Jbig2Context context)
		{
			if (context.Page == null)
			{
				DecodePage(context);
			}
			Jbig2Page page = new Jbig2Page();
			page.data = context.Page.GetData(false);
			return page;
		}
	}
}
