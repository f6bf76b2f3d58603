/*
 * Wraps a PDF Form XObject stream dictionary and the PdfGraphics that draws into it, keeping
 * wrapper objects and dictionary entries in step. The width-and-height and image constructors
 * build a fresh stream with a BBox starting at 0,0, a ProcSet-only Resources dictionary and a new
 * content stream. The cos-stream constructor instead adopts an existing stream and only forces its
 * Subtype. Width and Height are always recomputed from the BBox, and InitializeCoordinateSystem
 * uses Height to flip the y axis. The Measure, PointData, TransparencyGroup and Matrix setters
 * write straight into the dictionary, and assigning null assigns null to the key.
 * PdfGroupXObject.Create picks the group wrapper class from the dictionary's /S value.
 */
using System;
using System.ComponentModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics.OptionalContent;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.Spatial;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents the Form XObject.
    /// </summary>
    public class PdfFormXObject : PdfContentStreamContainer
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the PdfFormXObject class with specified width and height.
        /// </summary>
        public PdfFormXObject(double width, double height)
            : base(new PdfCosStream())
        {
            // setup xobject
            this.contentStreamContainer[PdfNames.Type] = PdfNames.XObject;
            this.contentStreamContainer[PdfNames.Subtype] = PdfNames.Form;
            // The box starts at the origin, so the Width and Height getters return the constructor
            // arguments unchanged; for example, 200 by 100 gives [0 0 200 100].
            PdfCosArray bboxArray = new PdfCosArray(new double[] { 0, 0, width, height });
            this.contentStreamContainer[PdfNames.BBox] = bboxArray;

            // setup resources dictionary
            PdfCosArray procsetArray = new PdfCosArray();
            // The image constructor builds the same four-name ProcSet. The cos-stream constructor
            // builds no Resources dictionary and keeps whatever the stream already has.
            procsetArray.Add(new PdfCosName("/PDF"));
            procsetArray.Add(new PdfCosName("/Text"));
            procsetArray.Add(new PdfCosName("/ImageB"));
            procsetArray.Add(new PdfCosName("/ImageC"));
            PdfCosDictionary resourcesDictionary = new PdfCosDictionary();
            resourcesDictionary[PdfNames.ProcSet] = procsetArray;
            this.contentStreamContainer[PdfNames.Resources] = resourcesDictionary;

            // The graphics object is created only after Type, Subtype, BBox and Resources are in
            // place, and it is bound to this same stream as its content target.
            this.graphics = new PdfGraphics(this);
            this.graphics.ContentStream = this.contentStreamContainer as PdfCosStream;
            // A new PdfBlockStream replaces the stream data, so drawing starts from empty content.
            // The next call writes a rectangle spanning the whole bounding box before anything is
            // drawn through Graphics.
            this.graphics.ContentStream.InternalStream = new PdfBlockStream();

            this.graphics.ContentStream.InternalStream.WriteRectangle(0, 0, width, height, 0);
        }

        /// <summary>
        /// Initializes a new instance of the PdfFormXObject class with the specified PdfCosStream.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfFormXObject(PdfCosStream cosFormXObject)
            : base(cosFormXObject)
        {
            // setup xobject
            this.contentStreamContainer[PdfNames.Subtype] = PdfNames.Form;

            // The content stream is not replaced, so existing content is kept. No Type, BBox or
            // Resources entries are added, and Width and Height depend on the stream's own BBox.
            this.graphics = new PdfGraphics(this);
            this.graphics.ContentStream = this.contentStreamContainer as PdfCosStream;

            // A Group entry that is missing or is not a dictionary yields null, which leaves
            // transparencyGroup null.
            var groupDictionary = this.contentStreamContainer[PdfNames.Group] as PdfCosDictionary;

            if (groupDictionary != null)
            {
                this.transparencyGroup = PdfGroupXObject.Create(groupDictionary);
            }
        }

        internal PdfFormXObject(PdfImage pdfImage)
            : base(new PdfCosStream())
        {
            // setup xobject
            this.contentStreamContainer[PdfNames.Type] = PdfNames.XObject;
            this.contentStreamContainer[PdfNames.Subtype] = PdfNames.Form;
            // The form's BBox uses the image's logical size, so the form is exactly as large as
            // the drawn image.
            double imageWidth = pdfImage.LogicalWidth;
            double imageHeight = pdfImage.LogicalHeight;
            PdfCosArray bboxArray = new PdfCosArray(new double[] { 0, 0, imageWidth, imageHeight });
            this.contentStreamContainer[PdfNames.BBox] = bboxArray;

            // setup resources dictionary
            PdfCosArray procsetArray = new PdfCosArray();
            procsetArray.Add(new PdfCosName("/PDF"));
            procsetArray.Add(new PdfCosName("/Text"));
            procsetArray.Add(new PdfCosName("/ImageB"));
            procsetArray.Add(new PdfCosName("/ImageC"));
            PdfCosDictionary resourcesDictionary = new PdfCosDictionary();
            resourcesDictionary[PdfNames.ProcSet] = procsetArray;
            this.contentStreamContainer[PdfNames.Resources] = resourcesDictionary;

            this.graphics = new PdfGraphics(this);
            this.graphics.ContentStream = this.contentStreamContainer as PdfCosStream;
            this.graphics.ContentStream.InternalStream = new PdfBlockStream();

            this.graphics.ContentStream.InternalStream.WriteRectangle(0, 0, imageWidth, imageHeight, 0);

            // Orientation is forced to TopLeft for the drawing call and restored once the switch
            // finishes. Each case undoes the original orientation itself, using the position,
            // size, rotation angle and flip arguments.
            PdfImageOrientation originalImageOrientation = pdfImage.Orientation;
            pdfImage.Orientation = PdfImageOrientation.TopLeft;

            switch (originalImageOrientation)
            {
                case PdfImageOrientation.TopLeft:
                    this.graphics.DrawImage(pdfImage, 0, 0, imageWidth, imageHeight);
                    break;

                case PdfImageOrientation.TopRight:
                    this.graphics.DrawImage(pdfImage, 0, 0, imageWidth, imageHeight, 0, PdfFlipDirection.HorizontalFlip);
                    break;

                case PdfImageOrientation.BottomRight:
                    // BottomRight is a half turn anchored at the far corner: for a 300 by 200
                    // logical size, the image is drawn at (300, 200), 300 wide and 200 high,
                    // rotated 180.
                    this.graphics.DrawImage(pdfImage, imageWidth, imageHeight, imageWidth, imageHeight, 180);
                    break;

                case PdfImageOrientation.BottomLeft:
                    this.graphics.DrawImage(pdfImage, 0, 0, imageWidth, imageHeight, 0, PdfFlipDirection.VerticalFlip);
                    break;

                case PdfImageOrientation.LeftTop:
                    // The quarter-turn cases pass width and height swapped. A 300 by 200 logical
                    // size is passed as 200 wide and 300 high, together with an angle of 90 or -90
                    // and an optional horizontal flip.
                    this.graphics.DrawImage(pdfImage, imageWidth, 0, imageHeight, imageWidth, -90, PdfFlipDirection.HorizontalFlip);
                    break;

                case PdfImageOrientation.RightTop:
                    this.graphics.DrawImage(pdfImage, imageWidth, 0, imageHeight, imageWidth, -90);
                    break;

                case PdfImageOrientation.RightBottom:
                    this.graphics.DrawImage(pdfImage, 0, imageHeight, imageHeight, imageWidth, 90, PdfFlipDirection.HorizontalFlip);
                    break;

                case PdfImageOrientation.LeftBottom:
                    this.graphics.DrawImage(pdfImage, 0, imageHeight, imageHeight, imageWidth, 90);
                    break;

                // Any orientation value not listed above is drawn like TopLeft.
                default:
                    this.graphics.DrawImage(pdfImage, 0, 0, imageWidth, imageHeight);
                    break;
            }

            pdfImage.Orientation = originalImageOrientation;
        }
        #endregion

        #region Overrided methods

        /// <summary>
        /// When concatenated in this order, a translation by Height followed by a y scale of -1
        /// maps (x, y) to (x, Height - y). With a Height of 100, y = 0 lands at 100 and y = 30
        /// lands at 70.
        /// </summary>
        internal override void InitializeCoordinateSystem()
        {
            // fix internal coordinate system.
            this.graphics.ContentStream.InternalStream.WriteMatrix(1, 0, 0, 1, 0, this.Height);
            this.graphics.ContentStream.InternalStream.WriteMatrix(1, 0, 0, -1, 0, 0);
        }

        /// <summary>
        /// A BBox of [10 20 110 70] gives the rectangle x=10, y=20, width=100 and height=50, so the
        /// last two elements are corners and the sizes are their differences from the first two.
        /// </summary>
        internal override void ApplyBoundingBox()
        {
            // This needs BBox to be an array. If it is missing or of another type, the cast yields
            // null and the next call throws a NullReferenceException.
            var bBoxArray = this.contentStreamContainer[PdfNames.BBox] as PdfCosArray;
            double x = bBoxArray.GetElementAsNumber(0);
            double y = bBoxArray.GetElementAsNumber(1);
            double width = bBoxArray.GetElementAsNumber(2) - x;
            double height = bBoxArray.GetElementAsNumber(3) - y;

            this.graphics.ContentStream.InternalStream.WriteRectangle(x, y, width, height, 0);
        }

        /// <summary>
        /// The method looks for an entry in Resources/Properties whose key equals optionId as an
        /// exact string match. It returns a new group with DefaultState On only when that entry is
        /// a dictionary whose Type is /OCG; in every other case it returns null.
        /// </summary>
        internal override PdfOptionalContentGroup ViewAssistant(string optionId)
        {
            PdfOptionalContentGroup pdfOptionalContentGroup = null;

            var resourcesDictionary = this.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;

            if (resourcesDictionary != null)
            {
                var propertiesDictionary = resourcesDictionary[PdfNames.Properties] as PdfCosDictionary;

                if (propertiesDictionary != null)
                {
                    // Dictionary keys are unique, so at most one key can match, and the loop
                    // simply runs through the remaining keys after that.
                    foreach (string key in propertiesDictionary.Keys)
                    {
                        if (key == optionId)
                        {
                            var optionDictionary = propertiesDictionary[key] as PdfCosDictionaryContainer;

                            if (optionDictionary != null)
                            {
                                // A missing Type falls back to "" and is rejected, and a Type of
                                // any other name is also rejected.
                                if (optionDictionary.GetKeyValueAsString(PdfNames.Type, "") == "/OCG")
                                {
                                    pdfOptionalContentGroup = new PdfOptionalContentGroup(optionDictionary);
                                    pdfOptionalContentGroup.DefaultState = PdfOptionalContentGroupDefaultState.On;
                                }
                            }
                        }
                    }
                }
            }

            return pdfOptionalContentGroup;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the underlying CosDictionary object.
        /// </summary>
        public PdfCosDictionary CosDictionary
        {
            get { return this.contentStreamContainer; }
        }

        /// <summary>
        /// Gets the Form XObject width.
        /// </summary>
        public virtual double Width
        {
            get
            {
                // Width is the third BBox element minus the first: [10 20 110 70] gives 110 - 10 =
                // 100. If the third element is smaller than the first, the width comes out
                // negative.
                var bBoxArray = this.contentStreamContainer[PdfNames.BBox] as PdfCosArray;
                double x = bBoxArray.GetElementAsNumber(0);

                return bBoxArray.GetElementAsNumber(2) - x;
            }
        }

        /// <summary>
        /// Gets the Form XObject height.
        /// </summary>
        public virtual double Height
        {
            get
            {
                // Height is the fourth BBox element minus the second: [10 20 110 70] gives 70 - 20
                // = 50.
                var bBoxArray = this.contentStreamContainer[PdfNames.BBox] as PdfCosArray;
                double y = bBoxArray.GetElementAsNumber(1);

                return bBoxArray.GetElementAsNumber(3) - y;
            }
        }

        /// <summary>
        /// Gets the PdfGraphics object that assiciated with this PdfFormXObject.
        /// </summary>
        public PdfGraphics Graphics
        {
            get { return this.graphics; }
        }

        /// <summary>
        /// Gets or sets the measure.
        /// </summary>
        public PdfMeasure Measure
        {
            // The getter returns only the stored wrapper. A form built from an existing stream
            // therefore reports null until Measure is assigned, even when the dictionary already
            // holds a Measure entry.
            get { return this.measureDictionary; }

            set
            {
                this.measureDictionary = value;

                if (this.measureDictionary != null)
                {
                    this.contentStreamContainer[PdfNames.Measure] = this.measureDictionary.CosDictionary;
                }
                else
                {
                    this.contentStreamContainer[PdfNames.Measure] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the point data.
        /// </summary>
        public PdfPointData PointData
        {
            get { return this.pointDataDictionary; }

            set
            {
                this.pointDataDictionary = value;

                if (this.pointDataDictionary != null)
                {
                    // The dictionary receives the wrapper's UpdateRegistry value under PtData,
                    // while the getter returns the wrapper itself.
                    this.contentStreamContainer[PdfNames.PtData] = this.pointDataDictionary.UpdateRegistry;
                }
                else
                {
                    this.contentStreamContainer[PdfNames.PtData] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the transparency group.
        /// </summary>
        public PdfGroupXObject TransparencyGroup
        {
            // For a form built from an existing stream, this field is filled from its Group entry;
            // otherwise it stays null until it is set.
            get { return this.transparencyGroup; }

            set
            {
                this.transparencyGroup = value;

                if (this.transparencyGroup != null)
                {
                    this.contentStreamContainer[PdfNames.Group] = this.transparencyGroup.CosDictionary;
                }
                else
                {
                    this.contentStreamContainer[PdfNames.Group] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the transformation matrix of form XObject.
        /// </summary>
        public PdfMatrix Matrix
        {
            // Each read builds a new PdfMatrix from the Matrix array. The result is null when the
            // entry is absent, is not an array, or does not hold exactly six elements.
            get
            {
                PdfMatrix result = null;

                var cosMatrix = this.contentStreamContainer[PdfNames.Matrix] as PdfCosArray;

                if (cosMatrix != null)
                {
                    if (cosMatrix.Length == 6)
                    {
                        result = new PdfMatrix(cosMatrix.ReplaceContext());
                    }
                }

                return result;
            }

            set
            {
                if (value != null)
                {
                    // The elements are written in the order M11, M12, M21, M22, TX, TY, and the
                    // getter reads them back as a six-element array.
                    this.contentStreamContainer[PdfNames.Matrix] = new PdfCosArray(new double[] { value.M11, value.M12, value.M21, value.M22, value.TX, value.TY });
                }
                else
                {
                    this.contentStreamContainer[PdfNames.Matrix] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the structure element that associated with this object.
        /// </summary>
        public PdfStructureElement StructureElement
        {
            // The structure element is held only in this field and is never written into the
            // stream dictionary.
            get { return this.structureElement; }
            set { this.structureElement = value; }
        }

        #endregion

        #region Private fields

        /// <summary>
        /// graphics is assigned in every constructor. The other four fields stay null until their
        /// property is set, except transparencyGroup, which the cos-stream constructor may fill
        /// from the Group entry.
        /// </summary>
        PdfGraphics graphics;
        PdfMeasure measureDictionary;
        PdfPointData pointDataDictionary;
        PdfGroupXObject transparencyGroup;
        PdfStructureElement structureElement;

        #endregion
    }

    /// <summary>
    /// Represents the group XObject.
    /// </summary>
    public class PdfGroupXObject
    {
        /// <summary>
        /// Initializes a new instance of the PdfGroupXObject class.
        /// </summary>
        internal PdfGroupXObject()
        {
            // A new group dictionary carries only Type; any group subtype entry is left to the
            // caller or a subclass.
            this.cosGroup = new PdfCosDictionaryContainer();
            this.cosGroup[PdfNames.Type] = PdfNames.Group;
        }

        /// <summary>
        /// Initializes a new instance of the PdfGroupXObject class.
        /// </summary>
        internal PdfGroupXObject(PdfCosDictionary cosGroup)
        {
            this.cosGroup = cosGroup;
        }

        /// <summary>
        /// Gets the underlyning PdfCosDictionary object.
        /// </summary>
        internal PdfCosDictionary CosDictionary
        {
            get { return this.cosGroup; }
        }

        /// <summary>
        /// Creates the PdfGroupXObject that matches the type of the object dictionary.
        /// </summary>
        /// <param name="cosGroup">The object dictionary.</param>
        internal static PdfGroupXObject Create(PdfCosDictionary cosGroup)
        {
            PdfGroupXObject pdfGroupXObject = null;

            // Only an /S value of /Transparency selects PdfTransparencyGroup. A missing /S falls
            // back to "" and, like any other value, produces the base PdfGroupXObject wrapping the
            // same dictionary.
            if (cosGroup.GetKeyValueAsString(PdfNames.S, "") == "/Transparency")
            {
                pdfGroupXObject = new PdfTransparencyGroup(cosGroup);
            }
            else
            {
                pdfGroupXObject = new PdfGroupXObject(cosGroup);
            }

            return pdfGroupXObject;
        }

        /// <summary>
        /// Protected field that holds underlying PdfCosDictionary object.
        /// </summary>
        protected PdfCosDictionary cosGroup;
    }
}
