/*
 * Models a PDF named destination as a name key paired with a COS dictionary whose D entry holds
 * the explicit destination array. The public constructors create an empty dictionary and a name,
 * either the one supplied or one built from the current clock ticks. The internal constructor
 * wraps a dictionary read from a document and picks a page-number or page-object destination from
 * the first element of D. The owning collection reads the key and the dictionary through
 * CopyAction and CopyStream to keep its flat key/value array in step.
 */
using System;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Destinations
{
    /// <summary>
    /// Represents a PDF named destination.
    /// </summary>
    public class PdfNamedDestination : PdfDestination
    {
        PdfCosDictionary valuesPosition;
        /// <summary>
        /// The name key is either a COS string or a COS name, and Name reads and writes only these
        /// two kinds.
        /// </summary>
        PdfCosObject variableCache;
        PdfDestination variableLength;

        /// <summary>
        /// Initializes a new instance of named destination.
        /// </summary>
        public PdfNamedDestination()
        {
            // Drops the default array the base constructor built, since the explicit array lives
            // in the dictionary's D entry rather than in this object.
            UpdateAspect = null;
            variableCache = new PdfCosString(System.DateTime.Now.Ticks.ToString());
            valuesPosition = new PdfCosDictionaryContainer();
            type = PdfDestinationType.NamedDestination;
        }

        /// <summary>
        /// Initializes a new instance of named destination, and set destination name.
        /// </summary>
        /// <param name="name">PDF destination name.</param>
        public PdfNamedDestination(string name)
        {
            // Also rejects names made only of whitespace, such as "  ".
            if (name == null || name.Trim() == "")
            {
                throw new ArgumentNullException("name");
            }

            UpdateAspect = null;
            variableCache = new PdfCosString(name);
            valuesPosition = new PdfCosDictionaryContainer();
            type = PdfDestinationType.NamedDestination;
        }

        internal PdfNamedDestination(PdfCosDictionary lastVariable)
        {
            UpdateAspect = null;
            valuesPosition = lastVariable;
            // A D value that is not an array leaves Destination null.
            PdfCosArray cosObject = lastVariable[PdfNames.D] as PdfCosArray;
            if (cosObject != null)
            {
                // A number in the first slot means a page index, as in [0 /Fit]; anything else is
                // taken as a page reference.
                if ((cosObject[0] as PdfCosNumber) != null) { variableLength = new PdfPageNumberDestination(cosObject); }
                else { variableLength = new PdfPageDirectDestination(cosObject); }
            }
            type = PdfDestinationType.NamedDestination;
        }

        internal PdfCosDictionary CopyStream
        {
            get { return valuesPosition; }
        }

        internal PdfCosObject CopyAction
        {
            get { return variableCache; }
            set { variableCache = value; }
        }

        /// <summary>
        /// Represents destination name.
        /// </summary>
        public string Name
        {
            get
            {
                // Falls back to an empty string when the key is neither a string nor a name.
                string result = "";
                var type = variableCache.Type;
                if (type == PdfCosObjectType.String)
                {
                    result = (variableCache as PdfCosString).Value;
                }
                else if (type == PdfCosObjectType.Name) { result = (variableCache as PdfCosName).Value; }
                return result;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("Name");
                }
                // Keeps the key's COS type; a key of any other type ignores the new value.
                switch (variableCache.Type)
                {
                    case PdfCosObjectType.String:
                        (variableCache as PdfCosString).Value = value;
                        break;
                    case PdfCosObjectType.Name:
                        (variableCache as PdfCosName).Value = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Represents destination points to page.
        /// </summary>
        public PdfDestination Destination
        {
            get { return variableLength; }
            set
            {
                if (value == null) { throw new ArgumentNullException("Destination"); }
                variableLength = value;
                // Replaces the D entry with the new destination's array, so the dictionary written
                // out names the chosen target.
                valuesPosition[PdfNames.D] = variableLength.UpdateAspect as PdfCosObject;
            }
        }
    }
}
