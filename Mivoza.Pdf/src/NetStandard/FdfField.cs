using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// One form field read from a form-data file: full name, value or value list, and six flag
	/// entries.
	/// </summary>
	internal class FdfField
	{
		private string name;

		private string value;

		private string[] values;

		/// <summary>
		/// long.MaxValue marks a flag entry that is absent from the field dictionary, so zero stays
		/// a real flag value.
		/// </summary>
		private long fieldFlags = long.MaxValue;

		private long setFieldFlags = long.MaxValue;

		private long clearFieldFlags = long.MaxValue;

		private long annotationFlags = long.MaxValue;

		private long setAnnotationFlags = long.MaxValue;

		private long clearAnnotationFlags = long.MaxValue;

		private PdfCosArray keywordsHandle;

		internal string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		internal string Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}

		internal string[] Values
		{
			get
			{
				return values;
			}
			set
			{
				values = value;
			}
		}

		internal long FieldFlags
		{
			get
			{
				return fieldFlags;
			}
			set
			{
				fieldFlags = value;
			}
		}

		internal long SetFieldFlags
		{
			get
			{
				return setFieldFlags;
			}
			set
			{
				setFieldFlags = value;
			}
		}

		internal long ClearFieldFlags
		{
			get
			{
				return clearFieldFlags;
			}
			set
			{
				clearFieldFlags = value;
			}
		}

		internal long AnnotationFlags
		{
			get
			{
				return annotationFlags;
			}
			set
			{
				annotationFlags = value;
			}
		}

		internal long SetAnnotationFlags
		{
			get
			{
				return setAnnotationFlags;
			}
			set
			{
				setAnnotationFlags = value;
			}
		}

		internal long ClearAnnotationFlags
		{
			get
			{
				return clearAnnotationFlags;
			}
			set
			{
				clearAnnotationFlags = value;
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
