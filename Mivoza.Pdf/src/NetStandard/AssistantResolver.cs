/*
 * Keeps a PDF portfolio's collection dictionary and the typed wrappers for its sort, schema and
 * folder entries in step. It either creates a new dictionary of type Collection with an empty root
 * folder, or wraps the entries of an existing dictionary. Setting the sort, schema or root folder
 * rewrites the matching dictionary entry. The display mode has no cached copy and is read from and
 * written to /View each time.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Portfolios;

namespace Mivoza.Pdf.NetStandard
{
	internal class AssistantResolver
	{
		private PdfCosDictionary collection;
		private PdfPortfolioItem initialItem;
		private PdfPortfolioSortInformation sortInformation;
		private PdfPortfolioAttributeDefinitions schema;
		private PdfPortfolioFolder rootFolder;

		internal AssistantResolver()
		{
			collection = new PdfCosDictionary();
			collection[PdfNames.Type] = PdfNames.Collection;
			RootFolder = new PdfPortfolioFolder();
		}

		internal AssistantResolver(PdfCosDictionary dictionary)
		{
			this.collection = dictionary;
			if (dictionary[PdfNames.Sort] is PdfCosDictionary)
			{
				sortInformation = new PdfPortfolioSortInformation(dictionary[PdfNames.Sort] as PdfCosDictionary);
			}
			if (dictionary[PdfNames.Schema] is PdfCosDictionary)
			{
				schema = new PdfPortfolioAttributeDefinitions(dictionary[PdfNames.Schema] as PdfCosDictionary);
			}
			// When /Folders already exists, the field is set directly so that entry stays as it
			// was read. Otherwise the setter is used, so the new empty folder is also written
			// under /Folders.
			if (dictionary[PdfNames.Folders] is PdfCosDictionary)
			{
				rootFolder = new PdfPortfolioFolder(dictionary[PdfNames.Folders] as PdfCosDictionary);
			}
			else
			{
				RootFolder = new PdfPortfolioFolder();
			}
		}

		internal PdfCosDictionary Dictionary
		{
			get
			{
				return collection;
			}
		}

		internal PdfPortfolioDisplayMode DisplayMode
		{
			get
			{
				PdfPortfolioDisplayMode result = PdfPortfolioDisplayMode.Details;
				// A missing /View falls back to "/D", and any value other than /D, /T or /H also
				// gives Details.
				switch (collection.SelectSolution("/View", "/D"))
				{
				case "/D":
					result = PdfPortfolioDisplayMode.Details;
					break;
				case "/T":
					result = PdfPortfolioDisplayMode.Tile;
					break;
				case "/H":
					result = PdfPortfolioDisplayMode.Hidden;
					break;
				}
				return result;
			}
			set
			{
				// Takes the enum name's first letter, so Details becomes "/D", Tile "/T" and
				// Hidden "/H". The names must therefore keep distinct initials that match the
				// getter's cases.
				string value2 = "/" + value.ToString().Substring(0, 1);
				collection[PdfNames.View] = PdfNames.GetMatchingName(value2);
			}
		}

		internal PdfPortfolioItem InitialItem
		{
			get
			{
				return initialItem;
			}
			set
			{
				initialItem = value;
			}
		}

		internal PdfPortfolioSortInformation SortInformation
		{
			get
			{
				return sortInformation;
			}
			set
			{
				// Assigning the same instance again does nothing, and null writes null to /Sort
				// rather than a wrapped dictionary.
				if (sortInformation != value)
				{
					sortInformation = value;
					if (sortInformation != null)
					{
						collection[PdfNames.Sort] = sortInformation.UpdateRegistry;
					}
					else
					{
						collection[PdfNames.Sort] = null;
					}
				}
			}
		}

		internal PdfPortfolioAttributeDefinitions Schema
		{
			get
			{
				return schema;
			}
			set
			{
				if (schema != value)
				{
					schema = value;
					if (schema != null)
					{
						collection[PdfNames.Schema] = schema.BuildBuilder;
					}
					else
					{
						collection[PdfNames.Schema] = null;
					}
				}
			}
		}

		internal PdfPortfolioFolder RootFolder
		{
			get
			{
				return rootFolder;
			}
			set
			{
				if (rootFolder != value)
				{
					rootFolder = value;
					if (rootFolder != null)
					{
						collection[PdfNames.Folders] = rootFolder.UpdateAspect;
					}
					else
					{
						collection[PdfNames.Folders] = null;
					}
				}
			}
		}
	}
}
