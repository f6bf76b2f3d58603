/*
 * Wraps one page dictionary and gives typed access to its boxes, rotation, metadata, viewports,
 * additional actions, tab order, annotations, form fields and optional content groups. The
 * internal constructor parses an existing page, and the public constructors build a blank page or
 * copy another one. Both routes read the boxes first, then the /AA actions, then set up the
 * drawing layers, then build annotations, fields and optional content groups. Drawing goes to an
 * underlay stream placed before the existing /Contents entries or to an overlay stream placed
 * after them. Save, SaveImages and SaveGraphics number and write objects from the document's
 * current SaveOptions, starting at its TrailerPosition, and Save then empties the page dictionary.
 */
using System;
using Mivoza.Pdf.Actions;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Forms;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Images;
using Mivoza.Pdf.Graphics.OptionalContent;
using Mivoza.Pdf.IO;
using Mivoza.Pdf.Spatial;
using System.Collections.Generic;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf
{
    /// <summary>
    /// Represents a page within a PDF file.
    /// </summary>
    public class PdfPage : PdfContentStreamContainer
    {
        #region Private fields

        private bool replaceContext;
        private PdfFixedDocument document;
        private PdfXmpMetadata xmpMetadata;
        private PdfAnnotationCollection annotations;
        private PdfFieldCollection fields;
        /// <summary>
        /// The stream that Graphics returns. It is always one of underlayGraphics and
        /// overlayGraphics, and it is the overlay whenever both exist, unless SetGraphicsPosition
        /// switches it.
        /// </summary>
        private PdfPageGraphics graphics;
        /// <summary>
        /// The layer inserted at index 0 of /Contents, so its operators run before the existing
        /// page content. It is null unless graphics mode bit 2 was requested.
        /// </summary>
        private PdfPageGraphics underlayGraphics;
        /// <summary>
        /// The layer appended to /Contents, so it paints over the existing content. The public
        /// parameterless constructor always creates it.
        /// </summary>
        private PdfPageGraphics overlayGraphics;
        /// <summary>
        /// Cached, parsed copies of the page box arrays. Their setters write the matching
        /// dictionary entry, and MediaBox and CropBox also push the visible box to the layers.
        /// </summary>
        private PdfStandardRectangle mediaBox;
        private PdfStandardRectangle cropBox;
        private PdfStandardRectangle artBox;
        private PdfStandardRectangle trimBox;
        private PdfStandardRectangle bleedBox;
        private PdfViewportCollection viewports;
        /// <summary>
        /// Filled by DeleteDisk from the page's /Resources /Properties, keyed by the property
        /// resource name.
        /// </summary>
        private PdfOptionalContentGroupCollection optionalContentGroups;
        /// <summary>
        /// Parsed from /AA /O and /AA /C by QuoteEmulator. Their setters write back through
        /// ListCommand.
        /// </summary>
        private PdfAction openAction;
        private PdfAction closeAction;

        #endregion Private fields

        #region Internal constructors

        /// <summary>
        /// Builds a page over a parsed page dictionary. The bits of graphicsMode choose the layers:
        /// 1 adds an overlay and 2 adds an underlay, so 3 adds both and 0 adds none. The boxes must
        /// be read before NavigateCondition because each layer receives the visible box.
        /// Annotations and fields are created empty here when requested and are filled later by
        /// other calls.
        /// </summary>
        internal PdfPage(PdfCosDictionaryContainer pageDictionary, int graphicsMode, bool createAnnotations, bool createFields) : base(pageDictionary)
        {
            ReadPageBoxes(ContentStreamContainer);
            QuoteEmulator();

            // With mode 0 /Contents is left untouched here, and graphics stays null until a later
            // NavigateCondition call.
            if (graphicsMode > 0)
            {
                NavigateCondition(graphicsMode);
            }

            if (createAnnotations)
            {
                annotations = new PdfAnnotationCollection(this);
            }

            if (createFields)
            {
                // The collection is created without an owner argument and is then tied back to
                // this page through SearchPartition.
                fields = new PdfFieldCollection(null);
                fields.SearchPartition = this;
            }

            // Metadata
            PdfCosStream metadataStream = pageDictionary[PdfNames.Metadata] as PdfCosStream;
            // Only a direct stream object is taken as metadata. Any other kind of /Metadata value
            // leaves xmpMetadata null.
            if (metadataStream != null)
            {
                xmpMetadata = new PdfXmpMetadata(metadataStream);
            }

            // Viewports
            PdfCosArray viewportArray = pageDictionary[PdfNames.VP] as PdfCosArray;
            // Viewports are wrapped only when /VP is a direct array. Otherwise Viewports stays
            // null.
            if (viewportArray != null)
            {
                viewports = new PdfViewportCollection(viewportArray);
            }

            // Optional content groups
            optionalContentGroups = new PdfOptionalContentGroupCollection();
        }

        #endregion Internal constructors

        #region Public constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfPage"/> class.
        /// </summary>
        public PdfPage() : base(new PdfCosDictionaryContainer())
        {
            // A new page has only an overlay layer, so there is no underlay and
            // SetGraphicsPosition has no effect on it.
            overlayGraphics = new PdfPageGraphics(this, false, false);

            ContentStreamContainer[PdfNames.Type] = PdfNames.Page;
            ContentStreamContainer[PdfNames.Resources] = new PdfCosDictionary();
            // /Contents starts as an array that holds just the overlay stream, so anything drawn
            // later becomes the page content.
            PdfCosArray contents = new PdfCosArray();
            ContentStreamContainer[PdfNames.Contents] = contents;
            contents.Add(overlayGraphics.SearchPlugin);

            // Sets the default 612 by 792 point (US Letter) page through the property setter. This
            // writes /MediaBox and also refreshes the overlay, because no CropBox exists yet.
            MediaBox = new PdfStandardRectangle(0, 0, 612, 792);

            // cropBox is still null here, so the overlay receives the MediaBox set just above.
            overlayGraphics.RemovePlugin(cropBox != null ? cropBox : mediaBox);
            graphics = overlayGraphics;
            annotations = new PdfAnnotationCollection(this);

            fields = new PdfFieldCollection(null);
            fields.SearchPartition = this;
            optionalContentGroups = new PdfOptionalContentGroupCollection();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfPage"/> class.
        /// </summary>
        /// <param name="src">The source page. The page will be used copied and used as a template.</param>
        public PdfPage(PdfPage src) : base(null)
        {
            // Copies a page. Each entry of the source dictionary is passed through ViewAssistant
            // before it is stored, both drawing layers are added, and annotations, fields and
            // optional content groups are rebuilt against the copy.
            if (src == null)
            {
                throw new ArgumentNullException("src");
            }

            contentStreamContainer = new PdfCosDictionaryContainer();
            // Iterates the source page's entries directly. Entries that only the source object
            // resolved, such as its boxes and rotation, are filled in afterwards.
            foreach (KeyValuePair<PdfCosName, PdfCosObject> entry in src.ContentStreamContainer.DeleteDisk)
            {
                contentStreamContainer[entry.Key] = entry.Value.ViewAssistant();
            }

            // When the copied dictionary has no /MediaBox but the source page resolved one, that
            // box's array is stored so the copy keeps the same size.
            if (contentStreamContainer[PdfNames.MediaBox] == null)
            {
                if (src.MediaBox != null)
                {
                    contentStreamContainer[PdfNames.MediaBox] = src.MediaBox.Array;
                }
            }

            if (contentStreamContainer[PdfNames.CropBox] == null)
            {
                if (src.CropBox != null)
                {
                    contentStreamContainer[PdfNames.CropBox] = src.CropBox.Array;
                }
            }

            // A missing /Rotate gets the source's normalized rotation, 0 to 359. For example, a
            // source whose resolved /Rotate is -90 gives 270 here.
            if (contentStreamContainer[PdfNames.Rotate] == null)
            {
                contentStreamContainer[PdfNames.Rotate] = new PdfCosNumber(src.Rotation);
            }

            // The steps run in the same order as in the internal constructor. NavigateCondition(3)
            // adds both layers and leaves graphics on the overlay.
            ReadPageBoxes(ContentStreamContainer);
            QuoteEmulator();
            NavigateCondition(3);

            // Both collections must exist before UncheckProcess and SelectResource run, because
            // those calls fill them.
            annotations = new PdfAnnotationCollection(this);
            fields = new PdfFieldCollection(null);
            fields.SearchPartition = this;

            // Metadata
            PdfCosStream metadataStream = contentStreamContainer[PdfNames.Metadata] as PdfCosStream;
            if (metadataStream != null)
            {
                xmpMetadata = new PdfXmpMetadata(metadataStream);
            }

            // Viewports
            PdfCosArray viewportArray = contentStreamContainer[PdfNames.VP] as PdfCosArray;
            if (viewportArray != null)
            {
                viewports = new PdfViewportCollection(viewportArray);
            }

            // Optional content groups
            optionalContentGroups = new PdfOptionalContentGroupCollection();

            // copy used optional content information
            UncheckProcess();
            // pass document optional content information so that it can be used by the WidgetToField method if the page contains form fields
            SelectResource(src.Document != null ? src.Document.Form.CosDictionary : new PdfCosDictionary());

            // Without a source document or its optional content properties, an empty dictionary is
            // passed, so DeleteDisk finds no ON array and marks every group On.
            PdfCosDictionary optionalContentProperties;
            if (src.Document == null || src.Document.OptionalContentProperties == null)
            {
                optionalContentProperties = new PdfCosDictionary();
            }
            else
            {
                optionalContentProperties = src.Document.OptionalContentProperties.CopyStream;
            }

            // Runs after SelectResource, so the group states are applied once annotations and
            // fields are in place.
            DeleteDisk(optionalContentProperties);
        }

        #endregion Public constructors

        #region Internal properties

        /// <summary>
        /// A plain flag with a getter and setter. This class keeps no other logic around it.
        /// </summary>
        internal bool ReplaceContext
        {
            get
            {
                return replaceContext;
            }
            set
            {
                replaceContext = value;
            }
        }

        #endregion Internal properties

        #region Private methods

        /// <summary>
        /// Fills the cached box fields and checks /Rotate. MediaBox and CropBox must have exactly
        /// four elements or parsing stops with PdfInvalidDataException. ArtBox, TrimBox and
        /// BleedBox arrays of any other length are ignored silently.
        /// </summary>
        private void ReadPageBoxes(PdfCosDictionaryContainer pageDictionary)
        {
            // set empty resource dictionary to / type = nil to not to think about it
            PdfCosDictionary resources = pageDictionary[PdfNames.Resources] as PdfCosDictionary;
            if (resources != null)
            {
                resources[PdfNames.Type] = null;
            }

            // Box values are looked up through PageHelper.CopyStream. Only an array result is
            // used.
            PdfCosArray mediaBoxArray = PageHelper.CopyStream(pageDictionary, PdfNames.MediaBox) as PdfCosArray;
            if (mediaBoxArray != null)
            {
                if (mediaBoxArray.Length == 4)
                {
                    mediaBox = new PdfStandardRectangle(mediaBoxArray);
                }
                else
                {
                    throw new PdfInvalidDataException("Invalid page definition. MediaBox array has not 4 elements.");
                }
            }
            else
            {
                // set default value by norm
                MediaBox = new PdfStandardRectangle(0, 0, 612, 792);
            }

            PdfCosArray cropBoxArray = PageHelper.CopyStream(pageDictionary, PdfNames.CropBox) as PdfCosArray;
            if (cropBoxArray != null)
            {
                if (cropBoxArray.Length == 4)
                {
                    // The crop box is clamped edge by edge into the MediaBox. For example, with
                    // MediaBox 0 0 612 792 and CropBox -10 0 700 800, the result is 0 0 612 792.
                    // The clamp changes only the cached object, not the dictionary array.
                    cropBox = new PdfStandardRectangle(cropBoxArray);

                    // cropbox cannot be bigger than mediabox
                    if (cropBox.LLX < mediaBox.LLX)
                    {
                        cropBox.LLX = mediaBox.LLX;
                    }
                    if (cropBox.LLY < mediaBox.LLY)
                    {
                        cropBox.LLY = mediaBox.LLY;
                    }
                    if (cropBox.URX > mediaBox.URX)
                    {
                        cropBox.URX = mediaBox.URX;
                    }
                    if (cropBox.URY > mediaBox.URY)
                    {
                        cropBox.URY = mediaBox.URY;
                    }
                }
                else
                {
                    throw new PdfInvalidDataException("Invalid page definition. CropBox array has not 4 elements.");
                }
            }

            // The other three boxes are stored without clamping.
            PdfCosArray artBoxArray = PageHelper.CopyStream(pageDictionary, PdfNames.ArtBox) as PdfCosArray;
            if (artBoxArray != null)
            {
                if (artBoxArray.Length == 4)
                {
                    artBox = new PdfStandardRectangle(artBoxArray);
                }
            }

            PdfCosArray trimBoxArray = PageHelper.CopyStream(pageDictionary, PdfNames.TrimBox) as PdfCosArray;
            if (trimBoxArray != null)
            {
                if (trimBoxArray.Length == 4)
                {
                    trimBox = new PdfStandardRectangle(trimBoxArray);
                }
            }

            PdfCosArray bleedBoxArray = PageHelper.CopyStream(pageDictionary, PdfNames.BleedBox) as PdfCosArray;
            if (bleedBoxArray != null)
            {
                if (bleedBoxArray.Length == 4)
                {
                    bleedBox = new PdfStandardRectangle(bleedBoxArray);
                }
            }

            PdfCosNumber rotate = PageHelper.CopyStream(pageDictionary, PdfNames.Rotate) as PdfCosNumber;
            if (rotate != null)
            {
                // The value is normalized into 0 to 359 before the check. -90 becomes 270 and
                // stays. 450 becomes 90 and stays. 45 is not a quarter turn, so Rotation is reset
                // to 0.
                int rotation = (int)rotate.Value;
                rotation %= 360;
                if (rotation < 0)
                {
                    rotation += 360;
                }
                switch (rotation)
                {
                    case 0:
                    case 90:
                    case 180:
                    case 270:
                        break;

                    default:
                        // The setter compares 0 with the current normalized value, so it writes
                        // /Rotate 0 and refreshes any layers that already exist.
                        Rotation = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Builds optionalContentGroups from the /OCG entries of /Resources /Properties. It applies
        /// the default configuration /D of optionalContentProperties: the /ON, /OFF and /Locked
        /// arrays. Entries are matched by comparing each indirect reference's object number with
        /// the group dictionary's OriginalObjectNumber. Direct (non-reference) entries in those
        /// arrays never match.
        /// </summary>
        internal void DeleteDisk(PdfCosDictionary optionalContentProperties)
        {
            PdfCosArray onArray = null, offArray = null, lockedArray = null;
            if (optionalContentProperties != null)
            {
                PdfCosDictionary defaultConfig = optionalContentProperties[PdfNames.D] as PdfCosDictionary;
                if (defaultConfig != null)
                {
                    onArray = defaultConfig[PdfNames.ON] as PdfCosArray;
                    offArray = defaultConfig[PdfNames.OFF] as PdfCosArray;
                    lockedArray = defaultConfig[PdfNames.Locked] as PdfCosArray;
                }
            }

            PdfCosDictionary resources = ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
            if (resources != null)
            {
                PdfCosDictionary properties = resources[PdfNames.Properties] as PdfCosDictionary;
                if (properties != null)
                {
                    // The collection's BuildBuilder flag is raised for the whole fill and lowered
                    // once every property has been added.
                    optionalContentGroups.BuildBuilder = true;
                    foreach (string key in properties.Keys)
                    {
                        PdfCosDictionaryContainer groupDictionary = properties[key] as PdfCosDictionaryContainer;
                        if (groupDictionary != null)
                        {
                            // Property entries of other types, such as membership dictionaries,
                            // are skipped and never enter the collection.
                            if (groupDictionary.GetKeyValueAsString(PdfNames.Type, "") == "/OCG")
                            {
                                PdfOptionalContentGroup group = new PdfOptionalContentGroup(groupDictionary);
                                optionalContentGroups.SearchPartition(key, group);
                                // When /ON is present, a group turns On only if it is listed.
                                // Unlisted groups keep the state the constructor gave them.
                                // Without /ON, every group defaults to On.
                                if (onArray != null)
                                {
                                    for (int i = 0; i < onArray.Length; i++)
                                    {
                                        PdfCosIndirectReference reference = onArray[i] as PdfCosIndirectReference;
                                        if (reference != null)
                                        {
                                            if (reference.ObjectNumber == groupDictionary.OriginalObjectNumber)
                                            {
                                                group.DefaultState = PdfOptionalContentGroupDefaultState.On;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    group.DefaultState = PdfOptionalContentGroupDefaultState.On;
                                }
                                // /OFF is checked after /ON, so a group listed in both ends up
                                // Off. For example, with group object 12, ON [12 0 R] and OFF [12
                                // 0 R], the group is Off.
                                if (offArray != null)
                                {
                                    for (int i = 0; i < offArray.Length; i++)
                                    {
                                        PdfCosIndirectReference reference = offArray[i] as PdfCosIndirectReference;
                                        if (reference != null)
                                        {
                                            if (reference.ObjectNumber == groupDictionary.OriginalObjectNumber)
                                            {
                                                group.DefaultState = PdfOptionalContentGroupDefaultState.Off;
                                            }
                                        }
                                    }
                                }
                                // A listed group is locked whatever its On or Off state.
                                if (lockedArray != null)
                                {
                                    for (int i = 0; i < lockedArray.Length; i++)
                                    {
                                        PdfCosIndirectReference reference = lockedArray[i] as PdfCosIndirectReference;
                                        if (reference != null)
                                        {
                                            if (reference.ObjectNumber == groupDictionary.OriginalObjectNumber)
                                            {
                                                group.Locked = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    optionalContentGroups.BuildBuilder = false;
                }
            }
        }

        /// <summary>
        /// Ensures /Contents is an array, then adds the layers that graphicsMode asks for. The
        /// underlay stream goes at index 0 and the overlay stream at the end, and each layer
        /// receives the visible box. With mode 0 only the array normalization happens, which
        /// DeployNode relies on.
        /// </summary>
        internal void NavigateCondition(int graphicsMode)
        {
            // A missing /Contents becomes a new empty array that is stored in the dictionary.
            PdfCosArray contents = null;
            if (ContentStreamContainer[PdfNames.Contents] == null)
            {
                contents = new PdfCosArray();
                ContentStreamContainer[PdfNames.Contents] = contents;
            }
            else
            {
                contents = ContentStreamContainer[PdfNames.Contents] as PdfCosArray;
            }

            //convert to array
            if (contents == null)
            {
                // A single stream or an indirect reference is wrapped in a one-element array. Any
                // other value is replaced by an empty array.
                contents = new PdfCosArray();
                PdfCosStream contentStream = ContentStreamContainer[PdfNames.Contents] as PdfCosStream;
                if (contentStream != null)
                {
                    contents.Add(contentStream);
                }
                else
                {
                    PdfCosIndirectReference contentReference = ContentStreamContainer[PdfNames.Contents] as PdfCosIndirectReference;
                    if (contentReference != null)
                    {
                        contents.Add(contentReference);
                    }
                }
                ContentStreamContainer[PdfNames.Contents] = contents;
            }

            // Both layers start with null stroke and fill color spaces on their SearchPartition.
            if ((graphicsMode & 2) == 2)
            {
                underlayGraphics = new PdfPageGraphics(this, true, false);
                underlayGraphics.SearchPartition.StrokeColorSpace = null;
                underlayGraphics.SearchPartition.FillColorSpace = null;
                // The overlay block runs later and assigns graphics again, so with mode 3 the
                // overlay is the default drawing target.
                graphics = underlayGraphics;
            }

            if ((graphicsMode & 1) == 1)
            {
                overlayGraphics = new PdfPageGraphics(this, false, true);
                overlayGraphics.SearchPartition.StrokeColorSpace = null;
                overlayGraphics.SearchPartition.FillColorSpace = null;
                graphics = overlayGraphics;
            }

            // Insertion happens after both layers exist. Putting the underlay first means existing
            // content paints over anything drawn on it.
            if ((graphicsMode & 2) == 2)
            {
                contents.Insert(0, underlayGraphics.SearchPlugin);
                underlayGraphics.RemovePlugin(cropBox != null ? cropBox : mediaBox);
            }

            if ((graphicsMode & 1) == 1)
            {
                contents.Add(overlayGraphics.SearchPlugin);
                overlayGraphics.RemovePlugin(cropBox != null ? cropBox : mediaBox);
            }
        }

        /// <summary>
        /// Turns the /Annots array into annotation objects in annotations. /Annots may be a direct
        /// array or an indirect reference, and each element may be a direct dictionary or an
        /// indirect reference, both loaded through the document's loader. Each dictionary gets /P
        /// pointing to this page. After the loop, popups are linked to their parents.
        /// </summary>
        internal void UncheckProcess()
        {
            // Annotations
            PdfCosArray annotationArray = ContentStreamContainer[PdfNames.Annots] as PdfCosArray;
            if (annotationArray == null)
            {
                PdfCosIndirectReference annotationsReference = ContentStreamContainer[PdfNames.Annots] as PdfCosIndirectReference;
                if (annotationsReference != null)
                {
                    annotationArray = document.ExtractDeployment.AllocateAspect.LoadObject(annotationsReference, document.ExtractDeployment.AllocateAspect.SecurityHandler, true, null) as PdfCosArray;
                }
            }

            // A page without a usable /Annots array keeps an empty annotations collection.
            if (annotationArray == null)
            {
                return;
            }

            for (int index = 0; index < annotationArray.Length; index++)
            {
                PdfAnnotation annotation = null;
                PdfCosDictionary annotationDictionary = annotationArray[index] as PdfCosDictionary;
                if (annotationDictionary == null)
                {
                    PdfCosIndirectReference reference = annotationArray[index] as PdfCosIndirectReference;
                    if (reference != null)
                    {
                        annotationDictionary = document.ExtractDeployment.AllocateAspect.LoadObject(reference, document.ExtractDeployment.AllocateAspect.SecurityHandler, true, null) as PdfCosDictionary;
                    }
                }
                if (annotationDictionary != null)
                {
                    annotationDictionary[PdfNames.P] = ContentStreamContainer;
                    string subtype = annotationDictionary.GetKeyValueAsString(PdfNames.Subtype, "");
                    // An element without /Subtype whose /Type is not /Annot is taken as a
                    // container. Its direct dictionary kids are spliced in right after it, the
                    // element is removed, and index is stepped back so the first kid is handled
                    // next. For example, [A, F(K1, K2), B] at index 1 becomes [A, K1, K2, B], and
                    // the next pass looks at K1.
                    if (subtype == "")
                    {
                        if ((annotationDictionary.GetKeyValueAsString(PdfNames.Type, "")) != "/Annot")
                        {
                            PdfCosArray kids = annotationDictionary[PdfNames.Kids] as PdfCosArray;
                            if (kids != null)
                            {
                                int inserted = 0;
                                for (int k = 0; k < kids.Length; k++)
                                {
                                    PdfCosDictionary kid = kids[k] as PdfCosDictionary;
                                    if (kid != null)
                                    {
                                        annotationArray.Insert(index + inserted + 1, kid);
                                        inserted++;
                                    }
                                }
                            }
                            annotationArray.RemoveAt(index);
                            index--;
                            continue;
                        }
                    }
                    // A widget is first looked up among the existing fields with QuoteResource.
                    // Only when that finds nothing is a new field built from the dictionary, and
                    // its first widget is used.
                    if (subtype == "/Widget" && fields != null)
                    {
                        annotation = fields.QuoteResource(annotationDictionary);
                        if (annotation == null)
                        {
                            PdfField field = AcroFormHelper.CreateField(annotationDictionary, false);
                            if (field.Widgets.Count > 0)
                            {
                                annotation = field.Widgets[0];
                            }
                        }
                    }
                    // Other subtypes, widgets that produced no field widget, and pages without a
                    // fields collection go through the generic factory.
                    if (annotation == null)
                    {
                        annotation = PdfAnnotation.ConnectComponent(annotationDictionary);
                    }
                    annotations.Add(annotation);
                    // The HideActivator flag is cleared on every dictionary that was added.
                    annotationDictionary.HideActivator = false;
                }
            }

            // A popup's /Parent entry is compared with each annotation's dictionary using ==. The
            // first match becomes its Parent, and popups with no match keep no parent.
            for (int i = 0; i < annotations.Count; i++)
            {
                if (annotations[i].Type == PdfAnnotationType.Popup)
                {
                    PdfPopupAnnotation popup = annotations[i] as PdfPopupAnnotation;
                    if (popup.DisposeToolbar[PdfNames.Parent] != null)
                    {
                        for (int j = 0; j < annotations.Count; j++)
                        {
                            if (popup.DisposeToolbar[PdfNames.Parent] == annotations[j].DisposeToolbar)
                            {
                                popup.Parent = annotations[j];
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the page open (/O) and close (/C) entries of /AA, and only when /AA is a
        /// direct dictionary.
        /// </summary>
        internal void QuoteEmulator()
        {
            PdfCosDictionary additionalActions = contentStreamContainer[PdfNames.AA] as PdfCosDictionary;
            if (additionalActions != null)
            {
                ReadAdditionalAction(additionalActions, "/O", ref openAction);
                ReadAdditionalAction(additionalActions, "/C", ref closeAction);
            }
        }

        /// <summary>
        /// action is passed by reference so the same helper can fill either field. An entry that is
        /// not a direct dictionary leaves the field as it was.
        /// </summary>
        private void ReadAdditionalAction(PdfCosDictionary additionalActions, string key, ref PdfAction action)
        {
            PdfCosDictionary actionDictionary = additionalActions[key] as PdfCosDictionary;
            if (actionDictionary != null)
            {
                action = PdfAction.CreateAction(actionDictionary);
            }
        }

        /// <summary>
        /// Writes an action's dictionary under key in /AA, creating /AA when needed. A null action
        /// removes key instead, and /AA itself is removed once it has no entries left, so the page
        /// does not keep an empty /AA.
        /// </summary>
        internal void ListCommand(string key, PdfAction action)
        {
            PdfCosDictionary additionalActions;

            if (action != null)
            {
                additionalActions = contentStreamContainer[PdfNames.AA] as PdfCosDictionary;
                if (additionalActions == null)
                {
                    additionalActions = new PdfCosDictionary();
                    contentStreamContainer[PdfNames.AA] = additionalActions;
                }
                additionalActions[key] = action.CosAction;
            }
            else
            {
                PdfCosDictionary existingActions = contentStreamContainer[PdfNames.AA] as PdfCosDictionary;
                    if (existingActions != null)
                {
                    existingActions[key] = null;
                    if (existingActions.Count == 0)
                    {
                        contentStreamContainer[PdfNames.AA] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds each widget annotation as a merged field that is linked to acroForm. The widget
        /// is replaced in place, at the same index, with the new field's first widget, and the
        /// field is added to fields. The fields.SearchPlugin flag stays raised while these fields
        /// are added. It needs both annotations and fields to exist.
        /// </summary>
        internal void SelectResource(PdfCosDictionary acroForm)
        {
            fields.SearchPlugin = true;

            for (int i = 0; i < annotations.Count; i++)
            {
                if (annotations[i].DisposeToolbar.SelectSolution("/Subtype", "") == "/Widget")
                {
                    // A null merged dictionary leaves the annotation unchanged and adds no field.
                    PdfCosDictionary fieldDictionary = AcroFormHelper.CreateMergedField(annotations[i].DisposeToolbar);
                    if (fieldDictionary != null)
                    {
                        fieldDictionary[PdfNames.AcroForm] = acroForm;
                        PdfField field = AcroFormHelper.CreateField(fieldDictionary, true);
                        annotations[i] = (PdfAnnotation)field.Widgets[0];
                        fields.Add(field);
                    }
                }
            }

            fields.SearchPlugin = false;
        }

        /// <summary>
        /// Flattens widgets into page content. Visible and Default widgets draw their appearance,
        /// through EditImage, into a content stream that carries the FlateWriter form-fields layer
        /// marker. Every widget, drawn or not, is removed from annotations, and fields is cleared
        /// afterwards.
        /// </summary>
        internal void DeployNode(bool flag)
        {
            // Draw forms
            PdfCosStream formStream = null;
            bool isNewStream = true;
            if (ContentStreamContainer != null)
            {
                // Mode 0 only makes /Contents an array, so the loop below can index it.
                NavigateCondition(0);
                PdfCosArray contents = ContentStreamContainer[PdfNames.Contents] as PdfCosArray;
                // If more than one stream carries the marker, the last one wins. Finding one means
                // new drawing is appended to it rather than to a new stream.
                for (int i = 0; i < contents.Length; i++)
                {
                    PdfCosStream stream = contents[i] as PdfCosStream;
                    if (stream != null)
                    {
                        if(stream.GetKeyValueAsString(FlateWriter.xfsType, "") == FlateWriter.formFieldsLayer.Value)
                        {
                            formStream = stream;
                            isNewStream = false;
                        }
                    }
                }
                if (formStream == null)
                {
                    formStream = new PdfCosStream();
                    formStream[FlateWriter.xfsType] = FlateWriter.formFieldsLayer;
                    formStream.InternalStream = new PdfBlockStream();
                }
                bool drawn = false;
                // j advances only past non-widgets, because removing a widget shifts the next item
                // into position j.
                for (int j = 0; j < annotations.Count;)
                {
                    PdfFieldWidget widget = annotations[j] as PdfFieldWidget;
                    if (widget != null)
                    {
                        if (widget.Visibility == PdfFieldWidgetVisibility.Visible || widget.Visibility == PdfFieldWidgetVisibility.Default)
                        {
                            widget.EditImage(formStream.InternalStream, flag);
                            drawn = true;
                        }
                        annotations.Remove(widget);
                    }
                    else
                    {
                        j++;
                    }
                }

                fields.Clear();


                // A new marker stream is attached only when something was drawn, so pages whose
                // widgets are all hidden gain no empty stream.
                if (drawn == true && isNewStream == true)
                {
                    contents.Add(formStream);
                }
            }
        }

        /// <summary>
        /// Passes flags to PageHelper.SearchPartition over the resources returned by SplitStore,
        /// then to each annotation's ResolveSelection. The visited map lets that resource walk keep
        /// track of dictionaries it has already handled.
        /// </summary>
        internal void InsertDrive(int flags)
        {
            // Draw
            PdfCosDictionary resources = SplitStore();
            if (resources != null)
            {
                Dictionary<PdfCosDictionary, PdfCosDictionary> visited = new Dictionary<PdfCosDictionary, PdfCosDictionary>();
                PageHelper.SearchPartition(resources, visited, flags);
            }

            if (annotations != null)
            {
                for (int i = 0; i< annotations.Count; i++)
                {
                    annotations[i].ResolveSelection(flags);
                }
            }
        }

        /// <summary>
        /// Writes a restore-graphics-state operator to the current layer's stream. It pairs with
        /// the save written by UnregisterDeployment.
        /// </summary>
        internal override void ProcessXmlFile()
        {
            PdfOperatorWriter.RestoreGraphicsState(graphics.SearchPlugin.InternalStream);
        }

        /// <summary>
        /// Saves the graphics state, then writes the rotation transform for the visible box
        /// (CropBox, else MediaBox) and the current Rotation into the current layer's stream.
        /// </summary>
        internal override void UnregisterDeployment()
        {
            PdfOperatorWriter.SaveGraphicsState(graphics.SearchPlugin.InternalStream);
            PdfStandardRectangle visibleBox = cropBox != null ? cropBox : mediaBox;

            PdfOperatorWriter.WritePageRotationTransform(graphics.SearchPlugin.InternalStream, visibleBox.LLX, visibleBox.LLY, visibleBox.URX, visibleBox.URY, Rotation);
        }

        /// <summary>
        /// Looks the name up in the collection that DeleteDisk keyed by /Properties resource names.
        /// </summary>
        internal override PdfOptionalContentGroup ViewAssistant(string name)
        {
            return OptionalContentGroups[name];
        }

        /// <summary>
        /// Removes every /Image entry from an /XObject dictionary and walks the /Resources of each
        /// XObject it meets, so nested forms are stripped too. visited stops the walk from handling
        /// a shared or self-referencing stream twice.
        /// </summary>
        private void RemoveImageXObjects(PdfCosDictionary resources, Dictionary<PdfCosStream, bool> visited)
        {
            // Recursively remove all image XObjects from the resource dictionaries.
            PdfCosDictionary xObjects = resources[PdfNames.XObject] as PdfCosDictionary;
            if (xObjects != null)
            {
                foreach (string key in xObjects.Keys)
                {
                    PdfCosStream xObject = xObjects[key] as PdfCosStream;
                    if (xObject != null)
                    {
                        if (!visited.ContainsKey(xObject))
                        {
                            visited[xObject] = true;
                            if (xObject.GetKeyValueAsString(PdfNames.Subtype, "") == "/Image")
                            {
                                // The entry is set to null, but the walk still goes on into the
                                // image's own /Resources, if it has any.
                                xObjects[key] = null;
                            }

                            PdfCosDictionary xObjectResources = xObject[PdfNames.Resources] as PdfCosDictionary;
                            if (xObjectResources != null)
                            {
                                RemoveImageXObjects(xObjectResources, visited);
                            }
                        }
                    }
                }
            }
        }

        #endregion Private methods

        #region Public properties

        /// <summary>
        /// Gets the underlying PDF document COS object.
        /// </summary>
        public PdfCosDictionary CosDictionary => contentStreamContainer;

        /// <summary>
        /// Gets the parent PDF document.
        /// </summary>
        public PdfFixedDocument Document
        {
            // The document is assigned by internal code. Until then it is null, and Save,
            // SaveImages and SaveGraphics throw.
            get
            {
                return document;
            }
            internal set
            {
                document = value;
            }
        }

        /// <summary>
        /// Gets or sets the page metadata. The metadata is not supported in legacy format (version 1.4 and older).
        /// </summary>
        public PdfXmpMetadata XmpMetadata
        {
            get
            {
                return xmpMetadata;
            }
            set
            {
                // Assigning a value stores its SplitQueue as /Metadata. Assigning null removes the
                // entry.
                xmpMetadata = value;
                if (xmpMetadata != null)
                {
                    contentStreamContainer[PdfNames.Metadata] = xmpMetadata.SplitQueue;
                }
                else
                {
                    contentStreamContainer[PdfNames.Metadata] = null;
                }
            }
        }

        /// <summary>
        /// Gets the page annotations, if any.
        /// </summary>
        public PdfAnnotationCollection Annotations
        {
            get
            {
                return annotations;
            }
        }

        /// <summary>
        /// Gets the page form fields, if any.
        /// </summary>
        public PdfFieldCollection Fields
        {
            get
            {
                return fields;
            }
        }

        /// <summary>
        /// Gets the graphics instance for drawing on the page.
        /// </summary>
        public PdfPageGraphics Graphics
        {
            get
            {
                return graphics;
            }
            internal set
            {
                // The only supported assignment is null while the underlay is active. It falls
                // back to the overlay and drops the underlay. Any other assignment is ignored.
                if (graphics == underlayGraphics)
                {
                    if (value == null)
                    {
                        graphics = overlayGraphics;
                        underlayGraphics = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the page MediaBox, which defines the boundaries of the physical medium on which the page is intended to be displayed or printed.
        /// </summary>
        public PdfStandardRectangle MediaBox
        {
            get
            {
                return mediaBox;
            }
            set
            {
                // MediaBox cannot be removed. Null throws instead of deleting the entry.
                if (value == null)
                {
                    throw new ArgumentNullException("MediaBox", "MediaBox cannot be null.");
                }
                // The check compares references, so assigning the same object again does not
                // rewrite the array. A new object with the same values does rewrite it.
                if (mediaBox != value)
                {
                    mediaBox = value;
                    ContentStreamContainer[PdfNames.MediaBox] = mediaBox.Array;
                }
                // When a CropBox exists it is the visible box, so the layers keep their CropBox
                // and MediaBox changes do not affect them.
                if (cropBox == null)// update drawing only if MediaBox is used
                {
                    if (underlayGraphics != null)
                    {
                        underlayGraphics.RemovePlugin(mediaBox);
                    }
                    if (overlayGraphics != null)
                    {
                        overlayGraphics.RemovePlugin(mediaBox);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the page CropBox, which defines the visible region of default user space.
        /// </summary>
        public PdfStandardRectangle CropBox
        {
            get
            {
                return cropBox;
            }
            set
            {
                // Null removes /CropBox from the dictionary through HideServer. The layers then
                // fall back to the MediaBox.
                if (value == null)
                {
                    ContentStreamContainer.HideServer("/CropBox");
                    cropBox = value;
                }
                else if (cropBox != value)
                {
                    cropBox = value;
                    ContentStreamContainer[PdfNames.CropBox] = cropBox.Array;
                }

                // The layers are refreshed on every assignment, even the same box object, so
                // changes made to that object in place still reach them.
                if (underlayGraphics != null)
                {
                    underlayGraphics.RemovePlugin(cropBox != null ? cropBox : mediaBox);
                }
                if (overlayGraphics != null)
                {
                    overlayGraphics.RemovePlugin(cropBox != null ? cropBox : mediaBox);
                }
            }
        }

        /// <summary>
        /// Gets or sets the page ArtBox, which defines the extent of the page's meaningful content (including potential white space) as intended by the page's creator.
        /// </summary>
        public PdfStandardRectangle ArtBox
        {
            get
            {
                return artBox;
            }
            set
            {
                // Null deletes /ArtBox through HideServer. A new object replaces the array, and
                // the same object again changes nothing.
                if (value == null)
                {
                    ContentStreamContainer.HideServer("/ArtBox");
                    artBox = value;
                }
                else
                {
                    if (artBox != value)
                    {
                        artBox = value;
                        ContentStreamContainer[PdfNames.ArtBox] = artBox.Array;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the page TrimBox, which defines the intended dimensions of the finished page after trimming.
        /// </summary>
        public PdfStandardRectangle TrimBox
        {
            get
            {
                return trimBox;
            }
            set
            {
                // Works like ArtBox. Null removes /TrimBox, and a different object is stored as
                // its array.
                if (value == null)
                {
                    ContentStreamContainer.HideServer("/TrimBox");
                    trimBox = value;
                }
                else
                {
                    if (trimBox != value)
                    {
                        trimBox = value;
                        ContentStreamContainer[PdfNames.TrimBox] = trimBox.Array;
                    }
                }

            }
        }

        /// <summary>
        /// Gets or sets the page BleedBox, which defines the extent of the page's contents to be shown when output in a production environment.
        /// </summary>
        public PdfStandardRectangle BleedBox
        {
            get
            {
                return bleedBox;
            }
            set
            {
                // Works like ArtBox. Null removes /BleedBox, and a different object is stored as
                // its array.
                if (value == null)
                {
                    ContentStreamContainer.HideServer("/BleedBox");
                    bleedBox = value;
                }
                else
                {
                    if (bleedBox != value)
                    {
                        bleedBox = value;
                        ContentStreamContainer[PdfNames.BleedBox] = bleedBox.Array;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the page's desired width. This value does respect the /CropBox value and page rotation.
        /// </summary>
        public double Width
        {
            get
            {
                // Rotation is already in 0 to 359, so Math.Abs does not change it. At 90 or 270
                // the visible box's height is returned. For example, a 612 by 792 MediaBox with no
                // CropBox rotated 90 gives a Width of 792.
                int rotation = Math.Abs(Rotation);
                PdfStandardRectangle box = CropBox;
                if (box == null)
                {
                    box = MediaBox;
                }
                switch (rotation)
                {
                    case 0:
                    case 180:
                        return box.Width;
                    default:
                        return box.Height;
                }
            }
            set
            {
                // Zero and negative widths throw.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("Width");
                }
                int rotation = Math.Abs(Rotation);
                bool isRotated = rotation == 90 || rotation == 270;
                PdfStandardRectangle box = CropBox;
                if (box == null)
                {
                    // Without a CropBox, a copy of the MediaBox corners is used and later becomes
                    // the new CropBox.
                    box = new PdfStandardRectangle(mediaBox.LLX, mediaBox.LLY, mediaBox.URX, mediaBox.URY);
                }
                // On a quarter-turned page the visual width is the box height. So with Rotation
                // 90, setting Width to 500 sets box.Height and mediaBox.Height to 500. The
                // MediaBox object is changed in place, not through its setter.
                if (isRotated == true)
                {
                    box.Height = value;
                    mediaBox.Height = value;
                }
                else
                {
                    box.Width = value;
                    mediaBox.Width = value;
                }
                // Assigning through CropBox stores /CropBox and refreshes both layers with the
                // resized box.
                CropBox = box;
            }
        }

        /// <summary>
        /// Gets or sets the page's desired height. This value does respect the /CropBox value and page rotation.
        /// </summary>
        public double Height
        { 
            get
            {
                // This mirrors Width. At 0 or 180 the box height is returned, and at any other
                // rotation the box width.
                int rotation = Math.Abs(Rotation);
                PdfStandardRectangle box = CropBox;
                if (box == null)
                {
                    box = MediaBox;
                }
                switch (rotation)
                {
                    case 0:
                    case 180:
                        return box.Height;
                    default:
                        return box.Width;
                }
            }
            set
            {
                // Zero and negative heights throw.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("Height");
                }
                int rotation = Math.Abs(Rotation);
                bool isRotated = rotation == 90 || rotation == 270;
                PdfStandardRectangle box = CropBox;
                if (box == null)
                {
                    box = new PdfStandardRectangle(mediaBox.LLX, mediaBox.LLY, mediaBox.URX, mediaBox.URY);
                }
                // On a quarter-turned page the visual height is the box width. Both the working
                // box and the MediaBox object change in place before the CropBox assignment.
                if (isRotated == true)
                {
                    box.Width = value;
                    mediaBox.Width = value;
                }
                else
                {
                    box.Height = value;
                    mediaBox.Height = value;
                }
                CropBox = box;
            }
        }

        /// <summary>
        /// Gets or sets the page rotation.
        /// </summary>
        public int Rotation
        {
            get
            {
                // A missing /Rotate counts as 0. The stored number is cast to int and normalized,
                // so -90 reads as 270 and 450 reads as 90.
                PdfCosNumber rotate = PageHelper.CopyStream(contentStreamContainer, PdfNames.Rotate) as PdfCosNumber;
                int rotation = rotate != null ? (int)rotate.Value : 0;
                rotation %= 360;
                if (rotation < 0)
                {
                    rotation += 360;
                }
                return rotation;
            }
            set
            {
                // Only 0, 90, 180 and 270 are accepted. Values such as -90 or 360 throw
                // ArgumentOutOfRangeException.
                switch (value)
                {
                    case 0:
                    case 90:
                    case 180:
                    case 270:
                        // /Rotate is written, and the layers refreshed, only when the normalized
                        // current value differs.
                        if (Rotation != value)
                        {
                            ContentStreamContainer[PdfNames.Rotate] = new PdfCosNumber(value);
                            if (underlayGraphics != null)
                            {
                                underlayGraphics.RemovePlugin(cropBox != null ? cropBox : mediaBox);
                            }
                            if (overlayGraphics != null)
                            {
                                overlayGraphics.RemovePlugin(cropBox != null ? cropBox : mediaBox);
                            }
                        }
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("Rotation");
                }
            }
        }

        /// <summary>
        /// Gets or sets the unit size in points (default value: 1). Available since Adobe reader 6.0
        /// </summary>
        public double UserUnit
        {
            get
            {
                // A missing /UserUnit counts as 1, and a negative stored value also reads as 1.
                PdfCosNumber userUnit = PageHelper.CopyStream(contentStreamContainer, PdfNames.UserUnit) as PdfCosNumber;
                double unit = userUnit != null ? userUnit.Value : 1;
                if (unit < 0) // Must be a positive number (PDF spec. 1.7 page 76)
                {
                    unit = 1;
                }
                return unit;
            }
            set
            {
                // The setter rejects zero as well as negatives.
                if (value <= 0) // Must be a positive number (PDF spec. 1.7 page 76)
                {
                    throw new ArgumentOutOfRangeException("UserUnit");
                }
                ContentStreamContainer[PdfNames.UserUnit] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets the page viewports.
        /// </summary>
        public PdfViewportCollection Viewports
        {
            get
            {
                return viewports;
            }
            set
            {
                // A non-null collection is stored through its UpdateRegistry value. Null removes
                // /VP.
                viewports = value;
                if (viewports != null)
                {
                    CosDictionary[PdfNames.VP] = viewports.UpdateRegistry;
                }
                else
                {
                    CosDictionary[PdfNames.VP] = null;
                }
            }
        }

        /// <summary>
        /// Gets the page optional content groups which are used in the page.
        /// </summary>
        public PdfOptionalContentGroupCollection OptionalContentGroups
        {
            get
            {
                return optionalContentGroups;
            }
            internal set
            {
                optionalContentGroups = value;
            }
        }

        /// <summary>
        /// Gets or sets the method by which annotations are processed in an interactive environment. This setting is not yet used by Mivoza.Pdf.
        /// </summary>
        public PdfPageTabOrder TabOrder
        {
            get
            {
                // A missing or unrecognized /Tabs value reads as Row.
                PdfPageTabOrder returnValue = PdfPageTabOrder.Row;
                string tabs = CosDictionary.GetKeyValueAsString(PdfNames.Tabs, "");
                switch (tabs)
                {
                    case "/R":
                        returnValue = PdfPageTabOrder.Row;
                        break;
                    case "/C":
                        returnValue = PdfPageTabOrder.Column;
                        break;
                    case "/S":
                        returnValue = PdfPageTabOrder.Structure;
                        break;
                    case "/A":
                        returnValue = PdfPageTabOrder.Annotations;
                        break;
                    case "/W":
                        returnValue = PdfPageTabOrder.Widgets;
                        break;
                }
                return returnValue;
            }
            set
            {
                string tabs = null;
                // The five listed values are written as a slash plus the first letter of the enum
                // name, so Column becomes "/C". Any other value leaves tabs null, which removes
                // /Tabs.
                switch (value)
                {
                    case PdfPageTabOrder.Annotations:
                    case PdfPageTabOrder.Column:
                    case PdfPageTabOrder.None:
                    case PdfPageTabOrder.Row:
                    case PdfPageTabOrder.Structure:
                        tabs = "/" + value.ToString().Substring(0, 1);
                        break;
                }
                CosDictionary[PdfNames.Tabs] = tabs == null ? null : new PdfCosName(tabs);
            }
        }

        /// <summary>
        /// Gets or sets the page open action.
        /// </summary>
        public PdfAction OpenAction
        {
            get
            {
                return openAction;
            }
            set
            {
                openAction = value;
                // Storing the field first keeps the getter in step with the /AA entry that
                // ListCommand writes or removes.
                ListCommand("/O", openAction);
            }
        }

        /// <summary>
        /// Gets or sets the page close action.
        /// </summary>
        public PdfAction CloseAction
        {
            get
            {
                return closeAction;
            }
            set
            {
                closeAction = value;
                ListCommand("/C", closeAction);
            }
        }
        #endregion Public properties

        #region Internal methods

        /// <summary>
        /// Replaces an array /Contents with one FlateDecode-tagged stream. It concatenates each
        /// stream's decoded data, runs the buffer through Filter.QuoteResource, and stores the
        /// result. A /Contents that is not an array is left unchanged.
        /// </summary>
        internal void SelectSolution()
        {
            PdfCosArray contents = CosDictionary[PdfNames.Contents] as PdfCosArray;
            if (contents != null)
            {
                PdfBlockStream buffer = new PdfBlockStream();
                for (int i = 0; i < contents.Length; i++)
                {
                    PdfCosStream stream = contents[i] as PdfCosStream;
                    stream.DecodedStream.WriteTo(buffer);
                    // The space between streams keeps the last operator of one stream from running
                    // into the first token of the next.
                    buffer.WriteByte((byte)' ');
                }
                PdfCosStream mergedStream = new PdfCosStream();
                mergedStream.InternalStream = Filter.QuoteResource(buffer);
                mergedStream[PdfNames.Filter] = PdfNames.FlateDecode;
                CosDictionary[PdfNames.Contents] = mergedStream;
            }
        }

        #endregion Internal methods

        #region Public methods

        /// <summary>
        /// Sets Graphics object drawing position in the page draw context.
        /// </summary>
        /// <param name="graphicsPosition">Graphics position value</param>
        /// <seealso cref="PdfPageGraphicsPosition"/>
        public void SetGraphicsPosition(PdfPageGraphicsPosition graphicsPosition)
        {
            // Without an underlay, graphics stays on the overlay whatever value is asked for. Any
            // position other than OverExistingPageContent selects the underlay.
            if (underlayGraphics != null)
            {
                graphics = graphicsPosition == PdfPageGraphicsPosition.OverExistingPageContent ? overlayGraphics : underlayGraphics;
            }
        }

        /// <summary>
        /// Saves the page to a PDF file.
        /// </summary>
        public void Save()
        {
            // Save needs a document and an active save, meaning SaveOptions has been set by
            // BeginSave. Otherwise it throws InvalidOperationException.
            if (document == null)
            {
                throw new InvalidOperationException("The page must be included in a document before it can be saved.");
            }

            if (document.SaveOptions == null)
            {
                throw new InvalidOperationException("Save procedure must be initiated using PdfDocument.BeginSave before saving the page.");
            }

            if (document.SaveOptions.StandardFormatter != null)
            {
                document.SaveOptions.StandardFormatter.PrepareDocument(document, false);
            }
            // Numbering comes first so that every object has its number before any object is
            // written. Each AssignObjectNumber call returns the next free number. For example,
            // with TrailerPosition 100 and three objects that take one number each, they get 100,
            // 101 and 102, and nextObjectNumber ends at 103.
            Dictionary<IIndirectObject, bool> objects = document.ExtractDeployment.SortConnection.CollectPageObjects(contentStreamContainer);
            long nextObjectNumber = document.SaveOptions.TrailerPosition;
            foreach (KeyValuePair<IIndirectObject, bool> entry in objects)
            {
                nextObjectNumber = entry.Key.AssignObjectNumber(document.SaveOptions, nextObjectNumber);
            }

            // The offset table is grown to hold the highest number handed out, 102 in the example
            // above.
            document.SaveOptions.EnsureObjectOffsetCapacity(nextObjectNumber - 1);

            PdfCosDictionaryContainer dictionary = null;
            foreach (KeyValuePair<IIndirectObject, bool> item in objects)
            {
                dictionary = item.Key as PdfCosDictionaryContainer;
                if (dictionary != null)
                {
                    // Dictionaries carrying the FlateWriter.xfsTrueTypeParser key are numbered but
                    // not written here.
                    if (dictionary[FlateWriter.xfsTrueTypeParser] != null)
                    {
                        continue;
                    }
                }
                item.Key.Write(document.SaveOptions, item.Key.Number);
            }
            // Advancing TrailerPosition lets the next page or image save continue numbering after
            // these objects.
            document.SaveOptions.TrailerPosition = nextObjectNumber;

            // release used resources
            annotations = null;
            fields = null;

            underlayGraphics = null;
            overlayGraphics = null;
            graphics = null;

            // Parent and Resources are kept aside because UnregisterDeployment on the dictionary
            // clears it. Only those two entries and /Type /Page are put back.
            PdfCosDictionary resources = contentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
            PdfCosObject parent = contentStreamContainer[PdfNames.Parent];
            contentStreamContainer.UnregisterDeployment(); // not to save unnecessary references
            contentStreamContainer[PdfNames.Parent] = parent;
            contentStreamContainer[PdfNames.Resources] = resources;
            contentStreamContainer[PdfNames.Type] = PdfNames.Page;

            // Image XObjects are then removed from the kept resources, including those inside
            // nested forms.
            if (resources != null)
            {
                Dictionary<PdfCosStream, bool> visited = new Dictionary<PdfCosStream, bool>();
                RemoveImageXObjects(resources, visited);
                visited.Clear();
            }
        }

        /// <summary>
        /// Saves the page images.
        /// </summary>
        public void SaveImages()
        {
            // This needs the same preconditions as Save: a document and an active save.
            if (document == null)
            {
                throw new InvalidOperationException("The page must be included in a document before images can be saved.");
            }

            if (document.SaveOptions == null)
            {
                throw new InvalidOperationException("Save procedure must be initiated using PdfDocument.BeginSave before saving the images.");
            }

            List<IIndirectObject> objects = new List<IIndirectObject>();
            PdfCosDictionary resources = contentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
            if (resources != null)
            {
                PdfCosDictionary xObjects = resources[PdfNames.XObject] as PdfCosDictionary;
                if (xObjects != null)
                {
                    // Gathers the objects reachable from each direct XObject stream, in key order,
                    // into one list for numbering.
                    foreach (string key in xObjects.Keys)
                    {
                        PdfCosStream xObject = xObjects[key] as PdfCosStream;
                        if (xObject != null)
                        {
                            foreach (KeyValuePair<IIndirectObject, bool> entry in document.ExtractDeployment.SortConnection.CollectPageObjects(xObject))
                            {
                                objects.Add(entry.Key);
                            }
                        }
                    }
                }
            }

            // All the objects are numbered before any is written, starting at TrailerPosition, the
            // same way Save does it.
            long nextObjectNumber = document.SaveOptions.TrailerPosition;
            for (int i = 0; i < objects.Count; i++)
            {
                nextObjectNumber = objects[i].AssignObjectNumber(document.SaveOptions, nextObjectNumber);
            }

            document.SaveOptions.EnsureObjectOffsetCapacity(nextObjectNumber - 1);
            for (int i = 0; i < objects.Count; i++)
            {
                objects[i].Write(document.SaveOptions, objects[i].Number);
            }
            document.SaveOptions.TrailerPosition = nextObjectNumber;

            // release used resources
            for (int j = 0; j < objects.Count; j++)
            {
                PdfCosStream stream = objects[j] as PdfCosStream;
                if (stream != null)
                {
                    stream.InternalStream = null;
                }
            }
        }

        /// <summary>
        /// Saves the page graphics.
        /// </summary>
        public void SaveGraphics()
        {
            if (document == null)
            {
                throw new InvalidOperationException("The page must be included in a document before images can be saved.");
            }

            if (document.SaveOptions == null)
            {
                throw new InvalidOperationException("Save procedure must be initiated using PdfDocument.BeginSave before saving the images.");
            }
            // Numbering starts at the current TrailerPosition, the same way Save does it.
            long nextObjectNumber = document.SaveOptions.TrailerPosition;

            // save graphics
            PdfCosArray contents = contentStreamContainer[PdfNames.Contents] as PdfCosArray;
            // Only direct streams that carry a /Filter entry are numbered and written. Streams
            // without a filter stay in /Contents and are not written here.
            for (int i = 0; i < contents.Length; i++)
            {
                PdfCosStream stream = contents[i] as PdfCosStream;
                if (stream != null)
                {
                    if (stream[PdfNames.Filter] != null)
                    {
                        nextObjectNumber = stream.PublishDirectory(document.SaveOptions, nextObjectNumber);
                    }
                }
            }
            document.SaveOptions.EnsureObjectOffsetCapacity(nextObjectNumber - 1);
            for (int j = 0; j < contents.Length; j++)
            {
                PdfCosStream stream = contents[j] as PdfCosStream;
                if (stream != null)
                {
                    if (stream[PdfNames.Filter] != null)
                    {
                        stream.Save(document.SaveOptions, stream.ExtractDeployment);
                        // The data of each written stream is set to null.
                        stream.InternalStream = null;
                    }
                }

            }
            document.SaveOptions.TrailerPosition = nextObjectNumber;
        }

        /// <summary>
        /// Converts an absolute visual coordinate in reader's coordinate system to a normalized coordinate in the default user space with origin at the lower left corner of the MediaBox.
        /// </summary>
        /// <param name="point">A point in visual (reader's) coordinate system.</param>
        /// <returns>Converted point</returns>
        public PdfPoint ConvertVisualPointToStandardPoint(PdfPoint point)
        {
            // The conversion itself happens in PageHelper.UpdateRegistry, which receives this
            // page.
            PdfPoint returnValue = PageHelper.UpdateRegistry(point, this);
            return returnValue;
        }

        /// <summary>
        /// Converts a normalized coordinate in the default user space with origin at the lower left corner of the MediaBox to an absolute visual coordinate in reader's coordinate system.
        /// </summary>
        /// <param name="point">A normalized point in reader's default user space with origin at the lower left corner of the MediaBox.</param>
        /// <returns>Converted point</returns>
        public PdfPoint ConvertStandardPointToVisualPoint(PdfPoint point)
        {
            // The conversion itself happens in PageHelper.RebuildControl, which receives this
            // page.
            PdfPoint returnValue = PageHelper.RebuildControl(point, this);
            return returnValue;
        }

        /// <summary>
        /// Converts an absolute visual rectangle in reader's coordinate system to a normalized rectangle coordinates in the default user space with origin at the lower left corner of the MediaBox.
        /// </summary>
        /// <param name="visualRectangle">A rectangle in visual (reader's) coordinate system.</param>
        /// <returns>Converted rectangle</returns>
        public PdfStandardRectangle ConvertVisualRectangleToStandardRectangle(PdfVisualRectangle visualRectangle)
        {
            // The top-left and bottom-right visual corners are converted, then ordered with Min
            // and Max so the result is a normalized rectangle even when the mapping flips or swaps
            // axes. For example, converted corners (110, 722) and (10, 772) give LLX 10, LLY 722,
            // URX 110, URY 772.
            PdfPoint firstCorner = ConvertVisualPointToStandardPoint(new PdfPoint(visualRectangle.Left, visualRectangle.Top));
            PdfPoint secondCorner = ConvertVisualPointToStandardPoint(new PdfPoint(visualRectangle.Left + visualRectangle.Width, visualRectangle.Top + visualRectangle.Height));
            return new PdfStandardRectangle(
                Math.Min(firstCorner.X, secondCorner.X),
                Math.Min(firstCorner.Y, secondCorner.Y),
                Math.Max(firstCorner.X, secondCorner.X),
                Math.Max(firstCorner.Y, secondCorner.Y));
        }

        /// <summary>
        /// Converts a normalized rectangle coordinates in the default user space with origin at the lower left corner of the MediaBox to an absolute visual rectangle in reader's coordinate system.
        /// </summary>
        /// <param name="standardRectangle">A normalized rectangle in reader's default user space with origin at the lower left corner of the MediaBox.</param>
        /// <returns>Converted rectangle</returns>
        public PdfVisualRectangle ConvertStandardRectangleToVisualRectangle(PdfStandardRectangle standardRectangle)
        {
            // The LL and UR corners are converted separately. The smaller X and Y become Left and
            // Top, and the absolute differences become Width and Height. For example, converted
            // corners (10, 70) and (110, 20) give Left 10, Top 20, Width 100, Height 50.
            PdfPoint firstCorner = ConvertStandardPointToVisualPoint(standardRectangle.LL);
            PdfPoint secondCorner = ConvertStandardPointToVisualPoint(standardRectangle.UR);
            return new PdfVisualRectangle(
                Math.Min(firstCorner.X, secondCorner.X),
                Math.Min(firstCorner.Y, secondCorner.Y),
                Math.Abs(secondCorner.X - firstCorner.X),
                Math.Abs(secondCorner.Y - firstCorner.Y));
        }

    #endregion Public methods
    }
}
