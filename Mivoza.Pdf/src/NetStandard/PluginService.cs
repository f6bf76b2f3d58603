using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// One form field read from a form-data file: full name, value or value list, and six flag
	/// entries.
	/// </summary>
	internal class PluginService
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

		internal string GenerateActivator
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

		internal string[] SaveAction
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

		internal long ListPackage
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

		internal long CloseStream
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

		internal long ToggleDatabase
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

		internal long ClearTreeNode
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

		internal long ExitComponent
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

		internal long CleanPlugin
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
