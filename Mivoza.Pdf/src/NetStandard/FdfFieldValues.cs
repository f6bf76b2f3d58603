namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// The data of one field of an FDF file, as PdfField.ChangePlugin applies it. FdfFieldData
	/// holds the same data under other names; these members read it. A flag mask that the file
	/// does not give is long.MaxValue.
	/// </summary>
	internal class FdfFieldValues
	{
		private FdfFieldData data;

		internal FdfFieldValues(FdfFieldData data)
		{
			this.data = data;
		}

		/// <summary>
		/// Full name of the field.
		/// </summary>
		internal string Name
		{
			get { return data.Name; }
		}

		/// <summary>
		/// The single value (V).
		/// </summary>
		internal string Value
		{
			get { return data.Value; }
		}

		/// <summary>
		/// The values when V is an array, otherwise null.
		/// </summary>
		internal string[] Values
		{
			get { return data.Values; }
		}

		/// <summary>
		/// Field flags to set outright (Ff).
		/// </summary>
		internal long FieldFlags
		{
			get { return data.FieldFlags; }
		}

		/// <summary>
		/// Field flags to turn on (SetFf).
		/// </summary>
		internal long SetFieldFlags
		{
			get { return data.SetFieldFlags; }
		}

		/// <summary>
		/// Field flags to turn off (ClrFf).
		/// </summary>
		internal long ClearFieldFlags
		{
			get { return data.ClearFieldFlags; }
		}
	}
}
