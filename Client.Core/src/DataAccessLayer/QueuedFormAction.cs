/*
 * SQLite record pairing a form Guid with an action Guid under its own Guid key.
 */
using System;
using SQLite;

namespace Client.Core.DataAccessLayer
{
    public class QueuedFormAction
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public Guid FormId { get; set; }

        public Guid ActionId { get; set; }
    }
}
