/*
 * Shows one table row as a tappable header and, when expanded, the row's field editors beneath it.
 * init builds two children in a fixed order: a read-only FloatLabelEditText at index 0 for the row
 * title or summary, and a hidden vertical LinearLayout at index 1 for the editors. UpdateText,
 * Expand and Collapse reach these children by index. Assigning DataLayoutPositionOrSection sets
 * the row number and value, which refresh the title, and then expands or collapses. Taps on the
 * header surface as ClickHack events.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using MiroLor.UI.Adapters;
using MiroLor.UI.Tools;

namespace MiroLor.UI.Controls.FieldView
{
    public class RowHeader:LinearLayout
    {
        public RowHeader(Context context):base(context)
        {
            init();
        }

        public RowHeader(Context context, IAttributeSet attrs):base(context,attrs)
        {
            init();
        }

        public RowHeader (Context context, IAttributeSet attrs, int defStyle):base(context,attrs,defStyle)
        {
            init();
        }

        FieldValueViewModel _value;
        public FieldValueViewModel Value 
        { 
            get{return _value;} 
            set
            {
                // Unhooks the old value first, so a replaced value no longer refreshes this
                // header.
                if(_value!=null)
                {
                    _value.RowSummaryChanged-=_value_RowSummaryChanged;
                }
                _value=value;
                // Assigning null leaves the header text as it was, since UpdateText is skipped.
                if(_value!=null)
                {
                    _value.RowSummaryChanged+=_value_RowSummaryChanged;
                    UpdateText();
                }
            }
        }
        void _value_RowSummaryChanged (int rowNumber, string summary)
        {
            UpdateText ();
        }
         

        /// <summary>
        /// -1 means no row yet, and UpdateText leaves the header untouched until a row number is
        /// set.
        /// </summary>
        private int _rowNumber=-1;
        private DataLayoutPositionOrSection _dps;

        private void UpdateText()
        {
            // Posted to the UI thread because it edits child views and is also called from the
            // RowSummaryChanged handler.
            Threads.RunOnUIThread(() =>
            {
                if (RowNumber != -1)
                {
                    var edittext = GetChildAt(0) as FloatLabelEditText;
                    edittext.Hint = "";
                    // Row numbers are zero-based, so row 0 is shown with the number 1 in the
                    // TABLE_ROWNAME format.
                    edittext.Text = string.Format(Client.Core.BusinessLayer.JargonManager.TABLE_ROWNAME, _rowNumber + 1);
                    if (Value != null)
                    {
                        //we need to display the summary - which is starts with "Row " before anything is entered
                        //and then shows some summary of the fields that have been filled in. 
                        var txt = Value.GetRowSummary(RowNumber);
                        // With a non-blank summary, the row name moves to the hint and the summary
                        // becomes the text. Otherwise the hint stays empty and the row name is the
                        // text.
                        if (!string.IsNullOrWhiteSpace(txt))
                        {
                            edittext.Hint = string.Format(Client.Core.BusinessLayer.JargonManager.TABLE_ROWNAME, _rowNumber + 1);
                            edittext.Text = txt;
                        }
                    }
                    
                }

            });
        }

        public int RowNumber
        {
            get{ return _rowNumber; }
            set
            {
                // Setting the number always refreshes the text, even when the number is unchanged.
                _rowNumber=value;
                UpdateText ();
            }
        }

        private void init()
        {
            Orientation = Android.Widget.Orientation.Vertical;

            var view = new FloatLabelEditText(Context);
            view.EditText.Background = null;
            // Added first so that it is child 0, which UpdateText, Expand and Collapse rely on.
            AddView(view, new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent));
            view.SetBackgroundColor(Color.ParseColor("#e8ebec"));
            view.EditText.Click += EditText_Click;
            view.HintText.Click += HintText_Click;
            // Neither part takes focus, so the header cannot be typed into and taps only produce
            // Click events.
            view.EditText.Focusable = false;
            view.EditText.FocusableInTouchMode = false;
            view.HintText.Focusable = false;
            view.HintText.FocusableInTouchMode = false;


            var fieldContent = new LinearLayout(Context);
            fieldContent.Orientation = Android.Widget.Orientation.Vertical;
            fieldContent.SetPadding(0,20,0,0);
            var fieldContentLayout = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            fieldContent.Visibility=ViewStates.Gone;
            // Child 1 starts Gone and stays empty until Expand fills it.
            AddView(fieldContent, fieldContentLayout);
        }

        public void Expand()
        {
            var fieldContent=GetChildAt(1) as LinearLayout;
            // Only a Gone container is filled, so repeated calls never add the editors twice.
            if(fieldContent.Visibility!=ViewStates.Gone)
            {
                return;
            }

            fieldContent.SetBackgroundColor(Color.ParseColor("#0b99c2"));
            // Requires DataLayoutPositionOrSection to be set. One editor view is built for each
            // position in this row, each inset 20 pixels left and right.
            foreach(var p in DataLayoutPositionOrSection.Position.GetRowPositions(DataLayoutPositionOrSection.RowNumber))
            {
                var layout = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                layout.LeftMargin=20;
                layout.RightMargin=20;
                layout.TopMargin=0;
                layout.BottomMargin=0;

                var view=FieldViewPageAdapter.GetViewHelper(p, p.Field.Type, Context, DataLayoutPositionOrSection.Filter, new List<DataLayoutPositionOrSection> { DataLayoutPositionOrSection });
                // Editors get light text on the blue background. A FloatLabelEditText is restyled
                // directly, and a CheckBox gets a white tint in both checked and unchecked states.
                // Any other view is restyled only if it contains a FloatLabel_EditText.
                if(view is FloatLabelEditText)
                {
                    var etext=view as FloatLabelEditText;
                    etext.EditText.SetTextColor(Color.ParseColor("#f6f6f6"));
                    etext.EditText.SetHintTextColor(Color.ParseColor("#f6f6f6"));
                    etext.EditText.SetBackgroundResource(Resource.Drawable.gf_line_input_bg);                    
                    etext.HintText.SetTextColor(Color.White);

                    fieldContent.AddView(etext, layout);
                }
                else if (view is CheckBox)
                {
                    var check = view as CheckBox;

                    int[][] states = {
                        new int[] { Android.Resource.Attribute.StateChecked }, // checked
                        new int[] { - Android.Resource.Attribute.StateChecked }  // unchecked
                    };
                    int[] colors = {
                        Color.White,
                        Color.White,
                    };

                    var colorList = new ColorStateList(states, colors);

                    check.ButtonTintList = colorList;

                    check.SetTextColor(Color.White);
                    fieldContent.AddView(check, layout);
                }
                else
                {
                    var etext = view.FindViewById<FloatLabelEditText>(Resource.Id.FloatLabel_EditText);
                    if(etext!=null)
                    {
                        etext.EditText.SetTextColor(Color.ParseColor("#f6f6f6"));
                        etext.EditText.SetHintTextColor(Color.ParseColor("#f6f6f6"));
                        etext.EditText.SetBackgroundResource(Resource.Drawable.gf_line_input_bg);
                        etext.HintText.SetTextColor(Color.White);
                    }
                    
                    fieldContent.AddView(view, layout);
                }
                
            }
            fieldContent.Visibility = ViewStates.Visible;
        }

        public void Collapse()
        {
            var fieldContent=GetChildAt(1) as LinearLayout;
            if(fieldContent.Visibility!=ViewStates.Visible)
            {
                return;
            }

            // Discards the editor views, so the next Expand builds fresh ones from the positions.
            fieldContent.RemoveAllViews();
            fieldContent.Visibility = ViewStates.Gone;
        }
        /// <summary>
        /// Raised with null event args for taps on either part of the header.
        /// </summary>
        public event EventHandler ClickHack;

        void HintText_Click (object sender, EventArgs e)
        {
            if(ClickHack!=null)
            ClickHack(this,null);
        }

        void EditText_Click (object sender, EventArgs e)
        {
            if(ClickHack!=null)
                ClickHack(this,null);
        }


        public DataLayoutPositionOrSection DataLayoutPositionOrSection 
        {
            get{ return _dps; }
            // The assigned value must not be null, because its members are read straight away.
            // RowNumber and Value each trigger a text refresh before the expanded state is
            // applied.
            set
            {
                _dps=value;
                RowNumber=_dps.RowNumber;
                Value=_dps.Position.FieldValue;

                // Expand and Collapse each return early if the container is already in the target
                // state.
                if(_dps.isExpanded)
                Expand ();
                else
                Collapse ();
            }
        }
    }
}
