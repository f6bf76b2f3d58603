/*
 * Adds calculator-driven visibility and a typed, cached view of the positions to a data layout
 * section. DataLayoutPositions casts each entry of Positions to DataLayoutPosition on first access
 * and reuses that list afterwards, so positions added to Positions later are not seen.
 * SavePropertyValue reacts only to "Visible".
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DrabeRia.Common.Contracts.Shared.Types;
using DrabeRia.Calculator;
using Client.Core.BusinessLayer.Calculation;
namespace Client.Core.ViewModels
{
    public class DataLayoutSection : DataLayoutSectionDef, IMobileCalculable, INotifyPropertyChanged
    {
        private List<DataLayoutPosition> _dataLayoutPositions;
        public List<DataLayoutPosition> DataLayoutPositions
        {
            get
            {
                if (_dataLayoutPositions == null)
                {
                    if (Positions == null)
                    {
                        _dataLayoutPositions = new List<DataLayoutPosition>();
                    }
                    else
                    {
                        // Cast throws if any entry is not a DataLayoutPosition.
                        _dataLayoutPositions = Positions.Cast<DataLayoutPosition>().ToList();
                    }
                }
                return _dataLayoutPositions;
            }
        }

        public string PropertyName { get; set; }

        public void RaisePropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void SavePropertyValue(string propertyName, CalculationValue value)
        {
            if (propertyName == "Visible")
            {
                // A null or unparseable value sets Visible to false.
                this.Visible = bool.TryParse(value?.ToString(), out bool isVisible) ? isVisible : false;
                RaisePropertyChange(nameof(Visible));
            }
        }
    }
}
