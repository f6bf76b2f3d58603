using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Java.Interop;
using Android.Views.InputMethods;
using DrabeRia.Common.Contracts.Shared.Types;
using MiroLor.UI.Controls;
using MiroLor.UI.Controls.FieldView;
using Client.Core.ViewModels;
using Client.Core.ServiceAccessLayer;
using Color = Android.Graphics.Color;
using ICharSequence = Java.Lang.ICharSequence;
using FloatLabelEditText = MiroLor.UI.Tools.FloatLabelEditText;
using TableField = MiroLor.UI.Controls.FieldView.TableField;

namespace MiroLor.UI.Adapters
{
	/// <summary>
	/// items can contain headers.  Headers in this case denote a Section Header Row or a Table Header Row.
	/// </summary>
	public class FieldViewPageAdapter : BaseAdapter, IFilterable
	{
		public Context Context { get; private set; }

		private ListView theList;

		/// <summary>
		/// Header view types are numbered after the last field type value, so they cannot collide
		/// with a field's own (int)FieldType view type.
		/// </summary>
		private readonly int SectionHeaderType;
		private readonly int TableHeaderType;
		private readonly int RowHeaderType;
		private readonly int MarginHeaderType;

		//_items is mutable 
		//list gets modified when hide/show happens to exclude things which are hidden
		private List<DataLayoutPositionOrSection> _items;

		//orginalItems is immutable, but thats so we can perform filtering later
		private readonly List<DataLayoutPositionOrSection> _originalItems;

		//this is for the filtering bit so we can re-call for updates when things are hidden
		private HiddenFilter _filter;

		//a place to cache the current scroll state
		private ScrollState _scrollState;

		public FieldViewPageAdapter(ListView lv, Context context, int textViewResourceId, List<DataLayoutPositionOrSection> items) : base()
		{
			Context = context;

			theList = lv;
			theList.ScrollStateChanged += theList_ScrollStateChanged;

			// With N field type names, headers take N, N+1, N+2 and N+3; ViewTypeCount must stay N
			// + 4 to match.
			SectionHeaderType = Enum.GetNames(typeof(FieldType)).Length;
			TableHeaderType = SectionHeaderType + 1;
			RowHeaderType = SectionHeaderType + 2;
			MarginHeaderType = SectionHeaderType + 3;

			_originalItems = items;
			_filter = new HiddenFilter
			{
				Adapter = this,
				OriginalItems = _originalItems
			};

			// The helper holds the adapter only weakly, so the item events do not keep the adapter
			// and its list alive after the view is gone.
			var helper = new PropertyChangedHelper
			{
				AdapterRef = new WeakReference<FieldViewPageAdapter>(this)
			};

			//hook into visible property change to keep DrabeRia objects up to date when a rule has been executed
			foreach (var position in _originalItems)
			{
				if (position.Section != null)
				{
					position.Section.PropertyChanged += helper.DataLayoutPositionChangedHandler;
				}
				if (position.Position != null)
				{
					position.Position.PropertyChanged += helper.DataLayoutPositionChangedHandler;
				}
			}

			//trigger a pre-filter on present objects based on their current visible property - order is important here
			_items = _filter.FilterHidden(_originalItems);
		}

		/// <summary>
		/// Cached so the focus callback in EditText_EditorAction can wait until scrolling has
		/// stopped.
		/// </summary>
		private void theList_ScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
		{
			_scrollState = e.ScrollState;
		}

		public override int Count
		{
			get { return _items.Count; }
		}

		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}

		public override long GetItemId(int position)
		{
			return position;
		}
	

