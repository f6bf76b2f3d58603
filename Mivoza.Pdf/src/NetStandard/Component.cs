/*
 * Walks a graph of COS objects with an explicit stack instead of recursion, so deep nesting cannot
 * overflow the call stack. CollectObjects builds a list for one save context and lets each object
 * decide through DisableProject and ProcessObject whether it joins. CollectReachableObjects
 * gathers every Cos and CosContainer object reachable from this component. CollectPageObjects does
 * the same from one page dictionary without crossing into other page-tree nodes. Direct
 * dictionaries and arrays are only walked through; only Cos and CosContainer objects appear in any
 * result.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    internal class Component : PdfCosDictionaryContainer
    {
        internal Component() : base()
        {
        }

        internal Component(PdfCosDictionary lastVariable) : base(lastVariable)
        {
        }

        /// <summary>
        /// Walks depth-first in last-in-first-out order, so entries pushed from one container are
        /// popped in reverse. If Cos A enumerates Cos entries B then C, the list comes out A, C, B,
        /// with C's own children listed before B. Unlike the other two walks, this one keeps no
        /// visited set. Whether an object reached twice is added again is left to DisableProject
        /// and ProcessObject, which both receive the save context.
        /// </summary>
        internal LinkedList<IIndirectObject> CollectObjects(PdfSaveContext lastVariable)
        {
            Stack<PdfCosObject> stack = new Stack<PdfCosObject>();
            stack.Push(this);
            LinkedList<IIndirectObject> linkedList = new LinkedList<IIndirectObject>();

            while (stack.Count > 0)
            {
                PdfCosObject current = stack.Pop();

                // This check runs before the switch and only for Cos objects, keyed by the
                // context's SaveId. When it returns true, the object is neither added nor
                // descended into, which cuts off its whole subtree for this walk.
                if (current.Type == PdfCosObjectType.Cos && (current as PdfCosDictionaryContainer).DisableProject(lastVariable.SaveId))
                    continue;

                switch (current.Type)
                {
                    case PdfCosObjectType.CosContainer:
                    {
                        IndirectObjectContainer container = current as IndirectObjectContainer;
                        // A CosContainer is a leaf in this walk: it can join the list, but its
                        // content is never pushed.
                        if (container.ProcessObject(lastVariable))
                        {
                            // Objects are appended in the order they are popped, so the list
                            // follows the depth-first order described for this method.
                            LinkedListNode<IIndirectObject> node = linkedList.AddLast(container);
                        }
                        break;
                    }

                    case PdfCosObjectType.Cos:
                    {
                        PdfCosDictionaryContainer kvpSource = current as PdfCosDictionaryContainer;
                        // Children are pushed only when ProcessObject accepts the container, so a
                        // rejected Cos object also hides everything reachable only through it.
                        // Entries here come from DeleteDisk, where the other two walks use Keys
                        // and the string indexer.
                        if (kvpSource.ProcessObject(lastVariable))
                        {
                            LinkedListNode<IIndirectObject> node = linkedList.AddLast(kvpSource);

                            foreach (KeyValuePair<PdfCosName, PdfCosObject> kvp in kvpSource.DeleteDisk)
                            {
                                current = kvp.Value;

                                // Only Array, CosContainer, Cos and Dictionary values can contain
                                // further objects. Every other kind, such as names, numbers,
                                // strings or indirect references, is dropped here.
                                switch (current.Type)
                                {
                                    case PdfCosObjectType.Array:
                                    case PdfCosObjectType.CosContainer:
                                    case PdfCosObjectType.Cos:
                                    case PdfCosObjectType.Dictionary:
                                        stack.Push(current);
                                        break;

                                    default:
                                        break;
                                }
                            }
                        }
                        break;
                    }

                    // A direct dictionary never enters the list itself; it is opened only so that
                    // Cos and CosContainer objects nested in it are found.
                    case PdfCosObjectType.Dictionary:
                    {
                        PdfCosDictionary dic = current as PdfCosDictionary;
                        foreach (KeyValuePair<PdfCosName, PdfCosObject> kvp in dic.DeleteDisk)
                        {
                            current = kvp.Value;
                            switch (current.Type)
                            {
                                case PdfCosObjectType.Array:
                                case PdfCosObjectType.CosContainer:
                                case PdfCosObjectType.Cos:
                                case PdfCosObjectType.Dictionary:
                                    stack.Push(current);
                                    break;

                                default:
                                    break;
                            }
                        }
                        break;
                    }

                    // Elements are pushed from index 0 up to Length - 1, so the last element is
                    // popped and handled first.
                    case PdfCosObjectType.Array:
                    {
                        PdfCosArray arr = current as PdfCosArray;
                        for (int i = 0; i < arr.Length; i++)
                        {
                            current = arr[i];
                            switch (current.Type)
                            {
                                case PdfCosObjectType.Array:
                                case PdfCosObjectType.CosContainer:
                                case PdfCosObjectType.Cos:
                                case PdfCosObjectType.Dictionary:
                                    stack.Push(current);
                                    break;

                                default:
                                    break;
                            }
                        }
                        break;
                    }
                }
            }
            return linkedList;
        }

        /// <summary>
        /// Returns a dictionary used as a set: every value is true, and only the keys carry
        /// meaning. A Cos object is checked against the set both before it is pushed and again when
        /// it is popped. The second check matters because the same object can be pushed twice while
        /// still on the stack, for example when two elements of one array point to it.
        /// </summary>
        internal Dictionary<IIndirectObject, bool> CollectReachableObjects()
        {
            Stack<PdfCosObject> stack = new Stack<PdfCosObject>();
            stack.Push(this);
            Dictionary<IIndirectObject, bool> cosObjects = new Dictionary<IIndirectObject, bool>();

            while (stack.Count > 0)
            {
                PdfCosObject current = stack.Pop();

                switch (current.Type)
                {
                    // CosContainer objects are recorded but not opened, so their content is not
                    // walked. One reached several times is still recorded once.
                    case PdfCosObjectType.CosContainer:
                    {
                        IndirectObjectContainer container = current as IndirectObjectContainer;
                        if (!cosObjects.ContainsKey(container))
                        {
                            cosObjects[container] = true;
                        }
                        break;
                    }

                    case PdfCosObjectType.Cos:
                    {
                        PdfCosDictionaryContainer kvpSource = current as PdfCosDictionaryContainer;
                        if (!cosObjects.ContainsKey(kvpSource))
                        {
                            cosObjects[kvpSource] = true;
                            // The Cos object is marked before its children are read, so a child
                            // that points back to it finds it already in the set.
                            string[] keys = kvpSource.Keys;
                            for (int i = 0; i < keys.Length; i++)
                            {
                                current = kvpSource[keys[i]];
                                switch (current.Type)
                                {
                                    case PdfCosObjectType.Array:
                                    case PdfCosObjectType.CosContainer:
                                    case PdfCosObjectType.Dictionary:
                                        stack.Push(current);
                                        break;

                                    // A Cos child already in the set is not pushed. This is what
                                    // ends the walk on cycles through indirect dictionaries, such
                                    // as a page whose /Parent lists it again among its /Kids.
                                    case PdfCosObjectType.Cos:
                                    {
                                        if ((!(cosObjects.ContainsKey(current as PdfCosDictionaryContainer))))
                                        {
                                            stack.Push(current);
                                        }
                                        break;
                                    }

                                    default:
                                        break;
                                }
                            }
                        }
                        break;
                    }

                    // Direct dictionaries and arrays are not recorded in the set, so each one is
                    // walked again every time it is reached from a different parent.
                    case PdfCosObjectType.Dictionary:
                    {
                        PdfCosDictionary dic = current as PdfCosDictionary;
                        string[] keys = dic.Keys;
                        for (int i = 0; i < keys.Length; i++)
                        {
                            current = dic[keys[i]];
                            switch (current.Type)
                            {
                                case PdfCosObjectType.Array:
                                case PdfCosObjectType.CosContainer:
                                case PdfCosObjectType.Dictionary:
                                    stack.Push(current);
                                    break;

                                case PdfCosObjectType.Cos:
                                    {
                                        if ((!(cosObjects.ContainsKey(current as PdfCosDictionaryContainer))))
                                        {
                                            stack.Push(current);
                                        }
                                        break;
                                    }

                                default:
                                    break;
                            }
                        }
                        break;
                    }

                    case PdfCosObjectType.Array:
                    {
                        PdfCosArray arr = current as PdfCosArray;
                        for (int i = 0; i < arr.Length; i++)
                        {
                            current = arr[i];
                            switch (current.Type)
                            {
                                case PdfCosObjectType.Array:
                                case PdfCosObjectType.CosContainer:
                                case PdfCosObjectType.Dictionary:
                                    stack.Push(current);
                                    break;

                                case PdfCosObjectType.Cos:
                                    {
                                        if ((!(cosObjects.ContainsKey(current as PdfCosDictionaryContainer))))
                                        {
                                            stack.Push(current);
                                        }
                                        break;
                                    }

                                default:
                                    break;
                            }
                        }
                        break;
                    }
                }
            }

            return cosObjects;
        }

        /// <summary>
        /// Gathers the Cos and CosContainer objects that one page dictionary reaches. It refuses to
        /// enter any Cos object whose /Type is /Page or /Pages, so links into the page tree such as
        /// /Parent do not pull in other pages or their content. The result dictionary doubles as
        /// the visited set, exactly as in CollectReachableObjects.
        /// </summary>
        internal Dictionary<IIndirectObject, bool> CollectPageObjects(PdfCosDictionary lastVariable)
        {
            Stack<PdfCosObject> stack = new Stack<PdfCosObject>();
            stack.Push(lastVariable);
            // Null is assigned to the start dictionary's /Type entry before the walk. If /Page
            // were left in place and the start dictionary were itself a Cos object, it would hit
            // the /Page skip below and nothing would be collected.
            lastVariable[PdfNames.Type] = null;

            Dictionary<IIndirectObject, bool> addKids = new Dictionary<IIndirectObject, bool>();

            while (stack.Count > 0)
            {
                PdfCosObject current = stack.Pop();

                switch (current.Type)
                {
                    case PdfCosObjectType.CosContainer:
                    {
                        IndirectObjectContainer objectContainer = current as IndirectObjectContainer;
                        if (!addKids.ContainsKey(objectContainer))
                        {
                            // CosContainer objects are recorded without being opened, as in the
                            // other walks.
                            addKids[objectContainer] = true;
                        }
                        break;
                    }

                    case PdfCosObjectType.Cos:
                    {
                        PdfCosDictionaryContainer source = current as PdfCosDictionaryContainer;

                        // The /Type is read as a string with string.Empty passed as the fallback
                        // and compared with the Value text of the page names. A match skips the
                        // object entirely: it is neither recorded nor are its entries pushed.
                        string typeValue = source.SelectSolution(PdfNames.Type.Value, string.Empty);
                        if (typeValue == PdfNames.Page.Value) continue;
                        if (typeValue == PdfNames.Pages.Value) continue;

                        // The /Page and /Pages checks run before the visited check, so page-tree
                        // nodes never enter addKids, however often they are reached.
                        if (!addKids.ContainsKey(source))
                        {
                            addKids[source] = true;

                            string[] keys = source.Keys;
                            for (int i = 0; i < keys.Length; i++)
                            {
                                current = source[keys[i]];
                                switch (current.Type)
                                {
                                    case PdfCosObjectType.Array:
                                    case PdfCosObjectType.CosContainer:
                                    case PdfCosObjectType.Dictionary:
                                        stack.Push(current);
                                        break;

                                    case PdfCosObjectType.Cos:
                                    {
                                        // This is the same pre-push check as in
                                        // CollectReachableObjects, and it stops cycles through
                                        // indirect dictionaries.
                                        if ((!(addKids.ContainsKey(current as PdfCosDictionaryContainer))))
                                        {
                                            stack.Push(current);
                                        }
                                        break;
                                    }

                                    default:
                                        break;
                                }
                            }
                        }
                        break;
                    }

                    // Direct dictionaries and arrays are opened each time they are reached and are
                    // never recorded, so they carry no /Type check.
                    case PdfCosObjectType.Dictionary:
                    {
                        PdfCosDictionary dic = current as PdfCosDictionary;
                        string[] keys = dic.Keys;
                        for (int i = 0; i < keys.Length; i++)
                        {
                            current = dic[keys[i]];
                            switch (current.Type)
                            {
                                case PdfCosObjectType.Array:
                                case PdfCosObjectType.CosContainer:
                                case PdfCosObjectType.Dictionary:
                                    stack.Push(current);
                                    break;

                                case PdfCosObjectType.Cos:
                                {
                                    if ((!(addKids.ContainsKey(current as PdfCosDictionaryContainer))))
                                    {
                                        stack.Push(current);
                                    }
                                    break;
                                }

                                default:
                                    break;
                            }
                        }
                        break;
                    }

                    case PdfCosObjectType.Array:
                    {
                        PdfCosArray arr = current as PdfCosArray;
                        for (int i = 0; i < arr.Length; i++)
                        {
                            current = arr[i];
                            switch (current.Type)
                            {
                                case PdfCosObjectType.Array:
                                case PdfCosObjectType.CosContainer:
                                case PdfCosObjectType.Dictionary:
                                    stack.Push(current);
                                    break;

                                case PdfCosObjectType.Cos:
                                {
                                    if ((!(addKids.ContainsKey(current as PdfCosDictionaryContainer))))
                                    {
                                        stack.Push(current);
                                    }
                                    break;
                                }

                                default:
                                    break;
                            }
                        }
                        break;
                    }
                }
            }
            // After the walk, /Type is set to /Page whatever it held before, so a dictionary
            // passed in with another /Type, or none, leaves with /Page.
            lastVariable[PdfNames.Type] = PdfNames.Page;
            return addKids;
        }
    }
}
