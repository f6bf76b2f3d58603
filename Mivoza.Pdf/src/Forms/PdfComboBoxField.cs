using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Represents form field that let user to choose from drop-dow list and optionally to enter custom value.
	/// </summary>
	public class PdfComboBoxField : PdfListField
	{
		/// <summary>
		/// Creates new instance of <see cref="PdfComboBoxField"/> using specified name.
		/// </summary>
		/// <param name="name"><see cref="Name"/> of the combo box field.</param>
		public PdfComboBoxField(string name)
			: base(name)
		{
			// The name is validated before any dictionary entry is written, so an empty name or an
			// empty segment between dots throws before the field holds any state.
			this.DeployMenuItem(name);

			this.Type = PdfFieldType.ComboBox;

			this.DeployMenuItem(name);

			this.Type = PdfFieldType.ComboBox;

			// The field and its single widget share this one dictionary, which holds both the
			// choice-field keys and the annotation keys.
			this.DisconnectServer[PdfNames.FT] = PdfNames.Ch;
			// Only the Combo flag is set at first, so Editable, Sort and the spell-check bit all
			// start cleared.
			this.DisconnectServer[PdfNames.Ff] = new PdfCosNumber((double)(PdfFieldOptions.Combo));
			this.DisconnectServer[PdfNames.Type] = PdfNames.Annot;
			this.DisconnectServer[PdfNames.Subtype] = PdfNames.Widget;
			// This is a one-by-one placeholder rectangle that callers are expected to replace with
			// the real widget position.
			this.DisconnectServer[PdfNames.Rect] = new PdfCosArray(0, 0, 1, 1);
			this.DisconnectServer[PdfNames.F] = new PdfCosNumber((double)((int)PdfAnnotationFlags.Print));
			this.DisconnectServer[PdfNames.T] = new PdfCosString(name);
			this.DisconnectServer[PdfNames.Opt] = new PdfCosArray();
			PdfCosDictionary mk = new PdfCosDictionary();
			mk[PdfNames.S] = PdfNames.S;
			mk[PdfNames.W] = new PdfCosNumber((double)1);
			this.DisconnectServer[PdfNames.BS] = mk;

			// The snapshot is taken after every initial key is written, so it records the complete
			// starting state of the field.
			this.SearchOutline = AcroFormHelper.ExpandDottedName(this.DisconnectServer);

			// This must run after Subtype is set to Widget, because that is what makes it create
			// exactly one widget from this dictionary, so Widgets[0] below always exists.
			this.SplitSelection();

			PdfFieldWidget widget = this.Widgets[0];
			widget.Font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
			widget.TextColor = new PdfRgbColor(0, 0, 0);
		}

		/// <summary>
		/// Creates new instance of <see cref="PdfComboBoxField"/> using specified name.
		/// </summary>
		/// <param name="name"><see cref="Name"/> of the combo box field.</param>
        internal PdfComboBoxField(string name, PdfCosDictionary dictionary, bool notClone)
			: base(name)
		{
			this.Type = PdfFieldType.ComboBox;

			// A missing Opt array is created and written back into the shared dictionary, so later
			// option code can rely on it being present.
			PdfCosArray options = dictionary[PdfNames.Opt] as PdfCosArray;
			if (options == null)
			{
				options = new PdfCosArray();
				dictionary[PdfNames.Opt] = options;
			}

			// Assigning this dictionary also recomputes the dotted full name from the Parent chain
			// and loads the additional actions, replacing the name given to the base constructor.
			this.DisconnectServer = dictionary;

			// The name argument and the snapshot are taken only when notClone is true; otherwise
			// the name comes from the dictionary and SearchOutline is left unset.
			if (notClone == true)
			{
				this.name = name;
				this.SearchOutline = AcroFormHelper.ExpandDottedName(this.DisconnectServer);
			}
			
			SplitSelection();
			PopulateField();
		}

		/// <summary>
		/// Gets or sets value indicating whether to allow user to enter custom value.
		/// </summary>
		public bool Editable
		{
			get
			{
				return (this.ShowServer & (int)PdfFieldOptions.Edit) == ((int)PdfFieldOptions.Edit);
			}
			set
			{
				int opts = this.ShowServer;

				if (value == true)
					opts |= (int)PdfFieldOptions.Edit;
				else
					opts &= ~(int)PdfFieldOptions.Edit;

				this.ShowServer = opts;
				// The field is re-read from the stored flags, so it always matches what was
				// actually written.
				edit = this.Editable;
			}
		}

		/// <summary>
		/// Gets or sets value indicating whether to spell-check text entered by user.
		/// </summary>
		public bool EnableSpellCheck
		{
			get
			{
				return (this.ShowServer & (int)PdfFieldOptions.DoNotSpellCheck) != ((int)PdfFieldOptions.DoNotSpellCheck);
			}
			set
			{
				int opts = this.ShowServer;

				if (value == true)
					opts &= ~(int)PdfFieldOptions.DoNotSpellCheck;
				else
					opts |= (int)PdfFieldOptions.DoNotSpellCheck;

				this.ShowServer = opts;
			}
		}

        internal override void ChangePlugin(FdfFieldValues dictionary)
		{
			// ReadOnly is cleared for the assignment below and then restored, so the assignment is
			// not blocked on a read-only field.
			bool isReadOnly = this.ReadOnly;

			this.ReadOnly = false;

            this.CloseActivator           = dictionary.Value;

			this.ReadOnly = isReadOnly;

            base.ChangePlugin(dictionary);

            // The three long.MaxValue checks mean "not supplied"; the first mask sets the flags
            // outright, and the early return skips the base handling of the later masks.
            if (dictionary.FieldFlags != long.MaxValue)
            {
                this.Editable = (dictionary.FieldFlags & (long)PdfFieldOptions.Edit) == ((long)PdfFieldOptions.Edit);
                this.Sort = (dictionary.FieldFlags & (long)PdfFieldOptions.Sort) == ((long)PdfFieldOptions.Sort);
                this.EnableSpellCheck = !((dictionary.FieldFlags & (long)PdfFieldOptions.DoNotSpellCheck) == ((long)PdfFieldOptions.DoNotSpellCheck));
                this.CommitOnSelectionChange = (dictionary.FieldFlags & (long)PdfFieldOptions.CommitOnSelectionChange) == ((long)PdfFieldOptions.CommitOnSelectionChange);
                return;
            }
            else if (dictionary.SetFieldFlags != long.MaxValue)
            {
                this.Editable = this.Editable || (dictionary.SetFieldFlags & (long)PdfFieldOptions.Edit) == ((long)PdfFieldOptions.Edit);
                this.Sort = this.Sort || (dictionary.SetFieldFlags & (long)PdfFieldOptions.Sort) == ((long)PdfFieldOptions.Sort);
                this.EnableSpellCheck = this.EnableSpellCheck && !((dictionary.SetFieldFlags & (long)PdfFieldOptions.DoNotSpellCheck) == ((long)PdfFieldOptions.DoNotSpellCheck));
                this.CommitOnSelectionChange = this.CommitOnSelectionChange || (dictionary.SetFieldFlags & (long)PdfFieldOptions.CommitOnSelectionChange) == ((long)PdfFieldOptions.CommitOnSelectionChange);
            }

            if (dictionary.ClearFieldFlags != long.MaxValue)
            {
                // In the third mask a set bit turns the option off, so a set Edit bit turns Editable
                // off; a clear bit leaves it as it is.
                this.Editable = this.Editable && !((dictionary.ClearFieldFlags & (long)PdfFieldOptions.Edit) == ((long)PdfFieldOptions.Edit));
                this.Sort = this.Sort && !((dictionary.ClearFieldFlags & (long)PdfFieldOptions.Sort) == ((long)PdfFieldOptions.Sort));
                this.EnableSpellCheck = this.EnableSpellCheck || ((dictionary.ClearFieldFlags & (long)PdfFieldOptions.DoNotSpellCheck) == ((long)PdfFieldOptions.DoNotSpellCheck));
                this.CommitOnSelectionChange = this.CommitOnSelectionChange && !((dictionary.ClearFieldFlags & (long)PdfFieldOptions.CommitOnSelectionChange) == ((long)PdfFieldOptions.CommitOnSelectionChange));
            }
		}
	}
}
