namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// The value of a hexadecimal digit in PDF strings and CMaps.
    /// </summary>
    internal static class HexConverter
    {
        /// <summary>
        /// 0 to 15 for the characters 0-9, a-f and A-F; 0 for any other character.
        /// </summary>
        internal static int FromHex(int character)
        {
            if (character >= '0' && character <= '9')
            {
                return character - '0';
            }
            if (character >= 'a' && character <= 'f')
            {
                return character - 'a' + 10;
            }
            if (character >= 'A' && character <= 'F')
            {
                return character - 'A' + 10;
            }
            return 0;
        }
    }
}
