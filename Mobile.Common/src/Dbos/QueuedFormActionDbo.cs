/*
 * Links a form to an action; only Id is keyed, so forms may repeat.
 */
using System;
using SQLite;

namespace Mobile.Common.Dbos
{
    [Table("QueuedFormAction")]
    public class QueuedFormActionDbo
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public Guid FormId { get; set; }

        public Guid ActionId { get; set; }
    }
}
