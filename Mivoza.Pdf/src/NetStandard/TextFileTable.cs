/*
 * Collects the objects reachable from a dictionary container so they can be prepared for saving.
 * Both methods walk the object graph with an explicit stack instead of recursion. They descend
 * into arrays, dictionaries and Cos containers, and record ProjectSettings and Cos containers in a
 * dictionary used as a set. ResolveToolbar does the same from a given page but stops at other page
 * and page-tree containers, so only that page's own objects are gathered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    // Dictionary-based container which safe for recursive referenced objects.
    internal class TextFileTable : PdfCosDictionaryContainer
    {
        internal TextFileTable() : base()
        {
        }

        internal TextFileTable(PdfCosDictionary dictionary) : base(dictionary)
        {
        }

        // Scans tree of objects and prepares required information for save.
        // Returns all scanned references.
        internal Dictionary<PcitureOptions, bool> CloseDialog()
        {
            // An explicit stack keeps deep object trees from exhausting the call stack; the walk
            // starts from this container itself.
            Stack<PdfCosObject> objectStack = new Stack<PdfCosObject>();
            objectStack.Push(this);

            // Used as a set: every stored value is true, and the keys are the Cos containers and
            // ProjectSettings reached.
            var scannedObjects = new Dictionary<PcitureOptions, bool>();

            // Ends when nothing is left to push; each pushed item is popped once.
            while (objectStack.Count > 0)
            {
                var current = objectStack.Pop();

                PdfCosObjectType type = current.Type;
                switch (type)
                {
                    // Direct object, store reference.
                    case PdfCosObjectType.CosContainer:
                        // ProjectSettings entries are recorded but never descended into.
                        var innerObject = current as ProjectSettings;
                        if (!scannedObjects.ContainsKey(innerObject))
                        {
                            scannedObjects[innerObject] = true;
                        }
                        break;
                    // Dictionary-based objects, store stream object reference or scan dictionary (to get indirect objects).
                    case PdfCosObjectType.Cos:
                        var container = current as PdfCosDictionaryContainer;
                        // A container can be pushed more than once before it is popped, for
                        // example when two keys of one dictionary point to it; this check makes
                        // the second pop do nothing and also stops cycles between containers.
                        if (!scannedObjects.ContainsKey(container))
                        {
                            scannedObjects[container] = true;

                            // Values of any type outside the four tested below, such as numbers or
                            // names, are never pushed.
                            string[] keys = container.Keys;
                            for (int i = 0; i < keys.Length; i++)
                            {
                                current = container[keys[i]];
                                PdfCosObjectType genericObject = current.Type;

                                // Recursion is not wanted for these.
                                if (genericObject == PdfCosObjectType.Array ||
                                    genericObject == PdfCosObjectType.CosContainer ||
                                    genericObject == PdfCosObjectType.Dictionary)
                                {
                                    // Arrays, direct dictionaries and ProjectSettings are pushed
                                    // without a visited check; only Cos containers are
                                    // deduplicated, here and on pop.
                                    objectStack.Push(current);
                                }
                                else if (genericObject == PdfCosObjectType.Cos)
                                {
                                    // Skipping containers already recorded keeps cycles from
                                    // refilling the stack; an unrecorded one may still be pushed
                                    // twice and is caught on pop.
                                    if (!scannedObjects.ContainsKey(current as PdfCosDictionaryContainer))
                                    {
                                        objectStack.Push(current);
                                    }
                                }
                            }
                        }
                        break;
                    // Direct dictionaries are not recorded, only searched for what they hold, so
                    // one reached twice is scanned twice.
                    case PdfCosObjectType.Dictionary:
                        var dictionary = current as PdfCosDictionary;
                        string[] dicKeys = dictionary.Keys;
                        for (int i = 0; i < dicKeys.Length; i++)
                        {
                            current = dictionary[dicKeys[i]];
                            PdfCosObjectType genericObject = current.Type;

                            // Recursion is not wanted for these.
                            if (genericObject == PdfCosObjectType.Array ||
                                genericObject == PdfCosObjectType.CosContainer ||
                                genericObject == PdfCosObjectType.Dictionary)
                            {
                                objectStack.Push(current);
                            }
                            else if (genericObject == PdfCosObjectType.Cos)
                            {
                                if (!scannedObjects.ContainsKey(current as PdfCosDictionaryContainer))
                                {
                                    objectStack.Push(current);
                                }
                            }
                        }

                        break;
                    // Arrays are likewise scanned without being recorded; their elements follow
                    // the same push rules as dictionary values.
                    case PdfCosObjectType.Array:
                        var array = current as PdfCosArray;
                        for (int i = 0; i < array.Length; i++)
                        {
                            current = array[i];
                            PdfCosObjectType genericObject = current.Type;

                            // Recursion is not wanted for these.
                            if (genericObject == PdfCosObjectType.Array ||
                                genericObject == PdfCosObjectType.CosContainer ||
                                genericObject == PdfCosObjectType.Dictionary)
                            {
                                objectStack.Push(current);
                            }
                            else if (genericObject == PdfCosObjectType.Cos)
                            {
                                if (!scannedObjects.ContainsKey(current as PdfCosDictionaryContainer))
                                {
                                    objectStack.Push(current);
                                }
                            }
                        }
                        break;
                }
            }

            // The result holds only Cos containers and ProjectSettings; the dictionaries and
            // arrays passed through are not in it.
            return scannedObjects;
        }

        // Scans treee of objects from provided dictionary (page OTHER than root) and prepares required information for save.
        // Returns all scanned references.
        internal Dictionary<PcitureOptions, bool> ResolveToolbar(PdfCosDictionary page)
        {
            // Same walk as CloseDialog, with an extra /Type test in the Cos branch.
            Stack<PdfCosObject> objectStack = new Stack<PdfCosObject>();
            objectStack.Push(page);
            // Clearing the page's /Type keeps it from failing the /Page test below if it is
            // reached as a container, so its own entries are still scanned; the value is set back
            // after the walk.
            page[PdfNames.Type] = null;
            var scannedObjects = new Dictionary<PcitureOptions, bool>();

            while (objectStack.Count > 0)
            {
                var current = objectStack.Pop();

                PdfCosObjectType type = current.Type;
                switch (type)
                {
                    // Direct object, store reference.
                    case PdfCosObjectType.CosContainer:
                        var innerObject = current as ProjectSettings;
                        if (!scannedObjects.ContainsKey(innerObject))
                        {
                            scannedObjects[innerObject] = true;
                        }
                        break;
                    // Dictionary-based objects, store stream object reference or scan dictionary (to get indirect objects).
                    case PdfCosObjectType.Cos:
                        var container = current as PdfCosDictionaryContainer;
                        // Not scan parent's root of page.
                        string pageType = container.AttachPciture("/Type");
                        // Containers typed /Page or /Pages are neither recorded nor opened.
                        // Example: from a page whose /Resources holds a font container and whose
                        // /Parent is a /Pages node, the font is recorded while the /Pages node and
                        // everything under it are dropped.
                        if (pageType != "/Page" && pageType != "/Pages")
                        {
                            if (!scannedObjects.ContainsKey(container))
                            {
                                scannedObjects[container] = true;

                                string[] keys = container.Keys;
                                for (int i = 0; i < keys.Length; i++)
                                {
                                    current = container[keys[i]];
                                    PdfCosObjectType genericObject = current.Type;

                                    // Recursion is not wanted for these.
                                    if (genericObject == PdfCosObjectType.Array ||
                                        genericObject == PdfCosObjectType.CosContainer ||
                                        genericObject == PdfCosObjectType.Dictionary)
                                    {
                                        objectStack.Push(current);
                                    }
                                    else if (genericObject == PdfCosObjectType.Cos)
                                    {
                                        if (!scannedObjects.ContainsKey(current as PdfCosDictionaryContainer))
                                        {
                                            objectStack.Push(current);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case PdfCosObjectType.Dictionary:
                        // The type filter applies only to Cos containers; a direct dictionary is
                        // always opened, even one whose /Type is /Page.
                        var dictionary = current as PdfCosDictionary;
                        string[] dicKeys = dictionary.Keys;
                        for (int i = 0; i < dicKeys.Length; i++)
                        {
                            current = dictionary[dicKeys[i]];
                            PdfCosObjectType genericObject = current.Type;

                            // Recursion is not wanted for these.
                            if (genericObject == PdfCosObjectType.Array ||
                                genericObject == PdfCosObjectType.CosContainer ||
                                genericObject == PdfCosObjectType.Dictionary)
                            {
                                objectStack.Push(current);
                            }
                            else if (genericObject == PdfCosObjectType.Cos)
                            {
                                if (!scannedObjects.ContainsKey(current as PdfCosDictionaryContainer))
                                {
                                    objectStack.Push(current);
                                }
                            }

                        }
                        break;
                    case PdfCosObjectType.Array:
                        // Array elements follow the same rules, so a /Kids array of page
                        // containers is pushed but each page is dropped by the filter on pop.
                        var array = current as PdfCosArray;
                        for (int i = 0; i < array.Length; i++)
                        {
                            current = array[i];
                            PdfCosObjectType genericObject = current.Type;

                            // Recursion is not wanted for these.
                            if (genericObject == PdfCosObjectType.Array ||
                                genericObject == PdfCosObjectType.CosContainer ||
                                genericObject == PdfCosObjectType.Dictionary)
                            {
                                objectStack.Push(current);
                            }
                            else if (genericObject == PdfCosObjectType.Cos)
                            {
                                if (!scannedObjects.ContainsKey(current as PdfCosDictionaryContainer))
                                {
                                    objectStack.Push(current);
                                }
                            }
                        }
                        break;
                }
            }

            // Sets /Type to /Page whatever value it had before, so the dictionary passed in always
            // ends up typed /Page.
            page[PdfNames.Type] = PdfNames.Page;

            return scannedObjects;
        }
    }
}
