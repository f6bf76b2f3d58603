/*
 * Plain data holder for one table column: a header string and an initially empty cell list.
 */
using System.Collections.Generic;

namespace Client.Core.BusinessLayer.FormLayer.ViewModels
{
    public class ColumnOnTableView
    {
        public string Header{ get; set; }

        public List<FieldOnSectionView> ColumnCells { get; set;} = new List<FieldOnSectionView>();
    }
}
