/*
 * One transfer history entry: source and destination ids, a date, an int type and comments.
 */
using System;

namespace DrabeRia.Common.Contracts.Template.Dtos
{
	public class TransferHistoryDto
	{
		public Guid SourceId { get; set; }
		public Guid DestId { get; set; }
		public DateTime Date { get; set; }
		public int Type { get; set; }
		public string Comments { get; set; }
	}
}
