using System.ComponentModel;

namespace Client.Core.BusinessLayer.Calculation
{
    /// <summary>
    /// Interface that extends the INotifyPropertyChanged interface to consolidate Nonpersistent and Persistent property items
    /// </summary>
    public interface IMobileCalculable : INotifyPropertyChanged
    {
        /// <summary>
        /// Raises the property changed event for a property that is not tied to persistence.
        /// </summary>
        /// <param name="propertyName">The propert that the property change event is to be raised.</param>
        void RaisePropertyChange(string propertyName);

        /// <summary>
        /// Saves the value for the given property name.
        /// </summary>
        /// <param name="propertyName">The property for the value to be saved.</param>
        /// <param name="value">The value to be saved.</param>
        void SavePropertyValue(string propertyName, DrabeRia.Calculator.CalculationValue value);

        /// <summary>
        /// Name is read-only here, while PropertyName may be reassigned by callers through this
        /// contract.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Settable so an implementer can be rebound to a different named property, such as a
        /// constant from Properties.
        /// </summary>
        string PropertyName { get; set; }
    }
}
