/*
 * Multi-line form of TextField: it builds the same float-label editor, then turns single-line mode
 * off and puts the cursor after any existing text.
 */
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Client.Core.ViewModels;
using MiroLor.UI.Controls.Drawers;
using MiroLor.UI.Tools;

namespace MiroLor.UI.Controls.FieldView
{
    public class TextAreaField : TextField
    {
        public TextAreaField(DataLayoutPosition position) : base(position)
        {
        }

        protected override View CreateView(Context context, IAttributeSet attrs = null, int? defStyle = null)
        {
            FloatLabelEditText ctrl = base.CreateView(context, attrs, defStyle) as FloatLabelEditText;
            // This has to run after base.CreateView, which switches single-line mode on.
            ctrl.EditText.SetSingleLine(false);
            ctrl.EditText.SetSelection(ctrl.EditText.Length());
            return ctrl;
        }
    }
}
