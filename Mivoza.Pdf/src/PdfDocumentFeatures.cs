namespace Mivoza.Pdf
{
	/// <summary>
	/// Selects the parts of a PDF file that are read when it is loaded. Every part is read unless
	/// it is switched off.
	/// </summary>
	public class PdfDocumentFeatures
	{
		private bool enablePages;
		private bool enablePageAnnotations;
		private bool enablePageGraphics;
		private bool enableDocumentOutline;
		private bool enableDocumentFormFields;
		private bool enableDocumentJavaScriptBlocks;
		private bool enableDocumentFileAttachments;
		private bool enableDocumentNamedDestinations;
		private bool enableArticleThreads;
		private bool enableStructureTree;

		public PdfDocumentFeatures()
		{
			enablePages = true;
			enablePageAnnotations = true;
			enablePageGraphics = true;
			enableDocumentOutline = true;
			enableDocumentFormFields = true;
			enableDocumentJavaScriptBlocks = true;
			enableDocumentFileAttachments = true;
			enableDocumentNamedDestinations = true;
			enableArticleThreads = true;
			enableStructureTree = true;
		}

		public bool EnablePages
		{
			get { return enablePages; }
			set { enablePages = value; }
		}

		public bool EnablePageAnnotations
		{
			get { return enablePageAnnotations; }
			set { enablePageAnnotations = value; }
		}

		public bool EnablePageGraphics
		{
			get { return enablePageGraphics; }
			set { enablePageGraphics = value; }
		}

		public bool EnableDocumentOutline
		{
			get { return enableDocumentOutline; }
			set { enableDocumentOutline = value; }
		}

		public bool EnableDocumentFormFields
		{
			get { return enableDocumentFormFields; }
			set { enableDocumentFormFields = value; }
		}

		public bool EnableDocumentJavaScriptBlocks
		{
			get { return enableDocumentJavaScriptBlocks; }
			set { enableDocumentJavaScriptBlocks = value; }
		}

		public bool EnableDocumentFileAttachments
		{
			get { return enableDocumentFileAttachments; }
			set { enableDocumentFileAttachments = value; }
		}

		public bool EnableDocumentNamedDestinations
		{
			get { return enableDocumentNamedDestinations; }
			set { enableDocumentNamedDestinations = value; }
		}

		/// <summary>
		/// Whether the article threads (/Threads in the name tree) are read.
		/// </summary>
		internal bool SplitQueue
		{
			get { return enableArticleThreads; }
			set { enableArticleThreads = value; }
		}

		/// <summary>
		/// Whether the logical structure tree (/StructTreeRoot) is read.
		/// </summary>
		internal bool PublishServer
		{
			get { return enableStructureTree; }
			set { enableStructureTree = value; }
		}
	}
}
