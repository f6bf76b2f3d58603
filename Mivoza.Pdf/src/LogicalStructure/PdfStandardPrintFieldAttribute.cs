/*
 * Exposes a print-field attribute object as typed properties over the Cos dictionary that the base
 * class owns. Every getter reads the dictionary on each call and every setter writes it at once,
 * so the object keeps no state of its own. Role and Checked translate between enum members and the
 * name values stored in the dictionary.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>Represents standard print field attribute.</summary>
	public class PdfStandardPrintFieldAttribute : PdfStructureElementAttribute
    {
        /// <summary>Creates a new instance of the <see cref="PdfStandardPrintFieldAttribute"/> class.</summary>
        public PdfStandardPrintFieldAttribute()
        {
            // Sets the dictionary's owner key O to the print-field name at creation, so a new
            // attribute is already identified before any property is set.
            CosDictionary[PdfNames.O] = PdfNames.PrintField;
        }

        /// <summary>Gets or sets a label suitable for presentation in a user interface.</summary>
        public string Description
        {
            // An absent key reads back as an empty string, while setting null removes the key.
            get { return CosDictionary.GetKeyValueAsString(PdfNames.Desc, ""); }
            set { CosDictionary[PdfNames.Desc] = value == null ? null : new PdfCosString(value); }
        }

        /// <summary>Gets or sets the role of the field within the document in a role value constant.</summary>
        public PdfStandardPrintFieldRole Role
        {
            get
            {
                var rv = PdfStandardPrintFieldRole.NotSet;

                // The stored name is compared with its leading slash. An absent key, or any name
                // outside these five, leaves the result at NotSet.
                var x = CosDictionary.GetKeyValueAsString(PdfNames.Role, "");

                switch (x)
                {
                    case "/cb":
                        rv = PdfStandardPrintFieldRole.Checkbox;
                        break;
                    case "/rb":
                        rv = PdfStandardPrintFieldRole.Radiobutton;
                        break;
                    case "/pb":
                        rv = PdfStandardPrintFieldRole.Pushbutton;
                        break;
                    case "/tv":
                        rv = PdfStandardPrintFieldRole.Textbox;
                        break;
                    case "/lb":
                        rv = PdfStandardPrintFieldRole.Listbox;
                        break;
                }

                return rv;
            }
            set
            {
                string roleString = null;

                // NotSet, or any value not listed, leaves roleString null, so the assignment below
                // removes the Role key instead of writing a name.
                switch (value)
                {
                    case PdfStandardPrintFieldRole.Radiobutton:
                        roleString = "/rb";
                        break;

                    case PdfStandardPrintFieldRole.Checkbox:
                        roleString = "/cb";
                        break;

                    case PdfStandardPrintFieldRole.Pushbutton:
                        roleString = "/pb";
                        break;

                    case PdfStandardPrintFieldRole.Textbox:
                        roleString = "/tv";
                        break;

                    case PdfStandardPrintFieldRole.Listbox:
                        roleString = "/lb";
                        break;
                }

                CosDictionary[PdfNames.Role] = roleString == null ? null : new PdfCosName(roleString);
            }
        }

        /// <summary>Gets or sets the state of a field that is a button.</summary>
        public PdfStandardPrintFieldChecked Checked
        {
            get
            {
                // An absent key or an unrecognized name reads as Off, the same result as an
                // explicit /off.
                var rv = PdfStandardPrintFieldChecked.Off;

                var x = CosDictionary.GetKeyValueAsString(PdfNames.Checked, "");

                switch (x)
                {
                    case "/on":
                        rv = PdfStandardPrintFieldChecked.On;
                        break;
                    case "/off":
                        rv = PdfStandardPrintFieldChecked.Off;
                        break;
                    case "/neutral":
                        rv = PdfStandardPrintFieldChecked.Neutral;
                        break;
                }

                return rv;
            }
            set
            {
                // The enum member's name is lowercased and prefixed, so Neutral is written as
                // /neutral, which the getter maps back. This setter always writes a name and never
                // removes the key.
                CosDictionary[PdfNames.Checked] = new PdfCosName("/" + value.ToString().ToLower());
            }
        }
    }
}
