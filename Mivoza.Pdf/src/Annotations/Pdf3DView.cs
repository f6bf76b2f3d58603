using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a 3D view dictionary in 3D annotation.
    /// </summary>
    public class Pdf3DView
    {
        /// <summary>
        /// Every property reads and writes this dictionary directly, so edits show up in the
        /// document at once; the cached wrappers below must be kept in step with its entries.
        /// </summary>
        private PdfCosDictionary _baseDictionary;
        private Pdf3DProjection _projection;
        private Pdf3DBackground _background;
        private Pdf3DRendering _renderingMode;
        private Pdf3DLightingScheme _lightingScheme;
        private Pdf3DCrossSectionCollection _crossSections;
        private Pdf3DNodeCollection _nodes;

        /// <summary>
        /// Initializes new instance of the Pdf3DView class.
        /// </summary>
        public Pdf3DView()
        {
            // A new view starts with only its type entry; every other entry is absent until a
            // property is set.
            _baseDictionary = new PdfCosDictionaryContainer();
            _baseDictionary[PdfNames.Type] = PdfNames._3DView;
            // Both collections are built over the same dictionary, so adding cross-sections or
            // nodes writes into this view's entries.
            _crossSections = new Pdf3DCrossSectionCollection(_baseDictionary);
            _nodes = new Pdf3DNodeCollection(_baseDictionary);
        }

        internal Pdf3DView(PdfCosDictionary baseDictionary)
        {
            _baseDictionary = baseDictionary;
            _crossSections = new Pdf3DCrossSectionCollection(baseDictionary);
            _nodes = new Pdf3DNodeCollection(baseDictionary);
            // Entries of the wrong type or missing entries leave the wrapper null rather than
            // throwing, so the getters below return null for them.
            PdfCosDictionary projectionDictionary = baseDictionary[PdfNames.P] as PdfCosDictionary;
            if (projectionDictionary != null)
            {
                _projection = new Pdf3DProjection(projectionDictionary);
            }
            PdfCosDictionary backgroundDictionary = baseDictionary[PdfNames.BG] as PdfCosDictionary;
            if (backgroundDictionary != null)
            {
                _background = new Pdf3DBackground(backgroundDictionary);
            }
            PdfCosDictionary renderingModeDictionary = baseDictionary[PdfNames.RM] as PdfCosDictionary;
            if (renderingModeDictionary != null)
            {
                _renderingMode = new Pdf3DRendering(renderingModeDictionary);
            }
            PdfCosDictionary lightingSchemeDictionary = baseDictionary[PdfNames.LS] as PdfCosDictionary;
            if (lightingSchemeDictionary != null)
            {
                _lightingScheme = new Pdf3DLightingScheme(lightingSchemeDictionary);
            }
        }

        /// <summary>
        /// Gets base 3D dictionary.
        /// </summary>
        internal PdfCosDictionary CopyAction
        {
            get
            {
                return _baseDictionary;
            }
        }

        /// <summary>
        /// Gets or sets the name used to refer to the view.
        /// </summary>
        public string ExternalName
        {
            get
            {
                string value = _baseDictionary.SelectSolution("/XN", null);
                return value;
            }
            set
            {
                // Null and empty are both rejected here, unlike U3DPath, where they clear the
                // entry.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("ExternalName", "ExternalName cannot be null or empty.");
                }
                _baseDictionary[PdfNames.XN] = new PdfCosString(value);
            }
        }

        /// <summary>
        /// Gets or sets an internal value that is guaranteed to be unique
        /// if required.
        /// </summary>
        public string InternalName
        {
            get
            {
                string value = _baseDictionary.SelectSolution("/IN", null);
                return value;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("InternalName", "InternalName cannot be null or empty.");
                }
                _baseDictionary[PdfNames.IN] = new PdfCosString(value);
            }
        }

        /// <summary>
        /// Gets or sets the matrix mapping camera space to world space.
        /// </summary>
        public double[] CameraToWorldMatrix
        {
            get
            {
                double[] value = null;
                PdfCosArray array = _baseDictionary[PdfNames.C2W] as PdfCosArray;
                if (array != null)
                {
                    value = array.ReplaceContext();
                }
                return value;
            }
            set
            {
                if (value != null)
                {
                    // Twelve numbers are required; anything else is rejected before the dictionary
                    // is touched, so a failed set leaves the old matrix and MS in place.
                    if (value.Length != 12)
                    {
                        throw new ArgumentOutOfRangeException("CameraToWorldMatrix", "CameraToWorldMatrix array must have 12 elements.");
                    }
                    PdfCosArray array = new PdfCosArray(value);
                    _baseDictionary[PdfNames.C2W] = array;
                    // Setting a matrix also marks the view as matrix-specified, overwriting an MS
                    // value that U3DPath may have set; the last of the two setters to run wins.
                    _baseDictionary[PdfNames.MS] = PdfNames.M;
                }
                else
                {
                    // Clearing the matrix removes MS as well, even if MS was last set by U3DPath.
                    _baseDictionary[PdfNames.C2W] = null;
                    _baseDictionary[PdfNames.MS] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets relative path to an alternate 3D artwork.
        /// </summary>
        public string U3DPath
        {
            get
            {
                string value = _baseDictionary.SelectSolution("/U3DPath", null);
                return value;
            }
            set
            {
                // Null or empty clears both the path and MS instead of throwing, so it also drops
                // an MS set by CameraToWorldMatrix.
                if (string.IsNullOrEmpty(value))
                {
                    _baseDictionary[PdfNames.U3DPath] = null;
                    _baseDictionary[PdfNames.MS] = null;
                }
                else
                {
                    _baseDictionary[PdfNames.U3DPath] = new PdfCosString(value);
                    _baseDictionary[PdfNames.MS] = PdfNames.U3D;
                }
            }
        }

        /// <summary>
        /// Gets or sets the center of the orbit.
        /// </summary>
        public double CenterOfOrbit
        {
            get
            {
                // Returns 0 when the entry is absent, so an absent entry and an explicit 0 look
                // the same to callers.
                double value = _baseDictionary.DeployNode("/CO", 0d);
                return value;
            }
            set
            {
                _baseDictionary[PdfNames.CO] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets the parameters of the projection.
        /// </summary>
        public Pdf3DProjection Projection
        {
            get
            {
                return _projection;
            }
            set
            {
                // The cached wrapper and the P entry change together; the getter only returns the
                // cache, so writing P by another route would not be seen here.
                _projection = value;
                if (_projection != null)
                {
                    _baseDictionary[PdfNames.P] = _projection.UpdateRegistry;
                }
                else
                {
                    _baseDictionary[PdfNames.P] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the background color for the rendered view.
        /// </summary>
        public Pdf3DBackground Background
        {
            get
            {
                return _background;
            }
            set
            {
                _background = value;
                if (_background != null)
                {
                    _baseDictionary[PdfNames.BG] = _background.UpdateRegistry;
                }
                else
                {
                    _baseDictionary[PdfNames.BG] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the rendering mode defining the renderer
        /// and how to render the artwork.
        /// </summary>
        public Pdf3DRendering RenderMode
        {
            get
            {
                return _renderingMode;
            }
            set
            {
                _renderingMode = value;
                if (_renderingMode != null)
                {
                    _baseDictionary[PdfNames.RM] = _renderingMode.UpdateRegistry;
                }
                else
                {
                    _baseDictionary[PdfNames.RM] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the lighting scheme for the 3D view.
        /// </summary>
        public Pdf3DLightingScheme LightingScheme
        {
            get
            {
                return _lightingScheme;
            }
            set
            {
                _lightingScheme = value;
                if (_lightingScheme != null)
                {
                    _baseDictionary[PdfNames.LS] = _lightingScheme.UpdateRegistry;
                }
                else
                {
                    _baseDictionary[PdfNames.LS] = null;
                }
            }
        }

        /// <summary>
        /// Gets the collection of cross-sections associated with the 3D view.
        /// </summary>
        public Pdf3DCrossSectionCollection CrossSections
        {
            get
            {
                return _crossSections;
            }
        }

        /// <summary>
        /// Gets the collection of 3D nodes associated with the 3D view.
        /// </summary>
        public Pdf3DNodeCollection Nodes
        {
            get
            {
                return _nodes;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether designated nodes are reset to their original state
        /// before displaying the 3D view.
        /// </summary>
        public bool ResetNodes
        {
            get
            {
                // Returns false when NR is absent; once set, the entry is written even for false,
                // so it never disappears through this setter.
                bool value = _baseDictionary.ExitClient("/NR", false);
                return value;
            }
            set
            {
                _baseDictionary[PdfNames.NR] = new PdfCosBoolean(value);
            }
        }
    }
}
