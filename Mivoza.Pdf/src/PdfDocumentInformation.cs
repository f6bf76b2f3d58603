/*
 * Exposes the text and date entries of a document information dictionary as properties. Getters
 * read through SelectSolution with an empty-string default, so a missing entry reads as empty
 * text. Every setter goes through SetString, which writes a new PdfCosString or removes the key.
 * Dates are stored as PDF date strings through PdfValueConverter, and DateTime.MinValue stands for
 * an absent date.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf
{
	public class PdfDocumentInformation
	{
		/// <summary>
		/// Wraps an existing dictionary and writes no defaults, so the setters below change that
		/// dictionary in place.
		/// </summary>
		internal PdfDocumentInformation(PdfCosDictionaryContainer documentInfo)
		{
			this._dictionary = documentInfo;
		}

		public PdfDocumentInformation() : this(new PdfCosDictionaryContainer())
		{
			// New documents get default creator, producer and date values. Existing documents keep
			// whatever their dictionary holds.
			this.Creator = "Mivoza.Pdf (http://www.pdf-producer.example)";
			this.Producer = "Mivoza.Pdf (http://www.pdf-producer.example)";
			this.CreationDate = DateTime.Now;
			this.ModifyDate = DateTime.Now;
		}

		internal PdfCosDictionaryContainer UpdateRegistry
		{
			get
			{
				return this._dictionary;
			}
		}

		public PdfCosDictionary CosDictionary
		{
			get
			{
				return this._dictionary;
			}
		}

		public string Title
		{
			get
			{
				return this._dictionary.SelectSolution("/Title", "");
			}
			set
			{
				// Null removes Title, while an empty string stores an empty entry that the getter
				// cannot tell apart from a missing one.
				this.SetString(PdfNames.Title, value);
			}
		}

		public string Author
		{
			get
			{
				return this._dictionary.SelectSolution("/Author", "");
			}
			set
			{
				this.SetString(PdfNames.Author, value);
			}
		}

		public string Subject
		{
			get
			{
				return this._dictionary.SelectSolution("/Subject", "");
			}
			set
			{
				this.SetString(PdfNames.Subject, value);
			}
		}

		public string Keywords
		{
			get
			{
				return this._dictionary.SelectSolution("/Keywords", "");
			}
			set
			{
				this.SetString(PdfNames.Keywords, value);
			}
		}

		public string Creator
		{
			get
			{
				return this._dictionary.SelectSolution("/Creator", "");
			}
			set
			{
				this.SetString(PdfNames.Creator, value);
			}
		}

		public string Producer
		{
			get
			{
				return this._dictionary.SelectSolution("/Producer", "");
			}
			set
			{
				this.SetString(PdfNames.Producer, value);
			}
		}

		public DateTime CreationDate
		{
			get
			{
				string text = this._dictionary.SelectSolution("/CreationDate", "");
				// A missing or empty date is read as DateTime.MinValue. Setting MinValue removes
				// the entry, so the two directions agree.
				if (text.Length == 0)
				{
					return DateTime.MinValue;
				}
				return PdfValueConverter.ParsePdfDate(text);
			}
			set
			{
				string value2 = (value == DateTime.MinValue) ? null : PdfValueConverter.FormatPdfDate(value);
				this.SetString(PdfNames.CreationDate, value2);
			}
		}

		public DateTime ModifyDate
		{
			get
			{
				// ModDate follows the same rule as CreationDate, so an empty or missing value
				// reads as DateTime.MinValue.
				string text = this._dictionary.SelectSolution("/ModDate", "");
				if (text.Length == 0)
				{
					return DateTime.MinValue;
				}
				return PdfValueConverter.ParsePdfDate(text);
			}
			set
			{
				// MinValue becomes null and removes ModDate. Any other value is formatted first.
				string value2 = (value == DateTime.MinValue) ? null : PdfValueConverter.FormatPdfDate(value);
				this.SetString(PdfNames.ModDate, value2);
			}
		}

		private void SetString(PdfCosName name, string data)
		{
			if (data == null)
			{
				// Null removes the key instead of storing an empty string.
				this._dictionary[name] = null;
				return;
			}
			// Each set replaces the entry with a new PdfCosString instead of changing the old one.
			this._dictionary[name] = new PdfCosString(data);
		}

		private PdfCosDictionaryContainer _dictionary;
	}
}
