/*
 * Wraps a structure tree root dictionary and keeps it in step with typed wrappers for the root
 * element, ID map, role map, class map and parent tree. A new tree starts with the type name, a
 * next key of 0 and an empty parent tree. A loaded tree wraps whichever entries are present and of
 * the expected type. The MapObjectReference overloads only record image, form and annotation
 * dictionaries against structure elements. RegisterStructureElementsInParentDocument later numbers
 * those objects, and the pages and forms with pending structure entries, then fills the parent
 * tree and stores the next free key. That method reads the document set through ParentDocument, so
 * that property must be set first.
 */
using System;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using System.Collections.Generic;
using Mivoza.Pdf.NetStandard;


namespace Mivoza.Pdf.LogicalStructure
{
	/// <summary>
	/// Represents document structure tree.
	/// </summary>
	public class PdfStructureTree
	{
        #region FIELDS

        /// <summary>
        /// Stores objects mapped to structure elements.
        /// </summary>
        Dictionary<PdfCosDictionary, PdfStructureElement> objectReferences;

        /// <summary>
        /// Stores dictionary.
        /// </summary>
        PdfCosDictionary dictionary;

        /// <summary>
        /// Stores parent document reference.
        /// </summary>
        PdfFixedDocument document;

        /// <summary>
        /// Stores root structure element.
        /// </summary>
        IPdfStructureElement rootStructureElement;

        /// <summary>
        /// Stores id map.
        /// </summary>
        PdfIdMap idMap;

        /// <summary>
        /// Stores parent tree.
        /// </summary>
        PdfTreeResourceRegistry parentTree;

        /// <summary>
        /// Stores role map.
        /// </summary>
        PdfRoleMap roleMap;

        /// <summary>
        /// Stores attribute class map.
        /// </summary>
        PdfAttributeClassMap attributeClassMap;

        #endregion

        #region CONSTRUCTORS

        /// <summary>
		/// Initializes new instance of PdfStructureTree class.
		/// </summary>
		public PdfStructureTree()
		{
			// The parent tree's COS object is stored under /ParentTree at once, so entries added
			// to the registry later are part of this dictionary. The root element and the three
			// maps stay null until their setters are used.
			dictionary = new PdfCosDictionaryContainer();
			dictionary["/Type"] = PdfNames.StructTreeRoot;
			dictionary["/ParentTreeNextKey"] = new PdfCosNumber(0);
			parentTree = new PdfTreeResourceRegistry();
			dictionary["/ParentTree"] = parentTree.CosObject;
			objectReferences = new Dictionary<PdfCosDictionary, PdfStructureElement>();
		}

		/// <summary>
		/// Initializes new instance of PdfStructureTree class.
		/// For internal use only.
		/// </summary>
		/// <param name="cosDictionary">Structure tree COS dictionary.</param>
		/// <param name="document">Parent document.</param>
		internal PdfStructureTree(PdfCosDictionary cosDictionary, PdfFixedDocument document)
		{
			this.dictionary = cosDictionary;
			objectReferences = new Dictionary<PdfCosDictionary, PdfStructureElement>();

			// /K may hold one root element as a dictionary or several as an array; any other type
			// leaves the root null.
			PdfCosObject kCosObj = cosDictionary["/K"];
			if (kCosObj != null)
			{
				PdfCosDictionary dictCosObj = kCosObj as PdfCosDictionary;
				if (dictCosObj != null)
				{
					rootStructureElement = new PdfStructureElement(dictCosObj, document);
				}
				else
				{
					PdfCosArray arrCosObj = kCosObj as PdfCosArray;
					if (arrCosObj != null)
					{
						rootStructureElement = new PdfStructureElementCollection(arrCosObj, document);
					}
				}
			}

			// Each optional entry is wrapped only when it is a dictionary. If /ParentTree is
			// absent, parentTree stays null until RegisterStructureElementsInParentDocument
			// creates it.
			PdfCosDictionary parentTreeCosObj = cosDictionary["/ParentTree"] as PdfCosDictionary;
			if (parentTreeCosObj != null)
			{
				parentTree = new PdfTreeResourceRegistry(parentTreeCosObj);
			}

			PdfCosDictionary idMapCosObj = cosDictionary["/IDTree"] as PdfCosDictionary;
			if (idMapCosObj != null)
			{
				idMap = new PdfIdMap(idMapCosObj, document);
			}

			PdfCosDictionary roleMapCosObj = cosDictionary["/RoleMap"] as PdfCosDictionary;
			if (roleMapCosObj != null)
			{
				roleMap = new PdfRoleMap(roleMapCosObj);
			}

			PdfCosDictionary attrClassMapCosObj = cosDictionary["/ClassMap"] as PdfCosDictionary;
			if (attrClassMapCosObj != null)
			{
				attributeClassMap = new PdfAttributeClassMap(attrClassMapCosObj);
			}

		}

