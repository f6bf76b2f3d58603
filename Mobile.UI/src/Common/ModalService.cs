/*
 * Shows Blazor components as modals and tracks the open ones. Show checks the type, wraps it in a
 * RenderFragment, and raises OnShow for a host to render it. It then points the static
 * OnBackPressed at closing this modal and records the instance by Id. Close and CloseAll raise
 * OnClose so the host can remove the modal. OnBackPressed only ever targets the most recently
 * shown modal.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Mobile.UI.Components;
using Mobile.UI.Pages;
namespace Mobile.UI.Common
{
    public class ModalService
    {
        public event Action<ModalInstance, RenderFragment> OnShow;
        public event Action<ModalInstance> OnClose;
        public Dictionary<Guid, ModalInstance> Instances = new Dictionary<Guid, ModalInstance>();
        public static Action OnBackPressed { get; internal set; }
        /// <summary>
        /// Throws ArgumentException unless the type's direct base is ComponentBase. A component
        /// that inherits through another base class is rejected.
        /// </summary>
        public ModalInstance Show(Type contentType, Dictionary<string, object> parameters = null)
        {
            var modalInstance = new ModalInstance() { Id = Guid.NewGuid() };
            if (contentType.BaseType != typeof(ComponentBase))
                throw new ArgumentException(contentType.FullName + " must be a Blazor Component");
            var renderFragment = new RenderFragment(builder =>
                            {
                                var i = 0;
                                builder.OpenComponent(i, contentType);
                                // The Instance attribute is only passed when parameters are
                                // supplied. With null parameters the component receives no
                                // attributes at all, not even Instance.
                                if (parameters != null)
                                {
                                    builder.AddAttribute(i++, "Instance", modalInstance);//ensuring a unique value is passed to the component. If the intent is to have the component close a modal, then it must be the one to get passed.
                                    foreach (var parameter in parameters)
                                    {

                                        builder.AddAttribute(i++, parameter.Key, parameter.Value);
                                    }
                                }
                                builder.CloseComponent();
                            });

            // OnShow is raised before the instance is added to Instances, so handlers see it
            // untracked.
            OnShow?.Invoke(modalInstance, renderFragment);
            OnBackPressed = () =>
            {
                Close(modalInstance);
            };
            Instances.Add(modalInstance.Id, modalInstance);
            return modalInstance;
        }

        /// <summary>
        /// Clears OnBackPressed on any close, even when other modals are still open.
        /// </summary>
        public void Close(ModalInstance instance)
        {
            Instances.Remove(instance.Id);
            OnBackPressed = null;
            if (instance != null)
            {
                OnClose?.Invoke(instance);
            }
        }
        /// <summary>
        /// Raises OnClose for each tracked modal, then empties the dictionary. OnBackPressed is
        /// left unchanged.
        /// </summary>
        public void CloseAll()
        {
            foreach (var instance in Instances)
                OnClose?.Invoke(instance.Value);
            Instances.Clear();
        }

    }

    public class ModalInstance
    {
        public Guid Id { get; set; }
    }
}
