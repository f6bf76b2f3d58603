/*
 * Search result rows for forms and templates. Each copies Id and Name from its source record and
 * records whether it has been downloaded.
 */
using Client.Core.DataAccessLayer;

namespace Client.Core.ViewModels
{
	public class SearchResultViewModel
	{
		public SearchResultViewModel() {}

		public bool Downloaded { get; set; }
	}

	public class FormSearchResult : SearchResultViewModel
	{
		public string Id { get; set; }
		public string Name { get; set; }

		public FormSearchResult(Form form, bool downloaded)
		{
			// The form is read directly, so a null form throws NullReferenceException.
			Id = form.Id;
			Name = form.Name;
			Downloaded = downloaded;
		}
	}

	public class TemplateSearchResult : SearchResultViewModel
	{
		public string Id { get; set; }
		public string Name { get; set; }

		public TemplateSearchResult(Template template, bool downloaded)
		{
			Id = template.Id;
			Name = template.Name;
			Downloaded = downloaded;
		}
	}
}
