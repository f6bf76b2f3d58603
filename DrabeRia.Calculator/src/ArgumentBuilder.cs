/*
 * Packs calculation values into argument arrays. A single value, range or not, comes back as the
 * same object. When two values are given, a RangeList first value is flattened into its items, and
 * any other value, including every second value, takes one element.
 */
namespace DrabeRia.Calculator
{
    public class ArgumentBuilder
    {
        public static ICalculationValue GetSingleArg(ICalculationValue o1)
        {

            if (o1 is RangeList)
            {
                return o1 as RangeList;
            }
            else
            {
                return o1;
            }
        }

        public static ICalculationValue[] Arg(ICalculationValue o1)
        {
            if (o1 is RangeList)
            {
                return new[] { o1 as RangeList };
            }
            else
            {
                return new[] { o1 };
            }
        }
        
        /// <summary>
        /// Sizes the array with GetReturnArrayLength, then fills it. A RangeList of three items
        /// plus a scalar o2 gives four entries, with the items at 0 to 2 and o2 at 3. An empty
        /// RangeList gives one entry holding o2.
        /// </summary>
        public static ICalculationValue[] Arg(ICalculationValue o1, ICalculationValue o2)
        {
            var arrayLength = GetReturnArrayLength(o1, o2);
            var retVal = new ICalculationValue[arrayLength];
            if (o1 is RangeList)
            {
                var rangelist = o1 as RangeList;
                for (var i = 0; i < rangelist.Count; i++)
                {
                    retVal[i] = (rangelist)[i];
                }
            }
            else
            {
                retVal[0] = o1 is RangeList ? o1 as RangeList : o1;

            }

            retVal[arrayLength - 1] = o2 is RangeList ? o2 as RangeList : o2;

            return retVal;
        }

        private static int GetReturnArrayLength(ICalculationValue o1, ICalculationValue o2)
        {
            var retVal = 0;
            if (o1 is RangeList)
            {
                retVal = (o1 as RangeList).Count + 1;
            }
            else
            {
                retVal = 2;
            }
            return retVal;
        }
    }
}
