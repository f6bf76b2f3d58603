/*
 * Keeps a collection-schema dictionary and a parallel Dictionary of attribute-definition wrappers,
 * both keyed by "/" plus the escaped user key. Loading from an existing schema wraps every
 * dictionary-valued entry. The string indexer converts user keys to that stored form and writes
 * through to both stores so they stay in step, and Keys reverses the conversion for callers.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Portfolios
{
    /// <summary>
    /// Collection of attribute definition that associated with collection items.
    /// </summary>
    public class PdfPortfolioAttributeDefinitions
    {
        private PdfCosDictionary schemaDictionary;
        /// <summary>
        /// Holds the wrapper for each schema entry under its slash-prefixed escaped name. It must
        /// match the schema dictionary entry for entry, and the indexer setter keeps that true by
        /// updating both stores together.
        /// </summary>
        private Dictionary<string, PdfPortfolioAttributeDefinition> definitions;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PdfPortfolioAttributeDefinitions()
        {
            schemaDictionary = new PdfCosDictionary();
            schemaDictionary[PdfNames.Type] = PdfNames.CollectionSchema;
            definitions = new Dictionary<string, PdfPortfolioAttributeDefinition>();
        }

        internal PdfPortfolioAttributeDefinitions(PdfCosDictionary dictionary)
        {
            schemaDictionary = dictionary;
            definitions = new Dictionary<string, PdfPortfolioAttributeDefinition>();
            // Only entries whose value is a dictionary become definitions, so the /Type name entry
            // is skipped. Keys are taken as stored in the schema, and the Keys property strips
            // their first character.
            foreach (string key in dictionary.Keys)
            {
                PdfCosDictionary d = dictionary[key] as PdfCosDictionary;
                if (d != null)
                {
                    PdfPortfolioAttributeDefinition def = new PdfPortfolioAttributeDefinition(d);
                    definitions[key] = def;
                }
            }
        }

        internal PdfCosDictionary BuildBuilder
        {
            get { return schemaDictionary; }
        }

        /// <summary>
        /// Returns <see cref="PdfPortfolioAttributeDefinition"/> at specified index.
        /// </summary>
        /// <param name="key">Index at which the <see cref="PdfPortfolioAttributeDefinition"/> is requested.</param>
        /// <returns>Returns attribute definition for specified key.</returns>
        public PdfPortfolioAttributeDefinition this[string key]
        {
            get
            {
                if (key == null || key.Length == 0)
                {
                    throw new ArgumentNullException("key", "key cannot be null or empty.");
                }

                // The same escaping as the setter is applied here so a lookup finds what was
                // stored. An unknown key returns null rather than throwing.
                key = "/" + PdfSyntaxHelper.EscapeName(key);
                if (definitions.ContainsKey(key))
                {
                    return definitions[key];
                }

                return null;
            }
            set
            {
                if (key == null || key.Length == 0)
                {
                    throw new ArgumentNullException("key", "key cannot be null or empty.");
                }

                // The check runs against the raw, unescaped key, so only the exact text Type is
                // refused. Without it, an assignment would overwrite the schema's /Type entry.
                if (key == "Type")
                {
                    throw new ArgumentException("'Type' is a reserved key.", "key");
                }

                key = "/" + PdfSyntaxHelper.EscapeName(key);

                if (value != null)
                {
                    // The definition's own dictionary is placed in the schema, so later property
                    // changes on value show in the schema without reassigning it.
                    schemaDictionary[key] = value.BuildBuilder;
                    definitions[key] = value;
                }
                else
                {
                    // Assigning null removes the key from both stores, with the schema side
                    // handled by HideServer.
                    if (definitions.ContainsKey(key))
                    {
                        definitions.Remove(key);
                    }

                    schemaDictionary.HideServer(key);
                }
            }
        }

        /// <summary>
        /// Returns attribute definition keys.
        /// </summary>
        public string[] Keys
        {
            get
            {
                // Each stored key loses its first character, which is the slash added on insert,
                // and is then unescaped. This returns it to the form callers pass to the indexer.
                // Order follows the Dictionary's enumeration.
                string[] strs = new string[definitions.Count];
                definitions.Keys.CopyTo(strs, 0);
                for (int i = 0; i < strs.Length; i++)
                {
                    strs[i] = PdfSyntaxHelper.UnescapeName(strs[i].Substring(1));
                }

                return strs;
            }
        }
    }
}
