/*
 * Walks the object graph reachable from a starting object with an explicit stack and gathers every
 * indirect object and dictionary container it meets into a dictionary used as a set, whose values
 * are always true. AttachImage starts from this container and walks everything reachable.
 * UnregisterDrive starts from a page dictionary and will not enter any container whose /Type is
 * /Page or /Pages, so it gathers the page's own resources without climbing into the page tree or
 * other pages. Both share the same traversal rules: direct dictionaries and arrays are expanded,
 * indirect objects are only recorded, and containers are recorded once and then expanded.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Represents a 'dictionary' built-in object.
	/// </summary>
	internal class PathFactory : PdfCosDictionaryContainer
	{
		/// <summary>
		/// Creates new instance of PdfCosDictionary class.
		/// </summary>
		internal PathFactory()
		{
		}

		/// <summary>
		/// Creates new instance of PdfCosDictionary class.
		/// </summary>
		internal PathFactory(PdfCosDictionary dictionary) : base(dictionary)
		{
		}




		/// <summary>
		/// Gets all indirect objects that are contained by dictionary.
		/// </summary>
		/// <returns>All indirect objects that are contained by dictionary.</returns>
		internal Dictionary<IIndirectObject, bool> AttachImage()
		{
			// An explicit stack rather than recursion gives a depth-first walk whose depth is not
			// limited by the call stack; the order of visits does not change the returned set.
			Stack<PdfCosObject> objects = new Stack<PdfCosObject>();

			objects.Push(this);

			Dictionary<IIndirectObject, bool> containedIndirectObjects = new Dictionary<IIndirectObject, bool>();

			// Any popped object whose type matches no case, such as a number or name, is a leaf
			// and is dropped.
			while (objects.Count > 0)
			{
				PdfCosObject obj = objects.Pop();

				switch (obj.Type)
				{
					// Indirect objects are recorded but never expanded, so anything behind them is
					// not collected here.
					case PdfCosObjectType.CosContainer:

						PdfIndirectObject indirectObject = obj as PdfIndirectObject;

						if (containedIndirectObjects.ContainsKey(indirectObject) == false)
						{
							containedIndirectObjects[indirectObject] = true;
						}

						break;

					// A dictionary container is recorded once and only expanded on the visit that
					// adds it.
					case PdfCosObjectType.Cos:

						PdfCosDictionaryContainer contDictionary = obj as PdfCosDictionaryContainer;

						// This check is repeated on pop because one container can be pushed twice
						// before it is first popped. For example, if keys X and Y of container A
						// both hold container B, B is pushed twice, expanded on the first pop and
						// skipped on the second.
						if (containedIndirectObjects.ContainsKey(contDictionary) == false)
						{
							containedIndirectObjects[contDictionary] = true;

							string[] keys = contDictionary.Keys;

							int keysCount = keys.Length;

							for (int j = 0; j < keysCount; j++)
							{
								obj = contDictionary[keys[j]];

								switch (obj.Type)
								{
									// Arrays, indirect objects and direct dictionaries are pushed
									// without a visited check; direct dictionaries and arrays are
									// expanded every time they are reached.
									case PdfCosObjectType.Array:
									case PdfCosObjectType.CosContainer:
									case PdfCosObjectType.Dictionary:
										{
											objects.Push(obj);
										}

										break;

									// Containers already in the set are not pushed again, which
									// stops the walk from looping when containers refer to each
									// other.
									case PdfCosObjectType.Cos:
										{
											if (containedIndirectObjects.ContainsKey(obj as PdfCosDictionaryContainer) == false)
											{
												objects.Push(obj);
											}
										}

										break;
								}
							}
						}

						break;

					// Direct dictionaries are only expanded, never added to the set, since the set
					// holds only indirect objects and containers.
					case PdfCosObjectType.Dictionary:

						PdfCosDictionary dictionary = obj as PdfCosDictionary;

						string[] allKeys = dictionary.Keys;

						int count = allKeys.Length;

						for (int i = 0; i < count; i++)
						{
							obj = dictionary[allKeys[i]];

							switch (obj.Type)
							{
								case PdfCosObjectType.Array:
								case PdfCosObjectType.CosContainer:
								case PdfCosObjectType.Dictionary:
									{
										objects.Push(obj);
									}

									break;

								case PdfCosObjectType.Cos:
									{
										if (containedIndirectObjects.ContainsKey(obj as PdfCosDictionaryContainer) == false)
										{
											objects.Push(obj);
										}
									}

									break;
							}
						}

						break;

					// Array elements follow the same push rules as dictionary values, by position
					// instead of by key.
					case PdfCosObjectType.Array:

						PdfCosArray array = obj as PdfCosArray;

						int arrayCount = array.Length;

						for (int j = 0; j < arrayCount; j++)
						{
							obj = array[j];

							switch (obj.Type)
							{
								case PdfCosObjectType.Array:
								case PdfCosObjectType.CosContainer:
								case PdfCosObjectType.Dictionary:
									{
										objects.Push(obj);
									}

									break;

								case PdfCosObjectType.Cos:
									{
										if (containedIndirectObjects.ContainsKey(obj as PdfCosDictionaryContainer) == false)
										{
											objects.Push(obj);
										}
									}

									break;
							}
						}

						break;
				}
			}

			// The result includes this container itself, because it is the first object popped and
			// is recorded like any other container.
			return containedIndirectObjects;
		}


		/// <summary>
		/// Collects what a page refers to, stopping at any container typed /Page or /Pages, so the
		/// parent page tree and sibling pages are left out. The page's /Type is cleared during the
		/// walk and set to /Page on return.
		/// </summary>
		internal Dictionary<IIndirectObject, bool> UnregisterDrive(PdfCosDictionary page)
        {
            Stack<PdfCosObject> objects = new Stack<PdfCosObject>();

            objects.Push(page);

            // Clearing /Type before the walk keeps the starting page from matching the /Page test
            // below if it is a container; without this the walk would stop at once and return an
            // empty set.
            page[PdfNames.Type] = null;

            Dictionary<IIndirectObject, bool> containedIndirectObjects = new Dictionary<IIndirectObject, bool>();

            while (objects.Count > 0)
            {
                PdfCosObject obj = objects.Pop();

                switch (obj.Type)
                {
                    case PdfCosObjectType.CosContainer:

                        PdfIndirectObject indirectObject = obj as PdfIndirectObject;

                        if (containedIndirectObjects.ContainsKey(indirectObject) == false)
                        {
                            containedIndirectObjects[indirectObject] = true;
                        }

                        break;

                    case PdfCosObjectType.Cos:

                        PdfCosDictionaryContainer contDictionary = obj as PdfCosDictionaryContainer;

                        string type = contDictionary.SelectSolution("/Type", "");

                        // The continue skips the container entirely: it is neither recorded nor
                        // expanded, so a /Parent link or a link to another page ends the walk at
                        // that point, however many times it is reached.
                        if (type == "/Page" || type == "/Pages")
                        {
                            continue;
                        }

                        // Past the page-tree test the rules are the same as in AttachImage: record
                        // once, expand once, and push only containers not yet recorded.
                        if (containedIndirectObjects.ContainsKey(contDictionary) == false)
                        {
                            containedIndirectObjects[contDictionary] = true;

                            string[] keys = contDictionary.Keys;

                            int keysCount = keys.Length;

                            for (int j = 0; j < keysCount; j++)
                            {
                                obj = contDictionary[keys[j]];

                                switch (obj.Type)
                                {
                                    case PdfCosObjectType.Array:
                                    case PdfCosObjectType.CosContainer:
                                    case PdfCosObjectType.Dictionary:
                                        {
                                            objects.Push(obj);
                                        }

                                        break;

                                    case PdfCosObjectType.Cos:
                                        {
                                            if (containedIndirectObjects.ContainsKey(obj as PdfCosDictionaryContainer) == false)
                                            {
                                                objects.Push(obj);
                                            }
                                        }

                                        break;
                                }
                            }
                        }

                        break;

                    case PdfCosObjectType.Dictionary:

                        PdfCosDictionary dictionary = obj as PdfCosDictionary;

                        string[] allKeys = dictionary.Keys;

                        int count = allKeys.Length;

                        for (int i = 0; i < count; i++)
                        {
                            obj = dictionary[allKeys[i]];

                            switch (obj.Type)
                            {
                                case PdfCosObjectType.Array:
                                case PdfCosObjectType.CosContainer:
                                case PdfCosObjectType.Dictionary:
                                    {
                                        objects.Push(obj);
                                    }

                                    break;

                                case PdfCosObjectType.Cos:
                                    {
                                        if (containedIndirectObjects.ContainsKey(obj as PdfCosDictionaryContainer) == false)
                                        {
                                            objects.Push(obj);
                                        }
                                    }

                                    break;
                            }
                        }

                        break;

                    case PdfCosObjectType.Array:

                        PdfCosArray array = obj as PdfCosArray;

                        int arrayCount = array.Length;

                        for (int j = 0; j < arrayCount; j++)
                        {
                            obj = array[j];

                            switch (obj.Type)
                            {
                                case PdfCosObjectType.Array:
                                case PdfCosObjectType.CosContainer:
                                case PdfCosObjectType.Dictionary:
                                    {
                                        objects.Push(obj);
                                    }

                                    break;

                                case PdfCosObjectType.Cos:
                                    {
                                        if (containedIndirectObjects.ContainsKey(obj as PdfCosDictionaryContainer) == false)
                                        {
                                            objects.Push(obj);
                                        }
                                    }

                                    break;
                            }
                        }

                        break;
                }
            }

            // /Type is restored as /Page whatever value it held before the call, so the page must
            // be one whose type is /Page for the dictionary to come back unchanged.
            page[PdfNames.Type] = PdfNames.Page;

            return containedIndirectObjects;
        }
    }
}
