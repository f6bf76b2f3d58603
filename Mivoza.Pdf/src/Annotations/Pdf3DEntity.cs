/*
 * Base for 3D entities that keep their state in one dictionary, either a new empty one or an
 * existing one being wrapped.
 */
using Mivoza.Pdf.Core.Cos;
namespace Mivoza.Pdf.Annotations
{
	public abstract class Pdf3DEntity
	{
		private PdfCosDictionary dictionary;
		internal PdfCosDictionary UpdateRegistry
		{
			get
			{
				return this.dictionary;
			}
			set
			{
				this.dictionary = value;
			}
		}
		public Pdf3DEntity()
		{
			this.dictionary = new PdfCosDictionaryContainer();
		}
		internal Pdf3DEntity(PdfCosDictionary dictionary)
		{
			this.dictionary = dictionary;
		}
	}
}
