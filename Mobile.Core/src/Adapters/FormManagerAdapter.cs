/*
 * Forwards WithSaveLock to the legacy FormManager and returns whatever the supplied function
 * returns for the form.
 */
using DrabeRia.Common.Contracts.Shared.Types;
using Mobile.Core.Data.Repositories;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using System;

namespace Mobile.Core.Adapters
{
    public class FormManagerAdapter : IFormManagerAdapter
    {
        FormManager _formManager => Client.Core.Helpers.Services.Get<FormManager>();

        public T WithSaveLock<T>( Guid formId, Func<FormDef, T> func ) => _formManager.WithSaveLock( formId, func );
    }
}
