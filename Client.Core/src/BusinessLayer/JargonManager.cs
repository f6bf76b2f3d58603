/*
 * Serves localized interface text from embedded XML resources through a shared instance that is
 * created on first use. Building an instance normalizes the locale and runs InitializeLanguage,
 * which parses the locale's resource and falls back first to a language default and then to en_US.
 * It merges every string element into languageValues and then fills any names the locale lacks
 * from en_US. Static properties resolve a key either from a literal or from their own name through
 * PCLReflection, and GetValue returns the key itself when no text exists. A second path,
 * GetJargonExceptionValue, checks per-key overrides cached from SetValue or from a registered
 * Database service before using built-in defaults or translated text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Client.Core.DataAccessLayer;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.SharedResources;
using System.Linq.Expressions;
using System.Xml.Linq;

namespace Client.Core.BusinessLayer
{
    /// <summary>
    /// Most public members are static and read Instance. The constructors are public too, so a
    /// separately built instance keeps its own documents, text table and override cache. Only
    /// Locale, InitializeLanguage, GetCountryFromLocaleOrDefault and Clean act on such an instance
    /// directly; the static properties ignore it unless it is assigned to Instance.
    /// </summary>
    public sealed class JargonManager
    {
        /// <summary>
        /// The two characters are LF followed by CR, in that order.
        /// </summary>
        public const string LineReturn = "\n\r";
        /// <summary>
        /// Two LineReturns. This separates the message, stack trace and inner exception sections in
        /// ExceptionToString.
        /// </summary>
        public const string DoubleLineReturn = "\n\r\n\r";
        /// <summary>
        /// Backing field for Instance. It stays null until Instance is first read or assigned.
        /// Assigning null makes the next read build a fresh en_US instance, which parses the
        /// resources again.
        /// </summary>
        private static JargonManager instance;
        /// <summary>
        /// Parsed document for Locale. Besides holding the text, its null state tells
        /// InitializeLanguage to read and parse the resources, which is why Clean resets it.
        /// </summary>
        private XDocument languageDoc;
        /// <summary>
        /// Parsed en_US resource, loaded in the same step as languageDoc. For an en_US locale both
        /// fields refer to one object; for any other locale this document supplies the gap-filling
        /// pass.
        /// </summary>
        private XDocument enUSLanguageDoc;

        /// <summary>
        /// Null when no Database service is registered. GetJargonExceptionValue treats null as a
        /// signal to skip the database.
        /// </summary>
        private Database database
        {
            // Evaluated on every read, so registering or removing the Database service takes
            // effect on the next lookup without rebuilding the manager. GetJargonExceptionValue
            // reads it twice per call: once for the null check and once for the query.
            get
            {
                // IsSet is checked first, so Services.Get is called only when a registration
                // exists and otherwise the property yields null.
                return Services.IsSet<Database>() ? Services.Get<Database>() : null;
            }
        }

        /// <summary>
        /// Set only by the constructors; the string constructor always stores it with underscores.
        /// Both the resource name and the region split in GetCountryFromLocaleOrDefault depend on
        /// "_".
        /// </summary>
        public string Locale { get; private set; }

        /// <summary>
        /// Maps a two-letter language prefix to the locale whose resource is tried when the exact
        /// locale has none. Keys are lowercase and matched case-sensitively. Each value is a
        /// resource base name and only takes effect if "&lt;value&gt;.xml" exists; otherwise en_US
        /// is used.
        /// </summary>
        private Dictionary<string, string> languageDefault = new Dictionary<string, string> { 
        { "en", "en_US" },
        { "es", "es_ES" },
        { "fi", "fi_FI" },
        { "de", "de_DE" },
        { "fr", "fr_FR" },
        { "ja", "ja_JP" },
        { "nb", "no_NO" }
        };

        /// <summary>
        /// Merged text per key. InitializeLanguage only adds or overwrites entries, so keys are
        /// never removed for the life of the instance.
        /// </summary>
        private ConcurrentDictionary<string, string> languageValues = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Per-key override cache. A key present with a null value means it was looked up and
        /// nothing was found, which stops further database queries for it.
        /// </summary>
        private ConcurrentDictionary<string, string> jargonValueExceptions = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Fallbacks for GetJargonExceptionValue. The DATE.LOCALIZATION entries are null, which is
        /// what callers receive when no override exists. Keys listed here never fall back to
        /// translated text.
        /// </summary>
        private Dictionary<string, string> jargonValueDefaults = new Dictionary<string, string> 
        {
            { "DATE.LOCALIZATION.DEO", null },
            { "DATE.LOCALIZATION.SHORTDATE", null },
            { "DATE.LOCALIZATION.SHORTTIME", null },
            { "DATE.LOCALIZATION.DATETIME", null },
            { "DATE.LOCALIZATION.LONGDATE", null },
            { "UI.DARKCOLOR", "#09576E"},
            { "UI.LIGHTCOLOR", "#2c7f9d"},
            { "UI.TEXTCOLOR", "#FFFFFF"}
        };

        /// <summary>
        /// Keys are the range labels that SIGNUP_COMPANYSIZE_VALUES returns unchanged in every
        /// locale. Only the values are looked up as translation keys.
        /// </summary>
        private Dictionary<string, string> jargonCompanySizeValueDefaults = new Dictionary<string, string> 
        {
            { "1 - 9", "COMPANYSIZE.UNDER10" },                
            { "10 - 49", "COMPANYSIZE.10TO49" },
            { "50 - 99", "COMPANYSIZE.50TO99" },
            { "100 - 999", "COMPANYSIZE.100TO999" },
            { "1,000 - 9,999", "COMPANYSIZE.1000TO9999" },
            { "10,000+", "COMPANYSIZE.OVER10000" }
        };

        /// <summary>
        /// Keys are uppercase two-letter region codes, matched against the uppercased locale
        /// region. Values are translation keys. "US" must remain because
        /// GetCountryFromLocaleOrDefault indexes it directly. SIGNUP_COUNTRY_VALUES enumerates this
        /// dictionary to build its result.
        /// </summary>
        private Dictionary<string, string> jargonCountryValueDefaults = new Dictionary<string, string>
        {
            { "US", "COUNTRY.US" },
            { "AF", "COUNTRY.AF" },
            { "AX", "COUNTRY.AX" },
            { "AL", "COUNTRY.AL" },
            { "DZ", "COUNTRY.DZ" },
            { "AD", "COUNTRY.AD" },
            { "AO", "COUNTRY.AO" },
            { "AI", "COUNTRY.AI" },
            { "AQ", "COUNTRY.AQ" },
            { "AG", "COUNTRY.AG" },
            { "AR", "COUNTRY.AR" },
            { "AM", "COUNTRY.AM" },
            { "AW", "COUNTRY.AW" },
            { "AU", "COUNTRY.AU" },
            { "AT", "COUNTRY.AT" },
            { "AZ", "COUNTRY.AZ" },
            { "BS", "COUNTRY.BS" },
            { "BH", "COUNTRY.BH" },
            { "BD", "COUNTRY.BD" },
            { "BB", "COUNTRY.BB" },
            { "BY", "COUNTRY.BY" },
            { "BE", "COUNTRY.BE" },
            { "BZ", "COUNTRY.BZ" },
            { "BJ", "COUNTRY.BJ" },
            { "BM", "COUNTRY.BM" },
            { "BT", "COUNTRY.BT" },
            { "BO", "COUNTRY.BO" },
            { "BQ", "COUNTRY.BQ" },
            { "BA", "COUNTRY.BA" },
            { "BW", "COUNTRY.BW" },
            { "BV", "COUNTRY.BV" },
            { "BR", "COUNTRY.BR" },
            { "IO", "COUNTRY.IO" },
            { "BN", "COUNTRY.BN" },
            { "BG", "COUNTRY.BG" },
            { "BF", "COUNTRY.BF" },
            { "BI", "COUNTRY.BI" },
            { "KH", "COUNTRY.KH" },
            { "CM", "COUNTRY.CM" },
            { "CA", "COUNTRY.CA" },
            { "CV", "COUNTRY.CV" },
            { "KY", "COUNTRY.KY" },
            { "CF", "COUNTRY.CF" },
            { "TD", "COUNTRY.TD" },
            { "CL", "COUNTRY.CL" },
            { "CN", "COUNTRY.CN" },
            { "TW", "COUNTRY.TW" },
            { "CX", "COUNTRY.CX" },
            { "CC", "COUNTRY.CC" },
            { "CO", "COUNTRY.CO" },
            { "KM", "COUNTRY.KM" },
            { "CG", "COUNTRY.CG" },
            { "CD", "COUNTRY.CD" },
            { "CK", "COUNTRY.CK" },
            { "CR", "COUNTRY.CR" },
            { "CI", "COUNTRY.CI" },
            { "HR", "COUNTRY.HR" },
            { "CU", "COUNTRY.CU" },
            { "CW", "COUNTRY.CW" },
            { "CY", "COUNTRY.CY" },
            { "CZ", "COUNTRY.CZ" },
            { "DK", "COUNTRY.DK" },
            { "DJ", "COUNTRY.DJ" },
            { "DM", "COUNTRY.DM" },
            { "DO", "COUNTRY.DO" },
            { "EC", "COUNTRY.EC" },
            { "EG", "COUNTRY.EG" },
            { "SV", "COUNTRY.SV" },
            { "GQ", "COUNTRY.GQ" },
            { "ER", "COUNTRY.ER" },
            { "EE", "COUNTRY.EE" },
            { "ET", "COUNTRY.ET" },
            { "FK", "COUNTRY.FK" },
            { "FO", "COUNTRY.FO" },
            { "FJ", "COUNTRY.FJ" },
            { "FI", "COUNTRY.FI" },
            { "FR", "COUNTRY.FR" },
            { "GF", "COUNTRY.GF" },
            { "PF", "COUNTRY.PF" },
            { "TF", "COUNTRY.TF" },
            { "GA", "COUNTRY.GA" },
            { "GM", "COUNTRY.GM" },
            { "GE", "COUNTRY.GE" },
            { "DE", "COUNTRY.DE" },
            { "GH", "COUNTRY.GH" },
            { "GI", "COUNTRY.GI" },
            { "GR", "COUNTRY.GR" },
            { "GL", "COUNTRY.GL" },
            { "GD", "COUNTRY.GD" },
            { "GP", "COUNTRY.GP" },
            { "GT", "COUNTRY.GT" },
            { "GG", "COUNTRY.GG" },
            { "GN", "COUNTRY.GN" },
            { "GW", "COUNTRY.GW" },
            { "GY", "COUNTRY.GY" },
            { "HT", "COUNTRY.HT" },
            { "HM", "COUNTRY.HM" },
            { "VA", "COUNTRY.VA" },
            { "HN", "COUNTRY.HN" },
            { "HU", "COUNTRY.HU" },
            { "IS", "COUNTRY.IS" },
            { "IN", "COUNTRY.IN" },
            { "ID", "COUNTRY.ID" },
            { "IR", "COUNTRY.IR" },
            { "IQ", "COUNTRY.IQ" },
            { "IE", "COUNTRY.IE" },
            { "IM", "COUNTRY.IM" },
            { "IL", "COUNTRY.IL" },
            { "IT", "COUNTRY.IT" },
            { "JM", "COUNTRY.JM" },
            { "JP", "COUNTRY.JP" },
            { "JE", "COUNTRY.JE" },
            { "JO", "COUNTRY.JO" },
            { "KZ", "COUNTRY.KZ" },
            { "KE", "COUNTRY.KE" },
            { "KI", "COUNTRY.KI" },
            { "KP", "COUNTRY.KP" },
            { "KR", "COUNTRY.KR" },
            { "KW", "COUNTRY.KW" },
            { "KG", "COUNTRY.KG" },
            { "LA", "COUNTRY.LA" },
            { "LV", "COUNTRY.LV" },
            { "LB", "COUNTRY.LB" },
            { "LS", "COUNTRY.LS" },
            { "LR", "COUNTRY.LR" },
            { "LY", "COUNTRY.LY" },
            { "LI", "COUNTRY.LI" },
            { "LT", "COUNTRY.LT" },
            { "LU", "COUNTRY.LU" },
            { "MO", "COUNTRY.MO" },
            { "MK", "COUNTRY.MK" },
            { "MG", "COUNTRY.MG" },
            { "MW", "COUNTRY.MW" },
            { "MY", "COUNTRY.MY" },
            { "MV", "COUNTRY.MV" },
            { "ML", "COUNTRY.ML" },
            { "MT", "COUNTRY.MT" },
            { "MQ", "COUNTRY.MQ" },
            { "MR", "COUNTRY.MR" },
            { "MU", "COUNTRY.MU" },
            { "YT", "COUNTRY.YT" },
            { "MX", "COUNTRY.MX" },
            { "MD", "COUNTRY.MD" },
            { "MC", "COUNTRY.MC" },
            { "MN", "COUNTRY.MN" },
            { "ME", "COUNTRY.ME" },
            { "MS", "COUNTRY.MS" },
            { "MA", "COUNTRY.MA" },
            { "MZ", "COUNTRY.MZ" },
            { "MM", "COUNTRY.MM" },
            { "NA", "COUNTRY.NA" },
            { "NR", "COUNTRY.NR" },
            { "NP", "COUNTRY.NP" },
            { "NL", "COUNTRY.NL" },
            { "NC", "COUNTRY.NC" },
            { "NZ", "COUNTRY.NZ" },
            { "NI", "COUNTRY.NI" },
            { "NE", "COUNTRY.NE" },
            { "NG", "COUNTRY.NG" },
            { "NU", "COUNTRY.NU" },
            { "NF", "COUNTRY.NF" },
            { "NO", "COUNTRY.NO" },
            { "OM", "COUNTRY.OM" },
            { "PK", "COUNTRY.PK" },
            { "PS", "COUNTRY.PS" },
            { "PA", "COUNTRY.PA" },
            { "PG", "COUNTRY.PG" },
            { "PY", "COUNTRY.PY" },
            { "PE", "COUNTRY.PE" },
            { "PH", "COUNTRY.PH" },
            { "PN", "COUNTRY.PN" },
            { "PL", "COUNTRY.PL" },
            { "PT", "COUNTRY.PT" },
            { "QA", "COUNTRY.QA" },
            { "RE", "COUNTRY.RE" },
            { "RO", "COUNTRY.RO" },
            { "RU", "COUNTRY.RU" },
            { "RW", "COUNTRY.RW" },
            { "BL", "COUNTRY.BL" },
            { "SH", "COUNTRY.SH" },
            { "KN", "COUNTRY.KN" },
            { "LC", "COUNTRY.LC" },
            { "MF", "COUNTRY.MF" },
            { "PM", "COUNTRY.PM" },
            { "VC", "COUNTRY.VC" },
            { "WS", "COUNTRY.WS" },
            { "SM", "COUNTRY.SM" },
            { "ST", "COUNTRY.ST" },
            { "SA", "COUNTRY.SA" },
            { "SN", "COUNTRY.SN" },
            { "RS", "COUNTRY.RS" },
            { "SC", "COUNTRY.SC" },
            { "SL", "COUNTRY.SL" },
            { "SG", "COUNTRY.SG" },
            { "SX", "COUNTRY.SX" },
            { "SK", "COUNTRY.SK" },
            { "SI", "COUNTRY.SI" },
            { "SB", "COUNTRY.SB" },
            { "SO", "COUNTRY.SO" },
            { "ZA", "COUNTRY.ZA" },
            { "GS", "COUNTRY.GS" },
            { "SS", "COUNTRY.SS" },
            { "ES", "COUNTRY.ES" },
            { "LK", "COUNTRY.LK" },
            { "SD", "COUNTRY.SD" },
            { "SR", "COUNTRY.SR" },
            { "SJ", "COUNTRY.SJ" },
            { "SZ", "COUNTRY.SZ" },
            { "SE", "COUNTRY.SE" },
            { "CH", "COUNTRY.CH" },
            { "SY", "COUNTRY.SY" },
            { "TJ", "COUNTRY.TJ" },
            { "TZ", "COUNTRY.TZ" },
            { "TH", "COUNTRY.TH" },
            { "TL", "COUNTRY.TL" },
            { "TG", "COUNTRY.TG" },
            { "TK", "COUNTRY.TK" },
            { "TO", "COUNTRY.TO" },
            { "TT", "COUNTRY.TT" },
            { "TN", "COUNTRY.TN" },
            { "TR", "COUNTRY.TR" },
            { "TM", "COUNTRY.TM" },
            { "TC", "COUNTRY.TC" },
            { "TV", "COUNTRY.TV" },
            { "UG", "COUNTRY.UG" },
            { "UA", "COUNTRY.UA" },
            { "AE", "COUNTRY.AE" },
            { "GB", "COUNTRY.GB" },
            { "UY", "COUNTRY.UY" },
            { "UZ", "COUNTRY.UZ" },
            { "VU", "COUNTRY.VU" },
            { "VE", "COUNTRY.VE" },
            { "VN", "COUNTRY.VN" },
            { "VG", "COUNTRY.VG" },
            { "WF", "COUNTRY.WF" },
            { "EH", "COUNTRY.EH" },
            { "YE", "COUNTRY.YE" },
            { "ZM", "COUNTRY.ZM" },
            { "ZW", "COUNTRY.ZW" }
        };


        // This is built in memory to easily allow us to reorganize the list in the most convenient order. 
        private readonly Dictionary<string, string> jargonIndustryValueDefaults = new Dictionary<string, string>
        {
            {"Agriculture", "INDUSTRY.AGRICULTURE" },
            {"Construction", "INDUSTRY.CONSTRUCTION" },
            {"Education", "INDUSTRY.EDUCATION" },
            {"Energy or Utilities", "INDUSTRY.ENERGYUTILITIES" },
            {"Engineering", "INDUSTRY.ENGINEERING" },
            {"Field Service", "INDUSTRY.FIELDSERVICE" },
            {"Finance or Real Estate", "INDUSTRY.FINANCEREALESTATE" },
            {"Food, Hospitality, Entertainment", "INDUSTRY.FOODHOSPITALITYENTERTAINMNET" },
            {"Government or Non-Profit", "INDUSTRY.GOVERNMENTNONPROFIT" },
            {"Healthcare", "INDUSTRY.HEALTHCARE" },
            {"HVAC", "INDUSTRY.HVAC" },
            {"Manufacturing", "INDUSTRY.MANUFACTURING" },
            {"Professional Services or Consulting", "INDUSTRY.PROFESSIONALSERVICECONSULTING" },
            {"Repair & Maintenance","INDUSTRY.REPAIRMAINTENANCE" },
            {"Retail", "INDUSTRY.RETAIL" },
            {"Technology", "INDUSTRY.TECHNOLOGY" },
            {"Transportation & Logistics", "INDUSTRY.TRANSPORTATIONLOGISTICS" },
            {"Other", "INDUSTRY.OTHER" }
        };

        /// <summary>
        /// With en_US, languageDoc and enUSLanguageDoc are the same parsed object, so the
        /// gap-filling pass adds nothing.
        /// </summary>
        public JargonManager()
        {   
            // Locale has to be set before InitializeLanguage runs, because that method reads it to
            // choose the resource name and the two-letter language prefix.
            Locale = "en_US";
            // Runs the full parse because languageDoc starts null. An XmlException from a
            // malformed en_US resource propagates out of this constructor, so it also surfaces
            // from the first read of Instance.
            InitializeLanguage();
        }

        /// <summary>
        /// locale must be non-null, or Replace throws NullReferenceException. A value shorter than
        /// two characters fails in InitializeLanguage unless a resource with exactly that name
        /// exists.
        /// </summary>
        public JargonManager(string locale)
        {
            // Only dashes are changed and casing stays as given. For example "fr-ca" becomes
            // "fr_ca", so the first resource tried is "fr_ca.xml". If that one is absent, the
            // prefix "fr" picks "fr_FR.xml" from languageDefault.
            Locale = locale.Replace("-", "_"); // sometimes we're passed browser locales which use dashes instead of underscores
            // Same initialization as the parameterless constructor, using the caller's locale.
            // Once the constructor returns, every name in en_US.xml has a value in languageValues.
            InitializeLanguage();
        }

        /// <summary>
        /// Created with en_US on first read. All static properties read through this instance, so
        /// assigning a locale-specific JargonManager switches every later lookup. Overrides cached
        /// in the replaced instance do not carry over.
        /// </summary>
        public static JargonManager Instance
        {
            // Lazy creation: nothing is parsed until a static property, SetValue or
            // GetValueFromPropertyName first reaches this getter.
            get
            {
                // The null-coalescing assignment stores the new instance, so later reads return
                // the same object until the setter replaces it.
                return instance ?? (instance = new JargonManager());
            }

            // Assigning new JargonManager("de-DE") here makes every static property read text
            // resolved for de_DE on its next call. No refresh step is needed because the
            // properties hold no strings of their own.
            set
            {
                instance = value;
            }
        }

        /// <summary>
        /// Builds languageValues from the locale's resource and then fills every key the locale
        /// lacks from en_US, so any key defined in en_US.xml always resolves. The XML is parsed
        /// only while languageDoc is null, which means on the first call or after Clean. Later
        /// calls only repeat the merge below.
        /// </summary>
        public void InitializeLanguage()
        {
            // enUSLanguageDoc is assigned inside the same block as languageDoc, so whenever
            // languageDoc is non-null the en_US document is loaded too and the second merge loop
            // can read it.
            if (languageDoc == null)
            {
                // en_US is parsed for every locale because it supplies the gap-filling pass at the
                // end of this method.
                string enUSDoc = ResourceLoader.GetEmbeddedResourceAsString("en_US.xml");
                // A malformed en_US resource throws here, before any locale-specific work, so no
                // locale can be initialized without a parseable en_US.xml.
                enUSLanguageDoc = XDocument.Parse(enUSDoc);

                // The comparison is case-insensitive, so any casing of en_us reuses the already
                // parsed en_US document instead of parsing it twice.
                if (Locale.ToLower() == "en_us")
                {
                    // Clean later sets only languageDoc back to null. This shared object stays in
                    // enUSLanguageDoc until the next parse replaces both fields.
                    languageDoc = enUSLanguageDoc;
                }
                else
                {
                    // Resource names are the underscore locale plus ".xml". For example, "fr_CA"
                    // looks for "fr_CA.xml".
                    string resourceName = Locale + ".xml";
                    
                    // Empty text means that nothing has been found yet. The IsNullOrEmpty check
                    // further down relies on this to switch to en_US.
                    string locDoc = string.Empty;
                    // The exact name is tried first, so a region-specific file such as
                    // "es_MX.xml", if present, wins over the language default "es_ES.xml".
                    if (ResourceLoader.HasResource(resourceName))
                    {
                        // Only the text is read here. Parsing waits until a source is chosen, so a
                        // single XDocument.Parse call covers the exact file, the language default
                        // and en_US.
                        locDoc = ResourceLoader.GetEmbeddedResourceAsString(resourceName);
                    }
                    else
                    {
                        // resorce not found. 
                        // if different country same language we should give a try
                        string locDefaulta;
                        // This is the language-level fallback: the first two characters pick a
                        // default region. For example, "es_MX" with no "es_MX.xml" tries
                        // "es_ES.xml". The prefix lookup is case-sensitive, and Locale must have
                        // at least two characters here or Substring throws. A prefix not in
                        // languageDefault, or a default whose file is absent, leaves locDoc empty
                        // and ends at en_US below.
                        if (languageDefault.TryGetValue(Locale.Substring(0, 2), out locDefaulta))
                        {
                            // resourceName is reused for the default's file. For "nb_NO", the
                            // prefix "nb" maps to "no_NO", so "no_NO.xml" is tried next.
                            resourceName = locDefaulta + ".xml";
                            // If the default file is also missing, locDoc stays empty and the
                            // en_US branch below takes over.
                            if (ResourceLoader.HasResource(resourceName))
                                locDoc = ResourceLoader.GetEmbeddedResourceAsString(resourceName);
                        }

						// if resource still not found, give it default en_US
						if (string.IsNullOrEmpty(locDoc))
						{
							// Parsing the en_US text again gives languageDoc its own document. The
							// merge below then finds every en_US key already present and adds
							// nothing.
							locDoc = enUSDoc;
						}
					}
                    // XDocument.Parse throws XmlException on malformed XML, and nothing in this
                    // method catches it, so a bad resource fails construction.
                    languageDoc = XDocument.Parse(locDoc);
                }
            }
      
            // Locale entries go in first and overwrite existing values, so a name repeated in one
            // file keeps its last value. Every string element needs a name attribute, because a
            // missing one casts to a null key and the ConcurrentDictionary indexer throws
            // ArgumentNullException.
            foreach (var plus in languageDoc.Descendants("string"))
                languageValues[(string)plus.Attribute("name")] = plus.Value;
			// This pass adds en_US text only for names the locale did not define. Translations
			// therefore win, and untranslated keys show English rather than the raw key.
			foreach (var actorElement in enUSLanguageDoc.Descendants("string"))
                if (!languageValues.ContainsKey((string)actorElement.Attribute("name")))
                    languageValues[(string)actorElement.Attribute("name")] = actorElement.Value;
        }

        /// <summary>
        /// Writes an override into the cache of the current Instance only. It is read back only
        /// through GetJargonExceptionValue, so properties that call GetValue or
        /// GetValueFromPropertyName do not see it. Calling Clean or assigning a new Instance drops
        /// it.
        /// </summary>
        public static void SetValue(string key, string value)
        {
            // Instance is resolved at call time. A SetValue issued before any locale is chosen
            // therefore lands in a lazily created en_US instance and is gone once a
            // locale-specific instance is assigned.
            Instance.InnerSetValue(key, value);
        }

        /// <summary>
        /// Instance-level half of SetValue. A null value is stored as given and is later treated as
        /// no override, while a null key makes the ConcurrentDictionary indexer throw
        /// ArgumentNullException.
        /// </summary>
        private void InnerSetValue(string key, string value)
        {
            // The indexer replaces any earlier value, including one cached from the database. A
            // SetValue after a lookup therefore takes effect on the next GetJargonExceptionValue
            // call.
            jargonValueExceptions[key] = value;
        }

        /// <summary>
        /// The key is computed by PCLReflection.GetStaticPropertyName from the lambda, not written
        /// as a string literal. The lambda arrives as an expression tree and is never compiled or
        /// invoked here, so the self-referencing lambdas in the getters below do not call their own
        /// getter from this method.
        /// </summary>
        private static string GetValueFromPropertyName<TResult>(Expression<Func<TResult>> expression)
        {
            // Instance is read on each call, so the derived key is looked up in whichever manager
            // is current. A missing text returns that derived key, the same fallback that literal
            // keys get.
            return Instance.GetValue(PCLReflection.GetStaticPropertyName(expression));
        }

        /// <summary>
        /// Returns a pair of region code and translated country name. The code is the text after
        /// the first underscore: "en_GB" gives ("GB", text for "COUNTRY.GB"). "en_gb" gives ("gb",
        /// the same text), because only the lookup is uppercased and the returned code keeps its
        /// casing. No underscore, an empty region as in "en_", or an unlisted region as in
        /// "zh_Hant_TW" (which yields "Hant") all produce ("US", text for "COUNTRY.US").
        /// </summary>
        public Tuple<string, string> GetCountryFromLocaleOrDefault()
        {
            // Null stands for "no region part". The IsNullOrEmpty check below treats it the same
            // way as an empty region.
            string locale = null;
            if (Locale.Contains("_"))
            {
                // StringSplitOptions.None keeps empty entries, so index 1 exists whenever Contains
                // found an underscore. For "_US" the split gives an empty first entry and "US"
                // second, so "US" is used.
                locale = Locale.Split(new string[] { "_" }, StringSplitOptions.None)[1];
            }

            // Both conditions must hold. The short-circuit keeps ToUpper from running on a null or
            // empty region.
            if (!string.IsNullOrEmpty(locale) && jargonCountryValueDefaults.ContainsKey(locale.ToUpper()))
            {
                // The translated name comes from GetValue, so an untranslated country returns its
                // key as the second item, for example "COUNTRY.FR" for a locale ending in "_FR".
                return new Tuple<string, string>(locale, GetValue(jargonCountryValueDefaults[locale.ToUpper()]));
            }

            // Depends on "US" staying in jargonCountryValueDefaults. Without that entry this
            // indexer throws KeyNotFoundException.
            return new Tuple<string, string>("US", GetValue(jargonCountryValueDefaults["US"]));
        }

        /// <summary>
        /// Reads only languageValues; overrides from SetValue or the database are never consulted
        /// here. A null key makes ConcurrentDictionary.ContainsKey throw ArgumentNullException.
        /// </summary>
        private string GetValue(string key)
        {
            // Nothing removes keys from languageValues, so once ContainsKey succeeds, the indexer
            // on the next line cannot miss.
            if (languageValues.ContainsKey(key))
            {
                return languageValues[key];
            }

            // If no jargon key is found, return the missing key as text, since this is not an extra step to the end users, they should still be able to see the
            // missing key.
            return key;
        }

        /// <summary>
        /// Resolves a per-account override in this order: cached value, then database row, then
        /// jargonValueDefaults, then the translation. For the DATE.LOCALIZATION keys the default is
        /// null, so callers get null when the account has no override. UI.DARKCOLOR with no row and
        /// no SetValue returns "#09576E".
        /// </summary>
        private string GetJargonExceptionValue(string key)
        {
            // The try covers the database query and the cache reads. Any exception from
            // GetJargonExceptionByKey ends in the catch below instead of reaching the caller.
            try
            {
                // Only Hit db if jargonValueExceptions hasn't been cached and if the database is set
                if (jargonValueExceptions != null && !jargonValueExceptions.ContainsKey(key) && database != null)
			    {
                    // A missing row stores null, so the database is not asked again for this key
                    // until Clean. When no Database service is registered nothing is stored, so
                    // the query runs on a later call once one is registered.
                    JargonException exception = database.GetJargonExceptionByKey(key);
                    // exception?.Value turns a missing row into a stored null. A row whose Value
                    // is null is stored the same way and also counts as no override.
                    jargonValueExceptions[key] = exception?.Value;
			    }

                // A stored null, whether from a missing row or from SetValue(key, null), falls
                // through to the default below.
                if (jargonValueExceptions != null && jargonValueExceptions.ContainsKey(key) && jargonValueExceptions[key] != null)
                {
                    // The override is returned exactly as stored and never merged with the
                    // translation. For example, a cached "dd/MM/yyyy" for
                    // "DATE.LOCALIZATION.SHORTDATE" comes back unchanged.
                    return jargonValueExceptions[key];
                }
            }
            catch (Exception ex)
            {
                // If the database call throws, nothing is stored for the key, so the next call
                // queries again. The caller still gets the same default or translation as the
                // normal path.
                Logger.LogException("Error getting jargon value exceptions", ex);

                // Uses the same lookup order as the final return of the method, so the caller sees
                // a normal result. The failure is visible only through the log.
                return jargonValueDefaults.ContainsKey(key) ? jargonValueDefaults[key] : GetValue(key);
            }

            // A key listed in jargonValueDefaults never reaches GetValue, even when its default is
            // null.
            return jargonValueDefaults.ContainsKey(key) ? jargonValueDefaults[key] : GetValue(key);
        }

        /// <summary>
        /// Produces the message, a DoubleLineReturn, the stack trace and then any inner exception
        /// text. Each property is read inside its own try, so a getter that throws yields
        /// placeholder text instead of an exception. A null e produces the message and stack trace
        /// placeholders joined by DoubleLineReturn.
        /// </summary>
        public static string ExceptionToString(Exception e)
        {
            // Each part is collected under its own try, so one getter that throws cannot lose the
            // other parts.
            string message;
            string stackTrace;
            // Starts empty, so an exception with no inner exceptions adds no third section. The
            // IsNullOrWhiteSpace check at the end depends on this.
            string innerExceptionMessage = "";

            try
            {
                // A null e throws NullReferenceException here, and the catch substitutes the
                // placeholder. A Message getter that throws is handled the same way.
                message = e.Message;
            }
            catch
            {
                message = "Exception message could not be obtained";
            }

            try
            {
                // An exception that was never thrown has a null StackTrace, which concatenates as
                // empty text.
                stackTrace = e.StackTrace;
            }
            catch
            {
                // Reached when e is null or its StackTrace getter throws. The placeholder makes
                // the gap visible instead of leaving the section blank.
                stackTrace = "Exception stack trace could not be obtained";
            }

            try
            {
                // The null-conditional matters because e may be null; the Message and StackTrace
                // reads above already fell back to placeholders in that case. A null e adds no
                // inner text.
                var innerException = e?.InnerException;
                // Only the direct InnerException is handled at this level. Deeper levels come from
                // the recursive call, which formats its own inner exception in turn.
                if (innerException != null)
                {
                    // The recursion follows the InnerException chain, so each level nests its own
                    // message, stack trace and inner text.
                    innerExceptionMessage = ExceptionToString(innerException);
                }

                // Each exception held by an AggregateException is formatted and appended after the
                // InnerException text above, each followed by a DoubleLineReturn.
                var aggregateException = e as AggregateException;
                if (aggregateException != null)
                {
                    // Reached only through the AggregateException cast, so ordinary exceptions
                    // skip this loop entirely.
                    var innerExceptions = aggregateException.InnerExceptions;
                    if (innerExceptions != null)
                        foreach (Exception exception in innerExceptions)
                        {
                            // Each entry ends with a DoubleLineReturn. Formatted texts A and B
                            // give A, DoubleLineReturn, B, DoubleLineReturn, which leaves a
                            // trailing separator after the last entry.
                            innerExceptionMessage += ExceptionToString(exception) + DoubleLineReturn;
                        }
                }

            }
            catch
            {
                // A failure anywhere in this block replaces all inner text gathered so far, not
                // just the failing part.
                innerExceptionMessage = "Inner exception could not be accessed";
            }

            // Message and stack trace are always joined, even when the stack trace is empty. A
            // never-thrown new Exception("a") gives "a" followed by DoubleLineReturn and nothing
            // more.
            var returnString = message + DoubleLineReturn + stackTrace;

            // Whitespace-only inner text, including the empty initial value, adds no section.
            if (!string.IsNullOrWhiteSpace(innerExceptionMessage))
            {
                // Example: a never-thrown Exception("x") wrapping Exception("y") yields "x",
                // DoubleLineReturn, an empty stack trace, DoubleLineReturn, then "y" with the
                // trailing DoubleLineReturn from the inner call.
                returnString = returnString + DoubleLineReturn + innerExceptionMessage;
            }

            return returnString;
        }

        /// <summary>
        /// Drops cached overrides, so the next GetJargonExceptionValue queries the database again.
        /// Clears languageDoc, so the next InitializeLanguage re-reads the resources.
        /// languageValues is left untouched: lookups keep returning the current text until
        /// InitializeLanguage runs, and that run overwrites keys without removing any.
        /// </summary>
        public void Clean()
        {
            // Clearing the cache removes values set through SetValue as well as database results,
            // so those overrides must be set again after Clean.
            jargonValueExceptions.Clear();
            // Only languageDoc is reset. enUSLanguageDoc keeps its old document until the next
            // InitializeLanguage call parses both again.
            languageDoc = null;
        }

        #region Jargon Properties
        /// <summary>
        /// Reading this, like any property here, may construct the en_US Instance first. After that
        /// it is a single dictionary read of "AUTONUMBER.PENDING".
        /// </summary>
        public static string AUTONUMBER_PENDING
        {
            get { return Instance.GetValue("AUTONUMBER.PENDING"); }
        }

        /// <summary>
        /// Properties in this region use one of two lookups: a literal key through GetValue, or a
        /// key derived from the property through GetValueFromPropertyName. Neither lookup consults
        /// account overrides; only the DATE.LOCALIZATION properties do.
        /// </summary>
        public static string AUTONUMBER_SETAUTONUMBER
        {
            get
            {
                // The lambda only names this property. Its key comes from PCLReflection, so no
                // string literal here has to match the resource.
                return GetValueFromPropertyName(() => AUTONUMBER_SETAUTONUMBER);
            }
        }

        /// <summary>
        /// The four EXITAPP properties each resolve a derived key on their own. One missing
        /// translation shows that key while the others still translate.
        /// </summary>
        public static string EXITAPP_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => EXITAPP_TITLE);
            }
        }

        public static string EXITAPP_MESSAGE
        {
            get
            {
                return GetValueFromPropertyName(() => EXITAPP_MESSAGE);
            }
        }

        /// <summary>
        /// Primary and secondary button texts are separate keys. Nothing here decides which text
        /// goes on which button.
        /// </summary>
        public static string EXITAPP_BTN_PRIMARY
        {
            get
            {
                return GetValueFromPropertyName(() => EXITAPP_BTN_PRIMARY);
            }
        }

        public static string EXITAPP_BTN_SECONDARY
        {
            get
            {
                return GetValueFromPropertyName(() => EXITAPP_BTN_SECONDARY);
            }
        }

        /// <summary>
        /// When neither the locale file nor en_US.xml defines "BUTTON.OK", this returns the literal
        /// "BUTTON.OK", and that string is what gets displayed.
        /// </summary>
        public static string BUTTON_OK
        {
            get { return Instance.GetValue("BUTTON.OK"); }
        }

        /// <summary>
        /// Resolves to the locale's text when the locale defines "BUTTON.SAVE", and otherwise to
        /// the en_US text merged in by InitializeLanguage.
        /// </summary>
        public static string BUTTON_SAVE
        {
            get { return Instance.GetValue("BUTTON.SAVE"); }
        }

        /// <summary>
        /// Nothing is stored in a field. Each read goes through Instance, so assigning a new
        /// Instance changes this text on the next read.
        /// </summary>
        public static string BUTTON_CANCEL
        {
            get { return Instance.GetValue("BUTTON.CANCEL"); }
        }

        /// <summary>
        /// Separate from the MSG_CLEAR texts further down. This property only returns the
        /// "BUTTON.CLEAR" label.
        /// </summary>
        public static string BUTTON_CLEAR
        {
            get { return Instance.GetValue("BUTTON.CLEAR"); }
        }

        /// <summary>
        /// A name present with empty content yields an empty string, not the key, because only a
        /// missing name triggers the key fallback in GetValue.
        /// </summary>
        public static string BUTTON_DONE
        {
            get { return Instance.GetValue("BUTTON.DONE"); }
        }

        /// <summary>
        /// Next and previous labels are separate keys. A locale that defines only one of them shows
        /// the en_US text for the other.
        /// </summary>
        public static string BUTTON_NEXT
        {
            get { return Instance.GetValue("BUTTON.NEXT"); }
        }

        public static string BUTTON_PREVIOUS
        {
            get { return Instance.GetValue("BUTTON.PREVIOUS"); }
        }

        /// <summary>
        /// A prompt pairing this with BUTTON_NO reads two keys, and each falls back to en_US on its
        /// own.
        /// </summary>
        public static string BUTTON_YES
        {
            get { return Instance.GetValue("BUTTON.YES"); }
        }

        public static string BUTTON_NO
        {
            get { return Instance.GetValue("BUTTON.NO"); }
        }

        /// <summary>
        /// Paired with BUTTON_REOPEN below. Both are literal keys under the BUTTON prefix.
        /// </summary>
        public static string BUTTON_COMPLETE
        {
            get { return Instance.GetValue("BUTTON.COMPLETE"); }
        }

        public static string BUTTON_REOPEN
        {
            get { return Instance.GetValue("BUTTON.REOPEN"); }
        }

        /// <summary>
        /// Distinct from the RENAME and RENAME_NAME properties later in the class, which read
        /// "RENAME" and "RENAME.NAME".
        /// </summary>
        public static string BUTTON_RENAME
        {
            get { return Instance.GetValue("BUTTON.RENAME"); }
        }

        /// <summary>
        /// Only the label is returned here. Confirmation wording comes from FORM_CONFIRMDELETE and
        /// IMAGE_CONFIRMDELETE, which read other keys.
        /// </summary>
        public static string BUTTON_DELETE
        {
            get { return Instance.GetValue("BUTTON.DELETE"); }
        }

        /// <summary>
        /// "BUTTON.COPY" and "BUTTON.DUPLICATE" below are two separate names, so changing one
        /// translation leaves the other untouched.
        /// </summary>
        public static string BUTTON_COPY
        {
            get { return Instance.GetValue("BUTTON.COPY"); }
        }

        public static string BUTTON_DUPLICATE
        {
            get { return Instance.GetValue("BUTTON.DUPLICATE"); }
        }

        /// <summary>
        /// Not the same key as BUTTON_EXPORTASPDF, whose key is derived from its property name
        /// instead of written out.
        /// </summary>
        public static string BUTTON_DOWNLOADPDF
        {
            get { return Instance.GetValue("BUTTON.DOWNLOADPDF"); }
        }

        /// <summary>
        /// Independent of FORM_SHARE, which reads "FORM.SHARE" and can carry different wording.
        /// </summary>
        public static string BUTTON_SHARE
        {
            get { return Instance.GetValue("BUTTON.SHARE"); }
        }

        public static string BUTTON_TAGS
        {
            get { return Instance.GetValue("BUTTON.TAGS"); }
        }

        public static string BUTTON_TAKEOWNERSHIP
        {
            get { return Instance.GetValue("BUTTON.TAKEOWNERSHIP"); }
        }

        /// <summary>
        /// Several transfer texts exist. This one reads the BUTTON-prefixed key, while TRANSFER and
        /// TRANSFER_TITLE read "TRANSFER" and "TRANSFER.TITLE".
        /// </summary>
        public static string BUTTON_TRANSFER
        {
            get { return Instance.GetValue("BUTTON.TRANSFER"); }
        }

        public static string BUTTON_LOCKEDMODE
        {
            get { return Instance.GetValue("BUTTON.LOCKEDMODE"); }
        }

        public static string BUTTON_SAVETOBOX
        {
            get { return Instance.GetValue("BUTTON.SAVETOBOX"); }
        }

        /// <summary>
        /// The EMAIL property later reads the bare key "EMAIL". This one reads "BUTTON.EMAIL", so
        /// the two can differ.
        /// </summary>
        public static string BUTTON_EMAIL
        {
            get { return Instance.GetValue("BUTTON.EMAIL"); }
        }

        /// <summary>
        /// "BUTTON.SYNC" and "BUTTON.SYNCNOW" are independent keys, unrelated to the derived SYNC
        /// progress texts further down.
        /// </summary>
        public static string BUTTON_SYNC
        {
            get { return Instance.GetValue("BUTTON.SYNC"); }
        }

        public static string BUTTON_SYNCNOW
        {
            get { return Instance.GetValue("BUTTON.SYNCNOW"); }
        }

        public static string BUTTON_LOGOUT
        {
            get { return Instance.GetValue("BUTTON.LOGOUT"); }
        }

        /// <summary>
        /// Separate from LOGIN_TITLE, which reads "LOGIN.TITLE", even where both show the same
        /// word.
        /// </summary>
        public static string BUTTON_LOGIN
        {
            get { return Instance.GetValue("BUTTON.LOGIN"); }
        }

        /// <summary>
        /// GetValue returns the element's Value, so any child markup inside the resource element is
        /// flattened into its text content.
        /// </summary>
        public static string BUTTON_CLOSE
        {
            get { return Instance.GetValue("BUTTON.CLOSE"); }
        }

        public static string BUTTON_BACK
        {
            get { return Instance.GetValue("BUTTON.BACK"); }
        }

        /// <summary>
        /// "BUTTON.PHOTOLIBRARY" here and the derived key behind FILE_ATTACHMENTS_PHOTO_LIBRARY are
        /// separate entries, so translating one does not translate the other.
        /// </summary>
        public static string BUTTON_CAMERA
        {
            get { return Instance.GetValue("BUTTON.CAMERA"); }
        }

        public static string BUTTON_PHOTOLIBRARY
        {
            get { return Instance.GetValue("BUTTON.PHOTOLIBRARY"); }
        }

        public static string BUTTON_REFRESH
        {
            get { return Instance.GetValue("BUTTON.REFRESH"); }
        }

        public static string BUTTON_DISMISS
        {
            get { return Instance.GetValue("BUTTON.DISMISS"); }
        }

        /// <summary>
        /// TABLE_EXPAND and TABLE_COLLAPSE later use derived keys. These two read fixed BUTTON
        /// keys.
        /// </summary>
        public static string BUTTON_EXPAND
        {
            get { return Instance.GetValue("BUTTON.EXPAND"); }
        }

        public static string BUTTON_COLLAPSE
        {
            get { return Instance.GetValue("BUTTON.COLLAPSE"); }
        }

        public static string BUTTON_VIEW
        {
            get { return Instance.GetValue("BUTTON.VIEW"); }
        }

        public static string BUTTON_DETAILSANDHISTORY
        {
            get { return Instance.GetValue("BUTTON.DETAILSANDHISTORY"); }
        }

        public static string BUTTON_EXPORTASPDF
        {
            get
            {
                // For a derived key, the expression tree is walked on every read before the
                // dictionary lookup, a step that literal-key getters skip.
                return GetValueFromPropertyName(() => BUTTON_EXPORTASPDF);
            }
        }

        /// <summary>
        /// LABEL_SEARCH below reads "LABEL.SEARCH", so the search button and the search label may
        /// carry different text per locale.
        /// </summary>
        public static string BUTTON_SEARCH
        {
            get { return Instance.GetValue("BUTTON.SEARCH"); }
        }

        public static string BUTTON_DOWNLOAD
        {
            // Derived key written as a one-line getter. It behaves the same as the multi-line form
            // used elsewhere.
            get { return GetValueFromPropertyName(() => BUTTON_DOWNLOAD); }
        }

        public static string BUTTON_EDIT
        {
            get { return GetValueFromPropertyName(() => BUTTON_EDIT); }
        }

        public static string BUTTON_SAVING_DATA
        {
            // The key splits the words as "BUTTON.SAVING.DATA".
            get { return Instance.GetValue("BUTTON.SAVING.DATA"); }
        }

        public static string LABEL_SEARCH
        {
            get { return Instance.GetValue("LABEL.SEARCH"); }
        }

        /// <summary>
        /// "MENU.FORMS" and "MENU.SETTINGS" are literal keys. The bare "SETTINGS" key read by the
        /// SETTINGS property is yet another entry.
        /// </summary>
        public static string MENU_FORMS
        {
            get { return Instance.GetValue("MENU.FORMS"); }
        }

        public static string MENU_SETTINGS
        {
            get { return Instance.GetValue("MENU.SETTINGS"); }
        }

        /// <summary>
        /// Each tab caption is its own key. A locale file that lacks "TAB.SHARED", for example,
        /// shows the en_US text for that tab only.
        /// </summary>
        public static string TAB_ALLFORMS
        {
            get { return Instance.GetValue("TAB.ALLFORMS"); }
        }

        public static string TAB_DRAFTS
        {
            get { return Instance.GetValue("TAB.DRAFTS"); }
        }

        public static string TAB_COMPLETED
        {
            get { return Instance.GetValue("TAB.COMPLETED"); }
        }

        public static string TAB_SHARED
        {
            get { return Instance.GetValue("TAB.SHARED"); }
        }

        /// <summary>
        /// Unlike most properties, this goes through GetJargonExceptionValue.
        /// SetValue("DATE.LOCALIZATION.SHORTDATE", format) or a matching database row therefore
        /// changes what it returns.
        /// </summary>
        public static string DATE_LOCALIZATION_SHORTDATE
        {
            // Returns null when neither SetValue nor the database supplies a value, because the
            // default for this key is null.
            get { return Instance.GetJargonExceptionValue("DATE.LOCALIZATION.SHORTDATE"); }
        }

        /// <summary>
        /// The first read on an instance may query the database for "DATE.LOCALIZATION.SHORTTIME".
        /// Later reads use the cached result until Clean.
        /// </summary>
        public static string DATE_LOCALIZATION_SHORTTIME
        {
            // Returns null when no override exists, because the default for this key is null.
            get { return Instance.GetJargonExceptionValue("DATE.LOCALIZATION.SHORTTIME"); }
        }

        /// <summary>
        /// Callers have to handle a null result here. The translation files are not consulted for
        /// this key.
        /// </summary>
        public static string DATE_LOCALIZATION_DATETIME
        {
            // Returns null when no override exists, because the default for this key is null.
            get { return Instance.GetJargonExceptionValue("DATE.LOCALIZATION.DATETIME"); }
        }

        /// <summary>
        /// Date and time prompts use separate derived keys. GPS_TAPTOSET is derived as well, while
        /// AUTONUMBER_TAPTOSET uses the literal "AUTONUMBER.TAPTOSET".
        /// </summary>
        public static string DATE_TAPTOSET
        {
            get
            {
                return GetValueFromPropertyName(() => DATE_TAPTOSET);
            }
        }

        public static string TIME_TAPTOSET
        {
            get
            {
                return GetValueFromPropertyName(() => TIME_TAPTOSET);
            }
        }

        /// <summary>
        /// The four DATA_RECOVERY texts are looked up independently. A caller that shows progress
        /// and then completion reads two different keys.
        /// </summary>
        public static string DATA_RECOVERY_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => DATA_RECOVERY_TITLE);
            }
        }

        public static string DATA_RECOVERY_IN_PROGRESS_MESSAGE
        {
            get
            {
                return GetValueFromPropertyName(() => DATA_RECOVERY_IN_PROGRESS_MESSAGE);
            }
        }

        public static string DATA_RECOVERY_COMPLETE_MESSAGE
        {
            get
            {
                return GetValueFromPropertyName(() => DATA_RECOVERY_COMPLETE_MESSAGE);
            }
        }

        public static string DATA_RECOVERY_ERROR_MESSAGE
        {
            get
            {
                return GetValueFromPropertyName(() => DATA_RECOVERY_ERROR_MESSAGE);
            }
        }

        /// <summary>
        /// Title and error message of the environment change resolve separately. Each falls back to
        /// its own derived key when untranslated.
        /// </summary>
        public static string ENVIRONMENT_CHANGE_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => ENVIRONMENT_CHANGE_TITLE);
            }
        }

        public static string ENVIRONMENT_CHANGE_ERROR_MESSAGE
        {
            get
            {
                return GetValueFromPropertyName(() => ENVIRONMENT_CHANGE_ERROR_MESSAGE);
            }
        }

        /// <summary>
        /// "GPS.VALUENOIMAGE" and "GPS.VALUENOGPS" below are separate texts. Nothing here chooses
        /// between them; the caller reads the one it needs.
        /// </summary>
        public static string GPS_VALUENOIMAGE
        {
            get { return Instance.GetValue("GPS.VALUENOIMAGE"); }
        }

        public static string GPS_VALUENOGPS
        {
            get { return Instance.GetValue("GPS.VALUENOGPS"); }
        }

        /// <summary>
        /// The two location errors are separate keys, so a locale can translate one while the other
        /// still shows the en_US text.
        /// </summary>
        public static string GPS_ERRORFINDINGLOCATION
        {
            get { return Instance.GetValue("GPS.ERRORFINDINGLOCATION"); }
        }

        public static string GPS_ERRORLOCATIONSERVICEDISABLED
        {
            get { return Instance.GetValue("GPS.ERRORLOCATIONSERVICEDISABLED"); }
        }

        /// <summary>
        /// The three map-type labels are short, independent keys. If neither file defines one, the
        /// full key, such as "GPS.SAT", is displayed in its place.
        /// </summary>
        public static string GPS_MAP
        {
            get { return Instance.GetValue("GPS.MAP"); }
        }

        public static string GPS_SAT
        {
            get { return Instance.GetValue("GPS.SAT"); }
        }

        public static string GPS_TER
        {
            get { return Instance.GetValue("GPS.TER"); }
        }

        /// <summary>
        /// Zoom in and zoom out are separate entries. A locale translating only one shows en_US for
        /// the other.
        /// </summary>
        public static string GPS_ZOOMIN
        {
            get { return Instance.GetValue("GPS.ZOOMIN"); }
        }

        public static string GPS_ZOOMOUT
        {
            get { return Instance.GetValue("GPS.ZOOMOUT"); }
        }

        /// <summary>
        /// Derived key, unlike the literal GPS keys just above. The lambda is inspected, not
        /// executed.
        /// </summary>
        public static string GPS_TAPTOSET
        {
            get
            {
                return GetValueFromPropertyName(() => GPS_TAPTOSET);
            }
        }

        public static string GPS_SETLOCATION
        {
            get
            {
                return GetValueFromPropertyName(() => GPS_SETLOCATION);
            }
        }

        /// <summary>
        /// "BARCODE.TEXTBOX.PLACEHOLDER" below has three dotted segments. GetValue matches the
        /// whole string, with no prefix or partial matching.
        /// </summary>
        public static string BARCODE_RESCAN
        {
            get { return Instance.GetValue("BARCODE.RESCAN"); }
        }

        public static string BARCODE_TEXTBOX_PLACEHOLDER
        {
            get { return Instance.GetValue("BARCODE.TEXTBOX.PLACEHOLDER"); }
        }

        public static string BARCODE_CAPTURED
        {
            get { return Instance.GetValue("BARCODE.CAPTURED"); }
        }

        public static string BARCODE_SCAN
        {
            get
            {
                // Derived key. The BARCODE literals above and this getter share no lookup logic
                // beyond GetValue.
                return GetValueFromPropertyName(() => BARCODE_SCAN);
            }
        }

        /// <summary>
        /// These error keys use the BARCODESCANNER prefix, separate from the BARCODE keys above.
        /// Each resource name must match exactly.
        /// </summary>
        public static string BARCODESCANNER_LICENSEKEY_MISSING
        {
            get
            {
                return Instance.GetValue("BARCODESCANNER.LICENSEKEY.MISSING");
            }
        }

        public static string BARCODESCANNER_INITIALIZE_ERROR
        {
            get
            {
                return Instance.GetValue("BARCODESCANNER.INITIALIZE.ERROR");
            }
        }

        public static string BARCODESCANNER_PERMISSIONS_CAMERA_ERROR
        {
            get
            {
                return Instance.GetValue("BARCODESCANNER.PERMISSIONS.CAMERA.ERROR");
            }
        }

        /// <summary>
        /// Derived key. The literal IMAGE keys that follow are resolved without reflection.
        /// </summary>
        public static string IMAGE_SETIMAGE
        {
            get
            {
                return GetValueFromPropertyName(() => IMAGE_SETIMAGE);
            }
        }

        /// <summary>
        /// Title and body of the save failure are separate keys, and IMAGE_SAVEORIGINALFAILED is a
        /// third text.
        /// </summary>
        public static string IMAGE_SAVEFAILEDTITLE
        {
            get
            {
                return Instance.GetValue("IMAGE.SAVEFAILEDTITLE");
            }
        }

        public static string IMAGE_SAVEFAILED
        {
            get
            {
                return Instance.GetValue("IMAGE.SAVEFAILED");
            }
        }

        public static string IMAGE_SAVEORIGINALFAILED
        {
            get
            {
                return Instance.GetValue("IMAGE.SAVEORIGINALFAILED");
            }
        }

        /// <summary>
        /// Derived key. Like the other derived getters, a missing translation returns whatever
        /// string PCLReflection produced.
        /// </summary>
        public static string IMAGE_ADDIMAGEABOVE
        {
            get
            {
                return GetValueFromPropertyName(() => IMAGE_ADDIMAGEABOVE);
            }
        }

        public static string IMAGE_CONFIRMDELETE
        {
            get
            {
                return GetValueFromPropertyName(() => IMAGE_CONFIRMDELETE);
            }
        }

        public static string IMAGE_NOCAMERAAVAILABLE
        {
            get
            {
                return GetValueFromPropertyName(() => IMAGE_NOCAMERAAVAILABLE);
            }
        }

        /// <summary>
        /// The SIGNATURE properties here use derived keys, while SIGNATURE_BUTTONHASVALUE and
        /// SIGNATURE_BUTTONNOVALUE later use literal ones.
        /// </summary>
        public static string SIGNATURE_CLICKORTAP
        {
            get
            {
                return GetValueFromPropertyName(() => SIGNATURE_CLICKORTAP);
            }
        }

        public static string SIGNATURE_OPENSIGNATURE
        {
            get
            {
                return GetValueFromPropertyName(() => SIGNATURE_OPENSIGNATURE);
            }
        }

        public static string SIGNATURE_TYPE
        {
            get
            {
                return GetValueFromPropertyName(() => SIGNATURE_TYPE);
            }
        }

        public static string SIGNATURE_DRAW
        {
            get
            {
                return GetValueFromPropertyName(() => SIGNATURE_DRAW);
            }
        }

        public static string SIGNATURE_TEXTPLACEHOLDER
        {
            get
            {
                return GetValueFromPropertyName(() => SIGNATURE_TEXTPLACEHOLDER);
            }
        }

        public static string SKETCH_OPENSKETCH
        {
            get
            {
                // The key uses an underscore, "SKETCH_OPENSKETCH", unlike its dotted neighbours.
                // It must match the name attribute in the resource exactly as written.
                return Instance.GetValue("SKETCH_OPENSKETCH");
            }
        }

        /// <summary>
        /// Literal dotted key, beside the underscore key read by SKETCH_OPENSKETCH just above. Each
        /// must match its resource name exactly.
        /// </summary>
        public static string SKETCH_ENTERTEXT
        {
            get
            {
                return Instance.GetValue("SKETCH.ENTERTEXT");
            }
        }


        /// <summary>
        /// Each tool and shape label below is resolved on demand. A toolbar that shows ten of them
        /// performs ten expression walks and ten dictionary reads.
        /// </summary>
        public static string SKETCH_CLICKORTAP
        {
            get
            {
                return GetValueFromPropertyName(() => SKETCH_CLICKORTAP);
            }
        }

        public static string SKETCH_TOOLS
        {
            get
            {
                return GetValueFromPropertyName(() => SKETCH_TOOLS);
            }
        }

        public static string SKETCH_SIZE
        {
            get
            {
                return GetValueFromPropertyName(() => SKETCH_SIZE);
            }
        }

        public static string SKETCH_COLOR
        {
            get
            {
                return GetValueFromPropertyName(() => SKETCH_COLOR);
            }
        }

        /// <summary>
        /// Derived key. A locale file can translate this tool name alone, and the rest fall back to
        /// en_US.
        /// </summary>
        public static string SKETCH_PENCIL
        {
            get
            {
                return GetValueFromPropertyName(() => SKETCH_PENCIL);
            }
        }

        public static string SKETCH_SELECT
        {
            get
            {
                return GetValueFromPropertyName(() => SKETCH_SELECT);
            }
        }

        public static string SKETCH_HIGHLIGHTER
        {
            get
            {
                return GetValueFromPropertyName(() => SKETCH_HIGHLIGHTER);
            }
        }

        public static string SKETCH_TEXT
        {
            get
            {
                return GetValueFromPropertyName(() => SKETCH_TEXT);
            }
        }

        public static string SKETCH_FILL
        {
            get
            {
                return GetValueFromPropertyName(() => SKETCH_FILL);
            }
        }

        public static string SKETCH_ARROW
        {
            get
            {
                return GetValueFromPropertyName(() => SKETCH_ARROW);
            }
        }

        public static string SKETCH_LINE
        {
            get
            {
                return GetValueFromPropertyName(() => SKETCH_LINE);
            }
        }

        /// <summary>
        /// Shape labels resolve independently. An untranslated one shows en_US text, or its derived
        /// key if en_US lacks it too.
        /// </summary>
        public static string SKETCH_CIRCLE
        {
            get
            {
                return GetValueFromPropertyName(() => SKETCH_CIRCLE);
            }
        }

        public static string SKETCH_RECTANGLE
        {
            get
            {
                return GetValueFromPropertyName(() => SKETCH_RECTANGLE);
            }
        }

        public static string SKETCH_TRIANGLE
        {
            get
            {
                return GetValueFromPropertyName(() => SKETCH_TRIANGLE);
            }
        }

        /// <summary>
        /// Derived key. The literal DROPDOWN_SELECT property later reads "DROPDOWN_SELECT", which
        /// is a separate lookup.
        /// </summary>
        public static string DROPDOWN_DATABASE_SELECT
        {
            get
            {
                return GetValueFromPropertyName(() => DROPDOWN_DATABASE_SELECT);
            }
        }

        public static string DROPDOWN_DATABASE_SELECTORENTER
        {
            get
            {
                return GetValueFromPropertyName(() => DROPDOWN_DATABASE_SELECTORENTER);
            }
        }

        public static string DROPDOWN_DATABASE_SELECTORSEARCH
        {
            get
            {
                return GetValueFromPropertyName(() => DROPDOWN_DATABASE_SELECTORSEARCH);
            }
        }

        /// <summary>
        /// The HP texts below all use derived keys and resolve independently of one another.
        /// </summary>
        public static string HP_DISCONNECTED
        {
            get
            {
                return GetValueFromPropertyName(() => HP_DISCONNECTED);
            }
        }

        public static string HP_NOMEASUREMENT
        {
            get
            {
                return GetValueFromPropertyName(() => HP_NOMEASUREMENT);
            }
        }

        public static string HP_CANTSAVEDATA
        {
            get
            {
                return GetValueFromPropertyName(() => HP_CANTSAVEDATA);
            }
        }

        public static string HP_CANTSAVEIMAGE
        {
            get
            {
                return GetValueFromPropertyName(() => HP_CANTSAVEIMAGE);
            }
        }

        /// <summary>
        /// "TITLE.TEMPLATES" and "TITLE.TEMPLATES.SELECT" below are different names. The second is
        /// not built from the first.
        /// </summary>
        public static string TITLE_TEMPLATES
        {
            get { return Instance.GetValue("TITLE.TEMPLATES"); }
        }

        public static string TITLE_TEMPLATES_SELECT
        {
            get { return Instance.GetValue("TITLE.TEMPLATES.SELECT"); }
        }

        public static string TITLE_FORMS
        {
            get { return Instance.GetValue("TITLE.FORMS"); }
        }

        /// <summary>
        /// Nearby properties read "TITLE.RECENT", "TITLE.RECENTS" and "TITLE.RECENTACTIVITY", and
        /// each has its own translation.
        /// </summary>
        public static string TITLE_RECENT
        {
            get { return Instance.GetValue("TITLE.RECENT"); }
        }

        public static string TITLE_RECENT_ACTIVITY
        {
            // The key joins the words as "TITLE.RECENTACTIVITY", with no separator between RECENT
            // and ACTIVITY.
            get { return Instance.GetValue("TITLE.RECENTACTIVITY"); }
        }

        public static string TITLE_FORMACTIONS
        {
            get { return Instance.GetValue("TITLE.FORMACTIONS"); }
        }

        public static string TITLE_NEW
        {
            get { return Instance.GetValue("TITLE.NEW"); }
        }

        /// <summary>
        /// Derived key. Compare PAGINATION_PAGE later, which reads the literal "PAGINATION.PAGE".
        /// </summary>
        public static string FORM_PAGE
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_PAGE);
            }
        }

        public static string FORM_OPTIONS
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_OPTIONS);
            }
        }

        public static string FORM_REOPEN_ERROR
        {
            // The key is written with underscores. It must match the resource name attribute
            // exactly as written.
            get { return Instance.GetValue("FORM_REOPEN_ERROR"); }
        }

        public static string FORM_DELETEERROR
        {
            get { return Instance.GetValue("FORM.DELETEERROR"); }
        }

        /// <summary>
        /// Returned exactly as stored. Nothing here inserts field names or formats the text.
        /// </summary>
        public static string FORM_FOLLOWINGFIELDSAREREQUIRED
        {
            get { return Instance.GetValue("FORM.FOLLOWINGFIELDSAREREQUIRED"); }
        }

        public static string FORM_REQUIREDFIELDMISSING
        {
            get { return Instance.GetValue("FORM.REQUIREDFIELDMISSING"); }
        }

        /// <summary>
        /// A separate entry from IMAGE_CONFIRMDELETE and FORM_ATTACHMENTS_DELETE_MSG. Deleting a
        /// form shows this key's text only.
        /// </summary>
        public static string FORM_CONFIRMDELETE
        {
            get { return Instance.GetValue("FORM.CONFIRMDELETE"); }
        }

        public static string FORM_DOWNLOADERROR
        {
            get { return Instance.GetValue("FORM.DOWNLOADERROR"); }
        }

        public static string FORM_CONFIRMGRAB
        {
            get { return Instance.GetValue("FORM.CONFIRMGRAB"); }
        }

        public static string FORM_SHARE
        {
            get { return Instance.GetValue("FORM.SHARE"); }
        }

        /// <summary>
        /// The FORM.SHARE.HELPERTEXT keys are matched as whole strings. GetValue does no grouping
        /// by prefix.
        /// </summary>
        public static string FORM_SHARE_HELPERTEXT_ALLSHAREDDEFAULT
        {
            get { return Instance.GetValue("FORM.SHARE.HELPERTEXT.ALLSHAREDDEFAULT"); }
        }

        public static string FORM_SHARE_HELPERTEXT_ENTERRANGE
        {
            get { return Instance.GetValue("FORM.SHARE.HELPERTEXT.ENTERRANGE"); }
        }

        /// <summary>
        /// The only derived key among the FORM.SHARE.HELPERTEXT properties. Its siblings use
        /// literals.
        /// </summary>
        public static string FORM_SHARE_HELPERTEXT_DESC
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_SHARE_HELPERTEXT_DESC);
            }
        }

        public static string FORM_SHARE_HELPERTEXT_CSV
        {
            get { return Instance.GetValue("FORM.SHARE.HELPERTEXT.CSV"); }
        }

        public static string FORM_SHARE_PRINTCONFIG
        {
            get { return Instance.GetValue("FORM.SHARE.PRINTCONFIG"); }
        }

        public static string FORM_SHARE_PRINTCONFIG_INCLUDEDPAGES
        {
            get { return Instance.GetValue("FORM.SHARE.PRINTCONFIG.INCLUDEDPAGES"); }
        }

        /// <summary>
        /// Title, general message and invalid-pages message of PDF sharing errors are three
        /// separate keys.
        /// </summary>
        public static string FORM_SHARE_PDF_ERROR
        {
            get { return Instance.GetValue("FORM.SHARE.PDF.ERROR"); }
        }

        public static string FORM_SHARE_PDF_ERRORMSG
        {
            get { return Instance.GetValue("FORM.SHARE.PDF.ERRORMSG"); }
        }

        public static string FORM_SHARE_PDF_INVALIDPAGES_ERRORMSG
        {
            get { return Instance.GetValue("FORM.SHARE.PDF.INVALIDPAGES.ERRORMSG"); }
        }

        public static string FORM_ACTION
        {
            get { return Instance.GetValue("FORM.ACTION"); }
        }

        public static string FORM_ACTION_QUEUED
        {
            // The key is written with underscores. It must match the resource name attribute
            // exactly as written.
            get { return Instance.GetValue("FORM_ACTION_QUEUED"); }
        }

        /// <summary>
        /// Details and history labels resolve independently. The FORM.HISTORY keys below cover the
        /// individual history events.
        /// </summary>
        public static string FORM_DETAILS
        {
            get { return Instance.GetValue("FORM.DETAILS"); }
        }

        public static string FORM_HISTORY
        {
            get { return Instance.GetValue("FORM.HISTORY"); }
        }

        public static string FORM_HISTORY_EVENTSYMBOLS
        {
            get { return Instance.GetValue("FORM.HISTORY.EVENTSYMBOLS"); }
        }

        /// <summary>
        /// Each history event has its own key. A locale missing one shows the en_US wording for
        /// that event only.
        /// </summary>
        public static string FORM_HISTORY_FORMCREATED
        {
            get { return Instance.GetValue("FORM.HISTORY.FORMCREATED"); }
        }

        public static string FORM_HISTORY_TRANSFERRED
        {
            get { return Instance.GetValue("FORM.HISTORY.TRANSFERRED"); }
        }

        public static string FORM_HISTORY_FORMCOMPLETED
        {
            get { return Instance.GetValue("FORM.HISTORY.FORMCOMPLETED"); }
        }

        public static string FORM_TEMPLATENAME
        {
            get { return Instance.GetValue("FORM.TEMPLATENAME"); }
        }

        /// <summary>
        /// Separate empty-list messages exist for drafts, completed and shared forms. The caller
        /// picks the property.
        /// </summary>
        public static string FORM_NODRAFTFORMSACTIVITY
        {
            get { return Instance.GetValue("FORM.NODRAFTFORMSACTIVITY"); }
        }

        public static string FORM_NOCOMPLETEDFORMSACTIVITY
        {
            get { return Instance.GetValue("FORM.NOCOMPLETEDFORMSACTIVITY"); }
        }

        public static string FORM_NOSHAREDFORMSACTIVITY
        {
            get { return Instance.GetValue("FORM.NOSHAREDFORMSACTIVITY"); }
        }

        public static string FORM_EMPTYSTATE_NOACTIVITY
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_EMPTYSTATE_NOACTIVITY);
            }
        }
        /// <summary>
        /// The FORM_ATTACHMENTS properties from here on all use derived keys, so renaming a
        /// property can change which resource entry it reads.
        /// </summary>
        public static string FORM_ATTACHMENTS_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_TITLE);
            }
        }

        public static string FORM_ATTACHMENTSINFO_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTSINFO_TITLE);
            }
        }

        public static string FORM_ATTACHMENTSINFO_EXTANDDATESTRING
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTSINFO_EXTANDDATESTRING);
            }
        }

        /// <summary>
        /// Error title and message are read separately. A missing message still leaves the title
        /// translated.
        /// </summary>
        public static string FORM_ATTACHMENTS_ERROR_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_ERROR_TITLE);
            }
        }

        public static string FORM_ATTACHMENTS_ERROR_MSG
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_ERROR_MSG);
            }
        }

        public static string FORM_ATTACHMENTS_EMPTYLIST
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_EMPTYLIST);
            }
        }

        public static string FORM_ATTACHMENTS_FILENAME
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_FILENAME);
            }
        }

        /// <summary>
        /// Derived key. FILE_ATTACHMENTS_ADD_FILE later is a different property with its own
        /// derived key.
        /// </summary>
        public static string FORM_ATTACHMENTS_ADDATTACHMENT
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_ADDATTACHMENT);
            }
        }

        public static string FORM_ATTACHMENTSINFO_ADDTITLE
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTSINFO_ADDTITLE);
            }
        }

        /// <summary>
        /// The delete prompt uses four derived keys: title, message and two buttons. Each resolves
        /// on its own.
        /// </summary>
        public static string FORM_ATTACHMENTS_DELETE_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_DELETE_TITLE);
            }
        }

        public static string FORM_ATTACHMENTS_DELETE_MSG
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_DELETE_MSG);
            }
        }

        public static string FORM_ATTACHMENTS_DELETE_SECONDARYBTN
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_DELETE_SECONDARYBTN);
            }
        }

        public static string FORM_ATTACHMENTS_DELETE_PRIMARYBTN
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_DELETE_PRIMARYBTN);
            }
        }

        public static string BUTTON_FORMATTACHMENTS
        {
            get
            {
                return GetValueFromPropertyName(() => BUTTON_FORMATTACHMENTS);
            }
        }

        public static string FORM_ATTACHMENTS_ADD_ERROR_MESSAGE
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_ADD_ERROR_MESSAGE);
            }
        }

        public static string FORM_ATTACHMENTS_DELETE_ERROR_MSG
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_DELETE_ERROR_MSG);
            }
        }

        /// <summary>
        /// Not shared with FILE_ATTACHMENTS_FILETOOLARGE_MSG further down. The two properties
        /// derive different keys.
        /// </summary>
        public static string FORM_ATTACHMENTS_FILETOOLARGE_MSG
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_FILETOOLARGE_MSG);
            }
        }

        public static string FORM_ATTACHMENTS_FILETOOLARGE_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_FILETOOLARGE_TITLE);
            }
        }

        public static string FORM_ATTACHMENTS_INVALIDFILE_MSG
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_INVALIDFILE_MSG);
            }
        }

        public static string FORM_ATTACHMENTS_INVALIDFILE_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_INVALIDFILE_TITLE);
            }
        }

        /// <summary>
        /// The INFO properties below label attachment detail fields. Each read returns the current
        /// Instance's text.
        /// </summary>
        public static string FORM_ATTACHMENTS_INFO_FILENAME
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_INFO_FILENAME);
            }
        }

        public static string FORM_ATTACHMENTS_INFO_FILEDESCRIPTION
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_INFO_FILEDESCRIPTION);
            }
        }

        public static string FORM_ATTACHMENTS_INFO_FILEDESCRIPTION_PLACEHOLDER
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_INFO_FILEDESCRIPTION_PLACEHOLDER);
            }
        }

        public static string FORM_ATTACHMENTS_INFO_TAGS
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_INFO_TAGS);
            }
        }

        public static string FORM_ATTACHMENTS_INFO_TAGS_PLACEHOLDER
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_INFO_TAGS_PLACEHOLDER);
            }
        }

        /// <summary>
        /// A second placeholder text with its own derived key, independent of
        /// FORM_ATTACHMENTS_INFO_TAGS_PLACEHOLDER.
        /// </summary>
        public static string FORM_ATTACHMENTS_INFO_TAGS_PLACEHOLDER2
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_INFO_TAGS_PLACEHOLDER2);
            }
        }

        public static string FORM_ATTACHMENTS_INFO_TAGS_ADD
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_INFO_TAGS_ADD);
            }
        }

        public static string FORM_ATTACHMENTS_INFO_SIZE
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_INFO_SIZE);
            }
        }

        public static string FORM_ATTACHMENTS_INFO_DIMENSIONS
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_INFO_DIMENSIONS);
            }
        }

        public static string FORM_ATTACHMENTS_INFO_FILEDETAILS
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_INFO_FILEDETAILS);
            }
        }

        /// <summary>
        /// The NODESCRIPTION, NODETAILS and NOTAGS texts are separate empty-value captions.
        /// </summary>
        public static string FORM_ATTACHMENTS_INFO_NODESCRIPTION
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_INFO_NODESCRIPTION);
            }
        }

        public static string FORM_ATTACHMENTS_INFO_NODETAILS
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_INFO_NODETAILS);
            }
        }

        public static string FORM_ATTACHMENTS_INFO_NOTAGS
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_ATTACHMENTS_INFO_NOTAGS);
            }
        }

        /// <summary>
        /// The FILE_ATTACHMENTS properties below form their own derived-key family, separate from
        /// the FORM_ATTACHMENTS family above.
        /// </summary>
        public static string FILE_ATTACHMENTS_MAX_FILES_ALLOWED
        {
            get
            {
                return GetValueFromPropertyName(() => FILE_ATTACHMENTS_MAX_FILES_ALLOWED);
            }
        }

        public static string FILE_ATTACHMENTS_FILE_TYPES_ACCEPTED
        {
            get
            {
                return GetValueFromPropertyName(() => FILE_ATTACHMENTS_FILE_TYPES_ACCEPTED);
            }
        }

        public static string FILE_ATTACHMENTS_ADD_FILE
        {
            get
            {
                return GetValueFromPropertyName(() => FILE_ATTACHMENTS_ADD_FILE);
            }
        }

        /// <summary>
        /// Title and message for an oversized file resolve separately from the FORM_ATTACHMENTS
        /// equivalents.
        /// </summary>
        public static string FILE_ATTACHMENTS_FILETOOLARGE_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => FILE_ATTACHMENTS_FILETOOLARGE_TITLE);
            }
        }

        public static string FILE_ATTACHMENTS_FILETOOLARGE_MSG
        {
            get
            {
                return GetValueFromPropertyName(() => FILE_ATTACHMENTS_FILETOOLARGE_MSG);
            }
        }

        public static string FILE_ATTACHMENTS_INVALIDFILETYPE_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => FILE_ATTACHMENTS_INVALIDFILETYPE_TITLE);
            }
        }

        public static string FILE_ATTACHMENTS_INVALIDFILETYPE_MSG
        {
            get
            {
               return GetValueFromPropertyName(() => FILE_ATTACHMENTS_INVALIDFILETYPE_MSG);
            }
        }

        /// <summary>
        /// Count-exceeded title and message are separate keys. Any limit number is not inserted
        /// here.
        /// </summary>
        public static string FILE_ATTACHMENTS_FILECOUNTEXCEEDED_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => FILE_ATTACHMENTS_FILECOUNTEXCEEDED_TITLE);
            }
        }

        public static string FILE_ATTACHMENTS_FILECOUNTEXCEEDED_MSG
        {
            get
            {
                return GetValueFromPropertyName(() => FILE_ATTACHMENTS_FILECOUNTEXCEEDED_MSG);
            }
        }

        public static string FILE_ATTACHMENTS_FILENOTDOWNLOADED_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => FILE_ATTACHMENTS_FILENOTDOWNLOADED_TITLE);
            }
        }

        public static string FILE_ATTACHMENTS_FILENOTDOWNLOADED_MSG
        {
            get
            {
                return GetValueFromPropertyName(() => FILE_ATTACHMENTS_FILENOTDOWNLOADED_MSG);
            }
        }

        /// <summary>
        /// ADD_FILES, ADD_VIEW_FILES and VIEW_FILES are three distinct derived keys, and only the
        /// caller chooses among them.
        /// </summary>
        public static string FILE_ATTACHMENTS_ADD_FILES
        {
            get
            {
                return GetValueFromPropertyName(() => FILE_ATTACHMENTS_ADD_FILES);
            }
        }

        public static string FILE_ATTACHMENTS_ADD_VIEW_FILES
        {
            get
            {
                return GetValueFromPropertyName(() => FILE_ATTACHMENTS_ADD_VIEW_FILES);
            }
        }

        public static string FILE_ATTACHMENTS_VIEW_FILES
        {
            get
            {
                return GetValueFromPropertyName(() => FILE_ATTACHMENTS_VIEW_FILES);
            }
        }

        public static string FILE_ATTACHMENTS_NO_FILES
        {
            get
            {
                return GetValueFromPropertyName(() => FILE_ATTACHMENTS_NO_FILES);
            }
        }

        public static string FILE_ATTACHMENTS_ALL_FILE_TYPES
        {
            get
            {
                return GetValueFromPropertyName(() => FILE_ATTACHMENTS_ALL_FILE_TYPES);
            }
        }

        /// <summary>
        /// Derived key, distinct from the literal "BUTTON.PHOTOLIBRARY" read by
        /// BUTTON_PHOTOLIBRARY.
        /// </summary>
        public static string FILE_ATTACHMENTS_PHOTO_LIBRARY
        {
            get
            {
                return GetValueFromPropertyName(() => FILE_ATTACHMENTS_PHOTO_LIBRARY);
            }
        }

        public static string FILE_ATTACHMENTS_FILES
        {
            get
            {
                return GetValueFromPropertyName(() => FILE_ATTACHMENTS_FILES);
            }
        }

        public static string FILE_ATTACHMENTS_CHOOSE
        {
            get
            {
                return GetValueFromPropertyName(() => FILE_ATTACHMENTS_CHOOSE);
            }
        }

        /// <summary>
        /// Derived key. It does not reuse "BUTTON.CANCEL", so the two cancel captions can differ
        /// per locale.
        /// </summary>
        public static string FILE_ATTACHMENTS_CANCEL
        {
            get
            {
                return GetValueFromPropertyName(() => FILE_ATTACHMENTS_CANCEL);
            }
        }

        /// <summary>
        /// Audio-not-downloaded title and message resolve separately from the file attachment
        /// variants.
        /// </summary>
        public static string AUDIO_FILE_NOT_DOWNLOADED_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => AUDIO_FILE_NOT_DOWNLOADED_TITLE);
            }
        }

        public static string AUDIO_FILE_NOT_DOWNLOADED_MSG
        {
            get
            {
                return GetValueFromPropertyName(() => AUDIO_FILE_NOT_DOWNLOADED_MSG);
            }
        }

        /// <summary>
        /// Signature and initials legal texts are separate derived keys. Long texts are returned
        /// whole, with no trimming.
        /// </summary>
        public static string ESIGN_SIGNATURE_LEGAL
        {
            get
            {
                return GetValueFromPropertyName(() => ESIGN_SIGNATURE_LEGAL);
            }
        }

        public static string ESIGN_INITIALS_LEGAL
        {
            get
            {
                return GetValueFromPropertyName(() => ESIGN_INITIALS_LEGAL);
            }
        }

        public static string ESIGN_SIGN
        {
            get
            {
                return GetValueFromPropertyName(() => ESIGN_SIGN);
            }
        }

        /// <summary>
        /// A single-segment property name. A missing entry returns whatever key PCLReflection
        /// derived, unchanged.
        /// </summary>
        public static string TERMSOFSERVICE
        {
            get
            {
                return GetValueFromPropertyName(() => TERMSOFSERVICE);
            }
        }

        /// <summary>
        /// Confirmation title and message for clearing a field resolve separately.
        /// </summary>
        public static string FIELD_CLEAR_CONFIRM_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => FIELD_CLEAR_CONFIRM_TITLE);
            }
        }

        public static string FIELD_CLEAR_CONFIRM_MSG
        {
            get
            {
                return GetValueFromPropertyName(() => FIELD_CLEAR_CONFIRM_MSG);
            }
        }

        /// <summary>
        /// FORM_VIEW, FORM_FORMVIEW and FORM_LISTVIEW are three different derived keys.
        /// </summary>
        public static string FORM_VIEW
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_VIEW);
            }
        }

        public static string FORM_FORMVIEW
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_FORMVIEW);
            }
        }

        public static string FORM_LISTVIEW
        {
            get
            {
                return GetValueFromPropertyName(() => FORM_LISTVIEW);
            }
        }

        /// <summary>
        /// The LISTVIEW texts below each use derived keys and resolve per read.
        /// </summary>
        public static string LISTVIEW_EMPTYSTATE
        {
            get
            {
                return GetValueFromPropertyName(() => LISTVIEW_EMPTYSTATE);
            }
        }

        public static string LISTVIEW_VIEWTABLE
        {
            get
            {
                return GetValueFromPropertyName(() => LISTVIEW_VIEWTABLE);
            }
        }

        public static string LISTVIEW_FORMSECTIONS
        {
            get
            {
                return GetValueFromPropertyName(() => LISTVIEW_FORMSECTIONS);
            }
        }

        /// <summary>
        /// Sort captions under "FORMS." are literal keys, distinct from BUTTON_SORTALPHABETICALLY
        /// and BUTTON_SORTBYDATE later in the class.
        /// </summary>
        public static string FORMS_SORTBYNAME
        {
            get { return Instance.GetValue("FORMS.SORTBYNAME"); }
        }

        public static string FORMS_SORTBYLASTMODIFIED
        {
            get { return Instance.GetValue("FORMS.SORTBYLASTMODIFIED"); }
        }

        public static string FORMS_LASTMODIFIED
        {
            get { return Instance.GetValue("FORMS.LASTMODIFIED"); }
        }

        public static string FORMS_CREATEDDATE
        {
            get { return Instance.GetValue("FORMS.CREATEDDATE"); }
        }

        /// <summary>
        /// Two retention messages exist, this one and the BASIC variant. Nothing here selects
        /// between them.
        /// </summary>
        public static string FORMS_RETENTIONMESSAGE
        {
            get { return Instance.GetValue("FORMS.RETENTIONMESSAGE"); }
        }

        public static string FORMS_RETENTIONMESSAGEBASIC
        {
            get { return Instance.GetValue("FORMS.RETENTIONMESSAGEBASIC"); }
        }

        /// <summary>
        /// Derived key. Compare FORM_EMPTYSTATE_MESSAGE1 later, which reads a literal key.
        /// </summary>
        public static string FORMS_EMPTYSTATE_MESSAGE
        {
            get
            {
                return GetValueFromPropertyName(() => FORMS_EMPTYSTATE_MESSAGE);
            }
        }

        public static string FORMS_EMPTYSTATE_MESSAGE_RECENT
        {
            get
            {
                return GetValueFromPropertyName(() => FORMS_EMPTYSTATE_MESSAGE_RECENT);
            }
        }

        /// <summary>
        /// A single-word key like "BY" is still an ordinary name; the resource needs an element
        /// whose name attribute is exactly "BY".
        /// </summary>
        public static string BY
        {
            get { return Instance.GetValue("BY"); }
        }

        public static string YOU
        {
            get { return Instance.GetValue("YOU"); }
        }

        /// <summary>
        /// Any element named "string" anywhere in the resource counts, whatever its parent, so the
        /// name attribute alone ties an entry to "UNKNOWN".
        /// </summary>
        public static string UNKNOWN
        {
            get { return Instance.GetValue("UNKNOWN"); }
        }

        public static string TEMPLATES_STARTFORM
        {
            get
            {
                return GetValueFromPropertyName(() => TEMPLATES_STARTFORM);
            }
        }

        /// <summary>
        /// Derived key. TEMPLATE_UNGROUPED later reads the literal "TEMPLATE.UNGROUPED", which is a
        /// separate entry.
        /// </summary>
        public static string TEMPLATE_NOUNGROUPED
        {
            get
            {
                return GetValueFromPropertyName(() => TEMPLATE_NOUNGROUPED);
            }
        }

        public static string TEMPLATES_EMPTYSTATE_MESSAGE
        {
            get
            {
                return GetValueFromPropertyName(() => TEMPLATES_EMPTYSTATE_MESSAGE);
            }
        }

        public static string TEMPLATES_EMPTYSTATE_SUBLABEL
        {
            get
            {
                return GetValueFromPropertyName(() => TEMPLATES_EMPTYSTATE_SUBLABEL);
            }
        }

        /// <summary>
        /// The empty-state message, sublabel and button text resolve independently.
        /// </summary>
        public static string TEMPLATES_EMPTYSTATE_BUTTON1
        {
            get
            {
                return GetValueFromPropertyName(() => TEMPLATES_EMPTYSTATE_BUTTON1);
            }
        }

        public static string FORMTAGS_TITLE
        {
            // The key is written with an underscore rather than a dot.
            get { return Instance.GetValue("FORMTAGS_TITLE"); }
        }

        public static string TAG_OR_TAGS
        {
            // The key is written with underscores rather than dots.
            get { return Instance.GetValue("TAG_OR_TAGS"); }
        }

        /// <summary>
        /// Literal dotted key, unlike "TAGS_NOTAGSADDED" a few properties below, which uses an
        /// underscore.
        /// </summary>
        public static string TAGS_NOCREATEPERMISSION
        {
            get { return Instance.GetValue("TAGS.NOCREATEPERMISSION"); }
        }

        public static string TAGS_DUPLICATE
        {
            get { return Instance.GetValue("TAGS.DUPLICATE"); }
        }

        public static string TAGS_ADD
        {
            get { return Instance.GetValue("TAGS.ADD"); }
        }

        public static string TAGS_ADDNEWTAG
        {
            get { return Instance.GetValue("TAGS.ADDNEWTAG"); }
        }

        public static string TAGS_NOTAGSADDED
        {
            // The key mixes an underscore into the TAGS prefix, unlike the other TAGS.* keys.
            get { return Instance.GetValue("TAGS_NOTAGSADDED"); }
        }

        public static string TAGS_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => TAGS_TITLE);
            }
        }

        /// <summary>
        /// Derived key. Each read walks the expression before looking it up.
        /// </summary>
        public static string DATALAYOUT_SECTION_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => DATALAYOUT_SECTION_TITLE);
            }
        }

        /// <summary>
        /// Distinct from "RENAME" and "BUTTON.RENAME". Three properties read three rename-related
        /// keys.
        /// </summary>
        public static string RENAME_NAME
        {
            get { return Instance.GetValue("RENAME.NAME"); }
        }

        /// <summary>
        /// Unlike the uppercase names around it, this property name is mixed case. The lookup in
        /// languageValues compares keys case-sensitively, so the derived key must match the
        /// resource exactly.
        /// </summary>
        public static string RenameForm_Title
        {
            get
            {
                return GetValueFromPropertyName(() => RenameForm_Title);
            }
        }

        /// <summary>
        /// Literal key. It is not related to the FORM.SHARE.PDF error texts.
        /// </summary>
        public static string PDF_OPENPDF
        {
            get
            {
                return Instance.GetValue("PDF.OPENPDF");
            }
        }

        /// <summary>
        /// One key per transfer state follows. This class has no mapping from a state value to
        /// these properties, so callers pick the property.
        /// </summary>
        public static string TRANSFER_STATE_NONE
        {
            get { return Instance.GetValue("TRANSFER.STATE.NONE"); }
        }

        public static string TRANSFER_STATE_CANCELLED
        {
            get { return Instance.GetValue("TRANSFER.STATE.CANCELLED"); }
        }

        public static string TRANSFER_STATE_ENABLESUCCESS
        {
            get { return Instance.GetValue("TRANSFER.STATE.ENABLESUCCESS"); }
        }

        public static string TRANSFER_STATE_ENABLEFAIL
        {
            get { return Instance.GetValue("TRANSFER.STATE.ENABLEFAIL"); }
        }

        public static string TRANSFER_STATE_DISABLESUCCESS
        {
            get { return Instance.GetValue("TRANSFER.STATE.DISABLESUCCESS"); }
        }

        public static string TRANSFER_STATE_DISABLEFAIL
        {
            get { return Instance.GetValue("TRANSFER.STATE.DISABLEFAIL"); }
        }

        public static string TRANSFER_STATE_CONNECTBEGIN
        {
            get { return Instance.GetValue("TRANSFER.STATE.CONNECTBEGIN"); }
        }

        public static string TRANSFER_STATE_CONNECTSUCCESS
        {
            get { return Instance.GetValue("TRANSFER.STATE.CONNECTSUCCESS"); }
        }

        /// <summary>
        /// Connect begin, success and fail are separate keys. A locale missing one shows en_US text
        /// for that state only.
        /// </summary>
        public static string TRANSFER_STATE_CONNECTFAIL
        {
            get { return Instance.GetValue("TRANSFER.STATE.CONNECTFAIL"); }
        }

        public static string TRANSFER_STATE_CONFIRMWAIT
        {
            get { return Instance.GetValue("TRANSFER.STATE.CONFIRMWAIT"); }
        }

        public static string TRANSFER_STATE_CONFIRMREFUSED
        {
            get { return Instance.GetValue("TRANSFER.STATE.CONFIRMREFUSED"); }
        }

        public static string TRANSFER_STATE_CONFIRMTEMPLATEDOESNTEXIST
        {
            get { return Instance.GetValue("TRANSFER.STATE.CONFIRMTEMPLATEDOESNTEXIST"); }
        }

        public static string TRANSFER_STATE_CONFIRMFAILED
        {
            get { return Instance.GetValue("TRANSFER.STATE.CONFIRMFAILED"); }
        }

        public static string TRANSFER_STATE_CONFIRMTIMEOUT
        {
            get { return Instance.GetValue("TRANSFER.STATE.CONFIRMTIMEOUT"); }
        }

        public static string TRANSFER_STATE_CONFIRMOK
        {
            get { return Instance.GetValue("TRANSFER.STATE.CONFIRMOK"); }
        }

        public static string TRANSFER_STATE_TRANSFERBEGIN
        {
            get { return Instance.GetValue("TRANSFER.STATE.TRANSFERBEGIN"); }
        }

        public static string TRANSFER_STATE_TRANSFERFAILED
        {
            get { return Instance.GetValue("TRANSFER.STATE.TRANSFERFAILED"); }
        }

        public static string TRANSFER_STATE_TRANSFERTIMEOUT
        {
            get { return Instance.GetValue("TRANSFER.STATE.TRANSFERTIMEOUT"); }
        }

        public static string TRANSFER_STATE_TRANSFERSUCCESS
        {
            get { return Instance.GetValue("TRANSFER.STATE.TRANSFERSUCCESS"); }
        }

        /// <summary>
        /// The WHOAREYOU states below each have their own key and resolve independently.
        /// </summary>
        public static string TRANSFER_STATE_WHOAREYOUBEGIN
        {
            get { return Instance.GetValue("TRANSFER.STATE.WHOAREYOUBEGIN"); }
        }

        public static string TRANSFER_STATE_WHOAREYOUEMPLOYEEFOUND
        {
            get { return Instance.GetValue("TRANSFER.STATE.WHOAREYOUEMPLOYEEFOUND"); }
        }

        public static string TRANSFER_STATE_WHOAREYOUEMPLOYEENOTFOUND
        {
            get { return Instance.GetValue("TRANSFER.STATE.WHOAREYOUEMPLOYEENOTFOUND"); }
        }

        public static string TRANSFER_STATE_WHOAREYOUFAILURE
        {
            get { return Instance.GetValue("TRANSFER.STATE.WHOAREYOUFAILURE"); }
        }

        public static string TRANSFER_STATE_WHOAREYOUSUCCESS
        {
            get { return Instance.GetValue("TRANSFER.STATE.WHOAREYOUSUCCESS"); }
        }

        /// <summary>
        /// Literal key. Any name or placeholder inside the text is returned as stored, because
        /// GetValue does no formatting.
        /// </summary>
        public static string TRANSFER_CONFIRMINCOMING
        {
            get
            {
                return Instance.GetValue("TRANSFER.CONFIRMINCOMING");
            }
        }

        public static string TRANSFER_CONFIRM
        {
            get
            {
                return Instance.GetValue("TRANSFER.CONFIRM");
            }
        }

        public static string TRANSFER_TOAST_SUCESSTITLE
        {
            get
            {
                // The key is spelled SUCCESSTITLE while the property is spelled SUCESSTITLE. Only
                // the key string has to match the resource.
                return Instance.GetValue("TRANSFER.TOAST.SUCCESSTITLE");
            }
        }

        public static string TRANSFER_TOAST_SUCESSTEXT
        {
            get
            {
                // The key is spelled SUCCESSTEXT while the property is spelled SUCESSTEXT. Only
                // the key string has to match the resource.
                return Instance.GetValue("TRANSFER.TOAST.SUCCESSTEXT");
            }
        }

        public static string TRANSFER_NORESULTS
        {
            get
            {
                return Instance.GetValue("TRANSFER.NORESULTS");
            }
        }

        /// <summary>
        /// Filter captions for users, groups and all are separate keys; TRANSFER_FILTERALL is
        /// defined much later in the class.
        /// </summary>
        public static string TRANSFER_FILTERUSERS
        {
            get
            {
                return Instance.GetValue("TRANSFER.FILTERUSERS");
            }
        }

        public static string TRANSFER_FILTERGROUPS
        {
            get
            {
                return Instance.GetValue("TRANSFER.FILTERGROUPS");
            }
        }

        /// <summary>
        /// Last-accessed and last-updated captions are separate keys. Which one appears depends on
        /// the caller.
        /// </summary>
        public static string RECENTITEM_LASTACCESSED
        {
            get
            {
                return Instance.GetValue("RECENTITEM.LASTACCESSED");
            }
        }

        public static string RECENTITEM_UPDATED
        {
            get
            {
                // The key is "RECENTITEM.LASTUPDATED", which does not follow the property name.
                return Instance.GetValue("RECENTITEM.LASTUPDATED");
            }
        }

        /// <summary>
        /// PRESIGNUP properties use derived keys, while the PRESIGN properties later read literal
        /// "PRESIGN." keys. The two sets are independent.
        /// </summary>
        public static string PRESIGNUP_STEP1_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => PRESIGNUP_STEP1_TITLE);
            }
        }

        public static string PRESIGNUP_STEP1_BODY
        {
            get
            {
                return GetValueFromPropertyName(() => PRESIGNUP_STEP1_BODY);
            }
        }

        public static string PRESIGNUP_STEP2_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => PRESIGNUP_STEP2_TITLE);
            }
        }

        public static string PRESIGNUP_STEP2_BODY
        {
            get
            {
                return GetValueFromPropertyName(() => PRESIGNUP_STEP2_BODY);
            }
        }

        public static string PRESIGNUP_STEP3_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => PRESIGNUP_STEP3_TITLE);
            }
        }

        public static string PRESIGNUP_STEP3_BODY
        {
            get
            {
                return GetValueFromPropertyName(() => PRESIGNUP_STEP3_BODY);
            }
        }

        public static string PRESIGNUP_STEP4_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => PRESIGNUP_STEP4_TITLE);
            }
        }

        public static string PRESIGNUP_STEP4_BODY
        {
            get
            {
                return GetValueFromPropertyName(() => PRESIGNUP_STEP4_BODY);
            }
        }

        /// <summary>
        /// Returned as stored. Any placeholder in the text is left for the caller, since GetValue
        /// does no formatting.
        /// </summary>
        public static string FORM_STATUS_CURRENTEMPLOYEENAME
        {
            get { return Instance.GetValue("FORM.STATUS.CURRENTEMPLOYEENAME"); }
        }

        public static string FORM_STATUS_COMPLETEDUNCHANGED
        {
            get { return Instance.GetValue("FORM.STATUS.COMPLETEDUNCHANGED"); }
        }

        public static string FORM_STATUS_COMPLETEDCHANGED
        {
            get { return Instance.GetValue("FORM.STATUS.COMPLETEDCHANGED"); }
        }

        /// <summary>
        /// Draft, completed and transfer states each have changed and unchanged variants under
        /// separate keys.
        /// </summary>
        public static string FORM_STATUS_DRAFTUNCHANGED
        {
            get { return Instance.GetValue("FORM.STATUS.DRAFTUNCHANGED"); }
        }

        public static string FORM_STATUS_DRAFTCHANGED
        {
            get { return Instance.GetValue("FORM.STATUS.DRAFTCHANGED"); }
        }

        public static string FORM_STATUS_TRANSFERUNCHANGED
        {
            get { return Instance.GetValue("FORM.STATUS.TRANSFERUNCHANGED"); }
        }

        public static string FORM_STATUS_TRANSFERCHANGED
        {
            get { return Instance.GetValue("FORM.STATUS.TRANSFERCHANGED"); }
        }

        public static string FORM_STATUS_TRANSFERNEW
        {
            get { return Instance.GetValue("FORM.STATUS.TRANSFERNEW"); }
        }

        public static string FORM_STATUS_TRANSFERAWAY
        {
            get { return Instance.GetValue("FORM.STATUS.TRANSFERAWAY"); }
        }

        public static string FORM_STATUS_SHAREDAVAILABLE
        {
            get { return Instance.GetValue("FORM.STATUS.SHAREDAVAILABLE"); }
        }

        public static string FORM_STATUS_SHAREDNOTAVAILABLE
        {
            get { return Instance.GetValue("FORM.STATUS.SHAREDNOTAVAILABLE"); }
        }

        public static string FORM_STATUS_COMPLETED
        {
            get { return Instance.GetValue("FORM.STATUS.COMPLETED"); }
        }

        /// <summary>
        /// MSG_CLEAR title and body resolve separately from the sketch-specific clear texts below.
        /// </summary>
        public static string MSG_CLEAR_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => MSG_CLEAR_TITLE);
            }
        }

        public static string MSG_CLEAREVERYTHING
        {
            get
            {
                return GetValueFromPropertyName(() => MSG_CLEAREVERYTHING);
            }
        }

        public static string MSG_CLEARSKETCH_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => MSG_CLEARSKETCH_TITLE);
            }
        }

        public static string MSG_CLEARSKETCH
        {
            get
            {
                return GetValueFromPropertyName(() => MSG_CLEARSKETCH);
            }
        }

        /// <summary>
        /// Literal key, separate from SIGNUP_NOINTERNETCONNECTION and GPS_NOINTERNETCONNECTION,
        /// which read their own keys.
        /// </summary>
        public static string MSG_INTERNETCONNECTIONREQUIRED
        {
            get { return Instance.GetValue("MSG.INTERNETCONNECTIONREQUIRED"); }
        }

        public static string MSG_ERROR
        {
            get { return Instance.GetValue("MSG.ERROR"); }
        }

        public static string MSG_UNABLETOCONNECT
        {
            get { return Instance.GetValue("MSG.UNABLETOCONNECT"); }
        }

        public static string MSG_UNABLETOASSIGN
        {
            get { return Instance.GetValue("MSG.UNABLETOASSIGN"); }
        }

        public static string MSG_DUPLICATEFIELDERROR
        {
            get
            {
                return GetValueFromPropertyName(() => MSG_DUPLICATEFIELDERROR);
            }
        }

        /// <summary>
        /// Generic error text and its title are separate keys, so a dialog that uses both reads two
        /// entries.
        /// </summary>
        public static string ERROR_GENERIC
        {
            get { return Instance.GetValue("ERROR.GENERIC"); }
        }

        public static string ERROR_GENERIC_TITLE
        {
            get { return Instance.GetValue("ERROR.GENERIC.TITLE"); }
        }

        /// <summary>
        /// Deep link error title and body are separate literal keys.
        /// </summary>
        public static string ERROR_DEEPLINK_TITLE
        {
            get { return Instance.GetValue("ERROR.DEEPLINK.TITLE"); }
        }

        public static string ERROR_DEEPLINK
        {
            get { return Instance.GetValue("ERROR.DEEPLINK"); }
        }

        public static string ERROR_CUSTOMACTION
        {
            get { return Instance.GetValue("ERROR.CUSTOMACTION"); }
        }

        /// <summary>
        /// LOGIN texts here are literal keys, independent of BUTTON_LOGIN.
        /// </summary>
        public static string LOGIN_TITLE
        {
            get
            {
                return Instance.GetValue("LOGIN.TITLE");
            }
        }

        public static string LOGIN_FAILEDTITLE
        {
            get
            {
                return Instance.GetValue("LOGIN.FAILEDTITLE");
            }
        }

        public static string LOGIN_FAILED
        {
            get
            {
                return Instance.GetValue("LOGIN.FAILED");
            }
        }

        public static string LOGIN_STARTYOURFREEACCOUNT
        {
            get
            {
                return Instance.GetValue("LOGIN.STARTYOURFREEACCOUNT");
            }
        }

        public static string LOGIN_NULLUSER
        {
            get
            {
                return Instance.GetValue("LOGIN.NULLUSER");
            }
        }

        public static string LOGIN_USERNAMEUSERIDMISMATCH
        {
            get
            {
                return Instance.GetValue("LOGIN.USERNAMEUSERIDMISMATCH");
            }
        }

        /// <summary>
        /// The SSO texts below are three separate keys for sync, login error and launch error.
        /// </summary>
        public static string LOGIN_SSOSYNCTEXT
        {
            get
            {
                return Instance.GetValue("LOGIN.SSOSYNCTEXT");
            }
        }

        public static string LOGIN_SSOLOGINERROR
        {
            get
            {
                return Instance.GetValue("LOGIN.SSOLOGINERROR");
            }
        }

        public static string LOGIN_SSOLAUNCHERROR
        {
            get
            {
                return Instance.GetValue("LOGIN.SSOLAUNCHERROR");
            }
        }

        /// <summary>
        /// Literal key. Text is returned as stored, including any leading or trailing spaces around
        /// words, because GetValue does not trim.
        /// </summary>
        public static string SIGNUP_EMAILALREADYEXISTS
        {
            get { return Instance.GetValue("SIGNUP.EMAILALREADYEXISTS"); }
        }

        public static string SIGNUP_NOINTERNETCONNECTION
        {
            get { return Instance.GetValue("SIGNUP.NOINTERNETCONNECTION"); }
        }

        public static string SIGNUP_FAILED
        {
            get { return Instance.GetValue("SIGNUP.FAILED"); }
        }

        public static string SIGNUP_FIRSTNAME
        {
            get { return Instance.GetValue("SIGNUP.FIRSTNAME"); }
        }

        public static string SIGNUP_LASTNAME
        {
            get { return Instance.GetValue("SIGNUP.LASTNAME"); }
        }

        public static string SIGNUP_COMPANY
        {
            get { return Instance.GetValue("SIGNUP.COMPANY"); }
        }

        /// <summary>
        /// Label for the size field. The choices themselves come from SIGNUP_COMPANYSIZE_VALUES.
        /// </summary>
        public static string SIGNUP_COMPANYSIZE
        {
            get { return Instance.GetValue("SIGNUP.COMPANYSIZE"); }
        }

        /// <summary>
        /// Instance is read once for the source dictionary and again inside the lambda for each of
        /// the six entries. ToDictionary cannot meet a duplicate key because the keys come from an
        /// existing Dictionary.
        /// </summary>
        public static Dictionary<string, string> SIGNUP_COMPANYSIZE_VALUES
        {
            // Builds a new dictionary on every read, mapping the English range label to translated
            // text, so callers may modify it without affecting the defaults. An untranslated entry
            // shows its key; for example, "1 - 9" maps to "COMPANYSIZE.UNDER10".
            get { return Instance.jargonCompanySizeValueDefaults.Select(x => new KeyValuePair<string, string>(x.Key, Instance.GetValue(x.Value))).ToDictionary(x => x.Key, x => x.Value); }
        }

        /// <summary>
        /// Label for the industry field. The choices come from SIGNUP_INDUSTRY_VALUES below.
        /// </summary>
        public static string SIGNUP_INDUSTRY
        {
            get { return Instance.GetValue("SIGNUP.INDUSTRY"); }
        }

        /// <summary>
        /// Eighteen entries, each translated through GetValue. Keys remain English names such as
        /// "HVAC", and those are the keys the caller receives.
        /// </summary>
        public static Dictionary<string, string> SIGNUP_INDUSTRY_VALUES
        {
            // Builds a new dictionary on every read, mapping the English industry name to
            // translated text. An untranslated entry shows its translation key.
            get { return Instance.jargonIndustryValueDefaults.Select(x => new KeyValuePair<string, string>(x.Key, Instance.GetValue(x.Value))).ToDictionary(x => x.Key, x => x.Value); }
        }

        public static string SIGNUP_PHONE
        {
            get { return Instance.GetValue("SIGNUP.PHONE"); }
        }

        public static string SIGNUP_EMAIL
        {
            get { return Instance.GetValue("SIGNUP.EMAIL"); }
        }

        /// <summary>
        /// Two email messages exist, not-valid and valid-required, under separate keys.
        /// </summary>
        public static string SIGNUP_EMAILNOTVALID
        {
            get { return Instance.GetValue("SIGNUP.EMAILNOTVALID"); }
        }

        public static string SIGNUP_VALIDEMAILREQUIRED
        {
            get { return Instance.GetValue("SIGNUP.VALIDEMAILREQUIRED"); }
        }

        public static string SIGNUP_PASSWORD
        {
            get { return Instance.GetValue("SIGNUP.PASSWORD"); }
        }

        public static string SIGNUP_PROMOCODE
        {
            get { return Instance.GetValue("SIGNUP.PROMOCODE"); }
        }

        public static string SIGNUP_CREATEACCOUNT
        {
            get { return Instance.GetValue("SIGNUP.CREATEACCOUNT"); }
        }

        /// <summary>
        /// Derived key, unlike the literal SIGNUP keys around it.
        /// </summary>
        public static string SIGNUP_ALREADYHAVEACCOUNT
        {
            get { return GetValueFromPropertyName(() => SIGNUP_ALREADYHAVEACCOUNT); }
        }

        public static string SIGNUP_LOGINFAILED
        {
            get
            {
                return GetValueFromPropertyName(() => SIGNUP_LOGINFAILED);
            }
        }

        public static string SIGNUP_TEMPLATECOPYFAILED
        {
            get
            {
                return GetValueFromPropertyName(() => SIGNUP_TEMPLATECOPYFAILED);
            }
        }

        /// <summary>
        /// The EMOJI error texts below are separate keys for email, name, company name and the
        /// shared title.
        /// </summary>
        public static string SIGNUP_EMOJI_EMAILERROR
        {
            get { return Instance.GetValue("SIGNUP.EMOJI.EMAILERROR"); }
        }

        public static string SIGNUP_EMOJI_NAMEERROR
        {
            get { return Instance.GetValue("SIGNUP.EMOJI.NAMEERROR"); }
        }

        public static string SIGNUP_EMOJI_COMPANYNAMEERROR
        {
            get { return Instance.GetValue("SIGNUP.EMOJI.COMPANYNAMEERROR"); }
        }

        public static string SIGNUP_EMOJI_ERRORTITLE
        {
            get { return Instance.GetValue("SIGNUP.EMOJI.ERRORTITLE"); }
        }

        /// <summary>
        /// Literal key, separate from the FORGOTPASSWORD header, title and intro texts defined
        /// later.
        /// </summary>
        public static string FORGOTPASSWORD_ERROR
        {
            get
            {
                return Instance.GetValue("FORGOTPASSWORD.ERROR");
            }
        }

        /// <summary>
        /// Derived key, whereas SEARCH_INCLUDEREMOTE just below reads a literal.
        /// </summary>
        public static string SEARCH_FORMSONDEVICE
        {
            get { return GetValueFromPropertyName(() => SEARCH_FORMSONDEVICE); }
        }

        public static string SEARCH_INCLUDEREMOTE
        {
            get { return Instance.GetValue("SEARCH.INCLUDEREMOTE"); }
        }

        public static string SEARCH_NOTFINDINGYOURFORM
        {
            get { return GetValueFromPropertyName(() => SEARCH_NOTFINDINGYOURFORM); }
        }

        /// <summary>
        /// Two similar texts, SEARCH_NOTFINDINGYOURFORM and this one, use different derived keys.
        /// </summary>
        public static string SEARCH_NOTFINDINGSOMETHING
        {
            get { return GetValueFromPropertyName(() => SEARCH_NOTFINDINGSOMETHING); }
        }

        public static string SEARCH_BYNAME
        {
            get { return GetValueFromPropertyName(() => SEARCH_BYNAME); }
        }

        public static string ONBOARDING_WELCOME_IMNOTNEW
        {
            // The key is "ONBOARDING.IMNOTNEW" and has no WELCOME segment.
            get { return Instance.GetValue("ONBOARDING.IMNOTNEW"); }
        }

        /// <summary>
        /// The ONBOARDING keys below are literal and dotted, and each is a separate lookup.
        /// </summary>
        public static string ONBOARDING_WELCOME_MESSAGE1
        {
            get { return Instance.GetValue("ONBOARDING.WELCOME.MESSAGE1"); }
        }

        public static string ONBOARDING_FILLFORM_BUTTONTEXT
        {
            get { return Instance.GetValue("ONBOARDING.FILLFORM.BUTTONTEXT"); }
        }

        public static string ONBOARDING_WELCOME_FILLFORM_MESSAGE1
        {
            get { return Instance.GetValue("ONBOARDING.WELCOME.FILLFORM.MESSAGE1"); }
        }

        public static string ONBOARDING_WELCOME_FILLFORM_MESSAGE2
        {
            get { return Instance.GetValue("ONBOARDING.WELCOME.FILLFORM.MESSAGE2"); }
        }

        public static string ONBOARDING_BUILDFORM_BUTTONEXT
        {
            // The key ends in BUTTONTEXT while the property ends in BUTTONEXT.
            get { return Instance.GetValue("ONBOARDING.BUILDFORM.BUTTONTEXT"); }
        }

        /// <summary>
        /// Message 1 and message 2 of each onboarding step are separate entries.
        /// </summary>
        public static string ONBOARDING_WELCOME_BUILDFORM_MESSAGE1
        {
            get { return Instance.GetValue("ONBOARDING.WELCOME.BUILDFORM.MESSAGE1"); }
        }

        public static string ONBOARDING_WELCOME_BUILDFORM_MESSAGE2
        {
            get { return Instance.GetValue("ONBOARDING.WELCOME.BUILDFORM.MESSAGE2"); }
        }

        public static string ONBOARDING_FORMCOMPLETE_HEADER
        {
            get { return Instance.GetValue("ONBOARDING.FORMCOMPLETE.HEADER"); }
        }

        public static string ONBOARDING_FORMCOMPLETE_SUBHEADER
        {
            get { return Instance.GetValue("ONBOARDING.FORMCOMPLETE.SUBHEADER"); }
        }

        /// <summary>
        /// The five checklist items are independent keys. A locale missing one shows en_US text for
        /// that item only.
        /// </summary>
        public static string ONBOARDING_FORMCOMPLETE_CHECKLIST1
        {
            get { return Instance.GetValue("ONBOARDING.FORMCOMPLETE.CHECKLIST1"); }
        }

        public static string ONBOARDING_FORMCOMPLETE_CHECKLIST2
        {
            get { return Instance.GetValue("ONBOARDING.FORMCOMPLETE.CHECKLIST2"); }
        }

        public static string ONBOARDING_FORMCOMPLETE_CHECKLIST3
        {
            get { return Instance.GetValue("ONBOARDING.FORMCOMPLETE.CHECKLIST3"); }
        }

        public static string ONBOARDING_FORMCOMPLETE_CHECKLIST4
        {
            get { return Instance.GetValue("ONBOARDING.FORMCOMPLETE.CHECKLIST4"); }
        }

		public static string ONBOARDING_FORMCOMPLETE_CHECKLIST5
		{
			get { return Instance.GetValue("ONBOARDING.FORMCOMPLETE.CHECKLIST5"); }
		}

		public static string ONBOARDING_FORMCOMPLETE_BUTTONTEXT
        {
            get { return Instance.GetValue("ONBOARDING.FORMCOMPLETE.BUTTONTEXT"); }
        }

        /// <summary>
        /// The HOWTOBUILDTEMPLATE texts below resolve independently; button, header, subheader,
        /// list items and message each have their own key.
        /// </summary>
        public static string ONBOARDING_HOWTOBUILDTEMPLATE_BUTTONTEXT
        {
            get { return Instance.GetValue("ONBOARDING.HOWTOBUILDTEMPLATE.BUTTONTEXT"); }
        }

        public static string ONBOARDING_HOWTOBUILDTEMPLATE_HEADER
        {
            get { return Instance.GetValue("ONBOARDING.HOWTOBUILDTEMPLATE.HEADER"); }
        }

        public static string ONBOARDING_HOWTOBUILDTEMPLATE_SUBHEADER
        {
            get { return Instance.GetValue("ONBOARDING.HOWTOBUILDTEMPLATE.SUBHEADER"); }
        }

        public static string ONBOARDING_HOWTOBUILDTEMPLATE_LISTITEM1
        {
            get { return Instance.GetValue("ONBOARDING.HOWTOBUILDTEMPLATE.LISTITEM1"); }
        }

        public static string ONBOARDING_HOWTOBUILDTEMPLATE_LISTITEM2
        {
            get { return Instance.GetValue("ONBOARDING.HOWTOBUILDTEMPLATE.LISTITEM2"); }
        }

        public static string ONBOARDING_HOWTOBUILDTEMPLATE_LISTITEM3
        {
            get { return Instance.GetValue("ONBOARDING.HOWTOBUILDTEMPLATE.LISTITEM3"); }
        }

        public static string ONBOARDING_HOWTOBUILDTEMPLATE_MESSAGE1
        {
            get { return Instance.GetValue("ONBOARDING.HOWTOBUILDTEMPLATE.MESSAGE1"); }
        }

        /// <summary>
        /// The Android upgrade header and body are literal keys that include the platform segment.
        /// </summary>
        public static string UPGRADE_BARCODESCANNER_HEADER_ANDROID
        {
            get { return Instance.GetValue("UPGRADE.BARCODESCANNER.HEADER.ANDROID"); }
        }

        public static string UPGRADE_BARCODESCANNER_BODY_ANDROID
        {
            get { return Instance.GetValue("UPGRADE.BARCODESCANNER.BODY.ANDROID"); }
        }

        /// <summary>
        /// Bare single-word key, separate from "MENU.SETTINGS".
        /// </summary>
        public static string SETTINGS
        {
            get
            {
                return Instance.GetValue("SETTINGS");
            }
        }

        public static string SETTINGS_FIRSTNAME
        {
            get
            {
                return Instance.GetValue("SETTINGS.FIRSTNAME");
            }
        }

        public static string SETTINGS_LASTNAME
        {
            get
            {
                return Instance.GetValue("SETTINGS.LASTNAME");
            }
        }

        public static string SETTINGS_EMAILADDRESS
        {
            get
            {
                return Instance.GetValue("SETTINGS.EMAILADDRESS");
            }
        }

        public static string SETTINGS_PHONENUMBER
        {
            get
            {
                return Instance.GetValue("SETTINGS.PHONENUMBER");
            }
        }

        public static string SETTINGS_VERSION
        {
            get
            {
                return Instance.GetValue("SETTINGS.VERSION");
            }
        }

        public static string SETTINGS_ENVIRONMENT
        {
            get
            {
                return Instance.GetValue("SETTINGS.ENVIRONMENT");
            }
        }

        /// <summary>
        /// Caption only. Any sync time shown next to it is not inserted here.
        /// </summary>
        public static string SETTINGS_LASTSYNCTIME
        {
            get
            {
                return Instance.GetValue("SETTINGS.LASTSYNCTIME");
            }
        }

        public static string SETTINGS_ALLFILESSYNCED
        {
            get
            {
                return Instance.GetValue("SETTINGS.ALLFILESSYNCED");
            }
        }

        public static string SETTINGS_HEADER_PROFILE
        {
            get
            {
                return Instance.GetValue("SETTINGS.HEADER.PROFILE");
            }
        }

        public static string SETTINGS_HEADER_DEVICEANDAPP
        {
            get
            {
                return Instance.GetValue("SETTINGS.HEADER.DEVICEANDAPP");
            }
        }

        public static string SETTINGS_SYNCONLY_WIFI
        {
            get
            {
                return Instance.GetValue("SETTINGS.SYNCONLY.WIFI");
            }
        }

        /// <summary>
        /// Derived key. SETTINGS_REQUEST_TO_DELETE_ACCOUNT later reads the literal
        /// "SETTINGS.REQUEST.TO.DELETE.ACCOUNT".
        /// </summary>
        public static string SETTINGS_DELETE_ACCOUNT
        {
            get
            {
                return GetValueFromPropertyName(() => SETTINGS_DELETE_ACCOUNT);
            }
        }

        /// <summary>
        /// Derived key. SETTINGS_RETAKE_TOUR later reads the literal "SETTINGS.RETAKE.TOUR", a
        /// separate entry.
        /// </summary>
        public static string SETTINGS_DEVICE_RETAKETOUR
        {
            get
            {
                return GetValueFromPropertyName(() => SETTINGS_DEVICE_RETAKETOUR);
            }
        }

        public static string SETTINGS_DEVICE_LAUNCH
        {
            get
            {
                return GetValueFromPropertyName(() => SETTINGS_DEVICE_LAUNCH);
            }
        }

        /// <summary>
        /// Form completed and reopened notifications are separate literal keys.
        /// </summary>
        public static string NOTIFICATION_FORMCOMPLETED
        {
            get { return Instance.GetValue("NOTIFICATION.FORMCOMPLETED"); }
        }

        public static string NOTIFICATION_FORMREOPENED
        {
            get { return Instance.GetValue("NOTIFICATION.FORMREOPENED"); }
        }

        /// <summary>
        /// Derived key, unlike the literal NOTIFICATION keys just above.
        /// </summary>
        public static string NOTIFICATION_SUCCESS
        {
            get
            {
                return GetValueFromPropertyName(() => NOTIFICATION_SUCCESS);
            }
        }

        /// <summary>
        /// The SYNC progress texts below all use derived keys. languageValues is a
        /// ConcurrentDictionary, so a read from another thread during InitializeLanguage returns
        /// either the old or the new text for a key.
        /// </summary>
        public static string SYNC_SYNCINGTEMPLATES
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_SYNCINGTEMPLATES);
            }
        }

        public static string SYNC_SYNCINGITEMCOLLECTIONS
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_SYNCINGITEMCOLLECTIONS);
            }
        }

        public static string SYNC_SYNCINGFORMS
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_SYNCINGFORMS);
            }
        }

        public static string SYNC_SYNCINGDATASOURCES
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_SYNCINGDATASOURCES);
            }
        }

        public static string SYNC_SYNCINGTAGS
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_SYNCINGTAGS);
            }
        }

        public static string SYNC_SYNCINGEMPLOYEEDATA
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_SYNCINGEMPLOYEEDATA);
            }
        }

        public static string SYNC_DOWNLOADINGFORMS
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_DOWNLOADINGFORMS);
            }
        }

        public static string SYNC_DOWNLOADINGTEMPLATES
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_DOWNLOADINGTEMPLATES);
            }
        }

        public static string SYNC_DOWNLOADINGDATASOURCES
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_DOWNLOADINGDATASOURCES);
            }
        }

        /// <summary>
        /// Derived key. Any data source name is not inserted here.
        /// </summary>
        public static string SYNC_DATASOURCENOTFOUND
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_DATASOURCENOTFOUND);
            }
        }

        public static string SYNC_DOWNLOADINGTHUMBNAILS
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_DOWNLOADINGTHUMBNAILS);
            }
        }

        public static string SYNC_SYNCHRONIZING
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_SYNCHRONIZING);
            }
        }

        public static string SYNC_DOWNLOADINGRECENTFORMS
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_DOWNLOADINGRECENTFORMS);
            }
        }

        public static string SYNC_DOWNLOADINGRECENTTEMPLATES
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_DOWNLOADINGRECENTTEMPLATES);
            }
        }

        public static string SYNC_DOWNLOADINGTEMPLATERESOURCES
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_DOWNLOADINGTEMPLATERESOURCES);
            }
        }

        public static string SYNC_DOWNLOADINGATTACHMENTS
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_DOWNLOADINGATTACHMENTS);
            }
        }

        public static string SYNC_DOWNLOADINGITEMCOLLECTIONS
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_DOWNLOADINGITEMCOLLECTIONS);
            }
        }

        public static string SYNC_DOWNLOADINGTAGS
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_DOWNLOADINGTAGS);
            }
        }

        public static string SYNC_DOWNLOADINGALLTAGS
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_DOWNLOADINGALLTAGS);
            }
        }

        public static string SYNC_DOWNLOADINGGROUPS
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_DOWNLOADINGGROUPS);
            }
        }

        public static string SYNC_DOWNLOADINGEMPLOYEES
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_DOWNLOADINGEMPLOYEES);
            }
        }

        public static string SYNC_SAVINGFORMS
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_SAVINGFORMS);
            }
        }

        public static string SYNC_SAVINGATTACHMENTS
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_SAVINGATTACHMENTS);
            }
        }

        public static string SYNC_SAVINGORIGINALIMAGES
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_SAVINGORIGINALIMAGES);
            }
        }

        public static string SYNC_SAVINGEMPLOYEE
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_SAVINGEMPLOYEE);
            }
        }

        /// <summary>
        /// Failed, offline, in-progress and wifi-only states each have their own derived key.
        /// </summary>
        public static string SYNC_FAILED
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_FAILED);
            }
        }

        public static string SYNC_OFFLINE
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_OFFLINE);
            }
        }

        public static string SYNC_INPROGRESS
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_INPROGRESS);
            }
        }

        public static string SYNC_WIFIONLY
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_WIFIONLY);
            }
        }

        /// <summary>
        /// Derived key. The property name is used as written, and the derived key follows from it.
        /// </summary>
        public static string SYNC_GETTINGACCOUNTRESOURES
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_GETTINGACCOUNTRESOURES);
            }
        }

        public static string SYNC_GETTINGRESOURCECHANGES
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_GETTINGRESOURCECHANGES);
            }
        }

        public static string SYNC_LOGINSYNCERROR
        {
            get
            {
                return GetValueFromPropertyName(() => SYNC_LOGINSYNCERROR);
            }
        }

        public static string REMOTE_LOGOUT_TITLE
        {
            // The key mixes an underscore and a dot, as do the other REMOTE_LOGOUT and
            // USER_DEACTIVATED keys below.
            get { return Instance.GetValue("REMOTE_LOGOUT.TITLE"); }
        }

        /// <summary>
        /// Companion to REMOTE_LOGOUT_TITLE, using the same underscore-plus-dot key form.
        /// </summary>
        public static string REMOTE_LOGOUT_MESSAGE
        {
            get { return Instance.GetValue("REMOTE_LOGOUT.MESSAGE"); }
        }

        /// <summary>
        /// The USER_DEACTIVATED title and message are separate keys.
        /// </summary>
        public static string USER_DEACTIVATED_TITLE
        {
            get { return Instance.GetValue("USER_DEACTIVATED.TITLE"); }
        }

        public static string USER_DEACTIVATED_MESSAGE
        {
            get { return Instance.GetValue("USER_DEACTIVATED.MESSAGE"); }
        }

        /// <summary>
        /// Device registration texts below use derived keys.
        /// </summary>
        public static string DEVICE_REGISTRATION_LIMIT_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => DEVICE_REGISTRATION_LIMIT_TITLE);
            }
        }

        public static string DEVICE_REGISTRATION_LIMIT_MESSAGE
        {
            get
            {
                return GetValueFromPropertyName(() => DEVICE_REGISTRATION_LIMIT_MESSAGE);
            }
        }

        public static string DEVICE_REGISTRATION_DISCONNECT_BUTTON
        {
            get
            {
                return GetValueFromPropertyName(() => DEVICE_REGISTRATION_DISCONNECT_BUTTON);
            }
        }

        /// <summary>
        /// The INACTIVITY texts below are literal keys. Timeout and warning dialogs each have
        /// title, message and button entries.
        /// </summary>
        public static string INACTIVITY_TIMEOUT_NAVIGATIONTITLE
        {
            get { return Instance.GetValue("INACTIVITY.TIMEOUT.NAVIGATIONTITLE"); }
        }

        public static string INACTIVITY_TIMEOUT_TITLE
        {
            get { return Instance.GetValue("INACTIVITY.TIMEOUT.TITLE"); }
        }

        public static string INACTIVITY_TIMEOUT_MESSAGE
        {
            get { return Instance.GetValue("INACTIVITY.TIMEOUT.MESSAGE"); }
        }

        public static string INACTIVITY_TIMEOUT_PRIMARYBTNTEXT
        {
            get { return Instance.GetValue("INACTIVITY.TIMEOUT.PRIMARYBTNTEXT"); }
        }

        public static string INACTIVITY_TIMEOUT_SECONDARYBTNTEXT
        {
            get { return Instance.GetValue("INACTIVITY.TIMEOUT.SECONDARYBTNTEXT"); }
        }

        public static string INACTIVITY_WARNING_TITLE
        {
            get { return Instance.GetValue("INACTIVITY.WARNING.TITLE"); }
        }

        public static string INACTIVITY_WARNING_MESSAGE
        {
            get { return Instance.GetValue("INACTIVITY.WARNING.MESSAGE"); }
        }

        public static string INACTIVITY_WARNING_PRIMARYBTNTEXT
        {
            get { return Instance.GetValue("INACTIVITY.WARNING.PRIMARYBTNTEXT"); }
        }

        /// <summary>
        /// The next four texts cover session and data-loss wording. Each resolves independently.
        /// </summary>
        public static string INACTIVITY_TIMEOUT_LEAVEPREVIOUSSESSION
        {
            get { return Instance.GetValue("INACTIVITY.TIMEOUT.LEAVEPREVIOUSSESSION"); }
        }

        public static string INACTIVITY_TIMEOUT_LOGINAGAINTOSAVEDATA
        {
            get { return Instance.GetValue("INACTIVITY.TIMEOUT.LOGINAGAINTOSAVEDATA"); }
        }

        public static string INACTIVITY_TIMEOUT_UNSAVEDDATA
        {
            get { return Instance.GetValue("INACTIVITY.TIMEOUT.UNSAVEDDATA"); }
        }

        public static string INACTIVITY_TIMEOUT_DATALOSS
        {
            get { return Instance.GetValue("INACTIVITY.TIMEOUT.DATALOSS"); }
        }

        /// <summary>
        /// The APP.UPDATE keys separate "available" from "required", and each has its own title and
        /// message.
        /// </summary>
        public static string APP_UPDATE_AVAILABLE_TITLE
        {
            get { return Instance.GetValue("APP.UPDATE.AVAILABLE.TITLE"); }
        }

        public static string APP_UPDATE_AVAILABLE_MESSAGE
        {
            get { return Instance.GetValue("APP.UPDATE.AVAILABLE.MESSAGE"); }
        }

        public static string APP_UPDATE_AVAILALBE_OLD_OS
        {
            // The key is spelled AVAILABLE while the property is spelled AVAILALBE.
            get { return Instance.GetValue("APP.UPDATE.AVAILABLE.OLD.OS"); }
        }

        public static string APP_UPDATE_REQUIRED_NAVIGATIONTITLE
        {
            get { return Instance.GetValue("APP.UPDATE.REQUIRED.NAVIGATIONTITLE"); }
        }

        public static string APP_UPDATE_REQUIRED_TITLE
        {
            get { return Instance.GetValue("APP.UPDATE.REQUIRED.TITLE"); }
        }

        public static string APP_UPDATE_REQUIRED_MESSAGE
        {
            get { return Instance.GetValue("APP.UPDATE.REQUIRED.MESSAGE"); }
        }

        /// <summary>
        /// Separate from APP_UPDATE_REQUIRED_MESSAGE. The soon variant has its own key.
        /// </summary>
        public static string APP_UPDATE_REQUIRED_SOON_MESSAGE
        {
            get { return Instance.GetValue("APP.UPDATE.REQUIRED.SOON.MESSAGE"); }
        }

        public static string APP_UPDATE_REQUIRED_OLD_OS
        {
            get { return Instance.GetValue("APP.UPDATE.REQUIRED.OLD.OS"); }
        }

        /// <summary>
        /// Derived key. Permission wording for notifications and location is read elsewhere under
        /// different keys.
        /// </summary>
        public static string ANDROID_PERMISSIONS_DENIED
        {
            get { return GetValueFromPropertyName(() => ANDROID_PERMISSIONS_DENIED); }
        }

        #region Notification Strings

        /// <summary>
        /// Bare key "NOTIFICATIONS", distinct from the singular "NOTIFICATION." prefix used
        /// elsewhere.
        /// </summary>
        public static string NOTIFICATIONS
        {
            get { return Instance.GetValue("NOTIFICATIONS"); }
        }

        /// <summary>
        /// Singular and plural forms below are separate keys. The caller chooses by count, because
        /// nothing here selects a form.
        /// </summary>
        public static string NOTIFICATIONS_SECONDAGO
        {
            get { return Instance.GetValue("NOTIFICATIONS.SECONDAGO"); }
        }

        public static string NOTIFICATIONS_SECONDSAGO
        {
            get { return Instance.GetValue("NOTIFICATIONS.SECONDSAGO"); }
        }

        /// <summary>
        /// Minute, hour and day each have a singular and a plural key. Any number is inserted by
        /// the caller.
        /// </summary>
        public static string NOTIFICATIONS_MINUTEAGO
        {
            get { return Instance.GetValue("NOTIFICATIONS.MINUTEAGO"); }
        }

        public static string NOTIFICATIONS_MINUTESAGO
        {
            get { return Instance.GetValue("NOTIFICATIONS.MINUTESAGO"); }
        }

        public static string NOTIFICATIONS_HOURAGO
        {
            get { return Instance.GetValue("NOTIFICATIONS.HOURAGO"); }
        }

        public static string NOTIFICATIONS_HOURSAGO
        {
            get { return Instance.GetValue("NOTIFICATIONS.HOURSAGO"); }
        }

        public static string NOTIFICATIONS_DAYAGO
        {
            get { return Instance.GetValue("NOTIFICATIONS.DAYAGO"); }
        }

        public static string NOTIFICATIONS_DAYSAGO
        {
            get { return Instance.GetValue("NOTIFICATIONS.DAYSAGO"); }
        }
        #endregion

        /// <summary>
        /// Literal key, separate from the derived REQUIREDFIELDS title and unmapped texts below.
        /// </summary>
        public static string REQUIREDFIELD_ERROR
        {
            get { return Instance.GetValue("REQUIREDFIELD.ERROR"); }
        }

        public static string REQUIREDFIELDS_TITLE
        {
            get { return GetValueFromPropertyName(() => REQUIREDFIELDS_TITLE); }
        }

        public static string REQUIREDFIELDS_UNMAPPED
        {
            get { return GetValueFromPropertyName(() => REQUIREDFIELDS_UNMAPPED); }
        }

        /// <summary>
        /// Literal key. Returned even if the text contains formatting placeholders.
        /// </summary>
        public static string CHANGEPASSWORD_SUCCESSMESSAGE
        {
            get { return Instance.GetValue("CHANGEPASSWORD.SUCCESSMESSAGE"); }
        }

        /// <summary>
        /// Literal key, while the TABLE texts below use derived keys.
        /// </summary>
        public static string TABLE_ROWNAME
        {
            get { return Instance.GetValue("TABLE.ROWNAME"); }
        }

        public static string TABLE_COLLAPSE
        {
            get { return GetValueFromPropertyName(() => TABLE_COLLAPSE); }
        }

        public static string TABLE_EXPAND
        {
            get { return GetValueFromPropertyName(() => TABLE_EXPAND); }
        }

        public static string TABLE_COLLAPSEALL
        {
            get { return GetValueFromPropertyName(() => TABLE_COLLAPSEALL); }
        }

        public static string TABLE_EXPANDALL
        {
            get { return GetValueFromPropertyName(() => TABLE_EXPANDALL); }
        }

        public static string TABLE_ADDROW
        {
            get { return GetValueFromPropertyName(() => TABLE_ADDROW); }
        }

        /// <summary>
        /// Field type names below use derived keys and resolve per read.
        /// </summary>
        public static string FIELDTYPE_IMAGE
        {
            get { return GetValueFromPropertyName(() => FIELDTYPE_IMAGE); }
        }

        public static string FIELDTYPE_SIGNATURE
        {
            get { return GetValueFromPropertyName(() => FIELDTYPE_SIGNATURE); }
        }

        public static string FIELDTYPE_SKETCH
        {
            get { return GetValueFromPropertyName(() => FIELDTYPE_SKETCH); }
        }

        #region Tour strings

        /// <summary>
        /// Tour texts in this region use derived keys. TOUR_SCREEN properties later use literal
        /// "TOUR.SCREEN" keys.
        /// </summary>
        public static string TOUR_NEWSIGNUP_TITLE
        {
            get { return GetValueFromPropertyName(() => TOUR_NEWSIGNUP_TITLE); }
        }

        public static string TOUR_NEWSIGNUP_PARAGRAPH1
        {
            get { return GetValueFromPropertyName(() => TOUR_NEWSIGNUP_PARAGRAPH1); }
        }
        public static string TOUR_NEWSIGNUP_PARAGRAPH2
        {
            get { return GetValueFromPropertyName(() => TOUR_NEWSIGNUP_PARAGRAPH2); }
        }

        public static string TOUR_NEWSIGNUP_CHECKBOXLABEL
        {
            get { return GetValueFromPropertyName(() => TOUR_NEWSIGNUP_CHECKBOXLABEL); }
        }

        public static string TOUR_NEWSIGNUP_BUTTON
        {
            get { return GetValueFromPropertyName(() => TOUR_NEWSIGNUP_BUTTON); }
        }

        /// <summary>
        /// Title, paragraphs, bullets and button each resolve separately, so a partial translation
        /// mixes locale and en_US text.
        /// </summary>
        public static string TOUR_GETTINGSTARTED_TITLE
        {
            get { return GetValueFromPropertyName(() => TOUR_GETTINGSTARTED_TITLE); }
        }

        public static string TOUR_GETTINGSTARTED_PARAGRAPH1
        {
            get { return GetValueFromPropertyName(() => TOUR_GETTINGSTARTED_PARAGRAPH1); }
        }
        public static string TOUR_GETTINGSTARTED_PARAGRAPH2
        {
            get { return GetValueFromPropertyName(() => TOUR_GETTINGSTARTED_PARAGRAPH2); }
        }

        public static string TOUR_GETTINGSTARTED_BULLET1
        {
            get { return GetValueFromPropertyName(() => TOUR_GETTINGSTARTED_BULLET1); }
        }

        public static string TOUR_GETTINGSTARTED_BULLET2
        {
            get { return GetValueFromPropertyName(() => TOUR_GETTINGSTARTED_BULLET2); }
        }

        public static string TOUR_GETTINGSTARTED_BULLET3
        {
            get { return GetValueFromPropertyName(() => TOUR_GETTINGSTARTED_BULLET3); }
        }

        public static string TOUR_GETTINGSTARTED_BUTTON
        {
            get { return GetValueFromPropertyName(() => TOUR_GETTINGSTARTED_BUTTON); }
        }

        /// <summary>
        /// Completion step texts resolve independently, like the getting-started set.
        /// </summary>
        public static string TOUR_COMPLETE_TITLE
        {
            get { return GetValueFromPropertyName(() => TOUR_COMPLETE_TITLE); }
        }

        public static string TOUR_COMPLETE_PARAGRAPH1
        {
            get { return GetValueFromPropertyName(() => TOUR_COMPLETE_PARAGRAPH1); }
        }


        public static string TOUR_COMPLETE_BULLET1
        {
            get { return GetValueFromPropertyName(() => TOUR_COMPLETE_BULLET1); }
        }

        public static string TOUR_COMPLETE_BULLET2
        {
            get { return GetValueFromPropertyName(() => TOUR_COMPLETE_BULLET2); }
        }
        public static string TOUR_COMPLETE_BULLET3
        {
            get { return GetValueFromPropertyName(() => TOUR_COMPLETE_BULLET3); }
        }

        public static string TOUR_COMPLETE_BUTTON
        {
            get { return GetValueFromPropertyName(() => TOUR_COMPLETE_BUTTON); }
        }

        /// <summary>
        /// Step title and body pairs below are separate derived keys.
        /// </summary>
        public static string TOUR_STEP1_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => TOUR_STEP1_TITLE);
            }
        }

        public static string TOUR_STEP1_BODY
        {
            get
            {
                return GetValueFromPropertyName(() => TOUR_STEP1_BODY);
            }
        }

        public static string TOUR_STEP2_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => TOUR_STEP2_TITLE);
            }
        }

        public static string TOUR_STEP2_BODY
        {
            get
            {
                return GetValueFromPropertyName(() => TOUR_STEP2_BODY);
            }
        }

        public static string TOUR_STEP3_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => TOUR_STEP3_TITLE);
            }
        }

        public static string TOUR_STEP3_BODY
        {
            get
            {
                return GetValueFromPropertyName(() => TOUR_STEP3_BODY);
            }
        }

        public static string TOUR_FORMSTEP_TITLE
        {
            get
            {
                return GetValueFromPropertyName(() => TOUR_FORMSTEP_TITLE);
            }
        }

        public static string TOUR_FORMSTEP_BODY
        {
            get
            {
                return GetValueFromPropertyName(() => TOUR_FORMSTEP_BODY);
            }
        }

        /// <summary>
        /// Checkbox and both buttons of step 4 have their own derived keys.
        /// </summary>
        public static string TOUR_STEP4_CHECKBOX
        {
            get
            {
                return GetValueFromPropertyName(() => TOUR_STEP4_CHECKBOX);
            }
        }

        public static string TOUR_STEP4_CREATEBUTTON
        {
            get
            {
                return GetValueFromPropertyName(() => TOUR_STEP4_CREATEBUTTON);
            }
        }

        public static string TOUR_STEP4_FORMBUTTON
        {
            get
            {
                return GetValueFromPropertyName(() => TOUR_STEP4_FORMBUTTON);
            }
        }
        #endregion

        #region Jargon Keys manually.
        public static string OLDER
        {
            // The key carries a DATETIME prefix that the property name lacks; the same holds for
            // TODAY and YESTERDAY.
            get { return Instance.GetValue("DATETIME.OLDER"); }
        }

        public static string TODAY
        {
            get { return Instance.GetValue("DATETIME.TODAY"); }
        }

        public static string YESTERDAY
        {
            get { return Instance.GetValue("DATETIME.YESTERDAY"); }
        }

        /// <summary>
        /// Two default notification texts, DEFAULT1 and DEFAULT2, under separate literal keys.
        /// </summary>
        public static string NOTIFICATION_DEFAULT1
        {
            get { return Instance.GetValue("NOTIFICATION.DEFAULT1"); }
        }

        public static string NOTIFICATION_DEFAULT2
        {
            get { return Instance.GetValue("NOTIFICATION.DEFAULT2"); }
        }

        public static string TRANSFER
        {
            get { return Instance.GetValue("TRANSFER"); }
        }

        /// <summary>
        /// Title text for transfer, separate from the bare "TRANSFER" key just above.
        /// </summary>
        public static string TRANSFER_TITLE
        {
            get { return Instance.GetValue("TRANSFER.TITLE"); }
        }

        public static string TRANSFER_LOCAL
        {
            get { return Instance.GetValue("TRANSFER.LOCAL"); }
        }

        public static string TRANSFER_CONFIRMTITLE
        {
            get { return Instance.GetValue("TRANSFER.CONFIRMTITLE"); }
        }

        /// <summary>
        /// Literal key. GetValue returns XML-decoded text, so an entity such as "&amp;amp;" in the
        /// resource arrives as "&amp;".
        /// </summary>
        public static string TRANSFER_ADDUSERBYIP
        {
            get { return Instance.GetValue("TRANSFER.ADDUSERBYIP"); }
        }

        public static string TRANSFER_ENTERPEERIP
        {
            get { return Instance.GetValue("TRANSFER.ENTERPEERIP"); }
        }

        /// <summary>
        /// Enable and disable captions are separate keys, as are the matching failure messages
        /// further down.
        /// </summary>
        public static string TRANSFER_ENABLELOCALNETWORKTRANSFER
        {
            get { return Instance.GetValue("TRANSFER.ENABLELOCALNETWORKTRANSFER"); }
        }

        public static string TRANSFER_DISABLELOCALNETWORKTRANSFER
        {
            get { return Instance.GetValue("TRANSFER.DISABLELOCALNETWORKTRANSFER"); }
        }

        public static string TRANSFER_LOCALNETWORKTITLE
        {
            get { return Instance.GetValue("TRANSFER.LOCALNETWORKTITLE"); }
        }

        public static string TRANSFER_LOCALNETWORKDESCRIPTION
        {
            get { return Instance.GetValue("TRANSFER.LOCALNETWORKDESCRIPTION"); }
        }

        /// <summary>
        /// Message companion to TRANSFER_STATE_ENABLEFAIL. The title and message come from two
        /// keys.
        /// </summary>
        public static string TRANSFER_STATE_ENABLEFAIL_MESSAGE
        {
            get { return Instance.GetValue("TRANSFER.STATE.ENABLEFAIL.MESSAGE"); }
        }

        public static string TRANSFER_STATE_DISABLEFAIL_MESSAGE
        {
            get { return Instance.GetValue("TRANSFER.STATE.DISABLEFAIL.MESSAGE"); }
        }

        public static string TRANSFER_NOUSERSFOUNDONNETWORK
        {
            get { return Instance.GetValue("TRANSFER.NOUSERSFOUNDONNETWORK"); }
        }

        /// <summary>
        /// Diagnostic heading and two steps are separate keys. A locale missing a step shows its
        /// en_US text.
        /// </summary>
        public static string TRANSFER_DIAGNOSTICSTEPS
        {
            get { return Instance.GetValue("TRANSFER.DIAGNOSTICSTEPS"); }
        }

        public static string TRANSFER_DIAGNOSTICSTEP1
        {
            get { return Instance.GetValue("TRANSFER.DIAGNOSTICSTEP1"); }
        }

        public static string TRANSFER_DIAGNOSTICSTEP2
        {
            get { return Instance.GetValue("TRANSFER.DIAGNOSTICSTEP2"); }
        }

        /// <summary>
        /// Literal key, separate from FORM_NOFORMSACTIVITY and the other empty-activity texts.
        /// </summary>
        public static string FORM_NOACTIVITYYET
        {
            get { return Instance.GetValue("FORM.NOACTIVITYYET"); }
        }

        public static string FORM_BUILDYOURFIRSTFORM
        {
            get { return Instance.GetValue("FORM.BUILDYOURFIRSTFORM"); }
        }

        public static string FORM_EDITFORMNAME
        {
            get { return Instance.GetValue("FORM.EDITFORMNAME"); }
        }

        /// <summary>
        /// UPGRADE header and list items below are independent literal keys.
        /// </summary>
        public static string UPGRADE_HEADER
        {
            get { return Instance.GetValue("UPGRADE.HEADER"); }
        }

        public static string UPGRADE_LISTITEM1
        {
            get { return Instance.GetValue("UPGRADE.LISTITEM1"); }
        }

        public static string UPGRADE_LISTITEM2
        {
            get { return Instance.GetValue("UPGRADE.LISTITEM2"); }
        }

        public static string UPGRADE_LISTITEM3
        {
            get { return Instance.GetValue("UPGRADE.LISTITEM3"); }
        }

        public static string TRANSFER_FORM
        {
            get { return Instance.GetValue("TRANSFER.FORM"); }
        }

        public static string UPGRADE_SWIPE_TO_SEE_MORE
        {
            get { return Instance.GetValue("UPGRADE.SWIPE.TO.SEE.MORE"); }
        }

        public static string FORM_NOFORMSACTIVITY
        {
            get { return Instance.GetValue("FORM.NOFORMSACTIVITY"); }
        }

        public static string UPGRADE_UPDATE
        {
            get { return Instance.GetValue("UPGRADE.UPDATE"); }
        }

        /// <summary>
        /// Literal placeholder key, separate from DATABASE_PLACEHOLDER and the DROPDOWN_DATABASE
        /// texts.
        /// </summary>
        public static string DROPDOWN_PLACEHOLDER
        {
            get { return Instance.GetValue("DROPDOWN.PLACEHOLDER"); }
        }

        public static string DATABASE_NORESULTS
        {
            get { return Instance.GetValue("DATABASE.NORESULTS"); }
        }

        /// <summary>
        /// The key uses underscores. It is separate from the key behind
        /// DROPDOWN_DATABASE_SELECTORENTER above.
        /// </summary>
        public static string DROPDOWN_SELECTORENTER
        {
            get { return Instance.GetValue("DROPDOWN_SELECTORENTER"); }
        }

        /// <summary>
        /// Underscore key "DROPDOWN_SELECT", a separate entry from the derived key behind
        /// DROPDOWN_DATABASE_SELECT.
        /// </summary>
        public static string DROPDOWN_SELECT
        {
            get { return Instance.GetValue("DROPDOWN_SELECT"); }
        }

        /// <summary>
        /// Underscore key, separate from DROPDOWN_SELECTORENTER and the DROPDOWN_DATABASE texts.
        /// </summary>
        public static string DATABASE_SEARCHORENTER
        {
            get { return Instance.GetValue("DATABASE_SEARCHORENTER"); }
        }

        /// <summary>
        /// HASVALUE and NOVALUE pairs below give separate captions for a filled and an empty field.
        /// The caller picks one.
        /// </summary>
        public static string SKETCH_BUTTONHASVALUE
        {
            get { return Instance.GetValue("SKETCH.BUTTONHASVALUE"); }
        }

        public static string SKETCH_BUTTONNOVALUE
        {
            get { return Instance.GetValue("SKETCH.BUTTONNOVALUE"); }
        }

        /// <summary>
        /// Literal key. Any page number is added by the caller.
        /// </summary>
        public static string PAGINATION_PAGE
        {
            get { return Instance.GetValue("PAGINATION.PAGE"); }
        }

        /// <summary>
        /// Literal key, separate from FILE_ATTACHMENTS_CHOOSE and the other source captions.
        /// </summary>
        public static string IMAGE_SELECTSOURCE
        {
            get { return Instance.GetValue("IMAGE.SELECTSOURCE"); }
        }

        /// <summary>
        /// These literal PRESIGN.* keys are separate from the PRESIGNUP_* properties, whose keys
        /// are derived by GetValueFromPropertyName.
        /// </summary>
        public static string PRESIGN_STEP1_TITLE
        {
            get { return Instance.GetValue("PRESIGN.STEP1.TITLE"); }
        }

        /// <summary>
        /// Body text for step 1, paired with PRESIGN_STEP1_TITLE. Each step has separate title and
        /// body keys.
        /// </summary>
        public static string PRESIGN_STEP1_BODY
        {
            get { return Instance.GetValue("PRESIGN.STEP1.BODY"); }
        }

        public static string PRESIGN_STEP2_TITLE
        {
            get { return Instance.GetValue("PRESIGN.STEP2.TITLE"); }
        }

        public static string PRESIGN_STEP2_BODY
        {
            get { return Instance.GetValue("PRESIGN.STEP2.BODY"); }
        }

        public static string PRESIGN_STEP3_TITLE
        {
            get { return Instance.GetValue("PRESIGN.STEP3.TITLE"); }
        }

        public static string PRESIGN_STEP3_BODY
        {
            get { return Instance.GetValue("PRESIGN.STEP3.BODY"); }
        }

        public static string PRESIGN_STEP4_TITLE
        {
            get { return Instance.GetValue("PRESIGN.STEP4.TITLE"); }
        }

        public static string PRESIGN_STEP4_BODY
        {
            get { return Instance.GetValue("PRESIGN.STEP4.BODY"); }
        }

        /// <summary>
        /// Barcode button captions for a filled and an empty value, each under its own key.
        /// </summary>
        public static string BARCODE_BUTTONHASVALUE
        {
            get { return Instance.GetValue("BARCODE.BUTTONHASVALUE"); }
        }

        public static string BARCODE_BUTTONNOVALUE
        {
            get { return Instance.GetValue("BARCODE.BUTTONNOVALUE"); }
        }

        public static string DATABASE_PLACEHOLDER
        {
            get { return Instance.GetValue("DATABASE.PLACEHOLDER"); }
        }

        /// <summary>
        /// Literal keys, unlike the derived SIGNATURE texts earlier in the class.
        /// </summary>
        public static string SIGNATURE_BUTTONHASVALUE
        {
            get { return Instance.GetValue("SIGNATURE.BUTTONHASVALUE"); }
        }

        public static string SIGNATURE_BUTTONNOVALUE
        {
            get { return Instance.GetValue("SIGNATURE.BUTTONNOVALUE"); }
        }

        /// <summary>
        /// Literal key. SETTINGS_VERSION and SETTINGS_ENVIRONMENT hold related captions under their
        /// own keys.
        /// </summary>
        public static string SETTINGS_APPDETAILS
        {
            get { return Instance.GetValue("SETTINGS.APPDETAILS"); }
        }

        public static string SETTINGS_RETAKE_TOUR
        {
            get { return Instance.GetValue("SETTINGS.RETAKE.TOUR"); }
        }

        /// <summary>
        /// The key prefix is "NOTIFICATION.PERMISSION", not the NOTIFY_PERMISSIONS spelling of the
        /// property. The same holds for the other NOTIFY_PERMISSIONS_* properties.
        /// </summary>
        public static string NOTIFY_PERMISSIONS_NEEDLOCATION
        {
            get { return Instance.GetValue("NOTIFICATION.PERMISSION.NEEDLOCATION"); }
        }

        /// <summary>
        /// Literal dotted key, separate from the derived key behind SETTINGS_DELETE_ACCOUNT.
        /// </summary>
        public static string SETTINGS_REQUEST_TO_DELETE_ACCOUNT
        {
            get { return Instance.GetValue("SETTINGS.REQUEST.TO.DELETE.ACCOUNT"); }
        }

        /// <summary>
        /// Literal key, while DATE_TAPTOSET, TIME_TAPTOSET and GPS_TAPTOSET use derived ones.
        /// </summary>
        public static string AUTONUMBER_TAPTOSET
        {
            get { return Instance.GetValue("AUTONUMBER.TAPTOSET"); }
        }

        /// <summary>
        /// Literal key, separate from the derived key behind TEMPLATE_NOUNGROUPED.
        /// </summary>
        public static string TEMPLATE_UNGROUPED
        {
            get { return Instance.GetValue("TEMPLATE.UNGROUPED"); }
        }

        /// <summary>
        /// Bare key "TAGS". BUTTON_TAGS and TAGS_TITLE read other keys.
        /// </summary>
        public static string TAGS
        {
            get { return Instance.GetValue("TAGS"); }
        }

        /// <summary>
        /// Promo code link text and terms text below are separate literal keys.
        /// </summary>
        public static string SIGNUP_PROMOCODELINK
        {
            get { return Instance.GetValue("SIGNUP.PROMOCODELINK"); }
        }

        public static string SIGNUP_TOSTEXT
        {
            get { return Instance.GetValue("SIGNUP.TOSTEXT"); }
        }

        public static string LOGIN_PASSWORD
        {
            get { return Instance.GetValue("LOGIN.PASSWORD"); }
        }

        /// <summary>
        /// Each read translates every country entry, so a list built for one locale must be read
        /// again after Instance changes. The keys stay uppercase region codes.
        /// </summary>
        public static Dictionary<string, string> SIGNUP_COUNTRY_VALUES
        {
            // Rebuilt and re-translated on every read, with one lookup per country. Maps the
            // uppercase region code to the translated country name, or to "COUNTRY.XX" when no
            // translation exists.
            get { return Instance.jargonCountryValueDefaults.Select(x => new KeyValuePair<string, string>(x.Key, Instance.GetValue(x.Value))).ToDictionary(x => x.Key, x => x.Value); }
        }

        /// <summary>
        /// Image button captions for filled and empty states are separate keys.
        /// </summary>
        public static string IMAGE_BUTTONHASVALUE
        {
            get { return Instance.GetValue("IMAGE.BUTTONHASVALUE"); }
        }

        public static string IMAGE_BUTTONNOVALUE
        {
            get { return Instance.GetValue("IMAGE.BUTTONNOVALUE"); }
        }

        public static string GPS_BUTTONHASVALUE
        {
            get { return Instance.GetValue("GPS.BUTTONHASVALUE"); }
        }

        public static string GPS_BUTTONNOVALUE
        {
            get { return Instance.GetValue("GPS.BUTTONNOVALUE"); }
        }

        /// <summary>
        /// Literal key. Any field name is not inserted here.
        /// </summary>
        public static string SIGNUP_ISREQUIRED
        {
            get { return Instance.GetValue("SIGNUP.ISREQUIRED"); }
        }

        public static string SIGNUP_TOSREQUIRED
        {
            get { return Instance.GetValue("SIGNUP.TOSREQUIRED"); }
        }

        public static string SIGNUP_REQUIREDFIELDSMUSTBECOMPLETED
        {
            // The key splits the words with dots, "REQUIRED.FIELDS.MUST.BE.COMPLETED", unlike the
            // property name.
            get { return Instance.GetValue("SIGNUP.REQUIRED.FIELDS.MUST.BE.COMPLETED"); }
        }

        /// <summary>
        /// Latitude, longitude and accuracy captions are separate keys, with GPS_METERS for the
        /// unit text further down.
        /// </summary>
        public static string GPS_LATITUDE
        {
            get { return Instance.GetValue("GPS.LATITUDE"); }
        }

        public static string GPS_LONGITUDE
        {
            get { return Instance.GetValue("GPS.LONGITUDE"); }
        }

        public static string GPS_ACCURACY
        {
            get { return Instance.GetValue("GPS.ACCURACY"); }
        }

        /// <summary>
        /// All-templates and recent-templates captions are separate literal keys.
        /// </summary>
        public static string TEMPLATE_ALLTEMPLATES
        {
            get { return Instance.GetValue("TEMPLATE.ALLTEMPLATES"); }
        }

        public static string TEMPLATE_RECENT
        {
            get { return Instance.GetValue("TEMPLATE.RECENT"); }
        }

        /// <summary>
        /// Literal key, separate from SEARCH_LOCALFORMS and the derived search texts.
        /// </summary>
        public static string SEARCH_LOCALANDREMOTEFORMS
        {
            get { return Instance.GetValue("SEARCH.LOCALANDREMOTEFORMS"); }
        }

        public static string MENU_NEWFORM
        {
            get { return Instance.GetValue("MENU.NEWFORM"); }
        }

        public static string MENU_SYNCSTATUS
        {
            get { return Instance.GetValue("MENU.SYNCSTATUS"); }
        }

        /// <summary>
        /// Two share captions under separate keys, one for sharing a PDF and one for sharing with
        /// another app.
        /// </summary>
        public static string FORM_SHAREPDF
        {
            get { return Instance.GetValue("FORM.SHAREPDF"); }
        }

        public static string FORM_SHAREPDFWITHANOTHERAPP
        {
            get { return Instance.GetValue("FORM.SHAREPDFWITHANOTHERAPP"); }
        }

        /// <summary>
        /// Number and textbox placeholders below are separate literal keys.
        /// </summary>
        public static string NUMBER_PLACEHOLDER
        {
            get { return Instance.GetValue("NUMBER.PLACEHOLDER"); }
        }

        public static string TEXTBOX_PLACEHOLDER
        {
            get { return Instance.GetValue("TEXTBOX.PLACEHOLDER"); }
        }

        public static string UPGRADE_VIDEO_HEADER_ANDROID
        {
            get { return Instance.GetValue("UPGRADE.VIDEO.HEADER.ANDROID"); }
        }

        /// <summary>
        /// Title, message and both buttons of the notification permission prompt each read a
        /// "NOTIFICATION.PERMISSION" key.
        /// </summary>
        public static string NOTIFY_PERMISSIONS_TITLE
        {
            get { return Instance.GetValue("NOTIFICATION.PERMISSION.TITLE"); }
        }

        public static string NOTIFY_PERMISSIONS_MESSAGE
        {
            get { return Instance.GetValue("NOTIFICATION.PERMISSION.MESSAGE"); }
        }

        public static string NOTIFY_PERMISSIONS_PRIMARYBUTTON
        {
            get { return Instance.GetValue("NOTIFICATION.PERMISSION.PRIMARYBUTTON"); }
        }

        public static string NOTIFY_PERMISSIONS_SECONDARYBUTTON
        {
            get { return Instance.GetValue("NOTIFICATION.PERMISSION.SECONDARYBUTTON"); }
        }

        /// <summary>
        /// Unit caption only. Any distance value is formatted by the caller.
        /// </summary>
        public static string GPS_METERS
        {
            get { return Instance.GetValue("GPS.METERS"); }
        }

        public static string GPS_NOINTERNETCONNECTION
        {
            get { return Instance.GetValue("GPS.NOINTERNETCONNECTION"); }
        }

        /// <summary>
        /// The PINCODE texts here and below are literal keys. SETTINGS.PINCODE entries later cover
        /// the settings side.
        /// </summary>
        public static string SETTINGS_PINCODE_CHANGE
        {
            get { return Instance.GetValue("SETTINGS.PINCODE.CHANGE"); }
        }

        public static string PINCODE_BACKSPACE
        {
            get { return Instance.GetValue("PINCODE.BACKSPACE"); }
        }

        public static string PINCODE_ENTERPINCODE
        {
            get { return Instance.GetValue("PINCODE.ENTERPINCODE"); }
        }

        /// <summary>
        /// Literal keys MESSAGE1 and MESSAGE2, distinct from the derived key behind
        /// FORM_EMPTYSTATE_NOACTIVITY.
        /// </summary>
        public static string FORM_EMPTYSTATE_MESSAGE1
        {
            get
            {
                return Instance.GetValue("FORM.EMPTYSTATE.MESSAGE1");
            }
        }

        public static string FORM_EMPTYSTATE_MESSAGE2
        {
            get
            {
                return Instance.GetValue("FORM.EMPTYSTATE.MESSAGE2");
            }
        }
        /// <summary>
        /// UPGRADE not-now, title and message captions resolve independently.
        /// </summary>
        public static string UPGRADE_NOTNOW
        {
            get { return Instance.GetValue("UPGRADE.NOTNOW"); }
        }

        public static string UPGRADE_TITLE
        {
            get { return Instance.GetValue("UPGRADE.TITLE"); }
        }

        public static string UPGRADE_MESSAGE
        {
            get { return Instance.GetValue("UPGRADE.MESSAGE"); }
        }

        public static string FORM_HOWTOBUILDAMOBILEFORM
        {
            get { return Instance.GetValue("FORM.HOWTOBUILDAMOBILEFORM"); }
        }

        public static string FORM_STATS
        {
            get { return Instance.GetValue("FORM.STATS"); }
        }

        public static string FORM_ALLDRAFTS
        {
            get { return Instance.GetValue("FORM.ALLDRAFTS"); }
        }

        /// <summary>
        /// Two sort captions under the BUTTON prefix, distinct from the FORMS sort keys.
        /// </summary>
        public static string BUTTON_SORTALPHABETICALLY
        {
            get { return Instance.GetValue("BUTTON.SORTALPHABETICALLY"); }
        }
        public static string BUTTON_SORTBYDATE
        {
            get { return Instance.GetValue("BUTTON.SORTBYDATE"); }
        }
		
		/// <summary>
		/// Filter-all caption, companion to TRANSFER_FILTERUSERS and TRANSFER_FILTERGROUPS defined
		/// earlier.
		/// </summary>
		public static string TRANSFER_FILTERALL
        {
            get { return Instance.GetValue("TRANSFER.FILTERALL"); }
        }
        /// <summary>
        /// Bare key "EMAIL", separate from "BUTTON.EMAIL".
        /// </summary>
        public static string EMAIL
        {
            get { return Instance.GetValue("EMAIL"); }
        }

        /// <summary>
        /// Email field captions below are separate literal keys.
        /// </summary>
        public static string EMAIL_TO
        {
            get { return Instance.GetValue("EMAIL.TO"); }
        }

        public static string EMAIL_COPYME
        {
            get { return Instance.GetValue("EMAIL.COPYME"); }
        }

        public static string EMAIL_SUBJECT
        {
            get { return Instance.GetValue("EMAIL.SUBJECT"); }
        }

        public static string EMAIL_BODY
        {
            // The key is "EMAIL.BODYPLACEHOLDER", not "EMAIL.BODY".
            get { return Instance.GetValue("EMAIL.BODYPLACEHOLDER"); }
        }

        public static string BUTTON_SEND
        {
            get { return Instance.GetValue("BUTTON.SEND"); }
        }

        /// <summary>
        /// Literal key. Any remaining-character count is inserted by the caller.
        /// </summary>
        public static string CHARACTERS_REMAINING
        {
            get { return Instance.GetValue("CHARACTERS.REMAINING"); }
        }

        /// <summary>
        /// Invalid-name and empty-name messages are separate keys.
        /// </summary>
        public static string FORM_INVALIDFORMNAME
        {
            get { return Instance.GetValue("FORM.INVALIDFORMNAME"); }
        } 

        public static string FORM_EMPTYFORMNAME
        {
            get { return Instance.GetValue("FORM.EMPTYFORMNAME"); }
        } 

        /// <summary>
        /// Bare key "VIEW", separate from "BUTTON.VIEW" and the derived key behind FORM_VIEW.
        /// </summary>
        public static string VIEW
        {
            get { return Instance.GetValue("VIEW"); }
        }

        public static string NONE
        {
            get { return Instance.GetValue("NONE"); }
        }

        /// <summary>
        /// The TAGS add, existing and tap-to-remove captions below are separate literal keys.
        /// </summary>
        public static string TAGS_ADDTAGS
        {
            get { return Instance.GetValue("TAGS.ADDTAGS"); }
        }

        public static string TAGS_EXISTINGTAGS
        {
            get { return Instance.GetValue("TAGS.EXISTINGTAGS"); }
        }

        public static string TAGS_TAPTAGTOREMOVE
        {
            get { return Instance.GetValue("TAGS.TAPTAGTOREMOVE"); }
        }

        /// <summary>
        /// Form and list captions under the BUTTON prefix, separate from the derived FORM_FORMVIEW
        /// and FORM_LISTVIEW keys.
        /// </summary>
        public static string BUTTON_FORM
        {
            get { return Instance.GetValue("BUTTON.FORM"); }
        }

        public static string BUTTON_LIST
        {
            get { return Instance.GetValue("BUTTON.LIST"); }
        }

        public static string LOCKEDMODE_EXIT
        {
            get { return Instance.GetValue("LOCKEDMODE.EXIT"); }
        }

        public static string FORM_STATUS_DRAFT
        {
            get { return Instance.GetValue("FORM.STATUS.DRAFT"); }
        }

        /// <summary>
        /// Literal key. Any form name is not inserted here.
        /// </summary>
        public static string FORM_FORMNOTFOUND
        {
            get { return Instance.GetValue("FORM.FORMNOTFOUND"); }
        }

        /// <summary>
        /// Unlock message and go-back captions are separate keys, and PINCODE_INCORRECT follows as
        /// its own key.
        /// </summary>
        public static string UNLOCKFORM_PINMESSAGE
        {
            get { return Instance.GetValue("UNLOCKFORM.PINMESSAGE"); }
        }

        public static string UNLOCKFORM_GOBACK
        {
            get { return Instance.GetValue("UNLOCKFORM.GOBACK"); }
        }

        public static string PINCODE_INCORRECT
        {
            get { return Instance.GetValue("PINCODE.INCORRECT"); }
        }

        /// <summary>
        /// Print configuration title, all-pages and placeholder captions below are literal keys,
        /// separate from FORM.SHARE.PRINTCONFIG.
        /// </summary>
        public static string PRINTCONFIG_TITLE
        {
            get { return Instance.GetValue("PRINTCONFIG.TITLE"); }
        }

        public static string PRINTCONFIG_ALLPAGES
        {
            get { return Instance.GetValue("PRINTCONFIG.ALLPAGES"); }
        }

        public static string PRINTCONFIG_PAGESPLACEHODLER
        {
            get { return Instance.GetValue("PRINTCONFIG.PAGESPLACEHODLER"); }
        }

        /// <summary>
        /// Bare key "RENAME", separate from "BUTTON.RENAME" and "RENAME.NAME".
        /// </summary>
        public static string RENAME
        {
            get { return Instance.GetValue("RENAME"); }
        }

        /// <summary>
        /// Forgot-password link caption under LOGIN, separate from the FORGOTPASSWORD screen texts
        /// that follow.
        /// </summary>
        public static string LOGIN_FORGOTPASSWORD
        {
            get { return Instance.GetValue("LOGIN.FORGOTPASSWORD"); }
        }

        public static string LOGIN_EMAILADDRESS
        {
            get { return Instance.GetValue("LOGIN.EMAILADDRESS"); }
        }

        /// <summary>
        /// Header, title, intro and button text of the forgot-password screen are separate literal
        /// keys.
        /// </summary>
        public static string FORGOTPASSWORD_HEADER
        {
            get { return Instance.GetValue("FORGOTPASSWORD.HEADER"); }
        }

        public static string FORGOTPASSWORD_TITLE
        {
            get { return Instance.GetValue("FORGOTPASSWORD.TITLE"); }
        }

        public static string FORGOTPASSWORD_INTRO
        {
            get { return Instance.GetValue("FORGOTPASSWORD.INTRO"); }
        }

        public static string FORGOTPASSWORD_BUTTON_TEXT
        {
            get { return Instance.GetValue("FORGOTPASSWORD.BUTTON.TEXT"); }
        }

        public static string LOGIN_CREATEACCOUNTMESSAGE
        {
            get { return Instance.GetValue("LOGIN.CREATEACCOUNTMESSAGE"); }
        }

        /// <summary>
        /// "TITLE.RECENTS" with a trailing S, a separate entry from "TITLE.RECENT".
        /// </summary>
        public static string TITLE_RECENTS
        {
            get { return Instance.GetValue("TITLE.RECENTS"); }
        }

        /// <summary>
        /// Menu captions for templates and view-all are separate literal keys.
        /// </summary>
        public static string MENU_TEMPLATES
        {
            get { return Instance.GetValue("MENU.TEMPLATES"); }
        }

        public static string MENU_VIEWALL
        {
            get { return Instance.GetValue("MENU.VIEWALL"); }
        }

        /// <summary>
        /// Literal key, separate from SEARCH_LOCALANDREMOTEFORMS and SEARCH_FINDBYNAME.
        /// </summary>
        public static string SEARCH_LOCALFORMS
        {
            get { return Instance.GetValue("SEARCH.LOCALFORMS"); }
        }

        public static string SEARCH_FINDBYNAME
        {
            get { return Instance.GetValue("SEARCH.FINDBYNAME"); }
        }

        /// <summary>
        /// The settings PIN texts below are separate literal keys: add, enter, caption and error.
        /// </summary>
        public static string SETTINGS_ADDPINCODE
        {
            get { return Instance.GetValue("SETTINGS.ADDPINCODE"); }
        }

        public static string SETTINGS_ENTERPINCODE
        {
            get { return Instance.GetValue("SETTINGS.ENTERPINCODE"); }
        }

        public static string SETTINGS_PINCODE
        {
            get { return Instance.GetValue("SETTINGS.PINCODE"); }
        }

        public static string SETTINGS_PINCODEERRRORMESSAGE
        {
            // The key is spelled ERRORMESSAGE while the property is spelled ERRRORMESSAGE.
            get { return Instance.GetValue("SETTINGS.PINCODEERRORMESSAGE"); }
        }

        /// <summary>
        /// Literal key. Any on or off state is shown by the caller.
        /// </summary>
        public static string SETTINGS_USENATIVEBARCODESCANNER
        {
            get { return Instance.GetValue("SETTINGS.USENATIVEBARCODESCANNER"); }
        }

        public static string SETTINGS_HEADER_SYNC
        {
            get { return Instance.GetValue("SETTINGS.HEADER.SYNC"); }
        }

        /// <summary>
        /// Literal key under ONBOARDING, separate from the button texts for filling and building
        /// forms.
        /// </summary>
        public static string ONBOARDING_STARTERTEMPLATES_BUTTONTEXT
        {
            get { return Instance.GetValue("ONBOARDING.STARTERTEMPLATES.BUTTONTEXT"); }
        }

        public static string BUTTON_SKIPTUTORIAL
        {
            get { return Instance.GetValue("BUTTON.SKIPTUTORIAL"); }
        }

        /// <summary>
        /// TOUR.SCREEN keys are literal, unlike the derived TOUR keys earlier in the class.
        /// </summary>
        public static string TOUR_SCREEN1_PARAGRAPH1
        {
            get { return Instance.GetValue("TOUR.SCREEN1.PARAGRAPH1"); }
        }

        public static string TOUR_SCREEN1_PARAGRAPH2
        {
            get { return Instance.GetValue("TOUR.SCREEN1.PARAGRAPH2"); }
        }

        public static string TOUR_SCREEN2
        {
            get { return Instance.GetValue("TOUR.SCREEN2"); }
        }

        public static string TOUR_SCREEN3
        {
            get { return Instance.GetValue("TOUR.SCREEN3"); }
        }

        public static string TOUR_SCREEN4
        {
            get { return Instance.GetValue("TOUR.SCREEN4"); }
        }

        public static string TOUR_SCREEN5
        {
            get { return Instance.GetValue("TOUR.SCREEN5"); }
        }

        /// <summary>
        /// Subheader, message and list header captions below are separate literal keys.
        /// </summary>
        public static string UPGRADE_SUBHEADER
        {
            get { return Instance.GetValue("UPGRADE.SUBHEADER"); }
        }

        public static string UPGRADE_MESSAGE1
        {
            get { return Instance.GetValue("UPGRADE.MESSAGE1"); }
        }

        public static string UPGRADE_LISTITEM_HEADER
        {
            get { return Instance.GetValue("UPGRADE.LISTITEM.HEADER"); }
        }

        public static string SETTINGS_PINCODECAPTION
        {
            get { return Instance.GetValue("SETTINGS.PINCODECAPTION"); }
        }

        public static string AUDIO_FIELD_RECORD_AUDIO
        {
            // AUDIO_FIELD keys keep the underscore in their first segment and inside the second,
            // for example "AUDIO_FIELD.RECORD_AUDIO".
            get { return Instance.GetValue("AUDIO_FIELD.RECORD_AUDIO"); }
        }

        /// <summary>
        /// The audio field keys below follow the same underscore-inside-segment form as
        /// "AUDIO_FIELD.RECORD_AUDIO".
        /// </summary>
        public static string AUDIO_FIELD_OPEN_AUDIO
        {
            get { return Instance.GetValue("AUDIO_FIELD.OPEN_AUDIO"); }
        }

        public static string AUDIO_FIELD_CLEAR_RECORDING
        {
            get { return Instance.GetValue("AUDIO_FIELD.CLEAR_RECORDING"); }
        }

        public static string AUDIO_FIELD_STOP_RECORDING
        {
            get { return Instance.GetValue("AUDIO_FIELD.STOP_RECORDING"); }
        }

        /// <summary>
        /// Device-not-supported text. It is returned even when a device check happens elsewhere; no
        /// check is made here.
        /// </summary>
        public static string AUDIO_FIELD_DEVICE_NOT_SUPPORTED
        {
            get { return Instance.GetValue("AUDIO_FIELD.DEVICE_NOT_SUPPORTED"); }
        }

        /// <summary>
        /// Denied and request permission texts for the microphone are separate keys.
        /// </summary>
        public static string AUDIO_FIELD_DENIED_MICROPHONE_PERMISSION
        {
            get { return Instance.GetValue("AUDIO_FIELD.DENIED_MICROPHONE_PERMISSION"); }
        }

        public static string AUDIO_FIELD_REQUEST_ALLOW_MICROPHONE_PERMISSION
        {
            get { return Instance.GetValue("AUDIO_FIELD.REQUEST_ALLOW_MICROPHONE_PERMISSION"); }
        }

        #endregion
        #endregion
    }

}
