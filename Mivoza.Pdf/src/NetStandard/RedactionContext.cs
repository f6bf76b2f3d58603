using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Redaction;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Holds the redaction areas with per-area content types and partial-glyph flags.
	/// </summary>
	internal class RedactionContext: ExtractionResources
	{
		#region Private Fields
		/// <summary>
		/// These three lists are parallel: each index names one area, its types and its flag.
		/// </summary>
		private List<PdfStandardRectangle> redactionAreas;
		private List<PdfContentRedactType> redactTypes;
		private List<bool> partialFlags;

		#endregion
		#region Constructors
		internal RedactionContext(PdfCosDictionary resources)
			: base(resources)
		{
			this.redactionAreas = new List<PdfStandardRectangle>();
			// Each instance starts with an empty encoding collection.
			base.Encodings = new PdfEncodingCollection();
			redactTypes = new List<PdfContentRedactType>();
			partialFlags = new List<bool>();
		}

		#endregion
		#region Internal Properties
		internal List<PdfStandardRectangle> SplitQueue
		{
			get
			{
				return redactionAreas;
			}
		}

		internal List<PdfContentRedactType> PublishServer
		{
			get
			{
				return redactTypes;
			}
		}

		internal List<bool> ChangePlugin
		{
			get
			{
				return partialFlags;
			}
		}
		#endregion

	}
}
