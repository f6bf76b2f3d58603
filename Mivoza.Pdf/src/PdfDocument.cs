/*
 * Abstract base for a PDF document built around the PdfFile it reads from and writes to. Load
 * parses a file or stream into a PdfFile and returns a PdfPortfolio when the dictionary from
 * SortConnection has a Collection entry, otherwise a PdfFixedDocument. Every Save overload funnels
 * into the stream overload, which picks a session number once and passes the stream, id, security
 * handler and compression flag to the PdfFile. Language and DocumentSecurityStore read and write
 * entries of that same dictionary.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Security;
using Mivoza.Pdf.NetStandard;
using Mivoza.Pdf.DigitalSignatures;
using Mivoza.Pdf.Portfolios;

namespace Mivoza.Pdf
{
	public abstract class PdfDocument
	{
		/// <summary>
		/// Lets internal code fix the session number before Save; a nonzero value stops Save from
		/// drawing a random one.
		/// </summary>
		internal int ToggleSelection
		{
			set
			{
				sessionID = value;
			}
		}

		internal PdfFile ExtractDeployment
		{
			get
			{
				return pdfFile;
			}
		}

		public PdfCosDictionary CosDictionary
		{
			get
			{
				return pdfFile.SortConnection;
			}
		}

		public byte[] ID
		{
			get
			{
				return id;
			}
		}

		public PdfSecurityHandler SecurityHandler
		{
			get
			{
				return securityHandler;
			}
		}

		public PdfDocumentSecurityStore DocumentSecurityStore
		{
			get
			{
				return documentSecurityStore;
			}
			set
			{
				documentSecurityStore = value;
				// Assigning null writes null for the DSS key in place of a security store
				// dictionary.
				if (documentSecurityStore == null)
				{
					pdfFile.SortConnection[PdfNames.DSS] = null;
					return;
				}
				pdfFile.SortConnection[PdfNames.DSS] = documentSecurityStore.CosDocumentSecurityStore;
			}
		}

		public virtual string Language
		{
			get
			{
				return pdfFile.SortConnection.GetKeyValueAsString(PdfNames.Lang, null);
			}
			set
			{
				pdfFile.SortConnection[PdfNames.Lang] = ((value == null) ? null : new PdfCosString(value));
			}
		}

		protected PdfDocument()
		{
			sessionID = 0;
			pdfFile = new PdfFile();
		}

		/// <summary>
		/// Fills id with 16 random bytes from a new Random; the file argument is not read here.
		/// </summary>
		protected virtual void InitDocument(PdfFile file)
		{
			Random random = new Random();
			id = new byte[16];
			int i = 0;
			while (i < id.Length)
			{
				id[i] = (byte)random.Next(256);
				i++;
			}
		}

		protected virtual void UpdateFileAttachments()
		{
		}

		public static PdfDocument Load(string fileName)
		{
			return PdfDocument.Load(fileName, null);
		}

		public static PdfDocument Load(string fileName, string password)
		{
			// The file is opened read-only with shared read access and is disposed as soon as the
			// stream overload returns.
			FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
			PdfDocument result;
			try
			{
				result = PdfDocument.Load(fileStream, password);
			}
			finally
			{
				if (fileStream != null)
				{
					((IDisposable)fileStream).Dispose();
				}
			}
			return result;
		}

		public void Save(string fileName)
		{
			this.Save(fileName, null, false);
		}

		public void Save(string fileName, PdfSecurityHandler securityHandler)
		{
			this.Save(fileName, securityHandler, false);
		}

		public void Save(string fileName, bool enableObjectCompression)
		{
			this.Save(fileName, null, enableObjectCompression);
		}

		public virtual void Save(string fileName, PdfSecurityHandler securityHandler, bool enableObjectCompression)
		{
			// FileMode.Create truncates an existing file before writing.
			FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
			try
			{
				this.Save(fileStream, securityHandler, enableObjectCompression);
				fileStream.Flush();
				fileStream.Close();
			}
			finally
			{
				if (fileStream != null)
				{
					((IDisposable)fileStream).Dispose();
				}
			}
		}

		public static PdfDocument Load(Stream stream)
		{
			return PdfDocument.Load(stream, null);
		}

		public static PdfDocument Load(Stream stream, string password)
		{
			PdfDocument pdfDocument = null;
			PdfFile pdfFile = new PdfFile(stream, password, null);
			if (pdfFile.SortConnection[PdfNames.Collection] == null)
			{
				pdfDocument = new PdfFixedDocument(pdfFile);
			}
			else
			{
				pdfDocument = new PdfPortfolio(pdfFile);
			}
			return pdfDocument;
		}

		public void Save(Stream stream)
		{
			this.Save(stream, null);
		}

		public void Save(Stream stream, PdfSecurityHandler securityHandler)
		{
			this.Save(stream, securityHandler, false);
		}

		public void Save(Stream stream, bool enableObjectCompression)
		{
			this.Save(stream, null, enableObjectCompression);
		}

		public virtual void Save(Stream stream, PdfSecurityHandler securityHandler, bool enableObjectCompression)
		{
			// A session number of 0 means none has been chosen; once one is drawn it is kept, so
			// later saves of this document reuse it.
			Random random = pdfFile.TestStream();
			if (sessionID == 0)
			{
				sessionID = random.Next();
			}
			pdfFile.UnregisterToolbar(stream, id, securityHandler, enableObjectCompression, sessionID);
		}

		protected int sessionID;

		protected PdfFile pdfFile;

		protected byte[] id;

		protected PdfSecurityHandler securityHandler;

		protected PdfDocumentSecurityStore documentSecurityStore;
	}
}
