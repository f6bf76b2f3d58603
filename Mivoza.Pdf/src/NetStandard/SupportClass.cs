using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Mivoza.Pdf.NetStandard
{
    internal class SupportClass
    {
        internal class Tokenizer : IEnumerator
        {
            /// <summary>
            /// Characters of the input text; the cursor _item indexes into this array and equals
            /// its length once the text is used up.
            /// </summary>
            readonly char[] _setArray;

            long _item;
            readonly bool _setTransition;
            /// <summary>
            /// Current delimiter set; any GetNext(string) call replaces it, so later argument-less
            /// calls keep splitting on the last set given.
            /// </summary>
            string _contextComponents = " \t\n\r\f";

            internal Tokenizer(string value)
            {
                _setArray = value.ToCharArray();
                _setTransition = false;
            }

            bool IEnumerator.MoveNext()
            {
                return IsValid();
            }

            void IEnumerator.Reset()
            {
                Reset();
            }

            object IEnumerator.Current => Current;

            internal object Current => GetNext();

            internal bool IsValid()
            {
                return HasNext();
            }

            internal void Reset()
            {
            }

            internal string GetNext()
            {
                return GetNext(_contextComponents);
            }

            internal string GetNext(string seekChars)
            {
                // Stored before the end check so the new delimiter set sticks even when this call
                // throws.
                _contextComponents = seekChars;

                if (_item == _setArray.Length)
                    throw new ArgumentOutOfRangeException();

                // _setTransition is only ever false, so this branch never runs and every call
                // takes the token path.
                if (Array.IndexOf(seekChars.ToCharArray(), _setArray[_item]) != -1 && _setTransition == true)
                    return _setArray[_item++].ToString() ?? "";
                else
                    return GetNext(seekChars.ToCharArray());
            }

            /// <summary>
            /// Probes by reading a token and then restoring the cursor, so calling it never
            /// consumes input.
            /// </summary>
            internal bool HasNext()
            {
                var previousItem = _item;

                try
                {
                    var result = GetNext();
                }
                catch (ArgumentOutOfRangeException)
                {
                    return false;
                }
                finally
                {
                    // Restores the cursor on success and on failure alike.
                    _item = previousItem;
                }

                return true;
            }

            private string GetNext(char[] seekChars)
            {
                var result = "";
                // Kept so that a run of trailing delimiters with no token after it leaves the
                // cursor where it was.
                var startIndex = _item;

                // Skips leading delimiters; with "  ab" and the default set the cursor moves to
                // index 2 before collecting.
                while (Array.IndexOf(seekChars, _setArray[_item]) != -1)
                {
                    if (++_item == _setArray.Length)
                    {
                        _item = startIndex;
                        throw new ArgumentOutOfRangeException();
                    }
                }

                // Collects up to the next delimiter or the end of text; the delimiter itself is
                // left unconsumed for the next call.
                while (Array.IndexOf(seekChars, _setArray[_item]) == -1)
                {
                    result += _setArray[_item].ToString();
                    if (++_item == _setArray.Length)
                        break;
                }

                return result;
            }
        }

        public SupportClass()
        {
        }

        /// <summary>
        /// Reinterprets each signed byte as its unsigned bit pattern, so -1 becomes 255; null input
        /// gives null rather than an empty array.
        /// </summary>
        internal static byte[] LoadMenu(sbyte[] roundedCorner)
        {
            byte[] data = null;

            if (roundedCorner != null)
            {
                data = new byte[roundedCorner.Length];

                for (var i = 0; i < roundedCorner.Length; i++)
                    data[i] = (byte)roundedCorner[i];
            }

            return data;
        }

        internal static byte[] LoadMenu(string roundedCorner)
        {
            return Encoding.UTF8.GetBytes(roundedCorner);
        }

        internal static char[] ChangeTemplate(byte[] roundedCorner)
        {
            return Encoding.UTF8.GetChars(roundedCorner);
        }

        /// <summary>
        /// Shifts right and, for negative values, adds a correction term; C# masks the shift count
        /// to the low five bits, so with income 28 and roundedCorner -16 this gives -1 + 32 = 31,
        /// the same as an unsigned shift.
        /// </summary>
        internal static int ViewLine(int roundedCorner, int income)
        {
            if (roundedCorner < 0)
                return (roundedCorner >> income) + (2 << ~income);
            else
                return roundedCorner >> income;
        }

        /// <summary>
        /// Same as the int overload, with shift counts masked to six bits; the literal 2L keeps the
        /// correction term 64-bit.
        /// </summary>
        internal static long ViewLine(long roundedCorner, int income)
        {
            if (roundedCorner < 0)
                return (roundedCorner >> income) + (2L << ~income);
            else
                return roundedCorner >> income;
        }
    }
}
