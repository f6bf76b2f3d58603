/*
 * Wraps one structure element dictionary and keeps typed mirrors of its parent, children, page,
 * references, attributes and class names next to the raw entries. Setters update the mirror field
 * and the matching dictionary key together, and setting null removes the key. The internal
 * constructor rebuilds an element from an existing dictionary: it registers itself with the
 * document, resolves its page, then loads children through AllocateAspect. AllocateAspect turns
 * each child entry into a content identifier, a reference or a nested element and recurses, so a
 * whole subtree is loaded eagerly. Children and AppendChild link child elements back by writing
 * their P key.
 */
using System.ComponentModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>Represents logical structure element.</summary>
    public class PdfStructureElement : IPdfStructureElement, IPdfStructureElementContent
    {
        private PdfCosDictionary cosDictionary;
        private PdfStructureElement parent;
        private IPdfStructureElementContent children;
        private PdfPage page;
        private PdfStructureElementCollection references;
        private PdfStructureElementAttributeCollection attributes;
        private PdfAttributeClassCollection classNames;
        /// <summary>
        /// Kept only in this field; it is never written to the dictionary.
        /// </summary>
        private bool generateMarkedContentSequence = true;

        /// <summary>Creates a new instance of the <see cref="PdfStructureElement"/> class.</summary>
        public PdfStructureElement()
        {
            // A new element starts with its own dictionary typed as StructElem. S, P, K and the
            // other keys are added only as properties are set.
            cosDictionary = new PdfCosDictionaryContainer();
            cosDictionary[PdfNames.Type] = PdfNames.StructElem;
        }

        /// <summary>Creates a new instance of the <see cref="PdfStructureElement"/> class.</summary>
		public PdfStructureElement(string type)
            : this()
        {
            Type = type;
        }

        internal PdfStructureElement(PdfCosDictionary structureElementDictionary, PdfFixedDocument document)
        {
            cosDictionary = structureElementDictionary;
            // Registers this wrapper in the document's SortPath map, keyed by its dictionary,
            // before any children are loaded.
            document.SortPath[structureElementDictionary] = this;

            var pageDictionary = structureElementDictionary[PdfNames.Pg] as PdfCosDictionary;
            // The page is matched by dictionary identity against the document's pages. A missing
            // or unknown Pg yields -1 and leaves page null.
            var pageIndex = document.Pages.IndexOf(pageDictionary);

            if (pageIndex != -1)
            {
                page = document.Pages[pageIndex];
            }

            //parent is setted by container
            LoadChildren(structureElementDictionary, document);

            // References, attributes and class names are wrapped only when present in the expected
            // form. Otherwise these fields stay null and the matching properties return null.
            var referenceCollectionArray = structureElementDictionary[PdfNames.Ref] as PdfCosArray;
            if (referenceCollectionArray != null)
            {
                references = new PdfStructureElementCollection(referenceCollectionArray, document);
            }

            var attributeCollectionArray = structureElementDictionary[PdfNames.A] as PdfCosArray;
            if (attributeCollectionArray != null)
            {
                attributes = new PdfStructureElementAttributeCollection(attributeCollectionArray);
            }

            // C may hold an array of class names or a single name, and both forms are wrapped. Any
            // other value leaves classNames null.
            var classNameCollectionArray = structureElementDictionary[PdfNames.C] as PdfCosArray;
            if (classNameCollectionArray != null)
            {
                classNames = new PdfAttributeClassCollection(classNameCollectionArray);
            }
            else
            {
                var classNameCollectionName = structureElementDictionary[PdfNames.C] as PdfCosName;

                if (classNameCollectionName != null)
                {
                    classNames = new PdfAttributeClassCollection(classNameCollectionName);
                }
            }
        }


        /// <summary>Gets the internal Cos object (for internal use).</summary>
        public PdfCosDictionary CosDictionary
        {
            get
            {
                return cosDictionary;
            }
        }

        /// <summary>Gets the parent of the structure element. </summary>
        public PdfStructureElement Parent
        {
            get { return parent; }
            // Setting the parent also writes P in this element's dictionary, pointing at the
            // parent's dictionary, or removes P when the value is null.
            internal set
            {
                parent = value;
                cosDictionary[PdfNames.P] = parent != null ? parent.CosDictionary : null;
            }
        }

        /// <summary>
        /// Gives raw access to P for collections that hold a non-element parent. Setting it clears
        /// the typed parent, so Parent then returns null even though P is present.
        /// </summary>
        internal PdfCosObject ParentObject
        {
            get
            {
                return cosDictionary[PdfNames.P];
            }
            set
            {
                parent = null;
                cosDictionary[PdfNames.P] = value;
            }
        }

        /// <summary>Gets the internal Cos object (for internal use).</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfCosObject CosContent
        {
            get
            {
                return cosDictionary;
            }
        }

        /// <summary>Gets or sets the child of the structure element. </summary>
        public IPdfStructureElementContent Children
        {
            get { return children; }
            // K is rewritten from the content's CosContent on every assignment, and then child
            // elements are linked back to this element.
            set
            {
                children = value;
                cosDictionary[PdfNames.K] = children != null ? children.CosContent : null;

                // A single child element is linked and the setter returns, since it cannot also be
                // a collection.
                var childStructureElement = children as PdfStructureElement;

                if (childStructureElement != null)
                {
                    childStructureElement.Parent = this;
                    return;
                }

                // For a collection, the collection itself and each element in it get this element
                // as parent. Marked content identifiers, marked content references and object
                // references in it are not linked.
                var childrenCollection = value as PdfStructureElementContentCollection;

                if (childrenCollection != null)
                {
                    childrenCollection.ParentStructureElement = this;

                    for (var i = 0; i < childrenCollection.Count; i++)
                    {
                        childStructureElement = childrenCollection[i] as PdfStructureElement;

                        if (childStructureElement != null)
                        {
                            childStructureElement.Parent = this;
                        }

                    }
                }
            }
        }


        /// <summary>Gets or sets the associated page of the structure element.</summary>
        public PdfPage Page
        {
            get { return page; }
            set
            {
                page = value;
                cosDictionary[PdfNames.Pg] = page != null ? page.CosDictionary : null;
            }
        }

        /// <summary>Gets or sets the structure element type (e.g. P, H1, Sect).</summary>
        public string Type
        {
            get
            {
                // An absent S key defaults to a bare slash, so after stripping the result is an
                // empty string. A stored /H1 reads back as H1.
                var stringRet = cosDictionary.GetKeyValueAsString(PdfNames.S, "/");

                if (stringRet.StartsWith("/"))
                {
                    stringRet = stringRet.Substring(1);
                }

                stringRet = PdfSyntaxHelper.UnescapeName(stringRet);

                return stringRet;
            }
            set
            {
                // Null or empty removes S instead of writing an empty name.
                if (string.IsNullOrEmpty(value))
                {
                    cosDictionary[PdfNames.S] = null;
                    return;
                }

                value = value.Trim(); //trim

                // For example, " H1 " is trimmed to H1 and prefixed to /H1 before escaping. A
                // value that already starts with a slash is not prefixed again.
                if (!value.StartsWith("/"))
                {
                    value = "/" + value; //prefix
                }

                // Escaping runs after the slash is added, so the prefix is part of the string
                // passed to EscapeName.
                value = PdfSyntaxHelper.EscapeName(value, true); //swap invalid charachters for their expanded form

                cosDictionary[PdfNames.S] = new PdfCosName(value);
            }
        }

        /// <summary>Gets or sets the optional structure element identifier, which specifies content that can be referenced by other structure elements and annotations.</summary>
        public string ID
        {
            get
            {
                return cosDictionary.GetKeyValueAsString(PdfNames.ID, null);
            }
            set
            {
                // ID, Title, Language, AlternateDescription and ExpandedForm treat an empty string
                // like null and remove the key. ActualText, PhoneticAlphabet and Phoneme remove
                // only on null and store an empty string as given.
                cosDictionary[PdfNames.ID] = string.IsNullOrEmpty(value) ? null : new PdfCosString(value);
            }
        }

        /// <summary>Gets or sets the structure element content associated with other structure elements.</summary>
        public PdfStructureElementCollection References
        {
            get { return references; }
            set
            {
                references = value;
                // The collection's own array is stored under Ref, as Attributes does under A, so
                // later inserts or removals in the collection show up in the dictionary.
                cosDictionary[PdfNames.Ref] = references == null ? null : references.ShowServer;
            }
        }

        /// <summary>Gets or sets the collection of attribute objects associated with the structure element.</summary>
        public PdfStructureElementAttributeCollection Attributes
        {
            get
            {
                return attributes;
            }
            set
            {
                attributes = value;
                cosDictionary[PdfNames.A] = attributes == null ? null : attributes.UpdateRegistry;
            }
        }

        /// <summary>Gets or sets the collection of class names.</summary>
        public PdfAttributeClassCollection ClassNames
        {
            get
            {
                return classNames;
            }
            set
            {
                classNames = value;
                cosDictionary[PdfNames.C] = classNames == null ? null : classNames.BuildBuilder;
            }
        }

        /// <summary>Gets or sets the integer revision number.</summary>
        public int Revision
        {
            get
            {
                // An absent R reads as 0. The setter removes R for negative values, so only 0 and
                // above are stored.
                return cosDictionary.InsertDrive(PdfNames.R, 0);
            }
            set
            {
                cosDictionary[PdfNames.R] = value < 0 ? null : new PdfCosNumber(value);
            }
        }

        /// <summary>Gets or sets the title of the structure element</summary>
        public string Title
        {
            get
            {
                return cosDictionary.GetKeyValueAsString(PdfNames.T, null);
            }
            set
            {
                cosDictionary[PdfNames.T] = string.IsNullOrEmpty(value) ? null : new PdfCosString(value);
            }
        }

        /// <summary>Gets or sets a language identifier specifying the natural language for all text in the structure element except where overridden by language specifications for nested structure elements or marked content.</summary>
        public string Language
        {
            get
            {
                return cosDictionary.GetKeyValueAsString(PdfNames.Lang, null);
            }
            set
            {
                cosDictionary[PdfNames.Lang] = string.IsNullOrEmpty(value) ? null : new PdfCosString(value);
            }
        }

        /// <summary>Gets or sets the alternate description.</summary>
        public string AlternateDescription
        {
            get
            {
                return cosDictionary.GetKeyValueAsString(PdfNames.Alt, null);
            }
            set
            {
                cosDictionary[PdfNames.Alt] = string.IsNullOrEmpty(value) ? null : new PdfCosString(value);
            }
        }

        /// <summary>Gets or sets the expanded form.</summary>
        public string ExpandedForm
        {
            get
            {
                return cosDictionary.GetKeyValueAsString(PdfNames.E, null);
            }
            set
            {
                cosDictionary[PdfNames.E] = string.IsNullOrEmpty(value) ? null : new PdfCosString(value);
            }
        }

        /// <summary>Gets or sets the text which is an exact replacement for the structure element. </summary>
        public string ActualText
        {
            get
            {
                return cosDictionary.GetKeyValueAsString(PdfNames.ActualText, null);
            }
            set
            {
                cosDictionary[PdfNames.ActualText] = value == null ? null : new PdfCosString(value);
            }
        }

        /// <summary>Gets or sets the phonetic alphabet.</summary>
        public string PhoneticAlphabet
        {
            get
            {
                return cosDictionary.GetKeyValueAsString(PdfNames.PhoneticAlphabet, null);
            }
            set
            {
                cosDictionary[PdfNames.PhoneticAlphabet] = value == null ? null : new PdfCosString(value);
            }
        }

        /// <summary>Gets or sets the phoneme.</summary>
        public string Phoneme
        {
            get
            {
                return cosDictionary.GetKeyValueAsString(PdfNames.Phoneme, null);
            }
            set
            {
                cosDictionary[PdfNames.Phoneme] = value == null ? null : new PdfCosString(value);
            }
        }

        /// <summary>Gets or sets generation of the marked content sequence. (default value: true) </summary>
		public bool GenerateMarkedContentSequence
        {
            get { return generateMarkedContentSequence; }
            set { generateMarkedContentSequence = value; }
        }

        /// <summary>Adds the specified child structure element content to the end of the children.</summary>
        public void AppendChild(IPdfStructureElementContent child)
        {
            // With no children, the new child becomes the sole child directly, so K holds that
            // object itself rather than a one-item array.
            if (Children == null)
            {
                Children = child;
                return;
            }

            var collection = children as PdfStructureElementContentCollection;

            // When the one existing child is not a collection, it is moved into a new collection
            // that then replaces Children. This rewrites K and re-links the existing child, so
            // appending A and then B ends with A and B in one collection in that order.
            if (collection == null)
            {
                collection = new PdfStructureElementContentCollection();
                collection.Add(Children);
                Children = collection;
            }

            // The child is added after the collection has been assigned to Children, so the
            // collection already has this element as ParentStructureElement when the child
            // arrives.
            collection.Add(child);

        }

        private void LoadChildren(PdfCosDictionary structureElementDictionary, PdfFixedDocument document)
        {
            // An array in K becomes a content collection built against this element. Any other
            // value goes through AllocateAspect, which yields null when K is absent.
            var childrenCollectionArray = structureElementDictionary[PdfNames.K] as PdfCosArray;

            if (childrenCollectionArray != null)
            {
                // The field is assigned directly rather than through Children, so the loaded K
                // entry is left as it is.
                children = new PdfStructureElementContentCollection(this, childrenCollectionArray, document);
                return;
            }

            children = AllocateAspect(this, structureElementDictionary[PdfNames.K], document);
        }

        /// <summary>
        /// Maps one K entry to content. A number becomes a marked content sequence identifier. A
        /// dictionary with Type /MCR or /OBJR becomes a marked content reference or an object
        /// reference, and any other dictionary becomes a nested element. Anything else, including
        /// null, returns null.
        /// </summary>
        internal static IPdfStructureElementContent AllocateAspect(PdfStructureElement parentElement, PdfCosObject childContent, PdfFixedDocument document) //static
        {
            IPdfStructureElementContent rv = null;

            var childContentAsMarkedContentSequenceIdentifier = childContent as PdfCosNumber;

            if (childContentAsMarkedContentSequenceIdentifier != null)
            {
                rv = new PdfMarkedContentSequenceIdentifier(childContentAsMarkedContentSequenceIdentifier);
            }
            else
            {
                var childContentAsCosDictionary = childContent as PdfCosDictionary;

                if (childContentAsCosDictionary != null)
                {
                    var childType = childContentAsCosDictionary.GetKeyValueAsString(PdfNames.Type, "");

                    if (childType == "/MCR")
                    {
                        rv = new PdfMarkedContentReference(childContentAsCosDictionary, document);
                    }
                    else if (childType == "/OBJR")
                    {
                        rv = new PdfObjectReference(childContentAsCosDictionary);
                    }
                    else
                    {
                        // Building the nested element loads its own children, so the recursion
                        // covers the whole subtree. Setting Parent afterwards writes the child's P
                        // as parentElement's dictionary.
                        rv = new PdfStructureElement(childContentAsCosDictionary, document);
                        ((PdfStructureElement)rv).Parent = parentElement;
                    }
                }
            }

            return rv;
        }
    }
}
