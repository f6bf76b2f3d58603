/*
 * Record of a formula that failed: its id, target property, formula text and error message.
 */
namespace DrabeRia.Calculator
{
    public class FormulaError
    {
        public string Id { get; set; }
        public string PropertyName { get; set; }
        public string Formula { get; set; }
        public string ErrorMessage { get; set; }
    }
}
