using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Represent defines an action that will be performed when signing is finished.
	///
	///  Use this object to restrict changes to field values after document was signed.
	/// </summary>
	public class PdfSignatureLockFieldAction
	{
		PdfCosDictionary dictionary;

		/// <summary>
		/// Creats new instance of the <see cref="PdfSignatureLockFieldAction"/> class. 
		/// </summary>
		public PdfSignatureLockFieldAction()
			: this(new PdfCosDictionaryContainer())
		{
			// A new lock action defaults to locking all fields.
			dictionary[PdfNames.Type] = PdfNames.SigFieldLock;
			dictionary[PdfNames.Action] = PdfNames.All;
		}

		internal PdfSignatureLockFieldAction(PdfCosDictionary dictionary)
		{
			this.dictionary = dictionary;
		}

		internal PdfCosDictionary Dictionary
		{
			get
			{
				return dictionary;
			}
		}

		/// <summary>
		/// Gets on set a field signature lock type.
		/// </summary>
		public PdfSignatureLockType SignatureLockType
		{
			get
			{
				PdfSignatureLockType signatureLockType = PdfSignatureLockType.All;

				// A missing Action is read as All, and any unrecognized value also falls back to
				// All.
				string action = this.dictionary.SelectSolution("/Action", "/All");

				if (action == "/All")
				{
					signatureLockType = PdfSignatureLockType.All;
				}
				else if (action == "/Exclude")
				{
					signatureLockType = PdfSignatureLockType.Exclude;
				}
				else if (action == "/Include")
				{
					signatureLockType = PdfSignatureLockType.Include;
				}


				return signatureLockType;
			}
			set
			{
				// The enum member name becomes the PDF name, so the member names must stay All,
				// Exclude and Include.
				dictionary[PdfNames.Action] = new PdfCosName("/" + value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets a list of names of fields to lock. 
		/// </summary>
		public string[] Fields
		{
			get
			{
				List<string> fields = new List<string>();

				// A missing Fields array yields an empty array rather than null.
				PdfCosArray fieldsArray = this.dictionary[PdfNames.Fields] as PdfCosArray;
				if (fieldsArray != null)
				{
					for (int i = 0; i < fieldsArray.Length; i++)
					{
						fields.Add(fieldsArray.GetElementAsString(i));
					}
				}

				return fields.ToArray();
			}
			set
			{
				// Assigning null removes the Fields entry altogether.
				if (value == null)
				{
					this.dictionary[PdfNames.Fields] = null;
				}
				else
				{
					PdfCosArray array = new PdfCosArray();
					for (int i = 0; i < value.Length; i++)
					{
						array.Add(new PdfCosString(value[i]));
					}

					this.dictionary[PdfNames.Fields] = array;
				}
			}
		}
	}
}
