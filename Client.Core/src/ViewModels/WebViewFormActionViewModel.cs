/*
 * Custom form action that opens a web view. The constructor copies the ActionDef's URL and its
 * template-to-web-view property mappings, and Execute hands the action and its form to
 * WebViewAction.Execute.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DrabeRia.Common.Contracts.Shared.Types;
using Client.Core.FormActions;
using Client.Core.Helpers;

namespace Client.Core.ViewModels
{
    public class WebViewFormActionViewModel : FormActionViewModel
    {
        /// <summary>
        /// One pair linking a form template property to a property name on the web view side.
        /// </summary>
        public class MappingViewModel
        {
            public string TemplateProperty { get; set; }

            public string WebViewProperty { get; set; }

            public MappingViewModel()
            {

            }
        }

        public WebViewFormActionViewModel(FormViewModel form, ActionDef action) : base(form, action)
        {
            // Repeats what the base ActionDef constructor already set, so these values match the
            // base initialization.
            Id = action.Id;
            Name = action.Name;

            ActionType = FormActionTypes.Custom;

            Url = action.Url;

            Mapping = new List<MappingViewModel>();

            // A null ActionDef mapping leaves Mapping as an empty list, so Mapping is never null
            // after construction.
            if (action.Mapping != null)
            {
                foreach (ActionMappingDef am in action.Mapping)

                {
                    Mapping.Add(new MappingViewModel() { TemplateProperty = am.TemplateProperty, WebViewProperty = am.WebViewProperty});
                }

            }
        }
        public string Url { get; set; }

        public List<MappingViewModel> Mapping { get; set; }

        public async override Task Execute(ActionContext context)
        {
           await WebViewAction.Execute(context, this, Form);
        }
    }
}
