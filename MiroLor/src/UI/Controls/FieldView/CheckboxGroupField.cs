/*
 * Builds a vertical list for a field: a bold heading with the field's Name, then one CheckBox per
 * item when MultiSelect is true, or one RadioButton per item otherwise. Each button stores its
 * item id as a string in Tag. A click parses that Tag and passes the id to
 * DataLayoutPosition.SetCheckedInGroup. On every value change, each button's Checked state is
 * rebuilt from DataLayoutPosition.IsChecked, and the buttons are enabled only while the field is
 * Enabled. All view updates are marshalled to the UI thread. The click handlers are removed when
 * the view leaves the window.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Client.Core.ViewModels;
using System;
using System.Linq;

namespace MiroLor.UI.Controls.FieldView
{
    public class CheckboxGroupField : BaseField
    {
        /// <summary>
        /// Holds the defStyle passed to the last CreateView call.
        /// </summary>
        private int? defStyle;

        public CheckboxGroupField(DataLayoutPosition position)
            : base(position)
        {
        }

        protected override View CreateView(Context context, Android.Util.IAttributeSet attrs = null, int? defStyle = null)
        {
            LinearLayout layout = null;
            this.defStyle = defStyle;

            if (attrs != null)
            {
                layout = new LinearLayout(context, attrs);
            }
            else
            {
                layout = new LinearLayout(context);
            }

            // Padding is in raw pixels: 20 above the heading, none on the other sides.
            layout.SetPadding(0, 20, 0, 0);
            layout.Orientation = Android.Widget.Orientation.Vertical;

            var nameControl = new TextView(context);
            // The heading uses field.Name, while each button shows its item's DisplayName.
            nameControl.Text = field.Name;
            nameControl.SetTypeface(nameControl.Typeface, Android.Graphics.TypefaceStyle.Bold);
            layout.AddView(nameControl, new LinearLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent));

            // Items are laid out in the order of DataLayoutPosition.ItemIds; an id with no
            // matching item is skipped, and SingleOrDefault throws if two items share an id.
            if (field.Items != null && DataLayoutPosition.ItemIds != null)
            {
                foreach (var item in DataLayoutPosition.ItemIds.Select(x => field.Items.SingleOrDefault(item => item.Id == x)).Where(x => x != null))
                {
                    View control = null;
                    // MultiSelect is compared with true, so both null and false produce
                    // RadioButtons. The RadioButtons sit directly in a LinearLayout rather than a
                    // RadioGroup, so which one is checked comes only from the IsChecked refresh in
                    // FieldValueChangedHandler.
                    if (field.MultiSelect == true)
                    {
                        // Tag holds the id as text. view_Click and FieldValueChangedHandler parse
                        // it back with Guid.TryParse.
                        control = new CheckBox(context) { Text = item.DisplayName, Tag = item.Id.ToString() };
                    }
                    else
                    {
                        control = new RadioButton(context) { Text = item.DisplayName, Tag = item.Id.ToString() };
                    }
                    control.Click += view_Click;
                    layout.AddView(control, new LinearLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent));
                }
            }

            return layout;
        }

        protected override void _view_ViewDetachedFromWindow(object sender, View.ViewDetachedFromWindowEventArgs e)
        {
            var layout = _view as LinearLayout;
            if (layout != null)
            {
                // Only CheckBox and RadioButton children were given the click handler, so the
                // heading TextView is skipped.
                for (int i = 0; i < layout.ChildCount; i++)
                {
                    var control = layout.GetChildAt(i);
                    if (control is CheckBox || control is RadioButton)
                    {
                        control.Click -= this.view_Click;
                    }
                }
            }

            base._view_ViewDetachedFromWindow(sender, e);
        }

        protected override void DataLayoutPositionChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Client.Core.Helpers.Threads.InvokeToUIThread(() =>
            {
                // Base handling is run through InvokeToUIThread, so any view work it does happens
                // on the UI thread.
                base.DataLayoutPositionChangedHandler(sender, e);
            });
        }

        protected override void FieldValueChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Client.Core.Helpers.Threads.InvokeToUIThread(() =>
            {
                base.FieldValueChangedHandler(sender, e);
                var layout = _view as LinearLayout;
                if (layout != null)
                {
                    for (int i = 0; i < layout.ChildCount; i++)
                    {
                        // Every CompoundButton child is refreshed. The heading is a plain
                        // TextView, so the as-cast returns null for it.
                        var control = layout.GetChildAt(i) as CompoundButton;
                        if (control != null)
                        {
                            Guid itemId;
                            if (Guid.TryParse((control.Tag).ToString(), out itemId))
                            {
                                // IsChecked is compared with true, so a null result leaves the
                                // button unchecked. For example, with items A and B where
                                // IsChecked(A) is true and IsChecked(B) is null, A ends up checked
                                // and B unchecked.
                                if (DataLayoutPosition.IsChecked(itemId) == true)
                                {
                                    control.Checked = true;
                                }
                                else
                                {
                                    control.Checked = false;
                                }
                            }
                            else
                            {
                                // A Tag that does not parse as a Guid also leaves the button
                                // unchecked.
                                control.Checked = false;
                            }
                        }
                    }

                    for (int i = 0; i < layout.ChildCount; i++)
                    {
                        var control = layout.GetChildAt(i);
                        if (control is CheckBox || control is RadioButton)
                        {
                            // Buttons are re-enabled or disabled on each value change, so they
                            // follow FieldState. Any state other than Enabled disables them.
                            control.Enabled = value.FieldState == FieldStates.Enabled;
                        }
                    }
                }
            });
        }

        protected override void view_Click(object sender, EventArgs e)
        {
            if (value.FieldState == FieldStates.Enabled)
            {
                base.view_Click(sender, e);

                // Only the item buttons carry an id Tag. Any other sender is passed to the base
                // handler but changes no selection.
                if (sender is CheckBox || sender is RadioButton)
                {
                    Guid itemId;
                    if (Guid.TryParse(((View)sender).Tag.ToString(), out itemId))
                    {
                        DataLayoutPosition.SetCheckedInGroup(itemId);
                    }
                }
            }
        }
    }
}
