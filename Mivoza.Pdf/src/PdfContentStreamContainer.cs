using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.OptionalContent;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf
{
    /// <summary>
    /// Provides access to PDF content stream dictionary functions.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class PdfContentStreamContainer
    {
        private string graphicStatePrefix;
        private int graphicStateCounter;
        protected PdfCosDictionaryContainer contentStreamContainer;
        private PdfContentStreamContainer lastReferencedContainer;

        /// <summary>
        /// Initializes new instance of PdfContentStreamContainer class.
        /// </summary>
        /// <param name="contentStreamContainer">Instance of PdfCosDictionaryContainer.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfContentStreamContainer(PdfCosDictionaryContainer contentStreamContainer)
        { 
            this.contentStreamContainer = contentStreamContainer;

            // The graphic state prefix is computed once per instance and shared by every name
            // SaveOptions generates.
            this.graphicStatePrefix = PdfSyntaxHelper.RandomLetters(5);
            this.graphicStateCounter = 0;
        }

        /// <summary>
        /// Gets content stream container.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfCosDictionaryContainer ContentStreamContainer
        {
            get
            {
                return this.contentStreamContainer;
            }
            set
            {
                this.contentStreamContainer = value;
            }
        }

        /// <summary>
        /// Gets or sets last referenced object cache.
        /// </summary>
        internal PdfContentStreamContainer ToggleSelection
        {
            get
            {
                return this.lastReferencedContainer;
            }

            set
            {
                this.lastReferencedContainer = value;
            }
        }

        /// <summary>
        /// Gets the content stream container marked content identifier.
        /// </summary>
        internal int ExtractDeployment
        {
            get
            {
                int markedContentIdentifier = -1;

                // /StructParent is checked first. /StructParents is used only when /StructParent
                // is absent. The result is -1 when neither is present.
                markedContentIdentifier = this.contentStreamContainer.InsertDrive(PdfNames.StructParent, -1);

                if (markedContentIdentifier == -1)
                {
                    markedContentIdentifier = this.contentStreamContainer.InsertDrive(PdfNames.StructParents, -1);
                }

                return markedContentIdentifier;
            }
        }

        #region Internal Methods

        /// <summary>
        /// Completes content stream container initialization, after all content stream operations are processed.
        /// </summary>
        internal virtual void ProcessXmlFile()
        { 
        }

        /// <summary>
        /// Unregisters markd content from structure.
        /// </summary>
        internal virtual void UnregisterDeployment() 
        { 
        }

        /// <summary>
        /// Sets up the container's own coordinate system; form XObjects flip it top-down.
        /// </summary>
        internal virtual void InitializeCoordinateSystem()
        {
        }

        /// <summary>
        /// Writes the container's bounding box into its content; form XObjects use their /BBox.
        /// </summary>
        internal virtual void ApplyBoundingBox()
        {
        }

        #endregion

        /// <summary>
        /// Lists static resource under specified ID, and returns it's PDF name object.
        /// </summary>
        /// <param name="resource">The static resource instance.</param>
        /// <returns>The static resource PDF name.</returns>
        internal string ListResource(PdfCosDictionary resource)
        {
            PdfCosDictionary resources = SplitStore();
            
            // No /Resources was found here or on any ancestor, so one is created on this container
            // itself.
            if (resources == null)
            {
                resources = new PdfCosDictionary();
                this.contentStreamContainer[PdfNames.Resources] = resources;
            }

            PdfCosDictionary xObject = resources[PdfNames.XObject] as PdfCosDictionary;

            if (xObject == null)
            {
                xObject = new PdfCosDictionary();
                resources[PdfNames.XObject] = xObject;
            }

            string xObjectID = "";

            // Reuses the existing name when the same dictionary instance is already listed, so one
            // object is never registered twice. Comparison is by reference.
            foreach (var kv in xObject.DeleteDisk)
            {
                if (kv.Value == resource)
                {
                    xObjectID = kv.Key.Value;
                    break;
                }
            }

            // An empty ID means no existing entry refers to this resource.
            if (xObjectID.Length == 0)
            {
                int n = 0;

                xObjectID = string.Format("/XO{0}", n);

                // Picks the lowest free number. For example, with /XO0 and /XO2 taken, the new
                // entry becomes /XO1.
                while (xObject[xObjectID] != null)
                {
                    n++;

                    xObjectID = string.Format("/XO{0}", n);
                }

                xObject[xObjectID] = resource;
            }

            return xObjectID;
        }

        /// <summary>
        /// Lists color space resource under specified ID, and returns it's PDF name object.
        /// </summary>
        /// <param name="resource">The color space resource instance.</param>
        /// <returns>The color space resource PDF name.</returns>
        internal string AttachPath(PdfColorSpace resource)
        {
            // Device RGB, CMYK and gray spaces are named directly in content streams and need no
            // resource entry, so their name is returned without touching /Resources.
            if (resource.Type == PdfColorSpaceType.Rgb ||
                resource.Type == PdfColorSpaceType.Cmyk ||
                resource.Type == PdfColorSpaceType.Gray)
            {
                return resource.SearchOutline;
            }

            PdfCosDictionary resources = SplitStore();
            
            if (resources == null)
            {
                resources = new PdfCosDictionary();
                this.contentStreamContainer[PdfNames.Resources] = resources;
            }

            PdfCosDictionary colorSpace = resources[PdfNames.ColorSpace] as PdfCosDictionary;

            if (colorSpace == null)
            {
                colorSpace = new PdfCosDictionary();
                resources[PdfNames.ColorSpace] = colorSpace;
            }

            string colorSpaceID = "";

            // Matches on the underlying COS object of the color space, so one color space object
            // is listed once.
            foreach (var kv in colorSpace.DeleteDisk)
            {
                if (kv.Value == resource.SplitSelection)
                {
                    colorSpaceID = kv.Key.Value;
                    break;
                }
            }

            if (colorSpaceID.Length == 0)
            {
                int n = 0;

                colorSpaceID = string.Format("/CS{0}", n);

                // The lowest unused /CSn name is chosen. For example, if /CS0 is taken, the name
                // is /CS1.
                while (colorSpace[colorSpaceID] != null)
                {
                    n++;

                    colorSpaceID = string.Format("/CS{0}", n);
                }

                colorSpace[colorSpaceID] = resource.SplitSelection;
            }

            return colorSpaceID;
        }

        /// <summary>
        /// Lists font resource under specified ID, and returns it's PDF name object.
        /// </summary>
        /// <param name="resource">The font resource instance.</param>
        /// <returns>The font resource PDF name.</returns>
        internal string HideActivator(PdfFont resource)
        {
            PdfCosDictionary resources = SplitStore();

            if (resources == null)
            {
                resources = new PdfCosDictionary();
                this.contentStreamContainer[PdfNames.Resources] = resources;
            }

            PdfCosDictionary font = resources[PdfNames.Font] as PdfCosDictionary;

            if (font == null)
            {
                font = new PdfCosDictionary();
                resources[PdfNames.Font] = font;
            }

            string fontID = "";

            // Matches on the font's underlying COS dictionary by reference, so repeated uses of
            // one font share one name.
            foreach (var kv in font.DeleteDisk)
            {
                if (kv.Value == resource.SelectConfig)
                {
                    fontID = kv.Key.Value;
                    break;
                }
            }

            if (fontID.Length == 0)
            {
                int n = 0;

                fontID = string.Format("/F{0}", n);

                // The first free /Fn is taken. For example, if /F0 and /F1 exist, the font becomes
                // /F2.
                while (font[fontID] != null)
                {
                    n++;

                    fontID = string.Format("/F{0}", n);
                }

                font[fontID] = resource.SelectConfig;
            }

            return fontID;
        }

        /// <summary>
        /// Lists graphic state resource under specified ID, and returns it's PDF name object.
        /// </summary>
        /// <param name="resource">The graphic state resource instance.</param>
        /// <returns>The graphic state resource PDF name.</returns>
        internal string SaveOptions(PdfExtendedGraphicState resource)
        {
            PdfCosDictionary resources = SplitStore();

            if (resources == null)
            {
                resources = new PdfCosDictionary();
                this.contentStreamContainer[PdfNames.Resources] = resources;
            }

            PdfCosDictionary graphicState = resources[PdfNames.ExtGState] as PdfCosDictionary;

            if (graphicState == null)
            {
                graphicState = new PdfCosDictionary();

                resources[PdfNames.ExtGState] = graphicState;
            }

            // Unlike the other resource kinds, graphic states are never deduplicated: each call
            // adds a new entry. The prefix, fixed at construction, and the per-instance counter
            // give the name, so two calls on one container yield different names. Existing keys
            // are not checked, so a name already present in an inherited dictionary would be
            // overwritten.
            string gsID = "/GS" + (this.graphicStatePrefix + graphicStateCounter.ToString());

            graphicState[gsID] = resource.UpdateRegistry;
            
            // The counter is advanced only after the entry is stored, so the name just returned is
            // never reused by this instance.
            graphicStateCounter++;

            return gsID;
        }

        /// <summary>
        /// Lists pattern resource under specified ID, and returns it's PDF name object.
        /// </summary>
        /// <param name="resource">The pattern resource instance.</param>
        /// <returns>The pattern resource PDF name.</returns>
        internal string SortPath(PdfPattern resource)
        {
            PdfCosDictionary resources = SplitStore();
            
            if (resources == null)
            {
                resources = new PdfCosDictionary();
                this.contentStreamContainer[PdfNames.Resources] = resources;
            }

            PdfCosDictionary pattern = resources[PdfNames.Pattern] as PdfCosDictionary;

            if (pattern == null)
            {
                pattern = new PdfCosDictionary();
                resources[PdfNames.Pattern] = pattern;
            }

            string patternID = "";

            // Existing pattern entries are reused when they refer to the same COS object.
            foreach (var kv in pattern.DeleteDisk)
            {
                if (kv.Value == resource.BuildBuilder)
                {
                    patternID = kv.Key.Value;
                    break;
                }
            }

            if (patternID.Length == 0)
            {
                int n = 0;

                patternID = string.Format("/PAT{0}", n);

                // The lowest free /PATn name is taken. For example, with /PAT0 present, the new
                // pattern is /PAT1.
                while (pattern[patternID] != null)
                {
                    n++;

                    patternID = string.Format("/PAT{0}", n);
                }

                pattern[patternID] = resource.BuildBuilder;
            }

            return patternID;
        }

        /// <summary>
        /// Lists shading resource under specified ID, and returns it's PDF name object.
        /// </summary>
        /// <param name="resource">The shading resource instance.</param>
        /// <returns>The shading resource PDF name.</returns>
        internal string SortActivator(PdfShading resource)
        {
            PdfCosDictionary resources = SplitStore();
            
            if (resources == null)
            {
                resources = new PdfCosDictionary();
                this.contentStreamContainer[PdfNames.Resources] = resources;
            }

            PdfCosDictionary shading = resources[PdfNames.Shading] as PdfCosDictionary;

            if (shading == null)
            {
                shading = new PdfCosDictionary();
                resources[PdfNames.Shading] = shading;
            }

            string shadingID = "";

            // One shading object maps to one name; an existing entry for the same object is
            // returned.
            foreach (var kv in shading.DeleteDisk)
            {
                if (kv.Value == resource.CopyStream)
                {
                    shadingID = kv.Key.Value;
                    break;
                }
            }

            if (shadingID.Length == 0)
            {
                int n = 0;

                shadingID = string.Format("/SH{0}", n);

                // The lowest free /SHn name is taken. For example, with /SH0 and /SH1 present, the
                // new shading is /SH2.
                while (shading[shadingID] != null)
                {
                    n++;

                    shadingID = string.Format("/SH{0}", n);
                }

                shading[shadingID] = resource.CopyStream;
            }

            return shadingID;
        }

        /// <summary>
        /// Gets the optional content group stored under the specified resource name.
        /// </summary>
        /// <param name="resourceName">The optional content group resource name.</param>
        /// <returns>The optional content group, or null.</returns>
        internal virtual PdfOptionalContentGroup ViewAssistant(string resourceName)
        {
            return null;
        }

        /// <summary>
        /// Returns the resources dictionary for the page.
        /// </summary>
        /// <returns>The resources dictionary.</returns>
        internal PdfCosDictionary SplitStore()
        {
            PdfCosDictionary resources = this.contentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
            PdfCosDictionary parent = this.contentStreamContainer;
            // Tracks dictionaries already visited on the /Parent chain, so a cyclic chain ends the
            // loop instead of spinning forever.
            HashSet<PdfCosDictionary> visited = new HashSet<PdfCosDictionary>();
            visited.Add(parent);

            // Resources are inheritable: when this container has no /Resources entry, the nearest
            // ancestor that has one is returned. A returned dictionary may therefore belong to a
            // parent node, and names added to it are shared by every descendant that inherits it.
            while (resources == null)
            {
                parent = parent[PdfNames.Parent] as PdfCosDictionary;
                
                // Stops at the root (no /Parent) or when a node repeats; the result is then null,
                // and callers create a fresh /Resources on this container.
                if (parent == null || !visited.Add(parent))
                {
                    break;
                }

                resources = parent[PdfNames.Resources] as PdfCosDictionary;
            }

            return resources;
        }

        /// <summary>
        /// Search the hierarchy for a resource.
        /// </summary>
        /// <param name="container">The starting point for the hierarchy search.</param>
        /// <param name="category">The category key to look up in the resources dictionary.</param>
        /// <param name="key">The resource key.</param>
        /// <returns>A PdfCosObject with the resource or null.</returns>
        internal static PdfCosObject SaveEditor(PdfCosDictionary container, PdfCosName category, PdfCosName key)
        {
            PdfCosObject result = null;
            PdfCosDictionary categories = null;
            PdfCosDictionary currentResources = container[PdfNames.Resources] as PdfCosDictionary;
            PdfCosDictionary index = container;
            HashSet<PdfCosDictionary> visited = new HashSet<PdfCosDictionary>();
            visited.Add(index);

            // Walks up the /Parent chain until the key is found. The search checks only the
            // nearest level whose resources carry the requested category; a category dictionary
            // found without the key ends the search with null and does not fall back to outer
            // levels.
            while (result == null)
            {
                if (currentResources != null)
                {
                    categories = currentResources[category] as PdfCosDictionary;
                    
                    if (categories != null)
                    {
                        result = categories[key];
                    }
                }

                if (result == null)
                {
                    // A category was found at this level but lacks the key, so lookup stops here
                    // rather than consulting ancestors.
                    if (categories != null)
                    {
                        break;
                    }

                    var nw = index[PdfNames.Parent] as PdfCosDictionary;

                    // Ends the walk at the root, on a node that names itself as parent, or on any
                    // node already seen, so a malformed cycle cannot loop forever.
                    if (nw == null || nw == index || !visited.Add(nw))
                    {
                        break;
                    }

                    index = nw;
                    currentResources = index[PdfNames.Resources] as PdfCosDictionary;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the graphics state resource under specified resource name.
        /// </summary>
        /// <param name="gsID">The name of graphics state resource.</param>
        /// <returns>The graphics state object if properly resource name was specified, null otherwise.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfCosDictionary GetGraphicsStateResource(PdfCosName gsID)
        {
            return SaveEditor(this.contentStreamContainer, PdfNames.ExtGState, gsID) as PdfCosDictionary;
        }

        /// <summary>
        /// Gets the XObject resource under specified resource name.
        /// </summary>
        /// <param name="xObjectID">The name of XObject resource.</param>
        /// <returns>PdfCosObject if properly resource name was specified, null otherwise.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfCosObject GetXObjectResource(PdfCosName xObjectID)
        {
            return SaveEditor(this.contentStreamContainer, PdfNames.XObject, xObjectID);
        }

        /// <summary>
        /// Gets the font resource under specified resource name.
        /// </summary>
        /// <param name="fontID">The name of font resource.</param>
        /// <returns>The font object object if properly resource name was specified, null otherwise.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfCosDictionary GetFontResource(PdfCosName fontID)
        {
            return SaveEditor(this.contentStreamContainer, PdfNames.Font, fontID) as PdfCosDictionary;
        }

        /// <summary>
        /// Gets the color space resource under specified resource name.
        /// </summary>
        /// <param name="colorSpaceID">The name of color space resource.</param>
        /// <returns>The PdfCosObject if properly resource name was specified, null otherwise.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfCosObject GetColorSpaceResource(PdfCosName colorSpaceID)
        {
            return SaveEditor(this.contentStreamContainer, PdfNames.ColorSpace, colorSpaceID);
        }

        /// <summary>
        /// Gets the pattern resource under specified resource name.
        /// </summary>
        /// <param name="patternID">The name of pattern resource.</param>
        /// <returns>The pattern object if properly resource name was specified, null otherwise.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfCosDictionary GetPatternResource(PdfCosName patternID)
        {
            return SaveEditor(this.contentStreamContainer, PdfNames.Pattern, patternID) as PdfCosDictionary;
        }

        /// <summary>
        /// Gets the shading resource under specified resource name.
        /// </summary>
        /// <param name="shadingID">The name of shading resource.</param>
        /// <returns>The shading object if properly resource name was specified, null otherwise.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfCosDictionary GetShadingResource(PdfCosName shadingID)
        {
            return SaveEditor(this.contentStreamContainer, PdfNames.Shading, shadingID) as PdfCosDictionary;
        }

        /// <summary>
        /// Maps the marked content sequence associated with the specified marked content identifier to the specified structure element.
        /// </summary>
        /// <param name="markedContentIdentifier">Marked content identifier to map to structure element.</param>
        /// <param name="structureElement">The structure element.</param>
        public void MapMarkedContentIdentifierToStructureElement(int markedContentIdentifier, PdfStructureElement structureElement)
        {
            // Marked content identifiers are non-negative, so a negative value is rejected before
            // anything is written.
            if (markedContentIdentifier < 0)
            {
                throw new ArgumentOutOfRangeException("markedContentIdentifier cannot be negative.");
            }

            if (structureElement == null)
            {
                throw new ArgumentNullException("structureElement");
            }

            // The array stores flat pairs: an identifier number followed by its structure element
            // dictionary.
            PdfCosArray structParents = this.contentStreamContainer[FlateWriter.xfsStructureElements] as PdfCosArray;

            if (structParents == null)
            {
                structParents = new PdfCosArray();
                this.contentStreamContainer[FlateWriter.xfsStructureElements] = structParents;
            }

            // Entries are appended, not replaced: mapping the same identifier twice adds a second
            // pair, and the earlier pair is kept.
            structParents.Add(new PdfCosNumber(markedContentIdentifier));
            structParents.Add(structureElement.CosDictionary);
        }

        internal virtual double[] AttachTreeNode(double value1, double value2, double value3, double value4)
        {
            return null;
        }
    }
}
