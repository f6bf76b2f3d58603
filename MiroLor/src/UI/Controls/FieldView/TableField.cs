/*
 * Shows a table field as a plain text label holding the field name, with the same 20-pixel top
 * padding that the button fields get; from BaseField it overrides only view creation.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Client.Core.ViewModels;
using MiroLor.UI.Activities;
using MiroLor.UI.Adapters;

namespace MiroLor.UI.Controls.FieldView
{
    public class TableField : BaseField
    {
        public TableField(DataLayoutPosition position) : base(position)
        {
        }

        /// <summary>
        /// A plain label with the field name; the style is applied only when attributes are given
        /// too.
        /// </summary>
        protected override View CreateView(Context context, Android.Util.IAttributeSet attrs = null, int? defStyle = null)
        {
            TextView label;
            if (attrs != null)
            {
                label = defStyle != null
                    ? new TextView(context, attrs, defStyle.Value)
                    : new TextView(context, attrs);
            }
            else
            {
                label = new TextView(context);
            }

            label.Text = @field.Name;
            // SetPadding takes raw pixels, so this gap is not scaled by screen density.
            label.SetPadding(0, 20, 0, 0);

            return label;
        }

    }
}
