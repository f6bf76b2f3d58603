/*
 * Extends the dictionary into an indirect object that carries an assigned number, a loaded number
 * and per-pass markers keyed on the save context's SaveId. Numbering must come first, through
 * PublishDirectory or AssignObjectNumberNoCheck. Save writes the header and the ObjectOffsets
 * entry with that number, and array and dictionary serialization refer to the container by it.
 * Each of the three context ids lets one save pass number, process and write the object at most
 * once.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Core.Cos
{
    public class PdfCosDictionaryContainer : PdfCosDictionary, IIndirectObject
    {
        /// <summary>
        /// Assigned number, used in the header, the offsets and references. It stays 0 until the
        /// object is numbered.
        /// </summary>
        private long number;

        private long sequenceNumber;

        /// <summary>
        /// Number the object was loaded with, or 0 for a new one. Printing uses it while the
        /// assigned number is still 0.
        /// </summary>
        private long loadedObjectNumber;

        private long originalObjectNumber;

        protected int processContextID;

        protected int setObjectNumberContextID;

        protected int saveContextID;

        public PdfCosDictionaryContainer()
        {
            loadedObjectNumber = 0L;
            wrapperInstance = PdfCosObjectType.Cos;
        }

        internal PdfCosDictionaryContainer(Dictionary<PdfCosName, PdfCosObject> dictionaryItems)
            : base(dictionaryItems)
        {
            loadedObjectNumber = 0L;
            wrapperInstance = PdfCosObjectType.Cos;
        }

        internal PdfCosDictionaryContainer(params PdfCosObject[] keysAndValues)
            : base(keysAndValues)
        {
            loadedObjectNumber = 0L;
            wrapperInstance = PdfCosObjectType.Cos;
        }

        /// <summary>
        /// Copies each entry through the string indexer, sharing the values rather than cloning
        /// them. It then clears the modified flag, so the copy starts clean.
        /// </summary>
        public PdfCosDictionaryContainer(PdfCosDictionary dictionary)
        {
            loadedObjectNumber = 0L;
            wrapperInstance = PdfCosObjectType.Cos;
            string[] keys = dictionary.Keys;
            foreach (string key in keys)
            {
                this[key] = dictionary[key];
            }
            HideActivator = false;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public long Number
        {
            get
            {
                return number;
            }
            set
            {
            }
        }

        internal long ExtractDeployment
        {
            get
            {
                return number;
            }
            set
            {
                number = value;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public long SequenceNumber
        {
            get
            {
                return sequenceNumber;
            }
            internal set
            {
                sequenceNumber = value;
            }
        }

        internal long ClonePackage
        {
            get
            {
                return loadedObjectNumber;
            }
            set
            {
                loadedObjectNumber = value;
            }
        }

        public long OriginalObjectNumber
        {
            get
            {
                return originalObjectNumber;
            }
            internal set
            {
                originalObjectNumber = value;
            }
        }

        /// <summary>
        /// Clears only this container's own entries, so releasing an array that refers to this
        /// container stops here instead of walking the container's children.
        /// </summary>
        internal override void UnregisterDeployment()
        {
            base.DeleteDisk.Clear();
        }

        /// <summary>
        /// Assigns a number once per save pass, keyed on SaveId, and returns the next free
        /// number. When JoinSymbol is set, a loaded object keeps its loaded number and does not use
        /// up a new one. For example, next = 7 with a loaded number of 3 gives number 3 and returns
        /// 7.
        /// </summary>
        internal virtual long PublishDirectory(PdfSaveContext saveContext, long nextObjectNumber)
        {
            if (saveContext.SaveId != setObjectNumberContextID)
            {
                setObjectNumberContextID = saveContext.SaveId;
                if (!saveContext.JoinSymbol)
                {
                    number = nextObjectNumber;
                    nextObjectNumber++;
                }
                else if (loadedObjectNumber == 0)
                {
                    number = nextObjectNumber;
                    nextObjectNumber++;
                }
                else
                {
                    number = loadedObjectNumber;
                }
            }
            // A second call in the same pass changes nothing and returns nextObjectNumber as
            // given, so a walk that reaches the object twice uses only one number.
            return nextObjectNumber;
        }

        /// <summary>
        /// Returns true the first time it is called for a given SaveId and false for every later
        /// call in that pass.
        /// </summary>
        public bool ProcessObject(object saveContext)
        {
            PdfSaveContext directoryDictionary = saveContext as PdfSaveContext;
            bool result = processContextID != directoryDictionary.SaveId;
            processContextID = directoryDictionary.SaveId;
            return result;
        }

        /// <summary>
        /// Reports whether ProcessObject has already run for contextId.
        /// </summary>
        internal bool DisableProject(int contextId)
        {
            return processContextID == contextId;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public long AssignObjectNumber(object saveContext, long objectNumber)
        {
            return PublishDirectory(saveContext as PdfSaveContext, objectNumber);
        }

        /// <summary>
        /// Skips both the once-per-pass check and the loaded number: given objectNumber 5, the
        /// object takes number 5 and the method returns 6.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long AssignObjectNumberNoCheck(object saveContext, long objectNumber)
        {
            setObjectNumberContextID = (saveContext as PdfSaveContext).SaveId;
            number = objectNumber;
            return objectNumber = objectNumber + 1;
        }

        internal override void Save(PdfSaveContext saveContext, long objectNumber)
        {
            // Skips output when the object is unmodified, JoinSymbol is set and the object kept
            // its loaded number. Otherwise it writes the object at most once per SaveId.
            if (!HideActivator && (saveContext.JoinSymbol && ClonePackage == ExtractDeployment))
            {
                return;
            }
            if (saveContext.SaveId != saveContextID)
            {
                WriteNoCheck(saveContext, objectNumber);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Write(object saveContext, long objectNumber)
        {
            Save(saveContext as PdfSaveContext, objectNumber);
        }

        /// <summary>
        /// Records the byte offset for this number in ObjectOffsets before writing the header, so
        /// the offset points at the start of "N 0 obj". The body is written with this object's own
        /// number.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void WriteNoCheck(object saveContextObj, long objectNumber)
        {
            // Setting saveContextID first makes any later Save in this pass skip the object.
            // base.Save goes to PdfCosDictionary.Save, which writes the body, and the trailer
            // bytes follow it.
            PdfSaveContext directoryDictionary = saveContextObj as PdfSaveContext;
            saveContextID = directoryDictionary.SaveId;
            directoryDictionary.ObjectOffsets[number] = directoryDictionary.Stream.Position;
            PdfTokenWriter.WriteIntegers(directoryDictionary.Stream, number);
            directoryDictionary.Stream.Write(PdfCosObject.containerHeader, 0, PdfCosObject.optionsHeader);
            base.Save(directoryDictionary, number);
            directoryDictionary.Stream.Write(PdfCosObject.activeVariable, 0, PdfCosObject.wrapperInitialized);
        }

        /// <summary>
        /// Requires the other object to be a container too. PdfCosDictionary.IsLogicalMatch has no
        /// such check, so a plain dictionary can match a container while the reverse call returns
        /// false.
        /// </summary>
        protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            return objectToMatch is PdfCosDictionaryContainer && base.IsLogicalMatch(objectToMatch);
        }
    }
}
