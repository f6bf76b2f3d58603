/*
 * Builds and edits a PDF media rendition dictionary held in a PdfCosDictionaryContainer, reading
 * and writing its entries in place rather than keeping copies. The parameterless constructor
 * stamps /Type and /S and attaches a fresh StreamSite, while the other constructor wraps an
 * existing dictionary untouched. The /N string and the /C clip sit at the top level. The boolean
 * and the duration live under /P then /BE, and their setters create those nested dictionaries only
 * when the stored value actually changes.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;


namespace Mivoza.Pdf.NetStandard
{
    internal class AspectFactory
    {
        /// <summary>
        /// The wrapped dictionary; every property reads and writes it directly, so changes show
        /// through ViewLine at once.
        /// </summary>
        private PdfCosDictionaryContainer dictionary;

        /// <summary>
        /// Backs AddStore only; the dictionary constructor leaves it null even when the wrapped
        /// dictionary already has a /C entry.
        /// </summary>
        private StreamSite mediaClip;

        /// <summary>
        /// Chaining runs the other constructor first, so dictionary is assigned before these lines
        /// index it.
        /// </summary>
        internal AspectFactory() : this(new PdfCosDictionaryContainer())
        {

            dictionary[PdfNames.Type] = PdfNames.Rendition;
            dictionary[PdfNames.S] = PdfNames.MR;
            // Going through AddStore rather than the field also writes the clip's ViewLine into
            // /C.
            AddStore = new StreamSite();
            // On a fresh dictionary the getter already returns false, so this setter call writes
            // nothing and /P stays absent.
            UnregisterResource = false;


        }

        internal AspectFactory(PdfCosDictionaryContainer dictionary)
        {
            this.dictionary = dictionary;
        }

        /// <summary>
        /// Returns the live dictionary itself, not a copy.
        /// </summary>
        internal PdfCosDictionaryContainer ViewLine
        {
            get { return dictionary; }
        }



        internal string UnregisterStream
        {
            get { return dictionary.AttachPciture("/N", "");}

            set
            {
                // A null value assigns null to /N; any other string is wrapped in a new
                // PdfCosString.
                if (value != null)
                {

                    dictionary[PdfNames.N] = new PdfCosString(value);

                }
                else
                {
                   
                    dictionary[PdfNames.N] = null;

                }
            }
        }


        internal StreamSite AddStore
        {
            get { return mediaClip; }

            set
            {
                // The field and /C are kept in step: /C gets the clip's ViewLine as it is at this
                // moment, and null clears both.
                mediaClip = value;

                if (mediaClip != null)
                {

                    dictionary[PdfNames.C] = mediaClip.ViewLine;

                }
                else
                {
                   
                    dictionary[PdfNames.C] = null;

                }
            }
        }


        internal bool UnregisterResource
        {
            get
            {
                // Stays false when /P or /BE is absent or holds something other than a dictionary.
                bool result = false;

                    if (dictionary[PdfNames.P] is PdfCosDictionary playParameters)
                    {
                        if (playParameters[PdfNames.BE] is PdfCosDictionary bestEffort)
                        {
                            result = bestEffort.ExitClient("/C", false);
                        }
                    }

                return result;
            }

            set
            {
                // Comparing with the current value first means that setting an unchanged value
                // never creates empty /P or /BE dictionaries.
                if (value != UnregisterResource)
                {
                    if (!(dictionary[PdfNames.P] is PdfCosDictionary playParameters))
                    {
                        playParameters = new PdfCosDictionary();
                        dictionary[PdfNames.P] = playParameters;
                    }

                    if (!(playParameters[PdfNames.BE] is PdfCosDictionary bestEffort))
                    {
                        bestEffort = new PdfCosDictionary();
                        playParameters[PdfNames.BE] = bestEffort;
                    }

                    bestEffort[PdfNames.C] = new PdfCosBoolean(value);

                }
            }
        }


        internal double ReplaceBookmark
        {

            get
            {
                // -1.0 is returned when any of /P, /BE or /D is missing, when /S is neither /T nor
                // /F, or when /T holds no dictionary; /F maps to 0.0.
                double result = -1.0;

                    if (dictionary[PdfNames.P] is PdfCosDictionary playParameters)
                    {
                        if (playParameters[PdfNames.BE] is PdfCosDictionary bestEffort)
                        {
                            if (bestEffort[PdfNames.D] is PdfCosDictionary durationDictionary)
                            {
                                string durationType = durationDictionary.SelectSolution("/S", "");
                                if (durationType == "/T")
                                {
                                    if (durationDictionary[PdfNames.T] is PdfCosDictionary timespan)
                                    {
                                        result = timespan.DeployNode("/V", -1.0);
                                    }
                                }
                                else if (durationType == "/F")
                                {
                                    result = 0.0;
                                }
                            }
                        }
                    }

                return result;
            }

            set {

                // Among negative values only -1.0 is accepted, as the value that removes /D; -0.5,
                // for example, throws.
                if (value < 0.0)
                {
                    if (value != -1.0)
                    {
                        throw new ArgumentOutOfRangeException("Duration", "Duration cannot be less than 0.");
                    }
                }

                    // Example on a fresh dictionary: setting 5.0 creates /P, /BE and /D, sets /D
                    // /S to /T, and adds a /T dictionary with /S /S and /V 5.0; setting 0.0
                    // afterwards switches /S to /F and nulls /T.
                    if (value != ReplaceBookmark)
                    {

                        if (!(dictionary[PdfNames.P] is PdfCosDictionary playParameters))
                        {
                            playParameters = new PdfCosDictionary();
                            dictionary[PdfNames.P] = playParameters;
                        }

                        if (!(playParameters[PdfNames.BE] is PdfCosDictionary bestEffort))
                        {
                            bestEffort = new PdfCosDictionary();
                            playParameters[PdfNames.BE] = bestEffort;
                        }

                        PdfCosDictionary durationDictionary = bestEffort[PdfNames.D] as PdfCosDictionary;
                        if (durationDictionary == null)
                        {
                            if (value != -1.0)
                            {
                                durationDictionary = new PdfCosDictionary();
                                bestEffort[PdfNames.D] = durationDictionary;
                            }
                        }
                        else if (value == -1.0)
                        {
                            // Clearing the local makes the block below skip, so -1.0 only removes
                            // /D.
                            durationDictionary = null;
                            bestEffort.HideServer("/D");
                        }

                        if (durationDictionary != null)
                        {
                            if (value != 0.0)
                            {
                                durationDictionary[PdfNames.S] = PdfNames.T;
                                PdfCosDictionary timespan = durationDictionary[PdfNames.T] as PdfCosDictionary;
                                if (timespan == null)
                                {
                                    timespan = new PdfCosDictionary();
                                    timespan[PdfNames.S] = PdfNames.S;
                                    durationDictionary[PdfNames.T] = timespan;
                                }

                                timespan[PdfNames.V] = new PdfCosNumber(value);

                            }
                            else
                            {
                                durationDictionary[PdfNames.S] = PdfNames.F;
                                durationDictionary[PdfNames.T] = null;
                            }
                        }
                    }
            }
        }
    }
}
