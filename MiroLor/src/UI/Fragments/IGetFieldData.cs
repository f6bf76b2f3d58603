using Client.Core.BusinessLayer.Calculation;

namespace MiroLor.UI.Fragments
{
    /// <summary>
    /// This interface will expose the methods used by the controller fragments to allow the sub-fragments to obtain data.
    /// </summary>
    interface IGetFieldData 
    {
        /// <summary>
        /// This method takes in the name of the field that data is being fetched for. 
        /// It relies on the current fragment having a dictionary of labels (names) and values.
        /// </summary>
        /// <param name="fieldName">The name of the Field</param>
        /// <returns>This method returns a FieldValueViewModel back so that it is not coupled with a specific implementation</returns>
        Client.Core.ViewModels.FieldValueViewModel GetFieldFromName(string fieldName);

        /// <summary>
        /// Returns the calculator being used by the fragments parent.
        /// </summary>
        /// <returns>Returns a CalculationRunner object.</returns>
        CalculationRunner GetCalculator();

    }
}
