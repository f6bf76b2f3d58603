/*
 * A field placed inside a parent field's table, carrying row, column, X and sort order values.
 */
using DrabeRia.Common.Contracts.Shared.Types;

namespace Client.Core.ViewModels
{
    public class TableField : Field
    {
        public Field Parent { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public int X { get; set; }
        public int SortOrder { get; set; }
    }
}
