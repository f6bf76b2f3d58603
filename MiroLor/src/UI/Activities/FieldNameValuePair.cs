/*
 * Immutable name, value and keyboard triple for one field; keyboard becomes "numeric" for any
 * casing of "numeric", otherwise "alpha".
 */
namespace MiroLor.UI.Activities
{
    public class FieldNameValuePair
    {
        public readonly string FieldName;
        public readonly string FieldValue;
        public readonly string Keyboard;

        public FieldNameValuePair(string fieldName, string fieldValue, string keyboard = null)
        {
            FieldName = fieldName;
            FieldValue = fieldValue;
            Keyboard =  string.IsNullOrWhiteSpace(keyboard) || keyboard.ToLower() != "numeric" ? "alpha" : "numeric";
        }
    }
}
