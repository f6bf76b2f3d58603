/*
 * Holds one formula result as RunFormulaList records it: the calculable it targets, its text form,
 * the raw value and the property name, all set once by the constructor.
 */
namespace DrabeRia.Calculator
{
    public class Calculation
    {
        public ICalculable Target { get; private set;}
        public string Result { get; private set; }
        public CalculationValue RawResult { get; private set; }
        public string PropertyName { get; private set; }

        public Calculation(ICalculable target, string result, CalculationValue rawResult, string propertyName)
        {
            Target = target;
            Result = result;
            PropertyName = propertyName;
            RawResult = rawResult;
        }
    }
}
