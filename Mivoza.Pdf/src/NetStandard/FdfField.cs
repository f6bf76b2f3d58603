using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// One form field read from a form-data file: full name, value or value list, and six flag
	/// entries.
	/// </summary>
	internal class FdfField
	{
		private string lastNames;

		private string childUrl;

		private string[] queryToken;

		/// <summary>
		/// long.MaxValue marks a flag entry that is absent from the field dictionary, so zero stays
		/// a real flag value.
		/// </summary>
		private long lineSet = long.MaxValue;

		private long reasonDisposed = long.MaxValue;

		private long variableInitialized = long.MaxValue;

		private long pathEnabled = long.MaxValue;

		private long lockID = long.MaxValue;

		private long fontCache = long.MaxValue;

		private PdfCosArray keywordsHandle;

		internal string FormatAddin
		{
			get
			{
				return lastNames;
			}
			set
			{
				lastNames = value;
			}
		}

		internal string Value
		{
			get
			{
				return childUrl;
			}
			set
			{
				childUrl = value;
			}
		}

		internal string[] Values
		{
			get
			{
				return queryToken;
			}
			set
			{
				queryToken = value;
			}
		}

		internal long FieldFlags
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

		internal long SetFieldFlags
		{
			get
			{
				return reasonDisposed;
			}
			set
			{
				reasonDisposed = value;
			}
		}

		internal long ClearFieldFlags
		{
			get
			{
				return variableInitialized;
			}
			set
			{
				variableInitialized = value;
			}
		}

		internal long AnnotationFlags
		{
			get
			{
				return pathEnabled;
			}
			set
			{
				pathEnabled = value;
			}
		}

		internal long SetAnnotationFlags
		{
			get
			{
				return lockID;
			}
			set
			{
				lockID = value;
			}
		}

		internal long ClearAnnotationFlags
		{
			get
			{
				return fontCache;
			}
			set
			{
				fontCache = value;
			}
		}

		internal PdfCosArray CleanStub
		{
			get
			{
				return keywordsHandle;
			}
			set
			{
				keywordsHandle = value;
			}
		}
	}
}
