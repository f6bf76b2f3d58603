using System;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Represents a list field item.
	/// </summary>
	public class PdfListItem
	{
		string name;
		string value;

		/// <summary>
		/// Initializes new instance of the <see cref="PdfListItem"/> with the specified name and value.
		/// </summary>
		/// <param name="name">The name of the field option, used to show the option in the list.</param>
		/// <param name="value">The value of the field option, returned to the server when the option is selected.</param>
		public PdfListItem(string name, string value)
		{
			// Name may be null and becomes "". Value may not be null, though this constructor
			// accepts an empty value and the setter rejects one.
			if (value == null)
			{
				throw new ArgumentNullException("Value cannot be null.");
			}

			this.name = name == null ? "" : name;
			this.value = value;
		}

		internal static PdfListItem BuildBuilder(string name, string value)
		{
			return new PdfListItem(name, value);
		}

		/// <summary>
		/// Gets or sets list option name. A null name is stored as an empty string.
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value == null ? "" : value;
			}
		}

		/// <summary>
		/// Gets or sets list option value. If the value is empty, exception is thrown.
		/// </summary>
		public string Value
		{
			get
			{
				return value;
			}
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					throw new ArgumentNullException("Value", "Value cannot be null or empty.");
				}

				this.value = value;
			}
		}
	}
}
