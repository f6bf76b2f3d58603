/*
 * Checks whether a PDF dictionary's colour space has four components and passes that result on to
 * a DatabaseCollection. The constructor caches this check and the Height value once.
 * RegisterBookmark later hands both cached values to a DatabaseCollection over the given stream,
 * ahead of the PDF stream.
 */
using System.IO;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
	internal class BookmarkDesigner
	{
		private PdfCosDictionary lastNames;

		private bool childUrl = false;

		private int queryToken = 0;

		private bool lineSet = false;

		internal BookmarkDesigner(PdfCosDictionary lastNames)
		{
			this.lastNames = lastNames;

			if (this.lastNames != null)
			{
				string cosName = this.lastNames.SelectSolution("/ColorSpace", "");

				childUrl = RegisterFunction(this.lastNames);

				queryToken = this.lastNames.InsertDrive(PdfNames.Height, -1);
			}
		}

		internal bool EditClient
		{
			get
			{
				return lineSet;
			}
			set
			{
				lineSet = value;
			}
		}

		/// <summary>
		/// True for a /DeviceCMYK or /CMYK name, or for an array starting with /ICCBased whose
		/// second entry is a stream with N equal to 4. An N of 3, or any other shape, gives false.
		/// </summary>
		private bool RegisterFunction(PdfCosDictionary lastNames)
		{
			bool rtn = false;

			PdfCosName colorSpaceName = lastNames[PdfNames.ColorSpace] as PdfCosName;

			if (colorSpaceName != null)
			{
				rtn = colorSpaceName.Value == "/DeviceCMYK" || colorSpaceName.Value == "/CMYK";
			}
			else
			{
				PdfCosArray colorSpaceArray = lastNames[PdfNames.ColorSpace] as PdfCosArray;

				if (colorSpaceArray != null)
				{
					if (colorSpaceArray.Length > 0)
					{
						colorSpaceName = colorSpaceArray[0] as PdfCosName;

						if (colorSpaceName != null)
						{
							if (colorSpaceName.Value == "/ICCBased")
							{
								PdfCosStream iccStream = colorSpaceArray[1] as PdfCosStream;

								if (iccStream != null)
								{
									rtn = iccStream.InsertDrive(PdfNames.N, 0) == 4;
								}
							}
						}
					}
				}
			}

			return rtn;
		}

		internal void RegisterBookmark(Stream lastNames, Core.PdfStream childUrl, bool queryToken, bool lineSet)
		{
			DatabaseCollection bookmark = new DatabaseCollection(lastNames);

			// The cached values go in before the PDF stream and flag that are given to
			// RegisterConnection.
			bookmark.NavigateMenu(this.childUrl, this.queryToken);

			bookmark.RegisterConnection(childUrl, queryToken);
		}
	}
}
