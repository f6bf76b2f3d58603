/*
 * Builds and caches the appearance of a push-button widget in a PDF form. Property setters write
 * straight into the widget dictionary: rollover and down appearances go into /AP (/R, /D), and
 * caption, icon and icon layout go into /MK (/CA, /I, /TP). Highlight goes into /H and alignment
 * into /Q, and the caption, icon, icon size, layout and alignment setters then call DeployNode to
 * redraw. SelectResource reads the same entries back into the cached fields when an existing
 * dictionary is loaded. DeployNode sizes a new normal appearance from the widget rectangle and
 * rotation, then passes it to UpdateWidgetAppearance, which clips to the inner area and lays out
 * the icon and caption as PDF content operators.
 */
using System;
using Mivoza.Pdf.NetStandard;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Represents a widget for pushbutton controls.
	/// </summary>
	public class PdfPushButtonWidget : PdfFieldWidget
	{
		/// <summary>
		/// Cached wrappers for the /AP /R and /D streams; the setters keep them in step with the
		/// dictionary and SelectResource refills them.
		/// </summary>
		PdfAnnotationAppearance _rolloverAppearance = null;
		PdfAnnotationAppearance _downAppearance = null;

		/// <summary>
		/// The icon form and the size it is drawn at; the size is taken from the icon's own width
		/// and height only when it is still null or 0 by 0 at the time an icon is assigned.
		/// </summary>
		PdfFormXObject _icon = null;
		PdfSize _iconSize = null;
		
		#region Ctors

		/// <summary>
		/// Creates a new instance of the PdfPushButtonWidget class.
		/// </summary>
		public PdfPushButtonWidget()
			: base()
		{
		}

		internal PdfPushButtonWidget(PdfCosDictionary dictionary)
			: base(dictionary)
		{

		}

		#endregion

		/// <summary>
		/// Null when the owning field is not a PdfPushButtonField.
		/// </summary>
		internal PdfPushButtonField PushButtonField
		{
			get { return Field as PdfPushButtonField; }
		}

		/// <summary>
		/// Gets or sets the annotation's rollover appearance.
		/// </summary>
		public PdfAnnotationAppearance RolloverAppearance
		{
			get { return _rolloverAppearance; }
			set
			{

				// Assigning the same object again does nothing; a new object replaces the /AP /R
				// entry, and null sets that entry to null and also clears /AP once the dictionary
				// has no entries left. Neither appearance setter triggers a redraw.
				if (_rolloverAppearance != value)
				{
					_rolloverAppearance = value;

					if (_rolloverAppearance != null)
					{
						PdfCosDictionary apDic = DisposeToolbar[PdfNames.AP] as PdfCosDictionary;
						if (apDic == null)
						{
							apDic = new PdfCosDictionary();
							DisposeToolbar[PdfNames.AP] = apDic;
						}

						apDic[PdfNames.R] = _rolloverAppearance.ContentStreamContainer;
					}
					else
					{
						PdfCosDictionary apDic = DisposeToolbar[PdfNames.AP] as PdfCosDictionary;

						if (apDic != null)
						{
							apDic[PdfNames.R] = null;

							if (apDic.Count == 0)
							{
								DisposeToolbar[PdfNames.AP] = null;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the annotation's down appearance.
		/// </summary>
		public PdfAnnotationAppearance DownAppearance
		{
			get { return _downAppearance; }
			set
			{
				// Same pattern as RolloverAppearance, applied to the /AP /D entry.
				if (_downAppearance != value)
				{
					_downAppearance = value;

					if (_downAppearance != null)
					{
						PdfCosDictionary apDic = DisposeToolbar[PdfNames.AP] as PdfCosDictionary;
						if (apDic == null)
						{
							apDic = new PdfCosDictionary();
							DisposeToolbar[PdfNames.AP] = apDic;
						}

						apDic[PdfNames.D] = _downAppearance.ContentStreamContainer;
					}
					else
					{
						PdfCosDictionary apDic = DisposeToolbar[PdfNames.AP] as PdfCosDictionary;

						if (apDic != null)
						{
							apDic[PdfNames.D] = null;

							if (apDic.Count == 0)
							{
								DisposeToolbar[PdfNames.AP] = null;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the button highlight mode.
		/// </summary>
		public PdfPushButtonHighlightMode HighlightMode
		{
			get
			{

				PdfPushButtonHighlightMode mode = PdfPushButtonHighlightMode.None;

				// A missing /H reads as the empty string and so, like /N or any unknown name,
				// falls through to None.
				string h = DisposeToolbar.SelectSolution("/H", "");

				switch (h)
				{
					case "/I":
						mode = PdfPushButtonHighlightMode.Invert;
						break;
					case "/O":
						mode = PdfPushButtonHighlightMode.Outline;
						break;
					case "/P":
						mode = PdfPushButtonHighlightMode.Push;
						break;
					default:
						break;
				}

				return mode;
			}
			set
			{

				// The name is the first letter of the enum member's name: Invert gives /I, Outline
				// /O, Push /P and None /N, which are the names the getter maps back.
				DisposeToolbar[PdfNames.H] = new PdfCosName("/" + value.ToString().Substring(0, 1));
			}
		}

		/// <summary>
		/// Gets or sets the widget caption.
		/// </summary>
		public string Caption
		{
			get
			{

				string c = "";

				// The caption is empty when /MK is absent or has no /CA.
				PdfCosDictionary mkDic = DisposeToolbar[PdfNames.MK] as PdfCosDictionary;

				if (mkDic != null)
				{
					c = mkDic.SelectSolution("/CA", "");
				}

				return c;
			}
			set
			{

				// Null and empty both remove the caption and clear /MK once it has no entries;
				// DeployNode runs afterwards even if nothing changed.
				if (!string.IsNullOrEmpty(value))
				{
					PdfCosDictionary mkDic = DisposeToolbar[PdfNames.MK] as PdfCosDictionary;
					if (mkDic == null)
					{
						mkDic = new PdfCosDictionary();
						DisposeToolbar[PdfNames.MK] = mkDic;
					}

					mkDic[PdfNames.CA] = new PdfCosString(value);
				}
				else
				{
					PdfCosDictionary mkDic = DisposeToolbar[PdfNames.MK] as PdfCosDictionary;
					if (mkDic != null)
					{
						mkDic[PdfNames.CA] = null;
						if (mkDic.Count == 0)
						{
							DisposeToolbar[PdfNames.MK] = null;
						}
					}
				}

				DeployNode();
			}
		}

		/// <summary>
		/// Gets or sets an icon for the widget.
		/// If the widget has a normal appearance then this property value will override it.
		/// </summary>
		public PdfFormXObject Icon
		{
			get { return _icon; }
			set
			{

				// Reassigning the same icon neither touches /MK nor redraws.
				if (_icon != value)
				{
					_icon = value;

					if (_icon != null)
					{
						// An explicit IconSize set before the icon is kept; only a null or 0 by 0
						// size takes the icon's own dimensions, so a 24 by 16 form gives 24 by 16.
						if (_iconSize == null || (_iconSize.Height == 0 && _iconSize.Width == 0))
						{
							_iconSize = new PdfSize(_icon.Width, _icon.Height);
						}

						PdfCosDictionary mkDic = DisposeToolbar[PdfNames.MK] as PdfCosDictionary;
						if (mkDic == null)
						{
							mkDic = new PdfCosDictionary();
							DisposeToolbar[PdfNames.MK] = mkDic;
						}

						mkDic[PdfNames.I] = value.ContentStreamContainer;
					}
					else
					{
						PdfCosDictionary mkDic = DisposeToolbar[PdfNames.MK] as PdfCosDictionary;
						if (mkDic != null)
						{
							mkDic[PdfNames.I] = null;
							if (mkDic.Count == 0)
							{
								DisposeToolbar[PdfNames.MK] = null;
							}
						}
					}

					DeployNode();
				}
			}
		}

		/// <summary>
		/// Gets or sets the icon bounds.
		/// </summary>
		public PdfSize IconSize
		{
			get { return _iconSize; }
			set
			{

				if (_iconSize != value)
				{
					_iconSize = value;
					DeployNode();
				}
			}
		}

		/// <summary>
		/// Gets or sets the icon layout mode.
		/// </summary>
		public PdfPushButtonIconLayout IconLayout
		{
			get
			{

				PdfPushButtonIconLayout layout = PdfPushButtonIconLayout.NoIcon;

				PdfCosDictionary mkDic = DisposeToolbar[PdfNames.MK] as PdfCosDictionary;

				if (mkDic != null)
				{
					// With no /MK the layout is NoIcon; with /MK but no /TP, the default 0 is read
					// and cast to the enum.
					layout = (PdfPushButtonIconLayout)mkDic.InsertDrive("/TP", 0);
				}
				return layout;
			}
			set
			{
				// Compares against the stored value, so writing the current layout skips both the
				// /TP write and the redraw.
				if (IconLayout != value)
				{
					PdfCosDictionary mkDic = DisposeToolbar[PdfNames.MK] as PdfCosDictionary;
					if (mkDic == null)
					{
						mkDic = new PdfCosDictionary();
						DisposeToolbar[PdfNames.MK] = mkDic;
					}

					mkDic[PdfNames.TP] = new PdfCosNumber((double)value);
					DeployNode();
				}
			}
		}

		/// <summary>
		/// Gets or sets the caption align.
		/// </summary>
		public PdfStringHorizontalAlign Align
		{
			// A missing /Q reads as 1 before the cast.
			get { return (PdfStringHorizontalAlign)DisposeToolbar.InsertDrive("/Q", 1); }
			set
			{

				if (value != this.Align)
				{
					DisposeToolbar[PdfNames.Q] = new PdfCosNumber((double)value);
					DeployNode();
				}
			}
		}

		internal override void SelectResource()
		{

			base.SelectResource();

			// Rebuilds the cached wrappers from the loaded dictionary; entries that are not
			// streams leave the fields unchanged.
			PdfCosDictionary apDic = DisposeToolbar[PdfNames.AP] as PdfCosDictionary;
			if (apDic != null)
			{
				PdfCosStream ndic = apDic[PdfNames.N] as PdfCosStream;
				if (ndic != null)
				{
					appearance = new PdfAnnotationAppearance(ndic);
				}

				PdfCosStream rdic = apDic[PdfNames.R] as PdfCosStream;
				if (rdic != null)
				{
					_rolloverAppearance = new PdfAnnotationAppearance(rdic);
				}

				PdfCosStream ddic = apDic[PdfNames.D] as PdfCosStream;
				if (ddic != null)
				{
					_downAppearance = new PdfAnnotationAppearance(ddic);
				}
			}

			PdfCosDictionary mkDic = DisposeToolbar[PdfNames.MK] as PdfCosDictionary;
			if (mkDic != null)
			{
				PdfCosStream i = mkDic[PdfNames.I] as PdfCosStream;
				if (i != null)
				{
					_icon = new PdfFormXObject(i);
					// As when an icon is set, the icon is drawn at its own size.
					_iconSize = new PdfSize(_icon.Width, _icon.Height);
				}
			}
		}

		internal override void DeployNode()
		{
			// With an empty rectangle no appearance is built and the current one is left as it is.
			if (HideServer.IsEmpty)
			{
				return;
			}

			PdfStandardRectangle rcAnnot = HideServer;

			int rotation = this.Rotation;

			double width = rcAnnot.Width;
			double height = rcAnnot.Height;

			// For quarter turns, width and height swap before the appearance is created: a 100 by
			// 20 rectangle at rotation 90 gives a 20 by 100 appearance.
			switch (rotation)
			{
				case 90:
				case 270:
				case -90:
				case -270:
					double t = width;
					width = height;
					height = t;
					break;
				default:
					break;
			}

			NormalAppearance = new PdfAnnotationAppearance(width, height);

			NormalAppearance.Graphics.RebuildControl();

			// The array from AllocateDialog becomes the stream's /Matrix entry, which PDF viewers
			// apply when mapping the form onto the annotation rectangle.
			PdfCosArray ma = AllocateDialog();

			appearance.ContentStreamContainer[PdfNames.Matrix] = ma;

			// Only the normal (/N) appearance is rebuilt here, so the down flag passed on to
			// ExitClient is false.
			UpdateWidgetAppearance(appearance, "/N");
		}

		private void UpdateWidgetAppearance(PdfAnnotationAppearance appearance, string mode)
		{
			double aw = appearance.Width;
			double ah = appearance.Height;

			SelectSolution(appearance);

			// m holds four margins used as left, bottom, right and top: with a 100 by 30
			// appearance and m = {2, 2, 2, 2}, the clip rectangle is x 2, y 2, 96 by 26.
			double[] m = ExitClient(appearance, mode == "/D");

			PdfOperatorWriter.Rectangle(appearance.Graphics.SearchPlugin.InternalStream, m[0], m[1], aw - m[0] - m[2], ah - m[1] - m[3], 0);
			PdfOperatorWriter.Clip(appearance.Graphics.SearchPlugin.InternalStream);

			string caption = this.Caption;

			// With no font or no caption only the background and the icon, centred, are drawn and
			// the stream is not closed here.
			if (Font == null || string.IsNullOrEmpty(caption))
			{
				if (_icon != null && _iconSize != null && _iconSize.Width > 0 && _iconSize.Height > 0 && this.IconLayout != PdfPushButtonIconLayout.NoIcon)
				{
					appearance.Graphics.DrawFormXObject(_icon, (aw - _iconSize.Width) / 2, (ah - _iconSize.Height) / 2, _iconSize.Width, _iconSize.Height);
				}
				return;
			}

			// When appearanceFont is set, it supplies the resources, font key and text bytes,
			// while the placement sums below use Font's metrics.
			var text = appearanceFont != null ? appearanceFont : Font;

			text.CloseActivator(caption);

			//set default resource data
			PdfCosDictionary resourcesDic = appearance.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
			if (resourcesDic == null)
			{
				resourcesDic = new PdfCosDictionary();
				appearance.ContentStreamContainer[PdfNames.Resources] = resourcesDic;
			}

			//fonts
			PdfCosDictionary fontSrcDic = resourcesDic[PdfNames.Font] as PdfCosDictionary;
			if (fontSrcDic == null)
			{
				fontSrcDic = new PdfCosDictionary();
				resourcesDic[PdfNames.Font] = fontSrcDic;
			}

			// Registers the chosen font in the stream's /Resources /Font dictionary under
			// text.DisableForm so the content written below can refer to it.
			fontSrcDic[text.DisableForm] = text.SelectConfig;

			// procedure sets
			PdfCosArray pa = new PdfCosArray();
			pa.Add(PdfNames.PDF);
			pa.Add(PdfNames.Text);
			pa.Add(PdfNames.ImageC);
			pa.Add(PdfNames.ImageB);
			pa.Add(PdfNames.ImageI);

			resourcesDic[PdfNames.ProcSet] = pa;

			PdfTokenWriter.ConnectPage(appearance.Graphics.SearchPlugin.InternalStream, "BT\n");

			string pdfColor = InsertDrive(text, TextColor);

			// A zero size becomes 10, and the string from InsertDrive is built again after the
			// change so it is produced with the new size.
			if (text.Size == 0.0)
			{
				text.Size = 10;
				pdfColor = InsertDrive(text, TextColor);
			}

			PdfTokenWriter.ConnectPage(appearance.Graphics.SearchPlugin.InternalStream, pdfColor + "\n");

			// The vertical start centres the font height: ah 20 and TestStream 12 give 4, and a
			// font taller than the box falls back to 1.
			double deltay = (ah - Font.TestStream) / 2;
			if (deltay < 0)
			{
				deltay = 1;
			}

			// This margin-based value stays only for alignments the switch below does not handle.
			double deltax = (aw - (m[0] + 2) - (m[1] + 2) - Font.DeployClient(caption)) / 2;

			switch (this.Align)
			{
				case PdfStringHorizontalAlign.Left:
				case PdfStringHorizontalAlign.Justified:
					// Left and Justified start at twice the left margin, at least 2: m[0] 1 gives
					// 2, and m[0] 3 gives 6.
					deltax = Math.Max(m[0] * 2, 2);
					break;
				case PdfStringHorizontalAlign.Center:
					deltax = (aw - Font.DeployClient(caption)) / 2;
					break;
				case PdfStringHorizontalAlign.Right:
					// Right ends the text at the margin plus 2 from the right edge: aw 100, m[2] 1
					// and a caption 40 wide give 57.
					deltax = aw - (m[2] + 2) - Font.DeployClient(caption);
					break;
			}

			if (_icon != null && _iconSize != null)
			{
				if (_iconSize.Width > 0)
				{
					if (_iconSize.Height > 0)
					{
						// Icon placement runs only for a positive icon size; several branches also
						// move deltax or deltay so the caption is set beside the icon.
						switch (this.IconLayout)
						{
							case PdfPushButtonIconLayout.NoIcon:
								break;
							case PdfPushButtonIconLayout.IconTop:
								// With ah 60, TestStream 10 and an icon 30 high, ytop is 10, the
								// icon spans y 10 to 40, and the text starts at y 51.
								double ytop = (ah - Font.TestStream - _iconSize.Height) / 2;
								appearance.Graphics.DrawFormXObject(_icon, (appearance.Width - _iconSize.Width) / 2, ytop, _iconSize.Width, _iconSize.Height);
								deltay = ytop + _iconSize.Height + Font.TestStream + 1;
								break;
							case PdfPushButtonIconLayout.IconBottom:
								// With the same numbers, ybot is 21, the icon spans y 21 to 51,
								// and the text starts at y 11.
								double ybot = (ah - Font.TestStream - _iconSize.Height) / 2 + Font.TestStream + 1;
								appearance.Graphics.DrawFormXObject(_icon, (appearance.Width - _iconSize.Width) / 2, ybot, _iconSize.Width, _iconSize.Height);
								deltay = ybot - Font.TestStream;
								break;
							case PdfPushButtonIconLayout.IconLeft:
								double yleft = (ah - _iconSize.Height) / 2;

								// The icon sits before the caption: Left and Center push the
								// caption right past it plus 1, while Right keeps the caption in
								// place and draws the icon just left of it.
								switch (this.Align)
								{
									case PdfStringHorizontalAlign.Left:
									case PdfStringHorizontalAlign.Justified:
										appearance.Graphics.DrawFormXObject(_icon, deltax, yleft, _iconSize.Width, _iconSize.Height);
										deltax = deltax + _iconSize.Width + 1;
										break;
									case PdfStringHorizontalAlign.Center:
										appearance.Graphics.DrawFormXObject(_icon, deltax - _iconSize.Width / 2, yleft, _iconSize.Width, _iconSize.Height);
										deltax = deltax + _iconSize.Width / 2 + 1;
										break;
									case PdfStringHorizontalAlign.Right:
										appearance.Graphics.DrawFormXObject(_icon, deltax - _iconSize.Width - 1, yleft, _iconSize.Width, _iconSize.Height);
										break;
									default:
										break;
								}

								break;
							case PdfPushButtonIconLayout.IconRight:

								double yright = (ah - _iconSize.Height) / 2;

								// The icon follows the caption at its width plus 1; Center moves
								// the caption left by half the icon width and Right by the full
								// width to make room.
								switch (this.Align)
								{
									case PdfStringHorizontalAlign.Left:
									case PdfStringHorizontalAlign.Justified:
										appearance.Graphics.DrawFormXObject(_icon, deltax + Font.DeployClient(caption) + 1, yright, _iconSize.Width, _iconSize.Height);
										break;
									case PdfStringHorizontalAlign.Center:
										deltax -= _iconSize.Width/2;
										appearance.Graphics.DrawFormXObject(_icon, deltax + Font.DeployClient(caption) + 1, yright, _iconSize.Width, _iconSize.Height);
										break;
									case PdfStringHorizontalAlign.Right:
										deltax -= _iconSize.Width;
										appearance.Graphics.DrawFormXObject(_icon, deltax + Font.DeployClient(caption) + 1, yright, _iconSize.Width, _iconSize.Height);
										break;
									default:
										break;
								}

								break;
							// Both draw the icon centred in the full appearance; IconOnly then
							// skips the caption below, while IconOverlay writes it over the icon.
							case PdfPushButtonIconLayout.IconOnly:
							case PdfPushButtonIconLayout.IconOverlay:
								appearance.Graphics.DrawFormXObject(_icon, (appearance.Width - _iconSize.Width) / 2, (appearance.Height - _iconSize.Height) / 2, _iconSize.Width, _iconSize.Height);
								break;
							default:
								break;
						}

					}
				}
			}

			// Td moves to deltax, deltay and the caption bytes from SelectAssembly are shown with
			// Tj; ET closes the text block whether or not a caption was written.
			if (this.IconLayout != PdfPushButtonIconLayout.IconOnly)
			{
				PdfTokenWriter.WriteNumbers(appearance.Graphics.SearchPlugin.InternalStream, new double[2] { deltax, deltay });
				PdfTokenWriter.ConnectPage(appearance.Graphics.SearchPlugin.InternalStream, "Td\n");

				byte[] textBytes = text.SelectAssembly(caption, false);
				appearance.Graphics.SearchPlugin.InternalStream.Write(textBytes, 0, textBytes.Length);
				PdfTokenWriter.ConnectPage(appearance.Graphics.SearchPlugin.InternalStream, " Tj\n");
			}
			PdfTokenWriter.ConnectPage(appearance.Graphics.SearchPlugin.InternalStream, "ET\n");

			// Only this caption path closes the appearance stream.
			appearance.Graphics.CompressAndClose();
		}
	}
}
