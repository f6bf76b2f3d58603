using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Represents collection of form fields.
	/// </summary>
	public class PdfFieldCollection : Collection<PdfField>
	{
		internal PdfFieldCollection(PdfForm form)
		{
			this.form = form;
			if (form != null)
			{
				// A missing or non-array Fields entry is replaced with an empty array, so the form
				// dictionary always has one.
				PdfCosArray cosArray = form.CosDictionary[PdfNames.Fields] as PdfCosArray;
				if (cosArray == null)
				{
					cosArray = new PdfCosArray();
					form.CosDictionary[PdfNames.Fields] = cosArray;
				}
			}
		}

		internal bool SearchPlugin
		{
			get { return keepWidgetRotation; }
			set { keepWidgetRotation = value; }
		}

		internal PdfPage SearchPartition
		{
			get { return page; }
			set { page = value; }
		}

		internal void UpdateAspect(PdfField field)
		{
			// Only the document-level collection, where page is null, may use this. It adds the
			// field only when no field with that name exists yet.
			if (page != null)
				throw new InvalidOperationException("This method can be called only for document Fields.");

			field.Form = form;
			form.AddField(field, field.Name);
			if (this[field.Name] == null)
				base.InsertItem(Count, field);
		}

		/// <summary>
		/// Inserts a form field to the specified zero-based index. 
		/// If a form field with the specified name already exists, the specified field is not inserted.
		/// </summary>
		/// <param name="index">A zero-based index where the item should be inserted.</param>
		/// <param name="newItem">A newItem field to insert in the collection.</param>
		/// <exception cref="ArgumentException"> Thrown when a field is added to the collection which is not a Page.Fields collection.</exception>
		protected override void InsertItem(int index, PdfField newItem)
		{
			if (page == null)
				throw new ArgumentException("A form field can be added only to the Fields collection of a PdfPage.");

			//all newItem widgets must be added to the page as annotation regardless if newItem was already inserted in some other form
			for (int i = 0; i < newItem.Widgets.Count; i++)
			{
				// A widget with rotation 0 takes the page rotation unless SearchPlugin is set. A
				// widget that already has a nonzero rotation keeps it.
				if (newItem.Widgets[i].Rotation == 0 && !keepWidgetRotation)
					newItem.Widgets[i].Rotation = page.Rotation;

				page.Annotations.Add(newItem.Widgets[i]);
			}

			bool found = false;
			//join fields with same name
			if (this[newItem.Name] != null)
			{
				// Both fields are passed to TestStream before their widgets are moved, so the
				// surviving field with this name gets every widget.
				newItem.TestStream();
				this[newItem.Name].TestStream();

				for (int i = 0; i < newItem.Widgets.Count; i++)
				{
					//the widget should not be connected to other field now.
					newItem.Widgets[i].Field = null;
					this[newItem.Name].Widgets.Add(newItem.Widgets[i]);
				}
				found = true;
			}


			if (page.Document != null && !found)
			{
				PdfField fieldInParent = page.Document.Form.Fields[newItem.Name];
				if (fieldInParent != null)
				{
					newItem.TestStream();
					fieldInParent.TestStream();

					for (int i = 0; i < newItem.Widgets.Count; i++)
					{
						//the widget should not be connected to other field now.
						newItem.Widgets[i].Field = null;
						fieldInParent.Widgets.Add(newItem.Widgets[i]);
					}

					//from the field collection to the document the new item is the original field.
					newItem = fieldInParent;
				}
				else
					page.Document.Form.Fields.UpdateAspect(newItem);
			}

			// Once the widgets are merged into a field already in this page collection, nothing
			// new is inserted. The IndexOf check also stops the same instance being added twice.
			if (!found)
			{
				if (IndexOf(newItem) == -1)
					base.InsertItem(index, newItem);
			}
		}

		protected override void RemoveItem(int index)
		{
			PdfField removedField = base[index];
			if (page != null)
			{
				// The loop runs backwards because removing a widget shifts the items after it.
				// Only widgets on this page are removed.
				for (int i = removedField.Widgets.Count - 1; i >= 0; i--)
				{
					if ((object)removedField.Widgets[i].Page == (object)page)
					{
						bool removed = removedField.Widgets.Remove(removedField.Widgets[i]);
						Debug.Assert(removed);
					}
				}

				// The field is dropped from the document only when none of its widgets remain on
				// any page.
				if (removedField.Widgets.Count == 0)
				{
					if (page.Document != null)
					{
						//removing of field
						bool removed = page.Document.Form.Fields.Remove(removedField);
						Debug.Assert(removed);
					}
				}
			}
			else
			{
				//when null, the RemoveItem is called after the field was removed from all kids fields, so it will only remove the field from the document
				for (int i = removedField.Widgets.Count - 1; i >= 0; i--)
				{
					if (removedField.Widgets[i].Page != null)
					{
						bool removed = removedField.Widgets[i].Page.Annotations.Remove(removedField.Widgets[i]);
						Debug.Assert(removed);
					}
				}
				form.RemoveField(removedField);
			}

			base.RemoveItem(index);
		}

		/// <summary>
		/// A page collection removes fields one by one so each one's widgets and document entry are
		/// cleaned up. The document collection clears every page's Fields first.
		/// </summary>
		protected override void ClearItems()
		{
			int count = Count;
			if (page != null)
			{
				for (int i = count - 1; i >= 0; i--)
					RemoveAt(i);
			}
			else
			{
				//the ClearItems is executed before the field is removed from the fields list, so we clean up all fields, again, will only clean from document.
				for (int i = 0; i < form.Document.Pages.Count; i++)
				{
					if (form.Document.Pages[i].Fields != null)
						form.Document.Pages[i].Fields.Clear();
				}
			}
			base.ClearItems();
		}

		internal void CopyStream(PdfField field)
		{
			int index = IndexOf(field);
			if (index != -1)
				base.RemoveItem(index);                  
		}

		internal void CopyAction(PdfField field)
		{
			if (IndexOf(field) == -1)
			{
				base.InsertItem(Count, field);
				if (form != null) field.Form = form;
			}
		}

		internal void SplitControl(int index, PdfField field)
		{
			if (IndexOf(field) == -1)
				base.InsertItem(index, field);
		}

		internal PdfFieldWidget QuoteResource(PdfCosDictionary dictionary)
		{
			for (int i = 0; i < Count; i++)
			{
				PdfFieldWidgetCollection widgets = base[i].Widgets;
				for (int j = 0; j < widgets.Count; j++)
				{
					if ((object)widgets[j].DisposeToolbar == (object)dictionary)
						return widgets[j];
				}
			}
			return null;
		}

		/// <summary>
		/// This is a linear search that returns the first exact, case-sensitive match. A name that
		/// is not found gives null.
		/// </summary>
		public PdfField this[string name]
		{
			get
			{
				for (int i = 0; i < Count; i++)
				{
					if (base[i].Name == name)
						return base[i];
				}
				return null;
			}
		}

		public void Remove(string name)
		{
			PdfField field = this[name];
			if (field != null)
			{
				bool removed = base.Remove(field);
				Debug.Assert(removed);
			}
		}

		#region Private fields

		private PdfForm form;
		private bool keepWidgetRotation;
		private PdfPage page;

		#endregion Private fields
	}
}
