/*
 * Hosts one FormViewLayout that fills this view, builds its pages from a template, and wires a
 * LayoutAttacher to it for pan, zoom and taps. Every touch first records its screen point and its
 * page-space point on the inner layout, which that layout reads when passing the event to its
 * pages. When the editor is locked, children are bypassed: focus is cleared and the attacher
 * handles the event directly. The lock state survives a save and restore through its own
 * SavedState.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using MiroLor.UI.Activities;
using MiroLor.UI.Controls;
using MiroLor.UI.Tools;
using Java.Interop;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;
using Android.Runtime;
using Android.Support.V4.View;
using MiroLor.UI.Controls.FormView;

namespace MiroLor.UI.Layouts.FormView
{
    public class FormViewMainLayout : AbsoluteLayout
    {
        LayoutAttacher la;
        FormViewLayout fvl;


        public BitmapCache Cache { get; set; }

        public FormViewMainLayout(Context context) : base(context)
        {
        }




        /// <summary>
        /// Requires the Context to be a FormEditorActivity, for its background cache. Adds one page
        /// per template page in Number order, so child index order follows page number, then
        /// creates the attacher and routes its single taps to the inner layout. Form is used only
        /// in the error text. Any exception is logged, not rethrown, so the inner layout or the
        /// attacher can be left unset.
        /// </summary>
        public void LoadTemplateAndForm(TemplateViewModel Template, FormViewModel Form)
        {
            try
            {
                Cache = ((FormEditorActivity)Context).PageBackgroundCache;
                // Lets this layout take focus, so ClearFocusFromChildren can move focus here.
                FocusableInTouchMode = true;


                fvl = new FormViewLayout(Context);
                // Gives the inner layout this view's Id plus one.
                fvl.Id = Id + 1;
                fvl.DescendantFocusability = DescendantFocusability.BeforeDescendants;

                AddView(fvl, LayoutParams.FillParent, LayoutParams.FillParent);

                fvl.Orientation = Orientation.Vertical;
                foreach (var pgdef in Template.Pages.OrderBy(x => x.Number))
                {

                    fvl.AddPage(pgdef.Number);

                }

                la = new LayoutAttacher(fvl);
                fvl.LayoutAttacher = la;

                la.SingleTapHandler = fvl.SingleTapHandler;
            }
            catch (Exception e)
            {
                var messageText = new StringBuilder();
                messageText.Append("Exception Message: " + e.Message + ". ");
                if (Template == null)
                {
                    messageText.Append("Template is null. ");
                }
                else
                {
                    messageText.Append("Template Id: " + Template.Id.ToString() + ". ");
                    messageText.Append("Template Name: " + Template.Name + ". ");
                }
                if (Form == null)
                {
                    messageText.Append("Form is null. ");
                }
                else
                {
                    messageText.Append("Form Id: " + Form.Id.ToString() + ". ");
                    messageText.Append("Form Name: " + Form.Name + ". ");
                }
                Logger.Log(LogLevel.Critical, messageText.ToString());
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Forwards by page number; the inner layout keeps its pan and zoom through the resulting
        /// relayout.
        /// </summary>
        public void PageVisibleUpdated(PageViewModel page)
        {
            fvl.PageVisibleUpdated(page.Number);
        }


        /// <summary>
        /// Returning true tells Android to delay the pressed state of children, as in a scrolling
        /// container, so a drag is not shown as a press.
        /// </summary>
        public override bool ShouldDelayChildPressedState()
        {
            return true;
        }

        /// <summary>
        /// Releases the attacher and drops both references; after this, DispatchTouchEvent no
        /// longer updates the touch points.
        /// </summary>
        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            if (la != null)
            {
                la.CleanUp();
            }
            la = null;
            fvl = null;
        }

        /// <summary>
        /// Locking also clears any focused field and hides the keyboard.
        /// </summary>
        public void LockEditor(bool locked)
        {
            EditorLocked = locked;
            if (locked)
            {
                ClearFocusFromChildren();
            }
        }

        public bool EditorLocked
        {
            get;
            set;
        }


        /// <summary>
        /// Acts only when a view in this hierarchy has focus: it clears that focus, hides the soft
        /// keyboard for this window, and moves focus to this layout.
        /// </summary>
        public void ClearFocusFromChildren()
        {
            View w = FindFocus();

            if (w != null)
            {
                w.ClearFocus();
                var inputManager = Context.GetSystemService("input_method").JavaCast<InputMethodManager>();
                inputManager.HideSoftInputFromWindow(WindowToken, 0);
                this.RequestFocus();
            }

        }

        /// <summary>
        /// A touch that reaches this layout itself, rather than a child, also clears focus.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            ClearFocusFromChildren();
            return base.OnTouchEvent(e);
        }


        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // Two copies are needed because screenPointsToScaledPoints maps its array in place; mv
            // keeps the raw screen point.
            float[] mv = { e.GetX(), e.GetY() };
            float[] mv2 = { e.GetX(), e.GetY() };
            if (fvl != null)
            {
                fvl.screenPointsToScaledPoints(mv2);
                fvl.ScreenMotionXY = mv;
                fvl.ScaledMotionXY = mv2;
            }


            // When locked, children never see the event, but focus is still cleared and the
            // LayoutAttacher still drags and zooms the pages (MegaView.DoTap refuses taps).
            if (EditorLocked)
            {
                OnTouchEvent(e);
                la?.OnTouch(fvl, e);
                return true;
            }
            else
            {
                return base.DispatchTouchEvent(e);
            }
        }




        protected override void OnRestoreInstanceState(IParcelable state)
        {
            var s = state as SavedState;
            if (s == null)
            {
                base.OnRestoreInstanceState(state);
                return;
            }
            SavedState ss = (SavedState)state;
            base.OnRestoreInstanceState(ss.SuperState);
            EditorLocked = ss.EditorLocked;
        }
        protected override IParcelable OnSaveInstanceState()
        {
            var returnState = new SavedState(base.OnSaveInstanceState());
            returnState.EditorLocked = EditorLocked;
            return returnState;
        }


        /// <summary>
        /// Parcelable state holding only the lock flag, written and read as a one-element boolean
        /// array.
        /// </summary>
        public class SavedState : View.BaseSavedState
        {
            public bool EditorLocked
            {
                get;
                set;
            }

            public SavedState() : base((Parcel)null)
            {

            }

            public SavedState(IParcelable superState) : base(superState)
            {

            }

            SavedState(Parcel @in) : base(@in)
            {
                bool[] switches = new bool[1];
                @in.ReadBooleanArray(switches);
                EditorLocked = switches[0];
            }

            public override void WriteToParcel(Parcel @out, ParcelableWriteFlags flags)
            {
                base.WriteToParcel(@out, flags);

                //Write it all out
                @out.WriteBooleanArray(new[] { EditorLocked });
            }


            /// <summary>
            /// Exposed to Java as the CREATOR field that Android uses to rebuild this state from a
            /// parcel.
            /// </summary>
            [ExportField("CREATOR")]
            public static GenericParcelableCreator<SavedState> GetCreator()
            {
                return _creator;
            }

            static readonly GenericParcelableCreator<SavedState> _creator = new GenericParcelableCreator<SavedState>((p) => { return new SavedState(p); });


        }

    }


}
