/*
 * A check box form field whose settings live in a COS dictionary held in DisconnectServer, with
 * the checked state held per widget. The public constructor builds a fresh dictionary that starts
 * unchecked, then calls SplitSelection and styles Widgets[0]. The internal constructor adopts an
 * existing dictionary instead. Checked and the Value overrides read from and write to the widgets.
 * The FDF and XFDF import methods assign Value with ReadOnly briefly cleared.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.NetStandard;
namespace Mivoza.Pdf.Forms
{
	public class PdfCheckBoxField : PdfField {
        public PdfCheckBoxField(string name)
            : base(name)
        {
            DeployMenuItem(name);

            this.Type = PdfFieldType.CheckBox;

            this.DisconnectServer[PdfNames.FT] = PdfNames.Btn;
            this.DisconnectServer[PdfNames.Type] = PdfNames.Annot;
            this.DisconnectServer[PdfNames.Subtype] = PdfNames.Widget;
            this.DisconnectServer[PdfNames.H] = PdfNames.I;
            // AS and V both start as Off, so a new box is unchecked.
            this.DisconnectServer[PdfNames.AS] = PdfNames.Off;
            this.DisconnectServer[PdfNames.V] = PdfNames.Off;

            // A 1 by 1 Rect at the origin, matching the 1 by 1 appearances created at the end of
            // the constructor.
            this.DisconnectServer[PdfNames.Rect] = new PdfCosArray(new double[] { 0, 0, 1, 1 });
            this.DisconnectServer[PdfNames.F] = new PdfCosNumber(4);
			this.DisconnectServer[PdfNames.T] = new PdfCosString( name );

            PdfCosDictionary border = new PdfCosDictionary();
            border[PdfNames.S] = PdfNames.S;
            border[PdfNames.W] = new PdfCosNumber(1);
            this.DisconnectServer[PdfNames.BS] = border;

            // The N appearance dictionary gets only a Yes entry, set to FormatNode; no Off entry
            // is added here.
            PdfCosDictionary offAppearances = new PdfCosDictionary();
            offAppearances[PdfNames.Yes] = PdfCosNull.FormatNode;

            PdfCosDictionary normalAppearances = new PdfCosDictionary();
            normalAppearances[PdfNames.N] = offAppearances;

            this.DisconnectServer[PdfNames.AP] = normalAppearances;

            this.SearchOutline = AcroFormHelper.ExpandDottedName(this.DisconnectServer);

            // Widgets[0] is read and cast to PdfCheckBoxWidget right after this call, so the call
            // must leave at least one such widget in place.
            this.SplitSelection();

            this.Widgets[0].Font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
            this.Widgets[0].TextColor = new PdfRgbColor(0, 0, 0);
            (this.Widgets[0] as PdfCheckBoxWidget).CheckedStateNormalAppearance = new PdfAnnotationAppearance(1, 1);
            (this.Widgets[0] as PdfCheckBoxWidget).UncheckedStateNormalAppearance = new PdfAnnotationAppearance(1, 1);
        }

        internal PdfCheckBoxField(string fieldName, PdfCosDictionary fieldDictionary, bool storeOriginal)
            : base(fieldName)
        {

            this.Type = PdfFieldType.CheckBox;
            this.DisconnectServer = fieldDictionary;

            // When storeOriginal is false, only the base constructor sees fieldName, and
            // SearchOutline is not set here.
            if (storeOriginal)
            {
                this.name = fieldName;

                this.SearchOutline = AcroFormHelper.ExpandDottedName(this.DisconnectServer);
            }

            this.SplitSelection();
        }

        // if at least one widget of checkbox group is checked, whole group is checked
        public bool Checked
        {
            set
            {
                // Every widget gets the same value, so setting true checks the whole group.
                for (int index = 0; index < this.Widgets.Count; index++)
                    (this.Widgets[index] as PdfCheckBoxWidget).Checked = value;
            }
            get
            {
                // Starts false, so a field with no widgets reads as unchecked; widgets [unchecked,
                // checked] give true.
                bool result = false;
                for (int index = 0; index < this.Widgets.Count; index++)
                {
                    PdfCheckBoxWidget widget = this.Widgets[index] as PdfCheckBoxWidget;

                    result = result || widget.Checked;
                }

                return result;
            }
        }

        protected override object GetFieldValue()
        {
            // The first checked widget wins; if none is checked the value is the empty string.
            for (int index = 0; index < this.Widgets.Count; index++)
            {
                PdfCheckBoxWidget widget = this.Widgets[index] as PdfCheckBoxWidget;

                if (widget.Checked)
                    return widget.ExportValue;
            }

            return "";
        }

        protected override void SetFieldValue(object value)
        {
            if (value == null)
            {
                this.Checked = false;
                return;
            }
            else if (value.GetType() == typeof(bool))
            {
                this.Checked = (bool)value;
                return;
            }
            
            string selection = value.ToString();

            // Clearing first means at most one widget is checked afterwards; "Yes" checks the
            // first widget whose ExportValue is "Yes", and no match leaves all unchecked.
            this.Checked = false;

            for (int index = 0; index < this.Widgets.Count; index++)
            {
                PdfCheckBoxWidget widget = this.Widgets[index] as PdfCheckBoxWidget;

                if (widget.ExportValue == selection)
                {
                    widget.Checked = true;
                    break;
                }
            }
        }

        protected override void SetFieldDefaultValue(object value)
        {
            if (value != this.Value)
            {
                // Null becomes an empty name in DV.
                string selection = value != null ? value.ToString() : "";
                this.DisconnectServer[PdfNames.DV] = new PdfCosName(selection);
            }
        }

        // internal methods
        internal override void ChangePlugin(FdfFieldValues fieldData)
        {
            // ReadOnly is saved, cleared around the Value assignment, and restored before the base
            // call.
            var selectionChangable = this.ReadOnly;

            this.ReadOnly = false;

            if (fieldData.Value.Length > 0)
            {
                // A leading slash is dropped, so "/Yes" sets Value to "Yes"; an empty value leaves
                // Value unchanged.
                bool isAas = fieldData.Value.StartsWith("/");
                this.Value = fieldData.Value.Substring(isAas ? 1 : 0);
            }

            this.ReadOnly = selectionChangable;

            base.ChangePlugin(fieldData);
        }

        internal override void JoinSymbol(XfdfFieldData fieldData)
        {
            var selectionChangable = this.ReadOnly;

            this.ReadOnly = false;

            // Unlike the FDF path, the value is assigned as given, without stripping a slash, and
            // the base method is not called.
            this.Value = fieldData.Value;

            this.ReadOnly = selectionChangable;
        }
	}
}
