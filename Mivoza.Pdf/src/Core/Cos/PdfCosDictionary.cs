/*
 * Maps COS names to COS objects and writes them out as a dictionary. String keys go through
 * PdfNames.GetMatchingName and are validated only when they are not yet present. Setting a key to
 * null removes it. Each write sets a modified flag that HideActivator combines with the flags of
 * nested dictionaries and arrays, and SaveOptions resets the whole tree once per context id. Typed
 * getters fall back to the caller's default when the key is absent or holds another type, and Save
 * writes indirect values as references instead of inline.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Core.Cos
{
    public class PdfCosDictionary : PdfCosObject
    {
        /// <summary>
        /// Last context id seen by SaveOptions. It is 0 at the start.
        /// </summary>
        private int saveOptionsContextId;

        private bool isModified;

        /// <summary>
        /// Also handed out through DeleteDisk, SaveComponent and the map-based constructor, so
        /// other objects can hold and change this same instance.
        /// </summary>
        protected Dictionary<PdfCosName, PdfCosObject> items;

        public PdfCosDictionary()
        {
            items = new Dictionary<PdfCosName, PdfCosObject>();
            // A dictionary built empty counts as modified, while one built around a supplied map
            // starts clean.
            isModified = true;
            wrapperInstance = PdfCosObjectType.Dictionary;
        }

        internal PdfCosDictionary(params PdfCosObject[] keysAndValues)
            : this()
        {
            // Takes pairs in order: element 2i is the key and element 2i+1 the value. An odd
            // trailing element is dropped by the integer division, and a later duplicate key
            // overwrites an earlier one. A key that is not a PdfCosName becomes null, which the
            // Dictionary indexer rejects with ArgumentNullException.
            for (int i = 0; i < keysAndValues.Length / 2; i++)
            {
                items[keysAndValues[2 * i] as PdfCosName] = keysAndValues[2 * i + 1];
            }
        }

        internal PdfCosDictionary(Dictionary<PdfCosName, PdfCosObject> dictionaryItems)
        {
            // A null map is replaced with an empty one. Otherwise the caller's map is used
            // directly, not copied.
            items = ((dictionaryItems != null) ? dictionaryItems : new Dictionary<PdfCosName, PdfCosObject>());
            isModified = false;
            wrapperInstance = PdfCosObjectType.Dictionary;
        }

        /// <summary>
        /// True when this dictionary is flagged or when any nested dictionary of Type Dictionary or
        /// any nested array reports true, searched depth first. The setter changes only this
        /// dictionary's own flag.
        /// </summary>
        internal bool HideActivator
        {
            get
            {
                if (isModified)
                {
                    return isModified;
                }
                using (Dictionary<PdfCosName, PdfCosObject>.Enumerator enumerator = items.GetEnumerator())
                {
                    KeyValuePair<PdfCosName, PdfCosObject> current;
                    while (enumerator.MoveNext())
                    {
                        current = enumerator.Current;
                        PdfCosDictionary pdfCosDictionary = current.Value as PdfCosDictionary;
                        if (pdfCosDictionary != null)
                        {
                            if (pdfCosDictionary.Type != PdfCosObjectType.Dictionary || !pdfCosDictionary.HideActivator)
                            {
                                continue;
                            }
                            return pdfCosDictionary.HideActivator;
                        }
                        PdfCosArray pdfCosArray = current.Value as PdfCosArray;
                        if (pdfCosArray != null && pdfCosArray.HideActivator)
                        {
                            return pdfCosArray.HideActivator;
                        }
                    }
                }
                return false;
            }
            set
            {
                isModified = value;
            }
        }

        /// <summary>
        /// Exposes the live backing map. Changes made through it do not set the modified flag.
        /// </summary>
        internal Dictionary<PdfCosName, PdfCosObject> DeleteDisk
        {
            get
            {
                return items;
            }
        }

        public int Count
        {
            get
            {
                return items.Count;
            }
        }

        /// <summary>
        /// Returns each key's Value string in the map's enumeration order, which Dictionary does
        /// not guarantee to be insertion order.
        /// </summary>
        public string[] Keys
        {
            get
            {
                string[] array = new string[Count];
                int num = 0;
                using (Dictionary<PdfCosName, PdfCosObject>.Enumerator enumerator = items.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        KeyValuePair<PdfCosName, PdfCosObject> current = enumerator.Current;
                        array[num] = current.Key.Value;
                        num++;
                    }
                }
                return array;
            }
        }

        public PdfCosObject this[PdfCosName key]
        {
            get
            {
                if (items.ContainsKey(key))
                {
                    return items[key];
                }
                return null;
            }
            // A null value removes the key, and marks the dictionary modified only if the key was
            // present. Any other value adds or replaces the entry.
            set
            {
                if (value != null)
                {
                    items[key] = value;
                    isModified = true;
                }
                else if (items.ContainsKey(key))
                {
                    bool flag = items.Remove(key);
                    isModified = true;
                }
            }
        }

        /// <summary>
        /// Each entry goes on its own line. Container values print as references and fall back to
        /// ClonePackage when their number is 0, as in PdfCosArray.ToString.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder = stringBuilder.Append("<<\n");
            using (Dictionary<PdfCosName, PdfCosObject>.Enumerator enumerator = items.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<PdfCosName, PdfCosObject> current = enumerator.Current;
                    PdfCosDictionaryContainer pdfCosDictionaryContainer = current.Value as PdfCosDictionaryContainer;
                    if (pdfCosDictionaryContainer != null)
                    {
                        stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0} {1} 0 R\n", current.Key, (pdfCosDictionaryContainer.ExtractDeployment == 0L) ? pdfCosDictionaryContainer.ClonePackage : pdfCosDictionaryContainer.ExtractDeployment);
                    }
                    else
                    {
                        stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0} {1}\n", current.Key, current.Value.ToString());
                    }
                }
            }
            stringBuilder.Append(">>");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Each dictionary and array in the tree takes the flag once per context id, and other
        /// value types are skipped. A call with context id 0 on a fresh dictionary returns at once.
        /// </summary>
        internal void SaveOptions(bool modified, int contextId)
        {
            if (saveOptionsContextId == contextId)
            {
                return;
            }
            isModified = modified;
            saveOptionsContextId = contextId;
            using (Dictionary<PdfCosName, PdfCosObject>.Enumerator enumerator = items.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<PdfCosName, PdfCosObject> current = enumerator.Current;
                    PdfCosDictionary pdfCosDictionary = current.Value as PdfCosDictionary;
                    if (pdfCosDictionary != null)
                    {
                        pdfCosDictionary.SaveOptions(modified, contextId);
                    }
                    else
                    {
                        PdfCosArray pdfCosArray = current.Value as PdfCosArray;
                        if (pdfCosArray != null)
                        {
                            pdfCosArray.SaveOptions(modified, contextId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// PdfCosDictionaryContainer.WriteNoCheck reaches this through base.Save to emit its body
        /// between its own header and trailer.
        /// </summary>
        internal override void Save(PdfSaveContext saveContext, long objectNumber)
        {
            NavigateCondition(saveContext, objectNumber);
        }

        internal void NavigateCondition(PdfSaveContext saveContext, long objectNumber)
        {
            PdfTokenWriter.ConnectPage(saveContext.Stream, "<<");
            UncheckProcess(saveContext, objectNumber);
            PdfTokenWriter.ConnectPage(saveContext.Stream, ">>");
        }

        /// <summary>
        /// Writes the entries without the surrounding brackets. Values that implement
        /// IIndirectObject are written as a reference built from their Number. All other values are
        /// written inline with the enclosing objectNumber, so a binary string nested at any depth
        /// goes to the security handler with the number of the object that contains it.
        /// </summary>
        internal void UncheckProcess(PdfSaveContext saveContext, long objectNumber)
        {
            using (Dictionary<PdfCosName, PdfCosObject>.Enumerator enumerator = items.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<PdfCosName, PdfCosObject> current = enumerator.Current;
                    // The key is encoded by PdfSyntaxHelper.EscapeName and followed by one
                    // space.
                    PdfTokenWriter.ConnectPage(saveContext.Stream, PdfSyntaxHelper.EscapeName(current.Key.Value, true));
                    saveContext.Stream.WriteByte(32);
                    IIndirectObject projectHelper = current.Value as IIndirectObject;
                    if (projectHelper != null)
                    {
                        PdfTokenWriter.WriteIntegers(saveContext.Stream, projectHelper.Number);
                        PdfTokenWriter.ConnectPage(saveContext.Stream, "0 R");
                    }
                    else
                    {
                        current.Value.Save(saveContext, objectNumber);
                    }
                }
            }
        }

        /// <summary>
        /// When the key is already present, the setter skips ValidateKey, so only new keys must be
        /// non-empty and start with "/". The getter does no validation at all.
        /// </summary>
        public PdfCosObject this[string key]
        {
            get
            {
                PdfCosName matchingName = PdfNames.GetMatchingName(key);
                return this[matchingName];
            }
            set
            {
                if (this[key] == null)
                {
                    ValidateKey(key);
                }
                PdfCosName matchingName = PdfNames.GetMatchingName(key);
                this[matchingName] = value;
            }
        }

        private void ValidateKey(string key)
        {
            if (key == null || key.Length == 0)
            {
                throw new System.ArgumentNullException("Dictionary key cannot be null or empty.");
            }
            if (!key.StartsWith("/"))
            {
                throw new System.ArgumentException("Dictionary key must start with /.");
            }
        }

        /// <summary>
        /// This and each typed getter below return the caller's default when the key is absent or
        /// holds another COS type, and do not throw in those cases.
        /// </summary>
        internal byte[] DisablePackage(string key, byte[] defaultValue)
        {
            PdfCosString pdfCosString = this[key] as PdfCosString;
            if (pdfCosString != null)
            {
                return pdfCosString.BinaryValue;
            }
            return defaultValue;
        }

        internal PdfCosArray ListCommand(string key, PdfCosArray defaultValue)
        {
            PdfCosArray pdfCosArray = this[key] as PdfCosArray;
            if (pdfCosArray != null)
            {
                return pdfCosArray;
            }
            return defaultValue;
        }

        internal PdfCosDictionaryContainer SelectResource(string key, PdfCosDictionaryContainer defaultValue)
        {
            PdfCosDictionaryContainer pdfCosDictionaryContainer = this[key] as PdfCosDictionaryContainer;
            if (pdfCosDictionaryContainer != null)
            {
                return pdfCosDictionaryContainer;
            }
            return defaultValue;
        }

        internal double DeployNode(string key, double defaultValue)
        {
            PdfCosNumber pdfCosNumber = this[key] as PdfCosNumber;
            if (pdfCosNumber != null)
            {
                return pdfCosNumber.Value;
            }
            return defaultValue;
        }

        public double GetKeyValueAsNumber(PdfCosName key, double defaultValue)
        {
            PdfCosNumber pdfCosNumber = this[key] as PdfCosNumber;
            if (pdfCosNumber != null)
            {
                return pdfCosNumber.Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// The cast truncates toward zero, so a stored 7.8 gives 7.
        /// </summary>
        internal int InsertDrive(string key, int defaultValue)
        {
            PdfCosNumber pdfCosNumber = this[key] as PdfCosNumber;
            if (pdfCosNumber != null)
            {
                return (int)pdfCosNumber.Value;
            }
            return defaultValue;
        }

        internal int InsertDrive(PdfCosName key, int defaultValue)
        {
            PdfCosNumber pdfCosNumber = this[key] as PdfCosNumber;
            if (pdfCosNumber != null)
            {
                return (int)pdfCosNumber.Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Truncates the same way as InsertDrive, but into a long.
        /// </summary>
        internal long DeleteReference(PdfCosName key, long defaultValue)
        {
            PdfCosNumber pdfCosNumber = this[key] as PdfCosNumber;
            if (pdfCosNumber == null)
            {
                return defaultValue;
            }
            return (long)pdfCosNumber.Value;
        }

        /// <summary>
        /// Any present value is converted with its own ToString, so a number or a name comes back
        /// as text rather than as the default.
        /// </summary>
        internal string SelectSolution(string key, string defaultValue)
        {
            PdfCosObject pdfCosObject = this[key];
            if (pdfCosObject != null)
            {
                return pdfCosObject.ToString();
            }
            return defaultValue;
        }

        public string GetKeyValueAsString(PdfCosName key, string defaultValue)
        {
            PdfCosObject pdfCosObject = this[key];
            if (pdfCosObject != null)
            {
                return pdfCosObject.ToString();
            }
            return defaultValue;
        }

        internal bool ExitClient(string key, bool defaultValue)
        {
            PdfCosBoolean pdfCosBoolean = this[key] as PdfCosBoolean;
            if (pdfCosBoolean != null)
            {
                return pdfCosBoolean.Value;
            }
            return defaultValue;
        }

        public bool GetKeyValueAsBool(PdfCosName key, bool defaultValue)
        {
            PdfCosBoolean pdfCosBoolean = this[key] as PdfCosBoolean;
            if (pdfCosBoolean != null)
            {
                return pdfCosBoolean.Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Unlike the indexer setter, this always validates the key, and it marks the dictionary
        /// modified even when the key was absent.
        /// </summary>
        internal void HideServer(string key)
        {
            ValidateKey(key);
            PdfCosName matchingName = PdfNames.GetMatchingName(key);
            this[matchingName] = null;
            isModified = true;
        }

        /// <summary>
        /// The new container wraps this same map, not a copy, so entries added through either
        /// object show in both. The container starts with its modified flag cleared.
        /// </summary>
        internal PdfCosDictionaryContainer SaveComponent()
        {
            return new PdfCosDictionaryContainer(items);
        }

        internal PdfCosStream FreeResource()
        {
            return new PdfCosStream(items);
        }

        /// <summary>
        /// The counts must agree, and every key of the other dictionary must be present here with a
        /// matching value. The check calls the other dictionary's value's IsLogicalMatch with this
        /// dictionary's value as the argument. Any PdfCosDictionary passes the type check,
        /// containers included.
        /// </summary>
        protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            PdfCosDictionary pdfCosDictionary = objectToMatch as PdfCosDictionary;
            if (pdfCosDictionary == null)
            {
                return false;
            }
            if (pdfCosDictionary.DeleteDisk.Count != items.Count)
            {
                return false;
            }
            using (Dictionary<PdfCosName, PdfCosObject>.Enumerator enumerator = pdfCosDictionary.items.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<PdfCosName, PdfCosObject> current = enumerator.Current;
                    PdfCosObject pdfCosObject = this[current.Key];
                    if (pdfCosObject == null)
                    {
                        return false;
                    }
                    if (!current.Value.IsLogicalMatch(pdfCosObject))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
