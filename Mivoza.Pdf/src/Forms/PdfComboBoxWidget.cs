/*
 * Builds the normal appearance stream for a combo box widget. It makes an appearance sized to the
 * widget rectangle, swapping width and height for quarter-turn rotations, and clips drawing to an
 * inset rectangle. When a font is set and an item is selected, it also draws the selected item's
 * name as a single line of text. The font is registered both in the widget's DR resources and in
 * the appearance's own Resources, and the widget's DA string is rewritten to match.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Represents widget associated with PdfComboBox form field.
	/// </summary>
	public class PdfComboBoxWidget : PdfFieldWidget
	{
		/// <summary>
		/// Creates new instance of <see cref="PdfComboBoxWidget"/>.
		/// </summary>
		public PdfComboBoxWidget()
			: base()
		{
		}

		internal PdfComboBoxWidget(PdfCosDictionary dictionary)
			: base(dictionary)
		{
		}

		/// <summary>
		/// Null when the owning field is not a PdfComboBoxField.
		/// </summary>
		internal PdfComboBoxField InsertCommand
		{
			get
			{
				return this.Field as PdfComboBoxField;
			}
		}

        internal override void DeployNode()
		{
            // An empty rectangle gives no appearance at all.
            if (this.HideServer.IsEmpty)
				return;

            PdfStandardRectangle rect = this.HideServer;

            int angle = this.Rotation;

			double width = rect.Width, height = rect.Height;

			// Only the listed multiples of 90 are handled; of these, the quarter turns swap the
			// sides. For example, a 200 by 20 rectangle at rotation 90 gives a 20 by 200
			// appearance. Any other angle keeps the rectangle's own size.
			switch (angle)
			{
				case 0:
				case 90:
				case -270:
				case 180:
				case 270:
				case -90:
				case -180:
					{
						if (angle == 90 || angle == 270 || angle == -90 || angle == -270)
						{
							double tempHeight = width;
							width = height;
							height = tempHeight;
						}
						break;
					}
				default:
					{
						break;
					}
			}

			this.NormalAppearance = new PdfAnnotationAppearance(width, height);

			this.NormalAppearance.Graphics.RebuildControl();

			PdfCosArray appearanceMatrix = this.AllocateDialog();

			PdfCosDictionary content = this.appearance.ContentStreamContainer;
			content[PdfNames.Matrix] = appearanceMatrix;
			this.SelectSolution(this.appearance);

			double[] adjusts = this.ExitClient(this.appearance, false);
            // The four values returned by ExitClient are subtracted from the left, bottom, right
            // and top edges. For example, width 100, height 20 and all values 1 clip to a
            // rectangle at (1,1) of size 98 by 18.
            PdfOperatorWriter.Rectangle(this.appearance.Graphics.SearchPlugin.InternalStream, adjusts[0], adjusts[1], width - adjusts[0] - adjusts[2], height - adjusts[1] - adjusts[3], 0d);
            PdfOperatorWriter.Clip(this.appearance.Graphics.SearchPlugin.InternalStream);

			if (this.Font == null)
				return;

			if (this.InsertCommand.SelectedIndex == -1)
			{
				return;
			}

			PdfCosDictionary dr = this.DisposeToolbar[PdfNames.DR] as PdfCosDictionary;
			if (dr == null)
			{
				dr = new PdfCosDictionary();
				this.DisposeToolbar[PdfNames.DR] = dr;
			}

			PdfCosDictionary fontDict = dr[PdfNames.Font] as PdfCosDictionary;
			if (fontDict == null)
			{
				fontDict = new PdfCosDictionary();
				dr[PdfNames.Font] = fontDict;
			}
			fontDict[this.Font.DisableForm] = this.Font.SelectConfig;


			string da = this.InsertDrive(this.Font, this.TextColor);
			this.DisposeToolbar[PdfNames.DA] = new PdfCosString(da);

			string text = this.InsertCommand.SelectedItem.Name;
			PdfFont fontOut = this.appearanceFont;

			// A cached appearanceFont is used as is. Otherwise a TrueType font is replaced by the
			// result of ToggleSelection when the text has any character above 255, or when
			// GenerateDomain.ShowServer rejects the text.
			if (fontOut == null)
			{
				fontOut = this.Font;
				PdfTrueTypeFont fontnew = fontOut as PdfTrueTypeFont;
				if (fontnew != null)
				{
					bool isAnyHigherChar = false;

					for (int i = 0; i < text.Length; i++)
					{
						if (text[i] > 255)
						{
							isAnyHigherChar = true;
							break;
						}
					}

					if (isAnyHigherChar || !fontnew.GenerateDomain.ShowServer(text))
					{
						fontOut = fontnew.ToggleSelection();
					}
				}
			}

			fontOut.CloseActivator(text);

			PdfCosDictionary resources = this.appearance.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
			if (resources == null)
			{
				resources = new PdfCosDictionary();
				this.appearance.ContentStreamContainer[PdfNames.Resources] = resources;
			}

			PdfCosDictionary fonts = resources[PdfNames.Font] as PdfCosDictionary;
			if (fonts == null)
			{
				fonts = new PdfCosDictionary();
				resources[PdfNames.Font] = fonts;
			}

			fonts[fontOut.DisableForm] = fontOut.SelectConfig;

			PdfCosArray procSet = new PdfCosArray();
			procSet.Add(PdfNames.PDF);
			procSet.Add(PdfNames.Text);
			procSet.Add(PdfNames.ImageC);
			procSet.Add(PdfNames.ImageB);
			procSet.Add(PdfNames.ImageI);

			resources[PdfNames.ProcSet] = procSet;

            // The text object is wrapped in a Tx marked-content section, which is closed by the
            // EMC written at the end.
            PdfTokenWriter.ConnectPage(this.appearance.Graphics.SearchPlugin.InternalStream, "/Tx BMC\nBT\n");

			double revertedDepth = fontOut.TestStream;

			string fs = this.InsertDrive(fontOut, this.TextColor);

			// A size of 0 cannot be written into the operator string, so 10 is used for writing
			// only. The font's size is then set back to 0.
			if (fontOut.Size == 0d)
			{
				fontOut.Size = 10d;
				fs = this.InsertDrive(fontOut, this.TextColor);
				fontOut.Size = 0d;
			}

            PdfTokenWriter.ConnectPage(appearance.Graphics.SearchPlugin.InternalStream, fs);
            PdfTokenWriter.ConnectPage(appearance.Graphics.SearchPlugin.InternalStream, "\n");

			// This centres the text vertically. For example, height 20 and TestStream 8 give a
			// baseline offset of 6; a negative result falls back to 1.
			double offset = (height - revertedDepth) / 2;

			if (offset < 0)
				offset = 1;

			// Twice the left inset, but at least 2. A left inset of 1 gives 2, and an inset of 3
			// gives 6.
			double xOffset = Math.Max(adjusts[0] * 2, 2);

            PdfTokenWriter.WriteNumbers(appearance.Graphics.SearchPlugin.InternalStream, xOffset, offset);
            PdfTokenWriter.ConnectPage(appearance.Graphics.SearchPlugin.InternalStream, "Td\n");
			// The encoded bytes are written straight to the stream, then followed by the Tj
			// operator.
			byte[] data = fontOut.SelectAssembly(text, false);
            appearance.Graphics.SearchPlugin.InternalStream.Write(data, 0, data.Length);
            PdfTokenWriter.ConnectPage(appearance.Graphics.SearchPlugin.InternalStream, " Tj\n");

            PdfTokenWriter.ConnectPage(this.appearance.Graphics.SearchPlugin.InternalStream, "ET\nEMC\n");

			this.appearance.Graphics.CompressAndClose();
		}
	}
}
