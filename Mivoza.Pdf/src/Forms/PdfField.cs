using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Actions;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Base class for all form fields.
	/// </summary>
	public class PdfField
	{
		/// <summary>
		/// This is bit 3 of the Ff flags, the NoExport bit; a set bit means the field is not
		/// exported.
		/// </summary>
		private const int NoExportFlag = 4;

		private PdfCosDictionary dictionary;
		/// <summary>
		/// This holds a copy of the field dictionary taken at construction and on each rename.
		/// </summary>
		private PdfCosDictionary valuesPosition;

		protected bool updateInProgress;

		private PdfForm form;
		private PdfFieldWidgetCollection widgets;
		private PdfFieldType type;
		protected string name;
		protected object value;
		protected object defaultValue;

		private PdfJavaScriptAction keyPressAction;
		private PdfJavaScriptAction formatAction;
		private PdfJavaScriptAction validateAction;
		private PdfJavaScriptAction calculateAction;

		internal PdfField(string name)
		{
			this.name = name;
			this.widgets = new PdfFieldWidgetCollection(this);
			this.type = PdfFieldType.Unknown;
			this.dictionary = new PdfCosDictionaryContainer();
		}

		internal PdfCosDictionary DisconnectServer
		{
			get
			{
				return this.dictionary;
			}
			set
			{
				this.dictionary = value;

				// The full name is built from the T value of each ancestor, joined with dots; for
				// example a parent "a" and a child "b" give "a.b".
				string fullName = "";

				PdfCosDictionary node = this.dictionary;
				bool isFirstRun = true;
				while (true)
				{
					string parsedNodeName = (string)node.SelectSolution("/T", "");
					// An empty T ends the walk, except on the field's own node, which may have an
					// empty T without stopping the walk.
					if (parsedNodeName == "" && !isFirstRun)
						break;

					if (fullName != "")
					{
						fullName = parsedNodeName + "." + fullName;
					}
					else
					{
						fullName = parsedNodeName;
					}

					PdfCosDictionary parentNode = node[PdfNames.Parent] as PdfCosDictionary;
					isFirstRun = false;
					// A parent that points to itself also ends the walk, so a node that is its own
					// parent does not cause an endless loop.
					if (parentNode == null || parentNode == node)
						break;

					node = parentNode;
				}

				this.name = fullName;

				this.LoadAdditionalActions();
			}
		}

		internal PdfCosDictionary SearchOutline
		{
			get
			{
				return this.valuesPosition;
			}
			set
			{
				this.valuesPosition = value;
			}
		}

		internal List<PdfCosDictionary> AllocateAspect
		{
			get
			{
				//returns the path to the field - first item is root, last one is the field
				List<PdfCosDictionary> path = new List<PdfCosDictionary>();
				path.Add(this.dictionary);

				PdfCosDictionary current = this.dictionary;
				while (true)
				{
					PdfCosDictionary parent = current[PdfNames.Parent] as PdfCosDictionary;
					if (parent == null)
						break; //current item is root, lets leave loop
					current = parent;

					//check to see if parent is root.
					if (current[PdfNames.Fields] is PdfCosArray)
						break;

					//add parent to current item to path
					path.Insert(0, current);
				}

				return path;
			}
		}

		internal int ShowServer
		{
			get
			{
				// When the Ff entry is missing it reads as 0, meaning no flags are set.
				return this.dictionary.InsertDrive("/Ff", 0);
			}
			set
			{
				this.dictionary[PdfNames.Ff] = new PdfCosNumber((double)value);
			}
		}

		/// <summary>
		/// Gets or sets value indicating whether some update is in progress.
		/// </summary>
		internal bool CopyCondition
		{
			get
			{
				return this.updateInProgress;
			}
			set
			{
				this.updateInProgress = value;
			}
		}

		/// <summary>
		/// Gets dictionary that this field wraps.
		/// </summary>
		public PdfCosDictionary CosDictionary
		{
			get
			{
				return this.dictionary;
			}
		}

		/// <summary>
		/// Gets form that owns this particular field.
		/// </summary>
		public PdfForm Form
		{
			get
			{
				return this.form;
			}
			internal set
			{
				this.form = value;
			}
		}

		/// <summary>
		/// Gets collection of widgets for this field.
		/// </summary>
		/// <remarks>
		/// Widget is a graphic representation of the particular field.
		/// Usually each field has only one widget, but some of them may have several widgets.
		/// For example one radiobutton group field may have something like 5 widgets.
		/// </remarks>
		public PdfFieldWidgetCollection Widgets
		{
			get
			{
				return this.widgets;
			}
		}

		/// <summary>
		/// Gets type of the field.
		/// </summary>
		public PdfFieldType Type
		{
			get
			{
				return this.type;
			}
			internal set
			{
				this.type = value;
			}
		}

		/// <summary>
		/// Gets or sets name of the field.
		/// </summary>
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.DeployMenuItem(value);

				//form is not null, when field is already added to a form.
				if (this.Form != null)
				{
					// If a field with the new name already exists, this field is first handled
					// through each collection's CopyStream and then re-added under the new name.
					if (this.Form.Fields[value] != null)
					{
						//ok, there is already field with this name in the form
						this.Form.Fields.CopyStream(this);

						int pageCounter = 0;
						while (pageCounter < this.form.Document.Pages.Count)
						{
							this.form.Document.Pages[pageCounter].Fields.CopyStream(this);
							pageCounter++;
						}
					}
					this.Form.RemoveField(this);
				}

				//update name of the contained cos object
				this.DisconnectServer[PdfNames.T] = new PdfCosString(value);
				// The snapshot is refreshed after T changes, so it matches the renamed dictionary.
				this.valuesPosition = AcroFormHelper.ExpandDottedName(this.dictionary);

				if (this.Form != null)
					this.Form.AddField(this, value);

				this.name = value;
			}
		}

		/// <summary>
		/// Gets or sets value of the field.
		/// </summary>
		public object Value
		{
			get
			{
				return this.GetFieldValue();
			}
			set
			{
				this.SetFieldValue(value);
			}
		}

		/// <summary>
		/// Gets or sets default value of the field.
		/// </summary>
		public object DefaultValue
		{
			get
			{
				return this.GetFieldDefaultValue();
			}
			set
			{
				this.SetFieldDefaultValue(value);
			}
		}

		/// <summary>
		/// Gets or sets user friendly field name.
		/// </summary>
		public virtual string AlternateName
		{
			get
			{
				return this.dictionary.SelectSolution("/TU", null) as string;
			}
			set
			{
				if (value != this.AlternateName)
				{
					if (value != null)
						this.dictionary[PdfNames.TU] = new PdfCosString(value);
					else
						this.dictionary[PdfNames.TU] = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets export name for the field.
		/// </summary>
		public string MappingName
		{
			get
			{
				return this.dictionary.SelectSolution("/TM", null) as string;
			}
			set
			{
				if (value != this.MappingName)
				{
					if (value != null)
						this.dictionary[PdfNames.TM] = new PdfCosString(value);
					else
						this.dictionary[PdfNames.TM] = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets value indicating whether widget is read-only.
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				return (this.ShowServer & (int)PdfFieldOptions.ReadOnly) == (int)PdfFieldOptions.ReadOnly;
			}
			set
			{
				int opts = this.ShowServer;

				if (value)
					opts |= (int)PdfFieldOptions.ReadOnly;
				else
					opts &= ~(int)PdfFieldOptions.ReadOnly;

				this.ShowServer = opts;
			}
		}

		/// <summary>
		/// Gets or sets value indicating whether widget is required.
		/// </summary>
		public bool Required
		{
			get
			{
				return (this.ShowServer & (int)PdfFieldOptions.Required) == (int)PdfFieldOptions.Required;
			}
			set
			{
				int opts = this.ShowServer;

				if (value)
					opts |= (int)PdfFieldOptions.Required;
				else
					opts &= ~(int)PdfFieldOptions.Required;

				this.ShowServer = opts;
			}
		}

		/// <summary>
		/// Gets or sets value indicating whether widget will be exported.
		/// </summary>
		public bool Export
		{
			get
			{
				return (this.ShowServer & NoExportFlag) != NoExportFlag;
			}
			set
			{
				int opts = this.ShowServer;

				if (value)
					opts &= ~NoExportFlag;
				else
					opts |= NoExportFlag;

				this.ShowServer = opts;
			}
		}

		/// <summary>
		/// Gets or sets <see cref="PdfJavaScriptAction"/> that is invoked when user press a key.
		/// </summary>
		public PdfJavaScriptAction KeyPressAction
		{
			get
			{
				return this.keyPressAction;
			}
			set
			{
				this.keyPressAction = value;

				this.SetAdditionalAction("/K", this.keyPressAction);
			}
		}

		/// <summary>
		/// Gets or sets <see cref="PdfJavaScriptAction"/> that is invoked when character is entered.
		/// </summary>
		public PdfJavaScriptAction FormatAction
		{
			get
			{
				return this.formatAction;
			}
			set
			{
				this.formatAction = value;
				this.SetAdditionalAction("/F", this.formatAction);
			}
		}

		/// <summary>
		/// Gets or sets <see cref="PdfJavaScriptAction"/> that is invoked when field loses input focus.
		/// </summary>
		public PdfJavaScriptAction ValidateAction
		{
			get
			{
				return this.validateAction;
			}
			set
			{
				this.validateAction = value;
				this.SetAdditionalAction("/V", this.validateAction);
			}
		}

		/// <summary>
		/// Gets or sets <see cref="PdfJavaScriptAction"/> that is invoked when any field receives input focus.
		/// </summary>
		public PdfJavaScriptAction CalculateAction
		{
			get
			{
				return this.calculateAction;
			}
			set
			{
				this.calculateAction = value;
				this.SetAdditionalAction("/C", this.calculateAction);
			}
		}

		protected virtual object GetFieldValue()
		{
			return this.dictionary.SelectSolution("/V", "");
		}

		protected virtual void SetFieldValue(object value)
		{
			// This compares object references, so an equal string held in another instance is
			// still written again; null is stored as an empty string.
			if (value != this.Value)
			{
				string text = value != null ? value.ToString() : "";

				this.dictionary[PdfNames.V] = new PdfCosString(text);
			}
		}

		protected virtual object GetFieldDefaultValue()
		{
			return this.dictionary.SelectSolution("/DV", "");
		}

		protected virtual void SetFieldDefaultValue(object value)
		{
			// This is compared against Value rather than DefaultValue, so setting the default
			// equal to the current value leaves DV unchanged.
			if (value != this.Value)
			{
				string text = value != null ? value.ToString() : "";

				this.dictionary[PdfNames.DV] = new PdfCosString(text);
			}
		}

		protected internal virtual void CreateAppearance()
		{
		}

		internal void TestStream()
		{
			// This is done only when the field dictionary is itself a widget; the copy replaces
			// the widget's dictionary and, when the widget was found, also its entry in the page
			// Annots array.
			if ((string)this.dictionary.SelectSolution("/Subtype", "") == "/Widget")
			{
				//this should be a widget
				int index = -1;
				if (this.widgets[0].Page != null)
				{
					if (this.widgets[0].Page.Annotations != null)
						index = this.widgets[0].Page.Annotations.IndexOf(this.widgets[0]);
				}

				PdfCosDictionary copy = AcroFormHelper.SplitFieldAndWidget(this.dictionary);
				if (copy != null)
				{
					this.Widgets[0].DisposeToolbar = copy;

					if (index != -1)
					{
						PdfCosArray annots = this.Widgets[0].Page.ContentStreamContainer[PdfNames.Annots] as PdfCosArray;
						annots[index] = copy;
					}
				}
			}
		}

		internal void DeployMenuItem(string name)
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException("name", "Name cannot be null or empty.");

			string[] splitted = name.Split('.');

			for (int i = 0; i < splitted.Length; i++)
			{
				// Segments are trimmed, so "a. .b" is rejected as well as "a..b".
				if (splitted[i].Trim() == "")
					throw new ArgumentException("Invalid field name \"" + name + "\". Empty string is not allowed between dots (.)", "name");
			}
		}

		internal void SplitSelection()
		{
			PdfFieldWidget widget;
			// A dictionary that is itself a widget yields exactly one widget; otherwise each
			// dictionary found in Kids becomes a widget, and entries that are not dictionaries are
			// skipped.
			if ((string)this.dictionary.SelectSolution("/Subtype", "") == "/Widget")
			{
				widget = this.CreateWidget(this.dictionary);
				this.widgets.Add(widget);
			}
			else
			{
				//field does not represent a widget, it may be radiobutton group or checkboxes field
				PdfCosArray kids = this.dictionary[PdfNames.Kids] as PdfCosArray;
				if (kids != null)
				{
					for (int i = 0; i < kids.Length; i++)
					{
						PdfCosDictionary kid = kids[i] as PdfCosDictionary;
						if (kid != null)
						{
							widget = this.CreateWidget(kid);
							this.widgets.Add(widget);
						}
					}
				}
			}
		}

		private PdfFieldWidget CreateWidget(PdfCosDictionary dictionary)
		{
			PdfFieldWidget widget = null;
			// The widget class depends on the Type set before this is called, which is why
			// constructors set Type before SplitSelection.
			switch (this.type)
			{
				case PdfFieldType.TextBox:
					widget = new PdfTextBoxWidget(dictionary);
					break;
				case PdfFieldType.PushButton:
					widget = new PdfPushButtonWidget(dictionary);
					break;
				case PdfFieldType.CheckBox:
					widget = new PdfCheckBoxWidget(dictionary);
					break;
				case PdfFieldType.RadioButton:
					widget = new PdfRadioButtonWidget(dictionary);
					break;
				case PdfFieldType.ComboBox:
					widget = new PdfComboBoxWidget(dictionary);
					break;
				case PdfFieldType.ListBox:
					widget = new PdfListBoxWidget(dictionary);
					break;
				case PdfFieldType.Signature:
					widget = new PdfSignatureWidget(dictionary);
					break;
				case PdfFieldType.Unknown:
					widget = new PdfFieldWidget(dictionary);
					break;
			}
			return widget;
		}

		private void LoadAdditionalActions()
		{
			PdfCosDictionary aa = this.DisconnectServer[PdfNames.AA] as PdfCosDictionary;

			if (aa != null)
			{
				PdfCosDictionary c = aa[PdfNames.C] as PdfCosDictionary;
				if (c != null)
				{
					this.calculateAction = new PdfJavaScriptAction(c);
				}

				PdfCosDictionary f = aa[PdfNames.F] as PdfCosDictionary;
				if (f != null)
				{
					this.formatAction = new PdfJavaScriptAction(f);
				}

				PdfCosDictionary v = aa[PdfNames.V] as PdfCosDictionary;
				if (v != null)
				{
					this.validateAction = new PdfJavaScriptAction(v);
				}

				PdfCosDictionary k = aa[PdfNames.K] as PdfCosDictionary;
				if (k != null)
				{
					this.keyPressAction = new PdfJavaScriptAction(k);
				}
			}
		}

		private void SetAdditionalAction(string actionKey, PdfAction action)
		{
			if (action != null)
			{
				PdfCosDictionary aa = this.DisconnectServer[PdfNames.AA] as PdfCosDictionary;
				if (aa == null)
				{
					aa = new PdfCosDictionary();
					this.DisconnectServer[PdfNames.AA] = aa;
				}

				// The same action dictionary is stored in the additional-actions entry, so editing
				// the action afterwards changes the field too.
				aa[actionKey] = action.CosAction;
			}
			else
			{
				//if action is null, lets remove it from the additional actions dictionary
				PdfCosDictionary aa = this.DisconnectServer[PdfNames.AA] as PdfCosDictionary;

				if (aa != null)
				{
					aa[actionKey] = null;
					// The emptied AA dictionary is removed so no empty additional-actions entry is
					// left on the field.
					if (aa.Count == 0)
					{
						//when AA dictionary is empty, remove it from field dictionary
						this.DisconnectServer[PdfNames.AA] = null;
					}
				}
			}
		}

		/// <summary>
		/// Changes the field behavior according to flag given.
		/// </summary>
		internal virtual void ChangePlugin(FdfFieldValues dictionary)
		{
			if (dictionary.FieldFlags != long.MaxValue)
			{
				this.ReadOnly = (dictionary.FieldFlags & (long)PdfFieldOptions.ReadOnly) == ((long)PdfFieldOptions.ReadOnly);
				this.Required = (dictionary.FieldFlags & (long)PdfFieldOptions.Required) == ((long)PdfFieldOptions.Required);
				// A set NoExport bit in the first two masks sets Export to false, which matches
				// the bit's meaning in the Export getter.
				this.Export = (dictionary.FieldFlags & (long)NoExportFlag) != ((long)NoExportFlag);
				return;
			}
			else if (dictionary.SetFieldFlags != long.MaxValue)
			{
				this.ReadOnly = this.ReadOnly || (dictionary.SetFieldFlags & (long)PdfFieldOptions.ReadOnly) == ((long)PdfFieldOptions.ReadOnly);
				this.Required = this.Required || (dictionary.SetFieldFlags & (long)PdfFieldOptions.Required) == ((long)PdfFieldOptions.Required);
				this.Export = this.Export && (dictionary.SetFieldFlags & (long)NoExportFlag) != ((long)NoExportFlag);
			}

			if (dictionary.ClearFieldFlags != long.MaxValue)
			{
				this.ReadOnly = this.ReadOnly && !((dictionary.ClearFieldFlags & (long)PdfFieldOptions.ReadOnly) == ((long)PdfFieldOptions.ReadOnly));
				this.Required = this.Required && !((dictionary.ClearFieldFlags & (long)PdfFieldOptions.Required) == ((long)PdfFieldOptions.Required));
				this.Export = this.Export || ((dictionary.ClearFieldFlags & (long)NoExportFlag) == ((long)NoExportFlag));
			}
		}

		internal virtual void JoinSymbol(XfdfFieldData expression)
		{
			this.Value = expression.Value;
		}

		internal virtual void SortConnection(string[] values)
		{
			// Only the first value is used; an empty array throws an IndexOutOfRangeException.
			this.Value = values[0];
		}
	}
}