		/// <summary>
		/// A new view is built on every call and convertView is never reused; each field view takes
		/// a fresh Id tied to its position.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var item = _items[position];
			var viewtype = GetItemViewType(position);
			if (viewtype == SectionHeaderType)
			{
				convertView = new SectionHeader(Context) { Text = item.Section.Name };
				if (String.IsNullOrWhiteSpace(item.Section.Name))
				{
					convertView.SetBackgroundColor(Color.White);
				}
			}
			else if (viewtype == TableHeaderType)
			{
				convertView = new TableHeader(Context) { Text = item.Position.Field.Name };
			}
			else if (viewtype == RowHeaderType)
			{
				convertView = new RowHeader(Context) { DataLayoutPositionOrSection = item };
				((RowHeader)convertView).ClickHack += RowClick;
			}
			else if (viewtype == MarginHeaderType)
			{
				convertView = new MarginView(Context);
			}
			else
			{
				convertView = GetViewHelper(item.Position, (FieldType)viewtype, Context, Filter, _items);
				// Id is list Id + position + 1, so the Next handler can find the view again by
				// position with FindViewById.
				convertView.Id = theList.Id + position + 1;

				//if there are further text fields along, change the imeOption to be next, otherwise, return the keyboard
				var edittext = convertView as FloatLabelEditText;
				if (edittext != null && edittext.EditText != null)
				{
					edittext.EditText.EditorAction += EditText_EditorAction; //keyboard [next] key handling

					//get the most accurate hint at 'next field' by sniffing ahead and seeing ... if next item is an edit text
					bool nextFieldIsEditText = false;
					// Only the rows after this one are scanned; if no Text field follows, the IME
					// option is left as it was.
					for (int seaching = position + 1; seaching < _items.Count; seaching++)
					{
						if (_items[seaching].Position != null && _items[seaching].Position.Field.Type.Equals(FieldType.TextBox))
						{
							nextFieldIsEditText = true;
							break;
						}
					}

					//if there is a text field coming along, do the Next soft key, otherwise just Return it
					if (nextFieldIsEditText)
					{
						edittext.EditText.ImeOptions = ImeAction.Next;
					}
				}
			}

