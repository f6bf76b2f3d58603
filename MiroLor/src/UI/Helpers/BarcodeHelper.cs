/*
 * Collects the run of consecutive barcode fields that starts at a given field, so that a scanner
 * screen can fill them in one pass, and applies the scanned values when that screen returns. One
 * GetBarcodeFields overload walks draw positions by tab index, with return index as a fallback.
 * The other walks data-layout positions, flattened from standalone positions and sections, in list
 * order. Both return an empty list when the starting field is not a barcode; otherwise the list
 * starts with that field. ActivityResultFunc reads the pairs back from the result intent and sends
 * each value into the calculation of the field with the matching name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Shared.Types;
using MiroLor.UI.Controls.FormView;
using MiroLor.UI.Activities;
using Newtonsoft.Json;
using MiroLor.UI.Fragments;
using MiroLor.UI.Adapters;

namespace MiroLor.UI.Helpers
{
    /// <summary>
    /// The barcode helper class is responsible 
    /// for populating the barcoe scnanner activity
    /// and handling the intent return data
    /// </summary>
    public class BarcodeHelper
    {
        /// <summary>
        /// Gets the barcode fields given a template
        /// </summary>
        /// <returns>The barcode fields.</returns>
        /// <param name="current">Current.</param>
        /// <param name="drawPositions">Draw positions.</param>
        public static IList<FieldNameValuePair> GetBarcodeFields(DrawPosition current, IList<DrawPosition> drawPositions)
        {
            var barcodeFieldList = new List<FieldNameValuePair>();

            if (current.position.Field.Type != FieldType.Barcode)
                return barcodeFieldList;

            // Only visible fields, where a null Visible counts as visible, that have a tab index
            // take part, sorted ascending. The next list applies the same filter and sort by
            // return index.
            var tabIndexOrderedList = drawPositions.Where(x => (x.position.Visible == null || x.position.Visible == true) && x.position.TabIndex != null)
                                                    .OrderBy(x => x.position.TabIndex)
                                                    .ToList();
            var returnIndexOrderedList = drawPositions.Where(x => (x.position.Visible == null || x.position.Visible == true) && x.position.ReturnIndex != null)
                                                    .OrderBy(x => x.position.ReturnIndex)
                                                    .ToList();

            // The shared list is filled in place by recursion, one field per step.
            PopulateNextBarcodeList(current: current, tabIndexOrderedList: tabIndexOrderedList, returnIndexOrderedList: returnIndexOrderedList, barcodeFieldList: barcodeFieldList);
            return barcodeFieldList;
        }

        private static void PopulateNextBarcodeList(DrawPosition current, List<DrawPosition> tabIndexOrderedList, List<DrawPosition> returnIndexOrderedList, IList<FieldNameValuePair> barcodeFieldList)
        {
            // Each field reached is appended before its successor is sought, so the starting field
            // always comes first.
            barcodeFieldList.Add(new FieldNameValuePair(fieldName: current.position.Field.Name, fieldValue: current.position.FieldValue.Value, keyboard: current.position.Field.Keyboard));

            // The current field's TabIndex must have a value, or .Value throws
            // InvalidOperationException.
            var nextBarcodeField = GetNextBarcodeFieldInList(tabIndexOrderedList, current.position.TabIndex.Value);

            //after all items are returned with regards to tabindex, start using the return index.
            if (nextBarcodeField == null)
            {
                // The fallback searches the return-ordered list for an entry whose TabIndex equals
                // the current one and takes the entry after it.
                nextBarcodeField = GetNextBarcodeFieldInList(returnIndexOrderedList, current.position.TabIndex.Value);
            }

            // The name check ends the recursion if the fallback leads back to a field already
            // collected.
            if (nextBarcodeField == null || barcodeFieldList.Any(x => x.FieldName == nextBarcodeField.position.Field.Name))
                return;

            //keep going as long as next barcode field is present
            PopulateNextBarcodeList(current: nextBarcodeField, tabIndexOrderedList: tabIndexOrderedList, returnIndexOrderedList: returnIndexOrderedList, barcodeFieldList: barcodeFieldList);
        }

        /// <summary>
        /// Returns null when the tab index is not found, when it belongs to the last entry, or when
        /// the next entry is not a barcode; a non-barcode neighbour ends the chain and is not
        /// skipped. Example: with entries [1 barcode, 2 barcode, 3 text], tabIndex 1 yields entry 2
        /// and tabIndex 2 yields null.
        /// </summary>
        private static DrawPosition GetNextBarcodeFieldInList(List<DrawPosition> orderedList, int tabIndex)
        {
            var currentIndex = orderedList.FindIndex(x => x.position.TabIndex == tabIndex);
            if (currentIndex > -1)
            {
                if (orderedList.Count > currentIndex + 1)
                {
                    var nextDrawPosition = orderedList.ElementAt(currentIndex + 1);
                    if (nextDrawPosition != null && nextDrawPosition.position.Field.Type == FieldType.Barcode)
                        return nextDrawPosition;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the barcode fields.
        /// </summary>
        /// <returns>The barcode fields.</returns>
        /// <param name="current">Current.</param>
        /// <param name="dataLayoutPositionOrSection">Data layout positions or sections.</param>
        public static IList<FieldNameValuePair> GetBarcodeFields(Client.Core.ViewModels.DataLayoutPosition current, IList<DataLayoutPositionOrSection> dataLayoutPositionOrSection)
        {
            IList<FieldNameValuePair> barcodeFieldList = new List<FieldNameValuePair>();

            if (current.Field.Type != FieldType.Barcode)
                return barcodeFieldList;

			// Standalone positions come first in their original order, followed by the positions
			// of every section. Section fields therefore always come after all standalone ones,
			// wherever the section sat.
			var dataLayoutPosition = dataLayoutPositionOrSection.Where(x => x.Position != null).Select(x => x.Position).ToList();
            var dataLayoutPositionFromSection = dataLayoutPositionOrSection.Where(x => x.Section != null).Select(x => x.Section).SelectMany(x => x.DataLayoutPositions).ToList();

			dataLayoutPosition.AddRange(dataLayoutPositionFromSection);

			barcodeFieldList.Add(new FieldNameValuePair(fieldName: current.Field.Name, fieldValue: current.FieldValue.Value, keyboard: current.Field.Keyboard));

			PopulateNextBarcodeList(current: current, dataLayoutPositions: dataLayoutPosition, barcodeFieldList: barcodeFieldList);
            return barcodeFieldList;
        }

        private static void PopulateNextBarcodeList(DataLayoutPosition current, IList<DataLayoutPosition> dataLayoutPositions, IList<FieldNameValuePair> barcodeFieldList)
        {
            IList<DataLayoutPosition> layoutToEvaluate;
            // If current is not in the flattened list, scanning starts at the beginning of the
            // list instead of after current.
            var currentIndex = dataLayoutPositions.IndexOf(current);
            if (currentIndex == -1)
            {
                layoutToEvaluate = dataLayoutPositions;
            }
            else
            {
                layoutToEvaluate = dataLayoutPositions.Skip(currentIndex + 1).ToList();
            }
            // Appends barcode fields in order and stops at the first field that is not a barcode.
            // Example: after current, [barcode X, barcode Y, text Z, barcode W] adds X and Y only.
            for (var i = 0; i < layoutToEvaluate.Count(); i++)
            {
                var dataLayoutPosition = layoutToEvaluate[i];
                if (dataLayoutPosition.Field.Type != FieldType.Barcode)
                    break;

                barcodeFieldList.Add(new FieldNameValuePair(fieldName: dataLayoutPosition.Field.Name, fieldValue: dataLayoutPosition.FieldValue.Value, keyboard: dataLayoutPosition.Field.Keyboard));
            }
        }

        /// <summary>
        /// Activities the result func.
        /// </summary>
        /// <returns>The result func.</returns>
        /// <param name="activity">Activity.</param>
        /// <param name="data">Data.</param>
        public static async Task ActivityResultFunc(Activity activity, Intent data)
        {
            try
            {
                // Expects a JSON list of name/value pairs in the "MiroLor.Fields" extra. A missing
                // or malformed extra goes to the catch and is logged, not thrown.
                var fieldsWithData = JsonConvert.DeserializeObject<IList<FieldNameValuePair>>(data.GetStringExtra("MiroLor.Fields"));
                if (fieldsWithData == null)
                    return;

                // The activity must implement IGetFieldData or the cast throws. Values are sent
                // one at a time, each awaited before the next, so a failure on one pair skips the
                // rest.
                foreach (var item in fieldsWithData)
                {
                    await ((IGetFieldData)activity).GetFieldFromName(item.FieldName).SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(item.FieldValue));
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including JSON parse errors, are logged and not rethrown, so the
                // caller never sees a failure.
                Logger.LogException(ex);
            }
        }
    }
}
