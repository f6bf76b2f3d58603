using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Represents PDF Rendition action.
    /// </summary>
	internal class PdfMediaRendition
    {
        /// <summary>
        /// Every property reads and writes this container directly. The clip object, kept in
        /// mediaClip, is the only thing held apart from it.
        /// </summary>
        private PdfCosDictionaryContainer dictionary;

        /// <summary>
        /// Set only through SearchPartition. The wrapping constructor leaves it null even when the
        /// container already has a C entry, so SearchPartition then reads null.
        /// </summary>
        private MediaClipData mediaClip;
        /// <summary>
        /// Creates PdfRenditionAction.
        /// </summary>
		internal PdfMediaRendition() : this (new PdfCosDictionaryContainer())
        {
            // The delegated constructor has already stored the new container, so these entries go
            // into it.
            this.dictionary[PdfNames.Type] = PdfNames.Rendition;
            this.dictionary[PdfNames.S] = PdfNames.MR;

            this.SearchPartition = new MediaClipData();

            // Written as false explicitly, but the setter writes nothing while the value read is
            // already false, so no P entry is created here.
            this.UpdateAspect = false;
        }

        /// <param name="renditionAction">Rendition dictionary.</param>
        internal PdfMediaRendition(PdfCosDictionaryContainer renditionAction)
        {
            // The given container is kept as is. No Type or S entry is added, and no clip object
            // is built from an existing C.
            this.dictionary = renditionAction;
        }

        /// <summary>
        /// Returns the live container, so changes made through it show up in every property.
        /// </summary>
        internal PdfCosDictionaryContainer BuildBuilder
        {
            get
            {
                return this.dictionary;
            }
        }

        internal string SearchPlugin
        {
            get
            {
                // A missing N reads as an empty string, so an absent name and an empty one look
                // the same.
                return this.dictionary.SelectSolution("/N", "");
            }
            set
            {
                // An empty string still writes an empty PdfCosString; only null writes a null N
                // entry.
                if (value != null)
                {
                    this.dictionary[PdfNames.N] = new PdfCosString(value);
                }
                else
                {
                    this.dictionary[PdfNames.N] = null;
                }
            }
        }

        internal MediaClipData SearchPartition
        {
            get
            {
                return this.mediaClip;
            }
            // The C entry holds the clip's own container; null removes it.
            set
            {
                this.mediaClip = value;
                if (this.mediaClip != null)
                {
                    this.dictionary[PdfNames.C] = this.mediaClip.BuildBuilder;
                }
                else
                {
                    this.dictionary[PdfNames.C] = null;
                }
            }
        }

		internal bool UpdateAspect
        {
            get
            {
                bool autoPlay = false;

                // A P or BE entry of another type is treated as absent here, and the setter
                // replaces it with a new dictionary.
                PdfCosDictionary parameters = this.dictionary[PdfNames.P] as PdfCosDictionary;
                if (parameters != null)
                {
                    PdfCosDictionary behavior = parameters[PdfNames.BE] as PdfCosDictionary;
                    if (behavior != null)
                    {
                        // Autoplay is false unless P/BE/C is present and true.
                        autoPlay = behavior.ExitClient("/C", false);
                    }
                }

                return autoPlay;
            }
            set
            {
                // No write happens for an unchanged value, so reading never adds P or BE.
                if (value != this.UpdateAspect)
                {
                    PdfCosDictionary parameters = this.dictionary[PdfNames.P] as PdfCosDictionary;
                    if (parameters == null)
                    {
                        parameters = new PdfCosDictionary();
                        this.dictionary[PdfNames.P] = parameters;
                    }

                    PdfCosDictionary behavior = parameters[PdfNames.BE] as PdfCosDictionary;
                    if (behavior == null)
                    {
                        behavior = new PdfCosDictionary();
                        parameters[PdfNames.BE] = behavior;
                    }

                    // Only C inside BE is touched, so a duration stored in BE/D by CopyStream is
                    // kept.
                    behavior[PdfNames.C] = new PdfCosBoolean(value);
                }
            }
        }

		internal double CopyStream
        {
            get
            {
                // -1 means no duration is set, 0 means the F (forever) form, and any positive
                // value is a timed duration in V.
                double duration = -1;

                // Shares P and BE with UpdateAspect. A D whose S is neither T nor F, or a T
                // without V, reads as -1.
                PdfCosDictionary parameters = this.dictionary[PdfNames.P] as PdfCosDictionary;
                if (parameters != null)
                {
                    PdfCosDictionary behavior = parameters[PdfNames.BE] as PdfCosDictionary;
                    if (behavior != null)
                    {
                        PdfCosDictionary presentationDuration = behavior[PdfNames.D] as PdfCosDictionary;
                        if (presentationDuration != null)
                        {
                            string duarationType = presentationDuration.SelectSolution("/S", "");
                            if (duarationType == "/T")
                            {
                                PdfCosDictionary totalDuration = presentationDuration[PdfNames.T] as PdfCosDictionary;
                                if (totalDuration != null)
                                {
                                    duration = totalDuration.DeployNode("/V", -1d);
                                }
                            }
                            else if (duarationType == "/F")
                            {
                                duration = 0;
                            }
                        }
                    }
                }

                return duration;
            }
            set
            {
                // Negatives other than -1 are rejected; -1 is the reserved value that removes the
                // duration.
                if (value < 0)
                {
                    // For example, -0.5 throws while -1 is accepted.
                    if (value != -1)
                    {
                        throw new System.ArgumentOutOfRangeException("Duration", "Duration cannot be less than 0.");
                    }
                }

                if (value != this.CopyStream)
                {
                    PdfCosDictionary parameters = this.dictionary[PdfNames.P] as PdfCosDictionary;
                    if (parameters == null)
                    {
                        parameters = new PdfCosDictionary();
                        this.dictionary[PdfNames.P] = parameters;
                    }

                    PdfCosDictionary behavior = parameters[PdfNames.BE] as PdfCosDictionary;
                    if (behavior == null)
                    {
                        behavior = new PdfCosDictionary();
                        parameters[PdfNames.BE] = behavior;
                    }

                    PdfCosDictionary presentationDuration = behavior[PdfNames.D] as PdfCosDictionary;
                    if (presentationDuration == null)
                    {
                        // Setting -1 when no D exists creates nothing, keeping the dictionary
                        // unchanged.
                        if (value != -1)
                        {
                            presentationDuration = new PdfCosDictionary();
                            behavior[PdfNames.D] = presentationDuration;
                        }
                    }
                    else
                    {
                        if (value == -1)
                        {
                            presentationDuration = null;
                            // Removing D also drops its T, so a later positive value builds a new
                            // T.
                            behavior.HideServer("/D");
                        }
                    }

                    if (presentationDuration != null)
                    {
                        if (value == 0)
                        {
                            presentationDuration[PdfNames.S] = PdfNames.F;
                            // Switching to the F form drops any earlier timed duration.
                            presentationDuration[PdfNames.T] = null;
                        }
                        else
                        {
                            presentationDuration[PdfNames.S] = PdfNames.T;
                            // An existing T dictionary is reused and only V is replaced, so its
                            // other entries stay.
                            PdfCosDictionary totalDuration = presentationDuration[PdfNames.T] as PdfCosDictionary;
                            if (totalDuration == null)
                            {
                                totalDuration = new PdfCosDictionary();
                                // A new timed-span dictionary is given S set to S before its value
                                // is written.
                                totalDuration[PdfNames.S] = PdfNames.S;
                                presentationDuration[PdfNames.T] = totalDuration;
                            }
                            // Example: setting 30 leaves D with S T and T/V 30, which reads back
                            // as 30. Setting 0 afterwards turns S to F, removes T and reads back
                            // 0.
                            totalDuration[PdfNames.V] = new PdfCosNumber(value);
                        }
                    }
                }
            }
        }
    }
}
