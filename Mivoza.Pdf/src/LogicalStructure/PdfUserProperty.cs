using System;

using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.LogicalStructure
{
	/// <summary>
	/// Represents a user property object.
	/// </summary>
	public class PdfUserProperty
	{
		#region FIELDS

		/// <summary>
		/// Stores underlaying object.
		/// </summary>
		private PdfCosDictionary cosDictionary;

		#endregion
        
		#region CONSTRUCTORS

		/// <summary>
		/// Initializes new instance of PdfUserProperty class.
		/// </summary>
		public PdfUserProperty()
		{
			// A new property always has N and V set to placeholder strings, so both entries exist
			// before the caller assigns real values.
			cosDictionary = new PdfCosDictionary();

			cosDictionary["/N"] = new PdfCosString("NoName");
			cosDictionary["/V"] = new PdfCosString("No Value");
		}

		/// <summary>
		/// Initializes new instance of PdfUserProperty class.
		/// For internal use only.
		/// </summary>
		/// <param name="cosDictionary">Corresponding COS dictionary.</param>
		internal PdfUserProperty(PdfCosDictionary cosDictionary)
		{
			this.cosDictionary = cosDictionary;
		}

		#endregion

		#region INTERNAL PROPERTIES

		/// <summary>
		/// Gets corresponding COS object.
		/// </summary>
		internal PdfCosDictionary CosDictionary
		{
			get
			{
				return cosDictionary;
			}
		}

		#endregion

		#region PUBLIC PROPERTIES

		/// <summary>
		/// Gets or sets user property name.
		/// </summary>
		public string Name
		{
			get
			{
				// A missing N entry reads as null.
				return cosDictionary.SelectSolution("/N", null);
			}
			set
			{
				// Empty strings are refused as well as null. The exception raised for them is
				// ArgumentNullException.
				if (string.IsNullOrEmpty(value))
					throw new ArgumentNullException("Name cannot be null.");

				cosDictionary["/N"] = new PdfCosString(value);
			}
		}

		/// <summary>
		/// Gets or sets user property value.
		/// </summary>
		public PdfCosObject Value
		{
			get
			{
				return cosDictionary["/V"];
			}
			set
			{
				// V must always be present. To remove it, the entry would have to be removed from
				// the dictionary directly.
				if (value == null)
					throw new ArgumentNullException("Value cannot be null.");

				cosDictionary["/V"] = value;
			}
		}

		/// <summary>
		/// Gets or sets formatted user property value.
		/// </summary>
		public string FormattedValue
		{
			get
			{
				return cosDictionary.SelectSolution("/F", null);
			}
			set
			{
				// Setting null removes F, and the getter then returns null.
				cosDictionary["/F"] = value == null ? null : new PdfCosString(value);
			}
		}

		/// <summary>
		/// Gets or sets visibility of the user property value.
		/// </summary>
		public bool Hidden
		{
			get
			{
				// A missing H entry reads as not hidden.
				return cosDictionary.ExitClient("/H", false);
			}
			set
			{
				// H is always written, even for false, so the key stays in the dictionary after
				// any assignment.
				cosDictionary["/H"] = new PdfCosBoolean(value);
			}
		}
		
		#endregion
	}
}
