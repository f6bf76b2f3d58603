/*
 * Draws the normal appearance of a list box widget from its owning field's items and selection.
 * DeployNode sizes the box to the widget rectangle and clips to the margins from ExitClient. It
 * then registers the font and picks the window of items that fits the height. Finally it paints a
 * rectangle behind each selected item and writes one text line per visible item. PdfListField
 * calls DeployNode on each widget when the selection changes.
 */
using System;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Represents a widget of an interactive form (AcroForm) list box field.
	/// </summary>
	public class PdfListBoxWidget : PdfFieldWidget
	{
		/// <summary>
		/// Initializes new instance of the <see cref="PdfListBoxWidget"/>.
		/// </summary>
		public PdfListBoxWidget()
		{

		}

		internal PdfListBoxWidget(PdfCosDictionary dictionary)
			: base(dictionary)
		{

		}

		/// <summary>
		/// DeployNode reads items and selection from this cast with no null check, so the widget
		/// must belong to a PdfListBoxField when drawn.
		/// </summary>
		internal PdfListBoxField RemoveDisk
		{
			get
			{
				return this.Field as PdfListBoxField;
			}
		}

		internal override void DeployNode()
		{
			if (this.HideServer.IsEmpty)
			{
				return;
			}

			PdfStandardRectangle rect = this.HideServer;
			int rotation = this.Rotation;

			double aw = rect.Width;
			double ah = rect.Height;

			// Quarter-turn rotations swap the box size, so a 100×20 rectangle at 90 degrees gives
			// a 20×100 appearance.
			if (rotation == 90 || rotation == 270 || rotation == -90 || rotation == -270)
			{
				double c = aw;
				aw = ah;
				ah = c;
			}

			this.NormalAppearance = new Annotations.PdfAnnotationAppearance(aw, ah);
			this.NormalAppearance.Graphics.RebuildControl();

			PdfCosArray matrix = AllocateDialog();

			this.appearance.ContentStreamContainer[PdfNames.Matrix] = matrix;

			SelectSolution(this.appearance);

			// The clip rectangle shows the margin order: left, bottom, right, top.
			double[] margins = ExitClient(this.appearance, false);

			PdfOperatorWriter.Rectangle(this.appearance.Graphics.SearchPlugin.InternalStream,
				margins[0],
				margins[1],
				aw - margins[0] - margins[2],
				ah - margins[1] - margins[3],
				0);

			PdfOperatorWriter.Clip(this.appearance.Graphics.SearchPlugin.InternalStream);

			// Without a font the appearance holds only the clipping path.
			if (this.Font == null)
			{
				return;
			}

			PdfCosDictionary da = this.DisposeToolbar[PdfNames.DR] as PdfCosDictionary;

			if (da == null)
			{
				da = new PdfCosDictionary();
				this.DisposeToolbar[PdfNames.DR] = da;
			}

			// A new Font dictionary replaces any earlier one in DR before this font is added under
			// DisableForm.
			PdfCosDictionary defaultFonts = new PdfCosDictionary();
			da[PdfNames.Font] = defaultFonts;

			defaultFonts[this.Font.DisableForm] = this.Font.SelectConfig;

			string appearanceStream = InsertDrive(this.Font, this.TextColor);

			this.DisposeToolbar[PdfNames.DA] = new PdfCosString(appearanceStream);

			PdfCosDictionary resources = this.appearance.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;

			if (resources == null)
			{
				resources = new PdfCosDictionary();
				this.appearance.ContentStreamContainer[PdfNames.Resources] = resources;
			}

			PdfCosDictionary field = resources[PdfNames.Font] as PdfCosDictionary;

			if (field == null)
			{
				field = new PdfCosDictionary();
				resources[PdfNames.Font] = field;
			}

			field[this.Font.DisableForm] = this.Font.SelectConfig;

			PdfCosArray prodSet = new PdfCosArray();

			prodSet.Add(PdfNames.PDF);
			prodSet.Add(PdfNames.Text);
			prodSet.Add(PdfNames.ImageC);
			prodSet.Add(PdfNames.ImageB);
			prodSet.Add(PdfNames.ImageI);

			resources[PdfNames.ProcSet] = prodSet;

			// With a 10-point font, a box 50 high and margins of 1, leading is 12, the first
			// baseline is 50 - 1 - 10 = 39, and maxLines is (50 - 2) / 12 = 4.
			double BR_LEADING = 1.2f;

			double leading = this.Font.Size * BR_LEADING;

			double top = ah - margins[3] - this.Font.Size;
			if (top < 0)
			{
				top = 1;
			}

			int maxLines = (int)((ah - margins[1] - margins[3]) / leading);

			int startPosition = 0;
			int endPosition = RemoveDisk.Items.Count - 1;

			if (maxLines < RemoveDisk.Items.Count)
			{
				if (RemoveDisk.SelectedIndex != -1)
				{
					if (RemoveDisk.SelectedIndex >= maxLines)
					{
						endPosition = RemoveDisk.SelectedIndex;
						startPosition = endPosition - maxLines + 1;
					}
					else
					{
						endPosition = maxLines - 1;
					}
				}
				else
				{
					endPosition = maxLines - 1;
				}
			}

			PdfTokenWriter.ConnectPage(this.appearance.Graphics.SearchPlugin.InternalStream, "/Tx BMC\n");

			int[] selectedIndexes = RemoveDisk.SelectedIndexes;

			// A single selection without an index array still gets highlighted.
			if (selectedIndexes == null && RemoveDisk.SelectedIndex != -1)
			{
				selectedIndexes = new int[] { RemoveDisk.SelectedIndex };
			}

			if (selectedIndexes != null)
			{
				for (int i = 0; i < selectedIndexes.Length; i++)
				{
					// Each highlight is full width and one leading high; selected items outside
					// the window land above or below the visible lines.
					int line = selectedIndexes[i] - startPosition;

					double by = ah - (margins[3] * 2) - leading - (line * leading);

					PdfBrush brush = new PdfBrush(new PdfRgbColor(0, 0, 224));

					this.appearance.Graphics.DrawRectangle(brush, 0, by, aw, leading);
				}
			}

			PdfTokenWriter.ConnectPage(this.appearance.Graphics.SearchPlugin.InternalStream, "BT\n");

			// The DA operators are repeated inside BT to set the text font and colour.
			string hiddenStream = InsertDrive(this.Font, this.TextColor);

			PdfTokenWriter.ConnectPage(this.appearance.Graphics.SearchPlugin.InternalStream, hiddenStream);

			PdfTokenWriter.ConnectPage(this.appearance.Graphics.SearchPlugin.InternalStream, "\n");

			double sl = top;
			double startX = Math.Max(margins[0] * 2, 2);

			// The first Td is absolute, at x = max(2 × left margin, 2); later ones move 0 across
			// and one leading down, giving baselines 39, 27, 15 and 3 in the example above.
			for (int i = startPosition; i <= endPosition; i++)
			{
				PdfTokenWriter.WriteNumbers(this.appearance.Graphics.SearchPlugin.InternalStream, new double[] { startX, sl });

				PdfTokenWriter.ConnectPage(this.appearance.Graphics.SearchPlugin.InternalStream, "Td\n");

				// Lines show each item's Name, not its Value.
				byte[] buf = this.Font.SelectAssembly(RemoveDisk.Items[i].Name, false);

				this.appearance.Graphics.SearchPlugin.InternalStream.Write(buf, 0, buf.Length);

				PdfTokenWriter.ConnectPage(this.appearance.Graphics.SearchPlugin.InternalStream, " Tj\n");

				startX = 0;
				sl = (this.Font.Size * BR_LEADING) * -1;
			}

			PdfTokenWriter.ConnectPage(this.appearance.Graphics.SearchPlugin.InternalStream, "ET\nEMC\n");

			this.appearance.Graphics.CompressAndClose();
		}
	}
}
