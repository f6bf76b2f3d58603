/*
 * Models a PDF radio-button field whose value is held as one of its widgets being checked. The
 * public constructor builds a new dictionary with the button type, name, /V Off, an empty /Kids
 * array and the radio flag, while the internal one wraps a loaded dictionary. Selection is read
 * and written only through the PdfRadioButtonWidget children: by index, by export value, or
 * through a Checked flag that sets every widget. FDF and XFDF import route through SelectedValue
 * with ReadOnly lifted for the call.
 */
using Mivoza.Pdf.Core.Cos;
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Represents a radio button field.
	/// </summary>
	public class PdfRadioButtonField : PdfField
	{
		#region Ctors

		/// <summary>
		/// Creates a new instance of the PdfRadioButtonField class.
		/// </summary>
		/// <param name="name">Field name</param>
		public PdfRadioButtonField(string name)
			: base(name)
		{
			this.DeployMenuItem(name);

			this.Type = PdfFieldType.RadioButton;

			this.DisconnectServer[PdfNames.FT] = PdfNames.Btn;
			this.DisconnectServer[PdfNames.T] = new PdfCosString(name);
			this.DisconnectServer[PdfNames.V] = PdfNames.Off;
			this.DisconnectServer[PdfNames.Kids] = new PdfCosArray();

			this.DisconnectServer[PdfNames.Ff] = new PdfCosNumber(1 << 15); // Radio button flag
			this.SearchOutline = AcroFormHelper.ExpandDottedName(this.DisconnectServer);
		}

		internal PdfRadioButtonField(string name, PdfCosDictionary dictionary, bool knownRootDictionary)
			: base(name)
		{
			this.DeployMenuItem(name);

			this.Type = PdfFieldType.RadioButton;

			this.DisconnectServer = dictionary;

			// Name and dotted-name lookup are set only for a root dictionary; SplitSelection runs
			// in both cases.
			if (knownRootDictionary)
			{
				this.name = name;
				this.SearchOutline = AcroFormHelper.ExpandDottedName(this.DisconnectServer);
			}

			SplitSelection();

		}

		#endregion

		#region Properties

		/// <summary>
		/// When true, clicking on the selected radio button does not deselect it.
		/// </summary>
		public bool NoToggleToOff
		{
			// Reads one bit of ShowServer; the setter changes only that bit, so 0x8000 with true
			// becomes 0xC000.
			get { return (this.ShowServer & (1 << 14)) == 1 << 14; }
			set
			{
				int ff = this.ShowServer;
				if (value)
				{
					ff |= (1 << 14);
				}
				else
				{
					ff &= ~(1 << 14);
				}

				this.ShowServer = ff;
			}
		}

		/// <summary>
		/// When true, radio buttons with the same export value are checked and unchecked in unison.
		/// </summary>
		public bool RadiosInUnison
		{
			// Same read-modify-write, on the bit 1 << 25.
			get { return (this.ShowServer & (1 << 25)) == 1 << 25; }
			set
			{
				int ff = this.ShowServer;
				if (value)
				{
					ff |= (1 << 25);
				}
				else
				{
					ff &= ~(1 << 25);
				}

				this.ShowServer = ff;
			}
		}

		/// <summary>
		/// Represents the zero-based index of the selected widget. Or -1 if no widget is selected.
		/// </summary>
		public int SelectedIndex
		{
			get
			{
				// The first checked widget wins; every widget is cast to PdfRadioButtonWidget, so
				// each must be one.
				int index = -1;

				for (int i = 0; i < this.Widgets.Count; i++)
				{
					if ((this.Widgets[i] as PdfRadioButtonWidget).Checked)
					{
						index = i;
						break;
					}
				}

				return index;
			}
			set
			{

				// Accepts -1 through Count - 1; with no widgets, only -1 is valid.
				if (value < -1 || value >= this.Widgets.Count)
				{
					throw new ArgumentOutOfRangeException("SelectedIndex", "SelectedIndex is out of range.");
				}

				// -1 unchecks every widget through Checked.
				if (value == -1)
				{
					this.Checked = false;
					return;
				}

				(this.Widgets[value] as PdfRadioButtonWidget).Checked = true;
			}
		}

		internal string SelectedValue
		{
			get
			{
				if (this.SelectedIndex != -1)
				{
					return (this.Widgets[this.SelectedIndex] as PdfCheckWidget).ExportValue;
				}
				return null;
			}
			set
			{
				// Null and Off clear the selection; otherwise the first widget with a matching
				// export value is selected.
				if (value == null || value == "Off")
				{
					this.SelectedIndex = -1;
					return;
				}

				bool found = false;

				for (int i = 0; i < this.Widgets.Count; i++)
				{
					if ((this.Widgets[i] as PdfCheckWidget).ExportValue == value)
					{
						this.SelectedIndex = i;
						found = true;
						break;
					}
				}

				if (found == false)
				{
					// An unmatched empty string also clears the selection, while any other
					// unmatched value throws.
					if (value != string.Empty)
					{
						throw new ArgumentOutOfRangeException("SelectedValue", "Field \"" + this.Name + "\" does not contain the value \"" + value + "\"");
					}

					this.SelectedIndex = -1;
				}
			}
		}

		/// <summary>
		/// Gets or sets checked state for radiobutton field.
		/// </summary>
		public bool Checked
		{
			get
			{
				bool ch = false;
				for (int i = 0; i < this.Widgets.Count; i++)
				{
					PdfRadioButtonWidget w = this.Widgets[i] as PdfRadioButtonWidget;
					// True when any widget is checked; the setter gives every widget the same
					// value, so true checks all of them.
					ch = ch || w.Checked;
				}

				return ch;
			}
			set
			{
				for (int i = 0; i < this.Widgets.Count; i++)
				{
					(this.Widgets[i] as PdfRadioButtonWidget).Checked = value;
				}
			}
		}

		#endregion

		protected override object GetFieldValue()
		{
			// Returns the export value of the first checked widget, or an empty string when none
			// is checked.
			for (int i = 0; i < this.Widgets.Count; i++)
			{
				PdfRadioButtonWidget w = this.Widgets[i] as PdfRadioButtonWidget;

				if (w.Checked)
				{
					return w.ExportValue;
				}
			}

			return "";
		}

		protected override void SetFieldValue(object value)
		{

			if (value == null)
			{
				this.Checked = false;
				return;
			}

			// A bool sets every widget; any other value is matched by its ToString text after all
			// widgets are unchecked, and no match leaves none checked without throwing.
			if (value.GetType() == typeof(bool))
			{
				this.Checked = (bool)value;
				return;
			}

			string strValue = value.ToString();

			this.Checked = false;

			for (int i = 0; i < this.Widgets.Count; i++)
			{
				PdfRadioButtonWidget w = this.Widgets[i] as PdfRadioButtonWidget;

				if (w.ExportValue == strValue)
				{
					w.Checked = true;
					break;
				}
			}
		}

		protected override void SetFieldDefaultValue(object value)
		{
			// Writes /DV as a name built from the value's text, with null giving an empty name; it
			// is skipped when the object != test against Value is false.
			if (value != Value)
			{
				string val = value != null ? value.ToString() : "";
				this.DisconnectServer[PdfNames.DV] = new PdfCosName(val);
			}
		}

		internal override void ChangePlugin(FdfFieldValues info)
		{
			bool readOnly = this.ReadOnly;

			// ReadOnly is lifted only around the selection and is restored before the base import
			// runs.
			this.ReadOnly = false;

			if (info.Value.Length > 0)
			{
				// A leading slash is dropped, so /Yes selects the widget exported as Yes; an empty
				// value leaves the selection alone.
				int index = info.Value.StartsWith("/") ? 1 : 0;
				SelectedValue = info.Value.Substring(index);
			}

			this.ReadOnly = readOnly;

			base.ChangePlugin(info);

			// The first set flag source wins and returns at once; the last source turns the flag
			// off only when it holds its bit.
			if (info.FieldFlags != long.MaxValue)
			{
				// long.MaxValue marks a flag set that was not supplied; FieldFlags 16384 sets
				// NoToggleToOff, and 0 clears it.
				NoToggleToOff = ((info.FieldFlags & (long)(1 << 14)) == (1 << 14));
				return;
			}
			else if (info.SetFieldFlags != long.MaxValue)
			{
				NoToggleToOff = NoToggleToOff || ((info.SetFieldFlags & (long)(1 << 14)) == (1 << 14));
			}

			if (info.ClearFieldFlags != long.MaxValue)
			{
				NoToggleToOff = NoToggleToOff && !((info.ClearFieldFlags & (long)(1 << 14)) == (1 << 14));
			}

		}

		internal override void JoinSymbol(XfdfFieldData info)
		{
			bool readOnly = this.ReadOnly;
			this.ReadOnly = false;

			// Goes through SelectedValue, so null or Off clears the selection and an unknown
			// non-empty value throws.
			this.SelectedValue = info.Value;

			this.ReadOnly = readOnly;
		}
	}
}
