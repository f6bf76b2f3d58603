/*
 * Holds a print configuration as two strings, a name and pages.
 */
namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class PrintConfigDef
    {
        public virtual string name { get; set; }
        public virtual string pages { get; set; }
    }
}
