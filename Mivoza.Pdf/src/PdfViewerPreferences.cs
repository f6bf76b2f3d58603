using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf
{
	/// <summary>
	/// Represents PdfViewerPreferences.
	/// </summary>
	public class PdfViewerPreferences
	{
		private PdfCosDictionary lastVariable;

		/// <summary>
		/// Initializes a new instance of the PdfViewerPreferences class.
		/// </summary>
		public PdfViewerPreferences()
			: this(new PdfCosDictionary())
		{
		}

		/// <summary>
		/// Initializes a new instance of the PdfViewerPreferences class.
		/// </summary>
		internal PdfViewerPreferences(PdfCosDictionary lastVariable)
		{
			this.lastVariable = lastVariable;
		}

		/// <summary>
		/// Gets the PdfCosDictionary.
		/// </summary>
		public PdfCosDictionary CosDictionary
		{
			get
			{
				return lastVariable;
			}
		}

		/// <summary>
		/// Gets or sets the HideToolbar.
		/// </summary>
		public bool HideToolbar
		{
			get
			{
				return lastVariable.GetKeyValueAsBool(PdfNames.HideToolbar, false);
			}
			set
			{
				lastVariable[PdfNames.HideToolbar] = new PdfCosBoolean(value);
			}
		}

		/// <summary>
		/// Gets or sets the HideMenubar.
		/// </summary>
		public bool HideMenubar
		{
			get
			{
				return lastVariable.GetKeyValueAsBool(PdfNames.HideMenubar, false);
			}
			set
			{
				lastVariable[PdfNames.HideMenubar] = new PdfCosBoolean(value);
			}
		}

		/// <summary>
		/// Gets or sets the HideWindowUI.
		/// </summary>
		public bool HideWindowUI
		{
			get
			{
				return lastVariable.GetKeyValueAsBool(PdfNames.HideWindowUI, false);
			}
			set
			{
				lastVariable[PdfNames.HideWindowUI] = new PdfCosBoolean(value);
			}
		}

		/// <summary>
		/// Gets or sets the FitWindow.
		/// </summary>
		public bool FitWindow
		{
			get
			{
				return lastVariable.GetKeyValueAsBool(PdfNames.FitWindow, false);
			}
			set
			{
				lastVariable[PdfNames.FitWindow] = new PdfCosBoolean(value);
			}
		}

		/// <summary>
		/// Gets or sets the CenterWindow.
		/// </summary>
		public bool CenterWindow
		{
			get
			{
				return lastVariable.GetKeyValueAsBool(PdfNames.CenterWindow, false);
			}
			set
			{
				lastVariable[PdfNames.CenterWindow] = new PdfCosBoolean(value);
			}
		}

		/// <summary>
		/// Gets or sets the DisplayDocTitle.
		/// </summary>
		public bool DisplayDocumentTitle
		{
			get
			{
				return lastVariable.GetKeyValueAsBool(PdfNames.DisplayDocTitle, false);
			}
			set
			{
				lastVariable[PdfNames.DisplayDocTitle] = new PdfCosBoolean(value);
			}
		}

		/// <summary>
		/// Gets or sets the NonFullScreenPageMode.
		/// </summary>
		public PdfDisplayMode NonFullScreenPageMode
		{
			get
			{
				PdfDisplayMode mode = PdfDisplayMode.UseNone;

				// An absent entry reads as "/UseNone"; an unrecognised name also maps to UseNone.
				string value = lastVariable.GetKeyValueAsString(PdfNames.NonFullScreenPageMode, "/UseNone");

				if(value == "/UseNone")
				{
					mode = PdfDisplayMode.UseNone;
				}
				else if(value == "/UseOutlines")
				{
					mode = PdfDisplayMode.UseOutlines;
				}
				else if(value == "/UseThumbs")
				{
					mode = PdfDisplayMode.UseThumbs;
				}
				else if(value == "/FullScreen")
				{
					mode = PdfDisplayMode.FullScreen;
				}
				else if(value == "/UseOC")
				{
					mode = PdfDisplayMode.UseOC;
				}
				else if(value == "/UseAttachments")
				{
					mode = PdfDisplayMode.UseAttachments;
				}

				return mode;
			}
			set
			{
				// Writing is skipped when the stored mode already matches, so reading a default
				// does not add an entry to the dictionary.
				if(NonFullScreenPageMode != value)
				{
					// The enum member name becomes the name object, e.g. UseOutlines gives
					// "/UseOutlines"; member names must match the PDF names exactly for the getter
					// to read them back.
					lastVariable[PdfNames.NonFullScreenPageMode] = new PdfCosName("/" + value.ToString());
				}
			}
		}

		/// <summary>
		/// Gets or sets the PrintScaling.
		/// </summary>
		public PdfPrintScaling PrintScaling
		{
			get
			{
				PdfPrintScaling scaling = PdfPrintScaling.AppDefault;

				// An absent or unrecognised entry reads as AppDefault.
				string value = lastVariable.GetKeyValueAsString(PdfNames.PrintScaling, "/AppDefault");

				if(value == "/AppDefault")
				{
					scaling = PdfPrintScaling.AppDefault;
				}
				else if(value == "/None")
				{
					scaling = PdfPrintScaling.None;
				}

				return scaling;
			}
			set
			{
				if(PrintScaling != value)
				{
					// The stored name is the enum member name with a slash prefix, e.g. None gives
					// "/None".
					lastVariable[PdfNames.PrintScaling] = new PdfCosName("/" + value.ToString());
				}
			}
		}

		/// <summary>
		/// Gets or sets the DuplexPrinting.
		/// </summary>
		public PdfDuplexPrinting DuplexPrinting
		{
			get
			{
				PdfDuplexPrinting printing = PdfDuplexPrinting.None;

				// "/None" is only the absence default here; an unrecognised name also reads as
				// None.
				string value = lastVariable.GetKeyValueAsString(PdfNames.Duplex, "/None");

				if(value == "/None")
				{
					printing = PdfDuplexPrinting.None;
				}
				else if(value == "/Simplex")
				{
					printing = PdfDuplexPrinting.Simplex;
				}
				else if(value == "/DuplexFlipLongEdge")
				{
					printing = PdfDuplexPrinting.DuplexFlipLongEdge;
				}
				else if(value == "/DuplexFlipShortEdge")
				{
					printing = PdfDuplexPrinting.DuplexFlipShortEdge;
				}

				return printing;
			}
			set
			{
				if(DuplexPrinting != value)
				{
					// None is represented by removing the entry instead of writing a "/None" name.
					if(value == PdfDuplexPrinting.None)
					{
						lastVariable[PdfNames.Duplex] = null;
					}
					else
					{
						lastVariable[PdfNames.Duplex] = new PdfCosName("/" + value.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the PickTrayByPdfSize.
		/// </summary>
		public bool PickTrayByPdfSize
		{
			get
			{
				return lastVariable.GetKeyValueAsBool(PdfNames.PickTrayByPDFSize, false);
			}
			set
			{
				lastVariable[PdfNames.PickTrayByPDFSize] = new PdfCosBoolean(value);
			}
		}

		/// <summary>
		/// Gets or sets the PrintPageRange.
		/// </summary>
		public int[] PrintPageRange
		{
			get
			{
				int[] values = null;

				// Any entry that is not an array, or no entry at all, reads as null.
				PdfCosArray array = lastVariable[PdfNames.PrintPageRange] as PdfCosArray;

				if(array != null)
				{
					values = array.SaveEditor();
				}
				
				return values;
			}
			set
			{
				// Assigning null clears the range entry.
				if(value == null)
				{
					lastVariable[PdfNames.PrintPageRange] = null;
					return;
				}

				// Entries are read as pairs of first and last page, e.g. {1, 3, 5, 5} means pages
				// 1 to 3 and page 5, so an odd count is rejected.
				if(value.Length % 2 == 1)
				{
					throw new ArgumentException("PrintPageRange array must have an even number of elements.");
				}

				lastVariable[PdfNames.PrintPageRange] = new PdfCosArray(value);
			}
		}

		/// <summary>
		/// Gets or sets the NumberOfCopies.
		/// </summary>
		public int NumberOfCopies
		{
			get
			{
				// A missing entry reads as one copy.
				return (int)lastVariable.InsertDrive("/NumCopies", 1);
			}
			set
			{
				// The value is stored as given, with no range check.
				lastVariable[PdfNames.NumCopies] = new PdfCosNumber(value);
			}
		}
	}
}
