/*
 * Refers to a form XObject by resource name. ProcessPackage writes the name, a space and the base
 * output, while the FormXObject getter resolves the name lazily through the resources reachable
 * from Context.ContentStreamContainer and caches the result.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics.Operators
{
    public class PdfDisplayFormXObjectOperator : PdfContentStreamOperator
    {
        private PdfCosName formXObjectID;
       
        /// <summary>
        /// Cache for the FormXObject getter; once it is filled, changing FormXObjectID does not
        /// clear it, and an object stored through the setter is never written by ProcessPackage.
        /// </summary>
        private PdfFormXObject currentObject;
        
        public PdfDisplayFormXObjectOperator()
            : base(PdfContentStreamOperatorType.DisplayXObject)
        { 
        }

        public PdfDisplayFormXObjectOperator(PdfCosName formXObjectID)
            : base(PdfContentStreamOperatorType.DisplayXObject)
        {
            this.formXObjectID = formXObjectID;
        }

        public PdfCosName FormXObjectID 
        { 
            get 
            { 
                return formXObjectID;
            }
            set 
            {
                if (value == null) throw new ArgumentNullException("FormXObjectID");
                formXObjectID = value; 
            }
        }

        public PdfFormXObject FormXObject
        {
            get
            {
                if (currentObject == null)
                {
                    bool isActive = true;

                    // The inner loop climbs Parent links until it reaches a dictionary with
                    // Resources; after a miss in that dictionary's XObject entry, the outer loop
                    // climbs one more level. For example, a page with no Resources under a parent
                    // whose XObject entry holds a stream under this ID resolves on the parent, and
                    // non-stream entries are skipped.
                    PdfCosDictionary currentDictionary = Context.ContentStreamContainer;

                    while (isActive)
                    {
                        PdfCosDictionary resourcesDictionary = currentDictionary[PdfNames.Resources] as PdfCosDictionary;

                        while (isActive && resourcesDictionary == null)
                        {
                            currentDictionary = currentDictionary[PdfNames.Parent] as PdfCosDictionary;

                            if (currentDictionary == null)
                            {
                                isActive = false;
                                break;
                            }

                            resourcesDictionary = currentDictionary[PdfNames.Resources] as PdfCosDictionary; 
                        }

                        if (resourcesDictionary != null)
                        {
                            PdfCosDictionary xobjectDictionary = resourcesDictionary[PdfNames.XObject] as PdfCosDictionary;

                            if (xobjectDictionary != null)
                            {
                                PdfCosStream formStream = xobjectDictionary[formXObjectID] as PdfCosStream;

                                if (formStream != null)
                                {
                                    currentObject = new PdfFormXObject(formStream);
                                    isActive = false;
                                }
                            }
                        }

                        // Null here means the inner loop ran off the top of the chain; a null
                        // parent ends the search, and the getter then returns null.
                        if (currentObject == null && currentDictionary != null)
                        {
                            currentDictionary = currentDictionary[PdfNames.Parent] as PdfCosDictionary;
                            isActive = currentDictionary != null;
                        }
                    }
                }
                
                return currentObject;
            }
            set
            {
                if (value == null) throw new ArgumentNullException("FormXObject");
                currentObject = value;
            }
        }

        internal override void ProcessPackage(Stream stream)
        {
            // With no ID, nothing at all is written, not even the base output.
            if (formXObjectID != null)
            {
                NetStandard.PdfTokenWriter.ConnectPage(stream, formXObjectID.Value);
                stream.WriteByte((byte)' ');
                base.ProcessPackage(stream);
            }
        }
    }
}
