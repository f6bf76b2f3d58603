/*
 * Parses a sketch field's JSON value into a SketchValue; blank input gives an empty SketchValue
 * rather than null, so callers get an object whose properties are all null.
 */
using Newtonsoft.Json;

namespace DrabeRia.Common.PdfGenerator.Core.Utilities
{
    class SketchHelper
    {
        internal static SketchValue GetSketchValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return new SketchValue();
            }

            return JsonConvert.DeserializeObject<SketchValue>(value);
        }
    }

    class SketchValue
    {
        public string Value { get; set; }

        public string DrawAttachmentId { get; set; }

        public string AttachmentId { get; set; }

        public string DrawFileId { get; set; }

        public string FileId { get; set; }
    }
}
