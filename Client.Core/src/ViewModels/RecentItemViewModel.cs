/*
 * Holds a recently used item's details and builds a one-line status text for it.
 */
using System;
using Client.Core.BusinessLayer;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels.Helpers;

namespace Client.Core.ViewModels
{
	public class RecentItemViewModel
	{
		public RecentItemViewModel() {}

		public string Id { get; set; }
		public DateTime? AccessDate { get; set; }
		public string Name { get; set; }
		public byte[] Thumb { get; set; }
		public string ThumbPath { get; set; }
		public bool AllFilesExist { get; set; }
		public bool HasBeenOpened { get; set; }

		public string Status
		{
			get
			{
				var status = HasBeenOpened ? JargonManager.RECENTITEM_LASTACCESSED : JargonManager.RECENTITEM_UPDATED;
				// The label is chosen by HasBeenOpened. AccessDate is shifted by
				// TimeManager.UtcOffsetMinutes and given the full date-time pattern. With no date,
				// only the label and a trailing space remain.
				return string.Format("{0} {1}", status, AccessDate.HasValue ? AccessDate.Value.AddMinutes(TimeManager.UtcOffsetMinutes).ToString(DateTimeValueExtension.GetDateFormatter().FullDateTimePattern) : "");
			}
		}
	}
}
