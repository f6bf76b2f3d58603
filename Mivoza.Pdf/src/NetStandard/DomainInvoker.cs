/*
 * Looks a key up in one static string array and returns the entry at the same index of a second
 * array, or an empty string when the key is absent or has no partner.
 */
using System;

namespace Mivoza.Pdf.NetStandard
{
    internal partial class DomainInvoker
    {
        static string[] lastVariable;
        static string[] valuesPosition;
        internal static string BuildBuilder(string lastVariable)
        {
            string result = "";
            int index = Array.IndexOf(DomainInvoker.lastVariable, lastVariable);
            if (index >= 0 && index < valuesPosition.Length)
            {
                result = valuesPosition[index];
            }
            return result;
        }
    }
}
