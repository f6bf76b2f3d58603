using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// A file specification dictionary; EmbeddedFile wraps /EF when that entry is present.
    /// </summary>
    internal class FileSpecification
    {
        private PdfCosDictionary def;
        private EmbeddedFileDictionary fileStream;

        internal FileSpecification()
            : this(new PdfCosDictionaryContainer())
        {
            def[PdfNames.Type] = PdfNames.Filespec;
        }

        internal FileSpecification(PdfCosDictionary def)
        {
            this.def = def;

            var efDictionary = def[PdfNames.EF] as PdfCosDictionary;
            if (!(efDictionary is null))
            {
                fileStream = new EmbeddedFileDictionary(efDictionary);
            }
        }

        internal PdfCosDictionary CosObject
        {
            get { return def; }
        }

        internal string FileName
        {
            get
            {
                // /UF is preferred over /F, and an empty string is returned when neither is
                // present.
                string fileName = def.SelectSolution("/UF", null);
                if (fileName is null)
                {
                    fileName = def.SelectSolution("/F", "");
                }
                return fileName;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("FileName");
                }
                // Both /F and /UF get the same name so that readers using either key find it.
                def[PdfNames.F] = new PdfCosString(value);
                def[PdfNames.UF] = new PdfCosString(value);
            }
        }

        internal string Description
        {
            get
            {
                return def.SelectSolution("/Desc", "");
            }
            set
            {
                if (!(value is null))
                {
                    def[PdfNames.Desc] = new PdfCosString(value);
                }
                else
                {
                    def[PdfNames.Desc] = null;
                }
            }
        }

        internal EmbeddedFileDictionary EmbeddedFile
        {
            get { return fileStream; }
            set
            {
                // Setting null removes /EF, so the specification no longer carries embedded data.
                fileStream = value;
                if (fileStream is object)
                {
                    def[PdfNames.EF] = fileStream.Dictionary;
                }
                else
                {
                    def[PdfNames.EF] = null;
                }
            }
        }
    }
}
