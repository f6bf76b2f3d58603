using Mivoza.Pdf.Errors;
namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Represents function of PDF.
    /// </summary>
    internal interface FunctionList
    {
        #region Properties
        /// <summary>
        /// Read-only; callers cannot replace the array through this interface.
        /// </summary>
        int[] Bitmap { get; }
        #endregion
    }
}
