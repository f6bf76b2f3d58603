/*
 * Exposes the PDF RichMedia dictionaries (content, assets, configurations, instances, parameters,
 * settings and deactivation) as objects whose properties read and write a wrapped COS dictionary
 * directly, and adds a base action class with a factory keyed on the action's /S name. Public
 * constructors build fresh dictionaries with default entries, while internal constructors wrap
 * dictionaries that already exist. The collection classes mirror a COS array and keep list and
 * array in step on insert, replace, remove and clear. One asset collection is handed from the
 * content down through configurations to instances, so an instance's Asset entry resolves to the
 * same asset object that the content's Assets list holds.
 */
namespace Mivoza.Pdf.Annotations {
    using Mivoza.Pdf.Core.Cos;
    using Mivoza.Pdf.Core;
    using System.Collections.ObjectModel;
    
    /// <summary>
    /// Wraps a RichMedia deactivation dictionary whose Condition entry tells when the media is
    /// turned off.
    /// </summary>
    public class PdfRichMediaDeactivation
    {
        
        /// <summary>
        /// The dictionary every property reads and writes; the settings object stores this same
        /// reference under its Deactivation entry.
        /// </summary>
        private PdfCosDictionary _registry;
        
        /// <summary>
        /// Starts with Condition set to XD, which the getter below reports as ExplicitDeactivation.
        /// </summary>
        public PdfRichMediaDeactivation()
        {
            this._registry = new PdfCosDictionary();
            this._registry[PdfNames.Condition] = PdfNames.XD;
            this._registry[PdfNames.Type] = PdfNames.RichMediaDeactivation;
        }
        
        /// <summary>
        /// Wraps an existing dictionary as is, adding no defaults, so a dictionary without
        /// Condition keeps none until the setter runs.
        /// </summary>
        internal PdfRichMediaDeactivation(PdfCosDictionary settings)
        {
            this._registry = settings;
        }
        
        /// <summary>
        /// Gives the owning settings object the wrapped dictionary so it can be stored under
        /// Deactivation.
        /// </summary>
        internal PdfCosDictionary UpdateRegistry
        {
            get
            {
                return this._registry;
            }
        }
        
        public PdfRichMediaDeactivationCondition DeactivationCondition
        {
            get
            {
                PdfRichMediaDeactivationCondition resultCondition = PdfRichMediaDeactivationCondition.ExplicitDeactivation;
                // A missing Condition entry is read as "/XD", so it maps to ExplicitDeactivation
                // just like an explicit XD.
                string value = this._registry.SelectSolution("/Condition", "/XD");
                // Any name other than XD, PC or PI keeps the initial ExplicitDeactivation value;
                // for example "/XYZ" returns ExplicitDeactivation.
                switch (value)
                {
                    case "/XD":
                        resultCondition = PdfRichMediaDeactivationCondition.ExplicitDeactivation;
                        break;
                    case "/PC":
                        resultCondition = PdfRichMediaDeactivationCondition.PageClose;
                        break;
                    case "/PI":
                        resultCondition = PdfRichMediaDeactivationCondition.PageInvisible;
                        break;
                }
                return resultCondition;
            }
            set
            {
                // An enum value outside the three handled cases matches no branch and leaves the
                // stored Condition unchanged.
                switch (value)
                {
                    case PdfRichMediaDeactivationCondition.ExplicitDeactivation:
                        this._registry[PdfNames.Condition] = PdfNames.XD;
                        break;
                    case PdfRichMediaDeactivationCondition.PageClose:
                        this._registry[PdfNames.Condition] = PdfNames.PC;
                        break;
                    case PdfRichMediaDeactivationCondition.PageInvisible:
                        this._registry[PdfNames.Condition] = PdfNames.PI;
                        break;
                }
            }
        }
    }
    
    /// <summary>
    /// Keeps a list of instance wrappers in step with the configuration's Instances array, so that
    /// list position i and array slot i refer to the same instance dictionary once items are
    /// changed through this collection.
    /// </summary>
    public class PdfRichMediaInstanceCollection : Collection<PdfRichMediaInstance>
    {
        
        /// <summary>
        /// The owning configuration; its BuildBuilder dictionary is read on every change, so a
        /// dictionary swapped in later is the one that gets updated.
        /// </summary>
        private PdfRichMediaConfiguration _configuration;
        
