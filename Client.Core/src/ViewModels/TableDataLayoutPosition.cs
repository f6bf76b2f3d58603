/*
 * Layout position extended with a row, a column and the table field it refers to.
 */
using DrabeRia.Common.Contracts.Shared.Types;

namespace Client.Core.ViewModels
{
    public class TableDataLayoutPosition : DataLayoutPosition
    {
        public int Row { get; set; }
        public int Column { get; set; }
        public FieldDef TableField { get; set; }
    }
}
