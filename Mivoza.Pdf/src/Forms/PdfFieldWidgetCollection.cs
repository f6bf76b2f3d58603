/*
 * Keeps a field's widget list in step with the field's dictionary. Inserting a widget links its
 * dictionary into the field's /Kids array and points its /Parent back at the field; removing it
 * undoes both links and takes the widget off its page's annotations. InsertItem enforces that a
 * widget belongs to at most one field and that each widget subtype joins only a field of the
 * matching type. SetItem and ClearItems are built on InsertItem and RemoveItem, so every change
 * passes the same steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Represents a collection of widget annotations of field.
	/// </summary>
	public class PdfFieldWidgetCollection : Collection<PdfFieldWidget>
	{
        /// <summary>
        /// Owner field; the /Kids array in its DisconnectServer dictionary is edited here.
        /// </summary>
        private PdfField field;

		#region Constructor

        internal PdfFieldWidgetCollection(PdfField field) : base()
		{
			this.field = field;
		}

		#endregion

		#region Overrides

        protected override void InsertItem(int index, PdfFieldWidget newItem)
		{
            // A non-null Field means the widget is already owned, by this field or another, and it
            // is rejected either way.
            if (newItem.Field != null)
            {
                if (newItem.Field == this.field)
                {
                    throw new ArgumentException("The field widget cannot be added twice to the same field");
                }
                else
                {
                    throw new ArgumentException("The field widget already belongs to another field. First remove the widget from the first field and then add it to this field.");
                }
            }

			if ((this.field.Type != PdfFieldType.Signature) && (newItem is PdfSignatureWidget))
			{
				throw new ArgumentException("A PdfSignatureWidget can be added only to a PdfSignatureField.");
			}

			if (this.field.Type != PdfFieldType.TextBox && newItem is PdfTextBoxWidget)
			{
				throw new ArgumentException("A PdfTextBoxWidget can be added only to a PdfTextBoxField.");
			}

            if (this.field.Type != PdfFieldType.PushButton && newItem is PdfPushButtonWidget)
			{
                throw new ArgumentException("A PdfPushButtonWidget can be added only to a PdfPushButtonField.");
			}
			
			if (this.field.Type != PdfFieldType.ComboBox && newItem is PdfComboBoxWidget)
			{
				throw new ArgumentException("A PdfDropDownListWidget can be added only to a PdfDropDownListField.");
			}

			if (this.field.Type != PdfFieldType.CheckBox && newItem is PdfCheckBoxWidget)
			{
				throw new ArgumentException("A PdfCheckBoxWidget can be added only to a PdfCheckBoxField.");
			}

			if (newItem is PdfRadioButtonWidget)
			{
				if (this.field.Type != PdfFieldType.RadioButton)
				{
					throw new ArgumentException("A PdfRadioButtonItem can be added only to a PdfRadioButtonListField.");
				}

				// A radio widget is linked into an existing /Kids array here. The general step
				// below checks IndexOf again, so the widget is not added twice.
				PdfCosArray kidsCos = this.field.DisconnectServer[PdfNames.Kids] as PdfCosArray;
				if (kidsCos != null)
				{
					if (kidsCos.IndexOf(newItem.DisposeToolbar) == -1)
					{
						kidsCos.Add(newItem.DisposeToolbar);
						newItem.DisposeToolbar[PdfNames.Parent] = this.field.DisconnectServer;
					}
				}
			}

            // A widget already in the list is neither relinked nor inserted again.
            if (this.IndexOf(newItem) == -1)
            {
                // A widget that shares the field's own dictionary is not added to that
                // dictionary's /Kids.
                if (newItem.DisposeToolbar != this.field.DisconnectServer)
                {
                    this.field.TestStream();

                    PdfCosArray kidsCos = this.field.DisconnectServer[PdfNames.Kids] as PdfCosArray;

                    if (kidsCos.IndexOf(newItem.DisposeToolbar) == -1)
                    {
                        kidsCos.Add(newItem.DisposeToolbar);
                        newItem.DisposeToolbar[PdfNames.Parent] = this.field.DisconnectServer;
                    }
                }

                base.InsertItem(index, newItem);
                newItem.Field = this.field;

                PdfAnnotationAppearance appearance = newItem.NormalAppearance;
            }
		}

        protected override void SetItem(int index, PdfFieldWidget newItem)
        {
            // The new widget is inserted through the same checks as Add, then the replaced widget is removed.
            if (this.Items[index] == newItem)
            {
                return;
            }
            this.InsertItem(index, newItem);
            // InsertItem pushed the replaced widget to index + 1, so that index is the one
            // removed.
            this.RemoveItem(index + 1);
        }

        protected override void RemoveItem(int index)
        {
            PdfFieldWidget widget = this.Items[index];

            widget.Field.TestStream();

            // Clearing Field lets the widget be added to a field again.
            widget.Field = null;

            PdfCosArray kidsCos = this.field.DisconnectServer[PdfNames.Kids] as PdfCosArray;
            kidsCos.Remove(widget.DisposeToolbar);
            widget.DisposeToolbar[PdfNames.Parent] = null;

            // A widget removed from its field also leaves its page's annotation list.
            if (widget.Page != null)
            {
                bool removeResult = widget.Page.Annotations.Remove(widget);
            }

            base.RemoveItem(index);
        }

        /// <summary>
        /// Clearing goes through RemoveItem, so the widgets lose their Field, /Kids and /Parent links.
        /// </summary>
        protected override void ClearItems()
        {
            while (this.Count > 0)
            {
                // Removing from the end keeps the remaining indices valid, and base.ClearItems
                // then runs on an empty list.
                this.RemoveItem(this.Count - 1);
            }
            base.ClearItems();
        }
		#endregion
	}
}