        /// <summary>
        /// Needs the configuration's BuildBuilder to be set already, and receives the shared assets
        /// so each instance can find its asset object.
        /// </summary>
        internal PdfRichMediaInstanceCollection(PdfRichMediaConfiguration configuration, PdfRichMediaAssetCollection assets)
        {
            this._configuration = configuration;
            // When Instances is missing or is not an array, an empty array is created and stored,
            // so later edits always have an array to work on.
            PdfCosArray instances = configuration.BuildBuilder[PdfNames.Instances] as PdfCosArray;
            if ((instances == null))
            {
                instances = new PdfCosArray();
                configuration.BuildBuilder[PdfNames.Instances] = instances;
            }
            // itemsIndex advances only for array elements that are dictionaries; any other element
            // yields no wrapper.
            int itemsIndex = 0;
            for (int index = 0; (index < instances.Length); index = (index + 1))
            {
                PdfCosDictionary itemInstance = instances[index] as PdfCosDictionary;
                if ((itemInstance != null))
                {
                    PdfRichMediaInstance richMediaInsatnce = new PdfRichMediaInstance(itemInstance, assets);
                    // Calls the base InsertItem so the override below does not insert the
                    // dictionary into the array a second time.
                    base.InsertItem(itemsIndex, richMediaInsatnce);
                    itemsIndex = (itemsIndex + 1);
                }
            }
        }
        
        /// <summary>
        /// Adds the instance to the list and its dictionary to the array at the same index, so both
        /// stay in the same order.
        /// </summary>
        protected override void InsertItem(int index, PdfRichMediaInstance newItem)
        {
            // IndexOf uses default equality, and the instance class defines no Equals of its own
            // here, so adding the same object twice is ignored and nothing is changed.
            if ((this.IndexOf(newItem) == -1))
            {
                PdfCosArray instances = this._configuration.BuildBuilder[PdfNames.Instances] as PdfCosArray;
                // Instances may have been set to null by ClearItems, so the array is rebuilt on
                // the first insert after a clear.
                if ((instances == null))
                {
                    instances = new PdfCosArray();
                    this._configuration.BuildBuilder[PdfNames.Instances] = instances;
                }
                base.InsertItem(index, newItem);
                // The instance dictionary is inserted into the array at the given index, so array
                // order matches collection order.
                instances.Insert(index, newItem.SearchPlugin);
            }
        }
        
        /// <summary>
        /// Replaces both the list entry and the array slot at the same index; unlike InsertItem it
        /// does not check for duplicates.
        /// </summary>
        protected override void SetItem(int index, PdfRichMediaInstance newItem)
        {
            PdfRichMediaInstance oldItem = this.Items[index];
            base.SetItem(index, newItem);
            PdfCosArray instances = this._configuration.BuildBuilder[PdfNames.Instances] as PdfCosArray;
            if ((instances == null))
            {
                instances = new PdfCosArray();
                this._configuration.BuildBuilder[PdfNames.Instances] = instances;
            }
            // The old instance's dictionary is simply overwritten in the array slot, with no
            // separate removal step.
            instances[index] = newItem.SearchPlugin;
        }
        
        /// <summary>
        /// Removes the list entry and then the array slot at the same index, keeping both aligned.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            PdfRichMediaInstance richMediaInsatnce = this.Items[index];
            base.RemoveItem(index);
            PdfCosArray instances = this._configuration.BuildBuilder[PdfNames.Instances] as PdfCosArray;
            // This needs the Instances array to exist; it is created whenever items are added, and
            // after ClearItems the list is empty, so no valid index is left to remove.
            instances.RemoveAt(index);
        }
        
