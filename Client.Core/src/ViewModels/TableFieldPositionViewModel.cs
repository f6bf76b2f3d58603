/*
 * Field position view model adding an optional maximum size and a table field definition.
 */
using DrabeRia.Common.Contracts.Shared.Types;

namespace Client.Core.ViewModels
{
    public class TableFieldPositionViewModel : FieldPositionViewModel
    {
        public int? MaxSize { get; set; }
        public FieldDef TableField { get; set; }
    }
}
