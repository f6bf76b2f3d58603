using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.DigitalSignatures;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Represents a 'dictionary container' built-in object.
	/// </summary>
	internal class PackageService : PdfCosDictionaryContainer
	{
		#region digital signature dictionaries

		private PdfDigitalSignature signature;

		#endregion digital signature dictionaries

		/// <summary>
		/// Creates new instance of PdfCosDictionaryContainer class.
		/// </summary>
		/// <param name="signature">The digital signature.</param>
		internal PackageService(PdfDigitalSignature signature)
		{
			this.signature = signature;
		}

		/// <summary>
		/// Creates a new instance of PdfCosDictionaryContainer class.
		/// </summary>
		/// <param name="dictionary">An PdfCosDictionary object to copy the items of the dictionary object into the dictionary container.</param>
		internal PackageService(PdfCosDictionary dictionary)
		{
			foreach (string key in dictionary.Keys)
			{
				// Entries are copied with AllocateTemplate rather than shared with the source
				// dictionary.
				this[key] = dictionary[key].ViewAssistant();
			}

			//initialize the contents key to a fixed length to be overwritten next time before saving.
			PdfCosString contents = dictionary[PdfNames.Contents] as PdfCosString;

			if (contents != null)
			{
				// Keeps Contents at the same text length as the existing signature so offsets stay
				// fixed.
				string contentsText = TreeNodeSettings.CloseAspect(contents.BinaryValue);

				this[PdfNames.Contents] = new PdfCosRawString(contentsText);
			}

			// Blank placeholder whose width is reserved so the real byte range can be written over
			// it without moving later bytes.
			this[PdfNames.ByteRange] = new PdfCosRawString("[                                ]");
		}

		#region fields

		private long contentsStart;

		private long contentsEnd;

		private long byteRangeStart;

		#endregion fields

		/// <summary>
		/// Gets the byte range, contents start postions within the file. It can be used to distinguish inserted/appended PdfCosDictionaryContainer.
		/// </summary>
		internal long ListTemplate
		{
			get
			{
				return this.contentsStart;
			}

			set
			{
				this.contentsStart = value;
			}
		}

		internal long ReplaceSymbol
		{
			get
			{
				return this.contentsEnd;
			}
			set
			{
				this.contentsEnd = value;
			}
		}

		internal long ShowMethod
		{
			get
			{
				return this.byteRangeStart;
			}
			set
			{
				this.byteRangeStart = value;
			}
		}





		/// <summary>
		/// <see cref="Mivoza.Pdf.Core.Cos.PdfCosObject.Save(DirectoryDictionary, long)"/> documentation.
		/// </summary>
		/// <param name="saveContext"><see cref="Mivoza.Pdf.Core.Cos.PdfCosObject.Save(DirectoryDictionary, long)"/> documentation.</param>
		/// <param name="objectNumber"><see cref="Mivoza.Pdf.Core.Cos.PdfCosObject.Save(DirectoryDictionary, long)"/> documentation.</param>
		internal override void Save(DirectoryDictionary saveContext, long objectNumber)
		{
			// When a signature is set, Contents is zero-filled at the size from LoadNetwork; the signature is patched into
			// this span later at contentsStart..contentsEnd.
			if (this.signature != null)
			{
				string contentsText = TreeNodeSettings.CloseAspect(new byte[this.signature.LoadNetwork()]);

				this[PdfNames.Contents] = new PdfCosRawString(contentsText);
			}

			// File offset for the cross-reference table, taken before the header.
			saveContext.PublishServer[this.HidePackage] = saveContext.QuoteResource.Position;

			StoreCollection.DisconnectBuilder(saveContext.QuoteResource, this.HidePackage);

			StoreCollection.ConnectPage(saveContext.QuoteResource, "0 obj\n");

			StoreCollection.ConnectPage(saveContext.QuoteResource, "<<\n");

			foreach (KeyValuePair<PdfCosName, PdfCosObject> item in PrintFile)
			{
				PdfCosDictionaryContainer dictionary = item.Value as PdfCosDictionaryContainer;

				if (dictionary != null)
				{
					// Nested containers are written as references "N 0 R", not inline, so they
					// must already have numbers.
					StoreCollection.ConnectPage(saveContext.QuoteResource, item.Key.Value + " ");

					StoreCollection.DisconnectBuilder(saveContext.QuoteResource, dictionary.HidePackage);

					StoreCollection.ConnectPage(saveContext.QuoteResource, "0 R\n");
				}
				else
				{
					StoreCollection.ConnectPage(saveContext.QuoteResource, item.Key.Value + " ");

					if (item.Key.Equals(PdfNames.ByteRange))
					{
						// Offset right after the key and space, where the ByteRange placeholder
						// starts.
						this.byteRangeStart = saveContext.QuoteResource.Position;
					}

					if (item.Key.Equals(PdfNames.Contents))
					{
						this.contentsStart = saveContext.QuoteResource.Position;
					}

					item.Value.Save(saveContext, objectNumber);

					if (item.Key.Equals(PdfNames.Contents))
					{
						// Together with contentsStart this bounds the bytes left out of the signed
						// range.
						this.contentsEnd = saveContext.QuoteResource.Position;
					}
				}
			}

			StoreCollection.ConnectPage(saveContext.QuoteResource, ">>");

			StoreCollection.ConnectPage(saveContext.QuoteResource, "\nendobj\r\n");
		}
	}
}