        /// <summary>
        /// Drops the whole Instances array by assigning null rather than emptying it; InsertItem
        /// recreates it when needed.
        /// </summary>
        protected override void ClearItems()
        {
            this._configuration.BuildBuilder[PdfNames.Instances] = null;
            base.ClearItems();
        }
    }
    
    /// <summary>
    /// Wraps a file specification that carries one embedded file: its file name is the asset name,
    /// its stream carries the bytes and MIME type.
    /// </summary>
    public class PdfRichMediaAsset
    {
        
        private Mivoza.Pdf.NetStandard.FileSpecification _settings;
        
        /// <summary>
        /// Builds the full chain of file specification, embedded file dictionary and stream, which
        /// the AssetData and MimeType accessors walk through without null checks.
        /// </summary>
        public PdfRichMediaAsset()
        {
            this._settings = new Mivoza.Pdf.NetStandard.FileSpecification();
            this._settings.EmbeddedFile = new Mivoza.Pdf.NetStandard.EmbeddedFileDictionary();
            this._settings.EmbeddedFile.EmbeddedFile = new Mivoza.Pdf.NetStandard.EmbeddedFileStream();
        }
        
        /// <summary>
        /// Chains to the parameterless constructor first, so the embedded file stream exists before
        /// AssetData is assigned.
        /// </summary>
        public PdfRichMediaAsset(string assetName, byte[] assetData) : 
                this()
        {
            this.AssetName = assetName;
            this.AssetData = assetData;
        }
        
        /// <summary>
        /// Wraps an existing file specification dictionary and sets its file name from the name in
        /// the asset name tree.
        /// </summary>
        internal PdfRichMediaAsset(string assetName, PdfCosDictionary registry)
        {
            this._settings = new Mivoza.Pdf.NetStandard.FileSpecification(registry);
            // Goes through the AssetName setter, so a null or empty name from the name tree throws
            // ArgumentNullException.
            this.AssetName = assetName;
        }
        
        /// <summary>
        /// Collections and instances use its CosObject both for duplicate checks and as the value
        /// they store in their arrays and dictionaries.
        /// </summary>
        internal Mivoza.Pdf.NetStandard.FileSpecification UpdateRegistry
        {
            get
            {
                return this._settings;
            }
            set
            {
                this._settings = value;
            }
        }
        
        public string AssetName
        {
            get
            {
                return this._settings.FileName;
            }
            set
            {
                // Rejects both null and "" by throwing ArgumentNullException, so every name stored
                // through this setter has at least one character.
                if (string.IsNullOrEmpty(value))
                {
                    throw new System.ArgumentNullException("AssetName cannot be empty.");
                }
                this._settings.FileName = value;
            }
        }
        
        /// <summary>
        /// Reads and writes the bytes of the embedded file stream; assigning null throws instead of
        /// clearing the data.
        /// </summary>
        public byte[] AssetData
        {
            get
            {
                return this._settings.EmbeddedFile.EmbeddedFile.FileData;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException();
                }
                this._settings.EmbeddedFile.EmbeddedFile.FileData = value;
            }
        }
        
        /// <summary>
        /// Stored on the embedded file stream; null or empty input throws ArgumentNullException.
        /// </summary>
        public string MimeType
        {
            get
            {
                return this._settings.EmbeddedFile.EmbeddedFile.MimeType;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new System.ArgumentNullException("MimeType", "MimeType cannot be null or empty.");
                }
                this._settings.EmbeddedFile.EmbeddedFile.MimeType = value;
            }
        }
    }
    
    /// <summary>
    /// Mirrors a name-tree style Names array that holds flat pairs: asset i's name string sits at
    /// slot 2i and its file specification at slot 2i+1.
    /// </summary>
    public class PdfRichMediaAssetCollection : Collection<PdfRichMediaAsset>
    {
        
        /// <summary>
        /// Holds the dictionary with the Names array; the content stores this same reference under
        /// its Assets entry.
        /// </summary>
        private PdfCosDictionary _registry;
        
        /// <summary>
        /// Starts with an empty Names array, which InsertItem, RemoveItem and ClearItems need to be
        /// present.
        /// </summary>
        internal PdfRichMediaAssetCollection()
        {
            this._registry = new PdfCosDictionaryContainer();
            this._registry[PdfNames.Names] = new PdfCosArray();
        }
        
        /// <summary>
        /// Makes sure a Names array exists, then builds one asset per pair whose first element is a
        /// string and second a dictionary.
        /// </summary>
        internal PdfRichMediaAssetCollection(PdfCosDictionary registry)
        {
            this._registry = registry;
            PdfCosArray assetsNames = this._registry[PdfNames.Names] as PdfCosArray;
            if ((assetsNames == null))
            {
                assetsNames = new PdfCosArray();
                this._registry[PdfNames.Names] = assetsNames;
            }
            int itemsIndex = 0;
            // Integer division drops a trailing unpaired element; for example, a five-element
            // array yields 5 / 2 = 2 pairs, read from slots 0 to 3.
            for (int index = 0; (index < (assetsNames.Length / 2)); index = (index + 1))
            {
                // Pairs whose name is not a string or whose value is not a dictionary are skipped,
                // and itemsIndex only counts assets actually added.
                PdfCosString assetName = assetsNames[(2 * index)] as PdfCosString;
                if ((assetName != null))
                {
                    PdfCosDictionary assetDictionary = assetsNames[((2 * index) 
                                + 1)] as PdfCosDictionary;
                    if ((assetDictionary != null))
                    {
                        PdfRichMediaAsset asset = new PdfRichMediaAsset(assetName.Value, assetDictionary);
                        // The base method is called so the InsertItem override does not write the
                        // pair into the Names array again.
                        base.InsertItem(itemsIndex++, asset);
                    }
                }
            }
        }
        
        internal PdfCosDictionary UpdateRegistry
        {
            get
            {
                return this._registry;
            }
        }
        
        /// <summary>
        /// Inserts a name and dictionary pair into the array at the position matching the list
        /// index; if the file specification object is already in the array, neither list nor array
        /// changes.
        /// </summary>
        protected override void InsertItem(int index, PdfRichMediaAsset newItem)
        {
            PdfCosArray assetsNames = this._registry[PdfNames.Names] as PdfCosArray;
            if ((assetsNames.IndexOf(newItem.UpdateRegistry.CosObject) == -1))
            {
                // For index 1 in a two-asset list, the name goes to slot 2 and the dictionary to
                // slot 3, and the former pair at slots 2 and 3 moves to slots 4 and 5.
                assetsNames.Insert((2 * index), new PdfCosString(newItem.AssetName));
                assetsNames.Insert(((2 * index) 
                                + 1), newItem.UpdateRegistry.CosObject);
                // The name string holds AssetName as it is at insertion; later changes to
                // AssetName do not rewrite this string.
                base.InsertItem(index, newItem);
            }
        }
        
        /// <summary>
        /// Overwrites both slots of the pair at the index; if the new file specification is already
        /// anywhere in the array, neither list nor array changes.
        /// </summary>
        protected override void SetItem(int index, PdfRichMediaAsset newItem)
        {
            PdfCosArray assetsNames = this._registry[PdfNames.Names] as PdfCosArray;
            if ((assetsNames.IndexOf(newItem.UpdateRegistry.CosObject) == -1))
            {
                assetsNames[(2 * index)] = new PdfCosString(newItem.AssetName);
                assetsNames[((2 * index) 
                            + 1)] = newItem.UpdateRegistry.CosObject;
                base.SetItem(index, newItem);
            }
        }
        
        /// <summary>
        /// Removes slot 2i+1 before slot 2i so the first removal does not shift the slot the second
        /// one targets; for index 1, slot 3 goes first, then slot 2.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            PdfCosArray assetsNames = this._registry[PdfNames.Names] as PdfCosArray;
            assetsNames.RemoveAt(((2 * index) 
                            + 1));
            assetsNames.RemoveAt((2 * index));
        }
        
        /// <summary>
        /// Empties the Names array but keeps it in the dictionary, unlike the instance collection
        /// which drops its array.
        /// </summary>
        protected override void ClearItems()
        {
            PdfCosArray assetsNames = this._registry[PdfNames.Names] as PdfCosArray;
            assetsNames.Clear();
            base.ClearItems();
        }
    }
    
    /// <summary>
    /// Wraps a RichMedia configuration dictionary, which names a media subtype and lists the
    /// instances that play it.
    /// </summary>
    public class PdfRichMediaConfiguration
    {
        
        private PdfCosDictionary _registry;
        
        /// <summary>
        /// Built in both constructors after _registry is set, because the instance collection reads
        /// BuildBuilder while it loads.
        /// </summary>
        private PdfRichMediaInstanceCollection _instances;
        
        /// <summary>
        /// Defaults the subtype to Flash; its instance collection gets a new asset collection that
        /// is linked to no content.
        /// </summary>
        public PdfRichMediaConfiguration()
        {
            this._registry = new PdfCosDictionaryContainer();
            this._registry[PdfNames.Type] = PdfNames.RichMediaConfiguration;
            this._registry[PdfNames.Subtype] = PdfNames.Flash;
            // Passes this before _instances is assigned; the collection uses only BuildBuilder,
            // which the lines above already filled.
            this._instances = new PdfRichMediaInstanceCollection(this, new PdfRichMediaAssetCollection());
        }
        
        /// <summary>
        /// The assets come from the owning content, so instances that refer to an asset dictionary
        /// resolve to the content's own asset objects.
        /// </summary>
        internal PdfRichMediaConfiguration(PdfCosDictionary registry, PdfRichMediaAssetCollection assets)
        {
            this._registry = registry;
            this._instances = new PdfRichMediaInstanceCollection(this, assets);
        }
        
        /// <summary>
        /// Gives the instance collection the dictionary whose Instances array it keeps in step;
        /// assigning a new dictionary redirects later collection edits to it.
        /// </summary>
        internal PdfCosDictionary BuildBuilder
        {
            get
            {
                return this._registry;
            }
            set
            {
                this._registry = value;
            }
        }
        
        public PdfRichMediaType MediaType
        {
            get
            {
                PdfRichMediaType resultMediaType = PdfRichMediaType.Unknown;
                // A Subtype missing or stored as something other than a name yields Unknown.
                PdfCosName mediaType = this._registry[PdfNames.Subtype] as PdfCosName;
                if ((mediaType != null))
                {
                    string mediaTypeStr = mediaType.Value;
                    // Names are compared with their leading slash, for example "/3D" maps to
                    // ThreeD; any other subtype is reported as Unknown.
                    switch (mediaTypeStr)
                    {
                        case "/Flash":
                            resultMediaType = PdfRichMediaType.Flash;
                            break;
                        case "/Sound":
                            resultMediaType = PdfRichMediaType.Sound;
                            break;
                        case "/3D":
                            resultMediaType = PdfRichMediaType.ThreeD;
                            break;
                        case "/Video":
                            resultMediaType = PdfRichMediaType.Video;
                            break;
                    }
                }
                return resultMediaType;
            }
            set
            {
                // Unknown assigns null to Subtype instead of writing a name.
                if ((value == PdfRichMediaType.Unknown))
                {
                    this._registry[PdfNames.Subtype] = null;
                    return;
                }
                // An enum value not listed here matches no branch and leaves Subtype as it was.
                switch (value)
                {
                    case PdfRichMediaType.ThreeD:
                        this._registry[PdfNames.Subtype] = PdfNames._3D;
                        break;
                    case PdfRichMediaType.Flash:
                        this._registry[PdfNames.Subtype] = PdfNames.Flash;
                        break;
                    case PdfRichMediaType.Sound:
                        this._registry[PdfNames.Subtype] = PdfNames.Sound;
                        break;
                    case PdfRichMediaType.Video:
                        this._registry[PdfNames.Subtype] = PdfNames.Video;
                        break;
                }
            }
        }
        
        public PdfRichMediaInstanceCollection Instances
        {
            get
            {
                return this._instances;
            }
        }
    }
    
    /// <summary>
    /// Wraps a RichMedia content dictionary that holds the asset collection and the configuration
    /// collection sharing it.
    /// </summary>
    public class PdfRichMediaContent
    {
        
        private PdfCosDictionary _registry;
        
        /// <summary>
        /// Built after _assets in both constructors, because it is handed the asset collection to
        /// pass on to configurations.
        /// </summary>
        private PdfRichMediaConfigurationCollection _configurations;
        
        /// <summary>
        /// The one asset collection shared with all configurations and their instances.
        /// </summary>
        private PdfRichMediaAssetCollection _assets;
        
        /// <summary>
        /// Creates an empty asset collection through the Assets setter, which also stores its
        /// dictionary under Assets.
        /// </summary>
        public PdfRichMediaContent()
        {
            this._registry = new PdfCosDictionaryContainer();
            this._registry[PdfNames.Type] = PdfNames.RichMediaContent;
            this.Assets = new PdfRichMediaAssetCollection();
            // Must come after the Assets assignment; before it, _assets would still be null.
            this._configurations = new PdfRichMediaConfigurationCollection(this, this._assets);
        }
        
        /// <summary>
        /// Wraps an existing dictionary, reusing its Assets entry if present and creating an empty
        /// one otherwise.
        /// </summary>
        internal PdfRichMediaContent(PdfCosDictionary registry)
        {
            this._registry = registry;
            PdfCosDictionary assets = this._registry[PdfNames.Assets] as PdfCosDictionary;
            // An existing Assets dictionary is wrapped through the field, since the registry
            // already holds it and needs no rewrite.
            if ((assets != null))
            {
                this._assets = new PdfRichMediaAssetCollection(assets);
            }
            else
            {
                // Uses the setter so the new empty collection is also written into the registry
                // under Assets.
                this.Assets = new PdfRichMediaAssetCollection();
            }
            this._configurations = new PdfRichMediaConfigurationCollection(this, this._assets);
        }
        
        internal PdfCosDictionary SearchPlugin
        {
            get
            {
                return this._registry;
            }
            set
            {
                this._registry = value;
            }
        }
        
        public PdfRichMediaConfigurationCollection Configurations
        {
            get
            {
                return this._configurations;
            }
        }
        
        /// <summary>
        /// The internal setter keeps the field and the registry's Assets entry in step; null
        /// assigns null to the entry.
        /// </summary>
        public PdfRichMediaAssetCollection Assets
        {
            get
            {
                return this._assets;
            }
            internal set
            {
                this._assets = value;
                if ((this._assets != null))
                {
                    this._registry[PdfNames.Assets] = this._assets.UpdateRegistry;
                }
                else
                {
                    this._registry[PdfNames.Assets] = null;
                }
            }
        }
    }
    
    /// <summary>
    /// Wraps a RichMedia instance dictionary holding a media subtype, a parameters dictionary and a
    /// link to one asset's file specification.
    /// </summary>
    public class PdfRichMediaInstance
    {
        
        private PdfCosDictionary _registry;
        
        /// <summary>
        /// Stays null when loading a dictionary without a Params dictionary; only the public
        /// constructor always creates parameters.
        /// </summary>
        private PdfRichMediaParameters _parameters;
        
        /// <summary>
        /// Points, where possible, to the same object held in the content's asset collection, so
        /// changes through either reference reach one file specification.
        /// </summary>
        private PdfRichMediaAsset _asset;
        
        /// <summary>
        /// Defaults the subtype to Flash and uses the Parameters setter so the default parameters
        /// dictionary is stored under Params.
        /// </summary>
        public PdfRichMediaInstance()
        {
            this._registry = new PdfCosDictionaryContainer();
            this._registry[PdfNames.Type] = PdfNames.RichMediaInstance;
            this._registry[PdfNames.Subtype] = PdfNames.Flash;
            this.Parameters = new PdfRichMediaParameters();
        }
        
        /// <summary>
        /// Needs assets to be non-null, since its Count is read without a check.
        /// </summary>
        internal PdfRichMediaInstance(PdfCosDictionary registry, PdfRichMediaAssetCollection assets)
        {
            this._registry = registry;
            // A Params entry that is not a dictionary is ignored and leaves Parameters null.
            PdfCosDictionary instanceSettings = this._registry[PdfNames.Params] as PdfCosDictionary;
            if ((instanceSettings != null))
            {
                this._parameters = new PdfRichMediaParameters(instanceSettings);
            }
            PdfCosDictionary asset = this._registry[PdfNames.Asset] as PdfCosDictionary;
            // No break, so if several assets share the dictionary, the last match wins.
            for (int index = 0; (index < assets.Count); index = (index + 1))
            {
                // Compares each asset's file specification object with the Asset entry using ==.
                if ((assets[index].UpdateRegistry.CosObject == asset))
                {
                    this._asset = assets[index];
                }
            }
            // An Asset dictionary not found in the shared collection still gets a wrapper, under
            // the fixed name "RichMediaAsset"; that wrapper is not added to the collection.
            if (((this._asset == null) 
                        && (asset != null)))
            {
                this._asset = new PdfRichMediaAsset("RichMediaAsset", asset);
            }
        }
        
        internal PdfCosDictionary SearchPlugin
        {
            get
            {
                return this._registry;
            }
            set
            {
                this._registry = value;
            }
        }
        
        public PdfRichMediaType MediaType
        {
            get
            {
                PdfRichMediaType resultMediaType = PdfRichMediaType.Unknown;
                PdfCosName mediaType = this._registry[PdfNames.Subtype] as PdfCosName;
                if ((mediaType != null))
                {
                    string mediaTypeStr = mediaType.Value;
                    switch (mediaTypeStr)
                    {
                        case "/Flash":
                            resultMediaType = PdfRichMediaType.Flash;
                            break;
                        case "/Sound":
                            resultMediaType = PdfRichMediaType.Sound;
                            break;
                        case "/3D":
                            resultMediaType = PdfRichMediaType.ThreeD;
                            break;
                        case "/Video":
                            resultMediaType = PdfRichMediaType.Video;
                            break;
                    }
                }
                return resultMediaType;
            }
            set
            {
                if ((value == PdfRichMediaType.Unknown))
                {
                    this._registry[PdfNames.Subtype] = null;
                    return;
                }
                switch (value)
                {
                    case PdfRichMediaType.ThreeD:
                        this._registry[PdfNames.Subtype] = PdfNames._3D;
                        break;
                    case PdfRichMediaType.Flash:
                        this._registry[PdfNames.Subtype] = PdfNames.Flash;
                        break;
                    case PdfRichMediaType.Sound:
                        this._registry[PdfNames.Subtype] = PdfNames.Sound;
                        break;
                    case PdfRichMediaType.Video:
                        this._registry[PdfNames.Subtype] = PdfNames.Video;
                        break;
                }
            }
        }
        
        /// <summary>
        /// Setting it also rewrites the Params entry to the new parameters dictionary, or assigns
        /// null to it when value is null.
        /// </summary>
        public PdfRichMediaParameters Parameters
        {
            get
            {
                return this._parameters;
            }
            set
            {
                this._parameters = value;
                if ((this._parameters != null))
                {
                    this._registry[PdfNames.Params] = this._parameters.UpdateRegistry;
                }
                else
                {
                    this._registry[PdfNames.Params] = null;
                }
            }
        }
        
        /// <summary>
        /// Setting it writes the asset's file specification object into the Asset entry; this does
        /// not add the asset to any asset collection.
        /// </summary>
        public PdfRichMediaAsset Asset
        {
            get
            {
                return this._asset;
            }
            set
            {
                this._asset = value;
                if ((this._asset != null))
                {
                    this._registry[PdfNames.Asset] = this._asset.UpdateRegistry.CosObject;
                }
                else
                {
                    this._registry[PdfNames.Asset] = null;
                }
            }
        }
    }
    
    /// <summary>
    /// Wraps a RichMedia parameters dictionary, exposing only its FlashVars string.
    /// </summary>
    public class PdfRichMediaParameters
    {
        
        private PdfCosDictionary _registry;
        
        /// <summary>
        /// Defaults Binding to Background and FlashVars to an empty string.
        /// </summary>
        public PdfRichMediaParameters()
        {
            this._registry = new PdfCosDictionaryContainer();
            this._registry[PdfNames.Type] = PdfNames.RichMediaParams;
            this._registry[PdfNames.Binding] = PdfNames.Background;
            this._registry[PdfNames.FlashVars] = new PdfCosString("");
        }
        
        /// <summary>
        /// Wraps the dictionary as is; no default entries are added.
        /// </summary>
        internal PdfRichMediaParameters(PdfCosDictionary settings)
        {
            this._registry = settings;
        }
        
        internal PdfCosDictionary UpdateRegistry
        {
            get
            {
                return this._registry;
            }
            set
            {
                this._registry = value;
            }
        }
        
        public string Variables
        {
            get
            {
                // A missing FlashVars entry is read as an empty string.
                return this._registry.SelectSolution("/FlashVars", "");
            }
            set
            {
                // null is stored as an empty string, so the entry is always a string after this
                // setter runs.
                this._registry[PdfNames.FlashVars] = new PdfCosString((value 
                                == null) 
                                ? "" : value);
            }
        }
    }
    
    /// <summary>
    /// Wraps a RichMedia settings dictionary that holds one activation and one deactivation
    /// dictionary.
    /// </summary>
    public class PdfRichMediaSettings
    {
        
        private PdfCosDictionary _registry;
        
        private PdfRichMediaActivation _richMediaActivation;
        
        private PdfRichMediaDeactivation _richMediaDeactivation;
        
        /// <summary>
        /// Uses both internal setters, so Activation and Deactivation entries are written into the
        /// new dictionary.
        /// </summary>
        public PdfRichMediaSettings()
        {
            this._registry = new PdfCosDictionaryContainer();
            this._registry[PdfNames.Type] = PdfNames.RichMediaSettings;
            this.MediaActivation = new PdfRichMediaActivation();
            this.MediaDeactivation = new PdfRichMediaDeactivation();
        }
        
        /// <summary>
        /// Wraps existing Activation and Deactivation dictionaries, and adds a default one through
        /// the setter for each that is missing.
        /// </summary>
        internal PdfRichMediaSettings(PdfCosDictionary registry)
        {
            this._registry = registry;
            // An entry that is not a dictionary is treated as missing and replaced by a default.
            PdfCosDictionary richMediaActivation = this._registry[PdfNames.Activation] as PdfCosDictionary;
            if ((richMediaActivation != null))
            {
                this._richMediaActivation = new PdfRichMediaActivation(richMediaActivation);
            }
            else
            {
                // Using the setter writes the new default into the loaded dictionary, so reading a
                // settings dictionary without Activation adds one to it.
                this.MediaActivation = new PdfRichMediaActivation();
            }
            PdfCosDictionary richMediaDeactivation = this._registry[PdfNames.Deactivation] as PdfCosDictionary;
            if ((richMediaDeactivation != null))
            {
                this._richMediaDeactivation = new PdfRichMediaDeactivation(richMediaDeactivation);
            }
            else
            {
                this.MediaDeactivation = new PdfRichMediaDeactivation();
            }
        }
        
        internal PdfCosDictionary SearchPlugin
        {
            get
            {
                return this._registry;
            }
            set
            {
                this._registry = value;
            }
        }
        
        /// <summary>
        /// The internal setter stores the activation's CosDictionary under Activation, or null when
        /// value is null.
        /// </summary>
        public PdfRichMediaActivation MediaActivation
        {
            get
            {
                return this._richMediaActivation;
            }
            internal set
            {
                this._richMediaActivation = value;
                this._registry[PdfNames.Activation] = ((this._richMediaActivation == null) 
                            ? null : this._richMediaActivation.CosDictionary);
            }
        }
        
        /// <summary>
        /// The internal setter stores the deactivation's UpdateRegistry dictionary under
        /// Deactivation, or null when value is null.
        /// </summary>
        public PdfRichMediaDeactivation MediaDeactivation
        {
            get
            {
                return this._richMediaDeactivation;
            }
            internal set
            {
                this._richMediaDeactivation = value;
                this._registry[PdfNames.Deactivation] = ((this._richMediaDeactivation == null) 
                            ? null : this._richMediaDeactivation.UpdateRegistry);
            }
        }
    }
}
namespace Mivoza.Pdf.Actions {
    using Mivoza.Pdf.Core.Cos;
    using Mivoza.Pdf.Core;
    
    
    /// <summary>
    /// Base class for PDF action.
    /// </summary>
    public abstract class PdfAction
    {
        /// <summary>
        /// The dictionary this action wraps; the Actions setter writes into it.
        /// </summary>
        private PdfCosDictionary _cosAction;
        /// <summary>
        /// Wraps the Next array; null when the action has no Next entry.
        /// </summary>
        private PdfActionCollection _actions;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfAction"/> class.
        /// </summary>
        protected PdfAction() : this(new PdfCosDictionary())
        {            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfAction"/> class.
        /// </summary>
        /// <param name="cosAction">The COS action.</param>
        protected PdfAction(PdfCosDictionary cosAction)
        {
            // Stored before the Next entry is read or rewritten, so any rewrite below lands in the
            // wrapped dictionary.
            _cosAction = cosAction;

            // Next may be a single action dictionary or an array of them.
            PdfCosArray nextActions = cosAction[PdfNames.Next] as PdfCosArray;

            if (nextActions == null)
            {
                // A lone Next dictionary is wrapped in a one-element array and written back, so
                // after this constructor Next is either absent or an array.
                PdfCosDictionary nextAction = cosAction[PdfNames.Next] as PdfCosDictionary;
                if (nextAction != null)
                {
                    nextActions = new PdfCosArray();
                    nextActions.Add(nextAction);
                    // This changes the wrapped dictionary while merely loading an action.
                    cosAction[PdfNames.Next] = nextActions;
                }
            }

            // With no Next entry, Actions stays null; the parameterless constructor always takes
            // this path, since its new dictionary has no Next.
            if (nextActions != null)
            {
                _actions = new PdfActionCollection(nextActions);
            }
        }

        /// <summary>
        /// Gets the COS action.
        /// </summary>
        public PdfCosDictionary CosAction
        {
            get
            {
                return _cosAction;
            }
        }

        /// <summary>
        /// Gets a collection of actions which shold be performed after current action performed. Leave as null if there no next actions.
        /// </summary>
        public PdfActionCollection Actions
        {
            get
            {
                return _actions;
            }
            // Assigning a collection stores its UpdateRegistry object under Next, replacing any
            // earlier value; null assigns null to Next.
            set
            {
                _actions = value;
                if (value != null)
                {
                    _cosAction[PdfNames.Next] = value.UpdateRegistry;
                }
                else
                {
                    _cosAction[PdfNames.Next] = null;
                }
            }
        }

        /// <summary>
        /// Creates an instance of action dependes on the action dictionary.
        /// </summary>
        public static PdfAction CreateAction(PdfCosDictionary cosAction)
        {
            // Stays null for a null dictionary or an /S value that matches none of the branches
            // below.
            PdfAction action = null;

            if (cosAction != null)
            {
                // A missing /S entry is read as "", which matches no branch, so the result is
                // null.
                string actionType = cosAction.SelectSolution("/S", "");

                // Names are compared with their leading slash and exact case, so "/goto" matches
                // no branch.
                if (actionType == "/GoTo")
                {
                    action = new PdfGoToAction(cosAction);
                }
                else if (actionType == "/GoToR")
                {
                    action = new PdfRemoteGoToAction(cosAction);
                }
                else if (actionType == "/Launch")
                {
                    action = new PdfLaunchAction(cosAction);
                }
                else if (actionType == "/URI")
                {
                    action = new PdfUriAction(cosAction);
                }
                else if (actionType == "/JavaScript")
                {
                    action = new PdfJavaScriptAction(cosAction);
                }
                else if (actionType == "/SubmitForm")
                {
                    action = new PdfSubmitFormAction(cosAction);
                }
                else if (actionType == "/ResetForm")
                {
                    action = new PdfResetFormAction(cosAction);
                }
                else if (actionType == "/Hide")
                {
                    action = new PdfHideAction(cosAction);
                }
                else if (actionType == "/Named")
                {
                    action = new PdfNamedAction(cosAction);
                }
                else if (actionType == "/GoTo3DView")
                {
                    action = new PdfGoTo3DViewAction(cosAction);
                }
            }
            // Callers must allow for null, which covers both a null input and an unrecognized
            // action type.
            return action;
        }
    }
}
