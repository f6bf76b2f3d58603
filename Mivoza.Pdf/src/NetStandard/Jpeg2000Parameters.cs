using System.Collections.Generic;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// The named parameters of the JPEG 2000 decoder. A parameter not set here is taken from
    /// the defaults the list was made with.
    /// </summary>
    internal class Jpeg2000Parameters : Dictionary<string, string>
    {
        private Jpeg2000Parameters defaults;

        internal Jpeg2000Parameters()
        {
        }

        internal Jpeg2000Parameters(Jpeg2000Parameters defaults)
        {
            this.defaults = defaults;
        }

        /// <summary>
        /// The value of the parameter, from this list or else from the defaults; null when
        /// neither has it.
        /// </summary>
        internal string SearchPlugin(string name)
        {
            string value;
            if (TryGetValue(name, out value))
            {
                return value;
            }
            return defaults != null ? defaults.SearchPlugin(name) : null;
        }
    }
}
