/*
 * Builds a SetOCGState action whose /State array holds state names, each followed by the optional
 * content groups it applies to. AddState appends a name. AddOptionalContentGroup appends a group's
 * SearchPartition value, but refuses while the array is empty.
 */
using System;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics.OptionalContent;

namespace Mivoza.Pdf.Actions
{
    public class PdfSetOptionalContentGroupStateAction : PdfAction
    {
        public PdfSetOptionalContentGroupStateAction() : base()
        {
            this.CosAction[PdfNames.S] = PdfNames.SetOCGState;
            this.CosAction[PdfNames.State] = new PdfCosArray();
        }

        internal PdfSetOptionalContentGroupStateAction(PdfCosDictionary cosDictionary) : base(cosDictionary)
        {
        }

        public void AddState(string state)
        {
            // Only the exact strings ON, OFF and Toggle pass, so "on", "Off" or "TOGGLE" throw.
            if (state != "ON" && state != "OFF" && state != "Toggle")
            {
                throw new ArgumentOutOfRangeException("State can be only 'ON', 'OFF' or 'Toggle' (case sensitive)");
            }

            PdfCosArray stateArray = this.CosAction[PdfNames.State] as PdfCosArray;

            // Both methods recreate /State when it is missing, as when a loaded dictionary has
            // none.
            if (stateArray == null)
            {
                stateArray = new PdfCosArray();
                this.CosAction[PdfNames.State] = stateArray;
            }

            stateArray.Add(PdfNames.GetMatchingName("/" + state));
        }

        public void AddOptionalContentGroup(PdfOptionalContentGroup ocg)
        {
            if (ocg == null)
            {
                throw new ArgumentNullException("ocg");
            }

            PdfCosArray stateArray = this.CosAction[PdfNames.State] as PdfCosArray;

            if (stateArray == null)
            {
                stateArray = new PdfCosArray();
                this.CosAction[PdfNames.State] = stateArray;
            }

            // A group needs a state before it: after AddState("OFF") a group is accepted, and with
            // no state it throws.
            if (stateArray.Length == 0)
            {
                throw new InvalidOperationException("You must add a state before adding an optional content group.");
            }

            stateArray.Add(ocg.SearchPartition);
        }
    }
}
