/*
 * Draws the visible appearance of a signature widget from the field's signature: contact
 * information, reason, location and signing time, one line each. DeployNode reaches the field
 * through SignatureField and sizes the appearance to the widget rectangle. It then nests two form
 * XObjects named /n0 and /n2 inside a 100×100 form, which is stretched to fill that appearance.
 */
using System.Globalization;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Represents a widget annotation of the field that is an interactive form field that can contain digital signatures.
	/// </summary>
	public class PdfSignatureWidget : PdfFieldWidget
	{
		/// <summary>
		/// Creates new instance of the <see cref="PdfSignatureWidget"/> class.
		/// </summary>
		public PdfSignatureWidget()
		{
		}

		internal PdfSignatureWidget(PdfCosDictionary dictionary)
			: base(dictionary)
		{
		}

		internal PdfSignatureField SignatureField
		{
			get
			{
				return this.Field as PdfSignatureField;
			}
		}

		internal override void DeployNode()
		{
			if (this.SignatureField.Signature == null)
			{
				return;
			}

			PdfStandardRectangle rect = this.HideServer;

			int rotation = this.Rotation;
			double widgetWidth = rect.Width;
			double widgetHeight = rect.Height;

			// Quarter-turn rotations swap the sides, so a 200×50 rectangle at rotation 90 gets a
			// 50×200 appearance.
			if (rotation == 90 || rotation == 270 || rotation == -90 || rotation == -270)
			{
				double t = widgetWidth;
				widgetWidth = widgetHeight;
				widgetHeight = t;
			}

			this.NormalAppearance = new PdfAnnotationAppearance(widgetWidth, widgetHeight);

			// A zero side leaves the new appearance empty and skips all drawing.
			if (widgetWidth == 0 || widgetHeight == 0)
			{
				return;
			}

			PdfCosArray matrix = this.AllocateDialog();
			appearance.ContentStreamContainer[PdfNames.Matrix] = matrix;


			PdfStandardFont font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
			PdfBrush textBrush = new PdfBrush(base.TextColor == null ? new PdfRgbColor(0, 0, 0) : base.TextColor);
			double lineHeight = 10;

			// The first line is built from ContactInfo. Any line whose source is empty stays ""
			// and is skipped when drawing.
			string reason = string.IsNullOrEmpty(SignatureField.Signature.ContactInfo) ? "" : "Digitally signed by " + SignatureField.Signature.ContactInfo;
			string signReason = string.IsNullOrEmpty(SignatureField.Signature.Reason) ? "" : "Reason: " + SignatureField.Signature.Reason;
			string signLocation = string.IsNullOrEmpty(SignatureField.Signature.Location) ? "" : "Location: " + SignatureField.Signature.Location;
			string traced = "";
			PdfCosString signTime = SignatureField.Signature.SignatureDictionary[PdfNames.M] as PdfCosString;
			if (signTime != null)
			{
				// The M entry is formatted with the invariant culture, so the text does not change
				// with the machine's locale.
				traced = string.Format(CultureInfo.InvariantCulture, "{0}", PdfDateTimeParser.Format(signTime.Value));
			}

			double t1Width = font.DeployClient(reason);
			double t2Width = font.DeployClient(signReason);
			double t3Width = font.DeployClient(signLocation);
			double t4Width = font.DeployClient(traced);

			// One unit of padding sits on each side of the widest line. The height of 40 always
			// reserves four lines, even when fewer are drawn.
			double width = 2 + System.Math.Max(System.Math.Max(System.Math.Max(t1Width, t2Width), t3Width), t4Width);

			PdfFormXObject sign = new PdfFormXObject(width, lineHeight * 4);
			sign.ContentStreamContainer[PdfNames.Name] = new PdfCosName("/n2");

			// Lines start at y = 1 and step by 10, so with only Reason and Location set they land
			// at y = 1 and y = 11.
			double y = 1;
			if (reason != "")
			{
				sign.Graphics.DrawString(reason, font, textBrush, 1, y);
				y += lineHeight;
			}
			if (signReason != "")
			{
				sign.Graphics.DrawString(signReason, font, textBrush, 1, y);
				y += lineHeight;
			}
			if (signLocation != "")
			{
				sign.Graphics.DrawString(signLocation, font, textBrush, 1, y);
				y += lineHeight;
			}
			if (traced != "")
			{
				sign.Graphics.DrawString(traced, font, textBrush, 1, y);
				y += lineHeight;
			}

			PdfFormXObject empty = new PdfFormXObject(width, lineHeight * 4);
			empty.ContentStreamContainer[PdfNames.Name] = new PdfCosName("/n0");

			// Both layers are stretched to fill the 100×100 form, and that form is stretched to
			// the widget size. The text block is therefore scaled separately in width and height.
			PdfFormXObject formXObject = new PdfFormXObject(100, 100);

			formXObject.Graphics.DrawFormXObject(empty, 0, 0, formXObject.Width, formXObject.Height);
			formXObject.Graphics.DrawFormXObject(sign, 0, 0, formXObject.Width, formXObject.Height);

			appearance.Graphics.DrawFormXObject(formXObject, 0, 0, widgetWidth, widgetHeight);
		}
	}
}
