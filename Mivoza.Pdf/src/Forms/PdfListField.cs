/*
 * Base for list-type choice fields, keeping the item collection, the selection and the field
 * dictionary in step. The selection lives in selectedIndex and selectedIndexes. SelectedIndex
 * writes /I, SelectedIndexes writes /I and /V, and both redraw every widget through DeployNode.
 * PopulateField builds items and selection from a loaded dictionary's /Opt, /V and /I. The string
 * path, CloseActivator, also lets editable fields hold a value that matches no item. Import
 * methods map exported values to item indexes.
 */
using System;
using System.Collections.Generic;

using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.NetStandard;

using System.ComponentModel;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Provides a base class for all list interactive form (AcroForm) fields.
	/// </summary>
	public abstract class PdfListField : PdfField
	{
		/// <summary>
		/// True while the field holds a value matching no item; CloseActivator then returns that
		/// stored value.
		/// </summary>
		protected bool isUnlistedValue;

		/// <summary>
		/// Copied from the Edit bit (0x40000) in PopulateField; only then may CloseActivator keep
		/// an unlisted value.
		/// </summary>
		protected bool edit;

		internal PdfListItemCollection activeOptions;

		/// <summary>
		/// -1 means no selection; after SelectedIndexes it is the lowest selected index.
		/// </summary>
		protected int selectedIndex;
		protected int[] selectedIndexes;

		internal PdfListField(string name)
			: base(name)
		{
			edit = false;
			this.isUnlistedValue = false;

			activeOptions = new PdfListItemCollection(this);
			selectedIndex = -1;
			selectedIndexes = null;
		}

		/// <summary>
		/// Gets the collection of field options.
		/// </summary>
		public PdfListItemCollection Items
		{
			get
			{
				return activeOptions;
			}
		}

		/// <summary>
		/// Gets or sets whether the options must be sorted.
		/// </summary>
		public bool Sort
		{
			get
			{
				return (this.ShowServer & 0x80000) == 0x80000;
			}
			set
			{
				int flags = this.ShowServer;

				if (value)
				{
					flags |= 0x80000;
				}
				else
				{
					flags &= ~0x80000;
				}

				this.ShowServer = flags;
			}
		}

		/// <summary>
		/// Gets or sets whether the field value change must be invoked(committed) each time a new value is selected or not.
		/// </summary>
		public bool CommitOnSelectionChange
		{
			get
			{
				return (this.ShowServer & 0x4000000) == 0x4000000;
			}
			set
			{
				int flags = this.ShowServer;

				if (value)
				{
					flags |= 0x4000000;
				}
				else
				{
					flags &= ~0x4000000;
				}

				this.ShowServer = flags;
			}
		}

		/// <summary>
		/// On a real change, sets selectedIndexes to one element or null, passes the item's Value
		/// or null to base.SetFieldValue, and redraws the widgets, but leaves /I untouched. Setting
		/// the same index again does nothing.
		/// </summary>
		int SelectedIndexCore
		{
			get
			{
				return selectedIndex;
			}
			set
			{
				if (selectedIndex != value)
				{
					selectedIndex = value;
					selectedIndexes = value == -1 ? null : new int[] { value };
					base.SetFieldValue(selectedIndex != -1 ? this.SelectedItem.Value : null);

					for (int i = 0; i < this.Widgets.Count; i++)
					{
						this.Widgets[i].DeployNode();
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the index of the currently selected item in the list.
		/// </summary>
		public int SelectedIndex
		{
			get
			{
				return selectedIndex;
			}
			set
			{
				// Valid range is -1 to Items.Count - 1, so with 3 items, 3 throws and -1 clears.
				if (value < -1 || value >= activeOptions.Count)
				{
					throw new ArgumentOutOfRangeException("SelectedIndex", "SelectedIndex can not be lower than -1 or greater than or equal to Items.Count");
				}

				this.isUnlistedValue = false;

				this.SelectedIndexCore = value;

				PdfCosArray indecies = null;

				// /I is rewritten on every set, even an unchanged one, as one index or null.
				if (selectedIndex >= 0)
				{
					indecies = new PdfCosArray(new double[] { selectedIndex });
				}

				this.DisconnectServer[PdfNames.I] = indecies;
			}
		}

		/// <summary>
		/// Gets or sets an array of selected items indexes in the list.
		/// </summary>
		public int[] SelectedIndexes
		{
			get
			{
				return selectedIndexes;
			}
			set
			{
				this.isUnlistedValue = false;

				PdfCosArray indexArray = null;
				PdfCosArray valueArray = null;

				List<int> indecies = new List<int>();

				if (value != null)
				{
					// Array.Sort reorders the caller's array in place, so /I is ascending and
					// selectedIndex is the smallest index.
					Array.Sort(value);

					indexArray = new PdfCosArray();
					valueArray = new PdfCosArray();

					// Out-of-range entries are dropped silently and duplicates are kept. For
					// example, with 4 items, {5, -1, 2} gives /I [2], /V holding item 2's Value,
					// and selectedIndex 2.
					for (int i = 0; i < value.Length; i++)
					{
						if (value[i] >= 0)
						{
							if (value[i] < activeOptions.Count)
							{
								indexArray.Add(new PdfCosNumber(value[i]));
								valueArray.Add(new PdfCosString(activeOptions[value[i]].Value));
								indecies.Add(value[i]);
							}
						}
					}

					if (indexArray.Length == 0)
					{
						indexArray = null;
					}

					if (valueArray.Length == 0)
					{
						valueArray = null;
					}

					// If no valid index remains, the selection is cleared as for null.
					if (indecies.Count > 0)
					{
						selectedIndex = indecies[0];
						selectedIndexes = indecies.ToArray();
					}
					else
					{
						selectedIndex = -1;
						selectedIndexes = null;
					}
				}
				else
				{
					selectedIndex = -1;
					selectedIndexes = null;
				}

				// /I and /V are written even when value is null, which clears both. The cached
				// indexes are cleared as well in that case.
				this.DisconnectServer[PdfNames.I] = indexArray;
				this.DisconnectServer[PdfNames.V] = valueArray;

				for (int i = 0; i < this.Widgets.Count; i++)
				{
					this.Widgets[i].DeployNode();
				}
			}
		}

		/// <summary>
		/// Gets or sets currently selected item in the list.
		/// </summary>
		public PdfListItem SelectedItem
		{
			get
			{
				if (selectedIndex == -1)
				{
					return null;
				}

				return activeOptions[selectedIndex];
			}
			set
			{
				// A null item gives -1 and clears the selection; an item not in Items throws.
				int i = activeOptions.IndexOf(value);

				if (i == -1)
				{
					if (value != null)
					{
						throw new ArgumentOutOfRangeException("SelectedItem", "The item does not exist in the field.");
					}
				}

				this.isUnlistedValue = false;

				this.SelectedIndex = i;
			}
		}

		internal string CloseActivator
		{
			get
			{
				// An unlisted value is returned as a string, or "" when null.
				if (this.isUnlistedValue)
				{
					if (value == null)
					{
						return "";
					}
					return value.ToString();
				}

				if (selectedIndex == -1)
				{
					return null;
				}

				return activeOptions[selectedIndex].Value;
			}
			set
			{
				// Writes to a read-only field are ignored silently, which is why the import
				// methods lift ReadOnly first.
				if (!this.ReadOnly)
				{
					if (value == null)
					{
						this.isUnlistedValue = false;

						this.SelectedIndexCore = -1;

						return;
					}

					bool found = false;

					// The first item whose Value is equal by ordinal comparison is selected
					// through SelectedIndex, which also writes /I.
					for (int i = 0; i < activeOptions.Count; i++)
					{
						if (activeOptions[i].Value == value)
						{
							this.SelectedIndex = i;
							found = true;
							break;
						}
					}

					if (!found)
					{
						// The clear comes first, so the base.SetFieldValue(value) call on an
						// editable field replaces the null the clear may have stored.
						this.SelectedIndexCore = -1;
						if (edit)
						{
							this.isUnlistedValue = true;
							base.SetFieldValue(value);
						}
					}
				}
			}
		}

		protected internal void PopulateField()
		{
			bool singleValue = true;
			string selectedValue = null;

			List<string> selectedValues = new List<string>();
			List<int> selectedIndecies = new List<int>();

			List<int> indexes = new List<int>();

			// /V may be one string or an array; an array /V or any /I array switches to
			// multi-value matching.
			PdfCosString field = this.DisconnectServer[PdfNames.V] as PdfCosString;

			if (field != null)
			{
				selectedValue = field.Value;
				selectedValues.Add(selectedValue);
			}

			PdfCosArray field1 = this.DisconnectServer[PdfNames.V] as PdfCosArray;

			if (field1 != null)
			{
				singleValue = false;
				for (int i = 0; i < field1.Length; i++)
				{
					field = field1[i] as PdfCosString;

					if (field != null)
					{
						selectedValues.Add(field.Value);
					}
				}
			}

			PdfCosArray selected = this.DisconnectServer[PdfNames.I] as PdfCosArray;

			if (selected != null)
			{
				singleValue = false;

				selectedIndecies.AddRange(selected.SaveEditor());
			}

			// /I is used only when its count equals the number of /V strings; for example, /V [a
			// b] with /I [0] drops /I and matches by value instead.
			if (selectedIndecies.Count != selectedValues.Count)
			{
				selectedIndecies.Clear();
			}

			this.edit = (ShowServer & 0x40000) == 0x40000;

			// While loading, the collection does not write each Add back into /Opt.
			activeOptions.BuildBuilder = true;

			PdfCosArray options = this.DisconnectServer[PdfNames.Opt] as PdfCosArray;

			if (options != null)
			{
				for (int i = 0; i < options.Length; i++)
				{
					PdfListItem item = null;

					// Entries are [export, display] pairs or single strings. In a pair, a missing
					// part copies the other, and an entry with neither part is skipped. A single
					// string becomes an item whose name equals its value, and is rewritten in /Opt
					// as a pair.
					PdfCosArray option = options.SortPath(i) as PdfCosArray;

					if (option != null)
					{
						string p0 = null;
						string p1 = null;

						PdfCosString value = option.SortPath(0) as PdfCosString;

						if (value != null)
						{
							p0 = value.Value;
						}

						PdfCosString str = option.SortPath(1) as PdfCosString;

						if (str != null)
						{
							p1 = str.Value;
						}

						if (p0 == null)
						{
							p0 = p1;
						}

						if (p1 == null)
						{
							p1 = p0;
						}

						if (p0 != null && p1 != null)
						{
							item = new PdfListItem(p1, p0);
						}
					}
					else
					{
						PdfCosString a = options.SortPath(i) as PdfCosString;

						if (a != null)
						{
							item = new PdfListItem(a.Value, a.Value);
							option = new PdfCosArray();
							option.Add(new PdfCosString(a.Value));
							option.Add(new PdfCosString(a.Value));
							options[i] = option;
						}
					}

					if (item != null)
					{
						activeOptions.Add(item);
					}
				}
			}

			// In single mode the loop does not stop at a match, so the last item sharing the value
			// wins and selectedIndexes is left unset. In multi mode, membership in /I selects an
			// item, and a value match counts only when /I is absent or dropped.
			for (int i = 0; i < activeOptions.Count; i++)
			{
				if (singleValue)
				{
					if (activeOptions[i].Value == selectedValue)
					{
						selectedIndex = i;
						continue;
					}
				}
				else
				{
					if (selectedIndecies.Contains(i))
					{
						indexes.Add(i);
					}
					else
					{
						if (selectedValues.Contains(activeOptions[i].Value))
						{
							if (selectedIndecies.Count == 0)
							{
								indexes.Add(i);
							}
						}
					}
				}
			}

			if (indexes.Count > 0)
			{
				selectedIndex = indexes[0];
				selectedIndexes = indexes.ToArray();
			}
			activeOptions.BuildBuilder = false;
		}

		/// <summary>
		/// Sets the field value.
		/// </summary>
		/// <param name="value">The value to set, can be null.</param>
		protected override void SetFieldValue(object value)
		{
			// Null clears, an int goes to SelectedIndex (which throws when out of range), and an
			// int[] goes to SelectedIndexes. Anything else is matched as a string through
			// CloseActivator, the only one of these paths that honours ReadOnly.
			if (value == null)
			{
				SelectedIndexCore = -1;
				selectedIndexes = null;
				return;
			}

			if (value is int)
			{
				SelectedIndex = (int)value;
				return;
			}

			if (value is int[])
			{
				SelectedIndexes = (int[])value;
				return;
			}

			CloseActivator = value.ToString();
		}

		internal override void JoinSymbol(XfdfFieldData data)
		{
			// A single value goes through CloseActivator; a value list keeps only values matching
			// an item, and the selection is unchanged when none match.
			bool prevRadOnly = this.ReadOnly;

			this.ReadOnly = false;

			if (data.Values == null)
			{
				CloseActivator = data.Value;
			}
			else
			{
				List<int> indexes = new List<int>();

				int i = -1;
				for (int y = 0; y < data.Values.Length; y++)
				{
					i = activeOptions.SearchPlugin(data.Values[y]);
					if (i != -1)
					{
						indexes.Add(i);
					}
				}

				if (indexes.Count > 0)
				{
					this.SelectedIndexes = indexes.ToArray();
				}
			}

			this.ReadOnly = prevRadOnly;
		}

		/// <summary>
		/// Selects every item whose Value appears in values; if none match, the selection stays.
		/// </summary>
		internal override void SortConnection(string[] values)
		{
			bool prevRadOnly = this.ReadOnly;
			this.ReadOnly = false;

			List<int> indexes = new List<int>();

			int i = -1;
			for (int y = 0; y < values.Length; y++)
			{
				i = activeOptions.SearchPlugin(values[y]);
				if (i != -1)
				{
					indexes.Add(i);
				}
			}

			if (indexes.Count > 0)
			{
				this.SelectedIndexes = indexes.ToArray();
			}

			this.ReadOnly = prevRadOnly;
		}
	}
}
