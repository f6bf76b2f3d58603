/*
 * Stamps Bates numbers onto PDF pages, reads them back and removes them, all through static
 * methods. Writing draws the provider's number inside an /Artifact marked-content block tagged
 * Pagination/BatesN. It also records a /BatesN marker in the page's PieceInfo. Reading and
 * removing both feed the page's content streams through BatesContentParser. Reading keeps the last
 * number the parser collected. Removal runs the parser in copy mode to rewrite the streams, then
 * clears the PieceInfo markers, recursing into form XObjects.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.NetStandard;
using System;

namespace Mivoza.Pdf.Content
{
	/// <summary>
	/// Represents a Bates numbering.
	/// </summary>
	public class PdfBatesNumber
	{
		/// <summary>
		/// Internal constructor; every member of the class is static.
		/// </summary>
		internal PdfBatesNumber ()
		{
		}

		/// <summary>
		/// Writes Bates number on every page in the document.
		/// </summary>
		/// <param name="document">
		/// Document.
		/// </param>
		/// <param name="batesNumberProvider">
		/// Bates number provider.
		/// </param>
		/// <param name="batesNumberAppearance">
		/// Bates number appearance.
		/// </param>
		public static void WriteBatesNumber (PdfFixedDocument document, PdfBatesNumberProvider batesNumberProvider, PdfBatesNumberAppearance batesNumberAppearance)
		{
			if (document == null)
			{
				throw new ArgumentNullException ("document");
			}
			// The per-page overload validates the provider and appearance, so a document with no
			// pages accepts null for them without throwing.
			for (int i = 0; i < document.Pages.Count; i++)
			{
				WriteBatesNumber (document.Pages[i], batesNumberProvider, batesNumberAppearance);
			}
		}

		/// <summary>
		/// Writes Bates number on a page.
		/// </summary>
		/// <param name="page">
		/// Page.
		/// </param>
		/// <param name="batesNumberProvider">
		/// Bates number provider.
		/// </param>
		/// <param name="batesNumberAppearance">
		/// Bates number appearance.
		/// </param>
		public static void WriteBatesNumber (PdfPage page, PdfBatesNumberProvider batesNumberProvider, PdfBatesNumberAppearance batesNumberAppearance)
		{
			if (page == null)
			{
				throw new ArgumentNullException ("page");
			}
			if (batesNumberProvider == null)
			{
				throw new ArgumentNullException ("batesNumberProvider");
			}
			if (batesNumberAppearance == null)
			{
				throw new ArgumentNullException ("batesNumberAppearance");
			}

			// These are the marked-content properties; further down, its /Contents receives the
			// same text that is drawn on the page.
			PdfCosDictionary artifactsProvider = new PdfCosDictionary ();
			artifactsProvider[PdfNames.Type] = PdfNames.Pagination;
			artifactsProvider[PdfNames.Subtype] = PdfNames.BatesN;
			string documentIdentifierSettings = batesNumberProvider.SearchPartition ();
			// A page that is not attached to a document passes -1 to GetBatesNumber.
			int pageIndex = -1;
			if (page.Document != null)
			{
				pageIndex = page.Document.Pages.IndexOf (page);
			}
			string batesNumber = batesNumberProvider.GetBatesNumber (pageIndex);
			PdfStringAppearanceOptions appearanceOptions = new PdfStringAppearanceOptions (batesNumberAppearance.Font, null, batesNumberAppearance.Brush);
			PdfStringLayoutOptions layoutOptions = new PdfStringLayoutOptions ();
			layoutOptions.X = batesNumberAppearance.Location.X;
			layoutOptions.Y = batesNumberAppearance.Location.Y;
			layoutOptions.HorizontalAlign = batesNumberAppearance.HorizontalAlign;
			layoutOptions.VerticalAlign = batesNumberAppearance.VerticalAlign;
			artifactsProvider[PdfNames.Contents] = new PdfCosString (batesNumber);
			// The string is drawn between BeginMarkedContent and EndMarkedContent so it is wrapped
			// as an artifact; the two calls must stay paired.
			page.Graphics.BeginMarkedContent ("/Artifact", artifactsProvider);
			page.Graphics.DrawString (batesNumber, appearanceOptions, layoutOptions);
			page.Graphics.EndMarkedContent ();
			PdfCosDictionary customAttributes = page.CosDictionary[PdfNames.PieceInfo] as PdfCosDictionary;
			if (customAttributes == null)
			{
				customAttributes = new PdfCosDictionary ();
				page.CosDictionary[PdfNames.PieceInfo] = customAttributes;
			}
			PdfCosDictionary batesNumberDictionary = new PdfCosDictionary ();
			// Each call replaces the entry under this key, so repeated writes leave a single
			// metadata entry even though each one draws another number. Its /Private value /BatesN
			// is what UpdateRegistry matches when removing.
			customAttributes["/MIVOZA.PDF:BatesNumber"] = batesNumberDictionary;
			batesNumberDictionary["/LastModified"] = new PdfCosString (Mivoza.Pdf.NetStandard.PdfValueConverter.FormatPdfDate (DateTime.Now));
			batesNumberDictionary["/Private"] = new PdfCosName ("/BatesN");
			batesNumberDictionary["/DocSettings"] = new PdfCosString (documentIdentifierSettings);
		}

		/// <summary>
		/// Reads Bates number on a page.
		/// </summary>
		/// <returns>
		/// Bates number.
		/// </returns>
		/// <param name="page">
		/// Page.
		/// </param>
		public static string ReadBatesNumber (PdfPage page)
		{
			string batesNumber = "";
			// Only an array-valued /Contents is parsed; in any other case the result stays the
			// empty string.
			PdfCosArray contents = page.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;
			if (contents != null)
			{
				BatesContentParser viewer = new BatesContentParser (page);
				viewer.Context = page.ContentStreamContainer;
				for (int i = 0; i < contents.Length; i++)
				{
					PdfCosStream contentStream = contents[i] as PdfCosStream;
					if (contentStream != null)
					{
						viewer.ParseContent (contentStream.DecodedStream, false, false);
					}
				}
				// Called once, after every stream has been parsed. When several numbers were
				// found, the last one is returned.
				viewer.HandleEndParsing ();
				if (viewer.BatesNumbers.Count > 0)
				{
					batesNumber = viewer.BatesNumbers[viewer.BatesNumbers.Count - 1];
				}
			}

			return batesNumber;
		}

		/// <summary>
		/// Removes Bates number on a page.
		/// </summary>
		/// <param name="page">
		/// Page.
		/// </param>
		public static void RemoveBatesNumber (PdfPage page)
		{
			// Content is rewritten before the PieceInfo markers are cleared.
			RebuildControl (page);
			UpdateRegistry (page.CosDictionary);
		}

		/// <summary>
		/// Rewrites the content streams through the parser in copy mode. Consecutive streams whose
		/// CopyPath is false are concatenated into transferBlock. When a CopyPath stream follows
		/// them, they are parsed together and replaced by one new FlateDecode stream. Each CopyPath
		/// stream is then parsed on its own and its data is replaced in place. Non-CopyPath streams
		/// at the end of the array, with no CopyPath stream after them, are left unchanged.
		/// </summary>
		private static void RebuildControl (PdfPage lastVariable)
		{
			PdfCosArray contents = lastVariable.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;
			if (contents != null)
			{
				BatesContentParser viewer = new BatesContentParser (lastVariable);
				viewer.Context = lastVariable.ContentStreamContainer;
				viewer.CopyMode = true;
				PdfBlockStream transferBlock = new PdfBlockStream ();
				int index = 0;
				int selectedIndex = -1;
				int countItems = 0;
				do
				{
					PdfCosStream contentStream = contents[index] as PdfCosStream;
					if (contentStream != null)
					{
						if (!contentStream.CopyPath)
						{
							if (selectedIndex == -1)
							{
								selectedIndex = index;
							}
							contentStream.DecodedStream.WriteTo (transferBlock);
							countItems++;
						}
						else
						{
							if (transferBlock.Position > 0)
							{
								transferBlock.Position = 0;
								viewer.Output = new PdfBlockStream ();
								viewer.ParseContent (transferBlock, true, true);
								viewer.Output.Position = 0;
								contentStream = new PdfCosStream ();
								contentStream[PdfNames.Filter] = PdfNames.FlateDecode;
								contentStream.InternalStream = Mivoza.Pdf.Core.Filters.Filter.QuoteResource (viewer.Output);
								// Example: take [A, B, C] where A and B are not CopyPath. At index
								// 2, the merged A+B stream replaces both at index 0, giving [M,
								// C]. The index then resets to 0, and the increment below lands on
								// C, which the else branch now handles because transferBlock was
								// emptied.
								for (; countItems > 0; countItems--)
								{
									contents.RemoveAt (selectedIndex);
								}
								contents.Insert (selectedIndex, contentStream);
								index = selectedIndex;
								selectedIndex = -1;
								transferBlock.SetLength (0);
							}
							else
							{
								viewer.Output = new PdfBlockStream ();
								viewer.ParseContent (contentStream.DecodedStream, true, true);
								viewer.Output.Position = 0;
								// A stream that already had a filter is re-encoded through
								// QuoteResource; an unfiltered stream keeps the raw parser output.
								if (contentStream[PdfNames.Filter] != null)
								{
									contentStream.InternalStream = Mivoza.Pdf.Core.Filters.Filter.QuoteResource (viewer.Output);
								}
								else
								{
									contentStream.InternalStream = viewer.Output;
								}
							}
						}
					}
					index++;
				} while (index < contents.Length);
			}
		}

		/// <summary>
		/// Clears PieceInfo entries whose /Private is /BatesN, the marker written by
		/// WriteBatesNumber. It then repeats on each form XObject in the resources, so nested forms
		/// are cleaned as well.
		/// </summary>
		private static void UpdateRegistry (PdfCosDictionary lastVariable)
		{
			PdfCosDictionary customAttributes = lastVariable[PdfNames.PieceInfo] as PdfCosDictionary;
			if (customAttributes != null)
			{
				foreach (string key in customAttributes.Keys)
				{
					PdfCosDictionary appData = customAttributes[key] as PdfCosDictionary;
					if (appData != null)
					{
						if (appData.SelectSolution ("/Private", "") == "/BatesN")
						{
							customAttributes[key] = null;
						}
					}
				}
			}
			PdfCosDictionary resources = lastVariable[PdfNames.Resources] as PdfCosDictionary;
			if (resources != null)
			{
				PdfCosDictionary forms = resources[PdfNames.XObject] as PdfCosDictionary;
				if (forms != null)
				{
					foreach (string key in forms.Keys)
					{
						PdfCosDictionary imageResource = forms[key] as PdfCosDictionary;
						if (imageResource != null)
						{
							if (imageResource.SelectSolution ("/Subtype", "") == "/Form")
							{
								UpdateRegistry (imageResource);
							}
						}
					}
				}
			}
		}
	}
}