			return convertView;
		}

		private void EditText_EditorAction(object sender, TextView.EditorActionEventArgs e)
		{
			try
			{
				e.Handled = false; //dont eat unless we actually Handle it

				if (e.ActionId == ImeAction.Next)
				{
					// Not read further; the jump always scrolls and polls, even when the target is
					// already on screen.
					var lastVisiblePosition = theList.LastVisiblePosition; //userVisible (if this is near and its an edittext, dont jump, just focus)
					var positionOfView = theList.GetPositionForView((View)sender);

					//seek ahead looking for the next Text item
					//NOTE: this is not a recursive rule exec, so external triggered updates will not be caught here
					for (var i = positionOfView + 1; i < _items.Count; i++)
					{
						var item = _items[i].Position;
						if (item != null && item.Field.Type.Equals(FieldType.TextBox))
						{
							// The target view may not exist yet, so focus is set later by the
							// posted action rather than here.
							theList.SmoothScrollToPosition(i);

							//yikes .. regarding this gnarly view-z!?  we have to keep another spot (this) from recycling
							//and oddly the getAt doesnt find a view already created when getting the next item thats EditViewish
							//so the Handled = True @ the bottom allows the adapter to do something and we can find the thing (also not virutalized)
							//which basically does a polling call till Finally, we setFocus()
							System.Action action = null;
							// Re-posts itself every 200 ms while the list is moving, and tries
							// once to focus when idle; if the view is still not found it gives up
							// silently.
							action = () =>
							{
								try
								{
									if (_scrollState != ScrollState.Idle)
									{
										//while its in motion, callback plan B -- just try again after a small delay
										theList.PostDelayed(action, 200);
									}
									else
									{
										var positionOfItem = i;
										var firstVisiblePosition = theList.FirstVisiblePosition;

										//using the absolute positioning, find completely missing absolutePosition items
										//plumb them into the listView with some arbitrary +1 so its not a pure guess about the int math
										var itemViewAbsPosition = theList.FindViewById(theList.Id + i + 1);

										//if it could be found, lets try to steal focus!
										if (itemViewAbsPosition != null)
										{
											//if we find the FloatLabelEdit we have to lull a few deeper for the one which has focus!
											if (itemViewAbsPosition is FloatLabelEditText)
											{
												var f = ((FloatLabelEditText)itemViewAbsPosition).EditText;
												f.RequestFocus();
											}
											else
											{
												itemViewAbsPosition.RequestFocus();
											}
										}
									}
								}
								catch (Exception ex)
								{
									Logger.LogException(ex);
								}
							};
							theList.PostDelayed(action, 200); //post to run the delegate loop above

							// Only set when a later Text field exists; otherwise the event passes
							// on to the default IME handling.
							e.Handled = true;
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex);
			}
		}

		/// <summary>
		/// Any field type without a case here falls back to a plain TextField.
		/// </summary>
		public static View GetViewHelper(DataLayoutPosition position, FieldType fieldType, Context Context, Filter filter, IList<DataLayoutPositionOrSection> dataLayoutPositionOrSections = null)
		{
			BaseField baseField = null;

			switch (fieldType)
			{
				case (FieldType.AutoNumber):
					baseField = new AutoNumberField(position);
					break;

				case (FieldType.CheckBox):
					baseField = new CheckboxField(position);
					break;

				case (FieldType.CheckBoxGroup):
					baseField = new CheckboxGroupField(position);
					break;

				case (FieldType.Database):
					baseField = new DatabaseField(position);
					break;
				// DateTime maps to DateTimeField (date and time pickers) and Date to DateField.
				case (FieldType.DateTime):
					baseField = new DateTimeField(position);
					break;
				case (FieldType.Date):
					baseField = new DateField(position);
					break;
				case (FieldType.DropDown):
					baseField = new DropDownField(position);
					break;
				case (FieldType.GPS):
					baseField = new GPSField(position);
					break;
				case (FieldType.Image):
					baseField = new ImageField(position);
					break;
				case (FieldType.Number):
					baseField = new NumberField(position);
					break;
				case (FieldType.eSignature):
				case (FieldType.Signature):
				case (FieldType.eSignatureInitials):
					baseField = new SignatureField(position);
					break;
				case (FieldType.Barcode):
					baseField = new BarcodeField(position, dataLayoutPositionOrSections);
					break;
				case (FieldType.FileAttachment):
					baseField = new FileAttachmentField(position, dataLayoutPositionOrSections);
					break;
				case (FieldType.Sketch):
					baseField = new SketchField(position);
					break;
				case (FieldType.Table):
					baseField = new TableField(position);
					break;
				case (FieldType.TextArea):
					baseField = new TextAreaField(position);
					break;
				case (FieldType.TextBox):
					baseField = new TextField(position);
					break;
				case (FieldType.Time):
					baseField = new TimeField(position);
					break;
			}

			if (baseField == null)
			{
				baseField = new TextField(position); //fallback
			}

			return baseField.GetView(Context, null);
		}

		private void RowClick(object sender, EventArgs e)
		{
			var rowheader = (RowHeader)sender;
			var row = rowheader.DataLayoutPositionOrSection;

			if (row.isExpanded)
			{
				((RowHeader)sender).Collapse();
			}
			else
			{
				((RowHeader)sender).Expand();
			}
			// Toggled after the header call, so isExpanded always ends up the opposite of what it
			// was on entry.
			row.isExpanded = !row.isExpanded;
		}

		/// <summary>
		/// Order matters: a section wins first; a Table position with RowNumber -1 is a table
		/// header, with a row but no column a row header; anything else must have a Position with a
		/// Field.
		/// </summary>
		public override int GetItemViewType(int position)
		{
			var returnType = 0;

			var item = _items[position];
			if (item.Section != null)
			{
				returnType = SectionHeaderType;
			}
			else if (item.Position != null && item.RowNumber == -1 && item.Position.Field.Type.Equals(FieldType.Table))
			{
				returnType = TableHeaderType;
			}
			else if (item.Position != null && item.RowNumber != -1 && item.ColumnNumber == -1 && item.Position.Field.Type.Equals(FieldType.Table))
			{
				returnType = RowHeaderType;
			}
			else if (item.isMargin)
			{
				returnType = MarginHeaderType;
			}
			else
			{
				returnType = (int)item.Position.Field.Type;
			}

			return returnType;
		}

		public override int ViewTypeCount
		{
			get { return Enum.GetNames(typeof(FieldType)).Length + 4; } //option fields + 4, see constructor for list
		}

		public Filter Filter
		{
			get
			{
				return _filter;
			}
		}

		//callback/notify happens from middle tier extension methods, so "AsView"
		public class PropertyChangedHelper
		{
			public WeakReference<FieldViewPageAdapter> AdapterRef { get; set; }

			public void DataLayoutPositionChangedHandler(object sender, PropertyChangedEventArgs e)
			{
				FieldViewPageAdapter adapter = null;
				if (AdapterRef.TryGetTarget(out adapter))
				{
					if (e != null && e.PropertyName == "Visible")
					{
						// Any non-null constraint means apply the hidden filter; the text itself
						// is not read.
						adapter.Filter.InvokeFilter("Hidden"); //trigger the filtered list to recalculate the positions and return a new set
					}
				}
				else
				{
					//view is gone - remove the propchange hook
					var position = sender as DataLayoutPosition;
					if (position != null)
					{
						position.PropertyChanged -= DataLayoutPositionChangedHandler;
					}
					else
					{
						var section = sender as DataLayoutSection;
						if (section != null)
						{
							section.PropertyChanged -= DataLayoutPositionChangedHandler;
						}
					}
				}
			}
		}

		//this is for the filtering bit so we can re-call for updates when things are hidden
		public class HiddenFilter : Filter
		{
			public FieldViewPageAdapter Adapter { get; set; }
			public List<DataLayoutPositionOrSection> OriginalItems { get; set; }

			protected override FilterResults PerformFiltering(ICharSequence constraint)
			{
				FilterResults returnValue = new FilterResults();

				List<DataLayoutPositionOrSection> _results;
				// A null constraint returns every original item, hidden ones included.
				if (constraint == null)
				{
					_results = OriginalItems;
				}
				else
				{
					_results = FilterHidden(OriginalItems);
				}

				returnValue.Count = _results.Count();
				returnValue.Values = new HiddenFilterResult { Results = _results };
				constraint?.Dispose();

				return returnValue;
			}

			public List<DataLayoutPositionOrSection> FilterHidden(IEnumerable<DataLayoutPositionOrSection> positions)
			{
				//remove the hidden guys from the precalculated 'originalitems' which is stable 
				//we do it up front because its much more expense to do the look-aheads multiple times for margins
				var _results = positions.Where(x =>
				{
					if (x.Section != null && (!x.Section.Visible.HasValue || x.Section.Visible.Value))
					{
						return true;
					}

					// Assumes ParentSection is set for every position item; a null one would throw
					// here.
					if (x.Position != null && (!x.ParentSection.Visible.HasValue || x.ParentSection.Visible.Value))
					{
						if (!x.Position.Visible.HasValue || x.Position.Visible.Value)
						{
							return true;
						}
					}

					return false;
				}).ToList();

				//harvest unnecessary margins where the current and the one before are both "margins"
				//if these things became chunky - could rewrite this more advanced, but unlikely to be an issue
				for (var i = _results.Count - 1; i >= 1; i--)
				{
					if (_results[i].isMargin && _results[i - 1].isMargin)
					{
						_results.RemoveAt(i); //remove from back to front
					}
				}
				return _results;
			}

			protected override void PublishResults(ICharSequence constraint, FilterResults results)
			{
				var values = results.Values as HiddenFilterResult;
				// Swapping the list then notifying keeps Count and GetView consistent with each
				// other.
				Adapter._items = values.Results;
				Adapter.NotifyDataSetChanged();
				constraint?.Dispose();

				results.Dispose();
				values.Dispose();
			}

			public class HiddenFilterResult : Java.Lang.Object
			{
				public List<DataLayoutPositionOrSection> Results { get; set; }
			}
		}
	}

	public class DataLayoutPositionOrSection
	{
		public DataLayoutPosition Position;
		public DataLayoutSection Section;
		public DataLayoutSection ParentSection;
		public bool isMargin;
		public Filter Filter { get; set; }

		/// <summary>
		/// -1 means no row or column; GetItemViewType uses it to tell table, row header and cell
		/// apart.
		/// </summary>
		public int RowNumber = -1;
		public int ColumnNumber = -1;
		public bool isExpanded = false;
	}
}
