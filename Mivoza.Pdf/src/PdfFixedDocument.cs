using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Security;
using Mivoza.Pdf.DigitalSignatures;
using Mivoza.Pdf.Forms;
using Mivoza.Pdf.Graphics.OptionalContent;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf
{
	/// <summary>
	/// A document made of fixed pages: a new one, or one loaded from a PDF file. The pages, form,
	/// outline, metadata, optional content and structure tree work directly on the catalog of the
	/// underlying file, so saving writes what they hold.
	/// </summary>
	public class PdfFixedDocument : PdfDocument
	{
		private PdfPageCollection pages;
		private PdfForm form;
		private PdfOutlineItemCollection outline;
		private PdfXmpMetadata xmpMetadata;
		private PdfOptionalContentProperties optionalContentProperties;
		private PdfStructureTree structureTree;
		private PdfSaveContext saveContext;
		private Dictionary<PdfCosDictionary, PdfStructureElement> structureElements;
		private int preparedSession;

		/// <summary>
		/// Creates an empty document.
		/// </summary>
		public PdfFixedDocument()
		{
			InitDocument(pdfFile);
		}

		/// <summary>
		/// Loads the document from a stream; the position of the stream is the start of the file.
		/// </summary>
		public PdfFixedDocument(Stream stream)
			: this(stream, null)
		{
		}

		/// <summary>
		/// Loads an encrypted document with the user or owner password.
		/// </summary>
		public PdfFixedDocument(Stream stream, string password)
			: this(new PdfFile(stream, password, null))
		{
		}

		internal PdfFixedDocument(PdfFile file)
		{
			pdfFile = file;
			InitDocument(file);
		}

		/// <summary>
		/// Gives the document its ID and reads the parts of the catalog that are objects of their
		/// own; the form and the outline are read when they are first asked for.
		/// </summary>
		protected override void InitDocument(PdfFile file)
		{
			base.InitDocument(file);
			securityHandler = file.SecurityHandler;
			structureElements = new Dictionary<PdfCosDictionary, PdfStructureElement>();
			pages = new PdfPageCollection(this, true, true, true);

			PdfCosDictionary ocProperties = file.SortConnection[PdfNames.OCProperties] as PdfCosDictionary;
			if (ocProperties != null)
			{
				optionalContentProperties = new PdfOptionalContentProperties(ocProperties);
			}

			PdfCosStream metadata = file.SortConnection[PdfNames.Metadata] as PdfCosStream;
			if (metadata != null)
			{
				xmpMetadata = new PdfXmpMetadata(metadata);
			}

			PdfCosDictionary structTreeRoot = file.SortConnection[PdfNames.StructTreeRoot] as PdfCosDictionary;
			if (structTreeRoot != null)
			{
				structureTree = new PdfStructureTree(structTreeRoot, this);
				structureTree.ParentDocument = this;
			}
		}

		#region Properties

		public PdfPageCollection Pages
		{
			get { return pages; }
		}

		/// <summary>
		/// Gets the interactive form; a document without one gets an empty form.
		/// </summary>
		public PdfForm Form
		{
			get
			{
				if (form == null)
				{
					form = new PdfForm(this, pdfFile.SortConnection);
				}
				return form;
			}
		}

		/// <summary>
		/// Gets the bookmarks; a document without an outline gets an empty one.
		/// </summary>
		public PdfOutlineItemCollection Outline
		{
			get
			{
				if (outline == null)
				{
					PdfCosDictionary outlines = pdfFile.SortConnection[PdfNames.Outlines] as PdfCosDictionary;
					bool loaded = outlines != null;
					if (outlines == null)
					{
						outlines = new PdfCosDictionaryContainer();
						outlines[PdfNames.Type] = PdfNames.Outlines;
						outlines[PdfNames.Count] = new PdfCosNumber(0);
						pdfFile.SortConnection[PdfNames.Outlines] = outlines;
					}
					outline = new PdfOutlineItemCollection(null);
					outline.SearchPartition = this;
					if (loaded)
					{
						LoadOutlineItems(outlines[PdfNames.First] as PdfCosDictionary, outline);
					}
				}
				return outline;
			}
		}

		/// <summary>
		/// Gets or sets the XMP metadata; reading it on a document without metadata adds an empty
		/// metadata stream to the catalog. The packet is brought in line with the document
		/// information when the document is saved.
		/// </summary>
		public PdfXmpMetadata XmpMetadata
		{
			get
			{
				if (xmpMetadata == null)
				{
					XmpMetadata = new PdfXmpMetadata();
				}
				return xmpMetadata;
			}
			set
			{
				xmpMetadata = value;
				pdfFile.SortConnection[PdfNames.Metadata] = (value != null) ? value.SplitQueue : null;
			}
		}

		public PdfOptionalContentProperties OptionalContentProperties
		{
			get { return optionalContentProperties; }
			set
			{
				optionalContentProperties = value;
				pdfFile.SortConnection[PdfNames.OCProperties] = (value != null) ? value.CopyStream : null;
			}
		}

		public PdfStructureTree StructureTree
		{
			get { return structureTree; }
			set
			{
				structureTree = value;
				if (value != null)
				{
					value.ParentDocument = this;
				}
				pdfFile.SortConnection[PdfNames.StructTreeRoot] = (value != null) ? value.CosDictionary : null;
			}
		}

		/// <summary>
		/// The writer of a save started with BeginSave, which PdfPage.Save writes pages through;
		/// null when no such save is running.
		/// </summary>
		internal PdfSaveContext SaveOptions
		{
			get { return saveContext; }
		}

		/// <summary>
		/// The structure elements of the document by their dictionaries, filled as elements are
		/// read.
		/// </summary>
		internal Dictionary<PdfCosDictionary, PdfStructureElement> SortPath
		{
			get { return structureElements; }
		}

		#endregion

		#region Saving

		public override void Save(Stream stream, PdfSecurityHandler securityHandler, bool enableObjectCompression)
		{
			if (sessionID == 0)
			{
				sessionID = pdfFile.TestStream().Next();
			}
			// A document that SplitStore has just prepared for this session is not prepared twice;
			// only its metadata packet is brought up to date, as a formatter may have changed it.
			if (preparedSession != sessionID)
			{
				SplitStore(sessionID);
			}
			else
			{
				UpdateMetadata();
			}
			PrepareSecurityHandler(securityHandler);
			long fileStart = stream.Position;
			base.Save(stream, securityHandler, enableObjectCompression);
			preparedSession = 0;
			SignFields(stream, fileStart);
		}

		/// <summary>
		/// With the file written, fills in the ByteRange and Contents each signature field reserved:
		/// the signed ranges are the whole file except the Contents value.
		/// </summary>
		private void SignFields(Stream stream, long fileStart)
		{
			if (form == null)
				return;
			stream.Flush();
			long fileEnd = stream.Position;
			foreach (PdfField field in form.Fields)
			{
				PdfBaseDigitalSignature signature = (field as PdfSignatureField)?.Signature;
				if (signature == null || signature.SplitQueue == 0)
					continue;
				long[] ranges = { 0, signature.SplitControl - fileStart, signature.QuoteResource - fileStart, fileEnd - signature.QuoteResource };
				string byteRange = string.Format(CultureInfo.InvariantCulture, "[{0} {1} {2} {3}", ranges[0], ranges[1], ranges[2], ranges[3]);
				WriteAt(stream, signature.SplitQueue, byteRange.PadRight(33) + "]");
				byte[] value = signature.BuildBuilder(new ByteRangeStream(stream, new long[] { fileStart, ranges[1], signature.QuoteResource, ranges[3] }));
				byte[] contents = new byte[(signature.QuoteResource - signature.SplitControl - 2) / 2];
				Array.Copy(value, contents, Math.Min(value.Length, contents.Length));
				WriteAt(stream, signature.SplitControl, PdfValueConverter.ToHexString(contents));
			}
			stream.Position = fileEnd;
		}

		private static void WriteAt(Stream stream, long position, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			stream.Position = position;
			stream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Starts a save that writes the pages one at a time through PdfPage.Save; EndSave writes
		/// the rest of the document.
		/// </summary>
		public void BeginSave(Stream stream)
		{
			BeginSave(stream, null);
		}

		public void BeginSave(Stream stream, PdfSecurityHandler securityHandler)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			if (sessionID == 0)
			{
				sessionID = pdfFile.TestStream().Next();
			}
			PrepareSecurityHandler(securityHandler);
			saveContext = pdfFile.PrintLine(stream, securityHandler, 1, sessionID);
		}

		public void EndSave()
		{
			if (saveContext == null)
			{
				throw new InvalidOperationException("Save procedure must be initiated using BeginSave.");
			}
			SplitStore(sessionID);
			pdfFile.FreeConfig(saveContext, id);
			saveContext = null;
			preparedSession = 0;
		}

		/// <summary>
		/// Brings the catalog up to date before it is written or checked: the structure tree maps
		/// the marked content of the pages, and the XMP packet takes the document information.
		/// The seed becomes the session that the next save writes with.
		/// </summary>
		internal void SplitStore(int seed)
		{
			sessionID = seed;
			preparedSession = seed;
			// Embeds the subset fonts and prepares the annotations of every page for this session.
			for (int i = 0; i < pages.Count; i++)
			{
				pages[i].InsertDrive(seed);
			}
			if (structureTree != null)
			{
				structureTree.ParentDocument = this;
				structureTree.RegisterStructureElementsInParentDocument();
			}
			UpdateMetadata();
		}

		private void UpdateMetadata()
		{
			// The packet follows the information dictionary when the document has one, and a
			// PDF/A or PDF/UA identification is always written; otherwise the packet is kept as set.
			PdfCosDictionaryContainer info = pdfFile.DisconnectServer;
			if (xmpMetadata != null && (info != null || xmpMetadata.PublishServer || xmpMetadata.SortConnection))
			{
				xmpMetadata.ShowServer(info != null ? new PdfDocumentInformation(info) : new PdfDocumentInformation());
			}
		}

		/// <summary>
		/// The handler derives its keys from the document ID, so it gets the ID first.
		/// </summary>
		private void PrepareSecurityHandler(PdfSecurityHandler securityHandler)
		{
			if (securityHandler != null)
			{
				securityHandler.ProcessXmlFile = id;
				securityHandler.FreeConfig();
			}
		}

		#endregion

		/// <summary>
		/// Wraps the outline items of a loaded file. The dictionaries are already linked and
		/// counted, so the counts are left as they are while the items are added.
		/// </summary>
		private static void LoadOutlineItems(PdfCosDictionary outlineDictionary, PdfOutlineItemCollection items)
		{
			items.UpdateAspect = true;
			while (outlineDictionary != null)
			{
				PdfCosDictionary next = outlineDictionary[PdfNames.Next] as PdfCosDictionary;
				PdfOutlineItem item = new PdfOutlineItem(outlineDictionary);
				items.Add(item);
				LoadOutlineItems(outlineDictionary[PdfNames.First] as PdfCosDictionary, item.Items);
				outlineDictionary = next;
			}
			items.UpdateAspect = false;
		}
	}
}
