/*
 * Collects the stream-type (CosContainer) objects and container objects reachable in a COS object
 * graph, starting either from this object or from one page. Both methods run the same iterative
 * depth-first walk over an explicit stack. Arrays and plain dictionaries are expanded but not
 * recorded, stream-type objects are recorded but not expanded, and containers are recorded and
 * expanded once. The page variant also skips containers typed /Page or /Pages, and clears the
 * page's own /Type while it runs. The result is used as a set: every stored value is true, and
 * only the keys carry information.
 */
using Mivoza.Pdf.Core.Cos;
using System.Collections.Generic;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Dictionary object that can collect everything reachable from itself or from a page.
    /// </summary>
    internal class ComponentContext : PdfCosDictionaryContainer
    {
        internal ComponentContext() : base() { }

        internal ComponentContext(PdfCosDictionary source) : base(source) { }

        /// <summary>
        /// Depth-first walk over arrays, dictionaries, streams and container objects reachable from
        /// this object. Returns each stream and container found once; plain dictionaries and arrays
        /// are walked but not recorded. Cycles end because a container already in the result is not
        /// expanded again.
        /// </summary>
        internal Dictionary<MemoryResolver, bool> ViewDatabase()
        {
            // An explicit stack replaces recursion, so deeply nested objects do not deepen the
            // call stack; children come off in reverse push order.
            Stack<PdfCosObject> stack = new Stack<PdfCosObject>();
            // The root goes through the same switch as every other object, so it is recorded in
            // the result whenever its Type is Cos.
            stack.Push(this);
            // Both stream-type objects and containers are added under the MemoryResolver key type,
            // and ContainsKey is the only membership test used.
            Dictionary<MemoryResolver, bool> visited = new Dictionary<MemoryResolver, bool>();
            while (stack.Count > 0)
            {
                PdfCosObject current = stack.Pop();
                // Names, numbers, strings and any other type without a case fall through to
                // default and are dropped.
                switch (current.Type)
                {
                    case PdfCosObjectType.CosContainer:
                        // Assumes every object reporting CosContainer is a VectorStack; a null
                        // from this cast would make the ContainsKey call below throw.
                        VectorStack stream = current as VectorStack;
                        // Streams are recorded but not descended into.
                        if (!visited.ContainsKey(stream))
                        {
                            visited[stream] = true;
                        }
                        continue;
                    case PdfCosObjectType.Cos:
                        {
                            PdfCosDictionaryContainer container = current as PdfCosDictionaryContainer;
                            // Marking before expanding is what ends cycles: if A refers to B and B
                            // refers back to A, popping A marks it and pushes B, then popping B
                            // finds A already visited and never pushes it again.
                            if (!visited.ContainsKey(container))
                            {
                                visited[container] = true;
                                string[] keys = container.Keys;
                                foreach(string key in keys)
                                {
                                    current = container[key];
                                    PdfCosObjectType childType = current.Type;
                                    // Arrays, dictionaries and streams are always pushed; the
                                    // visited check for streams happens when they are popped.
                                    if (childType == PdfCosObjectType.Array || childType == PdfCosObjectType.CosContainer || childType == PdfCosObjectType.Dictionary)
                                    {
                                        stack.Push(current);
                                    }
                                    else if (childType == PdfCosObjectType.Cos && !visited.ContainsKey(current as PdfCosDictionaryContainer))
                                    {
                                        // The push-time check only trims the stack; the pop-time
                                        // check is still needed, because an array [C, C] pushes
                                        // the unvisited C twice before either copy is popped.
                                        stack.Push(current);
                                    }
                                }
                            }
                            continue;
                        }
                    // Plain dictionaries are not recorded, so one reached twice is walked twice;
                    // this only ends if it sits inside a recorded container.
                    case PdfCosObjectType.Dictionary:
                        {
                            PdfCosDictionary dictionary = current as PdfCosDictionary;
                            string[] keys = dictionary.Keys;
                            foreach(string key in keys)
                            {
                                current = dictionary[key];
                                PdfCosObjectType childType = current.Type;
                                if (childType == PdfCosObjectType.Array || childType == PdfCosObjectType.CosContainer || childType == PdfCosObjectType.Dictionary)
                                {
                                    stack.Push(current);
                                }
                                else if (childType == PdfCosObjectType.Cos && !visited.ContainsKey(current as PdfCosDictionaryContainer))
                                {
                                    stack.Push(current);
                                }
                            }
                            continue;
                        }
                    case PdfCosObjectType.Array:
                        {
                            // Arrays are not recorded either, so an array reachable by two paths
                            // is walked once for each path.
                            PdfCosArray array = current as PdfCosArray;
                            // An empty array pushes nothing and adds nothing to the result.
                            for (int index = 0; index < array.Length; index++)
                            {
                                current = array[index];
                                PdfCosObjectType childType = current.Type;
                                if (childType == PdfCosObjectType.Array || childType == PdfCosObjectType.CosContainer || childType == PdfCosObjectType.Dictionary)
                                {
                                    stack.Push(current);
                                }
                                else if (childType == PdfCosObjectType.Cos && !visited.ContainsKey(current as PdfCosDictionaryContainer))
                                {
                                    stack.Push(current);
                                }
                            }
                            continue;
                        }
                    // Scalar children never reach here through the push rules; only the root
                    // could, and then the result is empty.
                    default:
                        continue;
                }
            }
            // Callers get membership only; insertion order is not something Dictionary enumeration
            // promises.
            return visited;
        }

        /// <summary>
        /// Same walk, starting at a page, but stops at any container whose /Type is /Page or
        /// /Pages, so the parent page tree and other pages are left out.
        /// </summary>
        internal Dictionary<MemoryResolver, bool> UncheckEmulator(PdfCosDictionary page)
        {
            // Mirrors ViewDatabase step for step except for the /Type filter in the Cos case, so
            // any change to the push rules needs making in both methods.
            Stack<PdfCosObject> stack = new Stack<PdfCosObject>();
            stack.Push(page);
            // /Type is cleared for the duration so the page itself passes the /Page check and its
            // own entries are walked.
            page[PdfNames.Type] = null;
            // Starts empty on each call, so pages processed one after another each get their own
            // set, and shared resources appear in every set that reaches them.
            Dictionary<MemoryResolver, bool> visited = new Dictionary<MemoryResolver, bool>();
            while (stack.Count > 0)
            {
                PdfCosObject current = stack.Pop();
                switch (current.Type)
                {
                    case PdfCosObjectType.CosContainer:
                        VectorStack stream = current as VectorStack;
                        if (!visited.ContainsKey(stream))
                        {
                            visited[stream] = true;
                        }
                        continue;
                    case PdfCosObjectType.Cos:
                        {
                            PdfCosDictionaryContainer container = current as PdfCosDictionaryContainer;
                            // An object with no /Type gives the empty string here and is walked.
                            string type = container.SelectSolution("/Type", "");
                            // The filter applies when an object is popped, not when it is pushed:
                            // a page's /Parent, a /Pages node, is pushed but then neither recorded
                            // nor expanded, so sibling pages reachable through its /Kids never
                            // enter the result.
                            if (type != "/Page" && type != "/Pages" && !visited.ContainsKey(container))
                            {
                                // The start page is recorded here because its /Type was cleared,
                                // which also means a later path back to it finds it visited and
                                // stops.
                                visited[container] = true;
                                string[] keys = container.Keys;
                                foreach(string key in keys)
                                {
                                    current = container[key];
                                    PdfCosObjectType childType = current.Type;
                                    if (childType == PdfCosObjectType.Array || childType == PdfCosObjectType.CosContainer || childType == PdfCosObjectType.Dictionary)
                                    {
                                        stack.Push(current);
                                    }
                                    else if (childType == PdfCosObjectType.Cos && !visited.ContainsKey(current as PdfCosDictionaryContainer))
                                    {
                                        stack.Push(current);
                                    }
                                }
                            }
                            continue;
                        }
                    case PdfCosObjectType.Dictionary:
                        {
                            // Plain dictionaries get no /Type check, so one carrying /Type /Page
                            // is still expanded; the filter covers only container objects.
                            PdfCosDictionary dictionary = current as PdfCosDictionary;
                            string[] keys = dictionary.Keys;
                            foreach(string key in keys)
                            {
                                current = dictionary[key];
                                PdfCosObjectType childType = current.Type;
                                if (childType == PdfCosObjectType.Array || childType == PdfCosObjectType.CosContainer || childType == PdfCosObjectType.Dictionary)
                                {
                                    stack.Push(current);
                                }
                                else if (childType == PdfCosObjectType.Cos && !visited.ContainsKey(current as PdfCosDictionaryContainer))
                                {
                                    stack.Push(current);
                                }
                            }
                            continue;
                        }
                    case PdfCosObjectType.Array:
                        {
                            PdfCosArray array = current as PdfCosArray;
                            // Same handling as in ViewDatabase: elements are taken by index and
                            // arrays themselves are never recorded.
                            for (int index = 0; index < array.Length; index++)
                            {
                                current = array[index];
                                PdfCosObjectType childType = current.Type;
                                if (childType == PdfCosObjectType.Array || childType == PdfCosObjectType.CosContainer || childType == PdfCosObjectType.Dictionary)
                                {
                                    stack.Push(current);
                                }
                                else if (childType == PdfCosObjectType.Cos && !visited.ContainsKey(current as PdfCosDictionaryContainer))
                                {
                                    stack.Push(current);
                                }
                            }
                            continue;
                        }
                    // Scalar children are not pushed by the push rules, so in practice only a
                    // scalar start object could arrive here.
                    default:
                        continue;
                }
            }
            // Restores /Type to /Page even if the page had another value before; an exception
            // during the walk leaves it cleared.
            page[PdfNames.Type] = PdfNames.Page;
            // The returned set includes the page (when its Type is Cos) together with its
            // resources and content objects, but not the page tree around it.
            return visited;
        }
    }
}
