/*
 * A dialog fragment that adds a settable Title string and otherwise keeps the base dialog
 * behaviour.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace MiroLor.UI.Controls
{
    public class PopupFragment : DialogFragment
    {
        public string Title { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
    }
}
