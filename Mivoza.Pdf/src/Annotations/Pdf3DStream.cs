using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;

namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// 3D Stream.
	/// </summary>
	public class Pdf3DStream
	{
		private PdfCosDictionary dictionary;
		private PdfJavaScriptBlock javaScript;
		private Pdf3DViewCollection views;
		private Pdf3DView defaultView;
		private Pdf3DAnimation animation;

		/// <summary>
		/// Creates new 3D content stream.
		/// </summary>
		public Pdf3DStream()
		{
			// The 3D data must live in a stream object; Content casts the dictionary back to
			// PdfCosStream.
			dictionary = new PdfCosStream();

			dictionary[PdfNames.Type] = PdfNames._3D;
			dictionary[PdfNames.Subtype] = PdfNames.U3D;

			// /VA is created up front so the view collection always wraps an array that is present
			// in the dictionary.
			PdfCosArray array = new PdfCosArray();
			dictionary[PdfNames.VA] = array;

			views = new Pdf3DViewCollection(array);
		}

		internal Pdf3DStream(PdfCosDictionary dictionary)
		{
			this.dictionary = dictionary;

			// init viewa
			PdfCosArray array = dictionary[PdfNames.VA] as PdfCosArray;
			// Adds an empty /VA when a loaded stream has none, so Views is never null.
			if (array == null)
			{
				// create array
				array = new PdfCosArray();
				dictionary[PdfNames.VA] = array;
			}
			views = new Pdf3DViewCollection(array);

			// init animation
			var a = dictionary[PdfNames.AN] as PdfCosDictionary;
			if(a != null)
			{
				animation = new Pdf3DAnimation(a);
			}
		}

		internal PdfCosDictionary UpdateAspect
		{
			get { return dictionary; }
			set { dictionary = value; }
		}

		/// <summary>
		/// Gets format of 3D stream.
		/// </summary>
		public Pdf3DStreamFormat Format
		{
			get
			{
				Pdf3DStreamFormat value = Pdf3DStreamFormat.Unknown;
				// Any subtype other than /U3D or /PRC reads as Unknown.
				string n = dictionary.GetKeyValueAsString(PdfNames.Subtype, "");
				if(n == "/U3D")
				{
					value = Pdf3DStreamFormat.U3D;
				}
				else if(n == "/PRC")
				{
					value = Pdf3DStreamFormat.PRC;
				}
				return value;
			}
			set
			{
				if (value == Pdf3DStreamFormat.U3D)
				{
					dictionary[PdfNames.Subtype] = new PdfCosName("/U3D");
				}
				else if (value == Pdf3DStreamFormat.PRC)
				{
					dictionary[PdfNames.Subtype] = new PdfCosName("/PRC");
				}
				else
				{
					// Unknown cannot be written; only U3D or PRC are accepted.
					throw new ArgumentException("Type must be U3D or PRC.");
				}
			}
		}

		/// <summary>
		/// Gets or sets scene content bytes.
		/// </summary>
		public byte[] Content
		{
			get
			{
				// Throws if the dictionary is not a PdfCosStream or the decoded stream is not a
				// PdfBlockStream.
				return (((PdfCosStream)dictionary).DecodedStream as PdfBlockStream).ToArray();
			}
			set
			{
				if(value == null)
				{
					throw new ArgumentNullException("Content","Content canot be null.");
				}
				((PdfCosStream)dictionary).InternalStream =  Filter.QuoteResource(new MemoryStream(value));
				dictionary[PdfNames.Filter] = PdfNames.FlateDecode;
			}
		}

		/// <summary>
		/// Gets or sets JavaScript to execute when 3D is instantiated / initialized.
		/// </summary>
		public PdfJavaScriptBlock OnInstantiate
		{
			get { return javaScript; }
			set
			{
				javaScript = value;
				if(javaScript != null)
				{
					// Only the /JS entry of the script block is stored under OnInstantiate; the
					// wrapper object is kept in a field for the getter.
					PdfCosDictionary js = javaScript.CosObject[PdfNames.JS] as PdfCosDictionary;

					dictionary[PdfNames.OnInstantiate] = js;
				}
				else
				{
					dictionary[PdfNames.OnInstantiate] = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets collection of precentered viwes to choose from.
		/// </summary>
		public Pdf3DViewCollection Views
		{
			get { return views; }
		}

		/// <summary>
		/// Gets or sets default view.
		/// </summary>
		public Pdf3DView DefaultView
		{
			// Returns only a view set through this property; it is not rebuilt from /DV on load.
			get { return defaultView; }
			set
			{
				// DefaultView, DefaultViewIndex and DefaultViewName all write /DV, so the last one
				// set replaces the others.
				defaultView = value;

				if(defaultView !=null)
				{
					dictionary[PdfNames.DV] = defaultView.CopyAction;
				}
				else
				{
					dictionary[PdfNames.DV] = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets index of default view.
		/// </summary>
		public int DefaultViewIndex
		{
			get
			{
				// Returns -1 when /DV is absent.
				return dictionary.InsertDrive("/DV", -1);
			}
			set
			{
				dictionary[PdfNames.DV] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets default view by name.
		/// </summary>
		public string DefaultViewName
		{
			get
			{
				// Returns null when /DV is absent.
				return dictionary.SelectSolution("/DV", null);
			}
			set
			{
				if (value != null)
				{
					dictionary[PdfNames.DV] = new PdfCosString(value);
				}
				else
				{
					dictionary[PdfNames.DV] = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets animation.
		/// </summary>
		public Pdf3DAnimation Animation
		{
			// Filled from /AN on load only when /AN holds a dictionary.
			get { return animation; }
			set
			{
				animation = value;
				if(animation != null)
				{
					dictionary[PdfNames.AN] = animation.UpdateRegistry;
				}
				else
				{
					dictionary[PdfNames.AN] = null;
				}
			}
		}
	}
}
