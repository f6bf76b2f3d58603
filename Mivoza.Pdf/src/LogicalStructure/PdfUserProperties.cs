using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.LogicalStructure
{
	/// <summary>
	/// Represents user properties for structure element attribute object.
	/// </summary>
	public class PdfUserProperties : PdfStructureElementAttribute
	{
		#region FIELDS

		/// <summary>
		/// Stores user properties collection.
		/// </summary>
		readonly PdfUserPropertyCollection properties;

		#endregion

		#region CONSTRUCTORS

		/// <summary>
		/// Initializes new instance of PdfUserProperties class.
		/// </summary>
		public PdfUserProperties()
		{
			// Owner
			CosDictionary["/O"] = PdfNames.UserProperties;

			// Properties
			properties = new PdfUserPropertyCollection();
			// The attribute's P entry is the collection's own COS array, so items added to
			// Properties show up in the dictionary.
			CosDictionary["/P"] = properties.CosObject;
		}

		/// <summary>
		/// Initializes new instance of PdfUserProperties class.
		/// </summary>
		/// <param name="cosDictionary">Corresponding COS dictionary.</param>
		internal PdfUserProperties(PdfCosDictionary cosDictionary)
			: base(cosDictionary)
		{
			// The existing P array is wrapped, so the loaded properties are in Properties.
			PdfCosArray propertiesArray = CosDictionary["/P"] as PdfCosArray;
			if (propertiesArray != null)
			{
				properties = new PdfUserPropertyCollection(propertiesArray);
			}
		}

		#endregion
		
		#region PUBLIC PROPERTIES

		/// <summary>
		/// Gets properties collection.
		/// </summary>
		public PdfUserPropertyCollection Properties
		{
			get
			{
				return properties;
			}
		}

		#endregion
	}
}
