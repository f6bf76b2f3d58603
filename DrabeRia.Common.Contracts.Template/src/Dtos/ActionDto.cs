/*
 * Data carriers for an action: a name, an ActionType, one general URL and four per-platform URLs,
 * an optional workflow id, and a list of ActionMappingDto pairs that link a template property name
 * to a web view property name.
 */
using System;
using System.Collections.Generic;
using DrabeRia.Common.Contracts.Template.Enums;

namespace DrabeRia.Common.Contracts.Template.Dtos
{
	public class ActionDto
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public ActionType ActionType { get; set; }
		public string Url { get; set; }
		public string AndroidUrl { get; set; }
		public string iOSUrl { get; set; }
		public string WindowsUrl { get; set; }
		public string WebUrl { get; set; }
		public IList<ActionMappingDto> Mapping { get; set; }
		public Guid? WorkflowId { get; set; }
		public string HPMeasureOption { get; set; }
		public Guid? HPMeasureFieldId { get; set; }
	}

	public class ActionMappingDto
	{
		public string TemplateProperty { get; set; }
		public string WebViewProperty { get; set; }
	}
}