        #endregion

        #region INTERNAL PROPERTIES

        /// <summary>
        /// Gets underlying COS dictionary.
        /// </summary>
        internal PdfCosDictionary CosDictionary
		{
			get
			{
				return dictionary;
			}
		}

		/// <summary>
		/// Gets or sets parent document for resource management.
		/// </summary>
		internal PdfFixedDocument ParentDocument
		{
			get
			{
				return document;
			}
			set
			{
				document = value;
			}
		}

		/// <summary>
		/// Gets parent tree.
		/// </summary>
		internal PdfTreeResourceRegistry ParentTree
		{
			get
			{
				return parentTree;
			}
		}

		/// <summary>
		/// Gets next available parent tree key.
		/// </summary>
		internal int ParentTreeKey
		{
			get
			{
				return dictionary.InsertDrive("/ParentTreeNextKey", 0);
			}
			set
			{
				// RegisterStructureElementsInParentDocument reads this key once at its start and
				// writes the advanced counter back through this setter at its end.
				dictionary["/ParentTreeNextKey"] = new PdfCosNumber(value);
			}
		}

		#endregion

		#region PUBLIC PROPERTIES

		/// <summary>
		/// Gets or set root element.
		/// </summary>
		public IPdfStructureElement StructureElements
		{
			get
			{
				return rootStructureElement;
			}
			set
			{
				// A single element becomes /K itself and gets this dictionary as its ParentObject.
				// For a collection, the array from ShowServer becomes /K, and both the collection
				// and every item point back to this dictionary. Any other non-null implementation
				// updates the field but leaves /K untouched.
				rootStructureElement = value;
                if (rootStructureElement != null)
                {
                    PdfStructureElement pdfStructElem = value as PdfStructureElement;
                    if (pdfStructElem != null)
                    {
                        dictionary["/K"] = pdfStructElem.CosDictionary;
                        pdfStructElem.ParentObject = dictionary;
                        return;
                    }
                    PdfStructureElementCollection pdfStructElemArray = value as PdfStructureElementCollection;
                    if (pdfStructElemArray != null)
                    {
                        dictionary["/K"] = pdfStructElemArray.ShowServer;
                        pdfStructElemArray.DisconnectServer = dictionary;
                        for (int i = 0; i < pdfStructElemArray.Count; i++)
                        {
                            pdfStructElemArray[i].ParentObject = dictionary;
                        }
                        return;
                    }
                }
                else
                {
                    dictionary["/K"] = null;
                }
            }
		}

		/// <summary>
		/// Gets or sets ID map.
		/// </summary>
		public PdfIdMap IdentifierMap
		{
			get
			{
				return idMap;
			}
			set
			{
				idMap = value;
				// This setter and the two map setters below follow one rule: a non-null map writes
				// its COS object into the matching entry, and null sets that entry to null.
				dictionary["/IDTree"] = idMap != null ? idMap.BuildBuilder : null;
			}
		}

		/// <summary>
		/// Gets or sets role map.
		/// </summary>
		public PdfRoleMap RoleMap
		{
			get
			{
				return roleMap;
			}
			set
			{
				roleMap = value;
				dictionary["/RoleMap"] = roleMap != null ? roleMap.UpdateRegistry : null;
			}
		}

		/// <summary>
		/// Gets or sets attribute class map.
		/// </summary>
		public PdfAttributeClassMap AttributeClassMap
		{
			get
			{
				return attributeClassMap;
			}
			set
			{
				attributeClassMap = value;
				dictionary["/ClassMap"] = attributeClassMap != null ? attributeClassMap.CosDictionary : null;
			}
		}

        #endregion

        #region PUBLIC METHODS

        /// <summary>
		/// Associates image with a structure element.
		/// </summary>
		/// <param name="image">Image object.</param>
		/// <param name="structureElement">Structure element.</param>
		public void MapObjectReference(PdfImage image, PdfStructureElement structureElement)
		{
            // The map is keyed by the object's COS dictionary, so mapping a dictionary that is
            // already a key replaces its earlier element instead of adding a second entry.
            objectReferences[image.CosDictionary] = structureElement;
		}

