/*
 * Template list entry. It copies a template record's fields for display, shows its last-updated
 * text as a status and compares entries by name.
 */
using System;
using Client.Core.BusinessLayer;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels.Helpers;

namespace Client.Core.ViewModels
{
	public class TemplateListViewModel : IListItem
	{
		public string Id { get; set; }
		public string ThumbPath { get; set; }
		public string Folder { get; set; }
		public DateTime LastUsedDate { get; set; }
		public string LastUpdatedDate { get; set; }
		public string Name { get; set; }
		public byte[] Image { get; set; }
		public string Status 
		{ 
			get 
			{ 
				DateTime parsedDateTime;
				// LastUpdatedDate is kept as text and parsed with the current culture. Null, empty
				// or unparseable text gives an empty status; any other value is reformatted with
				// the full date-time pattern.
				if (DateTime.TryParse(LastUpdatedDate, out parsedDateTime)) {
					return parsedDateTime.ToString(DateTimeValueExtension.GetDateFormatter().FullDateTimePattern);
				}

				return "";
			}
		}
		public bool AllFilesExist { get; set; }

		public TemplateListViewModel(Core.DataAccessLayer.Template template)
		{
			Id = template.Id;
			Name = template.Name;
			Image = template.Thumb;
			ThumbPath = template.ThumbPath;
			Folder = template.Folder;
			LastUsedDate = template.LastUsedDate;
			LastUpdatedDate = template.LastUpdatedDate;
			// A null AllFilesExist counts as false.
			AllFilesExist = (template.AllFilesExist.HasValue) ? template.AllFilesExist.Value : false;
		}

		public int CompareTo(TemplateListViewModel compareItem)
		{
			// A null value means that this object is greater.
			if (compareItem == null)
				return 1;
			else
				return this.Name.CompareTo(compareItem.Name);
		}
	}
}
