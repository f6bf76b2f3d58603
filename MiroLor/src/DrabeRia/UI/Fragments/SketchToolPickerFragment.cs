/*
 * A dialog fragment with three grids for choosing a sketch tool, stroke color and size for a
 * SketchHelper. The current values are read from the helper when created, or from saved state or
 * Arguments when there is no helper, and each adapter is told which item to highlight. A click
 * moves the highlight through SelectedGridViewItemChanged and then passes the chosen array entry
 * to the helper. SketchAdapter keeps the selected index and a lazily built item list that is
 * matched against the current value; the three subclasses supply fixed arrays whose order is both
 * the item order and the grid order, and inflate a fresh cell for every position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Client.Core.ViewModels.Helpers;
using MiroLor;
using MiroLor.UI.Helpers;
using Mindscape.Raygun4Net;
using Java.Lang;
namespace DrabeRia.UI.Fragments
{
    public class SketchToolPickerFragment : DialogFragment
    {
        SketchHelper sketchHelper;
        /// <summary>
        /// Bundle keys shared by OnSaveInstanceState and OnCreate.
        /// </summary>
        const string COLOR = "Color";
        const string TOOL = "Tool";
        const string SIZE = "Size";

        string _color;
        /// <summary>
        /// Holds the sketch mode as an int, so it compares equal to the boxed ints in
        /// SketchToolTypeAdapter.Items.
        /// </summary>
        int _tool;
        int _size;

        SketchToolTypeAdapter toolTypeAdapter;
        SketchToolColorAdapter toolColorAdapter;
        SketchToolSizeAdapter toolSizeAdapter;

        GridView toolTypeGridView;
        GridView colorGridView;
        GridView sizeGridView;
        View rootView;

        public SketchToolPickerFragment()
        {
        }

        /// <summary>
        /// The helper is held only in this field and is not written to the bundle. A fragment
        /// rebuilt through the empty constructor has no helper, and the item click handlers then
        /// only move the highlight.
        /// </summary>
        public SketchToolPickerFragment(SketchHelper sketchHelper)
        {
            this.sketchHelper = sketchHelper;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            // Takes a fresh snapshot from the helper when there is one; otherwise the values
            // loaded in OnCreate are written back unchanged.
            if (sketchHelper!=null)
            {
                _color = sketchHelper.SelectedColor;
                _tool = (int)sketchHelper.SelectedMode;
                _size = sketchHelper.SelectedSize;
            } 

            outState.PutString(COLOR, _color);
            outState.PutInt(TOOL, _tool);
            outState.PutInt(SIZE, _size);

            Dialog.Hide();

            base.OnSaveInstanceState(outState);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // On first creation there is no saved state, so Arguments is read with the same keys
            // instead.
            if (savedInstanceState == null)
            {
                savedInstanceState = Arguments;
            }

            // A live helper takes precedence over any bundle values.
            if (sketchHelper != null)
            {
                _color = sketchHelper.SelectedColor;
                _size = sketchHelper.SelectedSize;
                _tool = (int)sketchHelper.SelectedMode;
            }
            else if (savedInstanceState != null)
            {
                if (savedInstanceState.ContainsKey(COLOR))
                {
                    _color = savedInstanceState.GetString(COLOR);
                }
                if (savedInstanceState.ContainsKey(SIZE))
                {
                    _size = savedInstanceState.GetInt(SIZE);
                }
                if (savedInstanceState.ContainsKey(TOOL))
                {
                    _tool = savedInstanceState.GetInt(TOOL);
                }
            }
            // Keeps this fragment instance, and so its sketchHelper field, across configuration
            // changes instead of rebuilding it through the empty constructor.
            RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Dialog.SetCanceledOnTouchOutside(true);
            Dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);

            rootView = inflater.Inflate(Resource.Layout.sketch_tool_picker_layout, container, false);

            toolTypeGridView = rootView.FindViewById<GridView>(Resource.Id.toolTypeGridView);
            toolTypeGridView.ItemClick += toolTypeGridView_ItemClick;
            toolTypeAdapter = new SketchToolTypeAdapter(rootView.Context, toolTypeGridView);
            toolTypeGridView.Adapter = toolTypeAdapter;
            // Setting the current value here, before the grid lays out its cells, lets GetView
            // draw the matching cell highlighted; SetCurrentValue calls Equals on its argument, so
            // the value must not be null.
            toolTypeAdapter.SetCurrentValue(_tool);

            colorGridView = rootView.FindViewById<GridView>(Resource.Id.colorGridView);
            colorGridView.ItemClick += colorGridView_ItemClick;
            toolColorAdapter = new SketchToolColorAdapter(rootView.Context, colorGridView);
            colorGridView.Adapter = toolColorAdapter;
            toolColorAdapter.SetCurrentValue(_color);

            sizeGridView = rootView.FindViewById<GridView>(Resource.Id.sizeGridView);
            sizeGridView.ItemClick += sizeGridView_ItemClick;
            toolSizeAdapter = new SketchToolSizeAdapter(rootView.Context, sizeGridView);
            sizeGridView.Adapter = toolSizeAdapter;
            toolSizeAdapter.SetCurrentValue(_size);

            return rootView;
        }

        public override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// GridView children are only the cells on screen, so the child index is the adapter
        /// position minus FirstVisiblePosition; e.g. with FirstVisiblePosition 4, position 6 is
        /// child 2.
        /// </summary>
        void SelectedGridViewItemChanged(GridView gridView, int newPosition)
        {
            var adapter = gridView.Adapter as SketchAdapter;

            // If the previously selected cell is scrolled out of view, GetChildAt returns null,
            // and SetSelected skips that cell.
            var prevView = gridView.GetChildAt(adapter.SelectedPositionIndex - gridView.FirstVisiblePosition);
            // The previous cell has to be looked up before this assignment, or both lookups would
            // return the new cell.
            adapter.SelectedPositionIndex = newPosition;
            var currentView = gridView.GetChildAt(adapter.SelectedPositionIndex - gridView.FirstVisiblePosition);

            adapter.SetSelected(prevView, currentView);
        }

        void toolTypeGridView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            SelectedGridViewItemChanged((GridView)sender, e.Position);
            // The click position indexes Modes directly, since the grid shows items in array
            // order.
            sketchHelper?.SetCurrentMode(toolTypeAdapter.Modes[e.Position]);
        }
      
        void colorGridView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            SelectedGridViewItemChanged((GridView)sender, e.Position);
            sketchHelper?.SetStrokeColor(toolColorAdapter.Colors[e.Position]);
        }

        void sizeGridView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            SelectedGridViewItemChanged((GridView)sender, e.Position);
            sketchHelper?.SetObjectScale(toolSizeAdapter.Sizes[e.Position]);
        }
    }

    public abstract class SketchAdapter : BaseAdapter
    {
        /// <summary>
        /// Starts at 0, so the first item stays highlighted when SetCurrentValue finds no match.
        /// </summary>
        public int SelectedPositionIndex;

        List<object> _items;
        /// <summary>
        /// Built once from GetItems and then cached; the base GetItems returns null, so a subclass
        /// must override it or Items.Count throws.
        /// </summary>
        public List<object> Items
        {
            get
            {
                if (_items == null)
                {
                    _items = GetItems();
                }
                return _items;
            }
        }

        /// <summary>
        /// Linear search using Equals; the selected index changes only on a match, e.g. "#FF0000"
        /// in the color list sets it to 3.
        /// </summary>
        public void SetCurrentValue(object currentValue)
        {
            var setSelectedIndex = false;

            int i = 0;
            while (i < Items.Count)
            {
                if (currentValue.Equals(Items[i]))
                {
                    setSelectedIndex = true;
                    break;
                }
                i++;
            }

            if (setSelectedIndex)
            {
                SelectedPositionIndex = i;
            }
        }

        /// <summary>
        /// Either view may be null when its cell is off screen, and it is then skipped.
        /// </summary>
        public void SetSelected(View previousView, View currentView)
        { 
            previousView?.SetBackgroundResource(Resource.Drawable.shadowView);
            currentView?.SetBackgroundResource(Resource.Drawable.shadowViewHighlighted);
        }

        protected virtual List<object> GetItems()
        {
            return null;
        }
    }

    public class SketchToolTypeAdapter : SketchAdapter
    {
        GridView gridView;
        Context context;

        protected override List<object> GetItems()
        {
            // Modes are converted to int so that boxed ints compare equal to the int stored in
            // _tool.
            return Modes.Select(x => (int)x).Cast<object>().ToList();
        }

        public SketchHelper.SketchMode[] Modes = new SketchHelper.SketchMode[]
        {
            SketchHelper.SketchMode.NONE,
            SketchHelper.SketchMode.FREEDRAW,
            SketchHelper.SketchMode.HIGHLIGHT,
            SketchHelper.SketchMode.TEXT,
            SketchHelper.SketchMode.FILL,
            SketchHelper.SketchMode.LINE,
            SketchHelper.SketchMode.ARROW,
            SketchHelper.SketchMode.CIRCLE,
            SketchHelper.SketchMode.RECTANGLE,
            SketchHelper.SketchMode.TRIANGLE,
            SketchHelper.SketchMode.MOVEBEHIND,
            SketchHelper.SketchMode.MOVEFRONT,
        };

        /// <summary>
        /// Icon names line up with Modes by position; Count uses this array's length, so both
        /// arrays must keep the same length and order.
        /// </summary>
        string[] files = new string[]
        {
            "select.png",
            "freedraw.png",
            "highlight.png",
            "text.png",
            "fill.png",
            "line.png",
            "arrow.png",
            "circle.png",
            "rectangle.png",
            "triangle.png",
            "movebehind.png",
            "movefront.png"
        };

        public SketchToolTypeAdapter(Context context, GridView gridView)
        {
            this.context = context;
            this.gridView = gridView;
        }

        public override int Count
        {
            get
            {
                return files.Length;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return (Java.Lang.Object)(int)Modes[position];
        }

        public override long GetItemId(int position)
        {
            return position;
        }      

        /// <summary>
        /// Inflates a new cell and decodes its icon from the Sketch assets folder on every call;
        /// convertView is not reused.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var itemView = (FrameLayout)LayoutInflater.From(parent.Context).Inflate(Resource.Layout.sketch_grid_textitem_x, null);
            var imageView = itemView.FindViewById<ImageView>(Resource.Id.gridImage);
            var textView = itemView.FindViewById<TextView>(Resource.Id.gridText);
            textView.Visibility = ViewStates.Gone;
            imageView.Visibility = ViewStates.Visible;

            Bitmap foo = null;
            foo = BitmapFactory.DecodeStream(context.Assets.Open("Sketch/" + files[position]));
            imageView.SetImageBitmap(foo);

            // Cells drawn after a scroll get their highlight from SelectedPositionIndex, not from
            // SetSelected.
            if (position == this.SelectedPositionIndex)
            {
                itemView.SetBackgroundResource(Resource.Drawable.shadowViewHighlighted);
            }
            else
            {
                itemView.SetBackgroundResource(Resource.Drawable.shadowView);
            }

            return itemView;

        }

    }

    public class SketchToolColorAdapter: SketchAdapter
    {
        GridView gridView;
        Context context;

        protected override List<object> GetItems()
        {
            return Colors.Cast<object>().ToList();
        }

        /// <summary>
        /// SetCurrentValue compares these with an ordinal string match, so a current color in
        /// lowercase hex, e.g. "#ff0000", finds no item.
        /// </summary>
        public string[] Colors = new string[]
        {
            "#000000",
            "#808080",
            "#FFFFFF",

            "#FF0000",
            "#FF6A00",
            "#FFD800",
            "#B6FF00",
            "#008F00",
            "#0000FF",
            "#7F006E",
            "#663300"
        };

        public SketchToolColorAdapter(Context context, GridView gridView)
        {
            this.context = context;
            this.gridView = gridView;
        }

        public override int Count
        {
            get
            {
                return Colors.Length;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return (Java.Lang.Object)Colors[position];
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // As in the tool grid, a fresh cell is inflated on every call; the text view's
            // background shows the color.
            var itemView = (FrameLayout)LayoutInflater.From(parent.Context).Inflate(Resource.Layout.sketch_grid_textitem_x, null);
            var textView = itemView.FindViewById<TextView>(Resource.Id.gridText);
            textView.SetBackgroundColor(ColorHelper.HexStringToColor(Colors[position], 0xFF));

            if (position == this.SelectedPositionIndex)
            {
                itemView.SetBackgroundResource(Resource.Drawable.shadowViewHighlighted);
            }
            else
            {
                itemView.SetBackgroundResource(Resource.Drawable.shadowView);
            }

            return itemView;
        }
    }

    public class SketchToolSizeAdapter : SketchAdapter
    {
        GridView gridView;
        Context context;

        protected override List<object> GetItems()
        {
            return Sizes.Cast<object>().ToList();
        }

        /// <summary>
        /// Values handed to SetObjectScale; position order here is the grid order.
        /// </summary>
        public int[] Sizes = new int[]
        {
            4,
            6,
            8,
            10,
            12,
            14,
            15,
            16,
            17,
            18
        };

        public SketchToolSizeAdapter(Context context, GridView gridView)
        {
            this.context = context;
            this.gridView = gridView;
        }

        public override int Count
        {
            get
            {
                return Sizes.Length;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return (Java.Lang.Object)Sizes[position];
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var itemView = (FrameLayout)LayoutInflater.From(parent.Context).Inflate(Resource.Layout.sketch_grid_textitem_x, null);
            var textView = (View)itemView.FindViewById<TextView>(Resource.Id.gridText);

            var shape = new Android.Graphics.Drawables.ShapeDrawable(new Android.Graphics.Drawables.Shapes.OvalShape());
            // The dot's side is the size value times the grid_thumbnail_width dimension in pixels,
            // e.g. size 4 with a 10 px base gives a 40 by 40 px oval.
            var baseSize = context.Resources.GetDimensionPixelSize(Resource.Dimension.grid_thumbnail_width);

            float newDimension = Convert.ToSingle(Sizes[position]);
            newDimension *= baseSize;
            // The oval is centered in the cell.
            textView.LayoutParameters = new FrameLayout.LayoutParams((int)newDimension, (int)newDimension, GravityFlags.Center);

            textView.SetBackgroundDrawable(shape);

            if (position == this.SelectedPositionIndex)
            {
                itemView.SetBackgroundResource(Resource.Drawable.shadowViewHighlighted);
            }
            else
            {
                itemView.SetBackgroundResource(Resource.Drawable.shadowView);
            }

            return itemView;
        }
    }
}