		/// <summary>
		/// Associates form xobject with a structure element.
		/// </summary>
		/// <param name="formXObject">Form XObject.</param>
		/// <param name="structureElement">Structure element.</param>
		public void MapObjectReference(PdfFormXObject formXObject, PdfStructureElement structureElement)
		{
            objectReferences[formXObject.CosDictionary] = structureElement;
		}

		/// <summary>
		/// Associates annotation with a structure element.
		/// </summary>
		/// <param name="annotation">Annotation.</param>
		/// <param name="structureElement">Structure element.</param>
		public void MapObjectReference(PdfAnnotation annotation, PdfStructureElement structureElement)
		{
            objectReferences[annotation.CosDictionary] = structureElement;
		}

		#endregion

		#region INTERNAL METHODS
		internal void RegisterStructureElementsInParentDocument()
		{
			// A loaded tree without a /ParentTree gets an empty registry here, and it is attached
			// to the dictionary before any entries are added.
			if (parentTree == null)
			{
				parentTree = new PdfTreeResourceRegistry();
				dictionary["/ParentTree"] = parentTree.CosObject;
			}
			// Worked example: with a next key of 5 and two mapped objects, the objects get
			// /StructParent 5 and 6. The pages then start at 7, and the final counter becomes the
			// new next key.
			int counter = ParentTreeKey;
			
			foreach (KeyValuePair<PdfCosDictionary, PdfStructureElement> kvp in objectReferences)
			{
				kvp.Key["/StructParent"] = new PdfCosNumber(counter);
                parentTree.AddTreeResource(counter, kvp.Value.CosDictionary);
				counter++;
			}

			// Pages are handled in index order, and each consumes a key only when it needs a new
			// /StructParents.
			for (int i = 0; i < document.Pages.Count; i++)
			{
				PdfPage page = document.Pages[i];
				HandlePage(page.CosDictionary, ref counter);
			}
			ParentTreeKey = counter;
		}

        private void HandlePage(PdfCosDictionary pageDic, ref int counter)
        {
            // Pending entries are a flat array of pairs: a number key at each even index and its
            // value at the next index. The array length must therefore be even and every even
            // entry a number. The entry is cleared first so these pairs are not processed again.
            PdfCosArray pageStructParents = pageDic[FlateWriter.xfsStructureElements] as PdfCosArray;
            if (pageStructParents != null)
            {
                pageDic[FlateWriter.xfsStructureElements] = null;

                // A page or form that already has /StructParents reuses its value, so the new
                // pairs merge into the array already in the parent tree. Otherwise it takes the
                // current counter and advances it.
                int structParents = -1;
                if (pageDic["/StructParents"] == null)
                {
                    structParents = counter++;
                    pageDic["/StructParents"] = new PdfCosNumber(structParents);
                }
                else
                {
                    structParents = pageDic.InsertDrive("/StructParents", 0);
                }

                // If the key has no array yet, a fresh one is built. Each pair is stored at its
                // key position through SplitStore, and the array is then registered under the key
                // again.
                PdfCosObject cosObj = parentTree.GetTreeResource(structParents);
                PdfCosArray structParentsArray = cosObj as PdfCosArray;
                if (structParentsArray == null)
                {
                    structParentsArray = new PdfCosArray();
                }
                for (int i = 0; i < pageStructParents.Length; i += 2)
                {
                    PdfCosNumber key = pageStructParents[i] as PdfCosNumber;
                    structParentsArray.SplitStore((int)key.Value, pageStructParents[i + 1], true);
                }
                parentTree.AddTreeResource(structParents, structParentsArray);
            }

            // Form XObjects in the resources are handled recursively with the same counter by
            // reference, so their keys stay unique. For example, a page taking 7 leaves 8 for a
            // form inside it that needs a new /StructParents.
            if (pageDic["/Resources"] is PdfCosDictionary resources)
            {
                if (resources["/XObject"] is PdfCosDictionary XObject)
                {
                    string[] keys = XObject.Keys;
                    foreach (string key in keys)
                    {
                        if (XObject[key] is PdfCosDictionary value)
                        {
                            if (value.GetKeyValueAsString(PdfNames.Subtype, "") == PdfNames.Form.Value)
                            {
                                HandlePage(value, ref counter);
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
