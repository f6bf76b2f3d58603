/*
 * Plain settable properties for a text value, type, subtype, an integer position and formula text;
 * Subtype starts as empty text, not null, unlike the other string properties.
 */
namespace DrabeRia.Calculator
{
    public class F_token
    {
        public string Value { get; set; }
        public string Type { get; set; }
        
        private string _subtype = "";
        public string Subtype
        {
            get
            {
                return _subtype;
            }
            set
            {
                _subtype = value;
            }
        }
        public int    Position { get; set; }
        public string Formula  { get; set; }
    }
}
