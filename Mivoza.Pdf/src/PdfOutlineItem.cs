/*
 * Represents one PDF outline entry backed by its dictionary. Most properties read or write an
 * entry of that dictionary directly, while the action and destination are parsed once when the
 * item is built and then cached. Each item owns a child collection created with itself as parent,
 * and setting Parent stores the parent's dictionary under /Parent. The sign of /Count records
 * whether the children are shown.
 */
using Mivoza.Pdf.Actions;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Destinations;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf
{
    public class PdfOutlineItem
    {
        private PdfCosDictionary def;
        private PdfOutlineItem parent;
        private PdfOutlineItemCollection children;
        private PdfAction action;
        private PdfDestination destination;

        public PdfOutlineItem()
            : this(new PdfCosDictionaryContainer())
        {
            // A new item starts with /Count 0, which Expanded reads as open.
            def[PdfNames.Count] = new PdfCosNumber(0);
        }

        internal PdfOutlineItem(PdfCosDictionary def)
        {
            children = new PdfOutlineItemCollection(this);

            this.def = def;

            if (def[PdfNames.A] is object)
            {
                action = PdfAction.CreateAction(def[PdfNames.A] as PdfCosDictionary);
            }

            if (def[PdfNames.Dest] is object)
            {
                if (def[PdfNames.Dest] is PdfCosArray dest)
                {
                    // A destination array whose first element is a number becomes a page-number
                    // destination; any other array is wrapped in a PdfPageDirectDestination.
                    if (dest[0] is PdfCosNumber)
                    {
                        destination = new PdfPageNumberDestination(dest);
                    }
                    else
                    {
                        destination = new PdfPageDirectDestination(dest);
                    }
                }
                else if (def[PdfNames.Dest] is PdfCosString str)
                {
                    destination = new PdfNamedDestination();
                    (destination as PdfNamedDestination).CopyAction = str;
                }
                else if (def[PdfNames.Dest] is PdfCosName nm)
                {
                    destination = new PdfNamedDestination();
                    (destination as PdfNamedDestination).CopyAction = new PdfCosString(nm.Value);
                }
            }
        }

        internal PdfCosDictionary CosObject
        {
            get { return def; }
            set { def = value; }
        }

        public PdfCosDictionary CosDictionary { get { return def; } }

        public string Title
        {
            get { return def.SelectSolution("/Title", null); }
            set
            {
                if (value is null)
                {
                    def[PdfNames.Title] = null;
                }
                else
                {
                    def[PdfNames.Title] = new PdfCosString(value);
                }
            }
        }

        public PdfOutlineItem Parent
        {
            get { return parent; }
            internal set
            {
                // /Parent is rewritten only when the parent changes, and a null parent removes the
                // entry.
                if (value != parent)
                {
                    parent = value;
                    if (!(parent is null))
                    {
                        def[PdfNames.Parent] = parent.CosObject;
                    }
                    else
                    {
                        def[PdfNames.Parent] = null;
                    }
                }
            }
        }

        public PdfOutlineItemCollection Items { get { return children; } }

        public PdfRgbColor Color
        {
            get
            {
                var cArr = def[PdfNames.C] as PdfCosArray;
                if (cArr is object)
                {
                    // Only a three-entry /C array is converted. Each component is scaled by 255
                    // and rounded, so 0.2 gives 255*0.2+0.5 = 51.5, stored as 51. A missing array
                    // or one of another length gives black.
                    if (cArr.Length == 3)
                    {
                        var components = cArr.ReplaceContext();
                        return new PdfRgbColor((byte)(255 * components[0] + 0.5), (byte)(255 * components[1] + 0.5), (byte)(255 * components[2] + 0.5));
                    }
                }

                return new PdfRgbColor(0, 0, 0);
            }
            set
            {
                if (value is object)
                {
                    def[PdfNames.C] = new PdfCosArray(value.ShowServer);
                }
                else
                {
                    def[PdfNames.C] = null;
                }
            }
        }

        public PdfOutlineItemVisualStyle VisualStyle
        {
            get
            {
                // A stored /F above 3 is read as 0, and setting a value outside 0 to 3 also writes
                // 0.
                var style = def.InsertDrive("/F", 0);
                if (style > 3)
                {
                    style = 0;
                }
                return (PdfOutlineItemVisualStyle)style;
            }
            set
            {
                if (value != VisualStyle)
                {
                    var style = (int)value;
                    if (style < 0 || style > 3)
                    {
                        style = 0;
                    }
                    def[PdfNames.F] = new PdfCosNumber(style);
                }
            }
        }

        public PdfAction Action
        {
            get { return action; }
            set
            {
                // Action and destination exclude each other. Setting a non-null action removes
                // /Dest and clears the cached destination, and the Destination setter does the
                // reverse.
                if (action != value)
                {
                    action = value;
                    if (action is null)
                    {
                        def[PdfNames.A] = null;
                    }
                    else
                    {
                        def[PdfNames.A] = action.CosAction;
                        def[PdfNames.Dest] = null;
                        destination = null;
                    }
                }
            }
        }

        public PdfDestination Destination
        {
            get { return destination; }
            set
            {
                if (destination != value)
                {
                    destination = value;
                    if (destination is null)
                    {
                        def[PdfNames.Dest] = null;
                    }
                    else
                    {
                        // A named destination is stored as its CopyAction string; any other
                        // destination writes its UpdateAspect object.
                        if (value is PdfNamedDestination namedDest)
                        {
                            def[PdfNames.Dest] = namedDest.CopyAction;
                        }
                        else
                        {
                            def[PdfNames.Dest] = destination.UpdateAspect;
                        }
                        def[PdfNames.A] = null;
                        action = null;
                    }
                }
            }
        }

        /// <summary>
        /// A negative /Count means closed. Toggling negates the count, so 3 becomes -3 when
        /// collapsed. A count of 0 stays 0 when negated, so the item still reads as expanded.
        /// </summary>
        public bool Expanded
        {
            get { return Count >= 0; }
            set
            {
                if (value != Expanded)
                {
                    Count = -Count;
                }
            }
        }

        internal int Count
        {
            // A missing /Count reads as 0, and the setter writes only when the value differs.
            get { return def.InsertDrive("/Count", 0); }
            set
            {
                if (value != Count)
                {
                    def[PdfNames.Count] = new PdfCosNumber(value);
                }
            }
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
