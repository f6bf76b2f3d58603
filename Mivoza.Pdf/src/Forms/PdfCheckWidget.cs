using System.Globalization;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Represents a check widget within a field.
	/// </summary>
	public class PdfCheckWidget : PdfFieldWidget
	{
		/// <summary>
	   /// The index if this widget is created using the array indexing syntax from <see cref=" PdfCheckField.ExportValues"/>.
	   /// </summary>
	    private int optionIndex;

	    /// <summary>
	/// The export Option array if this widget is created using the array indexing syntax from <see cref=" PdfCheckField.ExportValues"/>.
	/// </summary>
	    private PdfCosArray optionsArray;
        
		/// <summary>
		/// The export value of the check widget.
		/// </summary>
		protected string exportValue;

		/// <summary>
		/// The appearance for the unchecked state when the mouse is neither hovering over nor clicking the widget.
		/// </summary>
		private PdfAnnotationAppearance uncheckedNormalAppearance;

		/// <summary>
		/// The appearance for the checked state when the mouse is hovering over the widget.
		/// </summary>
		private PdfAnnotationAppearance checkedRolloverAppearance;

		/// <summary>
		/// The appearance for the unchecked state when the mouse is hovering over the widget.
		/// </summary>
		private PdfAnnotationAppearance uncheckedRolloverAppearance;

		/// <summary>
		/// The appearance for the checked state when the mouse is clicking the widget.
		/// </summary>
		private PdfAnnotationAppearance checkedDownAppearance;

		/// <summary>
		/// The appearance for the unchecked state when the mouse is clicking the widget.
		/// </summary>
		private PdfAnnotationAppearance uncheckedDownAppearance;

	    /// <summary>
        /// Initializes a new instance of the <see cref="PdfCheckWidget"/> class.
        /// </summary>
        public PdfCheckWidget()
		{
			this.exportValue = "Yes";
			this.optionIndex = -1;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfCheckWidget"/> class.
		/// </summary>
		/// <param name="widgetDictionary">The widget dictionary.</param>
		internal PdfCheckWidget(PdfCosDictionary widgetDictionary)
			: base(widgetDictionary)
		{
			exportValue = "Yes";
			this.optionIndex = -1;

			PdfCosDictionary container = this.DisposeToolbar[PdfNames.AP] as PdfCosDictionary;
			if (container != null)
			{
				PdfCosDictionary normalAppearances = container[PdfNames.N] as PdfCosDictionary;
				if (normalAppearances != null)
				{
					foreach (string key in normalAppearances.Keys)
					{
						if (key != "/Off")
						{
							// Any appearance key other than "/Off" is taken as the on-state name;
							// the leading slash is stripped before the value is stored.
							exportValue = PdfSyntaxHelper.UnescapeName(key.Substring(1));
							
							// The option array is looked up on the widget first and then on its
							// parent, so a widget inherits the field's export options.
							this.optionsArray = this.DisposeToolbar[PdfNames.Opt] as PdfCosArray;
							if (this.optionsArray == null)
							{
								PdfCosDictionary parent = this.DisposeToolbar[PdfNames.Parent] as PdfCosDictionary;
								if (parent != null)
								{
									this.optionsArray = parent[PdfNames.Opt] as PdfCosArray;
								}
							}

							if (this.optionsArray == null)
							{
								break;
							}

							int index = -1;
							// In an option-array widget the on-state name is a decimal index into
							// the array, for example "/1" picks element 1; a non-numeric name
							// keeps the name itself as the export value.
							if (!int.TryParse(exportValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
							{
								break;
							}

							// An index past the end of the option array keeps the raw
							// appearance-key text as the export value and leaves the widget
							// unindexed; a negative number is not rejected here.
							if (index >= this.optionsArray.Length)
							{
								break;
							}

							exportValue = this.optionsArray.GetElementAsString(index);

							this.optionIndex = index;
							// Returning here stops the scan, so only the first on-state key is
							// used; the early breaks leave the index at -1.
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the normalized appearance key corresponding to the export value.
	   /// </summary>
		internal string DisableProject
		{
			get
			{
				string appearanceKey = "";
				// Unindexed widgets use the export value, passed through EscapeName, as the
				// on-state name; indexed widgets use the index, so option 2 gives "/2".
				if (this.optionIndex == -1)
				{
					appearanceKey = "/" + PdfSyntaxHelper.EscapeName(this.ExportValue);
				}
				else
				{
					appearanceKey = "/" + optionIndex.ToString();
				}

				return appearanceKey;
			}
		}

		/// <summary>
		/// Gets or sets the name of the appearance. It should always be "/Off" for an unchecked state.
		/// </summary>
		internal string ProcessPackage
		{
			get
			{
			    // A missing /AS entry reads as "/Off", so a widget with no appearance state counts
			    // as unchecked.
			    return this.DisposeToolbar.SelectSolution("/AS", "/Off");
			}
			set
			{
				if (value != this.ProcessPackage)
				{
					this.DisposeToolbar[PdfNames.AS] = new PdfCosName(value);
					// /V on the widget is only kept in step when the widget already carries its
					// own /V; otherwise the value stays on the field.
					if(this.DisposeToolbar.SelectSolution("/V", "") != "")
					this.DisposeToolbar[PdfNames.V] = new PdfCosName(value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the check symbol style. This property only affects the appearance if <see cref="PdfCheckField.RegenerateAppearances" /> is enabled.
		/// </summary>
		public PdfCheckStyle CheckStyle
		{
			get
			{
				PdfCheckStyle checkStyle = PdfCheckStyle.Unknown;
				PdfCosDictionary mkDictionary = this.DisposeToolbar[PdfNames.MK] as PdfCosDictionary;
				if (mkDictionary != null)
				{
					// The /CA character picks the symbol; "8", "6" and "7" all read as a cross,
					// and any other character, or no /MK entry, gives Unknown.
					string checkSymbolChar = mkDictionary.SelectSolution("/CA", "");
					if (checkSymbolChar == "4")
					{
						checkStyle = PdfCheckStyle.Check;
					}
					else if (checkSymbolChar == "l")
					{
						checkStyle = PdfCheckStyle.Circle;
					}
					else if (checkSymbolChar == "8" || checkSymbolChar == "6" || checkSymbolChar == "7")
					{
						checkStyle = PdfCheckStyle.Cross;
					}
					else if (checkSymbolChar == "u")
					{
						checkStyle = PdfCheckStyle.Diamond;
					}
					else if (checkSymbolChar == "n")
					{
						checkStyle = PdfCheckStyle.Square;
					}
					else if (checkSymbolChar == "H")
					{
						checkStyle = PdfCheckStyle.Star;
					}
				}
				return checkStyle;
			}
			set
			{
				if (value != PdfCheckStyle.Unknown)
				{
					PdfCosDictionary mkDictionary = this.DisposeToolbar[PdfNames.MK] as PdfCosDictionary;
					if (mkDictionary == null)
					{
						mkDictionary = new PdfCosDictionary();
						this.DisposeToolbar[PdfNames.MK] = mkDictionary;
					}

					// Check is the fallback character, so an unlisted style value still writes
					// "4".
					string checkSymbolChar = "4";
					if (value == PdfCheckStyle.Check)
					{
						checkSymbolChar = "4";
					}
					else if (value == PdfCheckStyle.Circle)
					{
						checkSymbolChar = "l";
					}
					else if (value == PdfCheckStyle.Cross)
					{
						checkSymbolChar = "8";
					}
					else if (value == PdfCheckStyle.Diamond)
					{
						checkSymbolChar = "u";
					}
					else if (value == PdfCheckStyle.Square)
					{
						checkSymbolChar = "n";
					}
					else if (value == PdfCheckStyle.Star)
					{
						checkSymbolChar = "H";
					}

					mkDictionary[PdfNames.CA] = new PdfCosString(checkSymbolChar);
				}
				else
				{
					PdfCosDictionary mkDictionary = this.DisposeToolbar[PdfNames.MK] as PdfCosDictionary;
					if (mkDictionary != null)
					{
						// Clearing /CA may leave /MK empty, in which case the whole /MK entry is
						// dropped too.
						mkDictionary[PdfNames.CA] = null;
						if (mkDictionary.Count == 0)
						{
							this.DisposeToolbar[PdfNames.MK] = null;
						}
					}
				}

				// The appearance streams are redrawn after every style change so the stored
				// drawing matches /CA.
				this.DeployNode();
			}
		}

		/// <summary>
		/// Gets or sets the export value of the widget.
		/// </summary>
		public string ExportValue
		{
			get
			{
				return this.exportValue;
			}
			set
			{
				// This test looks at the current export value, not the incoming one, so the new
				// value itself is not checked for null or empty here.
				if (this.exportValue == null || this.exportValue.Length == 0)
				{
					throw new System.ArgumentException("ExportValue cannot be null or an empty string for a check widget.");
				}

				if (this.optionIndex == -1)
				{
					// The old on-state key is computed before the value changes so the existing
					// normal stream can be moved under the new key.
					string oldAppearanceKey = "/" + PdfSyntaxHelper.EscapeName(this.exportValue);

					this.exportValue = value;

					PdfCosDictionary appearanceDictionary = this.DisposeToolbar[PdfNames.AP] as PdfCosDictionary;

					if (appearanceDictionary != null)
					{
						PdfCosDictionary normalAppearanceDictionary = appearanceDictionary[PdfNames.N] as PdfCosDictionary;

						if (normalAppearanceDictionary != null)
						{
							// The stream is read before the old key is removed; if no stream was
							// stored under the old key, the value carried to the new key is
							// whatever the indexer returned for it.
							PdfCosObject normalStreamPointer = normalAppearanceDictionary[oldAppearanceKey];

							normalAppearanceDictionary.HideServer(oldAppearanceKey);
							normalAppearanceDictionary["/" + PdfSyntaxHelper.EscapeName(this.exportValue)] = normalStreamPointer;
						}
					}
				}
				else
				{
					this.exportValue = value;
					// Indexed widgets keep their on-state name, the index, and only the option
					// array entry is rewritten.
					this.optionsArray[this.optionIndex] = new PdfCosString(value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the check state.
		/// </summary>
		public bool Checked
		{
			get
			{
				if (this.optionIndex == -1)
				{
					// This compares against the raw export value, while DisableProject passes the
					// value through EscapeName, so the two can differ for values that
					// EscapeName changes.
					return this.ProcessPackage == "/" + this.ExportValue;
				}

				return this.ProcessPackage == "/" + optionIndex.ToString();
			}
			set
			{
				PdfCosDictionary parent = this.Field.DisconnectServer;
				// A field dictionary with no /T is taken as merged with the widget, so the value
				// lives one level up on its parent.
				if (parent.SelectSolution("/T", "") == "")
				{
					parent = parent[PdfNames.Parent] as PdfCosDictionary;
				}

				if (value == true)
				{
					// /V is reset to Off first so it stays Off when no widget matches.
					parent[PdfNames.V] = PdfNames.Off;

					for (int i = 0; i < this.Field.Widgets.Count; i++)
					{
						PdfCheckWidget checkWidget = this.Field.Widgets[i] as PdfCheckWidget;

						// Every widget sharing this export value is turned on together and all
						// others are turned off, so the field holds at most one on-value.
						if(checkWidget.ExportValue == this.ExportValue)
						{
							checkWidget.ProcessPackage = PdfSyntaxHelper.UnescapeName(checkWidget.DisableProject);
							parent[PdfNames.V] = new PdfCosName(checkWidget.ProcessPackage);
						}
						else
						{
							checkWidget.ProcessPackage = "/Off";
						}
					}
				}
				else
				{
					for (int i = 0; i < this.Field.Widgets.Count; i++)
					{
						PdfCheckWidget checkWidget = this.Field.Widgets[i] as PdfCheckWidget;
						if (checkWidget.ExportValue == this.ExportValue)
						{
							// The field value is only cleared when it still names this widget's
							// state, so clearing a widget whose state is not the current value
							// leaves /V as it is.
							if (parent.SelectSolution("/V", "") == checkWidget.ProcessPackage)
							{
								parent[PdfNames.V] = PdfNames.Off;
							}

							checkWidget.ProcessPackage = "/Off";
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the annotation appearance that is shown on the page when the check-box is in the checked (on) state and the mouse is neither hovering over nor clicking it.
		/// </summary>
		public PdfAnnotationAppearance CheckedStateNormalAppearance
		{
			get
			{
				return this.appearance;
			}
			set
			{
				// Setting the same instance again does nothing, so an existing /AP entry is not
				// rewritten.
				if (this.appearance != value)
				{
					this.appearance = value;
					this.SetStateAppearance("/N", this.DisableProject, this.appearance);
				}
			}
		}

		/// <summary>
		/// Gets or sets the annotation appearance that is shown on the page when the check-box is in the unchecked (off) state and the mouse is neither hovering over nor clicking it.
		/// </summary>
		public PdfAnnotationAppearance UncheckedStateNormalAppearance
		{
			get
			{
				return this.uncheckedNormalAppearance;
			}
			set
			{
				if (this.uncheckedNormalAppearance != value)
				{
					this.uncheckedNormalAppearance = value;
					this.SetStateAppearance("/N", "/Off", this.uncheckedNormalAppearance);
				}
			}
		}

		/// <summary>
		/// Gets or sets the annotation appearance that is shown on the page when the check-box is in the checked (on) state and the mouse is hovering over it.
		/// </summary>
		public PdfAnnotationAppearance CheckedStateRolloverAppearance
		{
			get
			{
				return this.checkedRolloverAppearance;
			}
			set
			{
				if (this.checkedRolloverAppearance != value)
				{
					this.checkedRolloverAppearance = value;
					this.SetStateAppearance("/R", this.DisableProject, this.checkedRolloverAppearance);
				}
			}
		}

		/// <summary>
		/// Gets or sets the annotation appearance that is shown on the page when the check-box is in the unchecked (off) state and the mouse is hovering over it.
		/// </summary>
		public PdfAnnotationAppearance UncheckedStateRolloverAppearance
		{
			get
			{
				return this.uncheckedRolloverAppearance;
			}
			set
			{
				if (this.uncheckedRolloverAppearance != value)
				{
					this.uncheckedRolloverAppearance = value;
					this.SetStateAppearance("/R", "/Off", this.uncheckedRolloverAppearance);
				}
			}
		}

		/// <summary>
		/// Gets or sets the annotation appearance that is shown when the check-box is in the checked (on) state and the mouse is clicking it.
		/// </summary>
		public PdfAnnotationAppearance CheckedStateDownAppearance
		{
			get
			{
				return this.checkedDownAppearance;
			}
			set
			{
				if (this.checkedDownAppearance != value)
				{
					this.checkedDownAppearance = value;
					this.SetStateAppearance("/D", this.DisableProject, this.checkedDownAppearance);
				}
			}
		}

		/// <summary>
		/// Gets or sets the annotation appearance that is shown when the check-box is in the unchecked (off) state and the mouse is clicking it.
		/// </summary>
		public PdfAnnotationAppearance UncheckedStateDownAppearance
		{
			get
			{
				return this.uncheckedDownAppearance;
			}
			set
			{
				if (this.uncheckedDownAppearance != value)
				{
					this.uncheckedDownAppearance = value;
					this.SetStateAppearance("/D", "/Off", this.uncheckedDownAppearance);
				}
			}
		}

		/// <summary>
		/// Adds appearance to widget
		/// </summary>
		/// <param name="annotationState">The appearance state key.</param>
		/// <param name="appearanceKey">The key of the appearance stream.</param>
		/// <param name="stateAppearance">The annotation appearance.</param>
		private void SetStateAppearance(string annotationState, string appearanceKey, PdfAnnotationAppearance stateAppearance)
		{
			// The key is normalised the same way as DisableProject: the slash is stripped, the
			// name passed through EscapeName, and the slash put back.
			appearanceKey = appearanceKey.Substring(1);
			appearanceKey = PdfSyntaxHelper.EscapeName(appearanceKey);
			appearanceKey = "/" + appearanceKey;

			if (stateAppearance != null)
			{
				PdfCosDictionary container = this.DisposeToolbar[PdfNames.AP] as PdfCosDictionary;
				if (container == null)
				{
					container = new PdfCosDictionary();
					this.DisposeToolbar[PdfNames.AP] = container;
				}

				PdfCosDictionary normalAppearances = container[annotationState] as PdfCosDictionary;
				if (normalAppearances == null)
				{
					normalAppearances = new PdfCosDictionary();
					container[annotationState] = normalAppearances;
				}

				// Only the appearance's content stream is stored under the key; a null appearance
				// removes the key instead.
				normalAppearances[appearanceKey] = stateAppearance.ContentStreamContainer;
			}
			else
			{
				PdfCosDictionary container = this.DisposeToolbar[PdfNames.AP] as PdfCosDictionary;
				if (container != null)
				{
					PdfCosDictionary normalAppearances = container[annotationState] as PdfCosDictionary;
					if (normalAppearances != null)
					{
						normalAppearances.HideServer(appearanceKey);
						// An empty state dictionary is removed so that no empty /N, /R or /D entry
						// stays behind.
						if (normalAppearances.Count == 0)
						{
							container.HideServer(annotationState);
						}
					}
				}
			}
		}

		/// <summary>
		/// Loads the existing normal, rollover and down streams into the appearance fields,
		/// splitting each state dictionary into the "/Off" entry and the one other entry.
		/// </summary>
		internal override void SelectResource()
		{
			PdfCosDictionary container = this.DisposeToolbar[PdfNames.AP] as PdfCosDictionary;
			if (container != null)
			{
				PdfCosDictionary normalAppearances = container[PdfNames.N] as PdfCosDictionary;
				if (normalAppearances != null)
				{
					foreach (string key in normalAppearances.Keys)
					{
						if (key == "/Off")
						{
							PdfCosStream normalOffCheckPointStreamObject = normalAppearances[key] as PdfCosStream;
							if (normalOffCheckPointStreamObject != null)
							{
								this.uncheckedNormalAppearance = new PdfAnnotationAppearance(normalOffCheckPointStreamObject);
								this.uncheckedNormalAppearance.ContentStreamContainer.HideActivator = false;
							}
						}
						else
						{
							PdfCosStream normalOnCheckPointStreamObject = normalAppearances[key] as PdfCosStream;
							if (normalOnCheckPointStreamObject != null)
							{
								this.appearance = new PdfAnnotationAppearance(normalOnCheckPointStreamObject);
								this.appearance.ContentStreamContainer.HideActivator = false;
							}
						}
					}
				}

				PdfCosDictionary rolloverAppearances = container[PdfNames.R] as PdfCosDictionary;
				if (rolloverAppearances != null)
				{
					foreach (string key in rolloverAppearances.Keys)
					{
						if (key == "/Off")
						{
							PdfCosStream rolloverOffCheckPointStreamObject = rolloverAppearances[key] as PdfCosStream;
							if (rolloverOffCheckPointStreamObject != null)
							{
								this.uncheckedRolloverAppearance = new PdfAnnotationAppearance(rolloverOffCheckPointStreamObject);
								this.uncheckedRolloverAppearance.ContentStreamContainer.HideActivator = false;
							}
						}
						else
						{
							PdfCosStream rolloverOnCheckPointStreamObject = rolloverAppearances[key] as PdfCosStream;
							if (rolloverOnCheckPointStreamObject != null)
							{
								this.checkedRolloverAppearance = new PdfAnnotationAppearance(rolloverOnCheckPointStreamObject);
								this.checkedRolloverAppearance.ContentStreamContainer.HideActivator = false;
							}
						}
					}
				}

				PdfCosDictionary mouseDownAppearances = container[PdfNames.D] as PdfCosDictionary;
				if (mouseDownAppearances != null)
				{
					foreach (string key in mouseDownAppearances.Keys)
					{
						if (key == "/Off")
						{
							PdfCosStream mouseDownOffCheckPointStreamObject = mouseDownAppearances[key] as PdfCosStream;
							if (mouseDownOffCheckPointStreamObject != null)
							{
								this.uncheckedDownAppearance = new PdfAnnotationAppearance(mouseDownOffCheckPointStreamObject);
								this.uncheckedDownAppearance.ContentStreamContainer.HideActivator = false;
							}
						}
						else
						{
							PdfCosStream mouseDownOnCheckPointStreamObject = mouseDownAppearances[key] as PdfCosStream;
							if (mouseDownOnCheckPointStreamObject != null)
							{
								this.checkedDownAppearance = new PdfAnnotationAppearance(mouseDownOnCheckPointStreamObject);
								this.checkedDownAppearance.ContentStreamContainer.HideActivator = false;
							}
						}
					}
				}
			}
		}

		internal override void DeployNode()
		{
			// Nothing is drawn when the rectangle check reports true.
			if (this.HideServer.IsEmpty)
			{
				return;
			}

			PdfStandardRectangle widgetRectangle = this.HideServer;

			int pdmRotation = this.Rotation;

			double appearanceWidth = widgetRectangle.Width;
			double appearanceHeight = widgetRectangle.Height;

			// At a quarter turn the width and height are swapped; for example a 20 by 10 rectangle
			// rotated 90 degrees gets a 10 by 20 appearance.
			if (pdmRotation == 90 || pdmRotation == 270 || pdmRotation == -90 || pdmRotation == -270)
			{
				double tempWidth = appearanceWidth;
				appearanceWidth = appearanceHeight;
				appearanceHeight = tempWidth;
			}

			this.CheckedStateNormalAppearance = new PdfAnnotationAppearance(appearanceWidth, appearanceHeight);
			this.CheckedStateNormalAppearance.Graphics.RebuildControl();
			// Both normal streams share the same matrix array produced by AllocateDialog.
			PdfCosArray matrix = this.AllocateDialog();

			this.appearance.ContentStreamContainer[PdfNames.Matrix] = matrix;

			// Only normal appearances are rebuilt; rollover and down appearances are left as they
			// were.
			this.DrawAppearance(this.appearance, "/N", true);

			this.UncheckedStateNormalAppearance = new PdfAnnotationAppearance(appearanceWidth, appearanceHeight);
			this.UncheckedStateNormalAppearance.Graphics.RebuildControl();
			this.uncheckedNormalAppearance.ContentStreamContainer[PdfNames.Matrix] = matrix;
			this.DrawAppearance(this.uncheckedNormalAppearance, "/N", false);
		}

		private void DrawAppearance(PdfAnnotationAppearance stateAppearance, string annotationState, bool drawCheckSymbol)
		{
			this.SelectSolution(stateAppearance);

			// The down state is passed as a flag so the border can be drawn pressed.
			double[] contentRectangle = this.ExitClient(stateAppearance, annotationState == "/D");

			if (drawCheckSymbol)
			{
				this.DrawCheckSymbol(stateAppearance, contentRectangle);
			}
			stateAppearance.Graphics.CompressAndClose();
		}

		private void DrawCheckSymbol(PdfAnnotationAppearance stateAppearance, double[] contentRectangle)
		{
			// The symbol is inset by 2 on every side of the content rectangle; for example a
			// content rectangle of 1,1,1,1 on a 20 wide box gives LLX 3 and URX 17.
			PdfStandardRectangle checkContentArea = new PdfStandardRectangle(contentRectangle[0] + 2, contentRectangle[1] + 2, stateAppearance.Width - contentRectangle[2] - 2, stateAppearance.Height - contentRectangle[3] - 2);
			PdfColor textColor = this.TextColor;

			// Without a text colour no symbol is drawn, only the background and border.
			if (textColor != null)
			{
				int num2 = textColor.AllocateAspect(this.doubleBuffer, 0);
				PdfOperatorWriter.WriteFillColorSpace(stateAppearance.Graphics.SearchPlugin.InternalStream, textColor.ColorSpace.SearchOutline);
				PdfOperatorWriter.WriteFillColor(stateAppearance.Graphics.SearchPlugin.InternalStream, textColor.ColorSpace, this.doubleBuffer, 0, num2);
                PdfOperatorWriter.WriteStrokeColorSpace(stateAppearance.Graphics.SearchPlugin.InternalStream, textColor.ColorSpace.SearchOutline);
				PdfOperatorWriter.WriteStrokeColor(stateAppearance.Graphics.SearchPlugin.InternalStream, textColor.ColorSpace, this.doubleBuffer, 0, num2);

				PdfCheckStyle checkBoxCheckSymbolStyle = this.CheckStyle;
				switch (checkBoxCheckSymbolStyle)
				{
					case PdfCheckStyle.Check:
						PdfOperatorWriter.ConcatMatrix(stateAppearance.Graphics.SearchPlugin.InternalStream, 1d, 0d, 0d, 1d, checkContentArea.LLX, checkContentArea.URY);
						// The check path is drawn in a box about 11.83 by 11.426 units, so this
						// scale stretches it to fill the content area.
						PdfOperatorWriter.ConcatMatrix(stateAppearance.Graphics.SearchPlugin.InternalStream, checkContentArea.Width / 11.83, 0d, 0d, checkContentArea.Height / 11.426, 0d, 0d);
						PdfOperatorWriter.ConcatMatrix(stateAppearance.Graphics.SearchPlugin.InternalStream, 1d, 0d, 0d, 1d, -1.3007813, 1.4000387);
						// The y axis is flipped because the path is laid out downward from the
						// top-left corner placed at LLX, URY.
						PdfOperatorWriter.ConcatMatrix(stateAppearance.Graphics.SearchPlugin.InternalStream, 1d, 0d, 0d, -1d, 0d, 0d);
						string checkMark = "12.867188 1.4000387 m 13.130859 1.85707 l 11.414063 3.0699606 9.8232422 4.6051168 8.3583984 6.4625387 c 6.8935547 8.3199606 5.8359375 10.139297 5.1855469 11.920547 c 4.7988281 12.175429 l 4.4648438 12.392226 4.1777344 12.609023 3.9375 12.82582 c 3.8964844 12.614882 3.7822266 12.275039 3.5947266 11.806289 c 3.3925781 11.305312 l 2.953125 10.221328 2.5825195 9.4640036 2.2807617 9.0333395 c 1.9790039 8.6026754 1.6523438 8.3697653 1.3007813 8.334609 c 1.7753906 7.9010153 2.1884766 7.6842184 2.5400391 7.6842184 c 3.0263672 7.6842184 3.5595703 8.3375387 4.1396484 9.6441793 c 4.4560547 10.347304 l 5.4931641 8.4898825 6.7456055 6.778945 8.2133789 5.2144918 c 9.6811523 3.6500387 11.232422 2.3785543 12.867188 1.4000387 c f "; 
						
						PdfTokenWriter.ConnectPage(stateAppearance.Graphics.SearchPlugin.InternalStream, checkMark);
						break;
					case PdfCheckStyle.Circle:
						PdfOperatorWriter.Ellipse(stateAppearance.Graphics.SearchPlugin.InternalStream, checkContentArea.LLX, checkContentArea.LLY, checkContentArea.Width, checkContentArea.Height, 0d);
						PdfOperatorWriter.Fill(stateAppearance.Graphics.SearchPlugin.InternalStream);
						break;
					case PdfCheckStyle.Cross:
						// The cross is two stroked diagonals with a line width of 1.
						PdfOperatorWriter.WriteLineWidth(stateAppearance.Graphics.SearchPlugin.InternalStream, 1d);
						PdfOperatorWriter.Line(stateAppearance.Graphics.SearchPlugin.InternalStream, checkContentArea.LLX, checkContentArea.LLY, checkContentArea.URX, checkContentArea.URY);
						PdfOperatorWriter.Line(stateAppearance.Graphics.SearchPlugin.InternalStream, checkContentArea.LLX, checkContentArea.URY, checkContentArea.URX, checkContentArea.LLY);
						PdfOperatorWriter.Stroke(stateAppearance.Graphics.SearchPlugin.InternalStream);
						break;
					case PdfCheckStyle.Diamond:
						PdfOperatorWriter.MoveTo(stateAppearance.Graphics.SearchPlugin.InternalStream, checkContentArea.LLX, checkContentArea.LLY + (checkContentArea.Height / 2));
						PdfOperatorWriter.LineTo(stateAppearance.Graphics.SearchPlugin.InternalStream, checkContentArea.LLX + (checkContentArea.Width / 2), checkContentArea.URY);
						PdfOperatorWriter.LineTo(stateAppearance.Graphics.SearchPlugin.InternalStream, checkContentArea.URX, checkContentArea.LLY + (checkContentArea.Height / 2));
						PdfOperatorWriter.LineTo(stateAppearance.Graphics.SearchPlugin.InternalStream, checkContentArea.LLX + (checkContentArea.Width / 2), checkContentArea.LLY);
						PdfOperatorWriter.Fill(stateAppearance.Graphics.SearchPlugin.InternalStream);
						break;
					case PdfCheckStyle.Square:
						PdfOperatorWriter.Rectangle(stateAppearance.Graphics.SearchPlugin.InternalStream, checkContentArea.LLX, checkContentArea.LLY, checkContentArea.Width, checkContentArea.Height, 0d);
						PdfOperatorWriter.Fill(stateAppearance.Graphics.SearchPlugin.InternalStream);
						break;
					case PdfCheckStyle.Star:
						PdfOperatorWriter.ConcatMatrix(stateAppearance.Graphics.SearchPlugin.InternalStream, 1d, 0d, 0d, 1d, checkContentArea.LLX, checkContentArea.URY);
						// The star path spans about 11.9 by 11.324 units and is scaled and flipped
						// the same way as the check mark.
						PdfOperatorWriter.ConcatMatrix(stateAppearance.Graphics.SearchPlugin.InternalStream, checkContentArea.Width / 11.9, 0d, 0d, checkContentArea.Height / 11.324, 0d, 0d);
						PdfOperatorWriter.ConcatMatrix(stateAppearance.Graphics.SearchPlugin.InternalStream, 1d, 0d, 0d, 1d, -1.7688802, 3.052578);
						PdfOperatorWriter.ConcatMatrix(stateAppearance.Graphics.SearchPlugin.InternalStream, 1d, 0d, 0d, -1d, 0d, 0d);

						string starMark = "7.71875 3.052578 m 9.1236982 7.3774481 l 13.66862 7.3774481 l 9.9954424 10.051928 l 11.400391 14.376797 l 7.71875 11.702318 l 4.0371094 14.376797 l 5.4420571 10.051928 l 1.7688802 7.3774481 l 6.3138022 7.3774481 l f";
						PdfTokenWriter.ConnectPage(stateAppearance.Graphics.SearchPlugin.InternalStream, starMark);
						break;
				}
			}
		}
		internal override string InsertDrive(PdfFont pdfFont, PdfColor pdfFontColor)
		{
		    string fontParameters = base.InsertDrive(pdfFont, pdfFontColor);

			// With no font given, ZapfDingbats at size 0 is put in front, which suits the symbol
			// characters stored in /CA.
			if (pdfFont == null)
			{
				fontParameters = ("/ZapfDingbats 0 Tf " + fontParameters);
			}
			return fontParameters;
		}
	}
}
