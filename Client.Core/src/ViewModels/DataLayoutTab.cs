/*
 * Adds calculator-driven visibility and a typed, cached view of the sections to a data layout tab.
 * DataLayoutSections casts each entry of Sections to DataLayoutSection on first access and reuses
 * that list afterwards, so later changes to Sections are not seen. SavePropertyValue handles only
 * "Visible".
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DrabeRia.Common.Contracts.Shared.Types;
using DrabeRia.Calculator;
using Client.Core.BusinessLayer.Calculation;
namespace Client.Core.ViewModels
{
    public class DataLayoutTab : DataLayoutTabDef, IMobileCalculable, INotifyPropertyChanged
    {
        private List<DataLayoutSection> sections;
        public List<DataLayoutSection> DataLayoutSections
        {
            get
            {
                if (sections == null)
                {
                    if (this.Sections == null)
                    {
                        sections = new List<DataLayoutSection>();
                    }
                    else
                    {
                        // Cast throws if any entry is not a DataLayoutSection.
                        sections = this.Sections.Cast<DataLayoutSection>().ToList();
                    }
                }
                return sections;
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
