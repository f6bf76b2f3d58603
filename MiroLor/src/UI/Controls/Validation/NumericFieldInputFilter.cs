/*
 * Limits a text input to digits and the characters '.', '-' and ','. A SpannableStringBuilder
 * source has its disallowed characters deleted in place and is returned. Any other source is
 * replaced by a new string that holds only the allowed characters of the edited range.
 */
using Android.Text;
using Java.Lang;
using StringBuilder = System.Text.StringBuilder;

namespace MiroLor.UI.Controls.Validation
{
    public class NumericFieldInputFilter : Java.Lang.Object, IInputFilter
    {
        public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            if (source is SpannableStringBuilder builder)
            {
                // Walks backwards so each deletion leaves the indices still to visit unchanged.
                // For "1a2b", it deletes 'b' at index 3 first, then 'a' at index 1.
                for (var i = end - 1; i >= start; i--)
                {
                    var currentChar = source.CharAt(i);
                    if (!IsCharacterAllowed(currentChar))
                    {
                        builder.Delete(i, i + 1);
                    }
                }
                return source;
            }
            else
            {
                var originalText = new StringBuilder();

                for (int i = start; i < end; i++)
                {
                    char currentChar = source.CharAt(i);
                    if (IsCharacterAllowed(currentChar))
                    {
                        originalText.Append(currentChar);
                    }
                }
                return new String(originalText.ToString());
            }
        }

        private bool IsCharacterAllowed(char c)
        {
            return Character.IsDigit(c) || ".-,".Contains(c);
        }
    }
}
