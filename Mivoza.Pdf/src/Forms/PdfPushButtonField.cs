using System;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
    /// Represents an interactive form (AcroForm) push button field.
	/// </summary>
    public class PdfPushButtonField : PdfField
	{
		/// <summary>
        /// Initializes new instance of the <see cref="PdfPushButtonField"/> with the specified field name.
		/// </summary>
		/// <param name="name">The name of the field to create.</param>
        public PdfPushButtonField(string name)
			: base(name)
		{
			DeployMenuItem(name);

            this.Type = PdfFieldType.PushButton;
			
			this.DisconnectServer[PdfNames.FT] = PdfNames.Btn;
			// Bit 17 (65536) of the field flags is the PDF Pushbutton flag.
			this.DisconnectServer[PdfNames.Ff] = new PdfCosNumber(65536);
			this.DisconnectServer[PdfNames.Type] = PdfNames.Annot;
			this.DisconnectServer[PdfNames.Subtype] = PdfNames.Widget;
			// The highlight mode is Invert.
			this.DisconnectServer[PdfNames.H] = PdfNames.I;
			this.DisconnectServer[PdfNames.Rect] = new PdfCosArray(new double[] { 0, 0, 1, 1 });
			this.DisconnectServer[PdfNames.F] = new PdfCosNumber(4);
			this.DisconnectServer[PdfNames.T] = new PdfCosString(name);

			PdfCosDictionary dictionary = new PdfCosDictionary();
			dictionary[PdfNames.S] = PdfNames.S;
			dictionary[PdfNames.W] = new PdfCosNumber(1);
			this.DisconnectServer[PdfNames.BS] = dictionary;

			this.SearchOutline = AcroFormHelper.ExpandDottedName(this.DisconnectServer);

			SplitSelection();

			this.Widgets[0].Font = new Graphics.PdfStandardFont(Graphics.PdfStandardFontFace.Helvetica, 10);
			this.Widgets[0].TextColor = new Graphics.PdfRgbColor(0, 0, 0);
		}

        internal PdfPushButtonField(string fieldName, PdfCosDictionary field, bool variableCache)
            : base(fieldName)
		{
            this.Type = PdfFieldType.PushButton;

			this.DisconnectServer = field;
			if (variableCache)
			{
				this.name = fieldName;
				this.SearchOutline = AcroFormHelper.ExpandDottedName(this.DisconnectServer);
			}

			// Loaded buttons keep the fonts of their own dictionary; no default font is set.
			SplitSelection();
		}

		/// <summary>
		/// Gets or sets the button caption.
		/// </summary>
		public string Caption
		{
			get
			{
                // Reads and writes go through the first widget and assume it is a
                // PdfPushButtonWidget.
                return (this.Widgets[0] as PdfPushButtonWidget).Caption;
			}
			set
			{
                (this.Widgets[0] as PdfPushButtonWidget).Caption = value;
			}
		}

		/// <summary>
		/// Gets or sets the field alternate name.
		/// </summary>
		public override string AlternateName
		{
			get
			{
				string an = base.AlternateName;
				// An empty alternate name falls back to the caption, so the value read can differ
				// from the value stored.
				if (an == "")
				{
					an = Caption;
				}
				return an;
			}
			set
			{
				base.AlternateName = value;
			}
		}
	}
}
