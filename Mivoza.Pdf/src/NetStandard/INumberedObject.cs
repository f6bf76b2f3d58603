using Mivoza.Pdf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Contract for giving an object a long number and later writing it into the same saveContext
    /// under that number.
    /// </summary>
    interface INumberedObject
    {
        long Number { get; set; }
        /// <summary>
        /// Returns the number actually assigned, which may differ from the objectNumber passed in.
        /// </summary>
        long AssignObjectNumber(object saveContext, long objectNumber);
        void Write(object saveContext, long objectNumber);
    }
}
