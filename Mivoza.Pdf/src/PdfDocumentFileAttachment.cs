/*
 * Represents one embedded file as a chain: a FileSpecification, its EmbeddedFileDictionary, and
 * that dictionary's EmbeddedFileStream, plus a PdfCosString used as the attachment's key. Getters
 * for payload, MIME type and dates return null or DateTime.MinValue when a link in the chain is
 * missing. Their setters create any missing link before writing. The public constructor builds the
 * full chain and stamps both dates with the current time. The internal one wraps an existing file
 * specification dictionary and leaves the key empty.
 */
using System;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf
{
	public class PdfDocumentFileAttachment
	{
		public PdfDocumentFileAttachment()
		{
			EmbeddedFileStream activityContext = new EmbeddedFileStream();
			EmbeddedFileDictionary dialogInvoker = new EmbeddedFileDictionary();
			dialogInvoker.EmbeddedFile = activityContext;
			this._fileSpec = new FileSpecification();
			this._fileSpec.EmbeddedFile = dialogInvoker;
			this.RelationshipToOwner = PdfFileAttachmentRelationship.Unspecified;
			this._name = new Core.Cos.PdfCosString();
			DateTime now = DateTime.Now;
			this.CreationDate = now;
			this.ModifyDate = now;
		}

		internal PdfDocumentFileAttachment(Core.Cos.PdfCosDictionary dictionary)
		{
			// The key starts empty; when loading from the catalog, the collection assigns the name
			// tree key right after construction.
			this._name = new Core.Cos.PdfCosString();
			this._fileSpec = new FileSpecification(dictionary);
		}

		/// <summary>
		/// Runs the parameterless constructor first so the chain exists; then Payload stamps both
		/// dates again.
		/// </summary>
		public PdfDocumentFileAttachment(byte[] fileData) : this()
		{
			this.Payload = fileData;
		}

		internal FileSpecification BuildBuilder
		{
			get
			{
				return this._fileSpec;
			}
			set
			{
				this._fileSpec = value;
			}
		}

		/// <summary>
		/// This key object is shared by reference with the collection's names array, so changing
		/// its Value renames the entry there too.
		/// </summary>
		internal Core.Cos.PdfCosString SearchPlugin
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
			}
		}

		public PdfFileAttachmentRelationship RelationshipToOwner
		{
			get
			{
				PdfFileAttachmentRelationship result = PdfFileAttachmentRelationship.Unspecified;
				// Reads /AFRelationship, defaulting to /Unspecified; any name other than the four
				// matched below also maps to Unspecified.
				string a = this._fileSpec.CosObject.SelectSolution("/AFRelationship", "/Unspecified");
				if (a == "/Source")
				{
					result = PdfFileAttachmentRelationship.Source;
				}
				else if (a == "/Data")
				{
					result = PdfFileAttachmentRelationship.Data;
				}
				else if (a == "/Alternative")
				{
					result = PdfFileAttachmentRelationship.Alternative;
				}
				else if (a == "/Supplement")
				{
					result = PdfFileAttachmentRelationship.Supplement;
				}
				return result;
			}
			set
			{
				// Writes the enum name as a PDF name; for example, Source becomes /Source.
				this._fileSpec.CosObject["/AFRelationship"] = new Core.Cos.PdfCosName("/" + value.ToString());
			}
		}

		public byte[] Payload
		{
			get
			{
				byte[] a = null;
				if (this._fileSpec != null && this._fileSpec.EmbeddedFile != null && this._fileSpec.EmbeddedFile.EmbeddedFile != null)
				{
					a = this._fileSpec.EmbeddedFile.EmbeddedFile.FileData;
				}
				return a;
			}
			set
			{
				// Null is rejected; an empty array is accepted.
				if (value == null)
				{
					throw new ArgumentNullException("Data");
				}
				if (this._fileSpec == null)
				{
					this._fileSpec = new FileSpecification();
				}
				if (this._fileSpec.EmbeddedFile == null)
				{
					this._fileSpec.EmbeddedFile = new EmbeddedFileDictionary();
				}
				if (this._fileSpec.EmbeddedFile.EmbeddedFile == null)
				{
					this._fileSpec.EmbeddedFile.EmbeddedFile = new EmbeddedFileStream();
				}
				this._fileSpec.EmbeddedFile.EmbeddedFile.FileData = value;
				// Replacing the payload stamps both the creation and modification dates, so a new
				// payload also resets CreationDate.
				this._fileSpec.EmbeddedFile.EmbeddedFile.CreationDate = DateTime.Now;
				this._fileSpec.EmbeddedFile.EmbeddedFile.ModificationDate = DateTime.Now;
			}
		}

		public string FileName
		{
			get
			{
				return this._fileSpec.FileName;
			}
			set
			{
				// Only a changed name is written, and it updates both the file specification and
				// the shared key, so the attachment's key follows its file name.
				if (value != this.FileName)
				{
					this._fileSpec.FileName = value;
					this._name.Value = value;
				}
			}
		}

		public string MimeType
		{
			get
			{
				string result = null;
				if (this._fileSpec != null && this._fileSpec.EmbeddedFile != null && this._fileSpec.EmbeddedFile.EmbeddedFile != null)
				{
					result = this._fileSpec.EmbeddedFile.EmbeddedFile.MimeType;
				}
				return result;
			}
			set
			{
				if (this._fileSpec == null)
				{
					this._fileSpec = new FileSpecification();
				}
				if (this._fileSpec.EmbeddedFile == null)
				{
					this._fileSpec.EmbeddedFile = new EmbeddedFileDictionary();
				}
				if (this._fileSpec.EmbeddedFile.EmbeddedFile == null)
				{
					this._fileSpec.EmbeddedFile.EmbeddedFile = new EmbeddedFileStream();
				}
				this._fileSpec.EmbeddedFile.EmbeddedFile.MimeType = value;
				// Changing the MIME type bumps only the modification date.
				this._fileSpec.EmbeddedFile.EmbeddedFile.ModificationDate = DateTime.Now;
			}
		}

		public string Description
		{
			get
			{
				return this._fileSpec.Description;
			}
			set
			{
				this._fileSpec.Description = value;
				// Updating the description also bumps the modification date.
				this.ModifyDate = DateTime.Now;
			}
		}

		public DateTime CreationDate
		{
			get
			{
				DateTime result = DateTime.MinValue;
				if (this._fileSpec != null && this._fileSpec.EmbeddedFile != null && this._fileSpec.EmbeddedFile.EmbeddedFile != null)
				{
					result = this._fileSpec.EmbeddedFile.EmbeddedFile.CreationDate;
				}
				return result;
			}
			set
			{
				if (this._fileSpec == null)
				{
					this._fileSpec = new FileSpecification();
				}
				if (this._fileSpec.EmbeddedFile == null)
				{
					this._fileSpec.EmbeddedFile = new EmbeddedFileDictionary();
				}
				if (this._fileSpec.EmbeddedFile.EmbeddedFile == null)
				{
					this._fileSpec.EmbeddedFile.EmbeddedFile = new EmbeddedFileStream();
				}
				// Sets only the creation date; the modification date is left as it is.
				this._fileSpec.EmbeddedFile.EmbeddedFile.CreationDate = value;
			}
		}

		public DateTime ModifyDate
		{
			get
			{
				DateTime result = DateTime.MinValue;
				if (this._fileSpec != null && this._fileSpec.EmbeddedFile != null && this._fileSpec.EmbeddedFile.EmbeddedFile != null)
				{
					result = this._fileSpec.EmbeddedFile.EmbeddedFile.ModificationDate;
				}
				return result;
			}
			set
			{
				if (this._fileSpec == null)
				{
					this._fileSpec = new FileSpecification();
				}
				if (this._fileSpec.EmbeddedFile == null)
				{
					this._fileSpec.EmbeddedFile = new EmbeddedFileDictionary();
				}
				if (this._fileSpec.EmbeddedFile.EmbeddedFile == null)
				{
					this._fileSpec.EmbeddedFile.EmbeddedFile = new EmbeddedFileStream();
				}
				this._fileSpec.EmbeddedFile.EmbeddedFile.ModificationDate = value;
			}
		}

		private FileSpecification _fileSpec;

		private Core.Cos.PdfCosString _name;
	}
}
